/*
 * Reads and writes the database rows behind sales documents through the shared _currentDb
 * connection. It loads the extra-data row of a header, works out the due value of rectifying
 * documents, reads series counters, posts documents to the customer checking account and to bank
 * receipts or direct debits, and deletes or selects header and body rows in a table the caller
 * names. SendToCheckingAccount calls ManageCheckingAccountCustomer first, which recomputes
 * entity.Balance, and then ManageBankReceipt, before copying that balance into the cached entity
 * and saving it. Lookups go through the GlobalVars caches of entities, items, taxes, document
 * types, payment types, batches and serial numbers. Body readers turn each row into an object with
 * GetDocumentBodyFromDataRow.
 */
namespace RalnoRa.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    using RalnoRa.Business;
    using RalnoRa.Data.Providers;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// When no row exists for the guid, a new SalesDocumentExtraInfo with every property at its
        /// default is returned. Otherwise each column is copied, and entity, item and tax
        /// references are resolved through the global caches.
        /// </summary>
        public SalesDocumentExtraInfo GetExtraInfo(Guid guid)
        {
            var info = new SalesDocumentExtraInfo();

            var parameters = new[] { this._currentDb.CreateParameter("@p_guid", guid) };

            const string cmd = "select * from DocumentsHeadersExtraData where guid=@p_guid;";
            var row = this._currentDb.GetDataRow(cmd, parameters);

            if (row != null)
            {
                // Entity and item references are stored as keys, and only keys found in the
                // in-memory dictionaries are resolved. An unknown key leaves the property at its
                // default.
                var invoiceEntity = row.GetValueOrFallback<string>("InvoiceEntity");
                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(invoiceEntity))
                    info.InvoiceEntity = GlobalVars.GlobalDictionaryEntities[invoiceEntity];

                var insuranceDedutibleItem = row.GetValueOrFallback<string>("InsuranceDedutibleItem");
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(insuranceDedutibleItem))
                    info.InsuranceDedutibleItem = GlobalVars.GlobalDictionaryItems[insuranceDedutibleItem];

                // The column holds a tax Id that is matched against GlobalListTaxes. A new
                // TaxValue copies only Tax, TaxCode and TaxType, so the info does not hold the
                // cached tax object itself.
                var insuranceDeductibleTax = row.GetValueOrFallback<int>("InsuranceDeductibleTax");
                var tax = GlobalVars.GlobalListTaxes.Find(x => x.Id == insuranceDeductibleTax);
                if (tax != null)
                {
                    info.InsuranceDeductibleTax = new TaxValue
                        {
                            Tax = tax.Tax,
                            TaxCode = tax.TaxCode,
                            TaxType = tax.TaxType
                        };
                }

                info.InsuranceDeductibleAmount = row.GetValueOrFallback<decimal>("InsuranceDeductibleAmount");
                info.InsuranceDeductibleNetAmount = row.GetValueOrFallback<decimal>("InsuranceDeductibleNetAmount");
                // ServiceOrderGuid is set only when the stored text parses as a Guid. Empty or
                // malformed text leaves it at its default.
                if (Guid.TryParse(row.GetValueOrFallback<string>("ServiceOrderGuid"), out var serviseOrderGuid))
                    info.ServiceOrderGuid = serviseOrderGuid;
                info.BusinessAccountId = row.GetValueOrFallback<int>("BusinessAccountId");
                info.Status = row.GetValueOrFallback<string>("Status");
                
                info.CustomerIdentificationIssuerCountry = row.GetValueOrFallback<string>("CustomerIdentificationIssuerCountry");
                info.CustomerIdentificationNumber = row.GetValueOrFallback<string>("CustomerIdentificationNumber");
                info.CustomerResidenceCountry = row.GetValueOrFallback<string>("CustomerResidenceCountry");
                info.IdentificationDocumentType = row.GetValueOrFallback<int>("IdentificationDocumentType");
                info.CustomerBirthDate = row.GetValueOrFallback<DateTime>("CustomerBirthDate");
                info.DownloadUrl = row.GetValueOrFallback<string>("DownloadUrl");
                info.CloudWareId = row.GetValueOrFallback<int>("CloudWareId");
                info.CloudWareDate = row.GetValueOrFallback<DateTime>("CloudWareDate");
                // The CustomerPhoneNumber column feeds LoyaltyCustomerIdentifier.
                // DocumentsHaveLoyaltySubscriber tests this same column.
                info.LoyaltyCustomerIdentifier = row.GetValueOrFallback<string>("CustomerPhoneNumber");
                info.IsPublicEntity = row.GetValueOrFallback<bool>("IsPublicEntity");
                info.WasSubmitted = row.GetValueOrFallback<bool>("WasSubmitted");
                info.CommitmentCode = row.GetValueOrFallback<string>("CommitmentCode");
                info.ContractDocumentReference = row.GetValueOrFallback<string>("ContractDocumentReference");
                info.B2BSent = row.GetValueOrFallback<bool>("B2BSent");
            }

            return info;
        }

        /// <summary>
        /// Returns true when at least one of the given documents has a customerPhoneNumber that is
        /// neither null nor empty.
        /// </summary>
        public bool DocumentsHaveLoyaltySubscriber(List<Guid> documents)
        {
            // The guids are joined into a quoted in-list, so two guids g1 and g2 become in
            // ('g1','g2'), and count(*) over the matches is compared with zero.
            var selCmd = $"select count(*) from DocumentsHeadersExtraData where guid in ('{string.Join("','", documents)}') and (customerPhoneNumber is not null and customerPhoneNumber <> '');";
            return Convert.ToInt32(this._currentDb.ExecuteScalarCommand(selCmd)) > 0;
        }
        
        /// <summary>
        /// A null document is ignored. Otherwise ExtraInfo is replaced with a fresh read, and any
        /// ExtraInfo already held in memory is discarded.
        /// </summary>
        private void FillHeaderExtraData(ItemTransactionDocument document)
        {
            if (document == null)
                return;
            document.ExtraInfo = this.GetExtraInfo(document.Guid);
        }

        /// <summary>
        /// Sums the totals of the origin documents, sets DueValue to the gap between that sum and
        /// TotalAmount, and returns a checking-account flow code.
        /// </summary>
        private int SetRectifyingTransactionDueValue(ItemTransactionDocument transaction)
        {
            // Distinct keeps an origin that several references point to from being added into the
            // sum more than once.
            var originGuids = transaction.DocumentReferences.Select(x => x.OriginDocumentGuid.ToString()).Distinct().ToArray();
            var strGuids = string.Join("','", originGuids);
            var cmd = $"select SUM(Total) as Total from DocumentsHeaders where Guid in ('{strGuids}');";
            var value = this._currentDb.ExecuteScalarCommand(cmd);
            // A null or DBNull sum, as when no origin header is found, counts as zero.
            decimal totalOriginTransactions = value is DBNull ? 0 : value == null ? 0 : StringUtils.StringToDecimal(value);
            var flow = transaction.TypeEntity.CheckingAccountFlow;
            // When the origins are larger than this document, the flow is inverted. For example,
            // origins of 100 and a total of 60 give a DueValue of 40, and flow 1 returns 2. Any
            // flow other than 1 or 2 falls through and returns 0.
            if (totalOriginTransactions > transaction.TotalAmount)
            {
                transaction.DueValue = totalOriginTransactions - transaction.TotalAmount;
                if (flow == 2)
                    return 1;
                else if (flow == 1)
                    return 2;
            }
            else if (totalOriginTransactions < transaction.TotalAmount)
            {
                // For example, origins of 60 and a total of 100 give a DueValue of 40, and the
                // flow is returned unchanged.
                transaction.DueValue = transaction.TotalAmount - totalOriginTransactions;
                return flow;
            }

            // Equal totals leave DueValue untouched and return 0.
            return 0;
        }

        /// <summary>
        /// Reads the counter without incrementing it, e.g. a stored Counter of 41 returns 42. With
        /// no counter row the result is 1 and today's date; a failed read is logged and thrown.
        /// </summary>
        public int GetNextNumber(int seriesId, int docType, out DateTime createDate)
        {
            DbDataReader dr = null;
            int nextDefaultNumber = 1;
            createDate = DateTime.Now.Date;
            try
            {
                // The query adds one to the stored counter and writes nothing back. The row is
                // keyed by series and document type.
                using (dr = this._currentDb.GetDataReader($"select Counter + 1, LastIncrementDate from XConfigDocumentsCounters where SerieId = {seriesId} and DocumentId = {docType}"))
                {
                    if (dr != null && dr.Read())
                    {
                        nextDefaultNumber = dr.GetInt32(0);
                        // A counter row that was never incremented has no LastIncrementDate.
                        if (!dr.IsDBNull(1)) createDate = dr.GetDateTime(1);
                        // A stored date earlier than today is moved up to today, so createDate is
                        // never in the past. A later date is kept.
                        if (createDate < DateTime.Now.Date) createDate = DateTime.Now.Date;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }

            return nextDefaultNumber;
        }

        /// <summary>
        /// Writes the checking-account movements, then the bank receipt or direct debit, then the
        /// entity balance. Any exception is logged and turned into false, and this method does not
        /// roll back writes that were made before the failure.
        /// </summary>
        public bool SendToCheckingAccount(DocumentHeaderBE docHeader, CheckingAccountType type, string documentDescription, Entity entity, bool isNew)
        {
            try
            {
                this.ManageCheckingAccountCustomer(isNew, type, docHeader, entity, documentDescription);
                this.ManageBankReceipt(isNew, docHeader, entity);

                // entity.Balance was recomputed by ManageCheckingAccountCustomer. It is copied
                // onto the cached entity, saved and announced through DataOperationsManager. An
                // entity missing from the cache is not saved here.
                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entity.KeyId))
                {
                    var entityProvider = new EntityProvider(this._currentDb);
                    var updatedEntity = GlobalVars.GlobalDictionaryEntities[entity.KeyId];
                    updatedEntity.Balance = entity.Balance;
                    entityProvider.UpdateEntityBalance(updatedEntity);
                    DataOperationsManager.OnUpdate(updatedEntity);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Writes a movement of the requested type for PaidAmount, then an opposite movement for
        /// PaidAmount minus DueValue. For example, a debit with PaidAmount 100 and DueValue 30
        /// writes D 100 and C 70.
        /// </summary>
        private void ManageCheckingAccountCustomer(bool isNew, CheckingAccountType type, DocumentHeaderBE docHeader, Entity entity, string documentDescription)
        {
            var caProvider = new CheckingAccountCustomerProvider(this._currentDb);
            // For an existing document with no due value, its earlier movements are deleted first,
            // and a failed delete throws before anything is written.
            if (docHeader.DueValue == 0 && !isNew && !caProvider.Delete(docHeader.Number, docHeader.SerieId, docHeader.DocumentTypeId))
                throw new Exception(Language.Translate(41267));

            var ch = new CheckingAccountCustomersBE
                          {
                              CustomerKeyId = docHeader.EntityKeyId,
                              CustomerName = docHeader.EntityDescription,
                              RegisterDate = docHeader.CloseDate,
                              ExpirationDate = docHeader.DueDate,
                              Description = string.IsNullOrEmpty(documentDescription) ? string.Empty : documentDescription,
                              DocNumber = docHeader.Number,
                              Total = Math.Abs(docHeader.PaidAmount),
                              SerieId = docHeader.SerieId,
                              DocumentTypeId = docHeader.DocumentTypeId,
                              CurrencyRate = docHeader.CurrencyRate,
                              CurrencyId = docHeader.CurrencyId
                          };

            // A type other than Debit or Credit leaves ch.Type unset and opositType empty.
            var opositType = string.Empty;
            switch (type)
            {
                case CheckingAccountType.Debit:
                    ch.Type = "D";
                    opositType = "C";
                    break;
                case CheckingAccountType.Credit:
                    ch.Type = "C";
                    opositType = "D";
                    break;
            }

            // A new document only inserts. An edit deletes every movement for the number, series
            // and type and then inserts again, so editing replaces entries instead of adding to
            // them.
            if (isNew)
            {
                if (!caProvider.Save(ch, true))
                    throw new Exception(Language.Translate(41268));
            }
            else
            {
                if (!caProvider.Delete(ch.DocNumber, ch.SerieId, ch.DocumentTypeId))
                    throw new Exception(Language.Translate(41267));

                if (!caProvider.Save(ch, true))
                    throw new Exception(Language.Translate(41268));
            }

            // The same object is reused for the second movement, and only its type and total
            // change. When PaidAmount equals DueValue the total is 0 and nothing is saved.
            ch.Type = opositType;
            ch.Total = Math.Abs(docHeader.PaidAmount - docHeader.DueValue);
            if (ch.Total != 0 && !caProvider.Save(ch, true))
                throw new Exception(Language.Translate(41268));

            // The balance is recomputed from the stored movements, not from the amounts in hand.
            // The caller is responsible for saving it to the entity.
            entity.Balance = caProvider.GetCustomerBalance(docHeader.EntityKeyId);
        }

        /// <summary>
        /// Picks the receipt handling from the document's payment type. An unknown document type
        /// throws ArgumentException before any write.
        /// </summary>
        private void ManageBankReceipt(bool isNew, DocumentHeaderBE docHeader, Entity entity)
        {
            var localType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == docHeader.DocumentTypeId);
            if (localType == null)
                throw new ArgumentException("Unable to find document type");

            var provider = new BankReceiptProvider((EDocumentType)localType.DocumentType, this._currentDb);
            // For an existing document with no due value, its receipts are removed before the
            // branches below run.
            if (docHeader.DueValue == 0 && !isNew)
                provider.Delete(docHeader.Guid);

            var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == docHeader.PaymentType);

            // IssueBankReceipt is checked first, so a payment type that also issues direct debits
            // gets a plain bank receipt.
            if (paymentType != null && paymentType.IssueBankReceipt())
            {
                var system = new BankReceipt();
                system.Status = BankReceiptStatus.Issued;
                system.Document = new SalesDocument { Guid = docHeader.Guid };
                system.BankAccount = entity.BankAccount;
                // Uses the entity's first account flagged RemittanceAccount, or null when no
                // account has that flag.
                system.EntityBankAccount = entity.AccountList.FirstOrDefault(x => x.RemittanceAccount);

                provider.Save(system, isNew, "");
            }
            else if (paymentType != null && paymentType.IssueDirectDebit)
            {
                var directDebitProvider = new CustomerDirectDebitProvider(this._currentDb);

                var r = new BankReceipt();
                // For an edit, the receipt is saved as new only when no direct debit exists yet
                // for the document guid.
                var issueNewBankReceipt = isNew;
                if (!isNew)
                    issueNewBankReceipt = !directDebitProvider.DirectDebitExists(docHeader.Guid);

                // Only the first payment detail is read, and an empty list throws here.
                // SendToCheckingAccount catches that, logs it and returns false.
                var invoicePdDetails = docHeader.InvoicePaymentDetailsList[0];

                // An empty DirectDebitId saves no receipt.
                if (!string.IsNullOrEmpty(invoicePdDetails.DirectDebitId))
                {
                    r.Status = BankReceiptStatus.Issued;
                    r.Document = new SalesDocument { Guid = docHeader.Guid };

                    r.DirectDebit = directDebitProvider.Get(invoicePdDetails.DirectDebitId);
                    // The receipt's bank account and the entity account both come from the stored
                    // direct debit, not from the entity's defaults.
                    r.BankAccount = r.DirectDebit.BusinessAccountId;
                    r.EntityBankAccount = entity.AccountList.FirstOrDefault(x => x.Id == r.DirectDebit.EntityBankAccountId);

                    r.DirectDebitId = invoicePdDetails.DirectDebitId;

                    provider.Save(r, issueNewBankReceipt, "");
                }
            }
            else
            {
                // Any other payment type clears the receipts of an edited document.
                if (!isNew) provider.Delete(docHeader.Guid);
            }
        }

        /// <summary>
        /// Removes the document's checking-account movements and bank receipts, then recomputes the
        /// cached entity's balance from the movements that remain, saves it and announces it.
        /// </summary>
        private void DeleteFromCheckingAccount(DocumentHeaderBE document)
        {
            var localType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == document.DocumentTypeId);
            var caProvider = new CheckingAccountCustomerProvider(this._currentDb);
            var brProvider = new BankReceiptProvider((EDocumentType)localType.DocumentType, this._currentDb);

            caProvider.Delete(document.Number, document.SerieId, document.DocumentTypeId);
            brProvider.Delete(document.Guid);

            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(document.EntityKeyId))
            {
                var entityProvider = new EntityProvider(this._currentDb);
                var entity = GlobalVars.GlobalDictionaryEntities[document.EntityKeyId];
                entity.Balance = caProvider.GetCustomerBalance(entity.KeyId);
                entityProvider.UpdateEntityBalance(entity);
                DataOperationsManager.OnUpdate(entity);
            }
        }

        /// <summary>
        /// Only items of type ItemContract produce a record. Other details are left alone.
        /// </summary>
        private void GenerateItemContractRecord(ItemTransactionDocument document, SalesDocumentDetail detail)
        {
            var contractProvider = new ItemContractRecordProvider(this._currentDb);
            if (detail.Item.ItemType == (int)ItemTypes.ItemContract)
            {
                ItemContractRecord contract;
                // A record already attached to the detail under its own guid key is reused, with
                // its entity set to the document's entity. Otherwise a new record is built from
                // the detail's document, item, tax point date and quantity.
                if (detail.CustomValues.ContainsKey(detail.Guid.ToString()))
                {
                    contract = (ItemContractRecord)detail[detail.Guid.ToString()];
                    contract.EntityKeyId = document.EntityId;
                }
                else
                {
                    contract = new ItemContractRecord(detail.DocumentGuid, detail.Guid, detail.Item, document.EntityId, detail.TaxPointDate, detail.Quantity);
                }
                contractProvider.Save(contract, true);
            }
        }

        private void VoidItemContract(ItemTransactionDocument document)
        {
         
        }

        private void VoidItemContract(ItemTransactionDocument document, SalesDocumentDetail detail)
        {

        }

        /// <summary>
        /// Deletes by Id from the table the caller names. The document's payment details are
        /// removed first, and its MB reference, if any, is saved with a fixed validation error
        /// text. Returns the count from ExecuteCommand. Errors are logged and rethrown.
        /// </summary>
        public int DocumentHeaderDelete(DocumentHeaderBE documentHeader, string dataTable)
        {
            var dbpc = new DbParameter[1];
            var cmdSql = "Delete from " + dataTable + "    Where        Id = @p_id;";

            try
            {
                dbpc[0] = this._currentDb.CreateParameter("@p_id", documentHeader.Id);

                var invoicePaymentDetailProvider = new InvoicePaymentDetailProvider(this._currentDb);
                invoicePaymentDetailProvider.DeleteAllForDocument(documentHeader);

                if(documentHeader.MBReference != null)
                {
                    documentHeader.MBReference.ValidationError = "Documento anulado";
                    MBReferenceProvider mbreferenceProvider = new MBReferenceProvider(_currentDb);
                    mbreferenceProvider.Save(documentHeader.MBReference, false);
                }

                var result = this._currentDb.ExecuteCommand(cmdSql, dbpc);

                // The audit record is written only when the flag is set, and only after the delete
                // has run.
                if (FlagSettingsManager.HasFlag(AdvancedFlags.UseTransactionAuditLog))
                {
                    RecordAuditManager.AddNewRecord(_currentDb, documentHeader, RecordAuditManager.Operations.Deleted);
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends two statements in one command: one deletes the body row, the other deletes its
        /// DocumentsBodysExtraInfo row. Both must share the parameter array, which has two slots.
        /// </summary>
        public int DocumentBodyDelete(DocumentBodyBE documentBody, string dataTable)
        {
            var dbpc = new DbParameter[2];
            var cmdSql = "Delete from " + dataTable;

            // An empty Guid falls back to the Id, so the first statement becomes Where Id = @p_id.
            var useGuids = documentBody.Guid != Guid.Empty;
            if (useGuids)
            {
                cmdSql += "    Where Guid = @p_guid;";
                dbpc[0] = this._currentDb.CreateParameter("@p_guid", documentBody.Guid.ToString());
            }
            else
            {
                cmdSql += "    Where Id = @p_id;";
                dbpc[0] = this._currentDb.CreateParameter("@p_id", documentBody.Id);
            }

            try
            {                
                    // The extra-info row is always matched by the body's Guid as text, whichever
                    // key the first statement used.
                    cmdSql += "Delete from DocumentsBodysExtraInfo Where Guid = @p_guidExtra;";
                    dbpc[1] = this._currentDb.CreateParameter("@p_guidExtra", documentBody.Guid.ToString());                

                var result = this._currentDb.ExecuteCommand(cmdSql, dbpc);
                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes the child rows whose ParentGuid is this body's Guid. The body row itself is
        /// kept.
        /// </summary>
        public int DocumentBodyDeleteByParentGuid(DocumentBodyBE documentBody, string dataTable)
        {
            var dbpc = new IDbDataParameter[1];
            dbpc[0] = this._currentDb.CreateParameter("@p_parentGuid", documentBody.Guid);

            var cmdSql = "Delete from " + dataTable + "    Where        ParentGuid = @p_parentGuid;";
            try
            {
                var result = this._currentDb.ExecuteCommand(cmdSql, dbpc);
                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Without a filter the row is found by Id. With a filter, documentBodyId is ignored and
        /// the row must match item key, description, price, discount and zone. Returns null when no
        /// row comes back.
        /// </summary>
        public DocumentBodyBE DocumentBodySelect(int documentBodyId, string dataTable, DocumentBodyBE bodyFilter = null)
        {
            IDbDataParameter[] dbpc;
            if (bodyFilter != null)
            {
                // The array size must equal the number of parameters in the chosen where clause:
                // five for the filter and one for the Id.
                dbpc = new IDbDataParameter[5];
            }
            else
                dbpc = new IDbDataParameter[1];

            // <<WHERE>> is replaced below. The ifnull calls default SortKey, the holding taxes and
            // Commission to 0 and CurrencyId to 1, so null columns do not reach the row mapper.
            var cmdSql = "Select         Id, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId,CreationDate, CloseUserId, CloseDate    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, HeaderDiscountAmount, Total, PaymentType    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation, Observation, IsOffer, ifnull(SortKey,0) as SortKey     , ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(CurrencyId, 1) as CurrencyId, CurrencyRate    , PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId     , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate     , ifnull(Commission,0) as Commission     , StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, TaxAmount, SecondTaxAmount,SecondTaxId, SecondTaxValue, Measure1, Measure2, Measure3     From " + dataTable + "        <<WHERE>> ;";

            try
            {
                if (bodyFilter == null)
                {
                    cmdSql = cmdSql.Replace("<<WHERE>>", "    Where Id = @p_id");
                    dbpc[0] = this._currentDb.CreateParameter("@p_id", documentBodyId);
                }
                else
                {
                    // caso seja outro criterio
                    dbpc[0] = this._currentDb.CreateParameter("@p_itemKeyId", bodyFilter.ItemKeyId);
                    dbpc[1] = this._currentDb.CreateParameter("@p_itemDescription", bodyFilter.ItemDescription);
                    dbpc[2] = this._currentDb.CreateParameter("@p_retailPrice", bodyFilter.RetailPrice);
                    dbpc[3] = this._currentDb.CreateParameter("@p_discount", bodyFilter.Discount);
                    dbpc[4] = this._currentDb.CreateParameter("@p_saleZoneAreaObjectId", bodyFilter.SaleZoneAreaObjectId);
                    cmdSql = cmdSql.Replace("<<WHERE>>", " where ItemKeyId = @p_itemKeyId and ItemDescription = @p_itemDescription and RetailPrice = @p_retailPrice and Discount = @p_discount and SaleZoneAreaObjectId = @p_saleZoneAreaObjectId");
                }


                var result = this._currentDb.GetDataRow(cmdSql, dbpc);

                if (result == null)
                {
                    return null;
                }

                return GetDocumentBodyFromDataRow(result);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Uses the same column list as the Id overload, with the table put into
        /// &lt;&lt;TABLE&gt;&gt; and a match on Guid. Returns null when there is no row.
        /// </summary>
        public DocumentBodyBE DocumentBodySelect(Guid documentBodyGuid, string table)
        {
            var cmdSql = "Select         Id, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId,CreationDate, CloseUserId, CloseDate    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, HeaderDiscountAmount, Total, PaymentType    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation, Observation, IsOffer, ifnull(SortKey,0) as SortKey     , ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(CurrencyId, 1) as CurrencyId, CurrencyRate    , PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId     , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate     , ifnull(Commission,0) as Commission     , StockFlow, StockBehavior, LastCostPrice, AverageCostPrice,TaxAmount,SecondTaxAmount, SecondTaxId, SecondTaxValue, Measure1, Measure2, Measure3      From <<TABLE>> WHERE Guid=@p_guid;";

            try
            {
                cmdSql = cmdSql.Replace("<<TABLE>>", table);
                var dbpc = new IDbDataParameter[] { this._currentDb.CreateParameter("@p_guid", documentBodyGuid) };

                var result = this._currentDb.GetDataRow(cmdSql, dbpc);
                if (result == null)
                {
                    return null;
                }

                return GetDocumentBodyFromDataRow(result);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<DocumentBodyBE> GetAllDocumentBody(string dataTable, int boardNumber = 0, DocumentSelectionCriteria criteria = null)
        {
            try
            {
                // With no criteria there is no condition, and every row in the table is read.
                var where = criteria == null ? "" : GetBodiesConditions(criteria);

                // A non-zero boardNumber adds a zone filter. For example, board 5 with no criteria
                // gives select * from T where SaleZoneAreaObjectId = 5 order by Id, while existing
                // conditions get "and" added. Rows are always ordered by Id.
                var dt = boardNumber == 0 ? this._currentDb.GetDataTable("select * from " + dataTable + where + " order by Id;") : this._currentDb.GetDataTable("select * from " + dataTable + (string.IsNullOrEmpty(where) ? " where " : where + " and ") + " SaleZoneAreaObjectId = " + boardNumber + " order by Id;");
                var result = new List<DocumentBodyBE>();

                // A null table gives an empty list, while an exception is logged and gives null,
                // so callers must handle both.
                if (dt == null)
                {
                    return result;
                }

                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    var bodyFromDataRow = GetDocumentBodyFromDataRow(dt.Rows[i]);
                    ItemBE item;

                    // Attributes are queried once per row, and only for items that are in the
                    // cache and have attributes. An empty result leaves AttributesInfo unset.
                    if (GlobalVars.GlobalDictionaryItems.TryGetValue(bodyFromDataRow.ItemKeyId, out item))
                        if (item.AttributeInfo.HasAttributes)
                        {
                            var attributes = GetDetailAttributes(bodyFromDataRow.Guid);
                            if (attributes != null && attributes.Count > 0)
                            {
                                bodyFromDataRow.AttributesInfo = new ItemDocAttributeInfo { Attributes = attributes };
                            }
                        }

                    ItemBatch batch;
                    // Batch and serial numbers come from the global caches keyed by the body Guid,
                    // not from the database.
                    if (GlobalVars.GlobalDictionaryItemBatchs.TryGetValue(bodyFromDataRow.Guid, out batch))
                        bodyFromDataRow.ItemBatch = batch;

                    List<ItemSerialNumber> serial;
                    if (GlobalVars.GlobalDictionaryItemSerialNumbers.TryGetValue(bodyFromDataRow.Guid, out serial))
                        bodyFromDataRow.ListItemSerialNumber = serial;

                    result.Add(bodyFromDataRow);
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Joins each body to its document type and orders by CreationDate. Unlike
        /// GetAllDocumentBody, it attaches no attributes, batches or serial numbers. An exception
        /// is logged and returns null.
        /// </summary>
        public List<DocumentBodyBE> GetAllDayDocumentBody(string dataTable, DocumentSelectionCriteria criteria)
        {
            try
            {
                var cmd = "SELECT *  FROM " + dataTable + " Left Join XConfigDocumentsTypes on XConfigDocumentsTypes.Id = " + dataTable + ".DocumentTypeId " + GetBodiesConditions(criteria) +
                          " ORDER BY CreationDate;";

                var dt = this._currentDb.GetDataTable(cmd);
                var result = new List<DocumentBodyBE>();

                if (dt == null)
                {
                    return result;
                }

                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    var bodyFromDataRow = GetDocumentBodyFromDataRow(dt.Rows[i]);
                    result.Add(bodyFromDataRow);
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
    }
}
