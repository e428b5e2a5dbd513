/*
 * Receipt states take implicit values from 0, so Issued is 0 and ReturnedWithError is 6. A member
 * added in the middle would renumber every later member.
 */
using System;
using System.ComponentModel;

namespace RalnoRa.Utils
{
	
	[TypeConverter(typeof(EnumTypeConverter))]
		public enum BankReceiptStatus { 
		[EnumDisplayName(33890)]
		Issued, 
		[EnumDisplayName(33891)]
		Remitted, 
		[EnumDisplayName(33892)]
		Paid, 
		[EnumDisplayName(33893)]
		Returned, 
		[EnumDisplayName(33894)]
		Void,
		[EnumDisplayName(38607)]
		ManuallyPaid,
		[EnumDisplayName(38856)]
		ReturnedWithError

	}
}
