/*
 * Kinds of touch input source; Direct is zero and the default.
 */
namespace InControl
{
	public enum TouchType
	{
		Direct,
		Indirect,
		Stylus,
		Mouse
	}
}
