/*
 * Three base members, 0 to 2, each with several aliases. None, Delete and CancelDocument all equal
 * ANULADOC, which is 0, so default(DocumentEdit) may be read as any of these names.
 */
using System.ComponentModel;

namespace RalnoRa.Utils
{
	[TypeConverter(typeof(EnumTypeConverter))]
	public enum DocumentEdit
	{
		[EnumDisplayName (30274)]
		ANULADOC = 0,
		[EnumDisplayName (30275)]
		ALTERDOC = 1,
		[EnumDisplayName (30276)]
		ALTERDOCPAYMENT = 2,
		None = ANULADOC,
		Delete = ANULADOC,
		CancelDocument = ANULADOC,
		EditInvoice = ALTERDOC,
		ReEdit = ALTERDOC,
		EditPayments = ALTERDOCPAYMENT,
		ChangePaymentMethod = ALTERDOCPAYMENT
	}
}
