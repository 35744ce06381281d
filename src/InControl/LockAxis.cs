/*
 * Axis a control may be locked to; None is zero, the default.
 */
namespace InControl
{
	public enum LockAxis
	{
		None,
		Horizontal,
		Vertical
	}
}
