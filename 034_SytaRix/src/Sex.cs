/*
 * Two values, with Male as 0 and so the default.
 */
namespace SytaRix
{
	public enum Sex
	{
		Male = 0,
		Female = 1
	}
}
