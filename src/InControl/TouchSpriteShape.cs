/*
 * Outline of a touch control sprite; Oval is zero and the default.
 */
namespace InControl
{
	public enum TouchSpriteShape
	{
		Oval,
		Rectangle
	}
}
