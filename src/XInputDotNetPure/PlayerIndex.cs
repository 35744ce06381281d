/*
 * Four controller slots numbered 0 to 3, so One is zero.
 */
namespace XInputDotNetPure
{
	public enum PlayerIndex
	{
		One,
		Two,
		Three,
		Four,
	}
}
