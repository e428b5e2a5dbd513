using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest.Util
{
	/// <summary>
	/// Card terminal (TpaMachine.Current) charges and refunds of the documents the POS pays and
	/// voids: the payment line of the terminal's payment type (its configuration's PaymentTypeId) is
	/// charged or refunded through TpaMachineTransactionManager, which keeps the terminal's answer in
	/// the line's TPAPaymentDetail. paymentInfo is a list of payment lines, a document header or a
	/// receipt header.
	/// </summary>
	public static class TpaMachineTransactionHelpers
	{
		/// <summary>
		/// True when nothing is to be charged (no terminal, a document with a payment period or left
		/// on the checking account, no line of the terminal's payment type) or the terminal accepted
		/// the charge; false when it refused it. A header without payment lines gets the line of its
		/// payment type first. saveTPADetail stores the terminal's detail at once (for a document
		/// already saved). Handhelds cannot take a card terminal payment.
		/// </summary>
		public static bool Purchase(bool checkIfDocumentHasPaymentPeriod, bool sendToCheckingAccount, object paymentInfo,
			bool fromExternalDevice, bool saveTPADetail = false, DbUniversal dbContext = null)
		{
			if (paymentInfo is DocumentHeaderBE header && header.InvoicePaymentDetailsList == null)
			{
				header.InvoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>
				{
					new InvoicePaymentDetailsBE(header.Number, header.SerieId, header.DocumentTypeId, header.CurrencyId,
						header.CurrencyRate, header.PaymentType, header.PaidAmount, header.PaymentTypeEntity?.PaymentMechanism,
						false, header.PaymentTypeEntity?.SendToCheckingAccount ?? false, 0)
				};
			}

			if (!TpaMachine.HasConfiguredMachine || TpaMachine.Current.CurrentConfig == null || !checkIfDocumentHasPaymentPeriod || sendToCheckingAccount)
				return true;

			ITPAPayment tpaPayment = FindTpaPayment(paymentInfo);
			if (tpaPayment == null)
				return true;

			if (fromExternalDevice)
				throw new Exception("TPA - Não compatível com dispositivos móveis.");

			TPAPaymentDetail tpaPaymentDetail = NewTpaPaymentDetail(paymentInfo, tpaPayment);
			if (!TpaMachineTransactionManager.ExecutePurchaseTransaction(tpaPayment, tpaPaymentDetail, saveTPADetail, dbContext ?? Db.CurrentDatabase))
				return false;

			tpaPayment.Total = tpaPaymentDetail.Amount;
			return true;
		}

		/// <summary>
		/// Charges the payment lines of a document that is not saved yet (their detail is saved with
		/// the document).
		/// </summary>
		public static bool Purchase(bool checkIfDocumentHasPaymentPeriod, bool sendToCheckingAccount,
			List<InvoicePaymentDetailsBE> invoicePaymentDetailsList, DbUniversal dbContext)
		{
			return Purchase(checkIfDocumentHasPaymentPeriod, sendToCheckingAccount, invoicePaymentDetailsList, false, false, dbContext);
		}

		/// <summary>
		/// Gives back through the terminal what it charged for the document. With allowCancel the
		/// operator is asked and may keep the charge; otherwise the refund is announced and made.
		/// True when nothing was charged through the terminal or it was given back; false when the
		/// operator declined, the charge has no identification the terminal knows, or the terminal
		/// refused.
		/// </summary>
		public static bool Refund(object paymentInfo, bool allowCancel = true, DbUniversal dbContext = null)
		{
			if (!TpaMachine.HasConfiguredMachine || TpaMachine.Current.CurrentConfig == null || paymentInfo == null)
				return true;

			dbContext = dbContext ?? Db.CurrentDatabase;
			ITPAPayment tpaPayment = FindTpaPayment(paymentInfo);
			if (tpaPayment != null && tpaPayment.TPAPaymentDetail == null && tpaPayment.ChildGuid != Guid.Empty)
				tpaPayment.TPAPaymentDetail = new TPAPaymentDetailProvider(dbContext).Get(tpaPayment.ChildGuid);

			TPAPaymentDetail tpaPaymentDetail = tpaPayment?.TPAPaymentDetail;
			if (tpaPaymentDetail == null)
				return true;

			MessageResult answer = allowCancel
				? MessageDispatcher.Show("Este documento foi pago com recurso ao TPA.\nDeseja fazer a devolução a partir do TPA?", "Devolução TPA", MessageButton.YesNo, MessageImage.Question)
				: MessageDispatcher.Show("Este documento foi pago com recurso ao TPA, irá ser feita a devolução.", "Devolução TPA", MessageButton.OK, MessageImage.Warning);
			if (answer != MessageResult.Yes && answer != MessageResult.OK)
				return false;

			if (string.IsNullOrEmpty(tpaPaymentDetail.PaymentIdentification))
			{
				MessageDispatcher.Show("Não foi possível fazer a devolução a partir do TPA, pois a identificação do pagamento não existe.", "Devolução TPA", MessageButton.OK, MessageImage.Warning);
				return false;
			}

			tpaPaymentDetail.DeferredDate = DateTime.Now;
			return TpaMachineTransactionManager.ExecuteRefundTransaction(tpaPayment, tpaPaymentDetail,
				tpaPaymentDetail.PaymentIdentification, true, dbContext);
		}

		/// <summary>
		/// The first payment line of the terminal's payment type.
		/// </summary>
		private static ITPAPayment FindTpaPayment(object paymentInfo)
		{
			int tpaPaymentTypeId = TpaMachine.Current.CurrentConfig.PaymentTypeId;
			switch (paymentInfo)
			{
				case List<InvoicePaymentDetailsBE> payments:
					return payments.FirstOrDefault(p => p != null && p.PaymentTypeId == tpaPaymentTypeId);
				case DocumentHeaderBE header:
					return header.InvoicePaymentDetailsList?.FirstOrDefault(p => p != null && p.PaymentTypeId == tpaPaymentTypeId);
				case ReceiptHeaderBE receipt:
					return receipt.ReceiptPaymentDetailList?.FirstOrDefault(p => p != null && p.PaymentTypeId == tpaPaymentTypeId);
				default:
					return null;
			}
		}

		/// <summary>
		/// The charge of the line: the document it belongs to, and its amount with the tip (a receipt
		/// line charges its net amount).
		/// </summary>
		private static TPAPaymentDetail NewTpaPaymentDetail(object paymentInfo, ITPAPayment tpaPayment)
		{
			var detail = new TPAPaymentDetail { Guid = Guid.NewGuid(), DeferredDate = DateTime.Now };
			if (tpaPayment is ReceiptPaymentDetailBE receiptPayment && paymentInfo is ReceiptHeaderBE receipt)
			{
				detail.DocumentTypeId = receipt.DocumentTypeId;
				detail.DocumentSerieId = receipt.SerieId;
				detail.DocumentNumber = receipt.Number;
				detail.PaymentTypeId = receiptPayment.PaymentTypeId;
				detail.Amount = receiptPayment.NetAmount;
			}
			else if (tpaPayment is InvoicePaymentDetailsBE payment)
			{
				detail.DocumentTypeId = payment.DocumentTypeId;
				detail.DocumentSerieId = payment.SerieId;
				detail.DocumentNumber = payment.InvoiceNumber;
				detail.PaymentTypeId = payment.PaymentTypeId;
				detail.Amount = payment.Total + payment.TipValue;
			}

			return detail;
		}
	}
}
