/*
 * NoneValid is the default 0, then Easy, Medium and Professional take 1 to 3.
 */
namespace SytaRix
{
	public enum XDProgLine
	{
		NoneValid = 0,
		Easy,
		Medium,
		Professional
	}
}
