/*
 * Online is 0 and Offline is 1, while Open is set to 3, leaving 2 unnamed.
 */
namespace SytaRix
{
	public enum TotalMovementType
	{
		Online,
		Offline,
		Open = 3
	}
}
