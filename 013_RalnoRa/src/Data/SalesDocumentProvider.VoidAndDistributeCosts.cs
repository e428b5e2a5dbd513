/*
 * Voids a transaction document and handles related lookups for it. Voiding runs in one database
 * transaction: it reverses the document's stock, batch and issue orders, copies the header and
 * every body row into the canceled tables, and deletes the live rows and the per-document details.
 * The other methods cover four tasks: find receipts that pay a document, store a printed copy
 * count, keep shipment-cost distribution references and per-body extra costs in step, and find
 * other documents that already use the same external or extra reference. All of them share the
 * partial class's `_currentDb` connection, and each provider they create is built on that same
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Items;
using RalnoRa.Utils;
using RalnoRa.License;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Data.Providers;
using RalnoRa.Business;
using System.ComponentModel;
using System.Transactions;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        #region XtraDoc

        /// <summary>
        /// Returns false without doing anything when the document is already marked deleted, its
        /// stored header is missing, or its body list comes back null. After `StartTransaction`,
        /// every failure path rolls back and returns false, so the caller only sees true once the
        /// commit has run. The ledger, account-ledger and voucher-payment steps are the exception:
        /// their errors are only logged.
        /// </summary>
        public bool Void(ItemTransactionDocument salesDocument)
        {
            // A document that is already deleted falls straight through to the final `return
            // false`.
            if (!salesDocument.Deleted)
            {
                

                // Every provider shares `_currentDb`, so all of their writes below take part in
                // the transaction opened later on that connection.
                ItemStockProvider itemStockProvider = new ItemStockProvider(_currentDb);
                ItemBatchStockOrdersProvider itemBatchStockOrdersProvider = new ItemBatchStockOrdersProvider(_currentDb);
                ItemBatchProvider itemBatchProvider = new ItemBatchProvider(_currentDb, false);
                ItemSerialNumberProvider itemSerialNumberProvider = new ItemSerialNumberProvider(_currentDb);
                ItemIssueStockOrdersProvider itemIssueStockOrdersProvider = new ItemIssueStockOrdersProvider(_currentDb);
                ItemIssueProvider itemIssueProvider = new ItemIssueProvider(_currentDb);

                // invoice header and invoice body
                DocumentHeaderProvider documentHeaderProvider = new DocumentHeaderProvider(_currentDb);
                DocumentHeaderBE documentHeader;
                DocumentBodyBE documentBody;
                List<DocumentBodyBE> documentBodyList = new List<DocumentBodyBE>();

                // The header and bodies are read from the live tables. Stock orders are computed
                // from them before the transaction starts.
                documentHeader = documentHeaderProvider.Get(salesDocument.Number, salesDocument.Series, salesDocument.Type, "DocumentsHeaders");
                documentBodyList = this.GetAllDocumentBodyOf(salesDocument.Type, salesDocument.Series, salesDocument.Number, "DocumentsBodys");

                // Nothing has been written yet, so returning here needs no rollback.
                if (documentHeader == null)
                {
                    return false;
                }

                // fix old bug
                if (salesDocument is SalesDocument)
                {
                    // Copies the in-memory MBReference onto the stored header, so that the value
                    // saved to the canceled table comes from the document object.
                    documentHeader.MBReference = ((SalesDocument)salesDocument).MBReference;
                }

                // A null list ends the void. An empty list lets it continue, with no body rows to
                // move.
                if (documentBodyList == null) { return false; }

                // These three lists hold orders that are applied after the bodies move: stock,
                // batch and issue orders.
                List<StockOperation> stocks = new List<StockOperation>();
                List<ItemBatchStockOrders> itemBatchStockOrders = new List<ItemBatchStockOrders>();
                List<ItemIssueStockOrders> itemItemIssueOrders = new List<ItemIssueStockOrders>();

                List<SalesDocumentDetail> stockOrderDetails = new List<SalesDocumentDetail>();

                // These three lists hold orders that are deleted at the start of the transaction.
                List<StockOperation> stocksToDelete = new List<StockOperation>();
                List<ItemBatchStockOrders> batchOrdersToDelete = new List<ItemBatchStockOrders>();
                List<ItemIssueStockOrders> issueOrdersToDelete = new List<ItemIssueStockOrders>();

                // Documents whose flow is transfer or none skip order generation, so `stocks`
                // stays empty for them. Transfers instead recompute stock from the document inside
                // the transaction.
                if (salesDocument.TypeEntity.StockFlow != (int)StockFlow.transfer
                    &&
                    salesDocument.TypeEntity.StockFlow != (int)StockFlow.none
                )
                {
                    List<SalesDocumentDetail> stockDetailsTarget = new List<SalesDocumentDetail>();
                    // Loads the bodies of documents that this one was converted into. They become
                    // the target details whose stock effect has to be restored.
                    List<DocumentBodyBE> documentBodyDestinationList = this.GetAllDocumentBodyFromDestination(salesDocument.Guid, true);

                    // Both lists are filled with the same flag and connection, so the origin and
                    // converted details are built the same way.
                    stockDetailsTarget.FillFromBodies(salesDocument, documentBodyDestinationList, true, _currentDb);
                    stockOrderDetails.FillFromBodies(salesDocument, documentBodyList, true, _currentDb);

                    // Info da distriuição (ajuste do convertido)
                    foreach (SalesDocumentDetail detailConvertido in stockOrderDetails)
                    {
                        // Only details that carry references can be matched to a target detail.
                        // For the others, the loop body does nothing.
                        if (detailConvertido.DetailReferences != null && detailConvertido.DetailReferences.Count > 0)
                        {
                            foreach (DocumentReferenceBE reference in detailConvertido.DetailReferences)
                            {
                                // A reference is matched when its OriginBodyGuid equals a target
                                // detail's Guid. References with no match are skipped.
                                SalesDocumentDetail detailOrigem = stockDetailsTarget.FirstOrDefault(x => x.Guid == reference.OriginBodyGuid);
                                if (detailOrigem != null)
                                {
                                    // Runs for each matched pair, before any orders are generated,
                                    // so the generated batch orders see its result.
                                    GetConvertedBatches(detailConvertido, detailOrigem);
                                }
                            }
                        }
                    }
                    
                    // The same linked details are generated twice with opposite third arguments.
                    // The first set is kept and applied after the bodies are moved. The second set
                    // is deleted at the start of the transaction.
                    stocks.AddRange(itemStockProvider.GenerateStockOrders(salesDocument.Guid, stockDetailsTarget, false, salesDocument.TypeEntity, true));
                    stocksToDelete.AddRange(itemStockProvider.GenerateStockOrders(salesDocument.Guid, stockDetailsTarget, true, salesDocument.TypeEntity, true));

                    itemBatchStockOrders.AddRange(itemBatchStockOrdersProvider.GenerateBatchOrders(stockDetailsTarget, salesDocument.TypeEntity, false, true));
                    batchOrdersToDelete.AddRange(itemBatchStockOrdersProvider.GenerateBatchOrders(stockDetailsTarget, salesDocument.TypeEntity, true, true));

                    itemItemIssueOrders.AddRange(itemIssueStockOrdersProvider.GenerateItemIssueOrders(stockDetailsTarget, salesDocument.TypeEntity, false, true));
                    issueOrdersToDelete.AddRange(itemIssueStockOrdersProvider.GenerateItemIssueOrders(stockDetailsTarget, salesDocument.TypeEntity, true, true));

                    // Orders for the document's own details are generated only once, with the
                    // third argument true. They are appended to the kept lists, not the delete
                    // lists.
                    List<StockOperation> shipmentCostsDistributions = itemStockProvider.GenerateStockOrders(salesDocument.Guid, stockOrderDetails, true, salesDocument.TypeEntity, true);

                    // The batch and issue orders for the document's own details join the kept
                    // lists too, and are applied after the bodies move.
                    itemBatchStockOrders.AddRange(itemBatchStockOrdersProvider.GenerateBatchOrders(stockOrderDetails, salesDocument.TypeEntity, true, true));
                    itemItemIssueOrders.AddRange(itemIssueStockOrdersProvider.GenerateItemIssueOrders(stockOrderDetails, salesDocument.TypeEntity, true, true));

                    // A null or empty result adds nothing. Otherwise each order is appended to
                    // `stocks` in its original order.
                    if (shipmentCostsDistributions != null && shipmentCostsDistributions.Count > 0)
                    {
                        for (int i = 0; i < shipmentCostsDistributions.Count; i++)
                        {
                            stocks.Add(shipmentCostsDistributions[i]);
                        }
                    }
                }
                

                // From here on, every write in the try blocks goes through `_currentDb` inside
                // this transaction, until the commit or a rollback.
                _currentDb.StartTransaction();

                try
                {
                    // Each delete call runs only when its list has entries, so flows that skipped
                    // generation make no delete calls.
                    if (stocksToDelete.Count > 0) { itemStockProvider.DeleteStockOrders(stocksToDelete); }
                    if (batchOrdersToDelete.Count > 0) { itemBatchStockOrdersProvider.DeleteStockOrders(batchOrdersToDelete); }
                    if (issueOrdersToDelete.Count > 0) { itemIssueStockOrdersProvider.DeleteStockOrders(issueOrdersToDelete); }

                    // These header fields are set in memory before the header is inserted into the
                    // canceled table, so the canceled copy carries the reason, the deleted flag
                    // and the close date.
                    documentHeader.StatusReason = salesDocument.StatusReason;
                    documentHeader.Deleted = true;
                    documentHeader.CloseDate = DateTime.Now;
                    // The closing user is recorded only when a current user exists and has a
                    // non-zero Id. Otherwise CloseUserId keeps the value loaded with the header.
                    if (SystemSettings.CurrentUser != null && SystemSettings.CurrentUser.Id != 0)
                    {
                        documentHeader.CloseUserId = SystemSettings.CurrentUser.Id;
                    }

                    // Transfers had no generated orders, so their item, batch and issue stock is
                    // recomputed from the document here. This happens before the per-document
                    // orders are deleted below.
                    if (salesDocument.TypeEntity.StockFlow == (int)StockFlow.transfer)
                    {
                        itemStockProvider.UpdateItemStockFromDocument(salesDocument.Guid, true);
                        itemBatchStockOrdersProvider.UpdateItemBatchStockFromDocument(salesDocument.Guid, true);
                        itemBatchStockOrdersProvider.UpdateItemBatchStockDatesFromDocument(salesDocument.Guid);
                        itemIssueStockOrdersProvider.UpdateItemIssueStockFromDocument(salesDocument.Guid, true);
                    }

                    // The header is inserted into the canceled table before it is deleted from the
                    // live one. A failure between the two steps is covered by the rollback.
                    documentHeaderProvider.Insert(documentHeader, "DocHeadersCanceled");
                    DocumentHeaderDelete(documentHeader, "DocumentsHeaders");

                    // Every intervention whose InvoiceGuid equals this document's Guid gets that
                    // column overwritten with a fixed value, so it no longer points at this
                    // document.
                    string sql = "UPDATE Intervention SET InvoiceGuid='00000000-0000-0000-0000-000000000000' WHERE InvoiceGuid=@p_docGuid;";
                    _currentDb.ExecuteCommand(sql, _currentDb.CreateParameter("@p_docGuid", salesDocument.Guid));
                    // Removes all stock, batch and issue orders stored for this document's Guid.
                    // This runs after the transfer recomputation above, which reads the document.
                    itemStockProvider.DeleteStockOrders(salesDocument.Guid);
                    itemBatchStockOrdersProvider.DeleteBatchStockOrders(salesDocument.Guid);

                    itemIssueStockOrdersProvider.DeleteItemIssueStockOrders(salesDocument.Guid);
                    // The serial-number, batch and issue details stored for the document are
                    // deleted. This happens inside the same transaction.
                    itemSerialNumberProvider.DeleteDetails(salesDocument.Guid);
                    itemBatchProvider.DeleteDetails(salesDocument.Guid);
                    itemIssueProvider.DeleteDetails(salesDocument.Guid);
                }
                catch (Exception ex)
                {
                    // Anything that fails in the header phase undoes all earlier writes, including
                    // the order deletions, and the void reports false.
                    _currentDb.RollbackTransaction();
                    Log.Write(ex);
                    return false;
                }

                // Each body is moved separately, but all of them share the transaction. A failure
                // on the third body also undoes the first two.
                for (int i = 0; i < documentBodyList.Count; i++)
                {
                    documentBody = documentBodyList[i];
                    
                    try
                    {
                        // The deleted flag is set before the insert, so the canceled copy is
                        // stored as deleted.
                        documentBody.Deleted = true;
                        DocumentBodyDelete(documentBody, "DocumentsBodys");
                        DocumentBodyInsert(documentBody, "DocBodysCanceled");

                        // Child rows are moved the same way as their parent: flag set, live row
                        // deleted, canceled row inserted.
                        if(documentBody.ChildList.Count > 0)
                        {
                            for (int j = 0; j < documentBody.ChildList.Count; j++)
                            {
                                documentBody.ChildList[j].Deleted = true;
                                DocumentBodyDelete(documentBody.ChildList[j], "DocumentsBodys");
                                DocumentBodyInsert(documentBody.ChildList[j], "DocBodysCanceled");
                            }
                        }

                        // Components are not stored as body objects. Each one is first turned into
                        // a DocumentBodyBE built from the component and its parent body, and then
                        // moved the same way.
                        if (documentBody.Components != null && documentBody.Components.Count > 0)
                        {
                            foreach (var component in documentBody.Components)
                            {
                                DocumentBodyBE componentBodyBe = new DocumentBodyBE();
                                // The component body is built from the component together with its
                                // parent, so the parent body supplies what the component lacks.
                                componentBodyBe.FillFromBodyComponent(component, documentBody, true);
                                componentBodyBe.Deleted = true;

                                DocumentBodyDelete(componentBodyBe, "DocumentsBodys");
                                DocumentBodyInsert(componentBodyBe, "DocBodysCanceled");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The header is already in the canceled table at this point, so the
                        // rollback is what keeps the header and bodies consistent.
                        _currentDb.RollbackTransaction();
                        Log.Write(ex);
                        return false;
                    }
                }

                try
                {
                    // The kept orders are applied only after the bodies have left the live tables.
                    // The first flag tells the stock provider whether this is a transfer.
                    itemStockProvider.ApplyStockOrders(stocks, salesDocument.TypeEntity.StockFlow == (int)StockFlow.transfer, false);
                    itemBatchStockOrdersProvider.ApplyStockOrders(itemBatchStockOrders, false);
                    // Batch stock dates are recomputed from the same batch orders that were just
                    // applied, so this call has to come after `ApplyStockOrders`.
                    itemBatchStockOrdersProvider.RecalcItemBatchStockDates(itemBatchStockOrders);
                    itemIssueStockOrdersProvider.ApplyStockOrders(itemItemIssueOrders, false);


                    // Removes the document's checking-account entries using the header, which now
                    // holds the deleted flag and close data.
                    DeleteFromCheckingAccount(documentHeader);

                    // Clears the conversion flag for this document's Guid, then deletes every
                    // document reference tied to it.
                    this.ClearConversionFlag(salesDocument.Guid);

                    DocumentReferenceProvider docRefsProvider = new DocumentReferenceProvider(_currentDb);
                    docRefsProvider.DeleteAllForDocument(salesDocument.Guid);

                    // delete extended doc
                    if (_currentDb.DbType == RalnoRa.Utils.DataBaseType.MYSQLDB)
                    {

                        // The type is compared exactly with `GetType()`, so a subclass of these
                        // three types matches no branch and its extended data is not deleted.
                        if (salesDocument.GetType() == typeof(SalesDocument))
                        {
                            ExtendableObjectDataProvider<SalesDocument> salesDocumentProvider = new ExtendableObjectDataProvider<SalesDocument>(_currentDb);

                            salesDocumentProvider.Delete((SalesDocument)salesDocument);
                            salesDocumentProvider.DeleteAllDetails(salesDocument.Guid);
                        }
                        else if (salesDocument.GetType() == typeof(PurchaseDocument))
                        {
                            ExtendableObjectDataProvider<PurchaseDocument> purchaseDocumentProvider = new ExtendableObjectDataProvider<PurchaseDocument>(_currentDb);

                            purchaseDocumentProvider.Delete((PurchaseDocument)salesDocument);
                            purchaseDocumentProvider.DeleteAllDetails(salesDocument.Guid);
                        }
                        else if (salesDocument.GetType() == typeof(StockDocument))
                        {
                            ExtendableObjectDataProvider<StockDocument> stockDocumentProvider = new ExtendableObjectDataProvider<StockDocument>(_currentDb);

                            stockDocumentProvider.Delete((StockDocument)salesDocument);
                            stockDocumentProvider.DeleteAllDetails(salesDocument.Guid);
                        }
                    }

                    // remover pontos caso seja parcial no método de pontos teremos pontos negativos
                    try
                    {
                        // Points and business-account ledger cleanup has its own catch. A failure
                        // here is only logged, and the void still commits.
                        new EntityPointsLedgerProvider(_currentDb).SetVoid(salesDocument.Guid);
                        new BusinessAccountLedgerProvider(_currentDb).DeleteByDocumentGuid(salesDocument.Guid);
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                    }


                    // colocar o voucher que foi emitido aqui como void .
                    if (salesDocument.HasIssuedVoucher)
                    {
                        // Only a document that issued a voucher voids it, looked up through the
                        // document Guid.
                        new VoucherProvider(_currentDb).SetVoidFromDocGuid(salesDocument.Guid);
                    }

                    try
                    {
                        // Errors in this loop are logged and do not stop the commit. Payments
                        // processed before the error keep their changes.
                        foreach (InvoicePaymentDetailsBE paymentDetails in salesDocument.PaymentDetails)
                        {
                            // Only CO payments with a non-empty ChildGuid and a loaded voucher
                            // payment detail are reverted. All other payments are left alone.
                            if (paymentDetails.PaymentMechanism == PaymentMechanism.CO.ToString() && paymentDetails.ChildGuid != Guid.Empty)
                            {
                                if (paymentDetails.VoucherPaymentDetail != null)
                                {
                                    new VoucherPaymentDetailProvider(_currentDb).Delete(paymentDetails.VoucherPaymentDetail);

                                    if (paymentDetails.VoucherPaymentDetail.Voucher != null)
                                    {
                                        // Gives the paid amount back to the voucher. For example,
                                        // SpentValue 50 and a payment Total of 20 leave 30, which
                                        // is then saved.
                                        paymentDetails.VoucherPaymentDetail.Voucher.SpentValue -= paymentDetails.Total;
                                        new VoucherProvider(_currentDb).VoucherUpdate(paymentDetails.VoucherPaymentDetail.Voucher);
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        Log.Write(e);
                    }

                    // Everything after the commit runs outside the transaction. The cost rebuild
                    // and OnDelete see the voided state.
                    _currentDb.CommitTransaction();

                    // Only purchase and stock documents whose flow is not none can trigger a cost
                    // rebuild. Sales documents never do.
                    if ((salesDocument.TypeEntity.DocumentType == (int)EDocumentType.Purchase && salesDocument.TypeEntity.StockFlow != (int)StockFlow.none) || (salesDocument.TypeEntity.DocumentType == (int)EDocumentType.Stock && salesDocument.TypeEntity.StockFlow != (int)StockFlow.none))
                    {
                        // Transfers generated no orders, so `stocks` is empty for them. The second
                        // clause is what still lets a stock transfer rebuild, while a purchase
                        // transfer with empty `stocks` does not.
                        if ((stocks.Count() > 0) || (salesDocument.TypeEntity.DocumentType == (int)EDocumentType.Stock && salesDocument.TypeEntity.StockFlow == (int)StockFlow.transfer))
                        {
                            // The rebuild is skipped entirely when the advanced flag is set.
                            if (FlagSettingsManager.HasFlag(AdvancedFlags.DoNotRebuildStockOnPurchasesAndStocks) == false)
                            {
                                BackgroundWorker bgWorker = new BackgroundWorker();
                                bgWorker.DoWork += new DoWorkEventHandler((sender, e) =>
                                {
                                    try
                                    {
                                        // Collects the ItemKeyId of every detail of the voided
                                        // document. An item that appears twice is listed twice.
                                        List<string> obejtyKeyId = salesDocument.Details.Select(x => x.ItemKeyId).ToList();
                                        // The worker runs on a clone of the connection, so it does
                                        // not use `_currentDb` concurrently with the caller. Its
                                        // errors are only logged and cannot change the true that
                                        // Void returns.
                                        ItemStockProvider itemStockProviderDispose = new ItemStockProvider(_currentDb.Clone());
                                        itemStockProviderDispose.RebuildLastAndAverageCostPrice(obejtyKeyId, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(ex);
                                    }
                                });

                                bgWorker.RunWorkerAsync();
                            }
                        }
                    }


                    // This notification runs only on success, after the commit and after the
                    // rebuild has been started.
                    DataOperationsManager.OnDelete(salesDocument);

                    return true;
                }
                catch (Exception exu)
                {
                    // Any failure in the final phase before the commit rolls back every change
                    // made since `StartTransaction`.
                    _currentDb.RollbackTransaction();
                    Log.Write(exu);
                    return false;
                }
            }
            // Reached only when the document was already marked deleted.
            return false;
        }

        /// <summary>
        /// Finds the receipts that settle a document. It returns the distinct type, series and
        /// number of non-deleted receipt headers whose bodies reference that document, oldest
        /// receipt first by creation date.
        /// </summary>
        public List<DocumentIdentifier> GetPaymentDocuments(int DocTypeId, int SeriesId, int Number)
        {
            List<DocumentIdentifier> listReceiptContextsIdentifiers = new List<DocumentIdentifier>();
            try
            {
                // The three integers are written straight into the SQL text. Each value appears in
                // its decimal `ToString` form.
                string sql = "SELECT DISTINCT RH.DocumentTypeID, RH.SerieId, RH.Number FROM ReceiptsHeaders AS RH INNER JOIN ReceiptsBodys AS RB ON RH.Id = RB.IdHeader" +
                                    " WHERE RH.Deleted=0 AND RB.DocumentTypeId=" + DocTypeId.ToString() + " AND RB.SerieId=" + SeriesId.ToString() + " AND RB.Number=" + Number.ToString() + " ORDER BY RH.CreationDate";
                DataTable dt = _currentDb.GetDataTable(sql);

                // A failure while reading is swallowed by the empty catch. The caller then gets
                // the rows read so far, or an empty list.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    DocumentIdentifier newDoc = new DocumentIdentifier();
                    // These are direct unboxing casts, so each column must come back as a 32-bit
                    // integer. Any other type throws and ends the loop through the empty catch.
                    newDoc.Type = (int)dr[0];
                    newDoc.Series = (int)dr[1];
                    newDoc.Number = (int)dr[2];
                    listReceiptContextsIdentifiers.Add(newDoc);
                }
            }
            catch { }

            return listReceiptContextsIdentifiers;
        }
        #endregion


        #region Printed Stuff...


        /// <summary>
        /// Increments the printed copy count on the document object first, and then stores the new
        /// value.
        /// </summary>
        public bool UpdateNumberCopies(ItemTransactionDocument document)
        {
            int docType = document.Type;
            int docSerie = document.Series;
            int docNumber = document.Number;

            // The pre-increment changes `document.NumbersCopies` even when the update fails. For
            // example, 2 copies becomes 3 in memory, and 3 is what gets written.
            return SetCopiesNumber(docType, docSerie, docNumber, ++document.NumbersCopies);
        }

        /// <summary>
        /// Returns false only when building or running the update throws, and the exception is
        /// logged. It does not check how many rows were updated.
        /// </summary>
        internal bool SetCopiesNumber(int docType, int docSerie, int docNumber, int numberCopies)
        {
            try
            {
                string sqlUpDate = "UPDATE DocumentsHeaders SET " +
                                        "NumberCopies = @p_numberCopies " +
                                    "WHERE " +
                                        "DocumentTypeId = @p_documentTypeId " +
                                        "AND " +
                                        "SerieId = @p_serieId " +
                                        "AND " +
                                        "NUMBER = @p_number;";
                // The placeholders are replaced as text, not sent as parameters. @p_numberCopies
                // has to be replaced before @p_number, because @p_number is a prefix of it. In the
                // other order, a number of 15 would turn the first placeholder into "15Copies".
                sqlUpDate = sqlUpDate.Replace("@p_numberCopies", numberCopies.ToString());
                sqlUpDate = sqlUpDate.Replace("@p_documentTypeId", docType.ToString());
                sqlUpDate = sqlUpDate.Replace("@p_serieId", docSerie.ToString());
                sqlUpDate = sqlUpDate.Replace("@p_number", docNumber.ToString());
                _currentDb.ExecuteCommand(sqlUpDate);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
            return true;
        }

        #endregion

        #region Portes
        /// <summary>
        /// Records how much of a cost the origin document assigns to one detail, and then
        /// recalculates that detail's stored extra cost from all references that point at it. A
        /// null detail does nothing and still returns true. Errors are logged and rethrown.
        /// </summary>
        public bool UpdateExtraCost(Guid orginDocumentGuid, SalesDocumentDetail detail)
        {
            try
            {
                if (detail != null)
                {
                    DocumentReferenceProvider referenceProvider = new DocumentReferenceProvider(_currentDb);
                    // The reference links the whole origin document, with an empty body Guid, to
                    // one destination body. The quantity is the detail's ExtraCost.
                    DocumentReferenceBE referenceRelation = new DocumentReferenceBE();
                    referenceRelation.RelationType = DocumentRelationType.CostDistribution;
                    referenceRelation.OriginDocumentGuid = orginDocumentGuid;
                    referenceRelation.OriginBodyGuid = Guid.Empty;
                    referenceRelation.DestinationDocumentGuid = detail.DocumentGuid;
                    referenceRelation.DestinationBodyGuid = detail.Guid;
                    referenceRelation.Quantity = detail.ExtraCost;

                    // The reference is saved before the sum below runs, so the new quantity is
                    // already included in the recalculated total.
                    referenceProvider.Save(referenceRelation, true);

                    DbParameter[] parameters = new DbParameter[]
                    {
                        _currentDb.CreateParameter("@p_guid", detail.Guid),
                        _currentDb.CreateParameter("@p_documentGuid", detail.DocumentGuid),
                    };

                    // The sum covers every reference whose destination body is this detail. When
                    // the origin header has CashierFlow 1 the quantity counts as negative, when it
                    // has 2 it counts as positive, and any other value adds nothing. For example,
                    // 5 from a flow-2 origin and 2 from a flow-1 origin give 3. The upsert inserts
                    // the row or overwrites ExtraCost on the existing key.
                    string sql = @"SET @extracost = (SELECT 
                                                                SUM(CASE 
                                                            		WHEN DH.CashierFlow  = 1 THEN  - DR.Quantity
                                                            		WHEN DH.CashierFlow  = 2 THEN DR.Quantity
                                                                END) AS Quantity
                                                            FROM
                                                                DocumentsReferences AS DR
                                                                    LEFT JOIN
                                                                DocumentsHeaders DH ON DR.OriginDocumentGuid = DH.Guid 
                                                            WHERE DR.DestinationBodyGuid = @p_guid);
                                          INSERT INTO DocumentsBodysExtraInfo (Guid, DocumentGuid, ExtraCost) VALUES (@p_guid, @p_documentGuid, @extracost) ON DUPLICATE KEY UPDATE ExtraCost = @extracost;";

                    // Both statements run in one command, so the session variable set by the first
                    // one is visible to the second.
                    _currentDb.ExecuteCommand(sql, parameters);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown with its stack trace intact.
                Log.Write(ex);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Checks whether a document already takes part in a cost distribution, as origin or as
        /// destination. The returned response starts as a success. An error message prefixed with
        /// `documentIdentifier` is appended when a distribution exists.
        /// </summary>
        public FunctionResponse VerifyDistributeCostsToDocument(string documentIdentifier, Guid documentGuid, bool validateDestination = true)
        {
            // With no matching reference row, this success response is returned unchanged.
            FunctionResponse funcResponse = new FunctionResponse() { Success = true, CanShowErrorMessage = true };

            DbParameter[] parameters = new DbParameter[]
{
                _currentDb.CreateParameter("@p_guid", documentGuid),
};

            Guid originDocumentGuid = Guid.Empty;
            Guid destinationDocumentGuid = Guid.Empty;

            // Looks for relation-type-17 references that involve the document on either side and
            // link two different documents. Only the first row is read.
            string sql = @"SELECT 
                                      OriginDocumentGuid, DestinationDocumentGuid
                                  FROM
                                      DocumentsReferences
                                  WHERE
                                      RelationType = 17
                                          AND (OriginDocumentGuid = @p_guid OR DestinationDocumentGuid = @p_guid)
                                          AND OriginDocumentGuid <> DestinationDocumentGuid
                                  Limit 1;";

            DataRow dataRow = _currentDb.GetDataRow(sql, parameters);

            if (dataRow != null)
            {
                // A null column leaves its Guid empty. A row with only one side set is still
                // compared below.
                if (!dataRow.IsNull("OriginDocumentGuid"))
                {
                    originDocumentGuid = new Guid(dataRow["OriginDocumentGuid"].ToString());
                }

                if (!dataRow.IsNull("DestinationDocumentGuid"))
                {
                    destinationDocumentGuid = new Guid(dataRow["DestinationDocumentGuid"].ToString());
                }
            }
            // No row was found, or both columns were null, so there is nothing to report.
            if (originDocumentGuid == Guid.Empty && destinationDocumentGuid == Guid.Empty)
            {
                return funcResponse;
            }
            if (originDocumentGuid == documentGuid && destinationDocumentGuid == documentGuid)
            {
                funcResponse.AppendError(documentIdentifier + " - Já foi realizada a divisão de custos de portes de envio.");
            }
            else if (originDocumentGuid == documentGuid && destinationDocumentGuid != documentGuid)
            {
                // The document has already been used as the origin of a cost distribution.
                funcResponse.AppendError(documentIdentifier + " - Já foi realizada a divisão de custos como origem este documento.");
            }
            else if (originDocumentGuid != documentGuid && destinationDocumentGuid == documentGuid && validateDestination)
            {
                // The document is a destination of a distribution. This counts as an error only
                // when `validateDestination` is true, so a caller passing false lets destination
                // documents pass.
                funcResponse.AppendError(documentIdentifier + " - Já foi realizada a divisão de custos como destino este documento.");
            }

            return funcResponse;
        }

        /// <summary>
        /// Undoes every relation-type-17 reference that involves the document. For each one, the
        /// reference quantity is subtracted from the destination body's extra cost and from its
        /// cost-change record, and then the references are deleted.
        /// </summary>
        public void ReverseDistributeCosts(Guid DocumentGuid)
        {

            // The statements must run in this order: both updates join on DocumentsReferences to
            // find the quantities, so the delete has to come last. The WHERE clause on DR makes
            // each LEFT JOIN behave as an inner join. For example, an ExtraCost of 7 with a
            // reference quantity of 3 becomes 4.
            string sql = @"UPDATE DocumentsBodysExtraInfo AS EI
                                      LEFT JOIN
                                  DocumentsReferences AS DR ON EI.Guid = DR.DestinationBodyGuid
                                      AND (EI.DocumentGuid = DR.OriginDocumentGuid
                                      OR EI.DocumentGuid = DR.DestinationDocumentGuid) 
                           SET 
                               EI.ExtraCost = EI.ExtraCost - DR.Quantity
                           WHERE
                               DR.RelationType = 17
                                   AND (DR.OriginDocumentGuid = @p_documentGuid
                                   OR DR.DestinationDocumentGuid = @p_documentGuid);

                          UPDATE ItemCostChanges AS ICC
                                      LEFT JOIN
                                 DocumentsReferences AS DR ON ICC.DetailGuid = DR.DestinationBodyGuid
                                      AND (ICC.DocumentGuid = DR.OriginDocumentGuid
                                      OR ICC.DocumentGuid = DR.DestinationDocumentGuid) 
                           SET 
                               ICC.CurrentCostPrice = ICC.CurrentCostPrice - DR.Quantity
                           WHERE
                               DR.RelationType = 17
                                   AND (DR.OriginDocumentGuid = @p_documentGuid
                                   OR DR.DestinationDocumentGuid = @p_documentGuid);

                          DELETE FROM DocumentsReferences WHERE RelationType = 17 AND 
                               (OriginDocumentGuid = @p_documentGuid OR DestinationDocumentGuid = @p_documentGuid);";
            
            DbParameter[] parameters = new DbParameter[]{
                _currentDb.CreateParameter("@p_documentGuid", DocumentGuid),
            };

            // All three statements run as one command and share the single parameter.
            _currentDb.ExecuteCommand(sql, parameters);
        }

        /// <summary>
        /// Lists the ItemKeyId of each document body that is a destination of a relation-type-17
        /// reference involving the document. There is no DISTINCT, so a body reached by two
        /// references appears twice. Errors are logged and rethrown.
        /// </summary>
        public List<string> GetAllItemKeyIdsFromDistributeCosts(Guid DocumentGuid)
        {
            List<string> keyIds = new List<string>();

            try
            {
                // Only bodies matched through a reference of type 17 are returned. The document
                // may be on either side of that reference.
                string sql = @"SELECT 
                               DB.ItemKeyId AS ItemKeyId
                           FROM
                               DocumentsBodys AS DB
                                   LEFT JOIN
                               DocumentsReferences AS DR ON DB.Guid = DR.DestinationBodyGuid
                           WHERE
                               DR.RelationType = 17
                                   AND (DR.OriginDocumentGuid = @p_documentGuid
                                   OR DR.DestinationDocumentGuid = @p_documentGuid);";

                DbParameter[] parameters = new DbParameter[] { _currentDb.CreateParameter("@p_documentGuid", DocumentGuid) };

                _currentDb.ExecuteCommand(sql, parameters);

                // The key ids are read from this table query, which uses the same SQL and
                // parameters.
                DataTable table = _currentDb.GetDataTable(sql, parameters);
                string keyId = "";

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // The direct cast needs a non-null string. A NULL ItemKeyId throws, and the
                    // catch below logs and rethrows it.
                    keyId = (string)table.Rows[i][0];
                    keyIds.Add(keyId);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }

            return keyIds;
        }
        #endregion portes

        #region SalesTicket

        /// <summary>
        /// Works only on MySQL and throws NotImplementedException on other database types. It
        /// returns true and fills `documentIdentifier` when another document carries the same
        /// external key (key id, series, number and invoice type). Otherwise, or on any error, it
        /// returns false with an empty identifier.
        /// </summary>
        public bool HasExternalDocumentPrimaryKey(Guid currentDocumentGuid, CommonStructures.ExternalDocumentPrimaryKey externalDocumentPrimaryKey, out string documentIdentifier)
        {
            if (_currentDb.DbType == DataBaseType.MYSQLDB)
            {
                try
                {
                    // The out value starts empty, so an invalid key or a key without a series
                    // leads to the false result at the end.
                    documentIdentifier = string.Empty;

                    string sql = @"SELECT
                                    concat(xdt.KeyId,' ',dh.SerieId,'/',dh.Number) as InvoiceNo,
                                    docreference
                                FROM
                                    documentsheaders as dh
                                        left join
                                    xconfigdocumentstypes as xdt ON xdt.id = dh.DocumentTypeId";

                    // Without a valid key and a series, no query runs at all.
                    if (externalDocumentPrimaryKey.IsValid && !string.IsNullOrEmpty(externalDocumentPrimaryKey.Series))
                    {
                        DbParameter[] paramswhere = new DbParameter[]
                        {
                            _currentDb.CreateParameter("@p_guid", currentDocumentGuid),
                            _currentDb.CreateParameter("@p_serieNumber", "%" + externalDocumentPrimaryKey.Series + ";" + externalDocumentPrimaryKey.Number.ToString() + "%")
                        };

                        // The LIKE pattern only narrows the candidates, and the current document
                        // is excluded by Guid. For example, series A and number 1 give "%A;1%",
                        // which also matches "A;12" or "BA;1". This is why each row is parsed and
                        // compared in full below.
                        sql += @" where 
                                    DocReference like @p_serieNumber and Guid<>@p_guid";

                        // Rows come back in whatever order the database returns them. The first
                        // row that matches in full wins.
                        DataTable dt = _currentDb.GetDataTable(sql, paramswhere);
                        if (dt != null)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                if (!dt.Rows[i].IsNull("docreference"))
                                {
                                    // The stored reference is parsed through ConcatenatedString,
                                    // so only rows it can read as valid keys are compared.
                                    var item = new CommonStructures.ExternalDocumentPrimaryKey();
                                    item.ConcatenatedString = dt.Rows[i]["docreference"].ToString();
                                    // All four parts must match exactly. Partial LIKE hits are
                                    // rejected here.
                                    if (item.IsValid &&
                                        item.KeyId == externalDocumentPrimaryKey.KeyId &&
                                        item.Series == externalDocumentPrimaryKey.Series &&
                                        item.Number == externalDocumentPrimaryKey.Number &&
                                        item.InvoiceType == externalDocumentPrimaryKey.InvoiceType)
                                    {
                                        if (!dt.Rows[i].IsNull("InvoiceNo"))
                                        {
                                            // The identifier is the type's key id followed by
                                            // series/number, built in the SELECT. A matching row
                                            // with a null InvoiceNo is skipped and the search goes
                                            // on.
                                            documentIdentifier = dt.Rows[i]["InvoiceNo"].ToString();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // An empty identifier means no full match was found, so the method reports
                    // false.
                    if (string.IsNullOrEmpty(documentIdentifier))
                    {
                        return false;
                    }

                    return true;

                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    documentIdentifier = string.Empty;
                    return false;
                }
            }
            else
            {
                // Only the MySQL branch is implemented. Any other database type throws here.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same lookup as the overload below, with the found Guid thrown away.
        /// </summary>
        public DocumentIdentifier AlreadyExistExtraDocReference(string entityKeyId, string extraDocReference, int documentTypeId)
        {
            return this.AlreadyExistExtraDocReference(entityKeyId, extraDocReference, documentTypeId, out Guid documentGuid);
        }

        /// <summary>
        /// Finds a document with this extra reference for the same entity and document type. It
        /// returns its type, series and number, or null when there is none, and sets `documentGuid`
        /// from the row. Errors are logged and rethrown.
        /// </summary>
        public DocumentIdentifier AlreadyExistExtraDocReference(string entityKeyId, string extraDocReference, int documentTypeId, out Guid documentGuid)
        {
            DbParameter[] paramsdoc = new DbParameter[]{
                 _currentDb.CreateParameter("@p_entityKeyId", entityKeyId),
                _currentDb.CreateParameter("@p_extraDocReference", extraDocReference),
                _currentDb.CreateParameter("@p_documentTypeId", documentTypeId)
            };

            documentGuid = Guid.Empty;

            // The match requires the extra reference, the entity key id and the document type all
            // together. Only the single row returned by GetDataRow is used.
            string sqlselctheaders = "select DocumentTypeId, SerieId, Number, guid from DocumentsHeaders where ExtraDocReference = @p_extraDocReference And EntityKeyId = @p_entityKeyId and DocumentTypeId = @p_documentTypeId;";
            try
            {
                // `documentGuid` was reset before the query, so it stays empty when no row matches
                // or when the guid column is null.
                DataRow dr = _currentDb.GetDataRow(sqlselctheaders, paramsdoc);
                if (dr != null)
                {
                    DocumentIdentifier document = new DocumentIdentifier();
                    // Each value goes through ToString and Convert.ToInt32, so the numeric column
                    // type does not matter. A null column keeps the identifier's default.
                    if (!dr.IsNull("DocumentTypeId")) { document.Type = Convert.ToInt32(dr["DocumentTypeId"].ToString()); }
                    if (!dr.IsNull("SerieId")) { document.Series = Convert.ToInt32(dr["SerieId"].ToString()); }
                    if (!dr.IsNull("Number")) { document.Number = Convert.ToInt32(dr["Number"].ToString()); }
                    if (!dr.IsNull("guid")) { documentGuid = new Guid(dr["guid"].ToString()); }

                    return document;
                }
                else
                {
                    // Null means that no document of this type and entity uses the reference.
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Same check as above, scoped by document type and series instead of by entity. No Guid is
        /// returned.
        /// </summary>
        public DocumentIdentifier AlreadyExistExtraDocReference(int documentTypeId, int serieId, string extraDocReference)
        {
            DbParameter[] paramsdoc = new DbParameter[]{
                 _currentDb.CreateParameter("@extraDocReference", extraDocReference),
                _currentDb.CreateParameter("@documentTypeId", documentTypeId),
                _currentDb.CreateParameter("@serieid", serieId)};

            // Unlike the entity-scoped overload, this one filters by series and ignores which
            // entity the document belongs to.
            string sqlselctheaders = "select DocumentTypeId, SerieId, Number from DocumentsHeaders where DocumentTypeId = @documentTypeId and serieId = @serieid and ExtraDocReference =  @extraDocReference;";
            try
            {
                DataRow dr = _currentDb.GetDataRow(sqlselctheaders, paramsdoc);
                if (dr != null)
                {
                    DocumentIdentifier document = new DocumentIdentifier();
                    if (!dr.IsNull("DocumentTypeId")) { document.Type = Convert.ToInt32(dr["DocumentTypeId"].ToString()); }
                    if (!dr.IsNull("SerieId")) { document.Series = Convert.ToInt32(dr["SerieId"].ToString()); }
                    if (!dr.IsNull("Number")) { document.Number = Convert.ToInt32(dr["Number"].ToString()); }

                    return document;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The error is logged and then rethrown to the caller.
                throw ex;
            }
        }
        #endregion
    }
}
