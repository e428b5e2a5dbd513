/*
 * Holds one payment line of a sales document for the cashier operator. Each source constructor
 * copies the total, marks the line as a sale, derives the payment type from the source detail and
 * keeps that detail. Only one of InvoicePaymentDetail and ReceiptPaymentDetail is then set, and
 * the parameterless constructor leaves both null.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.BusinessAccountFlow.Operation {
    public class CashierSaleDetail {
        public CashierSaleDetail() { }

        public CashierSaleDetail(InvoicePaymentDetailsBE invoiceDetail) : this() {
            this.Amount = invoiceDetail.Total;
            this.MovementType = CashierMovementType.sales;
            this.Payment = invoiceDetail.PaymentType();
            this.InvoicePaymentDetail = invoiceDetail;
        }

        public CashierSaleDetail(ReceiptPaymentDetailBE receiptDetail) : this() {
            this.Amount = receiptDetail.Total;
            this.MovementType = CashierMovementType.sales;
            this.Payment = receiptDetail.PaymentType();
            this.ReceiptPaymentDetail = receiptDetail;
        }

        public PaymentTypeBE Payment { get; set; }
        public decimal Amount { get; set; }
        public CashierMovementType MovementType { get; set; }
        public string Comment { get; set; }

        public InvoicePaymentDetailsBE InvoicePaymentDetail { get; }
        public ReceiptPaymentDetailBE ReceiptPaymentDetail { get; }
        public SalesDocumentExtraInfo SalesDocumentExtraInfo { get; set; }
    }
}
