/*
 * Five members numbered 1 to 5, since each unset one follows the one before, so 0 matches none.
 */
namespace SytaRix
{
	public enum TipoFecho
	{
		FDIA = 1,
		FTURNO,
		CDIA,
		CTURNO,
		RFDIA
	}
}
