/*
 * For invoices whose InvoiceType is "VCH", builds a voucher from the header's document type,
 * series, number, creation date, Guid and total, then saves it. When saving succeeds, the voucher
 * is stored in XRestInvoiceProperties.Voucher for later steps. Any other invoice type passes
 * straight through with the default success.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    internal class GenerateVoucherFromDocument : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => "GenerateVoucherFromDocument";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            try
            {
                // Equals is called on InvoiceType itself, so the comparison is case-sensitive, and
                // a null type throws and ends in the rollback below.
                if (_invoiceDetails.InvoiceHeader.InvoiceType.Equals("VCH"))
                {
                    VoucherManager voucher = new VoucherManager(_properties.DbContext);
                    voucher.Init(_invoiceDetails.InvoiceHeader.DocumentTypeId, _invoiceDetails.InvoiceHeader.SerieId, _invoiceDetails.InvoiceHeader.Number);
                    voucher.SetCreationDate(_invoiceDetails.InvoiceHeader.CreationDate);
                    voucher.SetDocumentGuid(_invoiceDetails.InvoiceHeader.Guid);
                    voucher.SetTotalValue(_invoiceDetails.InvoiceHeader.Total);
                    if (voucher.Save())
                        _properties.Voucher = voucher.CurrentVoucher;
                }
            }
            catch (System.Exception err)
            {
                // Any exception rolls back the transaction shared through DbContext and logs the
                // cause. It then calls InvoicingEngineExceptions.LogAndThrowFcontaAnomaly with the
                // header.
                _properties.DbContext.RollbackTransaction();

                Log.Write("GenerateVoucherFromDocument was rolled back. Reason below.");
                Log.Write(err);

                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
