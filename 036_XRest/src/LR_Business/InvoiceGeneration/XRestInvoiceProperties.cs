/*
 * Shared invoice state handed to the engine's Setup, which registers it under its own type so
 * every step can fetch it with GetProperties. It carries the database context, board, user,
 * payment data, document type and series. It also holds flags that decide which steps act. The
 * engine replaces DbContext with a clone during Setup.
 */
using Gtk;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using XRest.LR_Business;
using static RalnoRa.Utils.Constant;
using RalnoRa.Entities.Constants;

namespace XRest.LR_Business.InvoiceGeneration
{
	public class XRestInvoiceProperties : IInvoiceProperties, IInvoiceStepProperties
	{
		public DbUniversal DbContext { get; set; }

		public SaleZoneAreaObjectBE Board { get; set; }

		public UserBE User { get; set; }
		public PaymentTypeBE PaymentTypeBE { get; set; }

		public bool FromExternalDevice { get; set; }
		public int Terminal { get; set; }
		public int PaymentModeId { get; set; }

		public List<InvoicePaymentDetailsBE> InvoicePaymentDetailsList { get; set; }
		public bool PrePayment { get; set; }
		public bool PrePaymentConsumption { get; set; }
		public bool ExternalFunction { get; set; }
		public decimal ExchangeValue { get; set; }
		public decimal DeliveredValue { get; set; }
		public decimal TipValue { get; set; }
		public Entity Customer { get; set; }

		public DeliveryPrintBE DeliveryPrinter { get; set; }

		public Window ContextWindow { get; set; }

		public XConfigDocumentsTypesBE DocumentType { get; set; }
		public XConfigDocumentsSeriesBE DocumentSeries { get; set; }

		public bool AllowContractValidation { get; set; }

		public Voucher Voucher { get; set; }

		public string OriginalDisplayValue { get; set; }

		public bool IsDelivery
		{
			// Boards numbered at or above GlobalDeliveryBoard count as delivery. For example, with
			// a threshold of 1000, board 1000 is delivery and board 999 is not.
			get { return Board.Id >= GlobalVars.GlobalDeliveryBoard; }
		}

		public bool FromXDOrders
		{
			// External device orders exclude delivery boards and sales made from ExchangeTableWT.
			// Steps use this to skip list refreshes or choose non-interactive requesters.
			get { return FromExternalDevice && !IsDelivery && !(ContextWindow is ExchangeTableWT); }
		}

		public bool AllowVatRequest { get; set; }
		public PaymentFeeConfigurations PaymentFeeConfig { get; set; }
		public bool CancelPayment { get; set; }
		public BusinessAccount SelectedCashier { get; set; }
		public XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails OutputBoardInvoiceDetails { get; set; }
		public decimal LoyaltyDiscountAmount { get; set; }
		
		/// <summary>
		/// It is created once with the object and has no setter, so the same instance is kept for
		/// the object's lifetime.
		/// </summary>
		public Steps.ResetAllFlagsProperties ResetAllFlagsSetup { get; } = new Steps.ResetAllFlagsProperties();

		public bool RequestLoyaltyProcessorSubscriberData { get; set; } = true;

		public bool RequestLoyaltyPointsDiscount { get; set; } = true;
		public int WaitForBillingEngineLockTimeout { get; set; } = 500;
	}
}
