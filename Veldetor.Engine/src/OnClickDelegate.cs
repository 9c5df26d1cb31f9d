/*
 * Parameterless callback type for click handlers that returns nothing.
 */
namespace Veldetor.Engine
{
	public delegate void OnClickDelegate();
}
