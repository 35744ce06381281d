/*
 * Device transport stored in two bytes, with explicit values 0 to 2.
 */
namespace InControl
{
	/// <summary>
	/// @cond nodoc
	/// </summary>
	public enum NativeDeviceTransportType : ushort
	{
		Unknown		= 0x00,
		USB			= 0x01,
		Bluetooth	= 0x02
	}
}
