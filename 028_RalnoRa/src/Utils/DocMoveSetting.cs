/*
 * Both (0, the default), CheckingAccount (1) or Cashier (2).
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum DocMoveSetting
	{
		[EnumDisplayName (39848)]
		Both = 0,
		[EnumDisplayName (39849)]
		CheckingAccount = 1,
		[EnumDisplayName (39850)]
		Cashier = 2
	}
}
