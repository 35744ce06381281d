/*
 * Sequential layout with 8-byte packing fixes the field order and alignment when this struct is
 * marshaled.
 */
using System.Runtime.InteropServices;


namespace InControl
{
	/// <summary>
	/// @cond nodoc
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 8 )]
	public struct NativeInputOptions
	{
		public ushort updateRate;
		public bool enableXInput;
		public bool preventSleep;
	}
}
