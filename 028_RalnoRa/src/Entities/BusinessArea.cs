/*
 * Business areas, numbered by declaration order: Standard 0, AutoRepair 1, AutoDealer 2.
 */
namespace RalnoRa.Entities
{
	public enum BusinessArea {
		Standard,
		AutoRepair,
		AutoDealer
	}
}
