/*
 * Manual is -1 and Indifferent is 0, the default. PLine1 to PLine5 are 1 to 5, so each line number
 * equals its value.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum CovenantAgreementPrices
	{
		[EnumDisplayName (31855)]
		Manual = -1,
		[EnumDisplayName (31856)]
		Indifferent = 0,
		[EnumDisplayName (31857)]
		PLine1 = 1,
		[EnumDisplayName (31858)]
		PLine2 = 2,
		[EnumDisplayName (31859)]
		PLine3 = 3,
		[EnumDisplayName (31860)]
		PLine4 = 4,
		[EnumDisplayName (31861)]
		PLine5 = 5
	}
}
