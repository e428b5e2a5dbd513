using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Presenter
{
    /// <summary>
    /// Holds the payment line being paid (PaymentDetail) and asks the screen, through its events,
    /// for the details a payment mechanism needs: the bank data of a bank payment, the MB WAY or
    /// Guita transaction, the voucher that pays it or the card terminal operation. Each Show...
    /// raises its event and, when the screen answers (Handled), stores the answer on PaymentDetail
    /// and returns true; without a subscriber, or when the screen cancels, it returns false and the
    /// payment line is left as it was.
    /// </summary>
    public class PaymentDetailsPresenter : PresenterBase<InvoicePaymentDetailsBE>
    {
        public event EventHandler<DocumentPaymentBankDetailsRequestEventArgs> DocumentPaymentBankDetailsRequest;
        public event EventHandler<DocumentPaymentMBWayDetailsRequestEventArgs> DocumentPaymentMBWayDetailsRequest;
        public event EventHandler<DocumentPaymentGuitaDetailsRequestEventArgs> DocumentPaymentGuitaDetailsRequest;
        public event EventHandler<DocumentVoucherPaymentRequestEventArgs> DocumentVoucherPaymentRequest;
        public event EventHandler<DocumentTPAPaymentDetailsRequestEventArgs> DocumentTPAPaymentDetailsRequest;

        /// <summary>The payment line the requests are about.</summary>
        public InvoicePaymentDetailsBE PaymentDetail { get; set; }

        /// <summary>
        /// Asks for the bank data (account, cheque number, deferred date). cupTransaction marks a
        /// request made while closing a sale (the bank detail is then mandatory).
        /// </summary>
        public bool ShowPaymentBankDetail(bool cupTransaction = false)
        {
            var handler = DocumentPaymentBankDetailsRequest;
            if (handler == null || PaymentDetail == null)
                return false;

            var args = new DocumentPaymentBankDetailsRequestEventArgs(PaymentDetail) { Mandatory = cupTransaction };
            handler(this, args);
            if (!args.Handled)
                return false;

            PaymentDetail.PaymentBankDetail = args.PaymentBankDetail;
            return true;
        }

        /// <summary>Asks for the MB WAY transaction of the payment line.</summary>
        public bool ShowPaymentMBWayDetail(bool cupTransaction = false)
        {
            var handler = DocumentPaymentMBWayDetailsRequest;
            if (handler == null || PaymentDetail == null)
                return false;

            var args = new DocumentPaymentMBWayDetailsRequestEventArgs(PaymentDetail) { Mandatory = cupTransaction };
            handler(this, args);
            if (!args.Handled)
                return false;

            PaymentDetail.PaymentMBWayDetail = args.PaymentMBWayDetail;
            return true;
        }

        /// <summary>Asks for the Guita transaction of the payment line.</summary>
        public bool ShowPaymentGuitaDetail(bool cupTransaction = false)
        {
            var handler = DocumentPaymentGuitaDetailsRequest;
            if (handler == null || PaymentDetail == null)
                return false;

            var args = new DocumentPaymentGuitaDetailsRequestEventArgs(PaymentDetail) { Mandatory = cupTransaction };
            handler(this, args);
            if (!args.Handled)
                return false;

            PaymentDetail.PaymentGuitaDetail = args.PaymentGuitaDetail;
            return true;
        }

        /// <summary>
        /// Asks for the voucher that pays currentPaymentAmount of the document; singlePayment tells
        /// the screen the voucher pays the whole document.
        /// </summary>
        public bool ShowVoucherPayment(Document document, decimal currentPaymentAmount, bool singlePayment = false)
        {
            var handler = DocumentVoucherPaymentRequest;
            if (handler == null || PaymentDetail == null)
                return false;

            var args = new DocumentVoucherPaymentRequestEventArgs(document, currentPaymentAmount, singlePayment);
            handler(this, args);
            if (!args.Handled || args.VoucherPaymentDetail == null)
                return false;

            PaymentDetail.VoucherPaymentDetail = args.VoucherPaymentDetail;
            if (args.VoucherPaymentDetail.Amount != 0)
                PaymentDetail.Total = args.VoucherPaymentDetail.Amount;
            return true;
        }

        /// <summary>
        /// Asks the card terminal to run the operation identified by paymentIdentification (a
        /// charge, or the refund of an earlier charge).
        /// </summary>
        public bool ShowTPAPaymentDetail(string paymentIdentification)
        {
            var handler = DocumentTPAPaymentDetailsRequest;
            if (handler == null || PaymentDetail == null)
                return false;

            var args = new DocumentTPAPaymentDetailsRequestEventArgs(PaymentDetail, paymentIdentification);
            handler(this, args);
            if (!args.Handled)
                return false;

            if (args.TPAPaymentDetail != null)
                PaymentDetail.TPAPaymentDetail = args.TPAPaymentDetail;
            return true;
        }

        #region PresenterBase members

        /// <summary>Only the line being paid: payment lines are saved with their document.</summary>
        public override List<InvoicePaymentDetailsBE> GetEntityList(bool LoadFullData = false)
        {
            return PaymentDetail == null ? new List<InvoicePaymentDetailsBE>() : new List<InvoicePaymentDetailsBE> { PaymentDetail };
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(InvoicePaymentDetailsBE value, bool isNew)
        {
            PaymentDetail = value;
            return true;
        }

        public override bool Save(object value, bool isNew)
        {
            return value is InvoicePaymentDetailsBE detail && Save(detail, isNew);
        }

        public override bool Delete(InvoicePaymentDetailsBE value)
        {
            if (ReferenceEquals(PaymentDetail, value))
                PaymentDetail = null;
            return true;
        }

        public override bool Delete(object value)
        {
            return value is InvoicePaymentDetailsBE detail && Delete(detail);
        }

        #endregion
    }

    /// <summary>Base of the payment detail requests: the payment line and the screen's answer.</summary>
    public abstract class DocumentPaymentRequestEventArgs : EventArgs
    {
        protected DocumentPaymentRequestEventArgs(InvoicePaymentDetailsBE paymentDetail)
        {
            PaymentDetail = paymentDetail;
        }

        public InvoicePaymentDetailsBE PaymentDetail { get; }

        /// <summary>The request is made while closing a sale: the screen may not skip it.</summary>
        public bool Mandatory { get; set; }

        public bool Handled { get; set; }
    }

    public class DocumentPaymentBankDetailsRequestEventArgs : DocumentPaymentRequestEventArgs
    {
        public DocumentPaymentBankDetailsRequestEventArgs(InvoicePaymentDetailsBE paymentDetail) : base(paymentDetail)
        {
            PaymentBankDetail = paymentDetail?.PaymentBankDetail;
        }

        public PaymentBankDetail PaymentBankDetail { get; set; }
    }

    public class DocumentPaymentMBWayDetailsRequestEventArgs : DocumentPaymentRequestEventArgs
    {
        public DocumentPaymentMBWayDetailsRequestEventArgs(InvoicePaymentDetailsBE paymentDetail) : base(paymentDetail)
        {
            PaymentMBWayDetail = paymentDetail?.PaymentMBWayDetail;
        }

        public PaymentMBWayDetail PaymentMBWayDetail { get; set; }
    }

    public class DocumentPaymentGuitaDetailsRequestEventArgs : DocumentPaymentRequestEventArgs
    {
        public DocumentPaymentGuitaDetailsRequestEventArgs(InvoicePaymentDetailsBE paymentDetail) : base(paymentDetail)
        {
            PaymentGuitaDetail = paymentDetail?.PaymentGuitaDetail;
        }

        public PaymentGuitaDetail PaymentGuitaDetail { get; set; }
    }

    public class DocumentTPAPaymentDetailsRequestEventArgs : DocumentPaymentRequestEventArgs
    {
        public DocumentTPAPaymentDetailsRequestEventArgs(InvoicePaymentDetailsBE paymentDetail, string tpaPaymentIdentification) : base(paymentDetail)
        {
            TPAPaymentIdentification = tpaPaymentIdentification;
            TPAPaymentDetail = paymentDetail?.TPAPaymentDetail;
        }

        /// <summary>The identification of the terminal operation (of the charge to refund, for a refund).</summary>
        public string TPAPaymentIdentification { get; }

        public TPAPaymentDetail TPAPaymentDetail { get; set; }
    }

    public class DocumentVoucherPaymentRequestEventArgs : EventArgs
    {
        public DocumentVoucherPaymentRequestEventArgs(Document document, decimal currentPaymentAmount, bool singlePayment)
        {
            Document = document;
            CurrentPaymentAmount = currentPaymentAmount;
            SinglePayment = singlePayment;
        }

        public Document Document { get; }
        public decimal CurrentPaymentAmount { get; }
        public bool SinglePayment { get; }
        public VoucherPaymentDetail VoucherPaymentDetail { get; set; }
        public bool Handled { get; set; }
    }
}
