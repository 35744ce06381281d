/*
 * Axes a drag acts on; Both is zero, the default.
 */
namespace InControl
{
	public enum DragAxis
	{
		Both,
		Horizontal,
		Vertical
	}
}
