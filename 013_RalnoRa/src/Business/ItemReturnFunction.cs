using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// The returned packaging of a sale (its lines of returnable packages with a negative
    /// quantity, TotalReturnedGoods) is moved to a credit note of its own: the credit note (the
    /// active NC type, in the sale's series) gets the returned lines with a positive quantity and
    /// a payment of their amount in the sale's payment type, and is saved. The caller then takes
    /// the returned lines out of the sale.
    /// </summary>
    public class ItemReturnFunction
    {
        private readonly DbUniversal _context;
        private readonly ItemTransactionDocument _currentDocument;

        public ItemReturnFunction(DbUniversal context, ItemTransactionDocument currentDocument)
        {
            _context = context ?? Db.CurrentDatabase;
            _currentDocument = currentDocument;
        }

        /// <summary>The credit note type used for returns: an active NC of the sales documents.</summary>
        public static XConfigDocumentsTypesBE GetCreditNoteType()
        {
            return GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.DocumentType == (int)EDocumentType.Sales
                && string.Equals(x.InvoiceType, "NC", StringComparison.OrdinalIgnoreCase) && !x.Inactive);
        }

        public FunctionResponse<SalesDocument> GenerateCreditNote()
        {
            var response = new FunctionResponse<SalesDocument>(true);
            List<SalesDocumentDetail> returned = _currentDocument?.Details?.Where(x => x.IsReturn).ToList() ?? new List<SalesDocumentDetail>();
            if (returned.Count == 0)
            {
                response.AppendError(Language.Translate(46216));
                return response;
            }

            XConfigDocumentsTypesBE creditNoteType = GetCreditNoteType();
            if (creditNoteType == null)
            {
                response.AppendError("Não existe um tipo de documento de nota de crédito (NC) ativo.");
                return response;
            }

            try
            {
                var manager = new SalesDocumentManager(_context, EDocumentType.Sales);
                manager.Init(creditNoteType.Id, _currentDocument.SeriesEntity.Id, true);
                manager.SetEntity(_currentDocument.Entity, false);
                manager.SetPaymentMode(_currentDocument.PaymentMode);
                manager.SetPaymentType(_currentDocument.PaymentType);
                manager.CurrentDocument.EmissionReason = Language.Translate(46217);

                foreach (SalesDocumentDetail detail in returned)
                {
                    SalesDocumentDetail line = detail.Clone();
                    line.Quantity = Math.Abs(line.Quantity);
                    line.DocumentGuid = manager.CurrentDocument.Guid;
                    manager.CurrentDocument.Details.Add(line);
                }

                // The sale refers to the credit note it gave the returns to.
                _currentDocument.DocumentReferences.Add(new DocumentReferenceBE
                {
                    OriginDocumentGuid = _currentDocument.Guid,
                    DestinationDocumentGuid = manager.CurrentDocument.Guid,
                    RelationType = DocumentRelationType.Related
                });

                manager.Calculate();
                manager.CurrentDocument.PaymentDetails = new List<InvoicePaymentDetailsBE>(1)
                {
                    new InvoicePaymentDetailsBE(manager.CurrentDocument, _currentDocument.PaymentType, manager.CurrentDocument.TotalAmount)
                };

                manager.Validate();
                if (!manager.Save())
                {
                    response.AppendError("Não foi possível gravar a nota de crédito.");
                    return response;
                }
                manager.CurrentDocument.IsNew = false;
                response.ResponseData = (SalesDocument)manager.CurrentDocument;
            }
            catch (Exception e)
            {
                response.AppendError(e.Message);
            }

            return response;
        }
    }
}
