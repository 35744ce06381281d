/*
 * Broad device categories; Unknown is zero and so the default.
 */
namespace InControl
{
	public enum InputDeviceClass
	{
		Unknown,
		Keyboard,
		Mouse,
		Controller,
		Remote,
		FlightStick
	}
}
