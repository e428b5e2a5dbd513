/*
 * When the attributes manager reports that the invoice lines need attributes, merges matching
 * lines and shows a dialog to choose them. If the user does not accept, it stops the invoice
 * without error. External-device runs throw a translated exception instead, unless the context
 * window is an ExchangeTableWT. The merged list replaces InvoiceDetails before the dialog opens,
 * so the merge stays even when the run stops.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.GC.Widgets;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ShowAttributesDialog : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier
        {
            get { return "ShowAttributesDialog"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            // The check gets the lines, board, user and document type. When it returns false, the
            // lines are left unmerged and no dialog appears.
            if (new RalnoRa.Business.AttributesRequestManager(_properties.DbContext).AttributesDocumentRequestRequired(_invoiceDetails.InvoiceDetails, _properties.Board.Id, _properties.User.Id, _properties.DocumentType))
            {
                if (_properties.FromExternalDevice && !(_properties.ContextWindow is XRest.ExchangeTableWT))
                {
                    throw new Exception(Language.Translate(44468));
                }
                List<DocumentBodyBE> attributesDocD = new List<DocumentBodyBE>();
                foreach (DocumentBodyBE docB in _invoiceDetails.InvoiceDetails)
                {
                    // Lines that match on item key (case-insensitive), attribute code and Guid are
                    // merged into the first by adding their quantities, and its totals are worked
                    // out again. The invoice keeps only the merged lines.
                    DocumentBodyBE elem = attributesDocD.Find(delegate(DocumentBodyBE x) { return x.ItemKeyId.Equals(docB.ItemKeyId, StringComparison.InvariantCultureIgnoreCase) && x.AttributesCode == docB.AttributesCode && x.Guid == docB.Guid; });
                    if (elem == null)
                        attributesDocD.Add(docB);
                    else
                    {
                        elem.Quantity += docB.Quantity;
                        // The surviving line's totals are recalculated after each merge. For
                        // example, quantities 2 and 3 become one line of 5, priced again.
                        new RalnoRa.Business.DocumentBodyBO(_properties.DbContext).CalculateBody(elem, true);
                    }
                }
                _invoiceDetails.InvoiceDetails = attributesDocD;
                AttributesRequestUI AttributesSelect = new AttributesRequestUI(WidgetUtil.GetActiveWindow(), attributesDocD, _properties.Board.Id, _properties.User.Id, _properties.DocumentType, false);
                // Accept is the default, so when the dialog has nothing to show the run continues
                // as if accepted.
                ResponseType resultSel = ResponseType.Accept;
                if (AttributesSelect.ShowWindow)
                    resultSel = (ResponseType)AttributesSelect.Run();
                // Any result other than Accept stops the invoice run without an error.
                if (resultSel != ResponseType.Accept)
                {
                    return InvoicingEngineResponses.StopWithNoErrorResponse();
                }
            }

            return response;
        }
    }
}
