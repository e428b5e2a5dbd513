/*
 * Saves an item transaction document (sales, purchase or stock) to the database, inserting it when
 * isNew is true and otherwise replacing its stored rows. Everything from the header and payment
 * rows to body lines, references, MB references, cost changes, contract records and
 * checking-account movements runs inside one database transaction on _currentDb. Stock, batch and
 * item-issue orders are gathered into three lists while payments and lines are handled, and all
 * three are applied in one pass just before the checking-account step. After the commit, a
 * background worker may rebuild last and average cost prices, and create or update notifications
 * are raised. Some failures roll back, log and return false, while most roll back, log and
 * rethrow.
 */
using MySqlConnector;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using static RalnoRa.Entities.CommonStructures;
using RalnoRa.Entities.Items;
using RalnoRa.Framework;
using RalnoRa.Plugins;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Inserts or updates a Transaction into the DataBase
        /// </summary>
        /// <param name="transaction">Transaction Object to Insert or Update</param>
        /// <param name="isNew">Indentifies whether to Insert or Update a Transaction</param>
        public bool Save(ItemTransactionDocument transaction, bool isNew)
        {
            // Declared outside the try so each pass of the detail loop can assign a fresh body to
            // it. The tax-over-profit branch may replace it with a clone.
            DocumentBodyBE detailTransaction;

            // Any exception that reaches the outer catch rolls back, logs and is rethrown. Two
            // inner catches (conversion handling and last-purchase updates) instead roll back, log
            // and return false, so callers must check the return value as well as catching
            // exceptions.
            try
            {
                // Every write made through _currentDb or through a provider built on it joins this
                // transaction until CommitTransaction near the end. The background cost rebuild
                // and the OnCreate/OnUpdate notifications run after the commit.
                this._currentDb.StartTransaction();

                DocumentHeaderBE headerTransaction = new DocumentHeaderBE();
                DocumentReferenceProvider documentReferenceProvider = new DocumentReferenceProvider(_currentDb);
                // The checking-account direction starts from the document type. The "FRT" and
                // "RTF" invoice types take it from SetRectifyingTransactionDueValue instead, and
                // "DCP" takes the document's own CheckingAccountFlow. The value is written to the
                // header and may later be swapped when PaidAmount is negative.
                int checkingAccountFlow = transaction.TypeEntity.CheckingAccountFlow;

                // The string comparisons are exact and case-sensitive. InvoiceType must not be
                // null, because the "DCP" branch calls Equals on it.
                if (transaction.InvoiceType == "FRT" || transaction.InvoiceType == "RTF")
                {
                    checkingAccountFlow = SetRectifyingTransactionDueValue(transaction);
                }
                else if (transaction.InvoiceType.Equals("DCP"))
                {
                    checkingAccountFlow = transaction.CheckingAccountFlow;
                }

                //AD: Se tiver suspenso tem de ser apagado ao converter
                if (isNew)
                {
                    if (transaction.IsSuspended)
                    {
                        // The suspended copy is deleted before the duplicate-guid check and the
                        // header insert below.
                        DeleteSuspendedTransaction(transaction.Guid);
                    }
                    // Conversion references are validated before any header or body row is
                    // written. A failure reaches the outer catch and rolls back the suspended-copy
                    // deletion together with everything else.
                    ValidateReferencesConversions(transaction);

                    // All five conditions must hold before the save is refused: ATCUD validation
                    // is globally needed, the document type is an ATCUD document, the series'
                    // SourceBilling is not I, DocumentSeriesId is null or empty, and CreateDate is
                    // on or after Constant.ATCUD_DATE. A document dated before that constant
                    // passes even without a series id.
                    if (Utils.Utils.NeedATCUDValidation() && transaction.TypeEntity.IsATCUDDocument() && transaction.SeriesEntity.SourceBilling != (int)SourceBilling.I && string.IsNullOrEmpty(transaction.DocumentSeriesId) && transaction.CreateDate >= Constant.ATCUD_DATE)//exceção da emissão de documentos na máquina ID
                    {
                        throw new DocumentValidationException(Language.Translate((int)CoreTranslationTable.DocumentSeriesNotDefinedForATCUD));
                    }

                    //AD:: Se o documento ja existir...
                    if (TransactionExists(transaction.Guid))
                    {
                        // A new save must carry a guid that is not stored yet. The exception rolls
                        // back the transaction started above.
                        throw new DocumentValidationException("Document guid already exists in database.");
                    }
                }
                else
                {
                    // An existing document cannot be re-saved once payment documents are found for
                    // its type, series and number. The check looks only at whether the count is
                    // above zero.
                    if (GetPaymentDocuments(transaction.Type, transaction.Series, transaction.Number).Count > 0)
                    {
                        throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentsExistingPayments));
                    }

                    // A re-save is also refused when this document sits on the origin side of any
                    // ReferenceOrigin or Conversion relation, meaning other documents already
                    // point back to it.
                    if (documentReferenceProvider.GetAllForDocument(transaction.Guid, new List<DocumentRelationType>()
                                                  {
                                                      DocumentRelationType.ReferenceOrigin,
                                                      DocumentRelationType.Conversion
                                                  }, DocumentRelationDirection.DocumentRelationAsOrigin).Count > 0)
                    {
                        throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentsExistingDocumentsRelationed));
                    }
                }
                // Stamped on the transaction before FromItemTransaction builds the header from it.
                // The value is local time.
                transaction.LastChange = DateTime.Now;

                headerTransaction.FromItemTransaction(transaction);
                // Overrides whatever FromItemTransaction copied with the direction worked out
                // above for rectifying and "DCP" documents.
                headerTransaction.CheckingAccountFlow = checkingAccountFlow;

                // Each payment line is stamped with the header's number, series and document type.
                // The bank, voucher and MBWay sub-details get the same keys only when they exist
                // and carry a non-empty Guid.
                foreach (InvoicePaymentDetailsBE detail in headerTransaction.InvoicePaymentDetailsList)
                {
                    PaymentTypeBE paymentType = detail.PaymentType();
                    if (paymentType != null)
                    {
                        // IsCheckingAccount is overwritten only when the payment type resolves.
                        // When it does not, the line keeps its current flag.
                        detail.IsCheckingAccount = paymentType.SendToCheckingAccount;
                    }

                    detail.InvoiceNumber = headerTransaction.Number;
                    detail.SerieId = headerTransaction.SerieId;
                    detail.DocumentTypeId = headerTransaction.DocumentTypeId;

                    if (detail.PaymentBankDetail != null
                        && detail.PaymentBankDetail.Guid != Guid.Empty)
                    {
                        detail.PaymentBankDetail.Number = headerTransaction.Number;
                        detail.PaymentBankDetail.SerieId = headerTransaction.SerieId;
                        detail.PaymentBankDetail.DocumentTypeId = headerTransaction.DocumentTypeId;
                    }

                    if (detail.VoucherPaymentDetail != null
                        && detail.VoucherPaymentDetail.Guid != Guid.Empty)
                    {
                        detail.VoucherPaymentDetail.DocNumber = headerTransaction.Number;
                        detail.VoucherPaymentDetail.DocSerieId = headerTransaction.SerieId;
                        detail.VoucherPaymentDetail.DocTypeId = headerTransaction.DocumentTypeId;
                    }
                    if (detail.PaymentMBWayDetail != null && detail.PaymentMBWayDetail.Guid != Guid.Empty)
                    {
                        detail.PaymentMBWayDetail.Number = headerTransaction.Number;
                        detail.PaymentMBWayDetail.SerieId = headerTransaction.SerieId;
                        detail.PaymentMBWayDetail.DocumentTypeId = headerTransaction.DocumentTypeId;
                    }
                }

                // The three order lists collect stock, batch and item-issue operations across the
                // update branch and the detail loop. All three are applied together by
                // ApplyStockOrders after every body row is written.
                List<StockOperation> stockOperations = new List<StockOperation>();
                ItemStockProvider stockProvider = new ItemStockProvider(_currentDb);
                List<ItemBatchStockOrders> itemBatchDetail = new List<ItemBatchStockOrders>();
                ItemBatchStockOrdersProvider itemBatchStockProvider = new ItemBatchStockOrdersProvider(_currentDb);
                List<ItemIssueStockOrders> itemIssueStockOrders = new List<ItemIssueStockOrders>();
                ItemIssueStockOrdersProvider itemIssueStockProvider = new ItemIssueStockOrdersProvider(_currentDb);
                Providers.ItemIssueProvider itemIssueProvider = new Providers.ItemIssueProvider(_currentDb);
                // Resolved lazily and shared between the payment files and the document files, so
                // the folder tree is verified at most once on insert. The update path resolves it
                // unconditionally.
                DigitalArchiveDirectory documentDirectory = null;
                DigitalArchiveProvider digitalArchiveProvider = new DigitalArchiveProvider(_currentDb);
                DigitalArchiveDirectoryProvider digitalArchiveDirectoryProvider = new DigitalArchiveDirectoryProvider(_currentDb);
                DocumentHeaderProvider documentHeaderProvider = new DocumentHeaderProvider(_currentDb);

                if (isNew)
                {
                    // The header row must exist before payments, bank details and files are
                    // written for the new document.
                    documentHeaderProvider.Insert(headerTransaction, "DocumentsHeaders");

                    InsertOrUpdateHeaderExtraData(transaction);

                    // For each payment, the bank detail (with any scanned files), the voucher
                    // payment, the MBWay detail and the Guita detail are stored as new rows. Each
                    // sub-detail is skipped when it is null or has an empty Guid.
                    foreach(InvoicePaymentDetailsBE payment in headerTransaction.InvoicePaymentDetailsList)
                    {
                        if(payment.PaymentBankDetail != null)
                        {
                            if (payment.PaymentBankDetail.Guid != Guid.Empty)
                            {
                                // Files are handled only when the archive tuple has a folder and
                                // at least one file. The bank detail itself is still saved below
                                // even without files.
                                if (payment.PaymentBankDetail.DigitalArchive != null && payment.PaymentBankDetail.DigitalArchive.Item1 != null && payment.PaymentBankDetail.DigitalArchive.Item2 != null && payment.PaymentBankDetail.DigitalArchive.Item2.Count > 0)
                                {
                                    // The folder caption is "mechanism - id". The id is the
                                    // account number for TB and the check sequence number
                                    // otherwise. When that id is empty, the payment's 1-based
                                    // position in the list is used instead, so a TB payment with
                                    // no account number at index 1 becomes "TB - 2".
                                    string checkName = payment.PaymentBankDetail.PaymentMechanism == PaymentMechanism.TB.ToString() ? payment.PaymentBankDetail.AccountNumber : payment.PaymentBankDetail.CheckSequenceNumber;
                                    if (string.IsNullOrEmpty(checkName))
                                    {
                                        checkName = payment.PaymentBankDetail.PaymentMechanism + " - " + (headerTransaction.InvoicePaymentDetailsList.IndexOf(payment) + 1);
                                    }
                                    else
                                    {
                                        checkName = payment.PaymentBankDetail.PaymentMechanism + " - " + checkName;
                                    }

                                    DigitalArchiveDirectory paymentFolder = payment.PaymentBankDetail.DigitalArchive.Item1;
                                    // The caption is forced to the computed name on insert. The
                                    // update path renames only folders that are not yet stored.
                                    if(paymentFolder.Caption != checkName)
                                    {
                                        paymentFolder.Caption = checkName;
                                    }

                                    #region Payment Folder/Finance
                                    if (documentDirectory == null)
                                    {
                                        try
                                        {
                                            // The document's folder tree is created if needed
                                            // (create flag true), starting from the payment
                                            // folder's parent. Any failure is replaced by a
                                            // translated message.
                                            documentDirectory = VerifyDocumentTreeFolders(paymentFolder.IdParent, digitalArchiveDirectoryProvider, transaction, true);
                                        }
                                        catch
                                        {
                                            throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentInsertFoldersError));
                                        }
                                    } 
                                    // A null tree aborts the whole save through the outer catch.
                                    if (documentDirectory == null)
                                    {
                                        throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentFinanceFolderError));
                                    }

                                    if (!payment.PaymentBankDetail.ImageGuid.Equals(Guid.Empty) && !paymentFolder.FolderIdentifier.Equals(Guid.Empty) && payment.PaymentBankDetail.ImageGuid == paymentFolder.FolderIdentifier && paymentFolder.InMemory)
                                    {
                                        //não faz nada se eu ja tenho folder no memdisk e estou a passar esse mesmo folder como parametro
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // The payment folder is verified or created under the
                                            // document folder. The bank detail's ImageGuid then
                                            // points to the returned folder's identifier, so the
                                            // bank detail row saved below references it.
                                            paymentFolder = VerifyPaymentFolder(digitalArchiveDirectoryProvider, documentDirectory, paymentFolder);
                                        }
                                        catch
                                        {
                                            throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentFilesInsertError) + checkName);
                                        }
                                        payment.PaymentBankDetail.ImageGuid = paymentFolder.FolderIdentifier;
                                    }

                                    #endregion

                                    // Every file is placed in the payment folder's path and gets
                                    // all three dates set to the bank detail's DeferredDate.
                                    // HashTag takes the payment's mechanism, the creator is the
                                    // current user, and the file is marked as a system archive
                                    // before being saved as new. A failure names the file in the
                                    // translated message.
                                    foreach (DigitalArchive da in payment.PaymentBankDetail.DigitalArchive.Item2)
                                    {
                                        da.Path = paymentFolder.Path;
                                        da.LastChange = da.CreationDate = da.LastUserChange =  payment.PaymentBankDetail.DeferredDate;
                                        da.HashTag = payment.PaymentMechanism;
                                        da.CreationUserId = SystemSettings.CurrentUser.Id;
                                        da.SystemArchive = true;

                                        try
                                        {
                                            digitalArchiveProvider.Save(da, true);
                                        }
                                        catch
                                        {
                                            throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentDocFileUnSaveError) + da.Name);
                                        }
                                    }
                                }

                                // The bank detail is saved after ImageGuid has been settled.
                                PaymentBankDetailsProvider bankProviderAux = new PaymentBankDetailsProvider(_currentDb);
                                bankProviderAux.Save(payment.PaymentBankDetail, true);
                            }
                        }
                        if(payment.VoucherPaymentDetail != null)
                        {
                            if(payment.VoucherPaymentDetail.Guid != Guid.Empty)
                            {
                                VoucherPaymentDetailProvider voucherPaymentDetailProvider = new VoucherPaymentDetailProvider(_currentDb);
                                // The voucher payment row is saved first. The voucher's SpentValue
                                // is then raised in memory and the voucher is saved as an update.
                                // For example, a spent value of 20 plus an amount of 15 stores 35.
                                // The update path recomputes it from stored details instead, so a
                                // re-save does not add twice.
                                voucherPaymentDetailProvider.Save(payment.VoucherPaymentDetail, true);

                                if(payment.VoucherPaymentDetail.Voucher != null)
                                {
                                    payment.VoucherPaymentDetail.Voucher.SpentValue += payment.VoucherPaymentDetail.Amount;
                                    VoucherProvider voucherProviderAux = new VoucherProvider(_currentDb);
                                    voucherProviderAux.Save(payment.VoucherPaymentDetail.Voucher, false);
                                }
                            }
                        }

                        if (payment.PaymentMBWayDetail != null && payment.PaymentMBWayDetail.Guid != Guid.Empty)
                        {
                            // The MBWay detail is tied to the document guid before being stored as
                            // a new row. The Guita detail below follows the same pattern and
                            // exists only on this insert path.
                            payment.PaymentMBWayDetail.DocumentGuid = transaction.Guid;
                            PaymentMBWayDetailsProvider mbWayProviderAux = new PaymentMBWayDetailsProvider(_currentDb);
                            mbWayProviderAux.Save(payment.PaymentMBWayDetail, true);
                        }
                        if (payment.PaymentGuitaDetail != null && payment.PaymentGuitaDetail.Guid != Guid.Empty)
                        {
                            payment.PaymentGuitaDetail.DocumentGuid = transaction.Guid;
                            GuitaPaymentDetailProvider guitaPayment = new GuitaPaymentDetailProvider(_currentDb);
                            guitaPayment.Save(payment.PaymentGuitaDetail, true);
                        }
                    }

                    //Insert de ficheiros de Documentos
                    //normalmente os ficheiros de documentos entram no evento de DocumentLoaded... isto serve para quando document load é mais tarde
                    if (transaction.DigitalArchive!=null && transaction.DigitalArchive.Item1 != null && transaction.DigitalArchive.Item2 != null && transaction.DigitalArchive.Item2.Count > 0)
                    {
                        // Only the archive folder's IdParent is used to locate the tree. The files
                        // themselves are stored under the document folder's path, not under this
                        // folder's path.
                        DigitalArchiveDirectory docFolder = transaction.DigitalArchive.Item1;
                        #region Document Folder/Finance

                        if (documentDirectory == null)
                        {
                            try
                            {
                                documentDirectory = VerifyDocumentTreeFolders(docFolder.IdParent, digitalArchiveDirectoryProvider, transaction, true);
                            }
                            catch
                            {
                                throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentInsertFoldersError));
                            }
                        }  
                        if (documentDirectory == null)
                        {
                            throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentFinanceFolderError));
                        }
 
                        #endregion

                        foreach (DigitalArchive da in transaction.DigitalArchive.Item2)
                        {
                            // Unlike the payment files, these saves have no per-file catch, so a
                            // failure reaches the outer catch with its own message.
                            da.Path = documentDirectory.Path;
                            da.CreationUserId = SystemSettings.CurrentUser.Id;
                            da.SystemArchive = true;
                            digitalArchiveProvider.Save(da, true);
                        }
                    }

                    // Extendable object data is saved only for the RalnoRa program on MySql. The
                    // type check is exact, so subclasses of these documents are not matched.
                    if (SolroMex.DefaultXDProg == License.XDProg.RalnoRa && this._currentDb.DbType == DatabaseType.MySql)
                    {
                        Type type = transaction.GetType();
                        if (type == typeof(SalesDocument))
                        {
                            // The document object is saved with false and then its extra table
                            // reference is saved with the isNew flag. The same pair of calls
                            // repeats for each of the three exact document types.
                            ExtendableObjectDataProvider<SalesDocument> salesProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);
                            salesProvider.Save((SalesDocument)transaction, false);
                            salesProvider.SaveExtraTableReference((SalesDocument)transaction, isNew);
                        }
                        else if (type == typeof(PurchaseDocument))
                        {
                            ExtendableObjectDataProvider<PurchaseDocument> purchasesProvider = new ExtendableObjectDataProvider<PurchaseDocument>(_currentDb);
                            purchasesProvider.Save((PurchaseDocument)transaction, false);
                            purchasesProvider.SaveExtraTableReference((PurchaseDocument)transaction, isNew);
                        }
                        else if (type == typeof(StockDocument))
                        {
                            ExtendableObjectDataProvider<StockDocument> stocksProvider = new ExtendableObjectDataProvider<StockDocument>(_currentDb);
                            stocksProvider.Save((StockDocument)transaction, false);
                            stocksProvider.SaveExtraTableReference((StockDocument)transaction, isNew);
                        }
                    }

                    // Conversion compensation runs only on insert. The cashier receipt runs on
                    // both paths, after the header and payments are stored.
                    CompensateSaleConversionIfNeeded(transaction);
                    ReceiveSaleInCashier(transaction, isNew);

                    if (transaction.HasIssuedVoucher)
                    {
                        // On insert the issued voucher is always stored as new. On update its fate
                        // depends on the payment mechanism and document type.
                        VoucherProvider voucherProviderAux = new VoucherProvider(_currentDb);
                        voucherProviderAux.Save(transaction.IssuedVoucher, true);
                    }
                }

                // UPDATE ==========================================
                else
                {
                    // On update the extendable object is saved, its stored details are cleared,
                    // and only then are the extra table references written again. Doing this in
                    // the other order would leave old detail rows in place.
                    if (SolroMex.DefaultXDProg == License.XDProg.RalnoRa && this._currentDb.DbType == DatabaseType.MySql)
                    {
                        if (transaction.GetType() == typeof(SalesDocument))
                        {
                            ExtendableObjectDataProvider<SalesDocument> salesProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);
                            salesProvider.Save((SalesDocument)transaction, false);
                            salesProvider.DeleteAllDetails(transaction.Guid);
                            salesProvider.SaveExtraTableReference((SalesDocument)transaction, isNew);
                        }
                        else if (transaction.GetType() == typeof(PurchaseDocument))
                        {
                            ExtendableObjectDataProvider<PurchaseDocument> purchasesProvider = new ExtendableObjectDataProvider<PurchaseDocument>(_currentDb);
                            purchasesProvider.Save((PurchaseDocument)transaction, false);
                            purchasesProvider.DeleteAllDetails(transaction.Guid);
                            purchasesProvider.SaveExtraTableReference((PurchaseDocument)transaction, isNew);
                        }
                        else if (transaction.GetType() == typeof(StockDocument))
                        {
                            ExtendableObjectDataProvider<StockDocument> stocksProvider = new ExtendableObjectDataProvider<StockDocument>(_currentDb);
                            stocksProvider.Save((StockDocument)transaction, false);
                            stocksProvider.DeleteAllDetails(transaction.Guid);
                            stocksProvider.SaveExtraTableReference((StockDocument)transaction, isNew);
                        }
                    }

                    //obter os stocks operations ainda atuais -----------------------
                    if (transaction.TypeEntity.StockFlow == (int)StockFlow.inventory)
                    {
                        // For inventory documents the operations currently stored for this guid
                        // are loaded as they stand. The batch orders are reversed right away with
                        // ApplyStockOrders(…, false), and the issue orders are loaded afterwards.
                        stockOperations = stockProvider.GetStockOperations(transaction.Guid, true);
                        itemBatchDetail = itemBatchStockProvider.GetStockOperations(transaction.Guid, true);
                        //apaga os stocks de lote atuais
                        itemBatchStockProvider.ApplyStockOrders(itemBatchDetail, false);
                        itemIssueStockOrders = itemIssueStockProvider.GetStockOperations(transaction.Guid, true);
                    }
                    else if (transaction.TypeEntity.StockFlow != (int)StockFlow.none)
                    {
                        // For other flows that move stock, the bodies seen from the destination
                        // side and the stored bodies are both turned into SalesDocumentDetail
                        // lists. Batches already converted are then matched between the two lists.
                        List<DocumentBodyBE> detailsNew = GetAllDocumentBodyFromDestination(transaction.Guid, true);
                        List<SalesDocumentDetail> detailsNewReformated = new List<SalesDocumentDetail>();
                        SalesDocumentDetailExtensions.FillFromBodies(detailsNewReformated, transaction, detailsNew,
                            true, _currentDb);

                        List<DocumentBodyBE> detailsOld = GetAllDocumentBodyOf(transaction.Type, transaction.Series, transaction.Number, "DocumentsBodys");
                        List<SalesDocumentDetail> detailsOldReformated = new List<SalesDocumentDetail>();
                        SalesDocumentDetailExtensions.FillFromBodies(detailsOldReformated, transaction, detailsOld, true, _currentDb);

                        GetConvertedBatches(detailsNewReformated, detailsOldReformated);

                        //gera stockOperations do documento sem os itens que têm as referencias de conversão
                        //estes stocks serão gerados tendo em conta o documento origem
                        stockOperations.AddRange(stockProvider.GenerateStockOrders(transaction.Guid, detailsNewReformated, false, transaction.TypeEntity, true));
                        // For each of stock, batch and issue, the orders generated from the
                        // destination-side lines with false are kept in the lists. The same lines
                        // generated with true are deleted immediately.
                        stockProvider.DeleteStockOrders(stockProvider.GenerateStockOrders(transaction.Guid, detailsNewReformated, true, transaction.TypeEntity, true));

                        itemBatchDetail.AddRange(itemBatchStockProvider.GenerateBatchOrders(detailsNewReformated, transaction.TypeEntity, false, true));
                        itemBatchStockProvider.DeleteStockOrders(itemBatchStockProvider.GenerateBatchOrders(detailsNewReformated, transaction.TypeEntity, true, true));

                        //gera stockOperations do documento inicial para itens que NÃO foram convertidos  (estes serão a diferença)
                        itemIssueStockOrders.AddRange(itemIssueStockProvider.GenerateItemIssueOrders(detailsNewReformated, transaction.TypeEntity, false, true));
                        itemIssueStockProvider.DeleteStockOrders(itemIssueStockProvider.GenerateItemIssueOrders(detailsNewReformated, transaction.TypeEntity, true, true));

                        // Orders generated with true from the stored lines are appended to the
                        // lists, so they are applied later together with those of the new lines.
                        stockOperations.AddRange(stockProvider.GenerateStockOrders(transaction.Guid, detailsOldReformated, true, transaction.TypeEntity, true));
                        itemBatchDetail.AddRange(itemBatchStockProvider.GenerateBatchOrders(detailsOldReformated, transaction.TypeEntity, true, true));
                        itemIssueStockOrders.AddRange(itemIssueStockProvider.GenerateItemIssueOrders(detailsOldReformated, transaction.TypeEntity, true, true));
                    }

                    // Both statements run in one command with one parameter. The detail loop below
                    // writes every body and extra-info row again.
                    string deleteStatement = @"Delete from DocumentsBodys Where DocumentGuid = @p_docGuid;
                                   Delete from DocumentsBodysExtraInfo Where DocumentGuid = @p_docGuid;";

                    this._currentDb.ExecuteCommand(deleteStatement, this._currentDb.CreateParameter("@p_docGuid", transaction.Guid));
                    // Attributes, batches, serial numbers and item-issue details are removed so
                    // the detail loop can write them afresh for each line.
                    this.DeleteDocumentDetailsAttributes(transaction.Guid);
                    this.DeleteDetailBatches(transaction.Guid);
                    this._itemSerialNumberProvider.DeleteDetails(transaction.Guid);
                    itemIssueProvider.DeleteDetails(transaction.Guid);

                    // Stored stock orders are removed only when there is something to rebuild. For
                    // inventory documents the batch list is emptied after deletion, leaving only
                    // the batch orders added by the detail loop.
                    if (stockOperations.Count > 0)
                    {
                        stockProvider.DeleteStockOrders(transaction.Guid);
                    }
                    if (itemBatchDetail.Count > 0)
                    {
                        itemBatchStockProvider.DeleteBatchStockOrders(transaction.Guid);
                        if (transaction.TypeEntity.StockFlow == (int)StockFlow.inventory)
                        {
                            itemBatchDetail.Clear();
                        }
                    }
                    if (itemIssueStockOrders.Count > 0)
                    {
                        itemIssueStockProvider.DeleteItemIssueStockOrders(transaction.Guid);
                    }

                    // Zero affected rows means no stored header matched the keys. The save aborts
                    // and rolls back every deletion made above.
                    int updatedCount = documentHeaderProvider.Update(headerTransaction, "DocumentsHeaders");
                    if (updatedCount == 0)
                    {
                        throw new Exception("No updates were made for document " + transaction.DocumentIdentifier + ". Check keys " + headerTransaction.Guid + ".");
                    }

                    InsertOrUpdateHeaderExtraData(transaction);

                    //remove os pagamentos
                    InvoicePaymentDetailProvider invoicePaymentDtlProvider =
                        new InvoicePaymentDetailProvider(_currentDb);
                    // Payment rows are replaced wholesale: all stored rows for the header are
                    // deleted, then the header's current list is inserted.
                    invoicePaymentDtlProvider.DeleteAllForDocument(headerTransaction);

                    invoicePaymentDtlProvider.InsertInvoicePaymentDetailsHeadersList(headerTransaction
                        .InvoicePaymentDetailsList);

                    #region Document Folder Check and Verification

                    try
                    {
                        // On update the tree is looked up without creating it (parent 0, create
                        // flag false). Its Id may still be 0 when the folder is not stored, in
                        // which case it is saved only once a payment actually has files.
                        documentDirectory = VerifyDocumentTreeFolders(0, digitalArchiveDirectoryProvider, transaction, false);
                    }
                    catch
                    {
                        throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentGetFoldersError));
                    }

                    if (documentDirectory == null)
                    {
                        throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentFolderError));
                    }

                    //Apenas estrutura de documentos e pagamentos---------------------
                    Dictionary<Guid, Dictionary<Guid, bool>> docsInFoldersTree = digitalArchiveProvider.GetDocGuidsTree(documentDirectory.Id);

                    foreach (InvoicePaymentDetailsBE payment in headerTransaction.InvoicePaymentDetailsList)
                    {
                        if (payment.PaymentBankDetail != null)
                        {
                            if (payment.PaymentBankDetail.Guid != Guid.Empty)
                            {
                                if (payment.PaymentBankDetail.DigitalArchive != null && payment.PaymentBankDetail.DigitalArchive.Item1 != null && payment.PaymentBankDetail.DigitalArchive.Item2 != null)
                                {
                                    if (payment.PaymentBankDetail.DigitalArchive.Item2.Count > 0)
                                    {
                                        // An Id of 0 means the document folder is not stored yet.
                                        // It is saved and re-read so that payment folders can be
                                        // created under a real Id.
                                        if (documentDirectory.Id == 0)
                                        {
                                            //Fazer Comit à Transaction
                                            try
                                            {
                                                digitalArchiveDirectoryProvider.Save(documentDirectory, true);
                                                documentDirectory = digitalArchiveDirectoryProvider.Get(documentDirectory.FolderIdentifier);
                                            }
                                            catch
                                            {
                                                throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentFolderSaveError));
                                            }
                                        }

                                        string checkName = payment.PaymentBankDetail.PaymentMechanism == PaymentMechanism.TB.ToString() ? payment.PaymentBankDetail.AccountNumber : payment.PaymentBankDetail.CheckSequenceNumber;
                                        if (string.IsNullOrEmpty(checkName))
                                        {
                                            checkName = payment.PaymentBankDetail.PaymentMechanism + " - " + (headerTransaction.InvoicePaymentDetailsList.IndexOf(payment) + 1);
                                        }
                                        else
                                        {
                                            checkName = payment.PaymentBankDetail.PaymentMechanism + " - " + checkName;
                                        }

                                        // Captions of folders already stored are left untouched,
                                        // so a name changed by the user survives a re-save.
                                        DigitalArchiveDirectory paymentFolder = payment.PaymentBankDetail.DigitalArchive.Item1;

                                        //não faz a Verificação se ainda existem ficheiros do documentos por apagar para respeitar Caption não alteradas pelo utilizador
                                        if (!docsInFoldersTree.ContainsKey(paymentFolder.FolderIdentifier))
                                        {
                                            if (paymentFolder.Caption != checkName)
                                            {
                                                paymentFolder.Caption = checkName;
                                            }
                                        }

                                        //Fazer update/Save da localização dos pagamentos
                                        #region Payment Folder/Finance

                                        if (!payment.PaymentBankDetail.ImageGuid.Equals(Guid.Empty) && !paymentFolder.FolderIdentifier.Equals(Guid.Empty) && payment.PaymentBankDetail.ImageGuid == paymentFolder.FolderIdentifier && paymentFolder.InMemory)
                                        {
                                            //não faz nada se eu ja tenho folder no memdisk e estou a passar esse mesmo folder como parametro
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // Same verification as on insert, with an
                                                // update-specific error message. ImageGuid follows
                                                // the returned folder.
                                                paymentFolder = VerifyPaymentFolder(digitalArchiveDirectoryProvider, documentDirectory, paymentFolder);
                                            }
                                            catch
                                            {
                                                throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentPaymentFilesUpdateError) + checkName);
                                            }
                                            payment.PaymentBankDetail.ImageGuid = paymentFolder.FolderIdentifier;
                                        }

                                        #endregion

                                        // Cleared by each incoming file and by any leftover entry
                                        // whose flag is false. The folder is deleted only if this
                                        // stays true.
                                        bool deleteFolder = true;
                                        foreach (DigitalArchive digitalArchive in payment.PaymentBankDetail.DigitalArchive.Item2)
                                        {
                                            digitalArchive.Path = paymentFolder.Path;
                                            digitalArchive.LastChange = digitalArchive.CreationDate = digitalArchive.LastUserChange = payment.PaymentBankDetail.DeferredDate;
                                            digitalArchive.HashTag = payment.PaymentMechanism;
                                            digitalArchive.CreationUserId = SystemSettings.CurrentUser.Id;
                                            digitalArchive.SystemArchive = true;

                                            // A file already stored in this folder (non-empty guid
                                            // present in the folder's map) is saved as an update
                                            // and removed from the map, so the cleanup below does
                                            // not delete it. Any other file is inserted as new.
                                            if (!digitalArchive.Guid.Equals(Guid.Empty) && docsInFoldersTree.ContainsKey(paymentFolder.FolderIdentifier) && docsInFoldersTree[paymentFolder.FolderIdentifier].ContainsKey(digitalArchive.Guid))
                                            {
                                                try
                                                {
                                                    digitalArchiveProvider.Save(digitalArchive, false);
                                                }
                                                catch
                                                {
                                                    throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentFileUpdateSaveError) + digitalArchive.Name);
                                                }
                                                docsInFoldersTree[paymentFolder.FolderIdentifier].Remove(digitalArchive.Guid);
                                            }
                                            else
                                            {
                                                //Grava par ao disco e tenho a referencia da Localization para poder re-validar caso ocurra algum erro daqui em diante
                                                try
                                                {
                                                    digitalArchiveProvider.Save(digitalArchive, true);
                                                }
                                                catch
                                                {
                                                    throw new Exception(Language.Translate((int)CoreTranslationTable.DocumentFileUpdateSaveError) + digitalArchive.Name);
                                                }
                                            }
                                            deleteFolder = false;
                                        }
                                        //apaga ficheiros se existirem antigos do mesmo tipo
                                        if (docsInFoldersTree.ContainsKey(paymentFolder.FolderIdentifier))
                                        {
                                            // Files still listed under this folder were not sent
                                            // again. Those flagged true are deleted, and one
                                            // flagged false keeps the folder. The folder entry is
                                            // then dropped so the final sweep skips it.
                                            foreach (Guid digGuid in docsInFoldersTree[paymentFolder.FolderIdentifier].Keys)
                                            {
                                                if (docsInFoldersTree[paymentFolder.FolderIdentifier][digGuid])
                                                {
                                                    digitalArchiveProvider.Delete(new DigitalArchive() { Guid = digGuid });
                                                }
                                                else
                                                {
                                                    deleteFolder = false;
                                                }
                                            }
                                            if (deleteFolder)
                                            {
                                                digitalArchiveDirectoryProvider.Delete(new DigitalArchiveDirectory() { FolderIdentifier = paymentFolder.FolderIdentifier });
                                            }
                                            docsInFoldersTree.Remove(paymentFolder.FolderIdentifier);
                                        }
                                    }
                                    else
                                    {
                                        //apaga ficheiros se existirem antigos do mesmo tipo
                                        if (!payment.PaymentBankDetail.ImageGuid.Equals(Guid.Empty))
                                        {
                                            // A payment whose file list is empty loses its old
                                            // folder. The files and folder are deleted only when
                                            // none of its entries is flagged false, and the entry
                                            // is dropped either way. ImageGuid is cleared even
                                            // when the folder was not in the map.
                                            if (docsInFoldersTree.ContainsKey(payment.PaymentBankDetail.ImageGuid))
                                            {
                                                if (!docsInFoldersTree[payment.PaymentBankDetail.ImageGuid].ContainsValue(false))
                                                {
                                                    foreach (Guid digGuid in docsInFoldersTree[payment.PaymentBankDetail.ImageGuid].Keys)
                                                    {
                                                        digitalArchiveProvider.Delete(new DigitalArchive() { Guid = digGuid });
                                                    }
                                                    digitalArchiveDirectoryProvider.Delete(new DigitalArchiveDirectory() { FolderIdentifier = payment.PaymentBankDetail.ImageGuid });
                                                }
                                                docsInFoldersTree.Remove(payment.PaymentBankDetail.ImageGuid);
                                            }
                                            payment.PaymentBankDetail.ImageGuid = Guid.Empty;
                                        }
                                    }
                                }
                                else
                                {
                                    // With no archive tuple at all, the referenced folder is only
                                    // withdrawn from the sweep. Its files stay and ImageGuid is
                                    // kept.
                                    if (!payment.PaymentBankDetail.ImageGuid.Equals(Guid.Empty) && docsInFoldersTree.ContainsKey(payment.PaymentBankDetail.ImageGuid))
                                    {
                                        docsInFoldersTree.Remove(payment.PaymentBankDetail.ImageGuid);
                                    }
                                }
                                // The bank detail is saved with the same true flag as on insert,
                                // after ImageGuid has been settled by the branches above.
                                PaymentBankDetailsProvider bankProviderAux = new PaymentBankDetailsProvider(_currentDb);
                                bankProviderAux.Save(payment.PaymentBankDetail, true);
                            }
                        }
                        if (payment.VoucherPaymentDetail != null)
                        {
                            if (payment.VoucherPaymentDetail.Guid != Guid.Empty)
                            {
                                VoucherPaymentDetailProvider voucherPaymentDetailProvider = new VoucherPaymentDetailProvider(_currentDb);
                                voucherPaymentDetailProvider.Save(payment.VoucherPaymentDetail, true);

                                if (payment.VoucherPaymentDetail.Voucher != null)
                                {
                                    VoucherProvider voucherProviderAux = new VoucherProvider(_currentDb);
                                    // Instead of adding the amount, the voucher's spent value is
                                    // rebuilt from its stored payment details. This includes the
                                    // detail saved just above.
                                    voucherProviderAux.UpdateSpentValueFromDetails(payment.VoucherPaymentDetail.Voucher);
                                }
                            }
                        }
                        if (payment.PaymentMBWayDetail != null && payment.PaymentMBWayDetail.Guid != Guid.Empty)
                        {
                            payment.PaymentMBWayDetail.DocumentGuid = transaction.Guid;
                            PaymentMBWayDetailsProvider mbWayProviderAux = new PaymentMBWayDetailsProvider(_currentDb);
                            mbWayProviderAux.Save(payment.PaymentMBWayDetail, true);
                        }
                    }
                    //Apaga ficheiros se existirem antigos do mesmo tipo
                    foreach (KeyValuePair<Guid, Dictionary<Guid, bool>> delDigFolder in docsInFoldersTree)
                    {
                        // Folders left in the map were not claimed by any payment. For example,
                        // {A: empty, B: {f1:true, f2:true}, C: {f3:false}} deletes folder A,
                        // deletes B with both of its files, and keeps C untouched.
                        if (delDigFolder.Value.Count == 0)
                        {
                            digitalArchiveDirectoryProvider.Delete(new DigitalArchiveDirectory() { FolderIdentifier = delDigFolder.Key });
                        }
                        else if (!delDigFolder.Value.ContainsValue(false))
                        {
                            foreach (Guid digGuid in delDigFolder.Value.Keys)
                            {
                                digitalArchiveProvider.Delete(new DigitalArchive() { Guid = digGuid });
                            }
                            digitalArchiveDirectoryProvider.Delete(new DigitalArchiveDirectory() { FolderIdentifier = delDigFolder.Key });
                        }
                    }

                    #endregion

                    // Apaga os relacionamentos anteriores
                    DocumentsRelationsProvider drp = new DocumentsRelationsProvider(_currentDb);
                    // Every stored relation for this number, series and type is removed. A fresh
                    // one is written below when the document has an origin reference.
                    foreach (DocumentsRelationsBE item in drp.GetAllForDocument(transaction.Number, transaction.Series, transaction.Type))
                    {
                        drp.Delete(item);
                    }

                    // Apaga os relacionamentos feitos de referência (não só conversão)
                    ClearConversionFlag(transaction.Guid);
                    // The conversion flag is cleared before all reference rows are deleted
                    // (Unknown is passed as the relation type). The references carried by the
                    // transaction are saved again below, and UpdateConversionFlag recomputes the
                    // flag from them.
                    documentReferenceProvider.DeleteAllForDocument(transaction.Guid, DocumentRelationType.Unknown); // deleteAll

                    // Runs on update as well as insert, after the old payments have been replaced.
                    ReceiveSaleInCashier(transaction, isNew);

                    if (transaction.HasIssuedVoucher)
                    {
                        VoucherProvider voucherProviderAux = new VoucherProvider(_currentDb);

                        // The issued voucher is kept when any payment uses mechanism CO or the
                        // type's invoice type is "VCH". It is updated by document guid when a
                        // voucher exists for it and inserted otherwise. In every other case the
                        // voucher is voided by its own Guid.
                        if (transaction.PaymentDetails.Any(x => x.PaymentMechanism == PaymentMechanism.CO.ToString()) || transaction.TypeEntity.InvoiceType.Equals("VCH"))
                        {
                            if (voucherProviderAux.Exists(transaction.Guid))
                            {
                                voucherProviderAux.UpdateFromDocGuid(transaction.IssuedVoucher);
                            }
                            else
                            {
                                voucherProviderAux.Save(transaction.IssuedVoucher, true);
                            }
                        }
                        else
                        {
                            voucherProviderAux.SetVoid(transaction.IssuedVoucher.Guid);
                        }
                    }
                }

                #region Save do Documento a que está associado
                // A relation row is written only when number, series and type of the origin are
                // all above zero. A partly filled origin writes nothing.
                if (transaction.OriginReference.Number > 0 && transaction.OriginReference.Series > 0 && transaction.OriginReference.Type > 0)//existe referencia
                {
                    DocumentsRelationsBE newRelation = new DocumentsRelationsBE();

                    newRelation.DocumentTypeId = transaction.Type;
                    newRelation.SerieId = transaction.Series;
                    newRelation.Number = transaction.Number;

                    //AD: Obter a origem deste documento
                    newRelation.RelatedDocumentTypeId = transaction.OriginReference.Type;
                    newRelation.RelatedSerieId = transaction.OriginReference.Series;
                    newRelation.RelatedNumber = transaction.OriginReference.Number;

                    DocumentsRelationsProvider drp = new DocumentsRelationsProvider(_currentDb);
                    drp.Save(newRelation, true);
                }
                #endregion

                if (transaction.DocumentReferences != null && transaction.DocumentReferences.Count > 0)
                {
                    // Each reference is handled by type. A ScaleTicket marks the ticket processed
                    // and deletes the reference instead of saving it. A mobile item or temporary
                    // ticket deletes the mobile item by its OriginBodyGuid. Any other type is
                    // saved as new. Empty inventories are purged once after the loop if any mobile
                    // item was deleted.
                    bool deleteMobileDocuments = false;
                    MobileDocumentProvider auxMobileProvider = new MobileDocumentProvider(_currentDb);
                    foreach (DocumentReferenceBE reference in transaction.DocumentReferences)
                    {
                        if (reference.RelationType == DocumentRelationType.ScaleTicket)
                        {
                            ScaleTicketProvider auxScaleProvider = new ScaleTicketProvider(_currentDb);
                            auxScaleProvider.SetProcessed(reference.OriginDocumentGuid);
                            documentReferenceProvider.Delete(reference);
                        }
                        else if (reference.RelationType == DocumentRelationType.MobileItemReference || reference.RelationType == DocumentRelationType.TemporaryTicket)
                        {
                            deleteMobileDocuments = true;
                            auxMobileProvider.DeleteItem(reference.OriginBodyGuid);
                        }
                        else
                        {
                            documentReferenceProvider.Save(reference, true);
                        }
                    }
                    if (deleteMobileDocuments)
                    {
                        auxMobileProvider.DeleteEmptyInventories();
                    }

                    // =============== REFERENCE || CONVERSION===============
                    // Esta linha garante que o update da 'converted' do documento intermédio é feito, 
                    // tendo em conta os valores que eventualmente foram postos há pouco tempo na tabela.

                    DocumentRelationType direction = DocumentRelationType.Conversion; //tem de vir de GUI
                    if (transaction.TypeEntity.IsRectifyingFiscalDocument())
                    {
                        // Rectifying fiscal documents update the flag through ReferenceOrigin
                        // relations, and all others through Conversion.
                        direction = DocumentRelationType.ReferenceOrigin;
                    }

                    if (direction != 0)
                    {
                        UpdateConversionFlag(transaction.Guid, transaction.DocumentReferences, direction);
                    }
                    // ==============================================================
                    
                    if (IsDocumentMBWayAndCreditNote(transaction.InvoiceType, transaction.PaymentType.PaymentMechanism))
                    {
                        // Only the first reference is used for the MBWay refund. Any result other
                        // than the exact string "Success" becomes the validation message and rolls
                        // the save back.
                        string result = GetPaymentDetailToRefundMBWay(transaction, transaction.DocumentReferences[0]);
                        if (result != "Success")
                        {
                            throw new DocumentValidationException(result);
                        }
                    }
                    #region Guita
                    // The Guita refund lookup runs for every document that has references, again
                    // using only the first one. A failed result rolls the save back with its error
                    // message.
                    var guitaReferenceResult = GetPaymentDetailToRefundGuita(transaction, transaction.DocumentReferences[0]);
                    if (!guitaReferenceResult.Success)
                    {
                        throw new DocumentValidationException(guitaReferenceResult.GetErrorMessage());
                    }
                    #endregion
                }

                // Uses "is", so subclasses of SalesDocument match here, unlike the exact type
                // checks used for extendable data.
                if (transaction is SalesDocument)
                {
                    if (transaction.Deleted)
                    {
                        SalesDocument document = (SalesDocument)transaction;

                        if (document.MBReference != null)
                        {
                            // A voided document's existing MB reference is stored with a fixed
                            // validation-error text.
                            document.MBReference.ValidationError = "Documento anulado";

                            RalnoRa.Data.Providers.MBReferenceProvider auxRefProvider = new RalnoRa.Data.Providers.MBReferenceProvider(_currentDb);
                            auxRefProvider.Save(document.MBReference, true);
                        }
                    }
                    else
                    {
                        IMBReferenceService plugin = GlobalVars.MBReferenceService;
                        // The payment type is looked up in the global list by Id, so
                        // transaction.PaymentType must not be null here. A reference is generated
                        // only when the plugin is valid and that payment type both sends to the
                        // checking account and generates MB references.
                        PaymentTypeBE defaultPaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == transaction.PaymentType.Id);

                        if ((plugin != null && plugin.IsValid)
                            && (defaultPaymentType != null && defaultPaymentType.SendToCheckingAccount && defaultPaymentType.GenerateMBReference))
                        {
                            SalesDocument auxDocument = (SalesDocument)transaction;

                            // A reference is generated only for a positive total and paid amount,
                            // when no reference exists yet, and when the invoice type is neither
                            // "FR" nor "NC". The reference amount is PaidAmount, not TotalAmount.
                            if (auxDocument.TotalAmount > 0
                                && auxDocument.PaidAmount > 0
                                && auxDocument.MBReference == null
                                && auxDocument.InvoiceType != "FR" //Fatura Recibo
                                && auxDocument.InvoiceType != "NC") //Nota de Crédito sem Referências a Fatura
                            {
                                // A SubEntity that is not numeric falls back to 0. Entity,
                                // however, goes through int.Parse, so a non-numeric value throws
                                // and rolls the save back.
                                if (!int.TryParse(plugin.SubEntity, out int subEntity))
                                {
                                    subEntity = 0;
                                }
                                bool alreadyExists = false;

                                MBReferenceGenerator generator = new MBReferenceGenerator(_currentDb);

                                MBReference newReference = new MBReference(int.Parse(plugin.Entity), subEntity, auxDocument.PaidAmount);
                                newReference.RelationType = MBDocReferenceRelationType.Document;
                                newReference.RelatedGuid = auxDocument.Guid;

                                if (plugin.ServiceGeneratesReferences)
                                {
                                    // When the service issues references, the plugin fills the
                                    // data using an expiration date derived from the due and
                                    // create dates, and only then is existence checked. Otherwise
                                    // the local generator fills the reference and reports whether
                                    // it already exists.
                                    plugin.FillReferenceData(newReference, CalculateReferenceExpirationDate.GetExpirationDate(auxDocument.DueDate, auxDocument.CreateDate));
                                    alreadyExists = generator.Exists(ref newReference);
                                }
                                else
                                {
                                    generator.FillGeneratedReference(ref newReference, plugin.SubEntity, true, out alreadyExists);
                                }

                                // The reference is stored and attached to the document only when
                                // it is new and its number is non-zero.
                                if (!alreadyExists && newReference.Reference != 0)
                                {
                                    RalnoRa.Data.Providers.MBReferenceProvider auxRefProvider = new RalnoRa.Data.Providers.MBReferenceProvider(_currentDb);
                                    auxRefProvider.Save(newReference, true);

                                    auxDocument.MBReference = newReference;
                                }
                            }
                        }
                    }
                }

                ItemCostChangesProvider itemCostChangesProvider = new ItemCostChangesProvider(_currentDb);
                HashSet<string> affectedItems = new HashSet<string>();

                Dictionary<string, Tuple<decimal, decimal>> changedCostPrices = new Dictionary<string, Tuple<decimal, decimal>>();

                // Uses the document's own IsNew flag rather than the isNew argument. Manual cost
                // changes recorded earlier for a purchase are read, keyed by detail guid string,
                // and then deleted, so the detail loop can record them again.
                if (!transaction.IsNew && transaction.TypeEntity.DocumentType == (int)EDocumentType.Purchase) //purchase document
                {
                    changedCostPrices = itemCostChangesProvider.GetCostPricesFromDocument(transaction.Guid.ToString());
                    itemCostChangesProvider.DeleteFromDocument(transaction.Guid.ToString());
                }

                if (transaction.IsSuspended)
                {
                    // For a suspended document the extra body info is deleted before the lines are
                    // written.
                    DeleteDocumentsBodysExtraInfo(transaction.Guid);
                }

                //calcula Preco Médio Compra dos stockOperations
                stockProvider.CalculatePCMToDocument(transaction);

                var attributePricesProvider = new Providers.ItemAttributePricesProvider(_currentDb);
                var itemProvider = new ItemProvider(_currentDb);

                // Passed to InsertDetailAttributes for every line and component. It is true for
                // StockDocument and any subclass of it.
                bool isItemMaterial = transaction is StockDocument;

                // LineNumber comes from the loop index, so skipped lines leave gaps. For example,
                // with three details where the second is skipped, the stored line numbers are 1
                // and 3.
                for (int i = 0; i < transaction.Details.Count; i++)
                {
                    SalesDocumentDetail detail = transaction.Details[i];
                    if (ShouldNotGenerateDocBodyFromDetail(transaction, detail) )
                    {
                        continue;
                    }

                    detailTransaction = new DocumentBodyBE();

                    detail.DocumentGuid = transaction.Guid;

                    // When re-saving, stock-controlled lines take their flow and behaviour from
                    // the document type. Inventory lines also read the current stock at the origin
                    // warehouse on their tax point date.
                    if (!transaction.IsNew && detail.Item.StockControl)
                    {
                        detail.StockFlow = (StockFlow)((ItemTransactionDocument)transaction).TypeEntity.StockFlow;
                        detail.StockBehavior = (StockBehaviour)((ItemTransactionDocument)transaction).TypeEntity.StockBehaviour;

                        if (detail.StockFlow == StockFlow.inventory)
                        {
                            detail.CurrentStock = stockProvider.Get(detail.ItemKeyId, detail.OriginWarehouse, detail.TaxPointDate);
                        }

                    }

                    // A contract item line with stock movement in a sales or purchase document
                    // needs a warehouse, either on the line or on the entity. A negative quantity
                    // flips the flow: ingoing becomes outgoing and any other value becomes
                    // ingoing, so -2 outgoing turns into ingoing. A missing destination warehouse
                    // is taken from the entity.
                    if (detail.StockFlow != StockFlow.none && detail.Item.ItemType == (int)ItemType.Contract)
                    {
                        if (transaction.TypeEntity.DocumentType == (int)EDocumentType.Sales || transaction.TypeEntity.DocumentType == (int)EDocumentType.Purchase)
                        {
                            if (detail.DestinationWarehouse != 0 || transaction.Entity.WarehouseId != 0)
                            {
                                if (detail.Quantity < 0)
                                {
                                    if (detail.StockFlow == StockFlow.ingoing)
                                    {
                                        detail.StockFlow = StockFlow.outgoing;
                                    }
                                    else
                                    {
                                        detail.StockFlow = StockFlow.ingoing;
                                    }
                                }
                                if (detail.DestinationWarehouse == 0)
                                {
                                    detail.DestinationWarehouse = transaction.Entity.WarehouseId;
                                }
                            }
                        }
                    }

                    if (SolroMex.DefaultXDProg == License.XDProg.RalnoRa && this._currentDb.DbType == DatabaseType.MySql)
                    {
                        ExtendableObjectDataProvider<SalesDocumentDetail> auxDetail = new ExtendableObjectDataProvider<SalesDocumentDetail>(_currentDb);
                        // Line-level extendable data is saved with true on both paths, followed by
                        // its extra table reference using isNew.
                        auxDetail.Save(detail, true);
                        auxDetail.SaveExtraTableReference(detail, isNew);
                    }
                    //Cria DocumentBodyBE para ser gravado em BD
                    detailTransaction.FillFromSalesDocumentDetail(detail, transaction);

                    detailTransaction.LineNumber = i + 1;
                    List<DocumentBodyBE> detailOrigin = null;

                    // Composite items skip this block. Other lines with references look up each
                    // origin body when the relation is Conversion or the document is "FRT"/"RTF".
                    // A detail is rebuilt from that body with the referenced quantity, attributes,
                    // batches and issues, and its stock, batch and issue orders are generated with
                    // true.
                    if (detail.Item.ItemType != (int)ItemType.Composite && detail.DetailReferences != null //Kits não possuem converted details... (de Kits que EStão padrÃO)
                                                                   && detail.DetailReferences.Count > 0)
                    {
                        try
                        {
                            foreach (DocumentReferenceBE detailReference in detail.DetailReferences)
                            {
                                if (detailReference.RelationType == DocumentRelationType.Conversion || transaction.InvoiceType == "FRT" || transaction.InvoiceType == "RTF")
                                {
                                    DocumentBodyBE bodyOrigemReference = DocumentBodySelect(detailReference.OriginBodyGuid);

                                    SalesDocumentDetail convertionDetails = new SalesDocumentDetail();

                                    if (bodyOrigemReference != null)
                                    {
                                        convertionDetails.FillFromBody(transaction, bodyOrigemReference, this._currentDb);
                                        convertionDetails.Quantity = detailReference.Quantity;
                                        convertionDetails.AttributesInfo = new ItemDocAttributeInfo()
                                        {
                                            Attributes = GetDetailAttributes(convertionDetails)
                                        };
                                        GetDetailBatches(convertionDetails);
                                        itemIssueProvider.FillItemIssue(convertionDetails);
                                        var taxPointDate = convertionDetails.TaxPointDate;
                                        // The current line's tax point date is used while
                                        // generating the origin orders, and the origin's own date
                                        // is passed as the last argument. It is restored after
                                        // batch and issue orders are generated.
                                        convertionDetails.TaxPointDate = detail.TaxPointDate;
                                        List<StockOperation> stocks = stockProvider.GenerateStockOrder(convertionDetails.DocumentGuid, convertionDetails, true,
                                            transaction.TypeEntity, false, affectedItems, taxPointDate);

                                        if (stocks != null && stocks.Count > 0)
                                        {
                                            // Quando o documento que está a ser convertido é a partir de uma entrada Manual 
                                            // A primeira transferencia deve partir do documento original
                                            // Assim os stocks ficam bem refletidos
                                            foreach (StockOperation so in stocks)
                                            {
                                                // An order is moved onto the current document, line
                                                // and origin warehouse only when all four conditions
                                                // hold: it belongs to the origin line, the
                                                // warehouses differ, the origin has no destination
                                                // warehouse, and its flow is outgoing. The rebuilt
                                                // detail is moved with it, so batch and issue orders
                                                // follow.
                                                if (so.DetailGuid == convertionDetails.Guid
                                                    && detail.OriginWarehouse != convertionDetails.OriginWarehouse
                                                    && convertionDetails.DestinationWarehouse == 0
                                                    && convertionDetails.StockFlow == StockFlow.outgoing)
                                                {
                                                    so.DocumentGuid = detail.DocumentGuid;
                                                    so.DetailGuid = detail.Guid;
                                                    so.WarehouseId = detail.OriginWarehouse;

                                                    convertionDetails.DocumentGuid = detail.DocumentGuid;
                                                    convertionDetails.Guid = detail.Guid;
                                                    convertionDetails.OriginWarehouse = detail.OriginWarehouse;
                                                }

                                            }
                                            stockOperations.AddRange(stocks);
                                        }


                                        GetConvertedBatches(detail, convertionDetails);
                                        itemBatchDetail.AddRange(itemBatchStockProvider.GenerateBatchOrder(convertionDetails, transaction.TypeEntity, true, false));
                                        itemIssueStockOrders.AddRange(itemIssueStockProvider.GenerateItemIssueOrder(convertionDetails, transaction.TypeEntity, true, false));
                                        convertionDetails.TaxPointDate = taxPointDate;
                                    }

                                    //caso seja uma rectificativa
                                    if (transaction.InvoiceType == "FRT" || transaction.InvoiceType == "RTF")
                                    {
                                        // For rectifying types the origin body is copied as a new
                                        // line of this document, with a fresh guid, this header's
                                        // keys and every quantity and amount negated. For example,
                                        // a quantity of 3 and a total of 30 become -3 and -30.
                                        // These copies are inserted after the current line.
                                        bodyOrigemReference.DocumentGuid = headerTransaction.Guid;
                                        bodyOrigemReference.Guid = Guid.NewGuid();
                                        bodyOrigemReference.Number = headerTransaction.Number;
                                        bodyOrigemReference.SerieId = headerTransaction.SerieId;
                                        bodyOrigemReference.DocumentTypeId = headerTransaction.DocumentTypeId;

                                        bodyOrigemReference.Quantity = -bodyOrigemReference.Quantity;
                                        bodyOrigemReference.TotalTaxAmount = -bodyOrigemReference.TotalTaxAmount;
                                        bodyOrigemReference.TotalTaxes = -bodyOrigemReference.TotalTaxes;
                                        bodyOrigemReference.TotalAmount = -bodyOrigemReference.TotalAmount;
                                        bodyOrigemReference.TotalIncome = -bodyOrigemReference.TotalIncome;
                                        bodyOrigemReference.TotalNetAmount = -bodyOrigemReference.TotalNetAmount;

                                        if (detailOrigin == null)
                                        {
                                            detailOrigin = new List<DocumentBodyBE>();
                                        }

                                        detailOrigin.Add(bodyOrigemReference);
                                    }

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while handling conversions rolls back, logs and returns
                            // false instead of throwing.
                            this._currentDb.RollbackTransaction();
                            Log.Write(ex);
                            return false;
                        }
                    }

                    try
                    {
                        // The current line's own orders are generated with false. The average and
                        // last cost prices stored on the body are copied from the detail after
                        // this call.
                        stockOperations.AddRange(stockProvider.GenerateStockOrder(transaction.Guid, detail, false,
                            transaction.TypeEntity, false, affectedItems));
                        detailTransaction.AverageCostPrice = detail.AverageCostPrice;
                        detailTransaction.LastCostPrice = detail.LastCostPrice;
                        itemBatchDetail.AddRange(itemBatchStockProvider.GenerateBatchOrder(detail, transaction.TypeEntity, false, false));
                        itemIssueStockOrders.AddRange(itemIssueStockProvider.GenerateItemIssueOrder(detail, transaction.TypeEntity, false, false));

                        // Colocar os valores do Imposto (taxa,montante) e Preço Liquido a 0 nos itens que pagam imposto sobre o lucro
                        if (detail.Item.TaxOverProfit && detail.TaxValues.Count > 0 && transaction.TypeEntity.DocumentType == (int)EDocumentType.Sales)
                        {
                            // For tax-over-profit items in sales documents, the body is replaced
                            // by a clone before its tax and total fields are zeroed. The child and
                            // component rows added below go to this clone.
                            detailTransaction = detailTransaction.Clone();

                            detailTransaction.TotalTaxAmount = 0;
                            detailTransaction.TotalTaxes = 0;
                            detailTransaction.TaxId = 0;
                            detailTransaction.TaxValue = 0;
                            detailTransaction.SecondTaxAmount = 0;
                            detailTransaction.SecondTaxId = 0;
                            detailTransaction.SecondTaxValue = 0;
                            detailTransaction.TotalAmount = 0;
                            detailTransaction.TotalIncome = 0;
                            detailTransaction.TotalNetAmount = 0;
                            detailTransaction.Total = 0;
                        }

                        if (detail.ChildDetails != null && detail.ChildDetails.Count > 0)
                        {
                            foreach (SalesDocumentDetail childDetail in detail.ChildDetails)
                            {
                                DocumentBodyBE detaiFromChanged = new DocumentBodyBE();
                                detaiFromChanged.FillFromSalesDocumentDetail(childDetail, transaction);
                                // Child rows share the parent's line number. Under the same
                                // tax-over-profit rule, a child with a non-zero tax value stores
                                // its total net amount as its net price.
                                detaiFromChanged.LineNumber = detailTransaction.LineNumber;

                                if (detail.Item.TaxOverProfit && detail.TaxValues.Count > 0 && transaction.TypeEntity.DocumentType == (int)EDocumentType.Sales && detaiFromChanged.TaxValue != 0)
                                {
                                    detaiFromChanged.NetPrice = detaiFromChanged.TotalNetAmount;
                                }

                                detailTransaction.ChildList.Add(detaiFromChanged);
                            }
                        }

                        if (detail.Components != null && detail.Components.Count > 0)
                        {
                            foreach (SalesDocumentDetailComponent component in detail.Components)
                            {
                                // Each component gets the line's document guid and a body row with
                                // the parent's line number. Its attributes, batches and serial
                                // numbers are written right away, before the parent body is
                                // inserted.
                                component.DocumentGuid = detail.DocumentGuid;

                                DocumentBodyBE detaiFromComponent = new DocumentBodyBE();
                                detaiFromComponent.FillFromSalesDocumentDetail(detail, component, transaction);
                                detaiFromComponent.LineNumber = detailTransaction.LineNumber;

                                detailTransaction.ChildList.Add(detaiFromComponent);

                                this.InsertDetailAttributes(component, isItemMaterial);
                                SaveBatches(component);
                                SaveSerialNumbers(component);
                            }
                        }

                        // Write order per line is: the parent body, then its attributes, batches,
                        // serials and item issue, then children except virtual components, then
                        // any negated origin copies.
                        DocumentBodyInsert(detailTransaction, "DocumentsBodys");
                        this.InsertDetailAttributes(detail, isItemMaterial);
                        SaveBatches(detail);
                        SaveSerialNumbers(detail);
                        SaveItemIssue(detail);

                        if (detailTransaction.ChildList != null && detailTransaction.ChildList.Count > 0)
                        {
                            foreach (DocumentBodyBE child in detailTransaction.ChildList)
                            {
                                if(child.ItemType != (int)ItemTypeEnum.VirtualComponent)
                                {
                                    DocumentBodyInsert(child, "DocumentsBodys");
                                }
                            }
                        }

                        if (detailOrigin != null && detailOrigin.Count > 0)
                        {
                            for (int j = 0; j < detailOrigin.Count; j++)
                            {
                                DocumentBodyInsert(detailOrigin[j], "DocumentsBodys");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while writing a line rolls back, logs and rethrows the
                        // original exception.
                        this._currentDb.RollbackTransaction();
                        Log.Write(ex);
                        throw;
                    }

                    //AD:: Atualizar preço de compra no item, apenas caso seja documento de compras

                    ItemAttributePrices itemAttributePrices = null;
                    // The comparison price starts as the item's purchase net price. When the line
                    // has attributes and the item prices by attribute, the matching attribute
                    // purchase price is used instead, or 0 when no attribute price matches.
                    decimal itemCostPrice = detail.Item.PurchaseNetPrice;

                    if (detail.HasAttributes()
                        && detail.Item.AttributeInfo.AttributePriceInfo != null
                        && detail.Item.AttributeInfo.AttributePriceInfo.HasPriceMode)
                    {
                        itemAttributePrices = detail.Item.AttributeInfo.AttributePriceInfo.GetItemAttributePrice(detail.AttributesInfo.Attributes);

                        if (itemAttributePrices != null)
                        {
                            Price itemPricesAux = itemAttributePrices.PurchasePrice;
                            itemCostPrice = itemPricesAux.NetPrice;
                        }
                        else
                        {
                            itemCostPrice = 0;
                        }
                    }

                    //Manual Costs
                    if (transaction.TypeEntity.CanChangeCostPrice() && changedCostPrices.ContainsKey(detail.Guid.ToString()))
                    {
                        // A line that had a manual cost change is recorded again only with a
                        // non-zero quantity and a net price different from the stored first value.
                        // For example, a stored 10 with a net price of 12 saves (10, 12), while a
                        // net price of 10 saves nothing.
                        Tuple<decimal, decimal> vals = changedCostPrices[detail.Guid.ToString()];
                        //valida tambem se esta a anular uma linha ou não, neste caso não interessa ele guardar o custo manual anterior, mas sim os atuais por transferencia a mesma logica que documentos normais
                        //o !=CustoManual também se aplica neste caso
                        if (detail.Quantity != 0 && detail.NetPrice(false) != vals.Item1)
                        {
                            itemCostChangesProvider.Save(detail.DocumentGuid.ToString(), detail.Guid.ToString(), vals.Item1, detail.NetPrice(false));
                        }
                    }
                    //Purchases with cost price != item.CostPrice
                    else if (detail.Quantity != 0 && itemCostPrice != detail.NetPrice(false) && transaction.TypeEntity.CanChangeCostPrice())
                    {
                        // Otherwise, a line whose net price differs from the comparison price is
                        // recorded as a cost change. For example, a price of 8 and a net price of
                        // 9.5 save (8, 9.5). This needs a non-zero quantity and a type that allows
                        // cost changes.
                        itemCostChangesProvider.Save(detail.DocumentGuid.ToString(), detail.Guid.ToString(), itemCostPrice, detail.NetPrice(false));
                    }
                    else if (transaction.TypeEntity.DocumentType == (int)EDocumentType.Stock)
                    {
                        // Ingoing and inventory stock documents fill in missing purchase prices.
                        // An attribute price with a zero comparison price takes the line's price.
                        // Otherwise the item's price is updated when the comparison price is 0 or
                        // the document references a production order, provided the line's net
                        // price is above zero.
                        if (transaction.TypeEntity.StockFlow == (int)StockFlow.ingoing || transaction.TypeEntity.StockFlow == (int)StockFlow.inventory)
                        {
                            if (itemAttributePrices != null && detail.Quantity != 0 && detail.NetPrice(false) > 0)
                            {
                                if (itemCostPrice == 0)
                                {
                                    Price attributePriceAux = new Price()
                                    {
                                        NetPrice = detail.NetPrice(false),
                                        TaxIncludedPrice = detail.TaxIncludedPrice()
                                    };

                                    itemAttributePrices.PurchasePrice = attributePriceAux;
                                    attributePricesProvider.UpdatePurchasePrice(itemAttributePrices);
                                }
                            }
                            else if (detail.Quantity != 0)
                            {
                                if (itemCostPrice == 0
                                    || transaction.DocumentReferences.Any(x => x.RelationType == DocumentRelationType.ProductionOrder))
                                {
                                    if (detail.NetPrice(false) > 0)
                                    {
                                        Price itemPricesAux = new Price()
                                        {
                                            NetPrice = detail.NetPrice(false),
                                            TaxIncludedPrice = detail.TaxIncludedPrice()
                                        };

                                        itemProvider.UpdateItemPurchasePrice(detail.ItemKeyId, itemPricesAux);
                                    }
                                }
                            }
                        }
                    }

                    // Contract records are touched only when a new sales document with Available
                    // behaviour moves stock and the contract module is active. Outgoing documents
                    // generate a record, and any other flow voids it.
                    if (isNew
                        && transaction.TypeEntity.DocumentType == (int)EDocumentType.Sales
                        && transaction.TypeEntity.StockBehaviour == (int)StockBehaviour.Available
                        && transaction.TypeEntity.StockFlow != (int)StockFlow.none)
                    {
                        //Contrato de Artigos
                        if (SolroMex.IsModuleActive(License.LicenseModules.ItemContract) && detail.Item.ItemType == (int)ItemType.Contract)
                        {
                            if (transaction.TypeEntity.StockFlow == (int)StockFlow.outgoing)
                            {
                                GenerateItemContractRecord(transaction, detail);
                            }
                            else
                            {
                                VoidItemContract(transaction, detail);
                            }
                        }
                    }
                }

                //Em caso de linha com artigo de contrato dar update do registo tbl_ItemContractRecord
                if (transaction.DocumentKeyId == GlobalVars.GlobalXConfigBE.OtherConfigurations.ItemContractDocumentType)
                {
                    // A document whose key matches the configured contract document type must be a
                    // SalesDocument, or this cast throws and rolls back.
                    SalesDocument document = (SalesDocument)transaction;
                    ItemContractDetailRecordProvider itemContractDetailRecordProvider = new ItemContractDetailRecordProvider(_currentDb);
                    ItemContractRecordProvider itemContractRecordProvider = new ItemContractRecordProvider(_currentDb);
                    List<Guid> recordList = new List<Guid>();

                    // Each ItemContract reference adds its quantity and its line value
                    // (tax-included or net, per the record) to the contract detail found through
                    // OriginBodyGuid. For example, totals of 2 and 50 plus a reference of 1 worth
                    // 25 become 3 and 75. The affected record guids are collected once each.
                    foreach (DocumentReferenceBE detailReference in document.DocumentReferences.Where(r => r.RelationType == DocumentRelationType.ItemContract))
                    {
                        SalesDocumentDetail detail = document.Details.FirstOrDefault(x => x.Guid == detailReference.DestinationBodyGuid);
                        ItemContractRecord itemContractRecord = null;

                        itemContractRecord = itemContractRecordProvider.Get(detailReference.OriginDocumentGuid);

                        if (itemContractRecord != null)
                        {
                            ItemContractDetailRecord itemContractDetailRecord = itemContractRecord.Details.FirstOrDefault(x => x.Guid == detailReference.OriginBodyGuid);
                            decimal lineValue = itemContractRecord.TaxInclude ? detail.TotalAmount : detail.TotalNetAmount;


                            itemContractDetailRecord.TotalQuantity += detailReference.Quantity;
                            itemContractDetailRecord.TotalValue += lineValue;

                            itemContractDetailRecordProvider.Save(itemContractDetailRecord, false);

                            if (!recordList.Contains(itemContractRecord.Guid))
                            {
                                recordList.Add(itemContractRecord.Guid);
                            }
                        }
                    }

                    foreach (Guid recordGuid in recordList)
                    {
                        // Each affected record is reloaded and marked fully charged when no detail
                        // is still Valid or it closes on first use. Its total is the sum of its
                        // details, and it is marked credited when its state is ExpiredAmount.
                        ItemContractRecord itemContractRecord = itemContractRecordProvider.Get(recordGuid);
                        if (!itemContractRecord.Details.Any(d => d.State == ItemContractDetailState.Valid) || itemContractRecord.CloseOnFirstUse)
                        {
                            itemContractRecord.FullyCharged = true;
                        }

                        itemContractRecord.TotalValue = itemContractRecord.Details.Sum(x => x.TotalValue);

                        if (itemContractRecord.State == ItemContractState.ExpiredAmount)
                        {
                            itemContractRecord.Credited = true;
                        }

                        itemContractRecordProvider.Save(itemContractRecord, false);
                    }
                }

                //AD:: Atuailizar ultima compra na ficha (entidade) e na ficha do vendedor (utilizador)
                if (isNew)
                {
                    // The entity is taken from the global dictionary and its LastPurchase is
                    // changed on that cached object. The salesman's LastSale is set to the
                    // document's create date. Failures roll back and return false, and the update
                    // notifications are raised only after this block succeeds.
                    Entity auxEntity = null;
                    try
                    {
                        // Só atualiza a última compra se não for lote, pois se for o objeto entity no documento veiculo da cadeira 
                        //   e a propriedade de entidade desse documento fica apenas preenchido com a referencia da entidade
                        if (transaction.Entity != null
                            && !string.IsNullOrEmpty(transaction.Entity.KeyId)
                            && GlobalVars.GlobalDictionaryEntities.ContainsKey(transaction.Entity.KeyId))
                        {
                            auxEntity = GlobalVars.GlobalDictionaryEntities[transaction.Entity.KeyId];

                            auxEntity.LastPurchase = transaction.CreateDate;

                            EntityProvider entityProvider = new EntityProvider(_currentDb);
                            entityProvider.UpdateEntityLastPurchase(auxEntity);
                        }

                        if (transaction.SalesMan != null)
                        {
                            transaction.SalesMan.LastSale = transaction.CreateDate;

                            UserProvider userProvider = new UserProvider(_currentDb);
                            userProvider.Save(transaction.SalesMan, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._currentDb.RollbackTransaction();
                        Log.Write(ex);
                        return false;
                    }

                    if (auxEntity != null)
                    {
                        DataOperationsManager.OnUpdate(auxEntity);
                    }
                    if (transaction.SalesMan != null)
                    {
                        DataOperationsManager.OnUpdate(transaction.SalesMan);
                    }
                }

                //AD:: Atuailizar informação do item e entidade que esta a ser utilizada
                UpdateItemSupplierInfo(transaction, transaction.TypeEntity.InvoiceType == "FTF" || transaction.TypeEntity.InvoiceType == "FRF" || transaction.TypeEntity.InvoiceType == "FSF" 
                    || transaction.TypeEntity.InvoiceType == "VDF" || transaction.TypeEntity.InvoiceType == "FCF");

                //apply StockDetails...
                bool validateStockOrders = FlagSettingsManager.HasFlag(RalnoRa.Entities.AdvancedFlags.ValidateStockOnSave) && transaction.TypeEntity.StockFlow == (int)StockFlow.outgoing;
                // The && binds tighter than ||, so item prices are processed for any inventory
                // flow, or for stock documents with ingoing flow. Stock validation applies only
                // when the advanced flag is set and the flow is outgoing.
                bool updateItemPriceValues = transaction.TypeEntity.StockFlow == (int)StockFlow.inventory || transaction.TypeEntity.DocumentType == (int)EDocumentType.Stock && transaction.TypeEntity.StockFlow == (int)StockFlow.ingoing;//Processa Os preços apenas quando inventario.

                // All orders gathered from the update branch, the conversions and the lines are
                // applied here, after every body row has been written.
                stockProvider.ApplyStockOrders(stockOperations, updateItemPriceValues, validateStockOrders);
                itemBatchStockProvider.ApplyStockOrders(itemBatchDetail, validateStockOrders);
                itemIssueStockProvider.ApplyStockOrders(itemIssueStockOrders, validateStockOrders);

                if (!isNew)
                {
                    // Batch stock dates are recalculated only on update, over the same batch
                    // orders just applied.
                    itemBatchStockProvider.RecalcItemBatchStockDates(itemBatchDetail);
                }

                // Checking-account movements apply to purchases, sales, and "DCP" documents with
                // credit flow, and only when EntityId is neither blank nor "0".
                if (transaction.TypeEntity.DocumentType == (int)EDocumentType.Purchase || transaction.TypeEntity.DocumentType == (int)EDocumentType.Sales
                        || (transaction.InvoiceType.Equals("DCP") && transaction.CheckingAccountFlow == (int)BalanceTypes.credit))
                {
                    if (!String.IsNullOrWhiteSpace(transaction.EntityId) && transaction.EntityId != "0")
                    {
                        // CheckingAccountFlow: 0-a culpa; 1-favor; 2-haver
                        // Caso seja uma NC ou Venda a Dinheiro deverá ocorrer a inversão de mesma para fins de LOG/Crédito em Conta Corrente
                        // Utilizado para casos de devolução
                        if (transaction.PaidAmount < 0)
                        {
                            // A negative paid amount swaps 2 and 1, so a flow of 2 with a
                            // PaidAmount of -10 is posted as 1. Any other value is left unchanged.
                            if (checkingAccountFlow == 2)
                            {
                                //haver
                                checkingAccountFlow = 1; //A favor
                            }
                            else if (checkingAccountFlow == 1)
                            {
                                //A Favor, é caso especifico que surge no Retalho quando paga a Fatura a NC
                                checkingAccountFlow = 2; //Haver
                            }
                        }

                        //AD:: apply CheckingAccounts... (tem de ser feito depois do applyStockOrders, pois este último coloca informação no transaction a utilizar no duplicate)
                        if (checkingAccountFlow == (int)BalanceTypes.credit) //haver
                        {
                            // A false result from SendToCheckingAccount aborts the save and rolls
                            // back everything written above. The debit branch below behaves the
                            // same way.
                            if (!SendToCheckingAccount(headerTransaction, CheckingAccountType.Credit, transaction.TypeEntity.Description, transaction.Entity, isNew)) { throw new Exception(Language.Translate((int)CoreTranslationTable.DocumenAccountmovementSaveFail)); }
                        }
                        else if (checkingAccountFlow == (int)BalanceTypes.debit) //a favor
                        {
                            if (!SendToCheckingAccount(headerTransaction, CheckingAccountType.Debit, transaction.TypeEntity.Description, transaction.Entity, isNew)) { throw new Exception(Language.Translate((int)CoreTranslationTable.DocumenAccountmovementSaveFail)); }
                        }
                        else
                        {
                            //0-nada e atualizacao
                            if (!isNew)
                            {
                                // When the flow is neither credit nor debit, an update removes the
                                // existing movements, while an insert posts nothing.
                                DeleteFromCheckingAccount(headerTransaction);
                            }
                        }
                    }
                   
                }

                //AD: PontosFide
                if (transaction.TypeEntity.IsFiscalSaleDocument(true))
                {
                    // Fiscal sale documents post to the points ledger on both insert and update.
                    EntityPointsLedgerProvider ep = new EntityPointsLedgerProvider(_currentDb);
                    ep.Save(transaction);
                }

                // When the "rebuildStock" custom value is present it must be a bool, or the cast
                // throws.
                if (transaction.CustomValues.ContainsKey("rebuildStock") && (bool)transaction["rebuildStock"])
                {
                    stockProvider.RebuildItemStockOrdersForPosteriorInventories(transaction);
                }

                // After this point, only the cost rebuild and the notifications remain.
                _currentDb.CommitTransaction();

                //rebuild Last e Average Cost Price
                if (transaction.TypeEntity.DocumentType == (int)EDocumentType.Purchase && transaction.TypeEntity.StockFlow != (int)StockFlow.none ||
                    transaction.TypeEntity.DocumentType == (int)EDocumentType.Stock && transaction.TypeEntity.StockFlow != (int)StockFlow.none)
                {
                    // The rebuild runs for purchase and stock documents that move stock, and only
                    // when orders were collected or the document is a stock inventory. The
                    // advanced flag can switch it off.
                    if (stockOperations.Count > 0 || (transaction.TypeEntity.DocumentType == (int)EDocumentType.Stock && transaction.TypeEntity.StockFlow == (int)StockFlow.inventory))
                    {
                        if (!FlagSettingsManager.HasFlag(RalnoRa.Entities.AdvancedFlags.DoNotRebuildStockOnPurchasesAndStocks))
                        {
                            BackgroundWorker bwSave = new BackgroundWorker();
                            bwSave.DoWork += delegate (object sender, DoWorkEventArgs e)
                            {
                                try
                                {
                                    // The worker builds its provider on a clone of the connection
                                    // and assigns it to the captured local. Exceptions inside it
                                    // are only logged and never reach the caller.
                                    stockProvider = new ItemStockProvider(_currentDb.Clone());

                                    List<StockOperation> stockOperationsAvAux = stockProvider.GetItemsWithPosteriorTransactions(transaction.Guid);
                                    if (stockOperationsAvAux != null && stockOperationsAvAux.Count > 0)
                                    {
                                        foreach (StockOperation stockOperationAvAux in stockOperationsAvAux)
                                        {
                                            // Each later operation is refreshed with the stock
                                            // found for its item, warehouse, date, attribute and
                                            // document guid. When no stock is found, the operation
                                            // keeps its values.
                                            ItemStock itemStock = stockProvider.Get(stockOperationAvAux.ItemKeyId, stockOperationAvAux.WarehouseId, stockOperationAvAux.OperationDate, ItemAttributeElement.FromKey(stockOperationAvAux.AttributeCode), stockOperationAvAux.DocumentGuid);
                                            if (itemStock != null)
                                            {
                                                stockOperationAvAux.AverageCostPrice = itemStock.AverageCostPrice;
                                                stockOperationAvAux.LastCostPrice = itemStock.LastCostPrice;
                                                stockOperationAvAux.Quantity = itemStock.AvailableQuantity;
                                            }
                                        }
                                    }

                                    stockProvider.RebuildLastAndAverageCostPrice(stockOperationsAvAux);
                                }
                                catch (Exception exception)
                                {
                                    Log.Write(exception);
                                }
                            };

                            // Starts the worker without waiting, so Save can return before the
                            // rebuild finishes.
                            bwSave.RunWorkerAsync();
                        }
                    }
                }

                //AD: Alertas e eventos dos documentos
                if (isNew)
                {
                    // Notifications run after the commit, so listeners see the stored data.
                    DataOperationsManager.OnCreate(transaction);
                }
                else
                {
                    DataOperationsManager.OnUpdate(transaction);
                }
            }
            catch (Exception ex)
            {
                this._currentDb.RollbackTransaction();
                Log.Write(ex);
                throw ;
            }
            // Reached only when every step succeeded and the transaction was committed.
            return true;
        }
    }
}
