/*
 * Builds a credit note that reverses the advancement lines of the current sales document, using
 * the series, document type and payment type held in the global advancement settings. The public
 * GenerateCreditNote looks up those settings. It may swap the series for the current document's
 * own series after asking the user, then validates the result, and only then runs the private
 * overload. That overload prepares a new document through a SalesDocumentManager, copies the
 * advancement lines with negated quantities, moves their references, calculates, attaches payment
 * lines, validates and saves. Both the current document and the new one are changed along the way.
 * The original advancement lines leave the current document only after a successful save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;

namespace RalnoRa.Business
{
    public class AdvancementFunction
    {
        /// <summary>
        /// Database context handed to the SalesDocumentManager that builds the credit note.
        /// </summary>
        private readonly DbUniversal _context;

        /// <summary>
        /// Source document whose advancement lines, references and payment details are changed in
        /// place by every public method.
        /// </summary>
        private readonly ItemTransactionDocument _currentDocument;

        public AdvancementFunction(DbUniversal context, ItemTransactionDocument currentDocument)
        {
            _context = context;
            _currentDocument = currentDocument;
        }

        /// <summary>
        /// The response starts as successful and collects errors from both the series check and
        /// validation. Each setting is looked up by id with FirstOrDefault, so an id missing from
        /// its global list becomes null, and validation then reports it.
        /// </summary>
        public FunctionResponse<SalesDocument> GenerateCreditNote()
        {
            var response = new FunctionResponse<SalesDocument>(true);
            var selectedSeriesId = GlobalVars.GlobalXConfigBE.OtherConfigurations.AdvancementFunctionSettings.Serie;
            var selectedSeries = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == selectedSeriesId);

            var selectedDocTypeId = GlobalVars.GlobalXConfigBE.OtherConfigurations.AdvancementFunctionSettings.DocumentType;
            var selectedDocType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == selectedDocTypeId);

            var selectedPaymentTypeId = GlobalVars.GlobalXConfigBE.OtherConfigurations.AdvancementFunctionSettings.PaymentType;
            var selectedPaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == selectedPaymentTypeId);

            // Runs before validation so that the series actually validated is the final one:
            // either the fallback from DocumentSeriesSelector or the clone of the current
            // document's series.
            selectedSeries = SetSelectedSeries(selectedSeries, selectedDocType, response);
            response.Merge(ValidateAdvancementFunctionSettings(selectedSeries, selectedDocType, selectedPaymentType));
            if (!response.Success)
            {
                return response;
            }

            return GenerateCreditNote(selectedSeries, selectedDocType, selectedPaymentType);
        }

        /// <summary>
        /// If no configured series is found but the document type is, it falls back to
        /// DocumentSeriesSelector for that type. If the current document's series bills through
        /// Invoicing and the chosen series does not (a null series counts as not), the user is
        /// asked, defaulting to Yes. Yes replaces the series with a clone of the current document's
        /// series. No appends an error to the shared response and returns the series unchanged, so
        /// the caller still runs validation and then stops on the failed response.
        /// </summary>
        private XConfigDocumentsSeriesBE SetSelectedSeries(XConfigDocumentsSeriesBE selectedSeries, XConfigDocumentsTypesBE selectedDocType, FunctionResponse<SalesDocument> response)
        {
            if (selectedSeries == null && selectedDocType != null)
            {
                selectedSeries = DocumentSeriesSelector.SelectEntity(selectedDocType.Id);
            }

            if (_currentDocument.SeriesEntity.SourceBilling == (int)ESourceBilling.Invoicing &&
                selectedSeries?.SourceBilling != (int)ESourceBilling.Invoicing)
            {
                if (MessageDispatcher.Show("A série configurada para a função adiantamento, não é uma série de faturação electrónica, e a entidade selecionada obriga a que seja usada uma série de faturação eletrónica.\nDeseja seguir e usar a série do documento atual?", "Função Adiantamento", MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
                {
                    selectedSeries = _currentDocument.SeriesEntity.Clone();
                }
                else
                {
                    response.AppendError("A entidade selecionada obriga a que seja usada uma série de faturação eletrónica.");
                }
            }

            return selectedSeries;
        }

        /// <summary>
        /// Step order matters. The copied lines must exist before references are rewired, and
        /// Calculate runs before payment lines are attached. Payment lines are added to the current
        /// document before the save attempt and stay there whatever Save returns.
        /// </summary>
        private FunctionResponse<SalesDocument> GenerateCreditNote(XConfigDocumentsSeriesBE selectedSeries, XConfigDocumentsTypesBE selectedDocType, PaymentTypeBE selectedPaymentType)
        {
            var response = new FunctionResponse<SalesDocument>();

            var currentDoc = _currentDocument;
            var manager = PrepareNewDocument(selectedSeries, selectedDocType, selectedPaymentType);

            var usedAdvancementDetails = PrepareDetailsForNewDocument(manager);

            CreateReferenceToDocAdvancementUsed(usedAdvancementDetails, manager);

            manager.Calculate();

            GeneratePaymentDetails(selectedPaymentType, manager);

            // Only Validate, Save and the steps after them are caught here, and an exception
            // becomes the response's error message. Exceptions from the earlier preparation steps
            // reach the caller.
            try
            {
                manager.Validate();

                // When Save returns false, the advancement lines remain on the current document.
                if (!manager.Save())
                {
                    response.AppendError("Não foi possível gravar a nota de crédito.");
                    return response;
                }

                // Conversion flags are refreshed only when Save reports success.
                new SalesDocumentProvider().ForceUpdateConversionFlag(manager.CurrentDocument.DocumentReferences);

                response.Success = true;
                manager.CurrentDocument.IsNew = false;
                response.ResponseData = (SalesDocument)manager.CurrentDocument;

                // These are the original detail objects returned by PrepareDetailsForNewDocument,
                // not the clones. They are removed from the current document only after a
                // successful save.
                usedAdvancementDetails.ForEach(detail =>
                {
                    currentDoc.Details.Remove(detail);
                });
            }
            catch (Exception e)
            {
                response.AppendError(e.Message);
            }

            return response;
        }

        /// <summary>
        /// Removes the advancement lines from the current document and records their tax-included
        /// amount as a payment line, without creating a credit note. If PaidAmount is above 0, the
        /// line is appended to the existing payments. If it is exactly 0, the payments are replaced
        /// by that single line. A negative PaidAmount leaves the payments untouched, although the
        /// lines are still removed.
        /// </summary>
        public void GeneratePaymentDetails()
        {
            var advancementDetails = _currentDocument.Details.Where(x => x.Item.ItemType == (int)EItemTypes.Advancement).ToList();

            // With no advancement lines, the method returns before touching the details or the
            // payments.
            if (advancementDetails == null || advancementDetails.Count <= 0)
            {
                return;
            }

            advancementDetails.ForEach(detail =>
            {
                _currentDocument.Details.Remove(detail);
            });

            var selectedPaymentTypeId = GlobalVars.GlobalXConfigBE.OtherConfigurations.AdvancementFunctionSettings.PaymentType;
            var selectedPaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == selectedPaymentTypeId);

            if (_currentDocument.PaidAmount > 0)
            {
                var newPayment = new InvoicePaymentDetailsBE(_currentDocument, selectedPaymentType, _currentDocument.AdvancementTaxIncludedAmount);
                _currentDocument.PaymentDetails.Add(newPayment);
            }
            else if (_currentDocument.PaidAmount == 0)
            {
                _currentDocument.PaymentDetails = new List<InvoicePaymentDetailsBE>(1)
                {
                    new InvoicePaymentDetailsBE(_currentDocument, selectedPaymentType, _currentDocument.AdvancementTaxIncludedAmount)
                };
            };
        }

        /// <summary>
        /// Creates a sales manager, initialises it with the type and series ids, and copies the
        /// entity and payment mode from the current document. It sets a fixed emission reason
        /// describing a VAT regularisation for advancements. It needs non-null series and type,
        /// which the public path guarantees through validation.
        /// </summary>
        private SalesDocumentManager PrepareNewDocument(XConfigDocumentsSeriesBE selectedSeries, XConfigDocumentsTypesBE selectedDocType, PaymentTypeBE selectedPaymentType)
        {
            var manager = new SalesDocumentManager(_context, EDocumentType.Sales);

            manager.Init(selectedDocType.Id, selectedSeries.Id, true);
            manager.SetEntity(_currentDocument.Entity, false);
            manager.SetPaymentMode(_currentDocument.PaymentMode);
            manager.SetPaymentType(selectedPaymentType);
            manager.CurrentDocument.EmissionReason = "Regularização de IVA relativa a adiantamento(s)";

            return manager;
        }

        /// <summary>
        /// Both documents receive payment lines worth the current document's
        /// AdvancementTaxIncludedAmount. When PaidAmount is above 0, the current document gets an
        /// extra line and the new document gets exactly one. When PaidAmount is 0, both are reset
        /// to a single line. When PaidAmount is negative, neither document's payments are changed.
        /// </summary>
        private void GeneratePaymentDetails(PaymentTypeBE selectedPaymentType, SalesDocumentManager manager)
        {
            if (_currentDocument.PaidAmount > 0)
            {
                var newPayment = new InvoicePaymentDetailsBE(_currentDocument, selectedPaymentType, _currentDocument.AdvancementTaxIncludedAmount);
                _currentDocument.PaymentDetails.Add(newPayment);
                manager.CurrentDocument.PaymentDetails = new List<InvoicePaymentDetailsBE>(1)
                {
                    new InvoicePaymentDetailsBE(manager.CurrentDocument, selectedPaymentType, _currentDocument.AdvancementTaxIncludedAmount)
                };
            }
            else if (_currentDocument.PaidAmount == 0)
            {
                manager.CurrentDocument.PaymentDetails = new List<InvoicePaymentDetailsBE>(1)
                {
                    new InvoicePaymentDetailsBE(manager.CurrentDocument, selectedPaymentType, _currentDocument.AdvancementTaxIncludedAmount)
                };
                _currentDocument.PaymentDetails = new List<InvoicePaymentDetailsBE>(1)
                {
                    new InvoicePaymentDetailsBE(_currentDocument, selectedPaymentType, _currentDocument.AdvancementTaxIncludedAmount)
                };
            }
        }

        /// <summary>
        /// Only the first advancement line is inspected, and only its first reference of relation
        /// Advancement, so with three lines the second and third are ignored. That reference is
        /// relabelled ReferenceOrigin in place. An AdvancementUsed reference is then added from the
        /// current document to the same destination. An empty list returns without changes.
        /// </summary>
        private void CreateReferenceToDocAdvancementUsed(List<SalesDocumentDetail> details, SalesDocumentManager manager)
        {
            DocumentReferenceBE referenceToAdvancementDoc = details.FirstOrDefault()?.DetailReferences.Find(r => r.RelationType == DocumentRelationType.Advancement);
            if (referenceToAdvancementDoc == null)
            {
                return;
            }

            referenceToAdvancementDoc.RelationType = DocumentRelationType.ReferenceOrigin;
            var docReference = new DocumentReferenceBE
            {
                OriginDocumentGuid = _currentDocument.Guid,
                DestinationDocumentGuid = referenceToAdvancementDoc.DestinationDocumentGuid,
                RelationType = DocumentRelationType.AdvancementUsed
            };

            _currentDocument.DocumentReferences.Add(docReference);
        }

        /// <summary>
        /// Each advancement line is cloned with its quantity negated, so 2 becomes -2, and added to
        /// the new document. The clone's detail references are re-pointed to the new document's
        /// Guid and copied into its document references, and RemoveDocReferencesFrom is called on
        /// the current document with the clone. The originals are returned so the caller can remove
        /// them after saving.
        /// </summary>
        private List<SalesDocumentDetail> PrepareDetailsForNewDocument(SalesDocumentManager manager)
        {
            var usedAdvancementDetails = _currentDocument.Details.Where(x => x.Item.ItemType == (int)EItemTypes.Advancement).ToList();

            usedAdvancementDetails.ForEach((x) =>
            {
                var newAdvancementDetail = x.Clone();
                newAdvancementDetail.Quantity *= -1;
                manager.CurrentDocument.Details.Add(newAdvancementDetail);

                newAdvancementDetail.DetailReferences.ForEach(docReference =>
                    {
                        docReference.DestinationDocumentGuid = manager.CurrentDocument.Guid;
                    });
                manager.CurrentDocument.DocumentReferences.AddRange(newAdvancementDetail.DetailReferences);
                _currentDocument.RemoveDocReferencesFrom(newAdvancementDetail);
            });
            return usedAdvancementDetails;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so at most one error is
        /// reported: the series must exist and be valid for normal sales, the type and payment type
        /// must exist and be active, and the payment type must not send to the checking account.
        /// </summary>
        private FunctionResponse ValidateAdvancementFunctionSettings(XConfigDocumentsSeriesBE selectedSeries, XConfigDocumentsTypesBE selectedDocType, PaymentTypeBE selectedPaymentType)
        {
            var response = new FunctionResponse(true);

            if (selectedSeries == null || !selectedSeries.IsValidForNormalSaleUsage())
            {
                response.AppendError("Série configurada da função adiantamento é inválida.");
                return response;
            }

            if (selectedDocType == null || selectedDocType.Inactive)
            {
                response.AppendError("Tipo de documento configurado na função adiantamento é inválido.");
                return response;
            }

            if (selectedPaymentType == null || selectedPaymentType.Inactive)
            {
                response.AppendError("Tipo de pagamento configurado na função adiantamento é inválido.");
                return response;
            }

            if (selectedPaymentType.SendToCheckingAccount)
            {
                response.AppendError("Tipo de pagamento não pode ser de envio para conta corrente.");
                return response;
            }

            return response;
        }
    }
}
