/*
 * Nine screen anchors, ordered column by column: left, center, then right.
 */
namespace InControl
{
	public enum TouchControlAnchor
	{
		TopLeft,
		CenterLeft,
		BottomLeft,
		TopCenter,
		Center,
		BottomCenter,
		TopRight,
		CenterRight,
		BottomRight
	}
}
