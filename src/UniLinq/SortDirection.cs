/*
 * Sort direction visible only within this assembly; Ascending is zero, the default.
 */
#region Using Directives

using System.Runtime.CompilerServices;

#endregion

namespace UniLinq
{
	internal enum SortDirection
	{
		Ascending,
		Descending
	}
}
