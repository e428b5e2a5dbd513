/*
 * Enums for point movement types and manual movement reasons, both converted through
 * EnumTypeConverter.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum QeroPointMovementType
	{
		Add,
		Remove,
		Set
	}

	[TypeConverter(typeof(EnumTypeConverter))]
	public enum QeroManualPointMovementReason
	{
		User,
		Integration,
		Campaign,
		Voucher
	}
}
