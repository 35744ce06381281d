/*
 * Measure units for touch controls; Percent is zero, the default.
 */
namespace InControl
{
	public enum TouchUnitType
	{
		Percent,
		Pixels
	}
}
