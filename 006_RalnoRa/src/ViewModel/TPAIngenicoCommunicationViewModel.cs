using System;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The card terminal dialog (022 TPAIngenicoCommunicationView): a payment line charged through
    /// the configured terminal (TpaMachine), or given back when it carries the terminal's payment
    /// identification; or a terminal operation of the main window (its menu, opening or closing the
    /// accounting period). When it is done the dialog is asked to close, cancelled when the terminal
    /// refused; a charge's answer is kept in TPAPaymentDetail for the payment screens to store.
    /// </summary>
    public class TPAIngenicoCommunicationViewModel : BindableBase
    {
        private readonly InvoicePaymentDetailsBE _paymentDetail;

        public TPAIngenicoCommunicationViewModel(TPAOperation operation)
        {
            IsOperation = true;
            Operation = operation;
        }

        public TPAIngenicoCommunicationViewModel(InvoicePaymentDetailsBE paymentDetail, string tpaPaymentIdentification)
        {
            _paymentDetail = paymentDetail;
            TPAPaymentIdentification = tpaPaymentIdentification;
        }

        public event EventHandler<GC.ViewModel.TAPIngenicoCloseWindowEventArgs> CloseWindowRequest;

        public bool IsOperation { get; }

        public TPAOperation Operation { get; }

        public string TPAPaymentIdentification { get; }

        public TPAPaymentDetail TPAPaymentDetail { get; private set; }

        public void OpenMainMenu()
        {
            OnCloseWindowRequest(TpaMachine.TryOpenMainMenu());
        }

        public void OpenAccountingPeriod()
        {
            OnCloseWindowRequest(TpaMachine.TryOpenAccountingPeriod());
        }

        public void CloseAccountingPeriod()
        {
            OnCloseWindowRequest(TpaMachine.TryCloseAccountingPeriod());
        }

        /// <summary>Charges the payment line (with its tip) through the terminal.</summary>
        public void Purchase()
        {
            TPAPaymentDetail detail = NewDetail();
            bool charged = TpaMachineTransactionManager.ExecutePurchaseTransaction(_paymentDetail, detail, false, Db.CurrentDatabase);
            if (charged)
                TPAPaymentDetail = detail;
            OnCloseWindowRequest(charged);
        }

        /// <summary>Gives the payment line's amount back through the terminal, by the charge's identification.</summary>
        public void Refund()
        {
            TPAPaymentDetail detail = NewDetail();
            bool refunded = TpaMachineTransactionManager.ExecuteRefundTransaction(_paymentDetail, detail, TPAPaymentIdentification, false, Db.CurrentDatabase);
            if (refunded)
                TPAPaymentDetail = detail;
            OnCloseWindowRequest(refunded);
        }

        private TPAPaymentDetail NewDetail()
        {
            return new TPAPaymentDetail
            {
                Guid = Guid.NewGuid(), DeferredDate = DateTime.Now, DocumentTypeId = _paymentDetail.DocumentTypeId, DocumentSerieId = _paymentDetail.SerieId,
                DocumentNumber = _paymentDetail.InvoiceNumber, PaymentTypeId = _paymentDetail.PaymentTypeId, Amount = _paymentDetail.Total + _paymentDetail.TipValue
            };
        }

        private void OnCloseWindowRequest(bool done)
        {
            CloseWindowRequest?.Invoke(this, new GC.ViewModel.TAPIngenicoCloseWindowEventArgs { Cancel = !done });
        }
    }
}

namespace RalnoRa.GC.ViewModel
{
    /// <summary>The card terminal dialog may close; Cancel when the terminal did not do what was asked.</summary>
    public class TAPIngenicoCloseWindowEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}
