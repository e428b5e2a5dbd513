/*
 * Records the invoice's loyalty effects once the document exists. For a valid subscriber on an
 * invoice, it inserts the movement. When the header also has points and local points are
 * integrated, it pushes those points on a background task. Otherwise, for an "NC" document type
 * whose global reference dictionary points back to earlier documents, it rebuilds each origin
 * document with just the referenced lines and sends them for refund. Any exception rolls back the
 * database transaction and reports an anomaly for the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Loyalty_Processor;
using RalnoRa.Utils;
using static RalnoRa.Utils.Extensions;
using RalnoRa.License;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    internal class LoyaltyProcessorOperations : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => "LoyaltyProcessorOperations";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            try
            {
                if (LoyaltyProcessor.Current.ValidateSubscriber(_properties.Customer) && _properties.DocumentType.IsInvoice())
                {
                    LoyaltyProcessor.Current.InsertMovement(_properties.DbContext, _properties.Customer, _invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails);

                    if (_invoiceDetails.InvoiceHeader.Points > 0 && LoyaltyProcessor.Current.IntegrateLocalPoints)
                    {
                        // The task is started without waiting on it and logs its own exceptions,
                        // so a points failure neither delays nor aborts the invoice.
                        var task = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                // Points are truncated toward zero before conversion, so 12.9
                                // becomes 12.
                                var pointsInteger = Convert.ToInt32(Math.Truncate(_invoiceDetails.InvoiceHeader.Points));
                                LoyaltyProcessor.Current.SetPointsManually(
                                    _properties.Customer,
                                    pointsInteger,
                                    LoyaltyPointMovementType.Add,
                                    LoyaltyManualPointMovementReason.XDPeopleResubmission,
                                    _invoiceDetails.InvoiceHeader.DocumentIdentifier);
                            }
                            catch (Exception e) { Log.Write(e); }
                        });
                    }
                }
                else if (ShouldRefundReferencedDocuments(out var groupedReferencesByDocument))
                {
                    var documentProvider = new SalesDocumentProvider(_properties.DbContext);
                    var rows = new List<LoyaltyProcessorReturnObject>();
                    int j = 1;
                    //execute movements of all original documents
                    foreach (var referencesFromDocument in groupedReferencesByDocument)
                    {
                        var document = documentProvider.Get<SalesDocument>(referencesFromDocument.Key);

                        // Origin documents that are missing, or that carry no loyalty customer
                        // identifier, are left out of the refund.
                        if (document == null || string.IsNullOrWhiteSpace(document.ExtraInfo.LoyaltyCustomerIdentifier))
                            continue;

                        var lines = new System.Collections.ObjectModel.ObservableCollection<SalesDocumentDetail>();
                        foreach (var reference in referencesFromDocument)
                        {
                            var line = document.Details.FirstOrDefault(x => x.Guid == reference.OriginBodyGuid);

                            if (line == null)
                                continue;

                            // Each matched line keeps only the referenced quantity: a referenced
                            // quantity of 2 against an original line of 5 refunds 2. Lines without
                            // a matching reference are dropped.
                            line.Quantity = reference.Quantity;
                            lines.Add(line);
                        }

                        document.Details.Clear();
                        document.Details = lines;
                        // j is incremented before use, so for document identifier X the first
                        // refund row is tagged X_2 and the next X_3.
                        j++;
                        rows.Add(new LoyaltyProcessorReturnObject(document, null, false, _invoiceDetails.InvoiceHeader.DocumentIdentifier + "_" + j));
                    }

                    // RefundDocument is called only when at least one origin document qualified.
                    if (rows.Count > 0)
                        LoyaltyProcessor.Current.RefundDocument(rows);
                }
            }
            catch (Exception ex)
            {
                // The rollback undoes the invoice's pending database work before the failure is
                // logged and the header is handed to LogAndThrowFcontaAnomaly.
                _properties.DbContext.RollbackTransaction();
                Log.Write("LoyaltyProcessorOperations was rolled back. Reason below.");
                Log.Write(ex);
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }

        /// <summary>
        /// Returns true only for an "NC" document type with a non-empty global reference
        /// dictionary, and then only if the customer is a valid subscriber or the provider reports
        /// a loyalty subscriber on the origin documents. The grouped references are output even
        /// when that final check returns false; on the earlier exits they stay null.
        /// </summary>
        private bool ShouldRefundReferencedDocuments(
            out IEnumerable<IGrouping<Guid, DocumentReferenceBE>> groupedReferencesByDocument)
        {
            groupedReferencesByDocument = null;

            if (!_properties.DocumentType.InvoiceType.Equals("NC"))
                return false;

            var refenceDictionary = GlobalVars.GlobalDictionaryDocumentReferences;
            if (refenceDictionary == null || refenceDictionary.Count <= 0)
                return false;

            // References are grouped by origin document GUID and materialized with ToList, so the
            // grouping is not recomputed when it is enumerated twice.
            groupedReferencesByDocument = GlobalVars.GlobalDictionaryDocumentReferences.Values.GroupBy(x => x.OriginDocumentGuid).ToList();

            if (LoyaltyProcessor.Current.ValidateSubscriber(_properties.Customer))
                return true;

            var provider = new SalesDocumentProvider();
            return provider.DocumentsHaveLoyaltySubscriber(groupedReferencesByDocument
                .Select(x => x.Key).ToList());
        }
    }
}
