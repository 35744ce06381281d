/*
 * Names read start to end, so OneToMinusOne inverts MinusOneToOne.
 */
namespace InControl
{
	public enum InputRangeType
	{
		None,
		MinusOneToOne,
		OneToMinusOne,
		ZeroToOne,
		ZeroToMinusOne,
		OneToZero,
		MinusOneToZero,
		ZeroToNegativeInfinity,
		ZeroToPositiveInfinity,
		Everything
	}
}
