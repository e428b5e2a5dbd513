/*
 * Display states 0 to 5. Price is the default, and DebtBalanceDisplay is the only member without a
 * display name.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum DisplayState
	{
		[EnumDisplayName (30261)]
		Price = 0,
		[EnumDisplayName (30262)]
		Total = 1,
		[EnumDisplayName (30263)]
		Paid = 2,
		[EnumDisplayName (30264)]
		Change = 3,
		[EnumDisplayName (30265)]
		Message = 4,
		DebtBalanceDisplay = 5
	}
}
