/*
 * Keeps sales documents in step with the customer checking account, and reads and writes document
 * header and line rows, all through the shared _currentDb connection. Document numbers come from a
 * counter row per series and document type, which is only read here and not advanced. For a
 * rectifying document, the due value is the gap between its own total and the summed totals of the
 * documents it references, and a flow code is returned with it. SendToCheckingAccount and
 * DeleteFromCheckingAccount write or remove a document's checking-account entry and bank receipt.
 * They then recompute the customer balance, copy it onto the cached entity in GlobalVars, persist
 * it and raise DataOperationsManager.OnUpdate. The other methods delete header rows after their
 * payment details, delete line rows by Guid or Id, and insert a line row whose new Id is written
 * back onto the passed object.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Data acess for SalesDocument
    /// </summary>
    public partial class SalesDocumentProvider
    {
        #region Private methods

        /// <summary>
        /// Verify if document rectifying an invoice and documents doesn´t not have the same total,then we need update checking account
        /// </summary>
        /// <param name="transaction">Current transaction</param>
        /// <returns></returns>
        private Int32 SetRectifyingTransactionDueValue(ItemTransactionDocument transaction)
        {
            //When Rectifying we need to do one more step
            //Find All OriginalDocument from transaction
            var documentsArray = transaction.DocumentReferences.Select(x => x.OriginDocumentGuid.ToString()).Distinct().ToArray();

            //Sum All Total from these Original Documents
            string ids = string.Join("','", documentsArray);
            // Distinct() means a document referenced by several lines is counted once in the sum.
            // The quoted, comma-separated Guids form the IN list.
            var qry = "select SUM(Total) as Total from DocumentsHeaders where Guid in ('" + ids + "');";

            // SUM over rows that match nothing yields NULL. Depending on the provider, the scalar
            // can therefore arrive as DBNull or as null, and both cases are handled below.
            var totalOriginalDocuments = _currentDb.ExecuteScalarCommand(qry);

            //Determine Total
            decimal docTotal = 0;

            // A missing sum is treated as zero. A transaction with no matching origin documents
            // then falls into the "own total is larger" branch whenever its TotalAmount is
            // positive.
            if (totalOriginalDocuments is DBNull)
                docTotal = 0;
            else if (totalOriginalDocuments == null)
                docTotal = 0;
            else
            {
                // The scalar is converted through the StringToDecimal extension from
                // RalnoRa.Utils.
                docTotal = totalOriginalDocuments.StringToDecimal();
            }

            // The flow code comes from the document type's configuration. The branches below only
            // compare it against 1 and 2.
            var accountFlow = transaction.TypeEntity.CheckingAccountFlow;

            //Verify SumTotalOriginalDocument and valueActualDocument
            if (docTotal > transaction.TotalAmount)
            {

                //Update actual transaction
                transaction.DueValue = docTotal - transaction.TotalAmount;

                // When the origin documents outweigh this one, the flow is swapped: 2 returns 1
                // and 1 returns 2. Example: the originals sum to 100 and this document totals 80,
                // so DueValue becomes 20 and flow 2 yields 1. Any other flow value still sets
                // DueValue but falls through to return 0.
                if (accountFlow == 2)
                {
                    return 1;
                }
                else if (accountFlow == 1)
                {
                    return 2;
                }
            }
            else if (docTotal < transaction.TotalAmount)
            {
                // Example: the originals sum to 50 and this document totals 80, so DueValue
                // becomes 30 and the type's own flow code is returned unchanged.
                transaction.DueValue = transaction.TotalAmount - docTotal;
                return accountFlow;
            }
         
            // Equal totals leave DueValue as it was and return 0. So does a larger origin total
            // when the flow is neither 1 nor 2.
            return 0;
        }

        #endregion

        #region Public Methods       

        /// <summary>
        /// Get the next number for document and serie
        /// </summary>
        /// <param name="seriesId">Serie id</param>
        /// <param name="docType">Document type</param>
        /// <param name="createDate"></param>
        /// <returns>Int32</returns>
        public Int32 GetNextNumber(int seriesId, int docType, out DateTime createDate)
        {
            DbDataReader dr = null;
            // Default number when no counter row exists for this series and type. The first
            // document therefore gets number 1.
            int num = 1;

            // createDate defaults to today and is only replaced by a stored date that is not in
            // the past.
            createDate = DateTime.Now.Date;

            try
            {
                // The query returns the counter plus one without writing it back, so two calls in
                // a row yield the same number until something else increments the counter.
                using (dr = _currentDb.GetDataReader("select Counter + 1, LastIncrementDate from XConfigDocumentsCounters where SerieId = " + seriesId + " and DocumentId = " + docType))
                {
                    if (dr != null && dr.Read())
                    {
                        num = dr.GetInt32(0);
                        // A counter row that was never incremented has no LastIncrementDate.
                        if (!dr.IsDBNull(1))
                            createDate = dr.GetDateTime(1);

                        // This clamps the date so it is never earlier than today. Example:
                        // LastIncrementDate yesterday gives today, while a date tomorrow is kept
                        // as tomorrow.
                        if (createDate < DateTime.Now.Date)
                        {
                            createDate = DateTime.Now.Date;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Write on the log
                RalnoRa.Utils.Log.Write(ex);
                // The rethrow keeps the original stack trace after logging, so callers still see
                // the failure.
                throw;
            }

            return num;
        }

        /// <summary>
        /// Records a document's due value in the customer's checking account and creates, replaces
        /// or removes its bank receipt or direct-debit receipt according to the payment type. It
        /// then refreshes the customer balance. Any exception, including those thrown below for
        /// failed saves or deletes, is logged and turned into a false return.
        /// </summary>
        public Boolean SendToCheckingAccount(DocumentHeaderBE document, CheckingAccountType type, String documentDescription, Entity entity, Boolean isNew)
        {
            try
            {
                // Looked up only to get the document kind for the bank receipt provider. A type id
                // missing from the global list makes myDoc null, and the exception that follows
                // lands in the catch and returns false.
                var myDoc = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == document.DocumentTypeId);

                var checkingAccountProvider = new CheckingAccountCustomerProvider(_currentDb);

                var bankReceiptProvider = new BankReceiptProvider((EDocumentType) myDoc.DocumentType, _currentDb);

                var send = true;

                var customerKeyId = String.Empty;

                var customerName = String.Empty;

                var doc = document;

                // A new document with nothing due needs no checking-account entry, receipt or
                // balance refresh, so the method stops here.
                if (doc.DueValue == 0)
                {
                    if (isNew)
                    {
                        return true;
                    }
                }

                // An edited document whose due value dropped to zero loses its existing entry and
                // receipt. send=false then skips writing a new entry, while the payment-type and
                // balance steps below still run.
                if (doc.DueValue == 0 && !isNew)
                {
                    send = false;

                    //Delete from cheking account
                    if (!checkingAccountProvider.Delete(doc.Number, doc.SerieId, doc.DocumentTypeId))
                    {
                        throw new Exception("Unable to delete checking account");
                    }

                    // Receipts are keyed by the document Guid, whereas the checking-account entry
                    // is keyed by number, series and type.
                    bankReceiptProvider.Delete(doc.Guid);
                }

                customerKeyId = doc.EntityKeyId;
                customerName = doc.EntityDescription;
                var registerDate = doc.CloseDate;
                var expirationDate = doc.DueDate;
                var docNumber = doc.Number;
                var serieId = doc.SerieId;
                var docTypeId = doc.DocumentTypeId;
                // The amount is stored unsigned. Its direction is carried only by the Debit or
                // Credit type code set below.
                var totalValue = Math.Abs(doc.DueValue);
                var currencyId = doc.CurrencyId;
                var currencyValue = doc.CurrencyRate;

                if (send)
                {
                    //Add to cheking account
                    var item = new CheckingAccountCustomersBE();
                    item.CustomerKeyId = customerKeyId;
                    item.CustomerName = customerName;
                    item.RegisterDate = registerDate;
                    item.ExpirationDate = expirationDate;
                    // A null description is stored as an empty string.
                    item.Description = !string.IsNullOrEmpty(documentDescription) ? documentDescription : "";
                    item.DocNumber = docNumber;
                    item.Total = totalValue;
                    item.SerieId = serieId;
                    item.DocumentTypeId = docTypeId;
                    item.CurrencyRate = currencyValue;
                    item.CurrencyId = currencyId;

                    // Only Debit and Credit are mapped. Any other CheckingAccountType leaves
                    // item.Type at its default value.
                    switch (type)
                    {
                        case CheckingAccountType.Debit:
                            item.Type = "D";
                            break;
                        case CheckingAccountType.Credit:
                            item.Type = "C";
                            break;
                    }

                    // New documents are saved directly. Edited ones have their old entry deleted
                    // first, so the save replaces it and does not add a second entry for the same
                    // number, series and type.
                    if (isNew)
                    {
                        //Save it in checking account
                        if (!checkingAccountProvider.Save(item, true))
                        {
                            throw new Exception("Unable to create checking account");
                        }
                    }
                    else
                    {
                        if (!checkingAccountProvider.Delete(item.DocNumber, item.SerieId, item.DocumentTypeId))
                        {
                            throw new Exception("Unable to delete checking account");
                        }

                        if (!checkingAccountProvider.Save(item, true))
                        {
                            throw new Exception("Unable to create checking account");
                        }
                    }
                }

                // The payment type decides the receipt kind: a bank receipt, a direct-debit
                // receipt, or, for an edited document, removal of any receipt it had.
                var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == document.PaymentType);

                if (paymentType != null && paymentType.IssueBankReceipt())
                {
                    //Create Receipt
                    var receipt = new BankReceipt { Status = BankReceiptStatus.Issued, Document = new SalesDocument { Guid = document.Guid } };

                    receipt.BankAccount = entity.BankAccount;
                    // The entity's remittance account, if it has one, is used as the receiving
                    // account for the bank receipt.
                    receipt.EntityBankAccount = entity.AccountList.FirstOrDefault(x => x.RemittanceAccount);
                    bankReceiptProvider.Save(receipt, isNew);
                }

                else if (paymentType != null && paymentType.IssueDirectDebit)
                {
                    var receipt = new BankReceipt();

                    var directDebitProvider = new CustomerDirectDebitProvider(_currentDb);

                    // For edits, the receipt is saved as new when no direct debit exists yet for
                    // this document Guid. This covers a document that has just been switched to
                    // direct debit.
                    var directDebitIsNew = isNew;

                    if (!isNew)
                    {
                        directDebitIsNew = !directDebitProvider.DirectDebitExists(doc.Guid);
                    }

                    // Only the first payment detail is read. A direct-debit document must
                    // therefore carry at least one entry, or the index throws and the method
                    // returns false.
                    var invoicePaymentDetails = document.InvoicePaymentDetailsList[0];

                    receipt.Status = BankReceiptStatus.Issued;
                    receipt.Document = new SalesDocument { Guid = document.Guid };
                    receipt.DirectDebit = directDebitProvider.Get(invoicePaymentDetails.DirectDebitId);
                    // Both the business account and the entity's bank account come from the stored
                    // direct-debit record, not from the entity's remittance account.
                    receipt.BankAccount = receipt.DirectDebit.BusinessAccountId;
                    receipt.EntityBankAccount = entity.AccountList.FirstOrDefault<BankAccount>(x => x.Id == receipt.DirectDebit.EntityBankAccountId);
                    receipt.DirectDebitId = invoicePaymentDetails.DirectDebitId;
                    bankReceiptProvider.Save(receipt, directDebitIsNew);
                }
                else if (!isNew)
                {
                    // Editing a document to a payment type that issues no receipt removes any
                    // receipt left from before.
                    bankReceiptProvider.Delete(doc.Guid);
                }

                // The balance is recomputed from the checking-account rows after the changes
                // above, not adjusted incrementally. It is set on the passed entity even when that
                // entity is not cached.
                entity.Balance = checkingAccountProvider.GetCustomerBalance(customerKeyId);

                // Only an entity held in the global cache is persisted and announced. The cached
                // instance gets the new balance, so other readers of the cache see it.
                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entity.KeyId))
                {
                    var eProvider = new EntityProvider(_currentDb);

                    var myEntity = GlobalVars.GlobalDictionaryEntities[entity.KeyId];
                    myEntity.Balance = entity.Balance;

                    eProvider.UpdateEntityBalance(myEntity);

                    // Notifies listeners of DataOperationsManager that the cached entity changed.
                    DataOperationsManager.OnUpdate(myEntity);
                }

                return true;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                // Failures are reported only through the log and this false result.
                return false;
            }
        }


        /// <summary>
        /// Delete from checking account
        /// </summary>
        /// <param name="document"></param>
        private void DeleteFromCheckingAccount(DocumentHeaderBE document)
        {
            // Removes a document's checking-account entry and bank receipt and refreshes the
            // cached customer balance. Unlike SendToCheckingAccount, it has no catch, so any
            // exception reaches the caller.
            var myDoc = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == document.DocumentTypeId);

            var checkingAccountProvider = new CheckingAccountCustomerProvider(_currentDb);

            var bankReceiptProvider = new BankReceiptProvider((EDocumentType) myDoc.DocumentType, _currentDb);

            //Delete from cheking account
            checkingAccountProvider.Delete(document.Number, document.SerieId, document.DocumentTypeId);
            // The boolean results of both deletes are not checked. A document with no entry or
            // receipt goes through unchanged.
            bankReceiptProvider.Delete(document.Guid);

            // The entity is found by the document's EntityKeyId. If the customer is not in the
            // global cache, nothing beyond the two deletes happens.
            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(document.EntityKeyId))
            {
                var eProvider = new EntityProvider(_currentDb);

                var myEntity = GlobalVars.GlobalDictionaryEntities[document.EntityKeyId];
                // The balance is recomputed after the deletes, so it no longer includes this
                // document.
                myEntity.Balance = checkingAccountProvider.GetCustomerBalance(myEntity.KeyId);

                eProvider.UpdateEntityBalance(myEntity);

                DataOperationsManager.OnUpdate(myEntity);
            }
        }

        /// <summary>
        /// Delete's from Document Header table
        /// </summary>
        /// <param name="documentHeader"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public Int32 DocumentHeaderDelete(DocumentHeaderBE documentHeader, String dataTable)
        {
            var parameters = new DbParameter[1];

            // The table name is passed in by the caller, which lets the same method serve
            // different header tables. Rows are matched by Id.
            var query = "Delete from " + dataTable +
                "    Where        Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", documentHeader.Id);

                //Delete all payments relative to this document
                var provider = new InvoicePaymentDetailProvider(_currentDb);
                // Payment details tied to the header are removed first, before the header row
                // itself.
                provider.DeleteAllForDocument(documentHeader);

                // Returns the ExecuteCommand result for the header delete.
                return _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete's from Document Body table
        /// </summary>
        /// <param name="documentBody"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public Int32 DocumentBodyDelete(DocumentBodyBE documentBody, String dataTable)
        {
            var parameters = new DbParameter[1];

            // The table name comes from the caller. The WHERE clause is appended below, depending
            // on which key the line carries.
            var query = "Delete from " + dataTable + "";

            //Delete direct relationship

            if (documentBody.Guid != Guid.Empty)
            {
                // A line with a non-empty Guid is deleted by Guid, which is passed as its string
                // form.
                query += "    Where Guid = @p_guid;";

                parameters[0] = _currentDb.CreateParameter("@p_guid", documentBody.Guid.ToString());
            }
            else
            {

                // Without a Guid, the numeric Id is the only key, so a line that has neither set
                // matches no row that has a real Id.
                query += "    Where Id = @p_id;";

                parameters[0] = _currentDb.CreateParameter("@p_id", documentBody.Id);
            }

            try
            {
                return _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Insert into Document Body table
        /// </summary>
        /// <param name="documentBody"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public Int32 DocumentBodyInsert(DocumentBodyBE documentBody, String dataTable)
        {
            // The array holds 75 values, one per column plus an Id entry. Each value is created
            // with an @p_ name matching a placeholder, so the array order does not follow the
            // column list.
            var parameters = new DbParameter[75];

            // The trailing SELECT runs in the same command and returns the highest Id in the
            // table, or 0 if the table is empty. That value is taken as the new line's Id.
            var query = @"Insert into " + dataTable +
                      @"(
                      Session,
                      Shift,
                      SaleZoneAreaObjectId,
                      SerieId,
                      Number,

                      SessionDate,
                      CreationUserId,
                      CreationDate,
                      CloseUserId,
                      CloseDate

                    , SortNumber,
                      SortLevel,
                      EntityKeyId,
                      ItemKeyId,
                      ItemGroupId,
                      ItemDescription,
                      ItemType,
                      Quantity,
                      RetailPrice

                    , TaxId,
                      TaxValue,
                      Discount,
                      DiscountValue,
                      TotalIncome,
                      TotalTaxes,
                      TotalDiscounts,
                      HeaderDiscountAmount,
                      Total,
                      PaymentType

                    , Deleted,
                      DeletedDate,
                      OrderNumber,
                      Terminal,
                      NumDocCX,
                      Bar,
                      DocumentTypeId,
                      IdShop,
                      ReasonsCancellation 
                    
                      , Observation,
                      IsOffer,
                      SortKey,
                      HoldingTaxValue,
                      TotalHoldingTaxes,
                      CurrencyId,
                      CurrencyRate,
                      PaymentDivisionDiscount

                    , ServiceTaxValue,
                      ServiceTaxUserId 
                    
                      , DocumentGuid,
                      Guid,
                      ParentGuid,
                      NetPrice,
                      OriginWarehouse,
                      DestinationWarehouse,
                      DiscountPercent1,
                      DiscountPercent2,
                      DiscountPercent3, 
                      TotalNetAmount,
                      TotalTaxAmount,
                      TotalAmount, 
                      TaxPointDate 
                    , Commission 

                    , StockFlow,
                      StockBehavior,
                      LastCostPrice,
                      AverageCostPrice,
                      TaxAmount,
                      SecondTaxAmount,
                      SecondTaxId,
                      SecondTaxValue ,
                      VolumeCount,
                      Measure1,
                      Measure2,
                      Measure3  

                    )values(
                    @p_session,
                    @p_shift,
                    @p_saleZoneAreaObjectId,
                    @p_serieId,
                    @p_number,

                    @p_sessionDate,
                    @p_creationUserId,
                    @p_creationDate,
                    @p_closeUserId,
                    @p_closeDate

                    , @p_sortNumber,
                      @p_sortLevel,
                      @p_entityKeyId,
                      @p_itemKeyId,
                      @p_itemGroupId,
                      @p_itemDescription,
                      @p_itemType,
                      @p_quantity,
                      @p_retailPrice

                    , @p_taxId,
                      @p_taxValue,
                      @p_discount,
                      @p_discountValue,
                      @p_totalIncome,
                      @p_totalTaxes,
                      @p_totalDiscounts,
                      @p_headerDiscountAmount,
                      @p_total,
                      @p_paymentType

                    , @p_deleted,
                      @p_deletedDate,
                      @p_orderNumber,
                      @p_terminal,
                      @p_numDocCX,
                      @p_bar,
                      @p_documentTypeId,
                      @p_idShop,
                      @p_reasonsCancellation 
                    
                      , @p_observation,
                      @p_isOffer,
                      @p_sortKey,
                      @p_holdingTaxValue,
                      @p_totalHoldingTaxes,
                      @p_currencyId,
                      @p_currencyRate,
                      @p_paymentDivisionDiscount

                    , @p_serviceTaxValue,
                      @p_serviceTaxUserId 
                    
                      , @p_documentGuid,
                      @p_guid,
                      @p_parentGuid,
                      @p_netPrice,
                      @p_originWarehouse,
                      @p_destinationWarehouse,
                      @p_discountPercent1,
                      @p_discountPercent2,
                      @p_discountPercent3, 
                      @p_totalNetAmount,
                      @p_totalTaxAmount,
                      @p_totalAmount, 
                      @p_taxPointDate 
                    , @p_commission 

                    , @p_stockFlow,
                      @p_stockBehavior,
                      @p_lastCostPrice,
                      @p_averageCostPrice,
                      @p_taxAmount,
                      @p_secondTaxAmount,
                      @p_secondTaxId,
                      @p_secondTaxValue,
                      @p_volumeCount,
                      @p_measure1,
                      @p_measure2,
                      @p_measure3 

                    );select ifnull(max(Id),0) as Id from " + dataTable + " ;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_Id", documentBody.Id);
                parameters[1] = _currentDb.CreateParameter("@p_Session", documentBody.Session);
                parameters[2] = _currentDb.CreateParameter("@p_Shift", documentBody.Shift);
                parameters[3] = _currentDb.CreateParameter("@p_Terminal", documentBody.Terminal);
                parameters[4] = _currentDb.CreateParameter("@p_NumDocCX", documentBody.NumDocCX);
                parameters[5] = _currentDb.CreateParameter("@p_SaleZoneAreaObjectId", documentBody.SaleZoneAreaObjectId);
                parameters[6] = _currentDb.CreateParameter("@p_SerieId", documentBody.SerieId);
                parameters[7] = _currentDb.CreateParameter("@p_Number", documentBody.Number);
                parameters[8] = _currentDb.CreateParameter("@p_OrderNumber", documentBody.OrderNumber);

                parameters[9] = _currentDb.CreateParameter("@p_SessionDate", documentBody.SessionDate);
                parameters[10] = _currentDb.CreateParameter("@p_creationUserId", documentBody.CreationUserId);
                parameters[11] = _currentDb.CreateParameter("@p_CreationDate", documentBody.CreationDate);
                parameters[12] = _currentDb.CreateParameter("@p_CloseUserId", documentBody.CloseUserId);
                parameters[13] = _currentDb.CreateParameter("@p_CloseDate", documentBody.ClosedDate);

                parameters[14] = _currentDb.CreateParameter("@p_SortNumber", documentBody.SortNumber);
                parameters[15] = _currentDb.CreateParameter("@p_SortLevel", documentBody.SortLevel);
                parameters[16] = _currentDb.CreateParameter("@p_EntityKeyId", documentBody.EntityKeyId);
                parameters[17] = _currentDb.CreateParameter("@p_ItemKeyId", documentBody.ItemKeyId);
                parameters[18] = _currentDb.CreateParameter("@p_ItemGroupId", documentBody.ItemGroupId);
                parameters[19] = _currentDb.CreateParameter("@p_ItemDescription", documentBody.ItemDescription);
                parameters[20] = _currentDb.CreateParameter("@p_ItemType", documentBody.ItemType);
                parameters[21] = _currentDb.CreateParameter("@p_Quantity", documentBody.Quantity);
                parameters[22] = _currentDb.CreateParameter("@p_RetailPrice", documentBody.RetailPrice);

                parameters[23] = _currentDb.CreateParameter("@p_TaxId", documentBody.TaxId);
                parameters[24] = _currentDb.CreateParameter("@p_TaxValue", documentBody.TaxValue);
                parameters[25] = _currentDb.CreateParameter("@p_Discount", documentBody.Discount);
                parameters[26] = _currentDb.CreateParameter("@p_DiscountValue", documentBody.DiscountValue);
                parameters[27] = _currentDb.CreateParameter("@p_TotalIncome", documentBody.TotalIncome);
                parameters[28] = _currentDb.CreateParameter("@p_TotalTaxes", documentBody.TotalTaxes);
                parameters[29] = _currentDb.CreateParameter("@p_TotalDiscounts", documentBody.TotalDiscounts);
                parameters[30] = _currentDb.CreateParameter("@p_HeaderDiscountAmount", documentBody.HeaderDiscountAmount);
                parameters[31] = _currentDb.CreateParameter("@p_Total", documentBody.Total);
                parameters[32] = _currentDb.CreateParameter("@p_PaymentType", documentBody.PaymentType);

                parameters[33] = _currentDb.CreateParameter("@p_Deleted", documentBody.Deleted);
                parameters[34] = _currentDb.CreateParameter("@p_DeletedDate", documentBody.DeletedDate);
                parameters[35] = _currentDb.CreateParameter("@p_Bar", documentBody.Bar);
                parameters[36] = _currentDb.CreateParameter("@p_DocumentTypeId", documentBody.DocumentTypeId);
                parameters[37] = _currentDb.CreateParameter("@p_IdShop", documentBody.IdShop);
                parameters[38] = _currentDb.CreateParameter("@p_ReasonsCancellation", documentBody.ReasonsCancellation);

                parameters[39] = _currentDb.CreateParameter("@p_Observation", documentBody.Observation);
                parameters[40] = _currentDb.CreateParameter("@p_sortKey", documentBody.SortKey);
                parameters[41] = _currentDb.CreateParameter("@p_isOffer", documentBody.IsOffer);
                parameters[42] = _currentDb.CreateParameter("@p_holdingTaxValue", documentBody.HoldingTaxValue);
                parameters[43] = _currentDb.CreateParameter("@p_totalHoldingTaxes", documentBody.TotalHoldingTaxes);
                parameters[44] = _currentDb.CreateParameter("@p_currencyId", documentBody.CurrencyId);
                parameters[45] = _currentDb.CreateParameter("@p_currencyRate", documentBody.CurrencyRate);
                parameters[46] = _currentDb.CreateParameter("@p_paymentDivisionDiscount", documentBody.PaymentDivisionDiscount);

                parameters[47] = _currentDb.CreateParameter("@p_serviceTaxValue", documentBody.ServiceTaxValue);
                parameters[48] = _currentDb.CreateParameter("@p_serviceTaxUserId", documentBody.ServiceTaxUserId);

                parameters[49] = _currentDb.CreateParameter("@p_documentGuid", documentBody.DocumentGuid);
                parameters[50] = _currentDb.CreateParameter("@p_guid", documentBody.Guid);
                parameters[51] = _currentDb.CreateParameter("@p_parentGuid", documentBody.ParentGuid);
                parameters[52] = _currentDb.CreateParameter("@p_netPrice", documentBody.NetPrice);
                parameters[53] = _currentDb.CreateParameter("@p_originWarehouse", documentBody.OriginWarehouse);
                parameters[54] = _currentDb.CreateParameter("@p_destinationWarehouse", documentBody.DestinationWarehouse);
                parameters[55] = _currentDb.CreateParameter("@p_discountPercent1", documentBody.DiscountPercent1);
                parameters[56] = _currentDb.CreateParameter("@p_discountPercent2", documentBody.DiscountPercent2);
                parameters[57] = _currentDb.CreateParameter("@p_discountPercent3", documentBody.DiscountPercent3);
                parameters[58] = _currentDb.CreateParameter("@p_totalNetAmount", documentBody.TotalNetAmount);
                parameters[59] = _currentDb.CreateParameter("@p_totalTaxAmount", documentBody.TotalTaxAmount);
                parameters[60] = _currentDb.CreateParameter("@p_totalAmount", documentBody.TotalAmount);
                parameters[61] = _currentDb.CreateParameter("@p_taxPointDate", documentBody.TaxPointDate);
                parameters[62] = _currentDb.CreateParameter("@p_commission", documentBody.Commission);

                parameters[63] = _currentDb.CreateParameter("@p_stockFlow", documentBody.StockFlow);
                parameters[64] = _currentDb.CreateParameter("@p_stockBehavior", documentBody.StockBehavior);
                parameters[65] = _currentDb.CreateParameter("@p_lastCostPrice", documentBody.LastCostPrice);
                parameters[66] = _currentDb.CreateParameter("@p_averageCostPrice", documentBody.AverageCostPrice);
                parameters[67] = _currentDb.CreateParameter("@p_taxAmount", documentBody.TaxAmount);
                parameters[68] = _currentDb.CreateParameter("@p_secondTaxAmount", documentBody.SecondTaxAmount);
                parameters[69] = _currentDb.CreateParameter("@p_secondTaxId", documentBody.SecondTaxId);
                parameters[70] = _currentDb.CreateParameter("@p_secondTaxValue", documentBody.SecondTaxValue);
                parameters[71] = _currentDb.CreateParameter("@p_volumeCount", documentBody.VolumeCount);
                parameters[72] = _currentDb.CreateParameter("@p_measure1", documentBody.Measure1);
                parameters[73] = _currentDb.CreateParameter("@p_measure2", documentBody.Measure2);
                parameters[74] = _currentDb.CreateParameter("@p_measure3", documentBody.Measure3);

                // GetDataRow runs the insert and select together and returns the select's single
                // row.
                var row = _currentDb.GetDataRow(query, parameters);
                // Example: if the highest Id after the insert is 57, documentBody.Id becomes 57.
                // Callers read the new Id from the object, not from the return value.
                documentBody.Id = Convert.ToInt32(row[0].ToString());

                // The return value is fixed at 0. Errors surface only as exceptions.
                return 0;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        #endregion
    }
}
