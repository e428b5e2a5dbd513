/*
 * PerService is 1 and PerTime is 2, so 0 has no member.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum ContractServiceType
	{
		[EnumDisplayName (37496)]
		PerService = 1,
		[EnumDisplayName (37497)]
		PerTime = 2
	}
}
