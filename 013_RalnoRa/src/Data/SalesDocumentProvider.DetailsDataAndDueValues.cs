/*
 * Reads and updates sales-document data in the database through the shared `_currentDb`
 * connection. `GetDocumentDetailsData` runs one batch of SELECT statements and names each returned
 * table, while `GetAllDocumentBodyOf` loads a document's body lines and folds child lines into
 * their parents. Other members count headers by sync state, check whether a nature, a document or
 * a suspended document exists, and move a header's `DueValue` up or down. `CheckOverpaidDocuments`
 * then rejects a receipt if any document it pays has a negative `DueValue`, which a subtraction
 * larger than the remaining value produces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Newtonsoft.Json;
using RalnoRa.License;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// For a credit note, finds the reference whose origin is this document and whose relation
        /// is `AdvancementUsed`, loads the advancement it points to, and appends to `bodyList` a
        /// line copied from that advancement. Nothing is added when the reference list is null,
        /// empty or has no such entry. Only the advancement's first detail is read, so the
        /// advancement must have at least one detail.
        /// </summary>
        private void AddAdvancementUsedDetailReference<T>(List<DocumentBodyBE> bodyList, T document) where T : ItemTransactionDocument, new()
        {
            if (document.DocumentReferences != null && document.DocumentReferences.Count > 0)
            {
                //We are examining a Credit Note -> Try to find the correct Advancement reference
                DocumentReferenceBE advancementUsed = document.DocumentReferences.Find(x => x.OriginDocumentGuid == document.Guid && x.RelationType == DocumentRelationType.AdvancementUsed);

                //We dont have the Advancement reference in this CreditNote
                if (advancementUsed == null)
                    return;

                //Fetch Advancement details
                SalesDocument advancement = Get<SalesDocument>(advancementUsed.DestinationDocumentGuid);
                // The line is filled from the advancement's first detail and the current document,
                // then its quantity is negated: a quantity of 1 becomes -1, so the line offsets
                // the advancement.
                DocumentBodyBE refund = new DocumentBodyBE();
                refund.FillFromSalesDocumentDetail(advancement.Details[0], document);
                refund.Quantity *= -1;
                bodyList.Add(refund);
                return;
            }
        }

        /// <summary>
        /// Returns (synced, not synced) header counts. With 10 headers, 7 whose `SyncStamp` equals
        /// `CloudSyncStamp` and 3 that differ, the result is (7, 3). Under SQL null rules, a row
        /// with a null `SyncStamp` and a non-null `CloudSyncStamp` makes both CASE conditions
        /// unknown, so it is counted in neither sum.
        /// </summary>
        public Tuple<int, int> GetCloudSyncStatus()
        {
            string query = @"select
                sum(case when SyncStamp = CloudSyncStamp THEN 1 ELSE 0 END) AS Sync,
                sum(case when SyncStamp != CloudSyncStamp or cloudsyncstamp is null THEN 1 ELSE 0 END) as NotSync
            from documentsheaders;";

            DataRow dtr = _currentDb.GetDataRow(query);

            // An aggregate without GROUP BY returns one row even on an empty table, but SUM over
            // no rows is NULL. The IsNull checks turn that into 0.
            if (dtr != null)
            {
                return new Tuple<int, int>(
                    dtr.IsNull("Sync") ? 0 : Convert.ToInt32(dtr["Sync"].ToString()),
                    dtr.IsNull("NotSync") ? 0 : Convert.ToInt32(dtr["NotSync"].ToString()));
            }
            else
            {
                // No row at all is also reported as (0, 0).
                return new Tuple<int, int>(0, 0);
            }
        }

        /// <summary>
        /// Builds a batch of SELECT statements and records a name in `sectionNameList` each time
        /// one is appended. After execution, table i receives name i, so every AppendLine must be
        /// paired with an Add in the same order, or every later table is mislabeled. When `loadAll`
        /// is false, only the references table is returned. `isSuspended` only chooses which bodies
        /// table the batch and rental statements join.
        /// </summary>
        private List<DataTable> GetDocumentDetailsData(Guid documentGuid, bool loadAll, bool isSuspended = false)
        {
            // Lista com os nomes das tabelas retornadas pela consulta SQL.
            List<string> sectionNameList = new List<string>();
            List<DataTable> result = new List<DataTable>();
            // One parameter serves every statement in the batch, since all of them filter on
            // `@p_documentGuid`.
            DbParameter[] parameters = { _currentDb.CreateParameter("@p_documentGuid", documentGuid) };

            // Esta consulta retorna dois resultsets.
            // 1. Dados sobre referências de documentos
            // 2. Atributos de itens (Apenas se "loadAll" for verdadeiro)
            StringBuilder query = new StringBuilder();

            // Returns references where the document is either origin or destination, in two
            // halves. The first half joins confirmed destination headers with `Suspended` = 0, and
            // the second joins suspended destination headers with `Suspended` = 1. Origin header
            // and body use LEFT JOIN, so a reference with no matching origin still appears with
            // null origin columns. The destination uses INNER JOIN, so each half keeps only
            // references whose destination exists in that half's table.
            query.AppendLine(
                @"SELECT 
                                dr.OriginDocumentGuid, 
                                dr.OriginBodyGuid,
                                dr.Quantity, 
                                dr.DestinationDocumentGuid, 
                                dr.DestinationBodyGuid, 
                                dr.RelationType, 
                                Origin.DocumentTypeId AS OriginDocumentTypeId, 
                                Origin.SerieId AS OriginSerieId, 
                                Origin.Number AS OriginNumber, 
                                Origin.DocReference AS DocReference, 
                                Origin.ExtraDocReference AS ExtraDocReference, 
                                Origin.CreationDate as OriginCreationDate,
                                OriginBody.TaxPointDate AS OriginBodyTaxPointDate,
                                Destination.DocumentTypeId AS DestinationDocumentTypeId, 
                                Destination.SerieId AS DestinationSerieId,
                                Destination.Number AS DestinationNumber,
                                0 as Suspended
                            FROM
                                (documentsreferences as dr 
                                    LEFT JOIN DocumentsHeaders AS Origin ON dr.OriginDocumentGuid = Origin.Guid
                                    LEFT JOIN DocumentsBodys AS OriginBody ON dr.OriginBodyGuid = OriginBody.Guid)
                                    INNER JOIN 
                                DocumentsHeaders AS Destination ON dr.DestinationDocumentGuid = Destination.Guid
                            WHERE
                                (dr.OriginDocumentGuid = @p_documentGuid OR dr.DestinationDocumentGuid = @p_documentGuid)
                            UNION ALL
                            SELECT 
	                            dr.OriginDocumentGuid, 
	                            dr.OriginBodyGuid,
	                            dr.Quantity, 
	                            dr.DestinationDocumentGuid, 
	                            dr.DestinationBodyGuid, 
	                            dr.RelationType, 
	                            Origin.DocumentTypeId AS OriginDocumentTypeId, 
	                            Origin.SerieId AS OriginSerieId, 
	                            Origin.Number AS OriginNumber, 
	                            Origin.DocReference AS DocReference, 
	                            Origin.ExtraDocReference AS ExtraDocReference, 
                                Origin.CreationDate as OriginCreationDate,
                                OriginBody.TaxPointDate AS OriginBodyTaxPointDate,
	                            Destination.DocumentTypeId AS DestinationDocumentTypeId, 
	                            Destination.SerieId AS DestinationSerieId,
	                            Destination.Number AS DestinationNumber,
                                1 as Suspended
                            FROM
	                            (documentsreferences as dr 
                                    LEFT JOIN DocumentsHeaders AS Origin ON dr.OriginDocumentGuid = Origin.Guid
                                    LEFT JOIN DocumentsBodys AS OriginBody ON dr.OriginBodyGuid = OriginBody.Guid)
		                            INNER JOIN 
	                            suspendeddocumentsheaders AS Destination ON dr.DestinationDocumentGuid = Destination.Guid
                            WHERE
	                            (dr.OriginDocumentGuid = @p_documentGuid OR dr.DestinationDocumentGuid = @p_documentGuid);");

            // This must stay first because the references statement is always the first result
            // set.
            sectionNameList.Add("references");

            if (loadAll)
            {
                // The attribute mappings of all detail lines of the document come back ordered by
                // `AttributeId`.
                query.AppendLine("SELECT DetailGuid, AttributeId, AttributeValueId FROM detailitemattributesmapping WHERE DocumentGuid = @p_documentGuid Order By AttributeId;");
                sectionNameList.Add("attributes");

                //Check all ModuleActive verifications and query
                if (SolroMex.IsModuleActive(LicenseModules.ItemBatchManagement))
                {
                    // The name comes only from the two fixed literals below, so concatenating it
                    // into the SQL inserts no outside text.
                    string item_batch_tablename = "";

                    if (isSuspended)
                        item_batch_tablename = "SuspendedDocumentsBodys";
                    else
                        item_batch_tablename = "DocumentsBodys";

                    // Matches each body line to batches of the same item. `IFNULL(..., '')` on
                    // both sides lets a null attribute code match a null batch attribute code. The
                    // WHERE test on `BatchDetail.DocumentGuid` discards rows where the LEFT JOIN
                    // found no batch detail, so only batches actually assigned to a line of this
                    // document remain.
                    query.AppendLine(@"SELECT 
                                        BatchDetail.DetailGuid,
                                        ItemBatch.Guid,
                                        ItemBatch.KeyId,
                                        ItemBatch.ItemKeyId,
                                        ItemBatch.AttributeCode,
                                        ItemBatch.ExpirationDate,
                                        ItemBatch.ProductionDate,
                                        ItemBatch.BatchTypeId,
                                        BatchDetail.Quantity
                                    FROM
                                        " + item_batch_tablename + @" AS db
                                            LEFT JOIN
                                        ItemAttributeDetails as iad ON db.DocumentGuid = iad.DocumentGuid and db.Guid = iad.DetailGuid
                                            INNER JOIN
                                        ItemBatch ON db.ItemKeyId = ItemBatch.ItemKeyId and IFNULL(iad.AttributeCode, '') = IFNULL(ItemBatch.AttributeCode, '')
                                            LEFT JOIN
                                        ItemBatchDetail AS BatchDetail ON db.Guid = BatchDetail.DetailGuid
                                            AND BatchDetail.ItemBatchKeyId = ItemBatch.KeyId
                                    WHERE
                                        BatchDetail.DocumentGuid = @p_documentGuid;");

                    sectionNameList.Add("batches");
                }
                if (SolroMex.IsModuleActive(LicenseModules.ItemSerialNumberManagement))
                {
                    // Serial numbers come from the detail mapping table. The LEFT JOIN keeps a
                    // mapping even when its serial number row is missing.
                    query.AppendLine("SELECT isnd.DetailGuid, isn.Guid, isn.ItemKeyId, isn.Identifier1, isn.Identifier2, isn.Identifier3, isn.SerialNumberType, isn.AttributeCode, isn.BatchGuid FROM ItemSerialNumberDetail AS isnd LEFT JOIN ItemSerialNumber AS isn ON isnd.SerialNumberGuid = isn.Guid WHERE isnd.DocumentGuid = @p_documentGuid;");
                    sectionNameList.Add("serialNumbers");
                }

                // Extra field references are always loaded when `loadAll` is set, whatever the
                // licensing.
                query.AppendLine("SELECT * FROM documentextrafieldreference WHERE DocGuid = @p_documentGuid;");
                sectionNameList.Add("extraTableReferences");

                //Rentals
                if (SolroMex.IsModuleActive(LicenseModules.Rentals))
                {
                    // As with batches, the table name is one of two literals picked by
                    // `isSuspended`.
                    string item_issue_tableName = isSuspended ? "SuspendedDocumentsBodys" : "DocumentsBodys";
                    // Lists issued items per detail line for rentals. Both joins are LEFT, so rows
                    // depend only on `ItemIssueDetail` entries for this document.
                    string item_issue_statement = @"SELECT
     iid.DetailGuid,
	   ii.Guid,
	   ii.ItemKeyId,
	   ii.IssueId,
	   ii.ReturnWeek,
	   ii.ReturnYear,
     iid.Quantity
FROM
    ItemIssueDetail AS iid
        LEFT JOIN
    " + item_issue_tableName + @" AS db ON iid.DocumentGuid = db.DocumentGuid AND iid.DetailGuid = db.Guid
        LEFT JOIN
    ItemIssue AS ii ON iid.ItemIssueGuid = ii.Guid
WHERE
    iid.DocumentGuid = @p_documentGuid;";
                    query.AppendLine(item_issue_statement);
                    sectionNameList.Add("ItemIssues");
                }
            }
            // The whole batch runs in one call, and the data set holds one table per statement in
            // append order.
            var sections = _currentDb.GetDataSet(query.ToString(), parameters);

            // Iterates over the names rather than the tables, so the data set must hold at least
            // as many tables as names were recorded.
            for (int i = 0; i < sectionNameList.Count; i++)
            {
                var table = sections.Tables[i];
                table.TableName = sectionNameList[i];
                result.Add(table);
            }

            return result;
        }

        /// <summary>
        /// Delegates to the four-argument overload, passing true as the last argument.
        /// </summary>
        public T Get<T>(int documentType, int documentSeries, int documentNumber)
            where T : ItemTransactionDocument, new()
        {
            return Get<T>(documentType, documentSeries, documentNumber, true);
        }

        /// <summary>
        /// Same as above, taking type, series and number from a `DocumentIdentifier`.
        /// </summary>
        public T Get<T>(DocumentIdentifier id)
            where T : ItemTransactionDocument, new()
        {
            return Get<T>(id.Type, id.Series, id.Number, true);
        }

        /// <summary>
        /// Counts rows with `DocumentTypeId` equal to `natureId` in document headers, manual
        /// headers, canceled headers and receipt headers. Returns false if any count is above zero
        /// and true otherwise. For counts 0, 0, 2, 0 the result is false. A failing query is logged
        /// and also yields true.
        /// </summary>
        public bool HasDocuments(int natureId)
        {
            //Consultar todos os Documentos Disponíveis
            string query = @"Select 
                        Sum(DocumentsHeadersCounter) as DocumentsHeadersCounter, 
                        Sum(DocHeadersManualCounter) as DocHeadersManualCounter, 
                        Sum(DocHeadersCanceledCounter) as DocHeadersCanceledCounter,
                        Sum(ReceiptsHeadersCounter) as ReceiptsHeadersCounter 
                    from 
                        (
                        select 
                                Count(id) as DocumentsHeadersCounter,
                                0 as DocHeadersManualCounter, 
                                0 as DocHeadersCanceledCounter,
                                0 as ReceiptsHeadersCounter
                                from DocumentsHeaders 
                                Where 
                                    DocumentTypeId = <<IDNATURE>>
                            union all 
                            select 
                                0 as DocumentsHeadersCounter,
                                Count(id) as DocHeadersManualCounter,
                                0 as DocHeadersCanceledCounter,
                                0 as ReceiptsHeadersCounter
                                from DocHeadersManual 
                                Where 
                                    DocumentTypeId = <<IDNATURE>> 
                            union all 
                            select 
                                0 as DocumentsHeadersCounter, 
                                0 as DocHeadersManualCounter, 
                                Count(id) as DocHeadersCanceledCounter,
                                0 as ReceiptsHeadersCounter
                                from DocHeadersCanceled 
                                Where 
                                    DocumentTypeId = <<IDNATURE>> 
                            union all
                            select 
                                0 as DocumentsHeadersCounter, 
                                0 as DocHeadersManualCounter, 
                                0 as DocHeadersCanceledCounter,
                                Count(id) as ReceiptsHeadersCounter
                                from receiptsHeaders 
                                Where 
                                    DocumentTypeId = <<IDNATURE>> 
                            ) as TabX ";
            // `natureId` is an int, so the substituted text is only digits and an optional minus
            // sign.
            query = query.Replace("<<IDNATURE>>", natureId.ToString());

            try
            {
                DataTable dtr = _currentDb.GetDataTable(query);

                if (dtr != null && dtr.Rows.Count > 0)
                {
                    // The outer SUM always returns one row. Each inner Count returns a number, so
                    // these conversions read real totals.
                    int _documentcounter = Convert.ToInt32(dtr.Rows[0]["DocumentsHeadersCounter"].ToString());
                    int _documentManualCounter = Convert.ToInt32(dtr.Rows[0]["DocHeadersManualCounter"].ToString());
                    int _documentCanceledCounter = Convert.ToInt32(dtr.Rows[0]["DocHeadersCanceledCounter"].ToString());
                    int _receiptHeadersCounter = Convert.ToInt32(dtr.Rows[0]["ReceiptsHeadersCounter"].ToString());

                    //Se alguma das tabelas tiver documentos associados a esta natureza, devolve falso
                    if (_documentcounter > 0)
                        return false;
                    if (_documentManualCounter > 0)
                        return false;
                    if (_documentCanceledCounter > 0)
                        return false;
                    if (_receiptHeadersCounter > 0)
                        return false;
                }

            }
            catch (Exception ex)
            {
                // The exception is swallowed and control falls through to return true.
                RalnoRa.Utils.Log.Write(ex);
            }

            return true;
        }

        /// <summary>
        /// Adjusts `DueValue` of the header identified by number, series and type. The sign of
        /// `netAmount` is discarded and `subtract` alone sets the direction. With `DueValue` 100
        /// and `netAmount` -30, subtract true gives 70 and false gives 130. `SyncStamp` is set to
        /// the current time, which is the column `GetCloudSyncStatus` compares with
        /// `CloudSyncStamp`.
        /// </summary>
        public Int32 UpdateHeadersDueValue(Decimal netAmount, int number, int serieid, int documenttypeid, bool subtract)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[6];
                string sql = @"UPDATE DocumentsHeaders SET SyncStamp = @p_now, DueValue = DueValue + (@p_netamount * (@p_flow)) WHERE Number = @p_number AND SerieId = @p_serieId AND DocumentTypeId = @p_documentTypeId;";

                // `Math.Abs` means callers cannot reverse the direction by passing a negative
                // amount; only `@p_flow` does that.
                parameters[0] = _currentDb.CreateParameter("@p_netamount", Math.Abs(netAmount));

                if (subtract)
                    parameters[1] = _currentDb.CreateParameter("@p_flow", -1);
                else
                    parameters[1] = _currentDb.CreateParameter("@p_flow", 1);

                parameters[2] = _currentDb.CreateParameter("@p_number", number);
                parameters[3] = _currentDb.CreateParameter("@p_serieId", serieid);
                parameters[4] = _currentDb.CreateParameter("@p_documentTypeId", documenttypeid);
                parameters[5] = _currentDb.CreateParameter("@p_now", DateTime.Now);

                // The value from `ExecuteCommand` is returned. Zero rows would mean no header
                // matched the three keys.
                return _currentDb.ExecuteCommand(sql, parameters);

            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                // The error is logged and rethrown, so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Counts the receipt's body lines whose referenced document header, matched on type,
        /// series and number, has a `DueValue` below zero. If any exist, it throws a
        /// `DocumentValidationException` with translated message 40589. A `DueValue` of exactly
        /// zero passes.
        /// </summary>
        internal void CheckOverpaidDocuments(Guid documentGuid)
        {
            var parameters = new DbParameter[]
            {
                _currentDb.CreateParameter("@guid", documentGuid)
            };

            string query = @"SELECT 
                            COUNT(*)
                        FROM
                            receiptsbodys AS rb
                                INNER JOIN
                            documentsheaders AS dh ON rb.DocumentTypeId = dh.documenttypeid
                                AND rb.serieid = dh.serieid
                                AND rb.number = dh.number
                        WHERE
                            rb.documentguid = @guid AND dh.duevalue < 0;";

            // COUNT(*) always yields one value, so the conversion receives a number even when no
            // lines match.
            if (Convert.ToInt32(_currentDb.ExecuteScalarCommand(query, parameters)) > 0)
                throw new DocumentValidationException(Language.Translate(40589));
        }

        /// <summary>
        /// Same adjustment as the other overload but keyed on the header `guid`. The absolute
        /// amount is multiplied by -1 when `subtract` is true and by 1 otherwise, and `SyncStamp`
        /// is refreshed.
        /// </summary>
        public Int32 UpdateHeadersDueValue(Guid DocumentGuid, Decimal netAmount, bool subtract)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[4];
                string sql =
                    "UPDATE DocumentsHeaders SET SyncStamp = @p_now, DueValue = DueValue + (@p_netamount * (@p_flow)) WHERE guid = @p_guid;";

                parameters[0] = _currentDb.CreateParameter("@p_netamount", Math.Abs(netAmount));

                if (subtract)
                    parameters[1] = _currentDb.CreateParameter("@p_flow", -1);
                else
                    parameters[1] = _currentDb.CreateParameter("@p_flow", 1);

                parameters[2] = _currentDb.CreateParameter("@p_guid", DocumentGuid);
                parameters[3] = _currentDb.CreateParameter("@p_now", DateTime.Now);

                return _currentDb.ExecuteCommand(sql, parameters);

            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                // Logged, then rethrown unchanged.
                throw;
            }
        }

        /// <summary>
        /// Verifica se um documento suspenso existe.
        /// </summary>
        /// <param name="documentGuid"></param>
        /// <returns></returns>
        public bool SuspendedTransactionExists(Guid documentGuid)
        {
            // Only the suspended headers table is searched. The guid is bound as its string form.
            string sql = @"SELECT COUNT(*) FROM SuspendedDocumentsHeaders WHERE guid = @p_guid;";
            DbParameter[] parameters = {
                _currentDb.CreateParameter("@p_guid", documentGuid.ToString()),
            };

            return Convert.ToInt32(_currentDb.ExecuteScalarCommand(sql, parameters)) > 0;
        }

        /// <summary>
        /// Verifica se um documento existe.
        /// </summary>
        /// <param name="documentGuid"></param>
        /// <returns></returns>
        public bool TransactionExists(Guid documentGuid)
        {
            // Adds the matches in active headers to those in canceled headers, so a canceled
            // document also counts as existing. Suspended documents are not looked at here.
            string sql =
                @"SELECT (SELECT COUNT(*) FROM DocumentsHeaders WHERE guid = @p_guid) + (SELECT COUNT(*) FROM DocHeadersCanceled WHERE guid = @p_guid);";
            DbParameter[] parameters = {
                _currentDb.CreateParameter("@p_guid", documentGuid.ToString()),
            };

            return Convert.ToInt32(_currentDb.ExecuteScalarCommand(sql, parameters)) > 0;
        }

        /// <summary>
        /// Loads the body lines of one document from the table named by `dataTable`, ordered by
        /// `Id`, and turns them into a list of top-level lines. A child line that is not an EcoTax
        /// item either becomes a component of a composite parent or has its totals added to its
        /// parent. Returns null when `GetDataTable` returns null, and rethrows any error after
        /// logging it.
        /// </summary>
        public List<DocumentBodyBE> GetAllDocumentBodyOf(int documentType, int serieId, int Number,
            string dataTable)
        {
            try
            {
                // `dataTable` and the three ints are concatenated into the text, and the
                // extra-info columns come from `_extraInfoHelper.GetFields`. Null `CurrencyId`
                // reads as 1, and a null sort key or holding tax reads as 0.
                string sql = @"SELECT
						DB.Id,
						DB.Session,
						DB.Shift,
						DB.SaleZoneAreaObjectId,
						DB.DocumentTypeId,
						DB.SerieId,
						DB.Number,
						DB.SessionDate,
						DB.CreationUserId,
						DB.CreationDate,
						DB.CloseUserId,
						DB.CloseDate,
						DB.SortNumber,
						DB.SortLevel,
						DB.EntityKeyId,
						DB.ItemKeyId,
						DB.ItemGroupId,
						DB.ItemDescription,
						DB.ItemType,
						DB.Quantity,
						(DB.RetailPrice + 0.000000) AS RetailPrice,
						DB.TaxId,
						DB.TaxValue,
						(DB.Discount + 0.000000) AS Discount,
						DB.DiscountValue,
						(DB.TotalIncome + 0.000000) AS TotalIncome,
						(DB.TotalTaxes + 0.000000) AS TotalTaxes,
						(DB.TotalDiscounts + 0.000000) AS TotalDiscounts,
						(DB.HeaderDiscountAmount + 0.000000) AS HeaderDiscountAmount,
						DB.Total,
						DB.PaymentType,
						DB.Deleted,
						DB.DeletedDate,
						DB.OrderNumber,
						DB.Terminal,
						DB.NumDocCX,
						DB.Bar,
						DB.IdShop,
						DB.ReasonsCancellation,
						DB.Observation,
						DB.IsOffer,
						IFNULL(DB.SortKey, 0) AS SortKey,
						IFNULL(HoldingTaxValue, 0) AS HoldingTaxValue,
						IFNULL(TotalHoldingTaxes, 0) AS TotalHoldingTaxes,
						IFNULL(DB.CurrencyId, 1) AS CurrencyId,
						DB.CurrencyRate,
						XT.DocumentDescription AS TaxDocDescriptionHolder,
						IFNULL(XConfigItemsUnits.Description, '') AS ItemUnitDescription,
						IFNULL(XConfigItemsUnits.ShortName, '') AS ItemUnit,
						DB.PaymentDivisionDiscount,
						DB.ServiceTaxValue,
						DB.ServiceTaxUserId,
						DB.DocumentGuid,
						DB.Guid,
						DB.ParentGuid,
						DB.NetPrice,
						DB.OriginWarehouse,
						DB.DestinationWarehouse,
						DB.DiscountPercent1,
						DB.DiscountPercent2,
						DB.DiscountPercent3,
						DB.TotalNetAmount,
						DB.TotalTaxAmount,
						DB.TotalAmount,
						DB.TaxPointDate,
						DB.Commission,
						DB.StockFlow,
						DB.StockBehavior,
						DB.LastCostPrice,
						DB.AverageCostPrice,
						DB.VolumeCount,
						DB.TaxAmount,
						DB.SecondTaxId,
						DB.SecondTaxAmount,
						DB.SecondTaxValue,
                        DB.Measure1, 
                        DB.Measure2, 
                        DB.Measure3," + _extraInfoHelper.GetFields("DBEX") + @"
					FROM " + dataTable + @" AS DB
                            LEFT JOIN DocumentsBodysExtraInfo AS DBEX
								ON DB.Guid = DBEX.Guid AND DB.DocumentGuid = DBEX.DocumentGuid
							LEFT JOIN xconfigtaxes AS XT
								ON DB.TaxId = XT.Id
							LEFT JOIN ItemsGroups
								ON DB.ItemGroupId = ItemsGroups.Id
							LEFT JOIN Items
								ON DB.ItemKeyId = Items.KeyId

							LEFT JOIN XConfigItemsUnits
								ON Items.UnitOfSale = XConfigItemsUnits.Id
					WHERE

						DB.Number = " + Number.ToString() + @"
						AND

						DB.DocumentTypeId = " + documentType.ToString() + @"
						AND

						DB.SerieId = " + serieId.ToString() + @"
					ORDER BY DB.Id; ";
                DataTable dbData = _currentDb.GetDataTable(sql);

                // If the document type is not in the global configuration, this is null and the
                // FRT/RTF filter below never applies.
                var documentTypeConfig = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == documentType);


                List<DocumentBodyBE> all = new List<DocumentBodyBE>();
                // Child lines read before their parent has been added to `all` are held here and
                // resolved after every row has been read.
                List<DocumentBodyBE> waitForUpdate = new List<DocumentBodyBE>();
                if (dbData != null)
                {
                    int i;

                    for (i = 0; i < dbData.Rows.Count; i++)
                    {
                        DataRow dr = dbData.Rows[i];

                        // Each row is mapped first and then given its extra-info values from the
                        // same row.
                        DocumentBodyBE tempBody = GetDocumentBodyFromDataRow(dr);
                        _extraInfoHelper.Fill(dr, tempBody);


                        //So fazer o procedimento para os artigo que na factura forem composto (Articulo) e que nao sejam do tipo 15(Servico).
                        if (tempBody.ParentGuid != Guid.Empty && tempBody.ItemType != (int)ItemType.EcoTax
                        ) //Sub Documento, ChildDetail - Este é um detalhe com Parent
                        {
                            //Procurar o Pai a se somar este detalhe
                            var Parent = all.FirstOrDefault(x => x.Guid == tempBody.ParentGuid);
                            // Only lines already in `all` can act as parents. A line placed in a
                            // `ChildList` or `Components` is never searched, so its own children
                            // end up as top-level lines in the second pass.
                            if (Parent != null)
                            {
                                // A composite parent keeps the child as a component built with the
                                // parent's quantity. Its totals are not added to the parent.
                                if (Parent.ItemType == (int)ItemType.Composite)
                                {
                                    //Componente de um detalhe
                                    var component = tempBody.ToDetailComponent(Parent.Quantity);

                                    if (Parent.Components == null)
                                        Parent.Components = new List<SalesDocumentDetailComponent>();

                                    Parent.Components.Add(component);
                                }
                                else
                                {
                                    //SubDocument ou subdetail - Somar os valores ao detalhe pai
                                    Parent.TotalIncome += tempBody.TotalIncome;
                                    Parent.Total += tempBody.Total;
                                    Parent.TotalTaxes += tempBody.TotalTaxes;
                                    Parent.TotalAmount += tempBody.TotalAmount;
                                    Parent.TotalNetAmount += tempBody.TotalNetAmount;
                                    Parent.TotalTaxAmount += tempBody.TotalTaxAmount;
                                    Parent.ChildList.Add(tempBody);
                                }
                            }
                            else
                            {
                                // The parent has not been read yet, so this line waits for the
                                // second pass.
                                waitForUpdate.Add(tempBody);
                            }
                        }
                        else
                        {
                            // For invoice types FRT and RTF, top-level lines with negative
                            // quantity are dropped. The comment below describes them as lines from
                            // releasing reserved stock. Children of such a dropped line find no
                            // parent later and become top-level lines.
                            if (documentTypeConfig != null &&
                                (documentTypeConfig.InvoiceType == "FRT" || documentTypeConfig.InvoiceType == "RTF") &&
                                tempBody.Quantity < 0)
                            {
                                //NADA. Na FRT ou RTF estes detalhes negativos provenientes da libertação de stocks reservados devem ser ignorados
                            }
                            else
                            {
                                all.Add(tempBody);
                            }
                        }
                    }

                    //SubDocuments
                    foreach (DocumentBodyBE orphan in waitForUpdate)
                    {
                        // Second pass: the full list is now known, so a parent that came later in
                        // `Id` order can be found.
                        var parent = all.FirstOrDefault(x => x.Guid == orphan.ParentGuid);
                        if (parent != null)
                        {
                            // Same component-or-sum rule as the first pass.
                            if (parent.ItemType == (int)ItemType.Composite)
                            {
                                //Componente de um detalhe
                                var component = orphan.ToDetailComponent(parent.Quantity);

                                if (parent.Components == null)
                                    parent.Components = new List<SalesDocumentDetailComponent>();

                                parent.Components.Add(component);
                            }
                            else
                            {
                                //SubDocument ou subdetail - Somar os valores ao detalhe pai
                                parent.TotalIncome += orphan.TotalIncome;
                                parent.Total += orphan.Total;
                                parent.TotalTaxes += orphan.TotalTaxes;
                                parent.TotalAmount += orphan.TotalAmount;
                                parent.TotalNetAmount += orphan.TotalNetAmount;
                                parent.TotalTaxAmount += orphan.TotalTaxAmount;
                                parent.ChildList.Add(orphan);
                            }
                        }
                        else
                        {
                            // A child whose parent never appeared, or was dropped, is kept as an
                            // ordinary top-level line instead of being lost.
                            all.Add(orphan);
                        }
                    }
                    return all;
                }
                else
                {
                    // Reached only when `GetDataTable` returned null. An empty table gives an
                    // empty list instead.
                    return null;
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                // Errors are logged and rethrown, so a null result never stands for a failure.
                throw;
            }
        }
    }
}
