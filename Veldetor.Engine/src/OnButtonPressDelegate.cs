/*
 * Callback type for a button press that returns a bool.
 */
namespace Veldetor.Engine
{
	public delegate bool OnButtonPressDelegate();
}
