/*
 * Four unsigned version parts, kept in sequential layout so they marshal in declared order.
 */
using System.Runtime.InteropServices;


namespace InControl
{
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 8 )]
	public struct NativeVersionInfo
	{
		public uint major;
		public uint minor;
		public uint patch;
		public uint build;
	}
}
