/*
 * Three versions backed by int, numbered 0 to 2 in ascending order.
 */
namespace SytaRix
{
	public enum SaftPTVersion : int
	{
		Version_1_01 = 0,
		Version_1_02 = 1,
		Version_1_03 = 2
	}
}
