/*
 * Controller and headset families a device is styled as; Unknown is zero, so a field never set
 * reads as Unknown.
 */
namespace InControl
{
	public enum InputDeviceStyle
	{
		Unknown,
		Xbox360,
		XboxOne,
		PlayStation2,
		PlayStation3,
		PlayStation4,
		PlayStationVita,
		PlayStationMove,
		Ouya,
		Steam,
		AppleMFi,
		AmazonFireTV,
		NVIDIAShield,
		NintendoNES,
		NintendoSNES,
		Nintendo64,
		NintendoGameCube,
		NintendoWii,
		NintendoWiiU,
		NintendoSwitch,
		Vive,
		Oculus
	}
}
