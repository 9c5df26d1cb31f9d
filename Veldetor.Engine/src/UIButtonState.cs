/*
 * The two visual states of a UI button: normal or focused.
 */
namespace Veldetor.Engine
{
	public enum UIButtonState
	{
		Normal,
		Focused
	}
}
