/*
 * NoneValid holds 0, the default, and the other members take 1, 2 and 3 in order.
 */
namespace SytaRix
{
	public enum XDProg
	{
		NoneValid = 0,
		XDPos,
		XDRest,
		NordeMex
	}
}
