using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
	/// <summary>
	/// One action sent from a mobile client. The enum values are fixed numbers, so they must not be
	/// renumbered.
	/// </summary>
	public class MobileAction
	{
		public MobileAction ()
		{
		}

		/// <summary>
		/// The values are not sequential: GetTableContent (11) and GetSubTotal (31) sit beside
		/// Order (1) and SubTotal (3).
		/// </summary>
		public enum ActionType
		{
			Order = 1,
			GetTableContent = 11,
			Annul = 2,
			SubTotal = 3,
			GetSubTotal = 31,
			Account = 4,
			Transfer = 5,
			PartialPay = 6,
			Discount = 7,
		}

		public enum StatusType
		{
			Pending = 1,
			SentNotConfirmed = 2,
			Confirmed = 3,
		}
		public MobileAction.ActionType Action { get; set; }
		public int Id { get; set; }
		public long Time { get; set; }
		public MobileAction.StatusType Status { get; set; }
		public int Table {get;set;}
		public int[] TableLocation { get; set; }
		public int EmployeeId { get; set; }
		public List<MobileOrder> Orders { get; set; }
		public string AdditionalInfo {get;set;}
		public int AppVersion { get; set; }
		public string Guid {get;set;}
        public MobileCustomerData CustomerData { get; set; }
		public int PersonsNumber {get;set;}
	}
}
