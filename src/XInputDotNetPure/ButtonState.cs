/*
 * Pressed is declared first, so the zero default reads as pressed.
 */
namespace XInputDotNetPure
{
	public enum ButtonState
	{
        Pressed,
        Released,
	}
}
