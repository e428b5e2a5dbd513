/*
 * Document amount fields 0 to 3, each with a display name.
 */
namespace RalnoRa.Utils
{
	public enum DocumentFieldsEnum
	{
		[EnumDisplayName (36935)]
		TotalAmount = 0,
		[EnumDisplayName (36936)]
		NetAmount = 1,
		[EnumDisplayName (36937)]
		TaxAmount = 2,
		[EnumDisplayName (36938)]
		PaidAmount = 3
	}
}
