/*
 * Issues a Brazilian fiscal document for the invoice being built and keeps the engine's shared
 * state in line with the result. Setup pulls the invoice properties, board details and counter
 * from the engine, and the TEF authorization flow only when its properties were loaded. Execute
 * skips document types that need no fiscal document and otherwise calls IssueDocument. An
 * exception or a failed response reverses the TEF transaction first. On success the document info
 * is published to the engine and the header, and the invoice number may move to the fiscal number.
 */
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using RalnoRa.Utils;
using System.Linq;
using XRest.LR_Entity.InvoiceGeneration;
using static RalnoRa.Utils.Extensions;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class IssueBRFiscalDocument : IInvoiceStep
    {
        private InvoiceCounterProperties _counterProperties;
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private IInvoicingEngine _context;
        private ITefAuthorizationFlow _tefAuthorizationFlow;

        public string Identifier => "IssueBRFiscalDocument";

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = _context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = _context.GetProperties<BoardInvoiceDetails>();
            _counterProperties = _context.GetProperties<InvoiceCounterProperties>();

            // _tefAuthorizationFlow stays null when no TEF properties are loaded, so the ?.
            // reversal calls in Execute then do nothing.
            if (_context.ArePropertiesLoaded<TefAuthorizationProperties>())
                _tefAuthorizationFlow = _context.GetProperties<TefAuthorizationProperties>().AuthorizationFlow;
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            // Verificar se o documento precisa ser emitido com recibo fiscal da Sefaz
            if (!BRFiscalDocumentManager.ShouldIssueFiscalDocument(_properties.DocumentType))
                return response;

            // Emitir NF-Ce ou SAT
            var brFiscalDocumentManager = new BRFiscalDocumentManager(_properties.DbContext);
            brFiscalDocumentManager.ReportProgress += FiscalDocumentManager_ReportProgress;

            FunctionResponse<BRFiscalDocumentInfo> brfResponse = null;

            try
            {
                brfResponse = brFiscalDocumentManager
                    .IssueDocument(_invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails);
            }
            catch
            {
                // Desfazer transacao TEF, caso ocorra excecao.
                _tefAuthorizationFlow?.ReverseWithFeedback();
                // Rethrows the original exception with its stack after the reversal, so the engine
                // still sees the failure.
                throw;
            }

            // brfResponse is set here, because an exception from IssueDocument leaves through the
            // rethrow above.
            if (!brfResponse.Success)
            {
                // Desfazer transacao TEF, caso a emissao tenha falhado.
                _tefAuthorizationFlow?.ReverseWithFeedback();

                // A failed issue halts the invoice with a warning that carries the manager's error
                // text, instead of throwing.
                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = MessageImage.Warning,
                    MessageTitle = "Falha ao emitir documento fiscal",
                    Message = brfResponse.GetErrorMessage(),
                });
            }

            var brFiscalDocumentInfo = brfResponse.ResponseData;
            // Registering BRFiscalDocumentProperties lets later steps read the issued document
            // from the engine context, and the header gets the same object.
            _context.SetProperties(new BRFiscalDocumentProperties{ FiscalDocumentInfo = brFiscalDocumentInfo });
            _invoiceDetails.InvoiceHeader.BrFiscalDocumentInfo = brFiscalDocumentInfo;

            AdjustInvoiceNumberWhenItWasIssuedInContingency(brFiscalDocumentInfo);

            return response;
        }

        private void AdjustInvoiceNumberWhenItWasIssuedInContingency(BRFiscalDocumentInfo fiscalDocumentInfo)
        {
            // Only a contingency document whose number is ahead of the counter changes anything.
            // With counter 120 and fiscal number 125, the counter and header number both become
            // 125; with 118, nothing is touched.
            if (!fiscalDocumentInfo.IssuedInContingency || fiscalDocumentInfo.Number <= _counterProperties.Counter.Counter)
                return;

            _counterProperties.Counter.Counter = fiscalDocumentInfo.Number;
            _invoiceDetails.InvoiceHeader.Number = fiscalDocumentInfo.Number;
            // Select runs lazily, so ToList is what actually applies the updates. Each payment
            // line, and its voucher detail when one is present, is relinked to the new number,
            // series and document type.
            _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList = 
                _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList.Select(o =>
                {
                    o.InvoiceNumber = _invoiceDetails.InvoiceHeader.Number;
                    o.SerieId = _invoiceDetails.InvoiceHeader.SerieId;
                    o.DocumentTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId;
                    if (o.VoucherPaymentDetail != null)
                    {
                        o.VoucherPaymentDetail.DocSerieId = _invoiceDetails.InvoiceHeader.SerieId;
                        o.VoucherPaymentDetail.DocNumber = _invoiceDetails.InvoiceHeader.Number;
                        o.VoucherPaymentDetail.DocTypeId = _invoiceDetails.InvoiceHeader.DocumentTypeId;
                    }

                    return o;
                }).ToList();
        }

        /// <summary>
        /// Progress messages go to the items selection window's total field unless the invoice
        /// comes from an external device. Pending GTK events are then run so the text is drawn
        /// while issuing is still under way.
        /// </summary>
        private void FiscalDocumentManager_ReportProgress(object sender, FiscalDocumentProgressEventArgs e)
        {
            if (_properties.FromExternalDevice)
                return;

            ItemsSelectionWT.GetInstance().SetTotalValue(e.Message);

            while (Gtk.Application.EventsPending())
                Gtk.Application.RunIteration();
        }
    }
}
