/*
 * Saves and loads points discount documents. Each one is stored as a generic sales header in the
 * shared document tables, plus a points row in PointsDiscountsHeaders with the same Guid; an
 * immediate discount also gets one body line. Save writes these rows and the points ledger entry
 * in one transaction. Delete copies the header and body into the cancelled tables, removes them
 * from the live ones and voids the ledger entry. Reads join a header table to
 * pointsdiscountsheaders on Guid, map each row, then fill in the item line and, for voucher
 * discounts, the voucher. Lookups try the live tables first and then the cancelled ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Entity provider for points discount documents; GetAll and Fill are not supported and throw.
    /// </summary>
    public class PointsDiscountDocumentProvider : IEntityProvider<PointsDiscountDocument>
    {
        /// <summary>
        /// Every query here runs on this context, and it is also handed to each helper provider
        /// created in this class. That is how the sales, ledger and voucher writes fall inside the
        /// transaction that Save and Delete open.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Uses the program's current database.
        /// </summary>
        public PointsDiscountDocumentProvider()
        {
            this._currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses a context the caller supplies, so this provider works on the same connection and
        /// transaction as the caller.
        /// </summary>
        public PointsDiscountDocumentProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        /// <summary>
        /// Never returns false: on success it returns true, and any failure rolls the transaction
        /// back and rethrows. The isNew flag alone chooses insert or update; nothing checks whether
        /// the rows already exist.
        /// </summary>
        public bool Save(PointsDiscountDocument document, bool isNew)
        {
            bool success = false;
            try
            {
                // Created before the transaction starts, but it shares the context, so its inserts
                // still belong to that transaction.
                SalesDocumentProvider salesProvider = new SalesDocumentProvider(this._currentDb);

                this._currentDb.StartTransaction();

                // A new document writes its header, optional body, points row and ledger entry. An
                // existing one only rewrites the points row and the ledger entry; header and body
                // rows stay as first saved.
                if (isNew)
                {
                    // The document's header (and an immediate discount's item line) is what the
                    // ledger is dated by, Get reads and Delete moves to the cancelled tables.
                    salesProvider.DocumentHeaderInsert(GetDocumentHeader(document), "DocumentsHeaders");
                    // A body line is written only for an immediate discount that has an item, so
                    // voucher discounts have a header and no body.
                    if (document.DiscountType == PointsDiscountType.Immediate && document.Item != null)
                        salesProvider.DocumentBodyInsert(GetDocumentBody(document), "DocumentsBodys");
                    // The points row carries the same Guid as the header, which is the key
                    // GetQuery joins on. A header without this row is never returned by any read
                    // here.
                    this.PointsDiscountDocumentInsert(document);

                    // The ledger is written last. If it fails, the header, body and points rows
                    // written above are rolled back with it.
                    new EntityPointsLedgerProvider(this._currentDb).Save(document);
                }
                else
                {
                    this.PointsDiscountDocumentUpdate(document);

                    new EntityPointsLedgerProvider(this._currentDb).Update(document);
                }
                
                this._currentDb.CommitTransaction();
                success = true;
            }
            catch (Exception ex)
            {
                // Unlike Delete, which logs and returns false, Save rolls back and rethrows, so
                // callers must catch.
                this._currentDb.RollbackTransaction();
                throw ex;
            }

            return success;
        }

        /// <summary>
        /// Inserts the points row. Parameters are filled in the same order as the column list, and
        /// a document without a voucher stores a NULL VoucherGuid.
        /// </summary>
        public void PointsDiscountDocumentInsert(PointsDiscountDocument document)
        {
            DbParameter[] paramArray = new DbParameter[5];
            String selectQuery = @"INSERT INTO PointsDiscountsHeaders
		          (
		            Guid, DiscountType, PointsMovement, PointsBalance, VoucherGuid
		          )
		          values
		          (
		            @p_Guid, @p_DiscountType, @p_PointsMovement, @p_PointsBalance, @p_voucherGuid
		          );";

            paramArray[0] = _currentDb.CreateParameter("@p_Guid", document.Guid);
            // The enum value is stored as is; GetFromDataRow reads it back by casting the column.
            paramArray[1] = _currentDb.CreateParameter("@p_DiscountType", document.DiscountType);
            paramArray[2] = _currentDb.CreateParameter("@p_PointsMovement", document.PointsMovement);
            paramArray[3] = _currentDb.CreateParameter("@p_PointsBalance", document.PointsBalance);
            if (document.Voucher != null)
            {
                paramArray[4] = _currentDb.CreateParameter("@p_voucherGuid", document.Voucher.Guid);
            }
            else
            {
                paramArray[4] = _currentDb.CreateParameter("@p_voucherGuid", DBNull.Value);
            }
            _currentDb.ExecuteCommand(selectQuery, paramArray);
        }

        public void PointsDiscountDocumentUpdate(PointsDiscountDocument document)
        {
            DbParameter[] paramArray = new DbParameter[5];
            String updateQuery = @"UPDATE PointsDiscountsHeaders
                    SET DiscountType = @p_DiscountType, PointsMovement = @p_PointMovement, PointsBalance = @p_PointsBalance, VoucherGuid = @p_voucherGuid 
                    WHERE Guid = @p_Guid;
                    ";
            paramArray[0] = _currentDb.CreateParameter("@p_Guid", document.Guid);
            paramArray[1] = _currentDb.CreateParameter("@p_DiscountType", document.DiscountType);
            paramArray[2] = _currentDb.CreateParameter("@p_PointMovement", document.PointsMovement);
            paramArray[3] = _currentDb.CreateParameter("@p_PointsBalance", document.PointsBalance);
            if (document.Voucher != null)
            {
                paramArray[4] = _currentDb.CreateParameter("@p_voucherGuid", document.Voucher.Guid);
            }
            else
            {
                paramArray[4] = _currentDb.CreateParameter("@p_voucherGuid", DBNull.Value);
            }
            _currentDb.ExecuteCommand(updateQuery, paramArray);
        }

        /// <summary>
        /// Builds the document's header row (saved, and copied to the cancelled table). It needs
        /// TypeEntity; without an address, currency or salesman it takes none, the program's
        /// currency and SalesManId. The isVoucher argument is not read.
        /// </summary>
        private DocumentHeaderBE GetDocumentHeader(PointsDiscountDocument document, bool isVoucher = false)
        {
            DocumentHeaderBE head = new DocumentHeaderBE();

            head.Id = document.Id;
            head.EntityKeyId = document.EntityId;
            head.EntityDescription = document.EntityName;
            head.EntityVat = document.Entity?.Vat ?? "";
            // Line1 and Line2 are joined with one space, e.g. "Main St" and "Apt 2" become "Main
            // St Apt 2". GetFromDataRow later reads this whole string back into Line1.
            head.EntityAddress = document.Address == null ? "" : document.Address.Line1 + " " + document.Address.Line2;
            head.EntityCity = document.Address?.City ?? "";
            head.EntityPostalCode = document.Address?.PostalCode ?? "";
            head.EntityState = document.Address?.StateOrProvince ?? "";
            head.CreationDate = document.CreateDate;
            // CloseDate starts equal to the creation date; Delete replaces it with the current
            // time on the cancelled copy.
            head.CloseDate = document.CreateDate;
            // Id and rate each fall back to the global current currency on their own when the
            // document has no Currency.
            head.CurrencyId = document.Currency?.Id ?? GlobalVars.GlobalActualCurrency.Id;
            head.CurrencyRate = document.Currency?.EuroConvertionRate ?? GlobalVars.GlobalActualCurrency.EuroConvertionRate;
            head.Guid = document.Guid;
            head.Number = document.Number;
            head.OsDate = document.OsDate;
            head.SerieId = document.Series;
            head.TotalTaxes = document.TotalTaxAmount;
            head.TotalIncome = document.TotalNetAmount;
            head.Total = document.TotalAmount;
            head.DocumentTypeId = document.Type;
            head.Obs = document.Observations;
            // A loaded Salesman object takes priority over the stored SalesManId.
            head.CreationUserId = document.Salesman?.Id ?? document.SalesManId;
            head.DocumentKeyId = document.TypeEntity.KeyId;
            head.InvoiceType = document.TypeEntity.InvoiceType;
            head.StatusReason = document.StatusReason;

            return head;
        }


        /// <summary>
        /// Builds the body row (saved, and copied to the cancelled table). Bar and shop come from the terminal
        /// configuration and the order number from the global counter, not from the stored body.
        /// SortNumber and SortLevel are fixed at 1 because a points document has a single line.
        /// </summary>
        private DocumentBodyBE GetDocumentBody(PointsDiscountDocument document)
        {
            DocumentBodyBE body = new DocumentBodyBE();
            body.Number = document.Number;
            body.SerieId = document.Series;
            body.DocumentTypeId = document.Type;
            body.DocumentGuid = document.Guid;
            body.Guid = document.BodyGuid;
            // Item must be set here. Save only calls this when it is.
            body.ItemKeyId = document.Item.KeyId;
            body.ItemDescription = document.Item.Description;
            body.ItemType = document.Item.ItemType;
            body.ItemGroupId = document.Item.GroupId;
            body.Quantity = document.ItemQuantity;
            body.Deleted = document.Deleted;
            // DeletedDate stays DateTime.MinValue even when Delete marks this body as deleted.
            body.DeletedDate = DateTime.MinValue;
            body.Bar = IniFile.TerminalConfiguration.Bar;
            body.IdShop = IniFile.TerminalConfiguration.IdShop;
            body.ReasonsCancellation = 0;
            body.Observation = String.Empty;
            body.CurrencyId = document.Currency?.Id ?? GlobalVars.GlobalActualCurrency.Id;
            body.CurrencyRate = document.Currency?.EuroConvertionRate ?? GlobalVars.GlobalActualCurrency.EuroConvertionRate;
            body.OrderNumber = GlobalVars.GlobalXConfigBE.OrderCounter;
            body.SessionDate = document.OsDate;
            body.ClosedDate = document.CreateDate;
            body.SortNumber = 1;
            body.SortLevel = 1;
            body.EntityKeyId = document.EntityId;

            return body;
        }

        /// <summary>
        /// Loads the voucher through a VoucherProvider on the same context.
        /// </summary>
        private Voucher GetVoucher(Guid voucherGuid)
        {
            VoucherProvider voucherProvider = new VoucherProvider(this._currentDb);
            
            return voucherProvider.Get(voucherGuid);
        }

        /// <summary>
        /// Fills BodyGuid, ItemKeyId, Item and ItemQuantity from the body row returned for this
        /// document's Guid. tableName selects the live or the cancelled body table, and if no row
        /// is returned the document is left unchanged.
        /// </summary>
        private void GetItem(PointsDiscountDocument document, String tableName)
        {
            DbParameter[] paramList = new DbParameter[1];
            // The Guid is bound as a string to match the DocumentGuid column.
            paramList[0] = _currentDb.CreateParameter("@p_docGuid", document.Guid.ToString());
            String selectQuery = "SELECT Guid, ItemKeyId, Quantity FROM " + tableName + " WHERE DocumentGuid = @p_docGuid";

            DataRow dr = _currentDb.GetDataRow(selectQuery, paramList);

            if (dr != null)
            {
                if (!dr.IsNull("Guid"))
                    document.BodyGuid = new Guid(dr["Guid"].ToString());
                if (dr["ItemKeyId"] != null)
                {
                    document.ItemKeyId = dr["ItemKeyId"].ToString();
                    // Item is resolved only from the global item dictionary. An unknown key still
                    // sets ItemKeyId but leaves Item as it was.
                    if (GlobalVars.GlobalDictionaryItems.ContainsKey(document.ItemKeyId))
                    {
                        document.Item = GlobalVars.GlobalDictionaryItems[document.ItemKeyId];
                    }
                }
                if (!dr.IsNull("Quantity"))
                    document.ItemQuantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
            }
        }

        /// <summary>
        /// Returns false right away for a document already marked deleted, without touching the
        /// database. Otherwise it returns true after commit, or false after a rollback whose
        /// exception is logged rather than thrown.
        /// </summary>
        public bool Delete(PointsDiscountDocument document)
        {
            bool success;
            if (!document.Deleted)
            {
                this._currentDb.StartTransaction();
                try
                {
                    // The header is rebuilt from the in-memory document, not reread from the
                    // table. The cancelled copy therefore holds the document's current values.
                    DocumentHeaderBE head = GetDocumentHeader(document);
                    head.Deleted = true;
                    head.CloseDate = DateTime.Now;

                    SalesDocumentProvider salesProvider = new SalesDocumentProvider(this._currentDb);

                    // Inserting into the cancelled table before deleting from the live one, inside
                    // one transaction, means a failure in either step leaves both tables as they
                    // were.
                    salesProvider.DocumentHeaderInsert(head, "DocHeadersCanceled");
                    salesProvider.DocumentHeaderDelete(head, "DocumentsHeaders");

                    // Only immediate discounts have a body line to move, matching what Save wrote.
                    if (document.DiscountType == PointsDiscountType.Immediate)
                    {
                        // The rebuilt body takes Bar, IdShop and OrderNumber from the current
                        // terminal and counter, so the cancelled copy gets these values as of the
                        // delete.
                        DocumentBodyBE body = GetDocumentBody(document);
                        body.Deleted = true;

                        salesProvider.DocumentBodyInsert(body, "DocBodysCanceled");
                        salesProvider.DocumentBodyDelete(body, "DocumentsBodys");
                    }

                    // The ledger entry is voided by the document Guid rather than removed.
                    new EntityPointsLedgerProvider(this._currentDb).SetVoid(document.Guid);

                    _currentDb.CommitTransaction();
                    success = true;
                }
                catch (Exception ex)
                {
                    _currentDb.RollbackTransaction();
                    Log.Write(ex);
                    success = false;
                }
            }
            else return false;

            return success;
        }

        /// <summary>
        /// Looks up one document by type, series and number. For example, type 5, series 2, number
        /// 17 gives the filter "documentsheaders.DocumentTypeId=5 AND documentsheaders.SerieId=2
        /// AND documentsheaders.Number BETWEEN 17 AND 17". If the live table has no match, the
        /// cancelled tables are searched instead, and the body is read from the table that matches
        /// the header's.
        /// </summary>
        public PointsDiscountDocument Get(int type, int series, int number)
        {
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria();
            criteria.TypeId = type;
            criteria.SeriesId = series;
            criteria.InitialNumber = number;
            criteria.FinalNumber = number;
            // This overload does not load the item, so it is loaded here from the body table
            // paired with the header table.
            PointsDiscountDocument doc = this.Get(criteria, "documentsheaders");
            if (doc != null)
            {
                this.GetItem(doc, "documentsbodys");
                if (doc.DiscountType == PointsDiscountType.Voucher)
                {
                    doc.Voucher = this.GetVoucher(doc.VoucherGuid);
                }
            }
            else
            {
                doc = this.Get(criteria, "docheaderscanceled");
                if (doc != null)
                {
                    this.GetItem(doc, "docbodyscanceled");
                    if (doc.DiscountType == PointsDiscountType.Voucher)
                    {
                        doc.Voucher = this.GetVoucher(doc.VoucherGuid);
                    }
                }
            }

            return doc;
        }

        /// <summary>
        /// Returns the first mapped row or null. GetQuery orders by CreationDate descending, so
        /// when several rows match, the newest one wins. Items are not loaded here.
        /// </summary>
        public PointsDiscountDocument Get(DocumentSelectionCriteria criteria, String tableName)
        {
            List<PointsDiscountDocument> docs = new List<PointsDiscountDocument>();
            string query = GetQuery(tableName, criteria);
            DataTable dt = _currentDb.GetDataTable(query);
            docs = GetFromDataTable(dt, false, false);
            
            
            if (docs.Count > 0)
                return docs.ElementAt(0);

            return null;
        }

        /// <summary>
        /// Builds the WHERE text: each criterion that is set adds one clause prefixed with
        /// tableName, and the clauses are joined with AND. Null criteria, or criteria with nothing
        /// set, give an empty string, and GetQuery then adds no WHERE.
        /// </summary>
        private String GetWhereCondition(DocumentSelectionCriteria criteria, String tableName)
        {
            if (criteria != null)
            {
                List<String> where = new List<String>();
                // Id is filtered only when it is above zero, so 0 or a negative Id adds no clause.
                if (criteria.Id > 0)
                {
                    where.Add(string.Format("{1}.Id='{0}'", criteria.Id, tableName));
                }
                if (criteria.DocGuid != Guid.Empty)
                {
                    where.Add(string.Format("{1}.Guid='{0}'", criteria.DocGuid, tableName));
                }
                if (criteria.TypeId != null)
                {
                    where.Add(string.Format("{1}.DocumentTypeId={0}", criteria.TypeId, tableName));
                }
                if (criteria.SeriesId != null)
                {
                    where.Add(string.Format("{1}.SerieId={0}", criteria.SeriesId, tableName));
                }
                // When both ends are set the range is inclusive via BETWEEN; with one end it
                // becomes >= or <=. The salesman and date ranges below follow the same rule.
                if ((criteria.InitialNumber != null) && (criteria.FinalNumber != null))
                {
                    where.Add(string.Format("{2}.Number BETWEEN {0} AND {1}", criteria.InitialNumber, criteria.FinalNumber, tableName));
                }
                else if (criteria.InitialNumber != null)
                {
                    where.Add(string.Format("{1}.Number >= {0}", criteria.InitialNumber, tableName));
                }
                else if (criteria.FinalNumber != null)
                {
                    where.Add(string.Format("{1}.Number <= {0}", criteria.FinalNumber, tableName));
                }
                if ((criteria.InitialSalesman != null) && (criteria.FinalSalesman != null))
                {
                    where.Add(string.Format("{2}.CreationUserId BETWEEN {0} AND {1}", criteria.InitialSalesman, criteria.FinalSalesman, tableName));
                }
                else if (criteria.InitialSalesman != null)
                {
                    where.Add(string.Format("{1}.CreationUserId >= {0}", criteria.InitialSalesman, tableName));
                }
                else if (criteria.FinalSalesman != null)
                {
                    where.Add(string.Format("{1}.CreationUserId <= {0}", criteria.FinalSalesman, tableName));
                }
                // Dates compare only the day part: CreationDate goes through the SQL date()
                // function and is compared with yyyy-MM-dd strings, so both ends include the whole
                // day.
                if ((criteria.InitialDate != null) && (criteria.FinalDate != null))
                {
                    where.Add(string.Format("date({2}.CreationDate) BETWEEN '{0}' AND '{1}'", criteria.InitialDate.Value.ToString("yyyy-MM-dd"), criteria.FinalDate.Value.ToString("yyyy-MM-dd"), tableName));
                }
                else if (criteria.InitialDate != null)
                {
                    where.Add(string.Format("date({1}.CreationDate) >= '{0}'", criteria.InitialDate.Value.ToString("yyyy-MM-dd"), tableName));
                }
                else if (criteria.FinalDate != null)
                {
                    where.Add(string.Format("date({1}.CreationDate) <= '{0}'", criteria.FinalDate.Value.ToString("yyyy-MM-dd"), tableName));
                }
                return String.Join(" AND ", where.ToArray());
            }
            return String.Empty;
        }
        
        /// <summary>
        /// Returns the next document number for the series and type without changing the counter
        /// itself. For example, a stored Counter of 41 returns 42. With no counter row it returns 1
        /// and today.
        /// </summary>
        public int GetNextNumber(int seriesId, int docType, out DateTime createDate)
        {
            int res = 1;
            createDate = DateTime.Now.Date;
            DbDataReader dr = _currentDb.GetDataReader("select Counter + 1, LastIncrementDate from XConfigDocumentsCounters where SerieId = " + seriesId + " and DocumentId = " + docType);
            if (dr != null && dr.Read())
            {
                res = dr.GetInt32(0);
                // createDate is never earlier than today: a past LastIncrementDate becomes today,
                // while a later one is kept.
                createDate = dr.GetDateTime(1);
                if (createDate < DateTime.Now.Date)
                    createDate = DateTime.Now.Date;
            }
            // The reader is closed and disposed only if it is still open.
            if (dr != null && !dr.IsClosed)
            {
                dr.Close();
                dr.Dispose();
            }

            return res;
        }

        /// <summary>
        /// Always reads the live header table, loads every row's item from the live body table, and
        /// loads the voucher for voucher discounts. loadFullData chooses provider lookups over the
        /// cached global lists.
        /// </summary>
        public List<PointsDiscountDocument> GetForTypeAndSeries(DocumentSelectionCriteria criteria, bool loadFullData = false)
        {
            List<PointsDiscountDocument> docs = new List<PointsDiscountDocument>();
            string query = GetQuery("documentsheaders", criteria);
            DataTable dt = _currentDb.GetDataTable(query);
            return GetFromDataTable(dt, loadFullData, true);
        }

        /// <summary>
        /// Maps one joined header-plus-points row. Entity, currency and address fields are kept in
        /// locals until the lookups below, then assembled into Account, Address and Currency.
        /// Missing Number, SalesManId and CurrencyId default to 0, and missing dates get fixed
        /// defaults.
        /// </summary>
        private PointsDiscountDocument GetFromDataRow(DataRow dr, bool loadFullData)
        {
            String name = String.Empty;
            PointsDiscountDocument document = null;
            String entityKeyId = String.Empty;
            decimal currencyRate = 0;
            int currencyId = 0;
            String address = String.Empty;
            String postal = String.Empty;
            String state = String.Empty;
            String city = String.Empty;

            if (dr != null)
            {
                document = new PointsDiscountDocument();
                Guid guid;
                Guid.TryParse(dr["Guid"].ToString(), out guid);
                document.Guid = guid;
                if (!dr.IsNull("Id"))
                    document.Id = Convert.ToInt32(dr["Id"].ToString());
                if (!dr.IsNull("DocumentTypeId"))
                    document.Type = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                if (!dr.IsNull("SerieId"))
                    document.Series = Convert.ToInt32(dr["SerieId"].ToString());
                if (!dr.IsNull("Number"))
                    document.Number = Convert.ToInt32(dr["Number"].ToString());
                else
                    document.Number = 0;
                if (!dr.IsNull("OsDate"))
                    document.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());
                else
                    document.OsDate = DateTime.MinValue;
                // How the Deleted value converts to a bool depends on the context's DbType.
                if (!dr.IsNull("Deleted"))
                    document.Deleted = DbUtil.GetBoolean(_currentDb.DbType, dr["Deleted"]);
                else
                    document.Deleted = false;
                if (!dr.IsNull("CreationDate"))
                    document.CreateDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                else
                    document.CreateDate = new DateTime(1900, 1, 1);
                if (!dr.IsNull("CreationUserId"))
                    document.SalesManId = Convert.ToInt32(dr["CreationUserId"].ToString());
                else
                    document.SalesManId = 0;
                if (!dr.IsNull("EntityKeyId"))
                    entityKeyId = dr["EntityKeyId"].ToString();
                if (!dr.IsNull("EntityDescription"))
                    name = dr["EntityDescription"].ToString();
                if (!dr.IsNull("EntityAddress"))
                    address = dr["EntityAddress"].ToString();
                if (!dr.IsNull("EntityPostalCode"))
                    postal = dr["EntityPostalCode"].ToString();
                if (!dr.IsNull("EntityCity"))
                    city = dr["EntityCity"].ToString();
                if (!dr.IsNull("EntityState"))
                    state = dr["EntityState"].ToString();
                if (!dr.IsNull("Obs"))
                    document.Observations = dr["Obs"].ToString();
                else
                    document.Observations = "";
                if (!dr.IsNull("CurrencyId"))
                    currencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                else
                    currencyId = 0;
                if (!dr.IsNull("CurrencyRate"))
                    currencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
                else
                    currencyRate = 0;
                if (!dr.IsNull("Total"))
                    document.TotalAmount = StringUtils.StringToDecimal(dr["Total"].ToString());
                else
                    currencyRate = 0;
                if (!dr.IsNull("PointsBalance"))
                    document.PointsBalance = StringUtils.StringToDecimal(dr["PointsBalance"].ToString());
                if (!dr.IsNull("PointsMovement"))
                    document.PointsMovement = StringUtils.StringToDecimal(dr["PointsMovement"].ToString());
                // The cast unboxes the column value, so the database must return it as the enum's
                // underlying integer type.
                if (!dr.IsNull("DiscountType"))
                    document.DiscountType = (PointsDiscountType)dr["DiscountType"];

                Guid voucherGuid;
                // VoucherGuid is parsed from the column's string form; a NULL column gives an
                // empty string, and parsing it fails.
                Guid.TryParse(dr["VoucherGuid"].ToString(), out voucherGuid);
                document.VoucherGuid = voucherGuid;
            }

            // With loadFullData, entity, currency, type and series come from their providers on
            // this context. Otherwise they are the first match in the global cached lists, which
            // is null when nothing matches.
            if (loadFullData)
            {
                document.Entity = (new EntityProvider(_currentDb)).Get(entityKeyId);
                document.Currency = (new CurrencyProvider(_currentDb)).Get(currencyId);
                document.TypeEntity = (new DocumentTypeProvider(_currentDb)).Get(document.Type);
                document.SeriesEntity = (new DocumentSeriesProvider(_currentDb)).Get(document.Series);
            }
            else
            {
                document.Entity = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == entityKeyId);
                document.Currency = GlobalVars.GlobalCurrencyList.FirstOrDefault(x => x.Id == currencyId);
                document.TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == document.Type);
                document.SeriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == document.Series);
            }

            // The rate stored with the header is written onto the Currency object found above, in
            // place of that currency's own rate.
            document.Currency.EuroConvertionRate = currencyRate;

            // Account uses the key and name stored on the header, not the entity record.
            document.Account = new Account { KeyId = entityKeyId, Name = name };
            // Address comes from the stored header fields. The whole stored address string goes
            // into Line1, and Country comes from the entity or, when that is empty, from the
            // client country code.
            document.Address = new Address
            {
                Id = new Guid(),
                Line1 = address,
                PostalCode = postal,
                StateOrProvince = state,
                City = city,
                Country = !String.IsNullOrEmpty(document.Entity.Country) ? document.Entity.Country : Localization.GetCountryCode(SolroMex.ClientCountryCode),
            };
            document.IsNew = false;

            // Salesman is looked up by the stored CreationUserId through Db.UserSelect.
            document.Salesman = Db.UserSelect(document.SalesManId);

            return document;
        }

        /// <summary>
        /// Maps every row in order; a null table gives an empty list. When loaditem is true the
        /// item always comes from the live body table. Voucher documents get their voucher here
        /// whatever the flags.
        /// </summary>
        private List<PointsDiscountDocument> GetFromDataTable(DataTable dataTable, bool loadFullData, bool loaditem)
        {
            List<PointsDiscountDocument> docs = new List<PointsDiscountDocument>();
            if (dataTable != null)
            {
                foreach (DataRow dr in dataTable.Rows)
                {
                    PointsDiscountDocument doc = this.GetFromDataRow(dr, loadFullData);
                    docs.Add(doc);
                    if (loaditem)
                    {
                        this.GetItem(doc, "documentsbodys");
                    }
                    if (doc.DiscountType == PointsDiscountType.Voucher)
                    {
                        doc.Voucher = this.GetVoucher(doc.VoucherGuid);
                    }
                }
            }

            return docs;
        }

        /// <summary>
        /// Same live-then-cancelled search as Get(type, series, number), returning only the Guid,
        /// or Guid.Empty when neither table has a match.
        /// </summary>
        public Guid GetGuid(int type, int series, int number)
        {
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria();
            criteria.TypeId = type;
            criteria.SeriesId = series;
            criteria.InitialNumber = number;
            criteria.FinalNumber = number;
            PointsDiscountDocument doc = this.Get(criteria, "documentsheaders");
            if (doc == null)
                doc = this.Get(criteria, "docheaderscanceled");
            if (doc != null)
                return doc.Guid;
            return Guid.Empty;
        }

        /// <summary>
        /// Returns the Id of the live or cancelled document with this type, series and number, or
        /// -1 when neither table has one.
        /// </summary>
        public int GetId(int type, int series, int number)
        {
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria();
            criteria.TypeId = type;
            criteria.SeriesId = series;
            criteria.InitialNumber = number;
            criteria.FinalNumber = number;
            PointsDiscountDocument doc = this.Get(criteria, "documentsheaders");
            if (doc == null)
                doc = this.Get(criteria, "docheaderscanceled");
            if (doc != null)
                return doc.Id;
            return -1;
        }

        /// <summary>
        /// Finds the Id by document Guid, live table first; returns -1 when neither table has a
        /// match.
        /// </summary>
        public int GetId(Guid docGuid)
        {
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria();
            criteria.DocGuid = docGuid;
            PointsDiscountDocument doc = this.Get(criteria, "documentsheaders");
            if (doc == null)
                doc = this.Get(criteria, "docheaderscanceled");
            if (doc != null)
                return doc.Id;
            return -1;
        }

        /// <summary>
        /// Loads a document by Guid with the same live-then-cancelled fallback, reading the body
        /// from the table that matches the header's.
        /// </summary>
        public PointsDiscountDocument Get(Guid docGuid)
        {
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria();
            criteria.DocGuid = docGuid;
            PointsDiscountDocument doc = this.Get(criteria, "documentsheaders");
            if (doc != null)
            {
                this.GetItem(doc, "documentsbodys");
                if (doc.DiscountType == PointsDiscountType.Voucher)
                {
                    doc.Voucher = this.GetVoucher(doc.VoucherGuid);
                }
            }
            else
            {
                doc = this.Get(criteria, "docheaderscanceled");
                if (doc != null)
                {
                    this.GetItem(doc, "docbodyscanceled");
                    if (doc.DiscountType == PointsDiscountType.Voucher)
                    {
                        doc.Voucher = this.GetVoucher(doc.VoucherGuid);
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Loads by header Id with the same fallback. An id of 0 or less adds no filter, so the
        /// query then returns the newest points document in the table.
        /// </summary>
        public PointsDiscountDocument Get(int id)
        {
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria();
            criteria.Id = id;
            PointsDiscountDocument doc = this.Get(criteria, "documentsheaders");
            if (doc != null)
            {
                this.GetItem(doc, "documentsbodys");
                if (doc.DiscountType == PointsDiscountType.Voucher)
                {
                    doc.Voucher = this.GetVoucher(doc.VoucherGuid);
                }
            }
            else
            {
                doc = this.Get(criteria, "docheaderscanceled");
                if (doc != null)
                {
                    this.GetItem(doc, "docbodyscanceled");
                    if (doc.DiscountType == PointsDiscountType.Voucher)
                    {
                        doc.Voucher = this.GetVoucher(doc.VoucherGuid);
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Every {0} is replaced by tableName, so the same text serves the live and cancelled
        /// header tables. The inner join returns only headers that have a matching
        /// pointsdiscountsheaders row, leaving out other sales documents in the same table.
        /// </summary>
        public String GetQuery(String tableName, DocumentSelectionCriteria criteria = null)
        {
            string where = GetWhereCondition(criteria, tableName);

            string query = string.Format(@"
                    SELECT
                        {0}.Id,
                        {0}.Guid,
                        {0}.DocumentTypeId,
                        {0}.SerieId,
                        {0}.Number,
                        {0}.OsDate,
                        {0}.Deleted,
                        {0}.CreationDate,
                        {0}.CreationUserId,
                        {0}.EntityKeyId,
                        {0}.EntityDescription,
                        {0}.EntityAddress,
                        {0}.EntityPostalCode,
                        {0}.EntityCity,
                        {0}.EntityState,
                        {0}.Obs,
	                    {0}.CurrencyId,
	                    {0}.CurrencyRate,
                        {0}.Total,
                        PH.DiscountType,
                        PH.PointsMovement,
                        PH.PointsBalance,
                        PH.VoucherGuid
                    FROM {0}
                        INNER JOIN pointsdiscountsheaders as PH ON {0}.Guid = PH.Guid", tableName);
            if (!String.IsNullOrEmpty(where))
            {
                query += " WHERE " + where;
            }
            // Newest first, which is what makes Get(criteria, tableName) pick the most recent
            // match.
            query += string.Format(" ORDER BY {0}.CreationDate DESC;", tableName);
            return query;
        }

        /// <summary>
        /// Treats the text as a header Id, not a document number; e.g. "17" calls Get(17). Text
        /// that is not an integer returns null.
        /// </summary>
        public PointsDiscountDocument Get(string id)
        {
            int number;
            return int.TryParse(id, out number) ? Get(number) : null;
        }

        public List<PointsDiscountDocument> GetAll()
        {
            throw new System.NotSupportedException();
        }

        public void Fill(PointsDiscountDocument Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
