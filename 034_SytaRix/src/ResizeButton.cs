/*
 * Lists four width and height resize actions numbered 1 to 4, so the default value 0 matches none.
 */
namespace SytaRix
{
	public enum ResizeButton
	{
		IncreaseWidth = 1,
		DecreaseWidth = 2,
		IncreaseHeight = 3,
		DecreaseHeight = 4
	}
}
