/*
 * Holds the save-time helpers of SalesDocumentProvider. Some check that converted or origin
 * references do not exceed the origin line quantity. Others move batch quantities from origin
 * details to converted details, locate or build digital archive folders for a document and its
 * payment subfolder, save serial numbers, and rewrite a document's non-fiscal data. Every method
 * works through the shared _currentDb connection. SaveNonFiscalData wraps its header update,
 * payment details, vouchers, cashier receipt, checking account movement and points ledger in one
 * transaction on that connection. It commits and then notifies DataOperationsManager, or it rolls
 * back, logs and reports false.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.Exceptions;
using static RalnoRa.Utils.Localization;
using System.Data;
using System.Data.Common;
using RalnoRa.Data.Providers;
using System.ComponentModel.Composition;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Throws DocumentDetailReferenceException when a Conversion or ReferenceOrigin reference
        /// would push an origin body past its original quantity. It does this by comparing the
        /// quantity already referenced elsewhere, plus this reference's quantity, against the
        /// origin quantity. For example, with an origin of 10 and 7 already referenced, a reference
        /// of 4 gives 11 and throws, while a reference of 3 gives 10 and passes.
        /// </summary>
        private void ValidateReferencesConversions(ItemTransactionDocument transaction)
        {
            // The null-conditional turns a null transaction into a null list, which the next check
            // treats as having nothing to validate.
            var bodyReferences = transaction?.DocumentReferences.FindAll(x => x.RelationType is DocumentRelationType.Conversion or DocumentRelationType.ReferenceOrigin);
            if (bodyReferences == null || bodyReferences.Count == 0) return; //O documento não contém referências 

            List<Guid> bodiesGuids = new List<Guid>();

            DocumentReferenceProvider documentReferenceProvider = new DocumentReferenceProvider(_currentDb);

            // References without an origin body Guid cannot be matched against stored quantities,
            // so they are left out of the query list.
            foreach (DocumentReferenceBE reference in bodyReferences)
            {
                if (reference.OriginBodyGuid != Guid.Empty)
                {
                    bodiesGuids.Add(reference.OriginBodyGuid);
                }
            }

            if (bodiesGuids != null && bodiesGuids.Count == 0) return; //Trabalhar apenas referencias que possuem um Guid

            // The result is keyed by origin body Guid and holds, for each body, the quantity
            // already referenced by both relation types and the body's original quantity.
            Dictionary<Guid, BodyReferenceQuantities> references = documentReferenceProvider.GetReferencedQuantities(bodiesGuids, new List<DocumentRelationType> { DocumentRelationType.ReferenceOrigin, DocumentRelationType.Conversion });

            foreach (KeyValuePair<Guid, BodyReferenceQuantities> reference in references)
            {
                // Find returns the first reference in this document that points at the origin
                // body, and that reference's quantity is the one added to the stored total.
                DocumentReferenceBE bodyReferenceToVerify = bodyReferences.Find(x => x.OriginBodyGuid == reference.Key);

                if (reference.Value.TotalQuantity + bodyReferenceToVerify.Quantity > reference.Value.OriginalQuantity)
                {
                    throw new DocumentDetailReferenceException(Language.Translate(47172));
                }
            }
        }

        private void UpdateItemSupplierInfo(ItemTransactionDocument transaction, bool updateItemPrices)
        {
            // Any document type other than 1 leaves item supplier information untouched.
            if (transaction.TypeEntity.DocumentType != 1) return;

            var itemSupplierProvider = new ItemSupplierProvider(_currentDb);
            itemSupplierProvider.UpdateItemSupplierInfo(transaction, updateItemPrices);
        }

        /// <summary>
        /// True when the detail is a return or is a cashier item sold without a cashier document;
        /// in either case no document body is generated from the detail.
        /// </summary>
        private bool ShouldNotGenerateDocBodyFromDetail(ItemTransactionDocument document, SalesDocumentDetail detail)
        {
            return detail.IsReturn || detail.CashierItemSoldWithoutCashierDocument(document);
        }

        /// <summary>
        /// For every reference on every converted detail, this finds the origin detail whose Guid
        /// equals the reference's origin body Guid. It then lets the pair overload replace that
        /// origin detail's batch list with the batches allocated to the converted detail. The
        /// origin details passed in are changed in place.
        /// </summary>
        private static void GetConvertedBatches(List<SalesDocumentDetail> originDetails, List<SalesDocumentDetail> details)
        {
            foreach (var detail in details)
            {
                if (detail.DetailReferences != null && detail.DetailReferences.Count > 0)
                {
                    foreach (DocumentReferenceBE reference in detail.DetailReferences)
                    {
                        var originDetail = originDetails.FirstOrDefault(x => x.Guid == reference.OriginBodyGuid);

                        if (originDetail != null)
                        {
                            GetConvertedBatches(detail, originDetail);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the list of origin batches that cover the converted detail's batches. Batches
        /// found by Guid are cloned with the requested quantity and deducted from the origin.
        /// Quantity with no matching batch is filled from the remaining origin batches in the order
        /// the batch type's movement suggestion gives. For example, with FIFO, a request for 3 of A
        /// plus 5 unmatched, and origin batches A=10 and B=4 where B is older: A is cloned at 3 and
        /// A drops to 7. B is then taken whole at 4, and A itself is set to 1 and added, giving
        /// A(3), B(4), A(1).
        /// </summary>
        private static void GetConvertedBatches(SalesDocumentDetail detail, SalesDocumentDetail originDetail)
        {
            if (detail.Batches != null && detail.Batches.Count > 0 && originDetail.Batches != null)
            {
                var listItemBatch = new List<ItemBatch>();
                ItemBatch auxBatch = null;
                decimal missingQty = 0;

                foreach (ItemBatch ib in detail.Batches)
                {
                    auxBatch = (originDetail != null) ? originDetail.Batches.FirstOrDefault(x => x.Guid == ib.Guid) : null;

                    if (auxBatch != null)
                    {
                        ItemBatch newBatch = auxBatch.Clone();
                        newBatch.Quantity = ib.Quantity;

                        listItemBatch.Add(newBatch);
                        // Deducting here keeps the fill step below from handing out quantity that
                        // a matched batch already took.
                        auxBatch.Quantity -= ib.Quantity;
                    }
                    else
                    {
                        missingQty += ib.Quantity;
                    }
                }

                if (missingQty > 0 && originDetail.Batches.Count > 0)
                {
                    // The first origin batch's type decides the ordering for all origin batches.
                    var batchType = originDetail.Batches[0].BatchType;

                    if (batchType != null)
                    {
                        // If the suggestion is none of the four handled values, this list stays
                        // empty and the unmatched quantity is not filled.
                        var listBatches = new List<ItemBatch>();

                        if (batchType.MovementSuggestion == BatchMovementSuggestion.FIFO)
                        {
                            listBatches = originDetail.Batches.OrderBy(x => x.SystemEntryDate).ToList();
                        }
                        else if (batchType.MovementSuggestion == BatchMovementSuggestion.FEFO)
                        {
                            listBatches = originDetail.Batches.OrderBy(x => x.ExpirationDate).ToList();
                        }
                        else if (batchType.MovementSuggestion == BatchMovementSuggestion.LIFO)
                        {
                            listBatches = originDetail.Batches.OrderByDescending(x => x.SystemEntryDate).ToList();
                        }
                        else if (batchType.MovementSuggestion == BatchMovementSuggestion.LEFO)
                        {
                            listBatches = originDetail.Batches.OrderByDescending(x => x.ExpirationDate).ToList();
                        }

                        foreach (ItemBatch ib in listBatches)
                        {
                            // Batches fully used by the Guid matches, or holding nothing, are
                            // skipped.
                            if (ib.Quantity <= 0) continue;

                            if (missingQty <= ib.Quantity)
                            {
                                // The origin batch instance itself, not a copy, gets the remaining
                                // need as its quantity and is added.
                                ib.Quantity = missingQty;
                                listItemBatch.Add(ib);
                                break;
                            }

                            // A batch holding less than the remaining need is taken whole and its
                            // quantity is subtracted from the need.
                            listItemBatch.Add(ib);
                            missingQty -= ib.Quantity;

                            if (missingQty == 0) break;
                        }
                    }
                }

                // The origin detail's batches are replaced, so origin batches not allocated here
                // drop out of its list. If the origin ran short, the list covers less than the
                // converted detail asked for.
                originDetail.Batches = listItemBatch;
            }
        }
        /// <summary>
        /// Deletes every DocumentsBodysExtraInfo row of the document through a parameterized
        /// command.
        /// </summary>
        private void DeleteDocumentsBodysExtraInfo(Guid documentGuid)
        {
            const string sqlCommandText = @"DELETE FROM DocumentsBodysExtraInfo WHERE DocumentGuid = @p_documentGuid;";

            _currentDb.ExecuteCommand(sqlCommandText, _currentDb.CreateParameter("@p_documentGuid", documentGuid));
        }
        /// <summary>
        /// Resolves the archive folder of a document in three steps. It first looks up by
        /// docFolderId when that is positive. Next it looks up by the document Guid string, type
        /// and identifier caption. Last, it builds a top-level folder named after the type's
        /// display name and a document folder under it. When createIfNotExists is false, the built
        /// folders are returned without being saved.
        /// </summary>
        private DigitalArchiveDirectory VerifyDocumentTreeFolders(int docFolderId, DigitalArchiveDirectoryProvider archiveDirectoryProvider, ItemTransactionDocument doc, bool createIfNotExists)
        {
            Guid uniqueId = doc.Guid;
            Type type = doc.GetType();
            string caption = doc.DocumentIdentifier;

            DigitalArchiveDirectory docFolder = null;

            if (docFolderId > 0)
            {
                docFolder = archiveDirectoryProvider.Get(docFolderId);
            }

            if (docFolder == null)
            {
                docFolder = archiveDirectoryProvider.Get(uniqueId.ToString(), type, caption);
            }

            if (docFolder == null)
            {
                string rootFolderName = type.GetClassDisplayName();
                // Parent 0 marks a top-level folder, matching the IdParent of 0 given to a new
                // root below.
                DigitalArchiveDirectory rootFolder = archiveDirectoryProvider.Get(rootFolderName, 0, type);

                if (rootFolder == null)
                {
                    Guid folderGuid = Guid.NewGuid();

                    rootFolder = new DigitalArchiveDirectory
                    {
                        FolderIdentifier = folderGuid,
                        Name = rootFolderName,
                        IdParent = 0,
                        Path = @"XD - Gestão Comercial/Pasta de Sistema/" + folderGuid,
                        Type = type,
                        CreationUserId = -1,
                        Caption = rootFolderName
                    };

                    if (createIfNotExists)
                    {
                        archiveDirectoryProvider.Save(rootFolder);
                        // Reloading after the save gives rootFolder the stored row, whose Id
                        // becomes the document folder's IdParent below.
                        rootFolder = archiveDirectoryProvider.Get(rootFolder.FolderIdentifier);
                    }
                }

                var newGuid = Guid.NewGuid();

                // The folder Name is the document Guid string, so the lookup by
                // uniqueId.ToString() above finds this folder on the next call. The Path extends
                // the root path with the new folder Guid.
                docFolder = new DigitalArchiveDirectory
                {
                    FolderIdentifier = newGuid,
                    Name = uniqueId.ToString(),
                    IdParent = rootFolder.Id,
                    Path = $"{rootFolder.Path}/{newGuid}",
                    Type = rootFolder.Type,
                    CreationUserId = -1,
                    Caption = caption
                };

                if (createIfNotExists)
                {
                    archiveDirectoryProvider.Save(docFolder);
                    docFolder = archiveDirectoryProvider.Get(docFolder.FolderIdentifier);
                }
            }

            return docFolder;
        }

        /// <summary>
        /// Returns the stored payment folder matching the given folder, creating it under docFolder
        /// when none is found. The lookup uses the folder's own identifier when it is non-empty,
        /// otherwise docFolder.IdParent together with the caption. A found folder has its
        /// CreationUserId forced to -1 and its caption synced, and is saved only when one of them
        /// differed.
        /// </summary>
        private DigitalArchiveDirectory VerifyPaymentFolder(DigitalArchiveDirectoryProvider archiveDirectoryProvider, DigitalArchiveDirectory docFolder, DigitalArchiveDirectory folder)
        {
            DigitalArchiveDirectory directoryExist = null;

            if (!folder.FolderIdentifier.Equals(Guid.Empty))
            {
                directoryExist = archiveDirectoryProvider.Get(folder.FolderIdentifier);
            }

            if (directoryExist == null)
            {
                directoryExist = archiveDirectoryProvider.Get(docFolder.IdParent, folder.Caption);
            }

            if (directoryExist != null)
            {
                if (directoryExist.CreationUserId != -1 || directoryExist.Caption != folder.Caption)
                {
                    directoryExist.CreationUserId = -1;
                    directoryExist.Caption = folder.Caption;
                    archiveDirectoryProvider.Save(directoryExist, false);
                }
                // The stored folder replaces the caller's object, so the caller gets back the
                // persisted instance.
                folder = directoryExist;
            }
            else
            {
                Guid newGuid = Guid.NewGuid();

                // The id is taken from GetNextSugestedId before saving, and the new folder copies
                // docFolder's name and type and nests its path under docFolder's path.
                folder.Id = archiveDirectoryProvider.GetNextSugestedId();
                folder.FolderIdentifier = newGuid;
                folder.Name = docFolder.Name;
                folder.IdParent = docFolder.Id;
                folder.Path = $"{docFolder.Path}/{newGuid}";
                folder.Type = docFolder.Type;
                folder.CreationUserId = -1;

                archiveDirectoryProvider.Save(folder);
            }

            return folder;
        }

        /// <summary>
        /// Runs only when the Series license module is active and the detail has serial numbers. A
        /// link row tying the serial number to the document and detail Guids is saved only when
        /// saving the serial number itself returns true.
        /// </summary>
        private void SaveSerialNumbers(DocumentDetail detail)
        {
            if (SolroMex.IsModuleActive(License.LicenseModules.Series) && detail.ListItemSerialNumber != null && detail.ListItemSerialNumber.Count > 0)
            {
                foreach (var itemSerialNumber in detail.ListItemSerialNumber)
                {
                    if (_itemSerialNumberProvider.Save(itemSerialNumber))
                    {
                        ItemSerialNumberDetail sNDetail = new ItemSerialNumberDetail();
                        sNDetail.DocumentGuid = detail.DocumentGuid;
                        sNDetail.DetailGuid = detail.Guid;
                        sNDetail.SerialNumberGuid = itemSerialNumber.Guid;
                        sNDetail.SerialNumberType = itemSerialNumber.SerialNumberType.Id;

                        _itemSerialNumberDetailProvider.Save(sNDetail);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true after commit. Any exception rolls the transaction back, is logged, and the
        /// method returns false instead of rethrowing.
        /// </summary>
        public bool SaveNonFiscalData(ItemTransactionDocument transaction)
        {
            try
            {
                _currentDb.StartTransaction();
                // param[1] starts as the document's payment type. The loop below overwrites it
                // with each payment detail's PaymentTypeId, so the header receives the last
                // detail's type, or the document's own type when there are no payment details.
                DbParameter[] param = {
                    _currentDb.CreateParameter("@p_extradocreference", transaction.ExtraDocReference),
                    _currentDb.CreateParameter("@p_paymenttypeid", transaction.PaymentType.Id),
                    _currentDb.CreateParameter("@p_duevalue", transaction.DueValue),
                    _currentDb.CreateParameter("@p_guid", transaction.Guid), 

                };

                const string updtHdr = "Update documentsHeaders set extradocreference = @p_extradocreference, PaymentType = @p_paymenttypeid, DueValue = @p_duevalue where guid = @p_guid;";

                // The type's CheckingAccountFlow is the default. FRT and RTF take the flow
                // returned by SetRectifyingTransactionDueValue, and DCP takes the flow stored on
                // the transaction.
                int flow = transaction.TypeEntity.CheckingAccountFlow;
                if (transaction.InvoiceType == "FRT" || transaction.InvoiceType == "RTF")
                {
                    flow = SetRectifyingTransactionDueValue(transaction);
                }
                else if (transaction.InvoiceType.Equals("DCP"))
                {
                    flow = transaction.CheckingAccountFlow;
                }

                foreach (InvoicePaymentDetailsBE detail in transaction.PaymentDetails)
                {
                    param[1].Value = detail.PaymentTypeId;
                    // Number, series and type are stamped onto each payment detail and its bank or
                    // voucher detail. Rows inserted below are then keyed by the same document
                    // identity that DeleteAllForDocument clears.
                    detail.InvoiceNumber = transaction.Number;
                    detail.SerieId = transaction.Series;
                    detail.DocumentTypeId = transaction.Type;

                    if (detail.PaymentBankDetail != null)
                    {
                        if (detail.PaymentBankDetail.Guid != Guid.Empty)
                        {
                            detail.PaymentBankDetail.Number = transaction.Number;
                            detail.PaymentBankDetail.SerieId = transaction.Series;
                            detail.PaymentBankDetail.DocumentTypeId = transaction.Type;
                        }
                    }

                    if (detail.VoucherPaymentDetail != null)
                    {
                        if (detail.VoucherPaymentDetail.Guid != Guid.Empty)
                        {
                            detail.VoucherPaymentDetail.DocNumber = transaction.Number;
                            detail.VoucherPaymentDetail.DocSerieId = transaction.Series;
                            detail.VoucherPaymentDetail.DocTypeId = transaction.Type;
                        }
                    }
                }

                // Runs after the loop so that param[1] already holds the last payment detail's
                // type.
                _currentDb.ExecuteCommand(updtHdr, param);

                // For ArtigosAvulsos on Firebird, the header's extendable object row is saved
                // again, its details deleted and its extra table reference saved, according to the
                // concrete document class. Details are saved again in the loop further down.
                if (SolroMex.DefaultXDProg == License.XDProg.ArtigosAvulsos && _currentDb.DbType == DatabaseType.Firebird)
                {
                    if (transaction.GetType() == typeof(SalesDocument))
                    {
                        ExtendableObjectDataProvider<SalesDocument> salesDocumentProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);
                        salesDocumentProvider.Save((SalesDocument)transaction, false);
                        salesDocumentProvider.DeleteAllDetails(transaction.Guid);
                        salesDocumentProvider.SaveExtraTableReference((SalesDocument)transaction, false);
                    }
                    else if (transaction.GetType() == typeof(PurchaseDocument))
                    {
                        ExtendableObjectDataProvider<PurchaseDocument> purchaseDocumentProvider = new ExtendableObjectDataProvider<PurchaseDocument>(_currentDb);
                        purchaseDocumentProvider.Save((PurchaseDocument)transaction, false);
                        purchaseDocumentProvider.DeleteAllDetails(transaction.Guid);
                        purchaseDocumentProvider.SaveExtraTableReference((PurchaseDocument)transaction, false);
                    }
                    else if (transaction.GetType() == typeof(StockDocument))
                    {
                        ExtendableObjectDataProvider<StockDocument> stockDocumentProvider = new ExtendableObjectDataProvider<StockDocument>(_currentDb);
                        stockDocumentProvider.Save((StockDocument)transaction, false);
                        stockDocumentProvider.DeleteAllDetails(transaction.Guid);
                        stockDocumentProvider.SaveExtraTableReference((StockDocument)transaction, false);
                    }
                }
                InsertOrUpdateHeaderExtraData(transaction);
                InvoicePaymentDetailProvider ipdProvider = new InvoicePaymentDetailProvider(_currentDb);
                {

                    // Deleting before inserting replaces the stored payment detail rows instead of
                    // adding duplicates.
                    ipdProvider.DeleteAllForDocument(transaction.Type, transaction.Series, transaction.Number);
                    ipdProvider.InsertInvoicePaymentDetailsHeadersList(transaction.PaymentDetails);

                    foreach (InvoicePaymentDetailsBE ipd in transaction.PaymentDetails)
                    {
                        if (ipd.PaymentBankDetail != null)
                        {
                            // Bank and voucher detail rows are saved only when they carry a Guid.
                            if (ipd.PaymentBankDetail.Guid != Guid.Empty)
                            {
                                PaymentBankDetailsProvider paymentBankDetailsProvider = new PaymentBankDetailsProvider(_currentDb);
                                paymentBankDetailsProvider.Save(ipd.PaymentBankDetail, true);
                            }
                        }

                        if (ipd.VoucherPaymentDetail != null)
                        {
                            Guid voucherPaymentDetailGuid = Guid.Empty;

                            voucherPaymentDetailGuid = ipd.VoucherPaymentDetail.Guid;


                            if (voucherPaymentDetailGuid != Guid.Empty)
                            {
                                VoucherPaymentDetailProvider voucherPaymentDetailProvider = new VoucherPaymentDetailProvider(_currentDb);
                                voucherPaymentDetailProvider.Save(ipd.VoucherPaymentDetail, true);

                                if (ipd.VoucherPaymentDetail.Voucher != null)
                                {
                                    // The voucher's spent value grows by the amount paid with it
                                    // before the voucher is saved.
                                    ipd.VoucherPaymentDetail.Voucher.SpentValue += ipd.VoucherPaymentDetail.Amount;
                                    VoucherProvider voucherProvider = new VoucherProvider(_currentDb);
                                    voucherProvider.Save(ipd.VoucherPaymentDetail.Voucher, false);
                                }
                            }
                        }
                    }

                    // Registers the sale's receipt in the cashier within the same transaction.
                    ReceiveSaleInCashier(transaction, false);

                    if (transaction.HasIssuedVoucher)
                    {
                        new VoucherProvider(_currentDb).UpdateFromDocGuid(transaction.IssuedVoucher);
                    }


                    // Every detail gets the document Guid, and is saved again only in the
                    // ArtigosAvulsos on Firebird setup.
                    for (int i = 0; i < transaction.Details.Count; i++)
                    {
                        SalesDocumentDetail detail = transaction.Details[i];
                        detail.DocumentGuid = transaction.Guid;

                        if (SolroMex.DefaultXDProg == License.XDProg.ArtigosAvulsos && _currentDb.DbType == DatabaseType.Firebird)
                        {
                            ExtendableObjectDataProvider<SalesDocumentDetail> salesDetailProvider = new ExtendableObjectDataProvider<SalesDocumentDetail>(_currentDb);
                            salesDetailProvider.Save(detail, true);
                            salesDetailProvider.SaveExtraTableReference(detail, false);
                        }
                    }

                    // No checking account movement is written for FR, GT, GR, GA, GC or GD invoice
                    // types, or for service documents.
                    if (!transaction.TypeEntity.InvoiceType.Equals("FR") && !transaction.TypeEntity.InvoiceType.Equals("GT") && !transaction.TypeEntity.InvoiceType.Equals("GR") && !transaction.TypeEntity.InvoiceType.Equals("GA") && !transaction.TypeEntity.InvoiceType.Equals("GC") && !transaction.TypeEntity.InvoiceType.Equals("GD") && transaction.TypeEntity.DocumentType != (int)Util.DocumentTypes.Service)
                    {
                        DocumentHeaderBE header = new DocumentHeaderBE();
                        header.FromItemTransaction(transaction);
                        // The header keeps the flow from before the sign swap below, while the
                        // switch uses the swapped value. For example, with flow 2 and PaidAmount
                        // -50, the header stores 2 but the entry is sent as a Debit.
                        header.CheckingAccountFlow = flow;

                        if (transaction.PaidAmount < 0)
                        {
                            switch (flow)
                            {
                                case 2:
                                    flow = 1;
                                    break;
                                case 1:
                                    flow = 2;
                                    break;
                            }
                        }
                        // Flow 2 posts a credit and flow 1 a debit, and a failed post throws so
                        // the whole save rolls back. Any other flow removes the document's
                        // checking account entry.
                        switch (flow)
                        {
                            case 2:
                                if (!SendToCheckingAccount(header, CheckingAccountType.Credit, transaction.TypeEntity.Description, transaction.Entity, false)) throw new Exception(Language.Translate(41184));
                                break;
                            case 1:
                                if (!SendToCheckingAccount(header, CheckingAccountType.Debit, transaction.TypeEntity.Description, transaction.Entity, false)) throw new Exception(Language.Translate(41184));
                                break;
                            default:
                                DeleteFromCheckingAccount(header);
                                break;
                        }
                    }

                    // Points are recorded only for sales documents of type FT, FS, VD or FR.
                    if (transaction.TypeEntity.DocumentType == (int)RalnoRa.Utils.Util.DocumentTypes.Sales)
                    {

                        if (transaction.TypeEntity.InvoiceType.Equals("FT") || transaction.TypeEntity.InvoiceType.Equals("FS") || transaction.TypeEntity.InvoiceType.Equals("VD") || transaction.TypeEntity.InvoiceType.Equals("FR"))
                        {

                            EntityPointsLedgerProvider entityPointsLedgerProvider = new EntityPointsLedgerProvider(_currentDb);
                            entityPointsLedgerProvider.Save(transaction);

                        }
                    }

                    // Listeners are notified only after the commit, so they never see data that a
                    // rollback would undo.
                    _currentDb.CommitTransaction();
                    DataOperationsManager.OnUpdate(transaction);
                }
            }
            catch (Exception ex)
            {
                // Undoes everything written since StartTransaction on this connection.
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                return false;
            }

            return true;
        }
    }
}
