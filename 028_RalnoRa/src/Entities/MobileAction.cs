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
			// The names the order server and the self-service terminals give the same actions.
			Create = Order,
			Update = Annul,
			Delete = SubTotal,
			Insert = Account,
			Truncate = Transfer,
			RawQuery = PartialPay,
			Synchronization = Discount,
			Bill = Account,
			AddOrder = Order,
			VoidOrder = Annul,
			PayBill = Account,
			TransferAccount = Transfer,
			// The card payment service's names: it reads a table's bill, then closes it.
			Read = GetTableContent,
			CloseOrder = Account,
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
		/// <summary>How the action was paid (the last line may be the change given back).</summary>
		public List<MobilePaymentDetail> PaymentDetails { get; set; } = new List<MobilePaymentDetail>();
		/// <summary>Payments taken on the device itself (by card), linked to the document they pay.</summary>
		public List<RalnoRa.Entities.SyncServer.MobileEntities.MobileExternalPaymentDetail> ExternalPaymentDetails { get; set; }
		/// <summary>The protocol of the message that carried the action (see PostActionMessage).</summary>
		public int ProtocolVersion { get; set; }
	}
}
