/*
 * Moves order lines for tables (SaleZoneAreaObjectId) between a per-terminal scratch table
 * TmpDocumentsBodys{n}, the shared TmpDocumentsTables and final document body tables, all through
 * the one database object held in _currentDb. ENVIA reads the current terminal's scratch lines
 * beside their TmpDocumentsTables matches and printer settings, prunes non-positive scratch lines
 * and stamps a new order number. MoveBodiesToFinalTable copies a table's TmpDocumentsTables lines
 * into a document table and clears both scratch tables for it. GetHeaderAndBodysFromTable reads
 * lines back and sums header totals, and AdjustMatchDocumentBody spreads per-tax rounding
 * differences over stored lines. Most SQL is built by replacing <<TOKEN>> markers, with separate
 * SQLite and MySQL forms where their syntax differs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Both IEntityProvider interfaces are implemented only in name: their members throw
    /// NotSupportedException, and the work is done by the table-specific methods below. An instance
    /// keeps no per-call state besides the database and the two helper providers, but many methods
    /// read process-wide values from IniFile and GlobalVars, so their results depend on the
    /// terminal configuration and on the document being edited at the moment they are called.
    /// </summary>
    public class DocumentBodyProvider :
        IEntityProvider<DocumentBodyBE>,
		IEntityProvider<DocumentBodyBE, string>
    {
        /// <summary>
        /// Every query and command of an instance runs on this object; its DbType picks the MySQL
        /// forms in EscapeSqlLiteral, ENVIA and MoveBodiesToFinalTable, while
        /// AdjustMatchDocumentBody picks its form from IniFile.DbType instead.
        /// GetTotalForProductTypes is static and uses the database passed to it rather than this
        /// field.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Created once per instance over the same database; FillDetailBatches asks it for a line's
        /// batches only when the global batch cache has no entry for the line's Guid and the caller
        /// allows loading from the database.
        /// </summary>
        private ItemBatchProvider _itemBatchProvider;
        /// <summary>
        /// Created once per instance over the same database; FillDetailSerialNumber reads serial
        /// numbers through it only when the global serial-number cache has no entry for the line's
        /// Guid and database loading is allowed.
        /// </summary>
        private ItemSerialNumberProvider _itemSerialNumberProvider;

        /// <summary>
        /// Takes the database from Db.CurrentDatabase once, here; the helper providers are then
        /// built over that same object, so every query issued by this instance goes to it.
        /// </summary>
        public DocumentBodyProvider()
        {
            _currentDb = Db.CurrentDatabase;
            CreateItemBatchSerialAttributesProviders();
        }

        /// <summary>
        /// Same as the default constructor but with a database chosen by the caller. _currentDb
        /// must be assigned before CreateItemBatchSerialAttributesProviders runs, because both
        /// helper providers are handed that field.
        /// </summary>
        public DocumentBodyProvider(DbUniversal context)
        {
            _currentDb = context;
            CreateItemBatchSerialAttributesProviders();
        }

        /// <summary>
        /// Called from both constructors after _currentDb is set. The false passed to
        /// ItemBatchProvider is forwarded unchanged; its meaning lies in that class.
        /// </summary>
        private void CreateItemBatchSerialAttributesProviders()
        {
            _itemBatchProvider = new ItemBatchProvider(_currentDb, false);
            _itemSerialNumberProvider = new ItemSerialNumberProvider(_currentDb);
        }

        /// <summary>
        /// Prepares text for placement between single quotes in hand-built SQL: every quote is
        /// doubled, and on MySQL, where a backslash starts an escape inside string literals, each
        /// backslash is doubled first. Example: abc'd\e becomes abc''d\\e on MySQL and abc''d\e
        /// elsewhere. Null comes back as null, and string.Replace with a null replacement removes
        /// the marker, so a null entity key ends up as the empty literal ''.
        /// </summary>
        private string EscapeSqlLiteral(string value)
        {
            if (value == null)
            {
                return null;
            }

            if (_currentDb.DbType == (int)DatabaseType.MySql)
            {
                value = value.Replace("\\", "\\\\");
            }

            return value.Replace("'", "''");
        }

        /// <summary>
        /// The terminal number is formatted straight into the table name, so terminal 3 reads
        /// TmpDocumentsBodys3. Any row flagged Deleted, or with zero or negative quantity, counts,
        /// and no board filter is applied, so lines of every table on that terminal are considered.
        /// The answer is simply whether GetDataRow hands back a row.
        /// </summary>
        public bool PendingTemporaryDeletionsExist(int terminal)
        {
            string query = String.Format("SELECT Id FROM TmpDocumentsBodys{0} WHERE Deleted = 1 or quantity <= 0;", terminal);
            return _currentDb.GetDataRow(query) != null;

        }
        /// <summary>
        /// Removes only Complement-type lines of one table that share the given SortKey, and only
        /// from TmpDocumentsTables; the terminal scratch table is left alone. The enum's integer
        /// value is concatenated into the text while table and key are parameters. Unlike the other
        /// delete methods here, a failure is logged and reported as false instead of being
        /// rethrown.
        /// </summary>
        public bool DeleteTableComplementsWithSortKey(int tableNumber, int sortKey)
        {
            try
            {
                DbParameter[] Params = new DbParameter[2];
                Params[0] = _currentDb.CreateParameter("@TableNumber", tableNumber);
                Params[1] = _currentDb.CreateParameter("@SortKey", sortKey);
                _currentDb.ExecuteCommand("DELETE FROM TmpDocumentsTables " +
                    "WHERE SaleZoneAreaObjectId = @TableNumber " +
                    "AND SortKey = @SortKey " +
                    "AND ItemType = " + Convert.ToInt32(ItemType.Complement) + ";", Params);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Clears a table from both the shared TmpDocumentsTables and the terminal's scratch table,
        /// reusing one parameter array for both commands. They run as separate commands in that
        /// order, so if the second throws the first has already taken effect; the exception is
        /// logged and rethrown, so a true result means both ran.
        /// </summary>
        public bool DeleteTableLines(int tableNumber, int terminal)
        {
            try
            {
                DbParameter[] Params = new DbParameter[1];
                Params[0] = _currentDb.CreateParameter("@TableNumber", tableNumber);
                _currentDb.ExecuteCommand("DELETE FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = @TableNumber;", Params);
                _currentDb.ExecuteCommand(string.Format("DELETE FROM TmpDocumentsBodys{0} WHERE SaleZoneAreaObjectId = @TableNumber;", terminal), Params);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
		
		/// <summary>
		/// Deletes the table's lines of one ItemType from TmpDocumentsTables only; lines of that
		/// type still waiting in a TmpDocumentsBodys{n} table are untouched. The enum is passed as
		/// its integer value. Errors are logged and rethrown, so false is never returned.
		/// </summary>
		public bool DeleteTableLinesForProductType(int tableNumber, ItemType itemType)
        {
        	try
            {
                DbParameter[] Params = new DbParameter[2];
                Params[0] = _currentDb.CreateParameter("@TableNumber", tableNumber);
                Params[1] = _currentDb.CreateParameter("@ItemType", (int)itemType);
                _currentDb.ExecuteCommand("DELETE FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = @TableNumber AND ItemType = @ItemType;", Params);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
        
        /// <summary>
        /// Removes every line of one item from a table in both TmpDocumentsTables and the given
        /// terminal's scratch table, matching the item key exactly. The same two parameters serve
        /// both commands; the first delete stays applied if the second throws, and the exception is
        /// logged and rethrown.
        /// </summary>
        public bool DeleteTableLinesForProduct(int tableNumber, int terminal, string itemKeyId)
        {
            try
            {
                DbParameter[] Params = new DbParameter[2];
                Params[0] = _currentDb.CreateParameter("@TableNumber", tableNumber);
                Params[1] = _currentDb.CreateParameter("@ItemKeyId", itemKeyId);
                _currentDb.ExecuteCommand(@"DELETE FROM TmpDocumentsTables
                                          WHERE SaleZoneAreaObjectId = @TableNumber AND ItemKeyId = @ItemKeyId;", Params);
                _currentDb.ExecuteCommand(string.Format("DELETE FROM TmpDocumentsBodys{0} WHERE SaleZoneAreaObjectId = @TableNumber AND ItemKeyId = @ItemKeyId;", terminal), Params);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Reports whether TmpDocumentsTables holds at least one line of the given type for the
        /// table, judged by GetDataRow returning a row for the SELECT 1 probe; scratch lines in
        /// TmpDocumentsBodys{n} are not looked at. Database errors are logged and rethrown rather
        /// than read as false.
        /// </summary>
        public bool TableHasLinesForProductType(int tableNumber, ItemType itemType)
        {
            string query = @"SELECT 1 
FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = @TableNumber AND ItemType = @ItemType;";

            DbParameter[] Params = new DbParameter[2];
            Params[0] = _currentDb.CreateParameter("@TableNumber", tableNumber);
            Params[1] = _currentDb.CreateParameter("@ItemType", (int)itemType);

            try
            {
                return _currentDb.GetDataRow(query, Params) != null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Get, GetAll, Delete, Save and Fill exist only to satisfy the IEntityProvider interfaces
        /// and all throw NotSupportedException, so code holding this class through those interfaces
        /// must not call them.
        /// </summary>
        public DocumentBodyBE Get(string KeyId)
        {
            throw new NotSupportedException();
        }

        public List<DocumentBodyBE> GetAll()
        {
            throw new NotSupportedException();
        }

        public bool Delete(DocumentBodyBE Entity)
        {
            throw new NotSupportedException();
        }

        public bool Save(DocumentBodyBE Entity, bool isNew)
        {
            throw new NotSupportedException();
        }

        public void Fill(DocumentBodyBE Entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads one table's lines, or one document's lines, from the table named by documentsTable
        /// and sorts each row into three outputs: cash-in and cash-out rows go to
        /// listCashMovements, rows passing IsValidBody with the bypass go to bodysToPrintInKitchen,
        /// and every other non-ComplementScreen row goes to docBodys. docHeader is replaced by a
        /// new header whose totals are summed from valid rows, and the lines in docBodys then get
        /// their attributes, batches and serial numbers filled in.
        /// </summary>
        public void GetHeaderAndBodysFromTable(int table, int documentTypeId, int serieId, ref DocumentHeaderBE docHeader, out List<DocumentBodyBE> docBodys, string documentsTable, List<DocumentBodyBE> listCashMovements, List<DocumentBodyBE> bodysToPrintInKitchen)
        {
            DbDataReader reader = null;
            try
            {
                // The query is built before docHeader is replaced because, for document tables, it
                // filters on the incoming header's Number; for TmpDocumentsTables it filters on
                // table instead and ignores the header.
                string query = GetQueryForGetHeaderAndBodysFromTable(table, documentTypeId, serieId, docHeader, documentsTable);
                reader = _currentDb.GetDataReader(query);
                docBodys = new List<DocumentBodyBE>();
                // A fresh header means totals start at zero, and every field the caller had set on
                // the old header, Number included, is absent from what is handed back.
                docHeader = new DocumentHeaderBE();

                // Only the local reference changes here; a caller that passed null still holds
                // null and never receives the rows collected into this list. The same holds for
                // bodysToPrintInKitchen below.
                if (listCashMovements == null)
                {
                    listCashMovements = new List<DocumentBodyBE>();
                }

                if (bodysToPrintInKitchen == null)
                {
                    bodysToPrintInKitchen = new List<DocumentBodyBE>();
                }

                while (reader.Read())
                {
                    DocumentBodyBE documentBody = GetFromDataReader(reader);

                    // Cash movements bypass IsValidBody, the header totals, the kitchen list and
                    // docBodys entirely; they are collected only in listCashMovements.
                    if (documentBody.ItemType == (int)ItemType.CashIn || documentBody.ItemType == (int)ItemType.CashOut)
                    {
                        listCashMovements.Add(documentBody);
                    }
                    else
                    {
                        // IsValidBody without the bypass also rejects ComplementScreen rows, so
                        // they never count toward header totals even though they can still reach
                        // the kitchen list.
                        if (IsValidBody(documentBody))
                        {
                            docHeader.Total += documentBody.TotalAmount;
                            docHeader.TotalTaxes += documentBody.TotalTaxes;
                            docHeader.TotalIncome += documentBody.TotalIncome;
                            docHeader.TotalDiscounts += documentBody.TotalDiscounts;
                            // DiscountValue is overwritten by each valid row, so the header ends
                            // with the last qualifying row's value; ShipmentCosts rows and rows of
                            // type 23 do not overwrite it. Example: valid rows with 5, then 10,
                            // then a ShipmentCosts row with 0 leave DiscountValue at 10.
                            // DiscountPercent1 is re-copied from it after every row, and
                            // PaymentDivisionDiscount likewise keeps the last valid row's value.
                            if (documentBody.ItemType != (int)ItemType.ShipmentCosts && documentBody.ItemType != 23)
                            {
                                docHeader.DiscountValue = documentBody.DiscountValue;
                            }

                            docHeader.PaymentDivisionDiscount = documentBody.PaymentDivisionDiscount;
                            docHeader.DiscountPercent1 = docHeader.DiscountValue;
                            docHeader.TotalNetAmount += documentBody.TotalNetAmount;
                            docHeader.TotalTaxAmount += documentBody.TotalTaxAmount;

                            // The first valid row with a non-zero currency fixes the header's
                            // currency and rate; later rows never change them. The query turns a
                            // null CurrencyId into 1, so such a row is taken as currency 1 rather
                            // than skipped.
                            if (docHeader.CurrencyId == 0 && documentBody.CurrencyId != 0)
                            {
                                docHeader.CurrencyId = documentBody.CurrencyId;
                                docHeader.CurrencyRate = documentBody.CurrencyRate;
                            }
                        }

                        // Here ComplementScreen rows are allowed, and the Exists check on Id keeps
                        // a row out if the caller's list already holds one with the same Id, so
                        // repeated calls with the same list do not duplicate kitchen lines.
                        if (IsValidBody(documentBody, true) && !bodysToPrintInKitchen.Exists(x => x.Id == documentBody.Id))
                        {
                            bodysToPrintInKitchen.Add(documentBody);
                        }

                        // ComplementScreen rows are kept out of docBodys, so they get none of the
                        // attribute, batch or serial lookups below.
                        if (documentBody.ItemType != (int)ItemType.ComplementScreen)
                        {
                            docBodys.Add(documentBody);
                        }
                    }
                }

                // The reader is closed before the per-line lookups because those can issue their
                // own queries on the same database, and the loop above has finished with the rows.
                reader.Close();

                // Only for the final, cancelled and suspended body tables may batches and serial
                // numbers be loaded from the database when the global caches lack the line. The
                // name is trimmed and upper-cased first, so " documentsbodys " also qualifies; for
                // TmpDocumentsTables only the caches are used.
                var bypassComplementScreenValidation = documentsTable.ToUpper().Trim() == "DOCUMENTSBODYS"
                                                       || documentsTable.ToUpper().Trim() == "DOCBODYSCANCELED"
                                                       || documentsTable.ToUpper().Trim() == "SUSPENDEDDOCUMENTSBODYS";

                // The three lookups write different properties (AttributesInfo, ItemBatch,
                // ListItemSerialNumber), and each first checks its own license module, so a line
                // may end up with any combination of them filled.
                foreach (DocumentBodyBE documentBody in docBodys)
                {
                    FillDetailAttributes(documentBody);
                    FillDetailBatches(documentBody, bypassComplementScreenValidation);
                    FillDetailSerialNumber(documentBody, bypassComplementScreenValidation);
                }
            }
            catch (Exception ex)
            {
                // Failure is not rethrown: both outputs become null after logging, so callers must
                // check docHeader or docBodys for null to detect it.
                docHeader = null;
                docBodys = null;
                Log.Write(ex);
            }
            finally
            {
                // Dispose also runs when the query or a row read throws before the explicit Close
                // above.
                if (reader != null) reader.Dispose();
            }
        }

        /// <summary>
        /// A row counts toward header totals only when its ItemKeyId is in GlobalDictionaryItems
        /// and that item is not an informative eco tax. Rows not of holdingLabelProductType are
        /// rejected if any of quantity, retail price, income, taxes, discounts or total is
        /// negative: quantity -1 on an ordinary line returns false, while the same on a type 15
        /// line passes. Item key 9017 is always rejected, and ComplementScreen rows are rejected
        /// unless the bypass flag is set.
        /// </summary>
        private bool IsValidBody(DocumentBodyBE documentBody, bool bypassComplementScreenValidation = false)
        {
            if (!GlobalVars.GlobalDictionaryItems.TryGetValue(documentBody.ItemKeyId, out var currentItem) ||
                (currentItem.IsInformativeEcoTax()))
            {
                return false;
            }

            const int holdingLabelProductType = 15;

            if (documentBody.ItemType != holdingLabelProductType)
            {
                if (documentBody.Quantity < 0 || documentBody.RetailPrice < 0 || documentBody.TotalIncome < 0 ||
                    documentBody.TotalTaxes < 0 || documentBody.TotalDiscounts < 0 || documentBody.Total < 0)
                {
                    return false;
                }
            }

            if (documentBody.ItemKeyId == "9017" || (documentBody.ItemType == (int)ItemType.ComplementScreen && !bypassComplementScreenValidation))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing unless the ItemSerialNumber license module is active. The global cache,
        /// keyed by the line's Guid, wins when it has an entry; a null or empty cache falls through
        /// the null-conditional Count test to the database branch, which runs only when
        /// loadFromDatabaseIfNeeded is true. When neither applies, ListItemSerialNumber keeps
        /// whatever the entity already held.
        /// </summary>
        private void FillDetailSerialNumber(DocumentBodyBE documentBody, bool loadFromDatabaseIfNeeded)
        {
            if (SolroMex.IsModuleActive(LicenseModules.ItemSerialNumber))
            {
                if (GlobalVars.GlobalDictionaryItemSerialNumbers?.Count > 0 &&
                    GlobalVars.GlobalDictionaryItemSerialNumbers.TryGetValue(documentBody.Guid, out var itemSerialNumber))
                {
                    documentBody.ListItemSerialNumber = itemSerialNumber;
                }
                else if (loadFromDatabaseIfNeeded)
                {
                    documentBody.ListItemSerialNumber = _itemSerialNumberProvider.GetAll(documentBody.Guid);
                }
            }
        }

        /// <summary>
        /// Mirrors FillDetailSerialNumber for batches under the ItemBatch module. From the database
        /// only the first batch returned is kept, and an empty list leaves ItemBatch unchanged, so
        /// a line carries at most one batch. The line's Guid is passed to GetDetailBatches as text,
        /// while the cache is keyed by the Guid itself.
        /// </summary>
        private void FillDetailBatches(DocumentBodyBE documentBody, bool loadFromDatabaseIfNeeded)
        {
            if (SolroMex.IsModuleActive(LicenseModules.ItemBatch))
            {
                if (GlobalVars.GlobalDictionaryItemBatchs?.Count > 0 &&
                    GlobalVars.GlobalDictionaryItemBatchs.TryGetValue(documentBody.Guid, out var itemBatch))
                {
                    documentBody.ItemBatch = itemBatch;
                }
                else if (loadFromDatabaseIfNeeded)
                {
                    List<ItemBatch> itemList = _itemBatchProvider.GetDetailBatches(documentBody.Guid.ToString());
                    if (itemList.Count > 0)
                    {
                        documentBody.ItemBatch = itemList[0];
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when the ItemAttributes module is active and the line's item is known and
        /// flagged HasAttributes. A new SalesDocumentProvider over the same database is created for
        /// each qualifying line, so attribute queries are issued line by line. AttributesInfo is
        /// set only when the query returns a non-empty list; otherwise it is left as it was read.
        /// </summary>
        private void FillDetailAttributes(DocumentBodyBE documentBody)
        {
            if (SolroMex.IsModuleActive(LicenseModules.ItemAttributes) &&
                GlobalVars.GlobalDictionaryItems.TryGetValue(documentBody.ItemKeyId, out var currentItem) &&
                currentItem.AttributeInfo.HasAttributes)
            {
                SalesDocumentProvider currentSalesDocumentProvider = new SalesDocumentProvider(_currentDb);
                List<ItemAttributeElement> detailsList = currentSalesDocumentProvider.GetDetailAttributes(documentBody.Guid);

                if (detailsList != null && detailsList.Count > 0)
                {
                    documentBody.AttributesInfo = new ItemDocAttributeInfo
                    {
                        Attributes = currentSalesDocumentProvider.GetDetailAttributes(documentBody.Guid)
                    };
                }
            }
        }

        /// <summary>
        /// Builds the SELECT used by GetHeaderAndBodysFromTable. documentsTable is inserted as the
        /// source table name and every value is formatted into the text. Any source other than
        /// TmpDocumentsTables, compared trimmed and case-insensitively, is filtered by document
        /// type, serie and the header's Number; TmpDocumentsTables is filtered by table number
        /// only. The result's DocumentTypeId and SerieId are the arguments as literals, not the
        /// stored values.
        /// </summary>
        private string GetQueryForGetHeaderAndBodysFromTable(int tableNumber, int documentTypeId, int serieId, DocumentHeaderBE docHeader, string documentsTable)
        {
            string whereClause;
            if (documentsTable.ToUpper().Trim() != "TMPDOCUMENTSTABLES")
            {
                whereClause = string.Format("tmpDocTable.DocumentTypeId={0} AND tmpDocTable.SerieId={1} AND tmpDocTable.Number={2}",
                    documentTypeId, serieId, docHeader.Number);
            }
            else
            {
                whereClause = string.Format("SaleZoneAreaObjectId = {0}", tableNumber);
            }
            string orderBy;
            // In SortKeyOrderEntryDate mode lines order by Abs(SortLevel), then by the group's
            // OrdersPrintingOrder, with levels outside 0..1 forced to 999999 and a missing group
            // order to 999998, then ItemType 0 after all other types, then description and Id.
            // Example: a level -2 line sorts among level 2 lines and its group order is ignored.
            if (IniFile.TerminalConfiguration.DocumentSortMode == (int)DocumentSortMenuButtonMode.SortKeyOrderEntryDate)
            {
                orderBy = @"Abs(tmpDocTable.SortLevel), case when tmpDocTable.SortLevel > 1 or tmpDocTable.SortLevel < 0 then 999999 
                        else case when IGroups.OrdersPrintingOrder is null then 999998 
                        else IGroups.OrdersPrintingOrder end end,
                        case when tmpDocTable.ItemType = 0 then 999999 else 0 end, tmpDocTable.ItemDescription, tmpdoctable.id";
            }
            else
            {
                // Otherwise lines whose SortLevel is below 0 or above 1 come first, ordered by
                // Abs(SortLevel), and all level 0 and 1 lines share 999999999 and follow; ties go
                // by SortKey, ItemType descending, then Id. Example: levels 3, 0 and -2 sort as
                // -2, 3, 0.
                orderBy = @"case when tmpdoctable.sortlevel < 0 or tmpdoctable.sortlevel > 1 then Abs(tmpdoctable.sortlevel) else 999999999 end,
		                tmpdoctable.sortkey,
		                tmpdoctable.itemtype desc,
		                tmpdoctable.id";
            }

            // Adding 0.000000 inside each SUM makes the total a decimal figure even when the
            // column holds whole numbers. Because tmpDocTable.Id is one of the GROUP BY keys, rows
            // with different Id never merge, so each sum covers only the rows sharing one Id. Null
            // CurrencyId becomes 1, null SortKey 0, and a group without a positive
            // DocumentsPrintingOrder gets PrintItemOrder 999999999.
            return string.Format(@"SELECT tmpDocTable.Id,
                                tmpDocTable.Session, 
                                tmpDocTable.Shift, 
                                tmpDocTable.SaleZoneAreaObjectId, 
                                {0} as DocumentTypeId,
                                {1} as SerieId, 
                                tmpDocTable.Terminal, 
                                tmpDocTable.NumDocCX, 
                                tmpDocTable.Number, 
                                Min(tmpDocTable.OrderNumber) as OrderNumber, 
                                tmpDocTable.SessionDate, 
                                tmpDocTable.CreationUserId, 
                                tmpDocTable.CreationDate, 
                                tmpDocTable.CloseUserId, 
                                tmpDocTable.CloseDate, 
                                tmpDocTable.SortNumber, 
                                tmpDocTable.SortLevel, 
                                tmpDocTable.EntityKeyId, 
                                tmpDocTable.ItemKeyId, 
                                tmpDocTable.ItemGroupId, 
                                tmpDocTable.ItemDescription, 
                                tmpDocTable.ItemType, 
                                sum(tmpDocTable.Quantity + 0.000000) as Quantity, 
                                tmpDocTable.RetailPrice, 
                                tmpDocTable.TaxId, 
                                tmpDocTable.TaxValue, 
                                tmpDocTable.Discount, 
                                tmpDocTable.DiscountValue, 
                                sum(tmpDocTable.TotalIncome + 0.000000) as TotalIncome, 
                                sum(tmpDocTable.TotalTaxes + 0.000000) as TotalTaxes, 
                                sum(tmpDocTable.TotalDiscounts + 0.000000) as TotalDiscounts, 
                                sum(tmpDocTable.Total + 0.000000) as Total, 
                                tmpDocTable.PaymentType, 
                                tmpDocTable.Deleted, 
                                tmpDocTable.DeletedDate, 
                                tmpDocTable.Bar,
                                tmpDocTable.IdShop,
                                tmpDocTable.ReasonsCancellation,
                                tmpDocTable.Observation,
                                tmpDocTable.IsOffer,
                                case when IGroups.DocumentsPrintingOrder > 0 
                        		    then  IGroups.DocumentsPrintingOrder 
                        		    else 999999999 
                                end AS PrintItemOrder, 
                                ifnull(XConfigTaxes.DocumentDescription,'') as TaxDocDescription, 
                                ifnull(tmpDocTable.SortKey,0) as SortKey, 
                                ifnull(tmpDocTable.HoldingTaxValue,0) as HoldingTaxValue, 
                                ifnull(tmpDocTable.TotalHoldingTaxes,0) as TotalHoldingTaxes, 
                                ifnull(tmpDocTable.CurrencyId, 1) as CurrencyId, 
                                tmpDocTable.CurrencyRate, 
                                ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescription, 
                                ifnull(XConfigItemsUnits.ShortName,'') as ItemUnit,
                                tmpDocTable.PaymentDivisionDiscount as PaymentDivisionDiscount, 
                                sum(tmpDocTable.ServiceTaxValue + 0.000000) as ServiceTaxValue, 
                                tmpDocTable.ServiceTaxUserId as ServiceTaxUserId, 
                                tmpDocTable.DocumentGuid as DocumentGuid, 
                                tmpDocTable.Guid as Guid, 
                                tmpDocTable.ParentGuid as ParentGuid, 
                                tmpDocTable.NetPrice as NetPrice, 
                                tmpDocTable.OriginWarehouse as OriginWarehouse, 
                                tmpDocTable.DestinationWarehouse as DestinationWarehouse, 
                                tmpDocTable.DiscountPercent1 as DiscountPercent1, 
                                tmpDocTable.DiscountPercent2 as DiscountPercent2, 
                                tmpDocTable.DiscountPercent3 as DiscountPercent3, 
                                sum(tmpDocTable.TotalNetAmount + 0.000000) as TotalNetAmount, 
                                sum(tmpDocTable.TotalTaxAmount + 0.000000) as TotalTaxAmount, 
                                sum(tmpDocTable.TotalAmount + 0.000000) as TotalAmount, 
                                tmpDocTable.TaxPointDate as TaxPointDate, 
                                sum(tmpDocTable.HeaderDiscountAmount + 0.000000) as HeaderDiscountamount, 
                                sum(tmpDocTable.Commission) as Commission, 
                                tmpDocTable.StockFlow as StockFlow, 
                                tmpDocTable.StockBehavior as StockBehavior, 
                                tmpDocTable.LastCostPrice as LastCostPrice, 
                                tmpDocTable.AverageCostPrice as AverageCostPrice, 
                                tmpDocTable.TaxAmount, 
                                tmpDocTable.SecondTaxAmount, 
                                tmpDocTable.SecondTaxId, 
                                tmpDocTable.SecondTaxValue, 
                                tmpDocTable.Measure1, 
                                tmpDocTable.Measure2, 
                                tmpDocTable.Measure3 
                            FROM {2} AS tmpDocTable 
                                LEFT JOIN ItemsGroups AS IGroups 
                                        ON tmpDocTable.ItemGroupId = IGroups.Id 
                                LEFT JOIN XConfigTaxes 
                                        ON XConfigTaxes.Id = tmpDocTable.TaxId 
                                LEFT JOIN Items on 
                                        Items.KeyId = tmpDocTable.ItemKeyId 
                                LEFT JOIN XConfigItemsUnits on 
                                        Items.UnitOfSale = XConfigItemsUnits.Id 
                            WHERE 
                                {3}
                            GROUP BY
                                tmpDocTable.Id, tmpDocTable.SortLevel, ItemKeyId, tmpDocTable.ItemDescription, tmpDocTable.RetailPrice, tmpDocTable.Discount, tmpDocTable.DiscountValue, ifnull(tmpDocTable.Bar,0), tmpDocTable.TaxId, tmpDocTable.TaxValue 
                            ORDER BY {4};",
                documentTypeId,
                serieId,
                documentsTable,
				whereClause,
				orderBy);            
        }

        /// <summary>
        /// Returns, for one board (SaleZoneAreaObjectId), the current terminal's scratch lines each
        /// paired with the TmpDocumentsTables line having the same item, SortKey and board (columns
        /// prefixed ex), plus per-line printer flags from the item, the board configuration and the
        /// creating user. After a successful read it deletes spent scratch lines and, when rows
        /// came back, takes the next order counter, stores it on xconf and writes it into every
        /// row. Failures are logged and give an empty DataTable.
        /// </summary>
        public DataTable ENVIA(int boardNumber, int userId, string entityKeyId, ref XConfigBE xconf, int terminal)
        {
            // In this SQLite form PaymentType is always 1, CreationDate uses the session date,
            // ItemsGroups is reached through the item's GroupId, and constants are not cast.
            // Quantity is returned twice, as Quantity and newQuantity, and Deleted is forced to 0
            // while newDeleted carries the scratch line's flag; DeletedDate gets the session date
            // only for flagged lines. The del columns come back null and HasDeleted 0, so the
            // result has those columns without values.
            string query = @"select 
				 TmpDocumentsBodys<<TERMINAL>>.Id as CurrentId, 
                0 as newId, 
                <<SESSIONNUMBER>> as Session, 
                <<SHIFT>> as Shift, 
                <<SALEZONEAREAOBJECTID>> as SaleZoneAreaObjectId, 
                1 as SerieId, 
                <<TERMINAL>> as Terminal, 
                1 as NumDocCX, 
                1 as Number, 
                TmpDocumentsBodys<<TERMINAL>>.OrderNumber as OrderNumber, 
                datetime('<<SESSIONDATE>>') as SessionDate, 
                TmpDocumentsBodys<<TERMINAL>>.CreationUserId as CreationUserId,
				TmpDocumentsBodys<<TERMINAL>>.Guid as Guid,
				TmpDocumentsBodys<<TERMINAL>>.TaxPointDate as TaxPointDate,
                datetime('<<SESSIONDATE>>') as CreationDate, 
                1 as SortNumber, 
                TmpDocumentsBodys<<TERMINAL>>.SortLevel as SortLevel, 
                '<<ENTITYKEYID>>' as EntityKeyId, 
                TmpDocumentsBodys<<TERMINAL>>.ItemKeyId, 
                TmpDocumentsBodys<<TERMINAL>>.ItemGroupId, 
                TmpDocumentsBodys<<TERMINAL>>.ItemDescription, 
                TmpDocumentsBodys<<TERMINAL>>.ItemType, 
                TmpDocumentsBodys<<TERMINAL>>.TaxId, 
                TmpDocumentsBodys<<TERMINAL>>.TaxValue, 
                TmpDocumentsBodys<<TERMINAL>>.TaxAmount, 
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxAmount, 
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxId, 
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxValue, 
                TmpDocumentsBodys<<TERMINAL>>.Discount as Discount, 
                round(TmpDocumentsBodys<<TERMINAL>>.DiscountValue + 0.000000,6) as DiscountValue, 
                1 as PaymentType, 
                ifnull(TmpDocumentsBodys<<TERMINAL>>.CurrencyId, 1) as CurrencyId, 
                round(TmpDocumentsBodys<<TERMINAL>>.CurrencyRate,6) as CurrencyRate, 
				round(TmpDocumentsBodys<<TERMINAL>>.Quantity,6) as  Quantity, 
                round(TmpDocumentsBodys<<TERMINAL>>.Quantity,6) as newQuantity, 
                TmpDocumentsBodys<<TERMINAL>>.RetailPrice, 
                round(TmpDocumentsBodys<<TERMINAL>>.TotalIncome + 0.000000,6) as newTotalIncome, 
                round(TmpDocumentsBodys<<TERMINAL>>.TotalTaxes + 0.000000,6)  as newTotalTaxes, 
                round(TmpDocumentsBodys<<TERMINAL>>.TotalDiscounts + 0.000000,6) as newTotalDiscounts, 
                round(TmpDocumentsBodys<<TERMINAL>>.Total + 0.000000,6) as newTotal, 
                ifnull(TmpDocumentsBodys<<TERMINAL>>.Bar,0) as Bar, 
				ifnull(TmpDocumentsBodys<<TERMINAL>>.ReasonsCancellation,0) as ReasonsCancellation,
				ifnull(TmpDocumentsBodys<<TERMINAL>>.Observation,'') as Observation,
				ifnull(TmpDocumentsBodys<<TERMINAL>>.IsOffer,0) as IsOffer,
				cast(TmpDocumentsBodys<<TERMINAL>>.Deleted as bit) newDeleted, 
                cast(0 as bit) as Deleted, 
                case when cast(TmpDocumentsBodys<<TERMINAL>>.Deleted as bit) = 1 then 
                    datetime('<<SESSIONDATE>>') 
                else 
                    null 
                end as DeletedDate, 
                ifnull(TmpDocumentsBodys<<TERMINAL>>.SortKey,0) as SortKey, 
                TmpDocumentsBodys<<TERMINAL>>.ServiceTaxValue, 
                TmpDocumentsBodys<<TERMINAL>>.ServiceTaxUserId, 
                TmpDocumentsBodys<<TERMINAL>>.ParentGuid, 
                TmpDocumentsBodys<<TERMINAL>>.LastCostPrice, 
                TmpDocumentsBodys<<TERMINAL>>.AverageCostPrice, 
                TmpDocumentsTables.Id as exId, 
                ifnull(TmpDocumentsTables.CurrencyId, 1) as exCurrencyId, 
                round(TmpDocumentsTables.CurrencyRate,6) as exCurrencyRate, 
                round(TmpDocumentsTables.Quantity,6) as exQuantity, 
                round(TmpDocumentsTables.TotalIncome + 0.000000,6) as exTotalIncome, 
                round(TmpDocumentsTables.TotalTaxes  + 0.000000,6) as exTotalTaxes, 
                round(TmpDocumentsTables.TotalDiscounts + 0.000000,6) as exTotalDiscounts, 
                round(TmpDocumentsTables.Total + 0.000000,6) as exTotal, 
                cast(TmpDocumentsTables.Deleted as bit) exDeleted, 
				TmpDocumentsTables.CreationUserId as exCreationUserId, 
				TmpDocumentsTables.Guid as exGuid,
                TmpDocumentsTables.TaxPointDate as exTaxPointDate,
                TmpDocumentsTables.ParentGuid as exParentGuid,
                TmpDocumentsTables.CreationDate as exOrderEntryDate,
                null as delId, 
                null as delCurrencyId, 
                null as delCurrencyRate, 
                null as delQuantity, 
                null as delTotalIncome, 
                null as delTotalTaxes, 
                null as delTotalDiscounts, 
                null as delTotal, 
                null as delDeleted, 
                case when TmpDocumentsTables.Quantity is null or Items.GroupOnOrders = 0 and TmpDocumentsTables.SortKey <> TmpDocumentsBodys<<TERMINAL>>.SortKey then 
                 case when TmpDocumentsTables.SortKey = TmpDocumentsBodys<<TERMINAL>>.SortKey then
                  1
                  else
             	  0
                  end
             else 1 end as HasExistent,
                0 as HasDeleted,
                ifnull(Items.FollowItem,1) as FollowItem, 
                ifnull(Items.Printer1,0) as Printer1, 
                ifnull(Items.Printer2,0) as Printer2, 
                ifnull(Items.Printer3,0) as Printer3, 
                ifnull(Items.Printer4,0) as Printer4, 
                ifnull(Items.Printer5,0) as Printer5, 
                ifnull(Items.Printer6,0) as Printer6, 
                ifnull(Items.Printer7,0) as Printer7, 
                ifnull(Items.Printer8,0) as Printer8, 
                ifnull(Items.Printer9,0) as Printer9, 
                ifnull(Items.Printer10,0) as Printer10, 
                ifnull(Items.Printer11,0) as Printer11, 
                ifnull(Items.Printer12,0) as Printer12, 
                ifnull(Items.Printer13,0) as Printer13, 
                ifnull(Items.Printer14,0) as Printer14, 
                ifnull(Items.Printer15,0) as Printer15, 
                ifnull(Items.Printer16,0) as Printer16, 
                ifnull(Items.Printer17,0) as Printer17, 
                ifnull(Items.Printer18,0) as Printer18, 
                ifnull(Items.Printer19,0) as Printer19, 
                ifnull(Items.Printer20,0) as Printer20, 
                ifnull(szaoConfig.XPrinter1,0) as XTPrinter1, 
                ifnull(szaoConfig.XPrinter2,0) as XTPrinter2, 
                ifnull(szaoConfig.XPrinter3,0) as XTPrinter3, 
                ifnull(szaoConfig.XPrinter4,0) as XTPrinter4, 
                ifnull(szaoConfig.XPrinter5,0) as XTPrinter5, 
                ifnull(szaoConfig.XPrinter6,0) as XTPrinter6, 
                ifnull(szaoConfig.XPrinter7,0) as XTPrinter7, 
                ifnull(szaoConfig.XPrinter8,0) as XTPrinter8, 
                ifnull(szaoConfig.XPrinter9,0) as XTPrinter9, 
                ifnull(szaoConfig.XPrinter10,0) as XTPrinter10, 
                ifnull(szaoConfig.XPrinter11,0) as XTPrinter11, 
                ifnull(szaoConfig.XPrinter12,0) as XTPrinter12, 
                ifnull(szaoConfig.XPrinter13,0) as XTPrinter13, 
                ifnull(szaoConfig.XPrinter14,0) as XTPrinter14, 
                ifnull(szaoConfig.XPrinter15,0) as XTPrinter15, 
                ifnull(szaoConfig.XPrinter16,0) as XTPrinter16, 
                ifnull(szaoConfig.XPrinter17,0) as XTPrinter17, 
                ifnull(szaoConfig.XPrinter18,0) as XTPrinter18, 
                ifnull(szaoConfig.XPrinter19,0) as XTPrinter19, 
                ifnull(szaoConfig.XPrinter20,0) as XTPrinter20, 
                ifnull(Users.XPrinter1,0) as XUPrinter1, 
                ifnull(Users.XPrinter2,0) as XUPrinter2, 
                ifnull(Users.XPrinter3,0) as XUPrinter3, 
                ifnull(Users.XPrinter4,0) as XUPrinter4, 
                ifnull(Users.XPrinter5,0) as XUPrinter5, 
                ifnull(Users.XPrinter6,0) as XUPrinter6, 
                ifnull(Users.XPrinter7,0) as XUPrinter7, 
                ifnull(Users.XPrinter8,0) as XUPrinter8, 
                ifnull(Users.XPrinter9,0) as XUPrinter9, 
                ifnull(Users.XPrinter10,0) as XUPrinter10, 
                ifnull(Users.XPrinter11,0) as XUPrinter11, 
                ifnull(Users.XPrinter12,0) as XUPrinter12, 
                ifnull(Users.XPrinter13,0) as XUPrinter13, 
                ifnull(Users.XPrinter14,0) as XUPrinter14, 
                ifnull(Users.XPrinter15,0) as XUPrinter15, 
                ifnull(Users.XPrinter16,0) as XUPrinter16, 
                ifnull(Users.XPrinter17,0) as XUPrinter17, 
                ifnull(Users.XPrinter18,0) as XUPrinter18, 
                ifnull(Users.XPrinter19,0) as XUPrinter19, 
                ifnull(Users.XPrinter20,0) as XUPrinter20, 
                Items.GroupId, 
                ItemsGroups.Description as ItemGroupDescription, 
                ItemsGroups.DocumentsPrintingOrder, 
                ifnull(Items.GroupOnOrders,1) as GroupOnOrders, 
                ifnull(Items.LocalPrinting,0) as LocalPrinting, 
                ifnull(Items.GroupOnKitchen,1) as GroupOnKitchen,
                ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescriptionHolder,
                ifnull(XConfigItemsUnits.ShortName,'') as ItemUnitHolder,
                case when (Items.Commission > 0) then Items.Commission else
                case when (ItemsGroups.Commission > 0) then ItemsGroups.Commission else
                case when (Users.Commission > 0) then Users.Commission else 0 end end end as Commission,
                ifnull(Items.ShortName1,'') as ShortName1,
                ifnull(Items.ShortName2,'') as ShortName2,
                ifnull(Items.ShortName3,'') as ShortName3,
                ifnull(Items.ShortName4,'') as ShortName4,
                ifnull(Items.ShortName5,'') as ShortName5,
                Items.ProductionPrinter as ProductionPrinter,
                Items.PLU as PLU
                from TmpDocumentsBodys<<TERMINAL>>
                left join TmpDocumentsTables on
                    TmpDocumentsBodys<<TERMINAL>>.ItemKeyId = TmpDocumentsTables.ItemKeyId and
                    TmpDocumentsBodys<<TERMINAL>>.SortKey = TmpDocumentsTables.SortKey and
                    TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = TmpDocumentsTables.SaleZoneAreaObjectId 
				left join Items on 
					 TmpDocumentsBodys<<TERMINAL>>.ItemKeyId = Items.KeyId
                left join XConfigSaleZonesAreaObjectsConfig szaoConfig on
                     <<SALEZONEAREAOBJECTID>> = szaoConfig.Id 
				left join Users on 
					TmpDocumentsBodys<<TERMINAL>>.CreationUserId = Users.Id 
				left join ItemsGroups on 
					 Items.GroupId = ItemsGroups.Id
                left join XConfigItemsUnits on
                    Items.UnitOfSale = XConfigItemsUnits.Id 
				Where TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = <<SALEZONEAREAOBJECTID>> <<X64>>
                     and (TmpDocumentsBodys<<TERMINAL>>.Quantity > 0 or (TmpDocumentsBodys<<TERMINAL>>.Quantity < 0 and TmpDocumentsTables.Quantity is not null))
               Group By CurrentId
               Order by <<SORTMODE>>;";

            // The MySQL form differs in more than syntax: integer columns are cast to signed,
            // dates go through date_format with an unpadded hour, PaymentType keeps the line's own
            // value unless it is null or not above 0 (then 1), CreationDate comes from the
            // <<CREATIONDATE>> marker, SortKey is not replaced when null, and ItemsGroups is
            // joined on the scratch line's ItemGroupId rather than the item's GroupId. The
            // DataTable's columns come from whichever template runs, so both need the same column
            // set.
            string queryMySql = @"select 
				 TmpDocumentsBodys<<TERMINAL>>.Id as CurrentId, 
                cast(0 as signed) as newId, 
                cast(<<SESSIONNUMBER>> as signed) as Session, 
                cast(<<SHIFT>> as signed) as Shift, 
                cast(<<SALEZONEAREAOBJECTID>> as signed) as SaleZoneAreaObjectId, 
                cast(1 as signed) as SerieId, 
                cast(<<TERMINAL>> as signed) as Terminal, 
                cast(1 as signed) as NumDocCX, 
                cast(1 as signed) as Number, 
                cast(TmpDocumentsBodys<<TERMINAL>>.OrderNumber as signed) as OrderNumber, 
                date_format('<<SESSIONDATE>>','%Y-%m-%d %k:%i:%S') as SessionDate, 
                TmpDocumentsBodys<<TERMINAL>>.CreationUserId as CreationUserId,
				TmpDocumentsBodys<<TERMINAL>>.Guid as Guid,
				TmpDocumentsBodys<<TERMINAL>>.TaxPointDate as TaxPointDate,
                date_format('<<CREATIONDATE>>','%Y-%m-%d %k:%i:%S') as CreationDate, 
                cast(1 as signed) as SortNumber, 
                TmpDocumentsBodys<<TERMINAL>>.SortLevel as SortLevel, 
                '<<ENTITYKEYID>>' as EntityKeyId, 
                TmpDocumentsBodys<<TERMINAL>>.ItemKeyId, 
                TmpDocumentsBodys<<TERMINAL>>.ItemGroupId, 
                TmpDocumentsBodys<<TERMINAL>>.ItemDescription, 
                TmpDocumentsBodys<<TERMINAL>>.ItemType, 
                TmpDocumentsBodys<<TERMINAL>>.TaxId, 
                TmpDocumentsBodys<<TERMINAL>>.TaxValue, 
                TmpDocumentsBodys<<TERMINAL>>.TaxAmount, 
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxAmount, 
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxId, 
                TmpDocumentsBodys<<TERMINAL>>.SecondTaxValue, 
                TmpDocumentsBodys<<TERMINAL>>.Discount as Discount, 
                round(TmpDocumentsBodys<<TERMINAL>>.DiscountValue + 0.000000,6) as DiscountValue, 
                case when (ifnull(TmpDocumentsBodys<<TERMINAL>>.PaymentType,0) <= 0) then 1 else TmpDocumentsBodys<<TERMINAL>>.PaymentType end  as PaymentType, 
                ifnull(TmpDocumentsBodys<<TERMINAL>>.CurrencyId, 1) as CurrencyId, 
                round(TmpDocumentsBodys<<TERMINAL>>.CurrencyRate,6) as CurrencyRate, 
				round(TmpDocumentsBodys<<TERMINAL>>.Quantity,6) as  Quantity, 
                round(TmpDocumentsBodys<<TERMINAL>>.Quantity,6) as newQuantity, 
                TmpDocumentsBodys<<TERMINAL>>.RetailPrice, 
                round(TmpDocumentsBodys<<TERMINAL>>.TotalIncome + 0.000000,6) as newTotalIncome, 
                round(TmpDocumentsBodys<<TERMINAL>>.TotalTaxes + 0.000000,6)  as newTotalTaxes, 
                round(TmpDocumentsBodys<<TERMINAL>>.TotalDiscounts + 0.000000,6) as newTotalDiscounts, 
                round(TmpDocumentsBodys<<TERMINAL>>.Total + 0.000000,6) as newTotal, 
                ifnull(TmpDocumentsBodys<<TERMINAL>>.Bar,0) as Bar, 
				ifnull(TmpDocumentsBodys<<TERMINAL>>.ReasonsCancellation,0) as ReasonsCancellation,
				ifnull(TmpDocumentsBodys<<TERMINAL>>.Observation,'') as Observation,
				ifnull(TmpDocumentsBodys<<TERMINAL>>.IsOffer,0) as IsOffer,
				cast(TmpDocumentsBodys<<TERMINAL>>.Deleted as signed) newDeleted, 
                cast(0 as signed) as Deleted, 
                case when cast(TmpDocumentsBodys<<TERMINAL>>.Deleted as signed) = 1 then 
                    date_format('<<SESSIONDATE>>','%Y-%m-%d %k:%i:%S') 
                else 
                    null 
                end as DeletedDate, 
                TmpDocumentsBodys<<TERMINAL>>.SortKey, 
                TmpDocumentsBodys<<TERMINAL>>.ServiceTaxValue, 
                TmpDocumentsBodys<<TERMINAL>>.ServiceTaxUserId, 
                TmpDocumentsBodys<<TERMINAL>>.ParentGuid, 
                TmpDocumentsBodys<<TERMINAL>>.LastCostPrice, 
                TmpDocumentsBodys<<TERMINAL>>.AverageCostPrice, 
                TmpDocumentsTables.Id as exId, 
                ifnull(TmpDocumentsTables.CurrencyId, 1) as exCurrencyId, 
                round(TmpDocumentsTables.CurrencyRate,6) as exCurrencyRate, 
                round(TmpDocumentsTables.Quantity,6) exQuantity, 
                round(TmpDocumentsTables.TotalIncome + 0.000000,6) as exTotalIncome, 
                round(TmpDocumentsTables.TotalTaxes  + 0.000000,6) as exTotalTaxes, 
                round(TmpDocumentsTables.TotalDiscounts + 0.000000,6) as exTotalDiscounts, 
                round(TmpDocumentsTables.Total + 0.000000,6) as exTotal, 
                cast(TmpDocumentsTables.Deleted as signed) exDeleted, 
				TmpDocumentsTables.CreationUserId as exCreationUserId, 
				TmpDocumentsTables.Guid as exGuid,
                TmpDocumentsTables.TaxPointDate as exTaxPointDate,
                TmpDocumentsTables.ParentGuid as exParentGuid,
                TmpDocumentsTables.CreationDate as exOrderEntryDate,
                null as delId, 
                null as delCurrencyId, 
                null as delCurrencyRate, 
                null as delQuantity, 
                null as delTotalIncome, 
                null as delTotalTaxes, 
                null as delTotalDiscounts, 
                null as delTotal, 
                null as delDeleted, 
                case when TmpDocumentsTables.Quantity is null or Items.GroupOnOrders = 0 and TmpDocumentsTables.SortKey <> TmpDocumentsBodys<<TERMINAL>>.SortKey then 
                     case when TmpDocumentsTables.SortKey = TmpDocumentsBodys<<TERMINAL>>.SortKey then
                           1 
                    		else 
                 	  		0 
                    		end 
                 	  else 1 
                end as HasExistent,
                cast(0 as signed) as HasDeleted,
                cast(ifnull(Items.FollowItem,1) as signed) as FollowItem, 
                cast(ifnull(Items.Printer1,0) as signed) as Printer1, 
                cast(ifnull(Items.Printer2,0) as signed) as Printer2, 
                cast(ifnull(Items.Printer3,0) as signed) as Printer3, 
                cast(ifnull(Items.Printer4,0) as signed) as Printer4, 
                cast(ifnull(Items.Printer5,0) as signed) as Printer5, 
                cast(ifnull(Items.Printer6,0) as signed) as Printer6, 
                cast(ifnull(Items.Printer7,0) as signed) as Printer7, 
                cast(ifnull(Items.Printer8,0) as signed) as Printer8, 
                cast(ifnull(Items.Printer9,0) as signed) as Printer9, 
                cast(ifnull(Items.Printer10,0) as signed) as Printer10, 
                cast(ifnull(Items.Printer11,0) as signed) as Printer11, 
                cast(ifnull(Items.Printer12,0) as signed) as Printer12, 
                cast(ifnull(Items.Printer13,0) as signed) as Printer13, 
                cast(ifnull(Items.Printer14,0) as signed) as Printer14, 
                cast(ifnull(Items.Printer15,0) as signed) as Printer15, 
                cast(ifnull(Items.Printer16,0) as signed) as Printer16, 
                cast(ifnull(Items.Printer17,0) as signed) as Printer17, 
                cast(ifnull(Items.Printer18,0) as signed) as Printer18, 
                cast(ifnull(Items.Printer19,0) as signed) as Printer19, 
                cast(ifnull(Items.Printer20,0) as signed) as Printer20, 
                cast(ifnull(szaoConfig.XPrinter1,0) as signed) as XTPrinter1, 
                cast(ifnull(szaoConfig.XPrinter2,0) as signed) as XTPrinter2, 
                cast(ifnull(szaoConfig.XPrinter3,0) as signed) as XTPrinter3, 
                cast(ifnull(szaoConfig.XPrinter4,0) as signed) as XTPrinter4, 
                cast(ifnull(szaoConfig.XPrinter5,0) as signed) as XTPrinter5, 
                cast(ifnull(szaoConfig.XPrinter6,0) as signed) as XTPrinter6, 
                cast(ifnull(szaoConfig.XPrinter7,0) as signed) as XTPrinter7, 
                cast(ifnull(szaoConfig.XPrinter8,0) as signed) as XTPrinter8, 
                cast(ifnull(szaoConfig.XPrinter9,0) as signed) as XTPrinter9, 
                cast(ifnull(szaoConfig.XPrinter10,0) as signed) as XTPrinter10, 
                cast(ifnull(szaoConfig.XPrinter11,0) as signed) as XTPrinter11, 
                cast(ifnull(szaoConfig.XPrinter12,0) as signed) as XTPrinter12, 
                cast(ifnull(szaoConfig.XPrinter13,0) as signed) as XTPrinter13, 
                cast(ifnull(szaoConfig.XPrinter14,0) as signed) as XTPrinter14, 
                cast(ifnull(szaoConfig.XPrinter15,0) as signed) as XTPrinter15, 
                cast(ifnull(szaoConfig.XPrinter16,0) as signed) as XTPrinter16, 
                cast(ifnull(szaoConfig.XPrinter17,0) as signed) as XTPrinter17, 
                cast(ifnull(szaoConfig.XPrinter18,0) as signed) as XTPrinter18, 
                cast(ifnull(szaoConfig.XPrinter19,0) as signed) as XTPrinter19, 
                cast(ifnull(szaoConfig.XPrinter20,0) as signed) as XTPrinter20, 
                cast(ifnull(Users.XPrinter1,0) as signed) as XUPrinter1, 
                cast(ifnull(Users.XPrinter2,0) as signed) as XUPrinter2, 
                cast(ifnull(Users.XPrinter3,0) as signed) as XUPrinter3, 
                cast(ifnull(Users.XPrinter4,0) as signed) as XUPrinter4, 
                cast(ifnull(Users.XPrinter5,0) as signed) as XUPrinter5, 
                cast(ifnull(Users.XPrinter6,0) as signed) as XUPrinter6, 
                cast(ifnull(Users.XPrinter7,0) as signed) as XUPrinter7, 
                cast(ifnull(Users.XPrinter8,0) as signed) as XUPrinter8, 
                cast(ifnull(Users.XPrinter9,0) as signed) as XUPrinter9, 
                cast(ifnull(Users.XPrinter10,0) as signed) as XUPrinter10, 
                cast(ifnull(Users.XPrinter11,0) as signed) as XUPrinter11, 
                cast(ifnull(Users.XPrinter12,0) as signed) as XUPrinter12, 
                cast(ifnull(Users.XPrinter13,0) as signed)as XUPrinter13, 
                cast(ifnull(Users.XPrinter14,0) as signed) as XUPrinter14, 
                cast(ifnull(Users.XPrinter15,0) as signed) as XUPrinter15, 
                cast(ifnull(Users.XPrinter16,0) as signed) as XUPrinter16, 
                cast(ifnull(Users.XPrinter17,0) as signed) as XUPrinter17, 
                cast(ifnull(Users.XPrinter18,0) as signed) as XUPrinter18, 
                cast(ifnull(Users.XPrinter19,0) as signed) as XUPrinter19, 
                cast(ifnull(Users.XPrinter20,0) as signed) as XUPrinter20, 
                Items.GroupId, 
                ItemsGroups.Description as ItemGroupDescription, 
                ItemsGroups.DocumentsPrintingOrder, 
                cast(ifnull(Items.GroupOnOrders,1) as signed) as GroupOnOrders, 
                cast(ifnull(Items.LocalPrinting,0) as signed) as LocalPrinting, 
                cast(ifnull(Items.GroupOnKitchen,1) as signed) as GroupOnKitchen,
                ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescriptionHolder,
                ifnull(XConfigItemsUnits.ShortName,'') as ItemUnitHolder,
                case when (Items.Commission > 0) then Items.Commission else
                case when (ItemsGroups.Commission > 0) then ItemsGroups.Commission else
                case when (Users.Commission > 0) then Users.Commission else 0 end end end as Commission,
                ifnull(Items.ShortName1,'') as ShortName1,
                ifnull(Items.ShortName2,'') as ShortName2,
                ifnull(Items.ShortName3,'') as ShortName3,
                ifnull(Items.ShortName4,'') as ShortName4,
                ifnull(Items.ShortName5,'') as ShortName5,
                Items.ProductionPrinter as ProductionPrinter,
                Items.PLU as PLU
                from TmpDocumentsBodys<<TERMINAL>>
                left join TmpDocumentsTables on
                    TmpDocumentsBodys<<TERMINAL>>.ItemKeyId = TmpDocumentsTables.ItemKeyId and
                    TmpDocumentsBodys<<TERMINAL>>.SortKey = TmpDocumentsTables.SortKey and
                    TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = TmpDocumentsTables.SaleZoneAreaObjectId 
				left join Items on 
					 TmpDocumentsBodys<<TERMINAL>>.ItemKeyId = Items.KeyId 
				left join XConfigSaleZonesAreaObjectsConfig szaoConfig on 
					 <<SALEZONEAREAOBJECTID>> = szaoConfig.Id 
				left join Users on 
					TmpDocumentsBodys<<TERMINAL>>.CreationUserId = Users.Id 
				left join ItemsGroups on 
					 TmpDocumentsBodys<<TERMINAL>>.ItemGroupId = ItemsGroups.Id
                left join XConfigItemsUnits on
                    Items.UnitOfSale = XConfigItemsUnits.Id 
				Where TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = <<SALEZONEAREAOBJECTID>> <<X64>>
                     and (TmpDocumentsBodys<<TERMINAL>>.Quantity > 0 or (TmpDocumentsBodys<<TERMINAL>>.Quantity < 0 and TmpDocumentsTables.Quantity is not null))
               Group By CurrentId
               Order by <<SORTMODE>>;";
            
            // Both forms filter alike: a scratch line comes back when its quantity is positive, or
            // when it is negative and a matching TmpDocumentsTables line exists; zero-quantity
            // lines never do. HasExistent works out to 1 exactly when a match exists: with no
            // match the ex columns are null, the inner SortKey test is not true and 0 results;
            // with a match the join already forces equal SortKey, giving 1. Commission falls back
            // from item to group to user to 0; item 0 and group 5 give 5.
            string selectQuery = _currentDb.DbType == (int)DatabaseType.MySql ? queryMySql : query;
            // The sort text contains <<TERMINAL>>, so it must be inserted before the <<TERMINAL>>
            // replacement further down. In SortKeyOrderEntryDate mode rows order by
            // Abs(SortLevel); for levels outside 0..1 the next key is 0 for item types 4 and 6 and
            // CurrentId otherwise, while levels 0 and 1 get null there; then group and item
            // OrdersPrintingOrder, where 0 or null both become 999998, then SortKey and CurrentId.
            // The other mode orders by SortKey, then CurrentId.
            selectQuery = selectQuery.Replace("<<SORTMODE>>",
                IniFile.TerminalConfiguration.DocumentSortMode == (int)DocumentSortMenuButtonMode.SortKeyOrderEntryDate
                    ? @" Abs(TmpDocumentsBodys<<TERMINAL>>.SortLevel),
    CASE WHEN (TmpDocumentsBodys<<TERMINAL>>.SortLevel > 1 OR TmpDocumentsBodys<<TERMINAL>>.SortLevel < 0) THEN
         CASE
             WHEN (TmpDocumentsBodys<<TERMINAL>>.ItemType = 4 OR TmpDocumentsBodys<<TERMINAL>>.ItemType = 6) THEN 0 ELSE CurrentId END END,
    CASE WHEN ifnull(ItemsGroups.OrdersPrintingOrder,999998) = 0 THEN 999998 ELSE ifnull(ItemsGroups.OrdersPrintingOrder,999998) END,
    CASE WHEN ifnull(items.OrdersPrintingOrder,999998) = 0 THEN 999998 ELSE ifnull(items.OrdersPrintingOrder,999998) END,
    TmpDocumentsBodys<<TERMINAL>>.SortKey,
    CurrentId"
                    : " SortKey, CurrentId ");
            // Drops every scratch line with zero or negative quantity except type 15, across all
            // boards in the current terminal's table, not only boardNumber. It runs only after the
            // select has returned a table.
            string deleteQuery = @"delete from TmpDocumentsBodys<<TERMINAL>> where Quantity <= 0 and itemtype <> 15;";
            // The scratch table is always that of IniFile.Terminal. When the caller's terminal
            // differs, rows are further limited to those whose Terminal column equals it:
            // IniFile.Terminal 2 with terminal 5 reads TmpDocumentsBodys2 rows with Terminal 5.
            // The inserted filter also contains <<TERMINAL>> and so has to precede that
            // replacement.
            selectQuery = IniFile.Terminal != terminal
                ? selectQuery.Replace("<<X64>>", " and TmpDocumentsBodys<<TERMINAL>>.Terminal = " + terminal + " ")
                : selectQuery.Replace("<<X64>>", "");
            selectQuery = selectQuery.Replace("<<SESSIONNUMBER>>", xconf.Session.ToString());

            // Session date precedence: the re-edit close date while a document is being re-edited
            // (GlobalReEditDocumentNumber above 0), else the current document date when it has
            // been set, else the session's day joined with the current clock time. Only the first
            // two keep their own time of day.
            selectQuery = GlobalVars.GlobalReEditDocumentNumber > 0
                ? selectQuery.Replace("<<SESSIONDATE>>", GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd HH:mm:ss"))
                : (GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue
                    ? selectQuery.Replace("<<SESSIONDATE>>", GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd HH:mm:ss"))
                    : selectQuery.Replace("<<SESSIONDATE>>", xconf.SessionDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss")));

            selectQuery = selectQuery.Replace("<<SHIFT>>", xconf.Shift.ToString());
            selectQuery = selectQuery.Replace("<<SALEZONEAREAOBJECTID>>", boardNumber.ToString());
            // Replacing <<TERMINAL>> after the sort and terminal-filter insertions also resolves
            // the markers they brought in; the delete text gets the same terminal.
            selectQuery = selectQuery.Replace("<<TERMINAL>>", IniFile.Terminal.ToString());
            deleteQuery = deleteQuery.Replace("<<TERMINAL>>", IniFile.Terminal.ToString());
            // The entity key is the only free text placed inside quotes in this query, so it goes
            // through EscapeSqlLiteral; a null key becomes an empty literal.
            selectQuery = selectQuery.Replace("<<ENTITYKEYID>>", EscapeSqlLiteral(entityKeyId));
            // Only the MySQL template has a <<CREATIONDATE>> marker; for SQLite this replacement
            // changes nothing. It always uses the session's day and the current clock time,
            // whatever the re-edit or document date.
            selectQuery = selectQuery.Replace("<<CREATIONDATE>>", xconf.SessionDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss"));

            DataTable myDataTable;
            try
            {
                myDataTable = _currentDb.GetDataTable(selectQuery);

                // A null result skips the delete and the counter and is turned into an empty
                // table. An exception from the select, the delete or the counter is logged and
                // also ends in an empty table, even if the delete had already run.
                if (myDataTable != null)
                {
                    // The delete runs whenever the select produced a table, even an empty one.
                    _currentDb.ExecuteCommand(deleteQuery);

                    if (myDataTable.Rows.Count > 0)
                    {
                        // The counter is taken only when there are rows, so an empty send consumes
                        // no number. All rows of one call share that single OrderNumber, replacing
                        // the value read from each scratch line, and xconf.OrderCounter keeps it
                        // for the caller.
                        xconf.OrderCounter = new XConfigProvider(_currentDb).GetAndIncrementOrderCounter();

                        for (int i = 0; i < myDataTable.Rows.Count; i++)
                        {
                            myDataTable.Rows[i]["OrderNumber"] = xconf.OrderCounter;
                        }
                    }
                }
                else
                {
                    myDataTable = new DataTable();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                myDataTable = new DataTable();
            }

            return myDataTable;
        }

        /// <summary>
        /// Copies one table's lines from TmpDocumentsTables into destinationTable under doc's type,
        /// serie, number and Guid, then, in the same command text, deletes that table's lines from
        /// TmpDocumentsTables and from the current terminal's scratch table. Lines with item keys
        /// 9011, 9012 and 9017 and lines of types Complement, CashIn and CashOut are not copied but
        /// are still deleted. The result is whether ExecuteCommand reports more than zero affected
        /// rows for the whole batch.
        /// </summary>
        public bool MoveBodiesToFinalTable(DocumentHeaderBE doc, string destinationTable, XConfigDocumentsTypesBE docType)
        {
            // Each copied line gets Deleted 0, a fixed DeletedDate, SortNumber from its group's
            // DocumentsPrintingOrder or 999999 when that is not positive, and the document's
            // payment type, close user and entity key. StockFlow takes docType.StockFlow only for
            // items with StockControl 1, otherwise 0, while StockBehavior is docType's for every
            // line. A TaxPointDate not later than the floor date in the CASE is replaced by the
            // close date.
            var moveBodyQuery = @"insert into <<DESTINATIONTABLE>> (
    Terminal, NumDocCx, Session, Shift, SaleZoneAreaObjectId,
    DocumentTypeId, SerieId,Number,OrderNumber,SessionDate,CreationUserId,CreationDate,
    CloseUserId, CloseDate, SortLevel, EntityKeyId, ItemKeyId,
    ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice, TaxId,
    TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts,
    Total, PaymentType, Deleted, DeletedDate, Bar, SortNumber, IdShop, 
	ReasonsCancellation, Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes,
    CurrencyId, CurrencyRate, PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId,
    DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2,
    DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount, Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice,
    TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue )
 select 
    TmpDocumentsTables.Terminal,
    TmpDocumentsTables.NumDocCx,
    TmpDocumentsTables.Session,
    TmpDocumentsTables.Shift,
    <<TABLENUMBER>> as SaleZoneAreaObjectId, 
	<<DOCUMENTTYPEID>> as DocumentTypeId,
    <<SERIE>> as SerieId,
    <<DOCUMENTNUMBER>> as Number,
    ifnull(OrderNumber,0)as OrderNumber,
    <<SESSIONDATE>> as SessionDate,
    TmpDocumentsTables.CreationUserId,
    <<CREATIONDATE>> as CreationDate,
    <<EMPLOYEE>> as CloseUserId,
    <<CLOSEDATE>> as CloseDate,
    TmpDocumentsTables.SortLevel as SortLevel,
    '<<ENTITYKEYID>>' as EntityKeyId,
    TmpDocumentsTables.ItemKeyId,
    TmpDocumentsTables.ItemGroupId,
    TmpDocumentsTables.ItemDescription,
    TmpDocumentsTables.ItemType,
    TmpDocumentsTables.Quantity,
    TmpDocumentsTables.RetailPrice,
    TmpDocumentsTables.TaxId,
    TmpDocumentsTables.TaxValue,
    TmpDocumentsTables.Discount,
    TmpDocumentsTables.DiscountValue,
    TmpDocumentsTables.TotalIncome,
    TmpDocumentsTables.TotalTaxes,
    TmpDocumentsTables.TotalDiscounts,
    TmpDocumentsTables.Total,
    <<PAYMENTTYPE>> as PaymentType,
    0 as Deleted,
    '0001-01-01' as DeletedDate,
    TmpDocumentsTables.Bar,
    case when ItemsGroups.DocumentsPrintingOrder > 0 then
        ItemsGroups.DocumentsPrintingOrder
    else
        999999
    end as SortNumber, 
	IdShop, 
	ReasonsCancellation, 
	Observation,
    IsOffer,
    SortKey,
    HoldingTaxValue,
    TotalHoldingTaxes,
    CurrencyId,
    CurrencyRate,
    PaymentDivisionDiscount,
    ServiceTaxValue,
    ServiceTaxUserId, '" + doc.Guid + @"' as DocumentGuid,
    TmpDocumentsTables.Guid,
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
    Case When TaxPointDate > '1900-01-01' Then TaxPointDate Else <<CLOSEDATE>> End as TaxPointDate,
    HeaderDiscountAmount,
    TmpDocumentsTables.Commission as Commission,
    case when Items.StockControl = 1 then " + docType.StockFlow + " else 0 end as StockFlow , " + docType.StockBehaviour +
                                                            @" as StockBehavior,
    TmpDocumentsTables.LastCostPrice,
    TmpDocumentsTables.AverageCostPrice,
    TmpDocumentsTables.TaxAmount,
    TmpDocumentsTables.SecondTaxAmount,
    TmpDocumentsTables.SecondTaxId,
    TmpDocumentsTables.SecondTaxValue
    from TmpDocumentsTables 
    left join ItemsGroups on
        TmpDocumentsTables.ItemGroupId = ItemsGroups.Id
    left join Items on
        TmpDocumentsTables.ItemKeyId = Items.KeyId
    left join ItemStock on
        Items.KeyId = ItemStock.ItemKeyId and
        ItemStock.WarehouseId = " + IniFile.Terminal +
    @"    <<ATTRIBUTES>>
    where 
        TmpDocumentsTables.SaleZoneAreaObjectId = <<TABLENUMBER>>
        AND TmpDocumentsTables.ItemKeyId <> '9011'
        AND TmpDocumentsTables.ItemKeyId <> '9012'
        AND TmpDocumentsTables.ItemKeyId <> '9017'
        AND TmpDocumentsTables.ItemType <> " + (int)ItemType.Complement +
    @"    AND TmpDocumentsTables.ItemType <> " + (int)ItemType.CashIn +
    @"    AND TmpDocumentsTables.ItemType <> " + (int)ItemType.CashOut +
    @"    order by
        <<SORTMODE>>;
    delete from TmpDocumentsTables where TmpDocumentsTables.SaleZoneAreaObjectId = <<TABLENUMBER>>;
    delete from TmpDocumentsBodys<<TERMINAL>> where TmpDocumentsBodys<<TERMINAL>>.SaleZoneAreaObjectId = <<TABLENUMBER>>;";
            
            // SortNumber is the first key of the SELECT's ORDER BY; the second is ItemDescription
            // in SortKeyOrderEntryDate mode and Id otherwise. This decides the order in which
            // lines are inserted into the destination table.
            moveBodyQuery = moveBodyQuery.Replace("<<SORTMODE>>",
                IniFile.TerminalConfiguration.DocumentSortMode == (int)DocumentSortMenuButtonMode.SortKeyOrderEntryDate
                    ? "TmpDocumentsTables.SortNumber, TmpDocumentsTables.ItemDescription"
                    : "TmpDocumentsTables.SortNumber, TmpDocumentsTables.Id ");

            // When item attributes are loaded, the ItemStock join also requires the stock row's
            // attribute code to match the line's attribute pairs, built as {attribute,value} items
            // joined by ';' in attribute order. Lines without attributes match an empty code.
            // SQLite's group_concat takes one value (the item built with ||) and the separator as its
            // arguments, in the mapping rows' order, while MySQL uses the SEPARATOR keyword, hence the two forms.
            if (GlobalVars.GlobalDicItemAttribute != null && GlobalVars.GlobalDicItemAttribute.Count > 0)
            {
                moveBodyQuery = moveBodyQuery.Replace("<<ATTRIBUTES>>", " and attributecode = ifnull((select " +
                        (_currentDb.DbType == (int)DatabaseType.MySql
                            ? "group_concat('{', detailitemattributesmapping.Attributeid, ',', detailitemattributesmapping.attributevalueid, '}' order by detailitemattributesmapping.Attributeid separator ';')"
                            : "group_concat('{' || detailitemattributesmapping.Attributeid || ',' || detailitemattributesmapping.attributevalueid || '}', ';')")
                        + @" as attributecode 
                        from 
                            detailitemattributesmapping where detailitemattributesmapping.detailguid = TmpDocumentsTables.guid),'') ");
            }
            else
            {
                // Without a loaded attribute dictionary the marker is simply removed, so the
                // ItemStock join matches on item key and the warehouse numbered IniFile.Terminal
                // alone.
                moveBodyQuery = moveBodyQuery.Replace("<<ATTRIBUTES>>", "");
            }

            // destinationTable is placed in the text unchanged and must be a table with all the
            // listed columns. <<TABLENUMBER>> appears in the WHERE clause and in both deletes, so
            // one value scopes the copy and the clean-up alike.
            moveBodyQuery = moveBodyQuery.Replace("<<DESTINATIONTABLE>>", destinationTable);
            moveBodyQuery = moveBodyQuery.Replace("<<SESSIONNUMBER>>", doc.Session.ToString());
            moveBodyQuery = moveBodyQuery.Replace("<<TABLENUMBER>>", doc.SaleZoneAreaObjectId.ToString());
            moveBodyQuery = moveBodyQuery.Replace("<<DOCUMENTTYPEID>>", doc.DocumentTypeId.ToString());
            moveBodyQuery = moveBodyQuery.Replace("<<SERIE>>", doc.SerieId.ToString());
            moveBodyQuery = moveBodyQuery.Replace("<<DOCUMENTNUMBER>>", doc.Number.ToString());
            moveBodyQuery = moveBodyQuery.Replace("<<EMPLOYEE>>", doc.CloseUserId.ToString());
            moveBodyQuery = moveBodyQuery.Replace("<<PAYMENTTYPE>>", doc.PaymentType.ToString());
            moveBodyQuery = moveBodyQuery.Replace("<<ENTITYKEYID>>", EscapeSqlLiteral(doc.EntityKeyId));
            // Only the current terminal's scratch table is cleared, whichever terminal entered the
            // lines.
            moveBodyQuery = moveBodyQuery.Replace("<<TERMINAL>>", IniFile.Terminal.ToString());
            // Date precedence: for a valid external document key with SourceBilling M or D,
            // creation and close dates take the external CreationDate and the session date stays
            // the scratch line's own; during a re-edit all three become the re-edit close day plus
            // the current clock time; with a current document date set, the same pattern uses that
            // date; otherwise the line's own creation and session dates are kept and the close
            // date is doc.CreationDate. Each branch also sets the close date used by the
            // TaxPointDate fallback.
            if (doc.ExternalDocumentPrimaryKey.IsValid &&
                !string.IsNullOrEmpty(doc.ExternalDocumentPrimaryKey.SourceBilling) &&
                (doc.ExternalDocumentPrimaryKey.SourceBilling.Equals("M") ||
                 doc.ExternalDocumentPrimaryKey.SourceBilling.Equals("D")))
            {
                // This method has no try block, so a Convert.ToDateTime failure here, or any
                // database error from the command below, propagates to the caller.
                moveBodyQuery = moveBodyQuery.Replace("<<CREATIONDATE>>",
                    "'" + Convert.ToDateTime(doc.ExternalDocumentPrimaryKey.CreationDate).ToString("yyyy-MM-dd HH:mm:ss") + "'");
                moveBodyQuery = moveBodyQuery.Replace("<<SESSIONDATE>>", "TmpDocumentsTables.SessionDate");
                moveBodyQuery = moveBodyQuery.Replace("<<CLOSEDATE>>", "'" + Convert.ToDateTime(doc.ExternalDocumentPrimaryKey.CreationDate).ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            else if (GlobalVars.GlobalReEditDocumentNumber > 0)
            {
                moveBodyQuery = moveBodyQuery.Replace("<<CREATIONDATE>>", "'" + GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
                moveBodyQuery = moveBodyQuery.Replace("<<SESSIONDATE>>", "'" + GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
                moveBodyQuery = moveBodyQuery.Replace("<<CLOSEDATE>>", "'" + GlobalVars.GlobalReEditCloseDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
            }
            else if (GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
            {
                moveBodyQuery = moveBodyQuery.Replace("<<CREATIONDATE>>", "'" + GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
                moveBodyQuery = moveBodyQuery.Replace("<<SESSIONDATE>>", "'" + GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
                moveBodyQuery = moveBodyQuery.Replace("<<CLOSEDATE>>", "'" + GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") + "'");
            }
            else
            {
                moveBodyQuery = moveBodyQuery.Replace("<<CREATIONDATE>>", "TmpDocumentsTables.CreationDate");
                moveBodyQuery = moveBodyQuery.Replace("<<SESSIONDATE>>", "TmpDocumentsTables.SessionDate");
                moveBodyQuery = moveBodyQuery.Replace("<<CLOSEDATE>>", "'" + doc.CreationDate.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            return _currentDb.ExecuteCommand(moveBodyQuery) > 0;
        }

        /// <summary>
        /// Pushes per-tax rounding differences into one document's stored lines in tableName. For
        /// each TaxValue whose NetRoundValue or TotalRoundValue is non-zero, it first tries to
        /// subtract both whole amounts from a single line carrying that tax; if no line qualifies,
        /// it moves one smallest currency unit at a time, each step landing on whichever line
        /// qualifies. The TaxValue objects are changed in place as units move, and true is returned
        /// on every path that does not throw.
        /// </summary>
        public bool AdjustMatchDocumentBody(DocumentHeaderBE header, List<TaxValue> taxValueList, string tableName)
        {
            // Builds a quoted, comma-separated key list of informative eco tax items; keys A and B
            // give the condition and ItemKeyId NOT IN ('A','B'). With no such items the condition
            // is empty rather than an empty IN list.
            string stringinformativeEcoTax = string.Join("','", GlobalVars.GlobalListItemBE.Where(item =>
                    item.IsInformativeEcoTax())
                .Select(item => item.KeyId).ToArray());

            string informativeEcoTaxCondition = string.IsNullOrWhiteSpace(stringinformativeEcoTax) ? 
                string.Empty :
                " and ItemKeyId NOT IN ('" + stringinformativeEcoTax + @"') ";
            var queryTableName = String.Empty;
            
            // SQLite accepts LIMIT on UPDATE only in builds compiled for it, so there the
            // single-row choice is made by a subquery: the text becomes UPDATE t SET ... WHERE id
            // = (SELECT id FROM t WHERE ... LIMIT 1); MySQL gets UPDATE t SET ... WHERE ... LIMIT
            // 1. The closing parenthesis is appended at the end of updateQuery for SQLite only.
            if (IniFile.DbType == (int) DatabaseType.SQLite)
            {
                queryTableName = @"WHERE id = (
    SELECT id
    FROM " + tableName;
            }
            else
            {
                queryTableName = "";
            }
            
            // Every SET expression reads only columns that are assigned after it, so MySQL (which
            // reads a column already assigned in the same SET as its new value) and SQLite (which
            // reads the old one) agree: TotalTaxAmount and TaxAmount come from the adjusted
            // TotalAmount and TotalNetAmount, and TotalDiscounts uses the old
            // HeaderDiscountAmount before it is recomputed. The WHERE clause only admits lines that
            // stay positive with net not above gross after the adjustment.
            string updateQuery = @"UPDATE " + tableName + @"
    SET TaxAmount = (TotalAmount -(@p_totalAmount)) - (TotalNetAmount -(@p_totalNetamount)) - SecondTaxAmount,
    TotalTaxAmount = (TotalAmount -(@p_totalAmount)) - (TotalNetAmount -(@p_totalNetamount)),
    TotalDiscounts = (TotalDiscounts - HeaderDiscountAmount) + (Total - (TotalAmount -(@p_totalAmount))),
    HeaderDiscountAmount = Total - (TotalAmount -(@p_totalAmount)),
    TotalAmount = TotalAmount -(@p_totalAmount),
    TotalNetAmount = TotalNetAmount -(@p_totalNetamount)
    " + queryTableName + @"
    WHERE 
    DocumentTypeId = @p_documentTypeId
    and SerieId = @p_serieId
    and Number = @p_number
    and TaxId = @p_taxId
    and TotalNetAmount - (@p_totalNetamount) > 0
    and TotalAmount - (@p_totalAmount) > 0
    and TotalNetAmount - (@p_totalNetamount) <= TotalAmount - (@p_totalAmount)
    and ItemKeyId <> '9017'
    " + informativeEcoTaxCondition + @"
    LIMIT 1
    " + (IniFile.DbType == (int) DatabaseType.SQLite ? ")" : "") + ";";

            foreach (TaxValue taxValue in taxValueList)
            {
                // A tax whose two differences are both exactly zero needs no change; Math.Abs
                // compared as not above 0 holds only for zero.
                if ((decimal.Compare(Math.Abs(taxValue.NetRoundValue), 0) <= 0) &&
                    (decimal.Compare(Math.Abs(taxValue.TotalRoundValue), 0) <= 0))
                {
                    continue;
                }

                // The first attempt passes the full differences. The same array is reused by the
                // step loop below, which replaces only the two amount parameters at indexes 4 and
                // 5.
                IDbDataParameter[] Params = new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_documentTypeId", header.DocumentTypeId),
                    _currentDb.CreateParameter("@p_serieId", header.SerieId),
                    _currentDb.CreateParameter("@p_number", header.Number),
                    _currentDb.CreateParameter("@p_taxId", taxValue.Id),
                    _currentDb.CreateParameter("@p_totalNetamount", taxValue.NetRoundValue),
                    _currentDb.CreateParameter("@p_totalAmount", taxValue.TotalRoundValue),
                };

                int updated = _currentDb.ExecuteCommand(updateQuery, Params);
                // Zero rows means no line of that tax could absorb the whole difference and stay
                // positive with net not above gross, so the difference is split into steps.
                if (updated == 0)
                {
                    // The step is one unit in the last decimal place of the document's original
                    // currency: 2 decimal places give 1, then 0.1, then 0.01, and 0 places leave a
                    // step of 1.
                    decimal fractionPlus = 1;
                    for (int i = 0; i < header.OriginalCurrency.DecimalPlaces; i++)
                    {
                        fractionPlus = fractionPlus / 10;
                    }

                    // Each step carries the sign of its difference, so a positive NetRoundValue is
                    // lowered by positive steps and a negative one raised by negative steps.
                    // Example with two decimals: net 0.03 and total -0.02 give steps 0.01 and
                    // -0.01.
                    decimal sumNet = taxValue.NetRoundValue > 0 ? fractionPlus : (-1 * fractionPlus);
                    decimal sumValue = taxValue.TotalRoundValue > 0 ? fractionPlus : (-1 * fractionPlus);

                    bool needCheck =
                        Math.Abs(taxValue.NetRoundValue) > decimal.Zero || Math.Abs(taxValue.TotalRoundValue) > decimal.Zero;
                    // Each pass moves one step of every difference still non-zero, lowering the
                    // remainder on taxValue before running the update. Continuing the example:
                    // after pass one net 0.02 and total -0.01 remain, after pass two 0.01 and 0,
                    // and pass three sends 0.01 and 0 and ends at zero. The loop also stops at the
                    // first update that changes no row.
                    while (needCheck == true)
                    {
                        if (Math.Abs(taxValue.NetRoundValue) > decimal.Zero)
                        {
                            Params[4] = _currentDb.CreateParameter("@p_totalNetamount", sumNet);
                            taxValue.NetRoundValue -= sumNet;
                        }
                        else
                        {
                            // A used-up difference is sent as an explicit decimal zero, so the SET
                            // expressions subtract nothing for it on that pass.
                            Params[4] = _currentDb.CreateParameter("@p_totalNetamount", DbType.Decimal);
                            Params[4].Value = decimal.Zero;
                        }

                        if (Math.Abs(taxValue.TotalRoundValue) > decimal.Zero)
                        {
                            Params[5] = _currentDb.CreateParameter("@p_totalAmount", sumValue);
                            taxValue.TotalRoundValue -= sumValue;
                        }
                        else
                        {
                            Params[5] = _currentDb.CreateParameter("@p_totalAmount", DbType.Decimal);
                            Params[5].Value = decimal.Zero;
                        }

                        updated = _currentDb.ExecuteCommand(updateQuery, Params);

                        if ((Math.Abs(taxValue.NetRoundValue) == decimal.Zero && Math.Abs(taxValue.TotalRoundValue) == decimal.Zero) || updated <= 0)
                        {
                            needCheck = false;
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Moves one document's body rows from fromTableName to toTableName by copying every column
        /// except Id and then deleting the source rows; rows are matched on document type, serie,
        /// number and the document Guid's text. With no toTableName only the delete runs, so the
        /// rows are discarded rather than moved. Errors are logged and rethrown, and true means the
        /// command reported affected rows.
        /// </summary>
        public bool RollBackDocumentBodies(string fromTableName, DocumentHeaderBE doc, string toTableName = null)
        {
            try
            {
                // The column list comes from the source table, so the destination needs columns of
                // the same names; leaving out Id lets the destination give copied rows their own
                // Ids. Example: columns Id, Number, Total produce Number,Total.
                List<string> columns = _currentDb.GetTableColumns(fromTableName);
                string bodyFields = string.Empty;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i] != "Id")
                    {
                        bodyFields += columns[i];

                        if (i < columns.Count - 1)
                        {
                            bodyFields += ",";
                        }
                    }
                }

                // Insert and delete travel in one command text with the insert first, so within
                // that command the rows are copied before they are removed.
                string moveBodyQuery =
                    "INSERT INTO <<TOTABLENAME>> ( <<BODYFILDS>> ) SELECT <<BODYFILDS>> FROM <<FROMTABLENAME>> WHERE DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number and DocumentGuid = @p_documentGuid;" +
                    "DELETE FROM <<FROMTABLENAME>> WHERE DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number and DocumentGuid = @p_documentGuid;";
                if (String.IsNullOrEmpty(toTableName))
                {
                    moveBodyQuery = "DELETE FROM <<FROMTABLENAME>> WHERE DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number and DocumentGuid = @p_documentGuid;";
                }

                moveBodyQuery = moveBodyQuery.Replace("<<BODYFILDS>>", bodyFields);
                // With toTableName null, string.Replace removes the <<TOTABLENAME>> marker, which
                // changes nothing because the delete-only text has none.
                moveBodyQuery = moveBodyQuery.Replace("<<TOTABLENAME>>", toTableName);
                moveBodyQuery = moveBodyQuery.Replace("<<FROMTABLENAME>>", fromTableName);
                IDbDataParameter[] Params = new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_documentTypeId", doc.DocumentTypeId),
                    _currentDb.CreateParameter("@p_serieId", doc.SerieId),
                    _currentDb.CreateParameter("@p_number", doc.Number),
                    _currentDb.CreateParameter("@p_documentGuid", doc.Guid.ToString())
                };

                return _currentDb.ExecuteCommand(moveBodyQuery, Params) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Copies every line currently in TmpDocumentsTables, for all boards, into
        /// DocumentsBodysOpen and then empties TmpDocumentsTables. The column list comes from the
        /// current terminal's scratch table, so both TmpDocumentsTables and DocumentsBodysOpen need
        /// those columns. Errors are logged and not rethrown; since the delete follows the insert
        /// inside the same try, a failed insert leaves TmpDocumentsTables untouched.
        /// </summary>
        public void MoveToDocumentsBodysOpen()
        {
            try
            {
                List<string> columns = _currentDb.GetTableColumns("TmpDocumentsBodys" + IniFile.Terminal);
                string bodyFields = string.Empty;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i] != "Id")
                    {
                        bodyFields += columns[i];

                        if (i < columns.Count - 1)
                        {
                            bodyFields += ",";
                        }
                    }
                }

                string moveBodyQuery = "INSERT INTO DocumentsBodysOpen ( <<BODYFILDS>> ) SELECT <<BODYFILDS>> FROM TmpDocumentsTables;";
                moveBodyQuery = moveBodyQuery.Replace("<<BODYFILDS>>", bodyFields);
                _currentDb.ExecuteCommand(moveBodyQuery);

                string moveLinesQuery = "DELETE FROM TmpDocumentsTables;";
                _currentDb.ExecuteCommand(moveLinesQuery);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Brings a board's lines back from TmpDocumentsTables into a terminal's scratch table and
        /// removes them from TmpDocumentsTables. The one number serves as both the scratch table
        /// suffix and the SaleZoneAreaObjectId filter: 3 copies board 3's lines into
        /// TmpDocumentsBodys3. As in MoveToDocumentsBodysOpen, the delete is reached only after the
        /// insert succeeds, and errors are logged and swallowed.
        /// </summary>
        public void MoveFromTablesToTmp(int terminal)
        {
            try
            {
                List < string > columns = _currentDb.GetTableColumns("TmpDocumentsBodys" + terminal);
                string bodyFields = string.Empty;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i] != "Id")
                    {
                        bodyFields += columns[i];

                        if (i < columns.Count - 1)
                        {
                            bodyFields += ",";
                        }
                    }
                }

                string moveBodyQuery = "INSERT INTO TmpDocumentsBodys" + terminal + "  ( <<BODYFILDS>> ) SELECT <<BODYFILDS>> FROM TmpDocumentsTables Where SaleZoneAreaObjectId = " + terminal + ";";
                moveBodyQuery = moveBodyQuery.Replace("<<BODYFILDS>>", bodyFields);
                _currentDb.ExecuteCommand(moveBodyQuery);

                string moveLinesQuery = "DELETE FROM TmpDocumentsTables Where SaleZoneAreaObjectId = " + terminal + ";";
                _currentDb.ExecuteCommand(moveLinesQuery);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Sets the document's holding tax rate on its type 5 lines in tableName and recomputes
        /// TotalHoldingTaxes as TotalIncome times rate over 100; income 200 at rate 15 gives 30.
        /// Adding 0.000000 and dividing by 100.000000 keeps the division decimal, so an integer
        /// rate is not cut down by integer division. Lines of other types are left unchanged, and
        /// errors are logged and rethrown.
        /// </summary>
        public void UpdateHoldingTaxes(DocumentHeaderBE document, string tableName)
        {
            string query = @" update <<TABLENAME>> 
  set 
	HoldingTaxValue = @p_taxValue, 
	TotalHoldingTaxes =  TotalIncome * (((@p_taxValue) + 0.000000) / 100.000000)
  where 
	Number = @p_number and 
	SerieId = @p_serieId and 
	DocumentTypeId = @p_documentTypeId and 
	ItemType = 5; ";
            query = query.Replace("<<TABLENAME>>", tableName);

            IDbDataParameter[] Params = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_taxValue", document.HoldingTaxValue),
                _currentDb.CreateParameter("@p_number", document.Number),
                _currentDb.CreateParameter("@p_serieId", document.SerieId),
                _currentDb.CreateParameter("@p_documentTypeId", document.DocumentTypeId)
            };

            try
            {
                _currentDb.ExecuteCommand(query, Params);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Maps one row of the GetHeaderAndBodysFromTable query to an entity by column name. The
        /// three Guid columns are read as text with Guid.Empty's text as fallback argument and
        /// parsed by new Guid, which throws FormatException for text that is not a GUID; such a
        /// throw ends GetHeaderAndBodysFromTable in its catch. TaxPointDate falls back to the same
        /// floor date MoveBodiesToFinalTable compares against. IsOffer is stored as an integer: 1
        /// maps to Manual, 2 to Automatic, anything else to None.
        /// </summary>
        private DocumentBodyBE GetFromDataReader(DbDataReader reader)
        {
            DocumentBodyBE bodyBE = new DocumentBodyBE
            {
                Id = reader.GetValueOrFallback<int>("Id"),
                Session = reader.GetValueOrFallback<int>("Session"),
                Shift = reader.GetValueOrFallback<int>("Shift"),
                SaleZoneAreaObjectId = reader.GetValueOrFallback<int>("SaleZoneAreaObjectId"),
                DocumentTypeId = reader.GetValueOrFallback<int>("DocumentTypeId"),
                SerieId = reader.GetValueOrFallback<int>("SerieId"),
                Number = reader.GetValueOrFallback<int>("Number"),
                SessionDate = reader.GetValueOrFallback<DateTime>("SessionDate"),
                CreationUserId = reader.GetValueOrFallback<int>("CreationUserId"),
                CloseUserId = reader.GetValueOrFallback<int>("CloseUserId"),
                SortNumber = reader.GetValueOrFallback<int>("SortNumber"),
                SortLevel = reader.GetValueOrFallback<int>("SortLevel"),
                EntityKeyId = reader.GetValueOrFallback<string>("EntityKeyId"),
                ItemKeyId = reader.GetValueOrFallback<string>("ItemKeyId"),
                ItemGroupId = reader.GetValueOrFallback<int>("ItemGroupId"),
                ItemDescription = reader.GetValueOrFallback<string>("ItemDescription"),
                ItemType = reader.GetValueOrFallback<int>("ItemType"),
                Quantity = reader.GetValueOrFallback<decimal>("Quantity"),
                RetailPrice = reader.GetValueOrFallback<decimal>("RetailPrice"),
                TaxId = reader.GetValueOrFallback<int>("TaxId"),
                TaxValue = reader.GetValueOrFallback<decimal>("TaxValue"),
                Discount = reader.GetValueOrFallback<string>("Discount"),
                DiscountValue = reader.GetValueOrFallback<decimal>("DiscountValue"),
                TotalIncome = reader.GetValueOrFallback<decimal>("TotalIncome"),
                TotalTaxes = reader.GetValueOrFallback<decimal>("TotalTaxes"),
                TotalDiscounts = reader.GetValueOrFallback<decimal>("TotalDiscounts"),
                Total = reader.GetValueOrFallback<decimal>("Total"),
                PaymentType = reader.GetValueOrFallback<int>("PaymentType"),
                Deleted = reader.GetValueOrFallback<bool>("Deleted"),
                OrderNumber = reader.GetValueOrFallback<int>("OrderNumber"),
                CreationDate = reader.GetValueOrFallback<DateTime>("CreationDate"),
                ClosedDate = reader.GetValueOrFallback<DateTime>("CloseDate"),
                DeletedDate = reader.GetValueOrFallback<DateTime>("DeletedDate"),
                Terminal = reader.GetValueOrFallback<int>("Terminal"),
                NumDocCX = reader.GetValueOrFallback<int>("NumDocCX"),
                Bar = reader.GetValueOrFallback<int>("Bar"),
                IdShop = reader.GetValueOrFallback<int>("IdShop"),
                ReasonsCancellation = reader.GetValueOrFallback<int>("ReasonsCancellation"),
                Observation = reader.GetValueOrFallback<string>("Observation"),
                TaxDocDescriptionHolder = reader.GetValueOrFallback<string>("TaxDocDescription"),
                SortKey = reader.GetValueOrFallback<int>("SortKey"),
                HoldingTaxValue = reader.GetValueOrFallback<decimal>("HoldingTaxValue"),
                TotalHoldingTaxes = reader.GetValueOrFallback<decimal>("TotalHoldingTaxes"),
                CurrencyId = reader.GetValueOrFallback<int>("CurrencyId"),
                CurrencyRate = reader.GetValueOrFallback<decimal>("CurrencyRate"),
                ItemUnitDescriptionHolder = reader.GetValueOrFallback<string>("ItemUnitDescription"),
                ItemUnitHolder = reader.GetValueOrFallback<string>("ItemUnit"),
                PaymentDivisionDiscount = reader.GetValueOrFallback<decimal>("PaymentDivisionDiscount"),
                ServiceTaxValue = reader.GetValueOrFallback<decimal>("ServiceTaxValue"),
                ServiceTaxUserId = reader.GetValueOrFallback<int>("ServiceTaxUserId"),
                DocumentGuid = new Guid(reader.GetValueOrFallback<string>("DocumentGuid", Guid.Empty.ToString())),
                Guid = new Guid(reader.GetValueOrFallback<string>("Guid", Guid.Empty.ToString())),
                ParentGuid = new Guid(reader.GetValueOrFallback<string>("ParentGuid", Guid.Empty.ToString())),
                NetPrice = reader.GetValueOrFallback<decimal>("NetPrice"),
                OriginWarehouse = reader.GetValueOrFallback<int>("OriginWarehouse"),
                DestinationWarehouse = reader.GetValueOrFallback<int>("DestinationWarehouse"),
                DiscountPercent1 = reader.GetValueOrFallback<decimal>("DiscountPercent1"),
                DiscountPercent2 = reader.GetValueOrFallback<decimal>("DiscountPercent2"),
                DiscountPercent3 = reader.GetValueOrFallback<decimal>("DiscountPercent3"),
                TotalNetAmount = reader.GetValueOrFallback<decimal>("TotalNetAmount"),
                TotalTaxAmount = reader.GetValueOrFallback<decimal>("TotalTaxAmount"),
                TotalAmount = reader.GetValueOrFallback<decimal>("TotalAmount"),
                TaxPointDate = reader.GetValueOrFallback<DateTime>("TaxPointDate", new DateTime(1900, 1, 1)),
                HeaderDiscountAmount = reader.GetValueOrFallback<decimal>("HeaderDiscountAmount"),
                Commission = reader.GetValueOrFallback<decimal>("Commission"),
                StockFlow = reader.GetValueOrFallback<int>("StockFlow"),
                StockBehavior = reader.GetValueOrFallback<int>("StockBehavior"),
                LastCostPrice = reader.GetValueOrFallback<decimal>("LastCostPrice"),
                AverageCostPrice = reader.GetValueOrFallback<decimal>("AverageCostPrice"),
                TaxAmount = reader.GetValueOrFallback<decimal>("TaxAmount"),
                SecondTaxAmount = reader.GetValueOrFallback<decimal>("SecondTaxAmount"),
                SecondTaxId = reader.GetValueOrFallback<int>("SecondTaxId"),
                SecondTaxValue = reader.GetValueOrFallback<decimal>("SecondTaxValue"),
                Measure1 = reader.GetValueOrFallback<decimal>("Measure1"),
                Measure2 = reader.GetValueOrFallback<decimal>("Measure2"),
                Measure3 = reader.GetValueOrFallback<decimal>("Measure3"),
                IsOffer = (reader.GetValueOrFallback<int>("IsOffer")) switch
                {
                    1 => OfferMethod.Manual,
                    2 => OfferMethod.Automatic,
                    _ => OfferMethod.None
                }
            };

            return bodyBE;
        }

        /// <summary>
        /// Returns a map from line Guid to TaxPointDate for one document in DocumentsBodys, matched
        /// on the document Guid's text. When two rows share a Guid the first read wins, since later
        /// ones are skipped by ContainsKey. Errors are logged and whatever was read before the
        /// failure is returned, so an empty map can mean either no rows or a failed query.
        /// </summary>
        public Dictionary<Guid, DateTime> GetTaxPointDateFromBodies(Guid documentGuid)
        {
            Dictionary<Guid, DateTime> documentTaxPoints = new Dictionary<Guid, DateTime>();

            string query = @"select Guid, TaxPointDate from DocumentsBodys where DocumentGuid = @p_documentGuid;";

            IDbDataParameter[] Params = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_documentGuid", documentGuid.ToString())
            };
            try
            {
                using (DbDataReader reader = _currentDb.GetDataReader(query, Params))
                {
                    while (reader.Read())
                    {
                        Guid itemGuid = new Guid(reader.GetValueOrFallback<string>("Guid", Guid.Empty.ToString()));
                        DateTime bodyTaxPoint = reader.GetValueOrFallback<DateTime>("TaxPointDate", new DateTime(1900, 1, 1));
                        if (!documentTaxPoints.ContainsKey(itemGuid))
                        {
                            documentTaxPoints.Add(itemGuid, bodyTaxPoint);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return documentTaxPoints;
        }
        /// <summary>
        /// Writes a document's lines into DocumentsBodysSub in one transaction. Lines of item types
        /// 3, 8, 16 and 17, lines with item key 9017 and lines of boards other than the header's
        /// are skipped. Each kept line's Clone() result is given the header's close date and user,
        /// Guid, serie, type and number before its parameters are built. Any exception rolls back
        /// every insert of the call and returns false; an empty or fully filtered list inserts
        /// nothing and returns true.
        /// </summary>
        public bool DocumentBodySubInsert(DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentBodies)
        {
            const string insertQuery = @"   INSERT INTO DocumentsBodysSub (
       Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate,
       SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice,
       TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, HeaderDiscountAmount, Total, PaymentType,
       Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation,
       Observation, IsOffer, SortKey, HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount,
       ServiceTaxValue, ServiceTaxUserId, DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse,
       DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate,
       Commission, StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue, VolumeCount, Measure1, Measure2, Measure3
   )
   VALUES (
       @p_session, @p_shift, @p_saleZoneAreaObjectId, @p_serieId, @p_number, @p_sessionDate, @p_creationUserId, @p_creationDate,
       @p_closeUserId, @p_closeDate, @p_sortNumber, @p_sortLevel, @p_entityKeyId, @p_itemKeyId, @p_itemGroupId, @p_itemDescription,
       @p_itemType, @p_quantity, @p_retailPrice, @p_taxId, @p_taxValue, @p_discount, @p_discountValue, @p_totalIncome,
       @p_totalTaxes, @p_totalDiscounts, @p_headerDiscountAmount, @p_total, @p_paymentType, @p_deleted, @p_deletedDate, @p_orderNumber, @p_terminal,
       @p_numDocCX, @p_bar, @p_documentTypeId, @p_idShop, @p_reasonsCancellation, @p_observation, @p_isOffer, @p_sortKey,
       @p_holdingTaxValue, @p_totalHoldingTaxes, @p_currencyId, @p_currencyRate, @p_paymentDivisionDiscount,
       @p_serviceTaxValue, @p_serviceTaxUserId, @p_documentGuid, @p_guid, @p_parentGuid, @p_netPrice, @p_originWarehouse, @p_destinationWarehouse,
       @p_discountPercent1, @p_discountPercent2, @p_discountPercent3, @p_totalNetAmount, @p_totalTaxAmount, @p_totalAmount, @p_taxPointDate,
       @p_commission, @p_stockFlow, @p_stockBehavior, @p_lastCostPrice, @p_averageCostPrice, @p_taxAmount, @p_secondTaxAmount, @p_secondTaxId, @p_secondTaxValue, @p_volumeCount, @p_measure1, @p_measure2, @p_measure3
   );";

            try
            {
                // The transaction opens before the loop and is committed only after every insert
                // has run, so a failure part-way leaves none of this call's rows once rolled back.
                _currentDb.StartTransaction();
                foreach (DocumentBodyBE documentBody in documentBodies.Where(b=>!(b is {ItemType: 3 or 8 or 16 or 17}) && b.ItemKeyId != "9017" && b.SaleZoneAreaObjectId == documentHeader.SaleZoneAreaObjectId))
                {
                    DocumentBodyBE documentBodyToSave = documentBody.Clone();
                    documentBodyToSave.ClosedDate = documentHeader.CloseDate;
                    documentBodyToSave.CloseUserId = documentHeader.CloseUserId;
                    documentBodyToSave.DocumentGuid = documentHeader.Guid;
                    documentBodyToSave.SerieId = documentHeader.SerieId;
                    documentBodyToSave.DocumentTypeId = documentHeader.DocumentTypeId;
                    documentBodyToSave.Number = documentHeader.Number;
                    IDbDataParameter[] Params = GetDocumentBodyParameters(documentBodyToSave);

                    _currentDb.ExecuteCommand(insertQuery, Params);
                }
                _currentDb.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                return false;
            }
        }
        public IDbDataParameter[] GetDocumentBodyParameters(DocumentBodyBE documentBody)
        {
            return new IDbDataParameter[]{
                _currentDb.CreateParameter("@p_id", documentBody.Id),
                _currentDb.CreateParameter("@p_session", documentBody.Session),
                _currentDb.CreateParameter("@p_shift", documentBody.Shift),
                _currentDb.CreateParameter("@p_terminal", documentBody.Terminal),
                _currentDb.CreateParameter("@p_numDocCX", documentBody.NumDocCX),
                _currentDb.CreateParameter("@p_saleZoneAreaObjectId", documentBody.SaleZoneAreaObjectId),
                _currentDb.CreateParameter("@p_serieId", documentBody.SerieId),
                _currentDb.CreateParameter("@p_number", documentBody.Number),
                _currentDb.CreateParameter("@p_orderNumber", documentBody.OrderNumber),
                _currentDb.CreateParameter("@p_sessionDate", documentBody.SessionDate),
                _currentDb.CreateParameter("@p_creationUserId", documentBody.CreationUserId),
                _currentDb.CreateParameter("@p_creationDate", documentBody.CreationDate),
                _currentDb.CreateParameter("@p_closeUserId", documentBody.CloseUserId),
                _currentDb.CreateParameter("@p_closeDate", documentBody.ClosedDate),
                _currentDb.CreateParameter("@p_sortNumber", documentBody.SortNumber),
                _currentDb.CreateParameter("@p_sortLevel", documentBody.SortLevel),
                _currentDb.CreateParameter("@p_entityKeyId", documentBody.EntityKeyId),
                _currentDb.CreateParameter("@p_itemKeyId", documentBody.ItemKeyId),
                _currentDb.CreateParameter("@p_itemGroupId", documentBody.ItemGroupId),
                _currentDb.CreateParameter("@p_itemDescription", documentBody.ItemDescription),
                _currentDb.CreateParameter("@p_itemType", documentBody.ItemType),
                _currentDb.CreateParameter("@p_quantity", documentBody.Quantity),
                _currentDb.CreateParameter("@p_retailPrice", documentBody.RetailPrice),
                _currentDb.CreateParameter("@p_taxId", documentBody.TaxId),
                _currentDb.CreateParameter("@p_taxValue", documentBody.TaxValue),
                _currentDb.CreateParameter("@p_discount", documentBody.Discount),
                _currentDb.CreateParameter("@p_discountValue", documentBody.DiscountValue),
                _currentDb.CreateParameter("@p_totalIncome", documentBody.TotalIncome),
                _currentDb.CreateParameter("@p_totalTaxes", documentBody.TotalTaxes),
                _currentDb.CreateParameter("@p_totalDiscounts", documentBody.TotalDiscounts),
                _currentDb.CreateParameter("@p_total", documentBody.Total),
                _currentDb.CreateParameter("@p_paymentType", documentBody.PaymentType),
                _currentDb.CreateParameter("@p_deleted", documentBody.Deleted),
                _currentDb.CreateParameter("@p_deletedDate", documentBody.DeletedDate),
                _currentDb.CreateParameter("@p_bar", documentBody.Bar),
                _currentDb.CreateParameter("@p_documentTypeId", documentBody.DocumentTypeId),
                _currentDb.CreateParameter("@p_idShop", documentBody.IdShop),
                _currentDb.CreateParameter("@p_reasonsCancellation", documentBody.ReasonsCancellation),
                _currentDb.CreateParameter("@p_observation", documentBody.Observation),
                _currentDb.CreateParameter("@p_sortKey", documentBody.SortKey),
                _currentDb.CreateParameter("@p_isOffer", documentBody.IsOffer),
                _currentDb.CreateParameter("@p_holdingTaxValue", documentBody.HoldingTaxValue),
                _currentDb.CreateParameter("@p_totalHoldingTaxes", documentBody.TotalHoldingTaxes),
                _currentDb.CreateParameter("@p_currencyId", documentBody.CurrencyId),
                _currentDb.CreateParameter("@p_currencyRate", documentBody.CurrencyRate),
                _currentDb.CreateParameter("@p_paymentDivisionDiscount", documentBody.PaymentDivisionDiscount),
                _currentDb.CreateParameter("@p_serviceTaxValue", documentBody.ServiceTaxValue),
                _currentDb.CreateParameter("@p_serviceTaxUserId", documentBody.ServiceTaxUserId),
                _currentDb.CreateParameter("@p_documentGuid", documentBody.DocumentGuid),
                _currentDb.CreateParameter("@p_guid", documentBody.Guid),
                _currentDb.CreateParameter("@p_parentGuid", documentBody.ParentGuid),
                _currentDb.CreateParameter("@p_netPrice", documentBody.NetPrice),
                _currentDb.CreateParameter("@p_originWarehouse", documentBody.OriginWarehouse),
                _currentDb.CreateParameter("@p_destinationWarehouse", documentBody.DestinationWarehouse),
                _currentDb.CreateParameter("@p_discountPercent1", documentBody.DiscountPercent1),
                _currentDb.CreateParameter("@p_discountPercent2", documentBody.DiscountPercent2),
                _currentDb.CreateParameter("@p_discountPercent3", documentBody.DiscountPercent3),
                _currentDb.CreateParameter("@p_totalNetAmount", documentBody.TotalNetAmount),
                _currentDb.CreateParameter("@p_totalTaxAmount", documentBody.TotalTaxAmount),
                _currentDb.CreateParameter("@p_totalAmount", documentBody.TotalAmount),
                _currentDb.CreateParameter("@p_taxPointDate", documentBody.TaxPointDate),
                _currentDb.CreateParameter("@p_headerDiscountAmount", documentBody.HeaderDiscountAmount),
                _currentDb.CreateParameter("@p_commission", documentBody.Commission),
                _currentDb.CreateParameter("@p_stockFlow", documentBody.StockFlow),
                _currentDb.CreateParameter("@p_stockBehavior", documentBody.StockBehavior),
                _currentDb.CreateParameter("@p_lastCostPrice", documentBody.LastCostPrice),
                _currentDb.CreateParameter("@p_averageCostPrice", documentBody.AverageCostPrice),
                _currentDb.CreateParameter("@p_taxAmount", documentBody.TaxAmount),
                _currentDb.CreateParameter("@p_secondTaxAmount", documentBody.SecondTaxAmount),
                _currentDb.CreateParameter("@p_secondTaxId", documentBody.SecondTaxId),
                _currentDb.CreateParameter("@p_secondTaxValue", documentBody.SecondTaxValue),
                _currentDb.CreateParameter("@p_volumeCount", documentBody.VolumeCount),
                _currentDb.CreateParameter("@p_measure1", documentBody.Measure1),
                _currentDb.CreateParameter("@p_measure2", documentBody.Measure2),
                _currentDb.CreateParameter("@p_measure3", documentBody.Measure3)
            };
        }
        /// <summary>
        /// Writes both cost prices onto every DocumentsBodys row whose Guid matches; no other
        /// column changes. Errors are logged and rethrown.
        /// </summary>
        public void UpdateLastAverageCostPrice(decimal lastCostPrice, decimal averageCostPrice, Guid guid)
        {
            string query = @"UPDATE DocumentsBodys SET LastCostPrice = @p_lastCostPrice, AverageCostPrice = @p_averageCostPrice WHERE Guid = @p_guid;";

            IDbDataParameter[] Params = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_lastCostPrice", lastCostPrice),
                _currentDb.CreateParameter("@p_averageCostPrice", averageCostPrice),
                _currentDb.CreateParameter("@p_guid", guid)
            };

            try
            {
                _currentDb.ExecuteCommand(query, Params);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Sums Total over one board's lines of the given types from both the current terminal's
        /// scratch table and TmpDocumentsTables. UNION ALL keeps every row, so equal totals from
        /// the two tables are both counted. Null totals count as 0, and when no line matches SUM
        /// yields NULL, which comes back as DBNull and is returned as 0. It is static and runs on
        /// the database passed in, not on an instance's.
        /// </summary>
        public static decimal GetTotalForProductTypes(DbUniversal contextDb, int tableNumber, params ItemType[] itemTypes)
        {
            // An empty type list would produce IN (), so it is refused before any SQL is built.
            if (itemTypes == null || itemTypes.Length == 0)
            {
                throw new ArgumentException("At least one item type must be specified.", nameof(itemTypes));
            }

            // Each enum becomes its integer value, so two types give AND ItemType IN (a, b) with
            // their numbers. The same filter text is used in both halves of the union.
            string itemTypesFilter = " AND ItemType IN (" + string.Join(", ", Array.ConvertAll(itemTypes, itemType => (int)itemType)) + ")";

            IDbDataParameter[] queryParams = new IDbDataParameter[]
            {
                contextDb.CreateParameter("@p_tableNumber", tableNumber)
            };

            string query = $@"SELECT 
    SUM(Total) AS Total 
FROM  
( 
    SELECT 
        IFNULL(Total,0) + 0.000000 AS Total 
    FROM tmpDocumentsBodys{IniFile.Terminal} 
    WHERE 
        SaleZoneAreaObjectId = @p_tableNumber
        {itemTypesFilter}
    UNION ALL 
    SELECT 
        IFNULL(Total,0) + 0.000000 AS Total  
    FROM TmpDocumentsTables 
    WHERE 
        SaleZoneAreaObjectId = @p_tableNumber 
        {itemTypesFilter}
) AS TableTemp;";

            object result = contextDb.ExecuteScalarCommand(query, queryParams);
            return result != DBNull.Value ? Convert.ToDecimal(result) : 0.0M; 
        }

    }
}
