/*
 * NULL is -1. The other members count from 0 to 4.
 */
namespace RalnoRa.Utils
{
	public enum EmailConfigurationId
	{
		NULL = -1,
		FCONTA = 0,
		FDIA = 1,
		MAILING = 2,
		SAFT = 3,
		SERVICE_ORDER = 4
	}
}
