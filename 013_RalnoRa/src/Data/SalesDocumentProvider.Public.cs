/*
 * Reads and updates sales document headers, bodies and references through the shared `_currentDb`
 * connection, and feeds finished sales into the cashier business-account flow. Conversion tracking
 * is the main path: `UpdateConversionFlag` marks each origin document fully converted only when
 * `HasPendingConversions` (or its SQLite twin) finds no line still open, and for conversions it
 * clears the linked customer checking-account entries. `ClearConversionFlag` and
 * `ForceUpdateConversionFlag` reset or force that flag without the check. Several methods branch
 * on `_currentDb.DbType`, using joined UPDATE/DELETE statements on one engine and a
 * select-then-update with a generated `IN` list of named parameters on SQLite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.BusinessAccountFlow.Operator;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.Business.BusinessAccountFlow;

namespace RalnoRa.Data {
    public partial class SalesDocumentProvider {

        /// <summary>
        /// Returns the signed net sales total for the calendar quarter and year that contain
        /// `createDate`, counting the listed invoice types and subtracting credit notes ('NC'). For
        /// example, an 'FT' of 100 and an 'NC' of 30 in the same quarter give 70.
        /// </summary>
        public decimal GetCurrentStartupSales(DateTime createDate) {
            string sql = @"SELECT 
                            SUM(CASE
                                WHEN InvoiceType = 'NC' THEN - TotalNetAmount
                                ELSE TotalNetAmount
                            END) as Total
                        FROM DocumentsHeaders
                        WHERE
                            InvoiceType IN ('FT' , 'FR', 'FS', 'NC', 'ND')
                            AND YEAR(CreationDate) = YEAR(@p_createDate)
                            AND QUARTER(CreationDate) = QUARTER(@p_createDate);";

            DbParameter[] parameters = new DbParameter[] {
                _currentDb.CreateParameter("@p_createDate", createDate)
            };

            // SUM over no matching rows yields SQL NULL, which can come back as `DBNull` or null;
            // both cases map to 0 below rather than reaching the decimal conversion.
            object consult = _currentDb.ExecuteScalarCommand(sql, parameters);
            decimal total;

            if (consult is DBNull)
                total = 0;
            else if (consult == null)
                total = 0;
            else
                total = StringUtils.StringToDecimal(consult);

            return total;
        }

        /// <summary>
        /// Runs the cashier conversion compensation only when the transaction carries at least one
        /// reference of type `Conversion`; otherwise it returns without creating the compensator.
        /// </summary>
        private void CompensateSaleConversionIfNeeded(ItemTransactionDocument transaction) {
            if (!transaction.DocumentReferences.Any(d => d.RelationType == DocumentRelationType.Conversion)) {
                return;
            }

            CashierSaleConversionCompensator compensator = new CashierSaleConversionCompensator(_currentDb);
            compensator.CompensateCashierSaleConversions(transaction);
        }

        /// <summary>
        /// Registers a saved sale in the cashier flow: it resolves the business account, asks the
        /// helper whether the sale should be received, builds the operation with document data and
        /// detail lines, and saves it through the operator. A failed response is turned into an
        /// exception so the caller's save does not silently continue.
        /// </summary>
        private void ReceiveSaleInCashier(ItemTransactionDocument transaction, bool isNew) {
            // The account id comes from the first payment detail whose `BusinessAccountId` is
            // positive; if none is positive, `FirstOrDefault` yields 0 and the lookup can return
            // null, which is then passed on to `ShouldReceiveSaleInCashier`.
            BusinessAccount businessAccount = GlobalVars.GlobalListBusinessAccount.Find(a => a.Id == transaction.PaymentDetails.Select(i => i.BusinessAccountId).FirstOrDefault(id => id > 0));
            CashierSalesDocumentHelper cashierSalesDocumentHelper = new CashierSalesDocumentHelper(_currentDb);
            if (!cashierSalesDocumentHelper.ShouldReceiveSaleInCashier(transaction, businessAccount)) return;

            CashierSalesDocumentOperation saleOperation = new CashierSalesDocumentOperation() {
                BusinessAccount = businessAccount,
                User = SystemSettings.CurrentUser,
                Terminal = IniFile.TerminalConfiguration,
                DocumentGuid = transaction.Guid,
                DocumentNumber = transaction.Number,
                DocumentSerieId = transaction.Series,
                EntityKeyId = transaction.EntityId,
                DocumentType = transaction.TypeEntity,
                SaleObservation = transaction.Observation,
                IsNew = isNew
            };
            // These builder calls fill POS application data and date rules from the document's
            // creation and due dates before the detail lines are added.
            saleOperation.WithPosApplicationData()
            .WithDocumentDateRules(transaction.CreateDate, transaction.DueDate);
            FillCashierSaleDetails(saleOperation, transaction);

            // The operator persists the whole operation; its error message is the only detail
            // carried into the thrown exception.
            BusinessAccountFlowResponse response = new CashierSalesDocumentOperator(_currentDb).SaveBusinessAccountFlowOperation(saleOperation);
            if (!response.Success) {
                throw new Exception(response.GetErrorMessage());
            }
        }

        /// <summary>
        /// Replaces `SaleDetails` with lines mapped from the payment details, then, when extra info
        /// names a business account (id above 0), appends one more sales line for the full gross
        /// total.
        /// </summary>
        private void FillCashierSaleDetails(CashierSalesDocumentOperation saleOperation, ItemTransactionDocument transaction) {
            saleOperation.SaleDetails = SaleOperationMapping.ToCashierSaleDetails(transaction.PaymentDetails, saleOperation);

            SalesDocumentExtraInfo extraInfo = transaction.ExtraInfo;
            if (extraInfo != null && extraInfo.BusinessAccountId > 0) {
                // The appended line reuses the comment of the first mapped line, or null when the
                // mapping produced no lines.
                saleOperation.SaleDetails.Add(new CashierSaleDetail() {
                    Amount = transaction.GrossTotal,
                    Payment = transaction.PaymentType,
                    Comment = saleOperation.SaleDetails.FirstOrDefault()?.Comment,
                    MovementType = CashierMovementType.sales,
                    SalesDocumentExtraInfo = extraInfo
                });
            }
        }

        /// <summary>
        /// Sets `FullyConverted` back to 0 on every origin document that the given destination
        /// document references with relation type 1 or 2, so those origins are treated as open
        /// again.
        /// </summary>
        public void ClearConversionFlag(Guid CurrentDocGuid) {
            DbParameter[] parameters = new DbParameter[]{
                _currentDb.CreateParameter("@p_guid", CurrentDocGuid)
            };

            DataTable dt;
            // SQLite has no joined UPDATE, so this branch first reads the origin guids and then
            // updates them by an explicit list.
            if(_currentDb.DbType == DataBaseType.SQLLite){
                dt = _currentDb.GetDataTable("SELECT OriginDocumentGuid FROM DocumentsReferences as dr WHERE dr.DestinationDocumentGuid = @p_guid AND dr.relationType IN (1,2);", parameters);

                // Returning on an empty result also avoids building an `IN ()` clause with no
                // members.
                if (dt == null || dt.Rows.Count == 0) return;

                List<string> guids = new List<string>();
                List<DbParameter> updateParameters = new List<DbParameter>();
                // Each row gets its own parameter name from the running count; three rows give
                // `@p_origin0,@p_origin1,@p_origin2` in the `IN` list.
                foreach (DataRow row in dt.Rows) {
                    string parameterName = "@p_origin" + guids.Count;
                    guids.Add(parameterName);
                    updateParameters.Add(_currentDb.CreateParameter(parameterName, row["OriginDocumentGuid"].ToString()));
                }

                string sql = @"
                    UPDATE DocumentsHeaders SET FullyConverted = 0
                    WHERE Guid IN (" + string.Join(",", guids) + ");";

                _currentDb.ExecuteCommand(sql, updateParameters.ToArray());

            } else {
                // One joined statement updates the same origin headers on the other engine; the
                // `USE INDEX` hint names the index the join should use.
                _currentDb.ExecuteCommand(@"
                UPDATE DocumentsHeaders
                INNER JOIN DocumentsReferences USE INDEX (idx_DocumentsReferencesDestinationBodyGuid)
                    ON DocumentsHeaders.Guid = DocumentsReferences.OriginDocumentGuid
                SET DocumentsHeaders.FullyConverted = 0
                WHERE
                    DocumentsReferences.DestinationDocumentGuid = @p_guid
                    AND DocumentsReferences.relationType IN (1,2);", parameters);
            }
        }

        /// <summary>
        /// For each distinct origin document referenced as `Conversion` or `ReferenceOrigin`,
        /// stores whether it is fully converted (true when no pending lines remain). When the
        /// caller's `relationType` is `Conversion`, the checking-account cleanup for
        /// `currentDocGuid` runs once per such origin inside the loop.
        /// </summary>
        public void UpdateConversionFlag(Guid currentDocGuid, List<DocumentReferenceBE> references, DocumentRelationType relationType) {
            // Tracks origin guids already handled, so several references to lines of the same
            // origin document trigger a single check and update.
            HashSet<Guid> checkedDocs = new HashSet<Guid>();
            // The two parameters are created once and their values overwritten on each pass, so
            // every execution reuses the same parameter objects.
            DbParameter[] parameters = new DbParameter[]{
                _currentDb.CreateParameter("@p_value", false),
                _currentDb.CreateParameter("@p_guid", Guid.Empty)
            };

            string sql = "Update documentsHeaders set fullyConverted=@p_value where guid=@p_guid;";

            foreach (DocumentReferenceBE reference in references) {
                if (checkedDocs.Contains(reference.OriginDocumentGuid)) continue;

                if (reference.RelationType == DocumentRelationType.Conversion || reference.RelationType == DocumentRelationType.ReferenceOrigin) {
                    checkedDocs.Add(reference.OriginDocumentGuid);

                    // The pending check uses engine-specific SQL; the value written is the
                    // negation, so an origin with an open line gets `fullyConverted = false`.
                    if (_currentDb.DbType == DataBaseType.MySql) {
                        parameters[0].Value = !HasPendingConversions(reference.OriginDocumentGuid);
                    }else if (_currentDb.DbType == DataBaseType.SQLLite){
                        parameters[0].Value = !HasPendingConversionsSQLITE(reference.OriginDocumentGuid);
                    }


                    // The guid is set after the flag value so the pair always refers to the same
                    // origin before the command runs.
                    parameters[1].Value = reference.OriginDocumentGuid;
                    _currentDb.ExecuteCommand(sql, parameters);
                    if (relationType == DocumentRelationType.Conversion) {
                        if(_currentDb.DbType == DataBaseType.SQLLite){
                            UpdateCheckingAccountSQLITE(currentDocGuid);
                        }else{
                            UpdateCheckingAccount(currentDocGuid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks each distinct origin document referenced as `Conversion` or `ReferenceOrigin` as
        /// fully converted, without checking for pending lines and without touching checking
        /// accounts.
        /// </summary>
        public void ForceUpdateConversionFlag(List<DocumentReferenceBE> references)
        {
            HashSet<Guid> checkedDocs = new HashSet<Guid>();
            DbParameter[] parameters = new DbParameter[]{
                _currentDb.CreateParameter("@p_value", true),
                _currentDb.CreateParameter("@p_guid", Guid.Empty)
            };

            string sql = "Update documentsHeaders set fullyConverted = @p_value where guid = @p_guid;";

            foreach (DocumentReferenceBE reference in references)
            {
                if (checkedDocs.Contains(reference.OriginDocumentGuid)) continue;

                if (reference.RelationType == DocumentRelationType.Conversion || reference.RelationType == DocumentRelationType.ReferenceOrigin)
                {
                    checkedDocs.Add(reference.OriginDocumentGuid);

                    parameters[1].Value = reference.OriginDocumentGuid;
                    _currentDb.ExecuteCommand(sql, parameters);
                }
            }
        }

        /// <summary>
        /// Reports whether the origin document still has a top-level line whose quantity exceeds
        /// the sum already referenced under relation types 1 and 2. For example, a line of 5
        /// referenced by 2 and 3 leaves 0 and is not pending, while one referenced only by 2 leaves
        /// 3 and is.
        /// </summary>
        private bool HasPendingConversions(Guid documentGuid) {
            DbParameter[] parameters = new DbParameter[]{
                _currentDb.CreateParameter("@p_originDocumentGuid", documentGuid)
            };

            // The grouped subquery sums referenced quantity per origin line; the LEFT JOIN keeps
            // lines never referenced, counting them as 0 referenced. Item types 12 and 10 are
            // excluded, and so are lines with a parent guid other than null or the empty guid.
            string sql = @"SELECT 
                            db.guid,
                            db.quantity,
                            dr.Quantity AS refQuant,
                            (db.quantity - IF(ISNULL(dr.Quantity), 0, dr.Quantity)) AS available
                          FROM
                              documentsbodys AS db
                                  LEFT JOIN
                              (SELECT 
                                  OriginBodyGuid, SUM(Quantity) AS quantity
                              FROM
                                  documentsreferences
                              WHERE
                                  (RelationType = 1 OR RelationType = 2) 
                                      AND OriginDocumentGuid = @p_originDocumentGuid
                              GROUP BY OriginBodyGuid) AS dr ON db.guid = dr.OriginBodyGuid
                          WHERE
                              db.DocumentGuid = @p_originDocumentGuid
                              AND db.ItemType <> 12
                              AND db.ItemType <> 10
                              AND db.quantity - IF(ISNULL(dr.Quantity), 0, dr.Quantity) > 0
                              AND (db.ParentGuid IS NULL OR db.ParentGuid = '00000000-0000-0000-0000-000000000000');";

            DataTable dt = _currentDb.GetDataTable(sql, parameters);
            // Any returned row means at least one line is still open; a null table counts as none.
            return (dt != null && dt.Rows.Count > 0);
        }

        /// <summary>
        /// Same check as `HasPendingConversions`, written with `IFNULL` so it runs on SQLite.
        /// </summary>
        private bool HasPendingConversionsSQLITE(Guid documentGuid) {
            DbParameter[] parameters = new DbParameter[]{
                _currentDb.CreateParameter("@p_originDocumentGuid", documentGuid)
            };

            string sql = @"SELECT 
                            db.guid,
                            db.quantity,
                            dr.Quantity AS refQuant,
                            db.quantity - IFNULL(dr.Quantity, 0) AS available
                           FROM
                               documentsbodys AS db
                                   LEFT JOIN
                               (SELECT 
                                   OriginBodyGuid, SUM(Quantity) AS quantity
                               FROM
                                   documentsreferences
                               WHERE
                                   (RelationType = 1 OR RelationType = 2) 
                                       AND OriginDocumentGuid = @p_originDocumentGuid
                               GROUP BY OriginBodyGuid) AS dr ON db.guid = dr.OriginBodyGuid
                           WHERE
                               db.DocumentGuid = @p_originDocumentGuid
                               AND db.ItemType <> 12
                               AND db.ItemType <> 10
                               AND db.quantity - IFNULL(dr.Quantity, 0) > 0
                               AND (db.ParentGuid IS NULL OR db.ParentGuid = '00000000-0000-0000-0000-000000000000');";

            DataTable dt = _currentDb.GetDataTable(sql, parameters);
            return (dt != null && dt.Rows.Count > 0);
        }

        /// <summary>
        /// Sends two statements in one command: it deletes the customer checking-account rows of
        /// origin documents that the given document references with relation type 2 and whose
        /// configured document type is 0, then sets `duevalue` to 0 on those same origin headers.
        /// </summary>
        private void UpdateCheckingAccount(Guid documentGuid) {
            // Checking-account rows are matched to headers by document type, series and number
            // rather than by guid.
            string sql = @"
                DELETE cac.*
                FROM checkingaccountcustomers AS cac
                INNER JOIN documentsheaders AS dh
                    ON dh.documenttypeid = cac.documenttypeid AND dh.serieid = cac.serieid AND dh.number = cac.docnumber
                INNER JOIN xconfigDocumentsTypes AS xcdt
                    ON dh.DocumentTypeId = xcdt.Id
                INNER JOIN documentsreferences AS dr
                    ON dh.guid = dr.origindocumentguid 
                WHERE
                    dr.RelationType = 2
                    AND xcdt.DocumentType = 0            
                    AND dr.destinationdocumentguid = @p_guid;

                UPDATE documentsheaders AS dh
                INNER JOIN documentsreferences AS dr
                    ON dh.guid = dr.origindocumentguid
                INNER JOIN xconfigDocumentsTypes AS xcdt
                    ON dh.DocumentTypeId = xcdt.Id
                SET 
                    dh.duevalue = 0
                WHERE
                    dr.RelationType = 2
                    AND xcdt.DocumentType = 0            
                    AND dr.destinationdocumentguid = @p_guid;
            ";
            DbParameter[] parameters = new DbParameter[] { _currentDb.CreateParameter("@p_guid", documentGuid) };
            _currentDb.ExecuteCommand(sql, parameters);
        }

        /// <summary>
        /// SQLite version of `UpdateCheckingAccount`: with no joined DELETE or UPDATE, it selects
        /// the affected checking-account ids and origin guids with the same join conditions and
        /// then acts on each set through generated parameter lists.
        /// </summary>
        private void UpdateCheckingAccountSQLITE(Guid documentGuid) {
            DbParameter[] parameters = new DbParameter[] { _currentDb.CreateParameter("@p_guid", documentGuid) };
            string sql = @"
                SELECT cac.Id FROM checkingaccountcustomers AS cac
                INNER JOIN documentsheaders AS dh
                    ON dh.documenttypeid = cac.documenttypeid AND dh.serieid = cac.serieid AND dh.number = cac.docnumber
                INNER JOIN xconfigDocumentsTypes AS xcdt
                    ON dh.DocumentTypeId = xcdt.Id
                INNER JOIN documentsreferences AS dr
                    ON dh.guid = dr.origindocumentguid 
                WHERE
                    dr.RelationType = 2
                    AND xcdt.DocumentType = 0            
                    AND dr.destinationdocumentguid = @p_guid;
            ";

            DataTable dt = _currentDb.GetDataTable(sql, parameters);

            // `dt?.Rows.Count > 0` is false when the table is null or empty, so no `DELETE` with
            // an empty `IN` list is ever sent.
            if (dt?.Rows.Count > 0) {
                List<string> ids = new List<string>();
                List<DbParameter> deleteParameters = new List<DbParameter>();
                foreach (DataRow row in dt.Rows) {
                    string parameterName = "@p_id" + ids.Count;
                    ids.Add(parameterName);
                    deleteParameters.Add(_currentDb.CreateParameter(parameterName, row["Id"]));
                }
                // Ids are bound as parameters named `@p_id0`, `@p_id1`, and so on; only the
                // parameter names are joined into the SQL text.
                _currentDb.ExecuteCommand("DELETE FROM checkingaccountcustomers WHERE Id IN (" + String.Join(",", ids) + ");", deleteParameters.ToArray());
            }

            // The second lookup reuses the same `@p_guid` parameter array; `DISTINCT` keeps an
            // origin with several matching references from appearing twice in the update list.
            sql = @"
                SELECT DISTINCT dh.Guid FROM DocumentsHeaders AS dh
                INNER JOIN documentsreferences AS dr
                    ON dh.guid = dr.origindocumentguid
                INNER JOIN xconfigDocumentsTypes AS xcdt
                    ON dh.DocumentTypeId = xcdt.Id
                WHERE
                    dr.RelationType = 2
                    AND xcdt.DocumentType = 0            
                    AND dr.destinationdocumentguid = @p_guid;
            ";

            dt = _currentDb.GetDataTable(sql, parameters);
            if (dt?.Rows.Count > 0) {
                List<string> guids = new List<string>();
                List<DbParameter> updateParameters = new List<DbParameter>();
                foreach (DataRow row in dt.Rows) {
                    string parameterName = "@p_doc" + guids.Count;
                    guids.Add(parameterName);
                    updateParameters.Add(_currentDb.CreateParameter(parameterName, row["Guid"].ToString()));
                }
                _currentDb.ExecuteCommand("UPDATE DocumentsHeaders SET DueValue = 0 WHERE Guid IN (" + String.Join(",", guids) + ");", updateParameters.ToArray());
            }
        }

        /// <summary>
        /// Returns the open lines of an origin document keyed by line guid, counting only
        /// references of the given relation type; for each line it reports quantity, referenced
        /// quantity and available remainder, using the same top-level and item-type filters as
        /// `HasPendingConversions`.
        /// </summary>
        public Dictionary<Guid, PendingConversionDetail> GetPendingConversions(Guid documentGuid, DocumentRelationType relationType) {
            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(_currentDb.CreateParameter("@p_relationType", (int)relationType));
            parameters.Add(_currentDb.CreateParameter("@p_originDocumentGuid", documentGuid));
            string sql = @"SELECT 
                            db.guid,
                            db.ItemKeyId,
                            db.quantity,
                            dr.Quantity AS RefQuant,
                            (db.quantity - IF(ISNULL(dr.Quantity), 0, dr.Quantity)) AS Available
                        FROM
                            documentsbodys AS db
                                LEFT JOIN
                            (SELECT 
                                OriginBodyGuid, SUM(Quantity) AS quantity
                            FROM
                                documentsreferences
                            WHERE
                                RelationType = @p_relationType
                                    AND OriginDocumentGuid = @p_originDocumentGuid
                            GROUP BY OriginBodyGuid) AS dr ON db.guid = dr.OriginBodyGuid
                        WHERE
                            db.DocumentGuid = @p_originDocumentGuid
                                AND db.ItemType <> 12
                                AND db.ItemType <> 10
                                AND db.quantity - IF(ISNULL(dr.Quantity), 0, dr.Quantity) > 0
                                AND (db.ParentGuid IS NULL OR db.ParentGuid = '00000000-0000-0000-0000-000000000000');";

            DataTable dt = _currentDb.GetDataTable(sql, parameters.ToArray());
            Dictionary<Guid, PendingConversionDetail> result = new Dictionary<Guid, PendingConversionDetail>();

            // The query selects lowercase `guid` and `quantity`, and `DataRow` column lookup falls
            // back to a case-insensitive match, so `Guid` and `Quantity` resolve to them.
            foreach (DataRow row in dt.Rows) {
                if (row != null) {
                    PendingConversionDetail detail = new PendingConversionDetail();
                    if (!row.IsNullOrNotExists("Guid")) detail.DocumentBodyGuid = new Guid(row["Guid"].ToString());
                    if (!row.IsNullOrNotExists("Quantity")) detail.Quantity = Convert.ToDecimal(row["Quantity"]);
                    if (!row.IsNullOrNotExists("RefQuant")) detail.RefQuantity = Convert.ToDecimal(row["RefQuant"]);
                    if (!row.IsNullOrNotExists("Available")) detail.Available = Convert.ToDecimal(row["Available"]);
                    if (!row.IsNullOrNotExists("ItemKeyId")) detail.ItemKeyId = row["ItemKeyId"].ToString();
                    // `Add` throws on a repeated key, so this relies on each row carrying a
                    // distinct body guid.
                    result.Add(detail.DocumentBodyGuid, detail);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the `Closed` flag of one document header, identified by guid.
        /// </summary>
        public void SetDocumentClosedFlag(Guid DocumentGuid, bool flag) {
            DbParameter[] parameters = new DbParameter[]{
                _currentDb.CreateParameter("@p_closed", flag),
                _currentDb.CreateParameter("@p_guid", DocumentGuid)
            };

            string sql = "UPDATE DocumentsHeaders SET Closed = @p_closed WHERE Guid = @p_guid;";
            _currentDb.ExecuteCommand(sql, parameters);
        }

        public void UpdateDocumentData(Guid DocumentGuid, List<KeyValuePair<string, object>> data) {
            if (data == null || data.Count == 0) return;

            // One extra slot holds the guid parameter that is filled after the loop.
            DbParameter[] parameters = new DbParameter[data.Count + 1];

            string sql = "Update documentsHeaders set ";
            // Only the first assignment omits the leading comma, which keeps the SET list well
            // formed.
            for (int i = 0; i < data.Count; i++) {
                DbParameter param = _currentDb.CreateParameter("@p_" + data[i].Key, data[i].Value);
                parameters[i] = param;

                if (i == 0) {
                    sql += String.Format("{0} = {1}", data[i].Key, param.ParameterName);
                } else {
                    sql += String.Format(",{0} = {1}", data[i].Key, param.ParameterName);
                }
            }

            parameters[data.Count] = _currentDb.CreateParameter("@p_guid", DocumentGuid);

            sql += " where guid = @p_guid;";
            _currentDb.ExecuteCommand(sql, parameters);
        }

        /// <summary>
        /// Convenience overload that wraps type, series and number into a `DocumentIdentifier`.
        /// </summary>
        public Guid GetDocumentGuid(int typeId, int seriesId, int number) {
            return GetDocumentGuid(new DocumentIdentifier(typeId, seriesId, number));
        }

        /// <summary>
        /// Finds a document's guid by type, series and number, looking first in active headers and
        /// then in cancelled headers; the `{0}` placeholder takes the table name.
        /// </summary>
        public Guid GetDocumentGuid(DocumentIdentifier docIdentifier) {
            string sql = @"SELECT Guid FROM {0} WHERE DocumentTypeId = @p_documentTypeId AND SerieId = @p_serieId AND Number = @p_number;";

            List<DbParameter> parameters = new List<DbParameter>();
            parameters.Add(_currentDb.CreateParameter("@p_documentTypeId", docIdentifier.Type));
            parameters.Add(_currentDb.CreateParameter("@p_serieId", docIdentifier.Series));
            parameters.Add(_currentDb.CreateParameter("@p_number", docIdentifier.Number));

            DataRow row = _currentDb.GetDataRow(String.Format(sql, "DocumentsHeaders"), parameters.ToArray());

            if (row != null && !row.IsNull("Guid")) {
                return new Guid(row["Guid"].ToString());
            }

            // The same parameter objects are bound again for the cancelled-headers query;
            // `ToArray` builds a new array but holds the same parameters.
            row = _currentDb.GetDataRow(String.Format(sql, "DocHeadersCanceled"), parameters.ToArray());
            if (row != null && !row.IsNull("Guid")) {
                return new Guid(row["Guid"].ToString());
            }

            // `Guid.Empty` means the identifier was found in neither table.
            return Guid.Empty;
        }

        /// <summary>
        /// Counts suspended headers for one document type, series and entity.
        /// </summary>
        public int GetSuspendedDocumentsCount(int documentTypeId, int serieId, string entityKeyId) {
            string sql = "SELECT COUNT(*) FROM suspendeddocumentsheaders WHERE DocumentTypeId=@p_documentTypeId AND SerieId=@p_serieId AND EntityKeyId=@p_entityKeyId;";
            DbParameter[] parameters = new DbParameter[]{
                _currentDb.CreateParameter("@p_documentTypeId", documentTypeId),
                _currentDb.CreateParameter("@p_serieId", serieId),
                _currentDb.CreateParameter("@p_entityKeyId", entityKeyId)
            };
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand(sql, parameters));
        }

        /// <summary>
        /// Counts the entity's advancement invoices ('FT', 'FR', 'FS' with document type 0 and
        /// `IsAdvancement` set) that are not yet fully deducted.
        /// </summary>
        public int GetAdvancementDocumentCount(string entityKeyId) {
            DbParameter[] parameters = new DbParameter[]{
                _currentDb.CreateParameter("@p_entityKeyId", entityKeyId)
            };
            // Deducted value is the sum of destination line net price times referenced quantity
            // for relation types 13 and 1. A document counts when it has no such reference, or
            // when the deducted amount rounded to 2 decimals is below its rounded net total: 60.00
            // against 100.00 counts, while 100.00 against 100.00 does not.
            string sql = @"SELECT 
	                        count(*)
                        FROM
	                        documentsHeaders AS dh
		                        INNER JOIN
	                        xconfigdocumentstypes AS doctypes ON dh.documentTypeId = doctypes.id
		                        LEFT JOIN
	                        (SELECT 
                            dr.OriginDocumentGuid, SUM(db.NetPrice * dr.Quantity) as deducted
                        FROM
                            documentsbodys AS db
                                INNER JOIN
                            DocumentsReferences AS dr ON db.guid = dr.DestinationBodyGuid
                        WHERE
                            dr.RelationType = 13 OR dr.RelationType = 1
                        GROUP BY dr.OriginDocumentGuid) AS dr ON dh.Guid = dr.OriginDocumentguid
                        WHERE
	                        doctypes.documenttype = 0
		                        AND doctypes.IsAdvancement = 1
		                        AND docTypes.InvoiceType IN ('FT' , 'FR', 'FS')
		                        AND (dr.OriginDocumentguid IS NULL OR ROUND(IFNULL(dr.deducted, 0), 2) < ROUND(IFNULL(dh.TotalNetAmount, 0), 2))
                                    AND dh.EntityKeyId = @p_entityKeyId;";
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand(sql, parameters));
        }

        /// <summary>
        /// Overload that reads the attributes of the given detail by its guid.
        /// </summary>
        public List<ItemAttributeElement> GetDetailAttributes(DocumentDetail detail) {
            return GetDetailAttributes(detail.Guid);
        }

        /// <summary>
        /// Returns the attribute and value pairs stored for one detail line, ordered by attribute
        /// id; the list is empty when nothing is stored.
        /// </summary>
        public List<ItemAttributeElement> GetDetailAttributes(Guid guid) {
            List<ItemAttributeElement> attributes = new List<ItemAttributeElement>();
            DbParameter[] parameters = new DbParameter[] {
                _currentDb.CreateParameter("@p_detailGuid", guid)
            };

            string sql = "Select AttributeId, AttributeValueId from detailitemattributesmapping where DetailGuid = @p_detailGuid Order By AttributeId;";

            DataTable dt = _currentDb.GetDataTable(sql, parameters);
            if (dt != null && dt.Rows.Count > 0) {
                for (int i = 0; i < dt.Rows.Count; i++) {
                    int attribute = Convert.ToInt32(dt.Rows[i]["AttributeId"].ToString());
                    int attributeValue = Convert.ToInt32(dt.Rows[i]["AttributeValueId"].ToString());
                    
                    // Pairs with an attribute or value id of 0 or below are skipped.
                    if (attribute > 0 && attributeValue > 0) {
                        attributes.Add(new ItemAttributeElement(attribute, attributeValue));
                    }
                }
            }

            return attributes;
        }

        /// <summary>
        /// Groups attribute rows by `DetailGuid` into one list per detail; a null table gives an
        /// empty dictionary.
        /// </summary>
        private Dictionary<Guid, List<ItemAttributeElement>> GetAllAttributes(DataTable attributesTable) {
            Dictionary<Guid, List<ItemAttributeElement>> result = new Dictionary<Guid, List<ItemAttributeElement>>();
            if (attributesTable == null) return result;

            for (int i = 0; i < attributesTable.Rows.Count; i++) {
                DataRow row = attributesTable.Rows[i];
                // `Guid.Parse` throws if a row holds something other than a guid string, which
                // stops the whole grouping.
                Guid guid = Guid.Parse(row["DetailGuid"].ToString());
                int attribute = Convert.ToInt32(row["AttributeId"].ToString());
                int attributeValue = Convert.ToInt32(row["AttributeValueId"].ToString());

                // A detail gets a key as soon as any of its rows is seen, so it can map to an
                // empty list when all its pairs fail the positive-id check.
                if (!result.ContainsKey(guid)) {
                    result.Add(guid, new List<ItemAttributeElement>());
                }

                if (attribute > 0 && attributeValue > 0) {
                    result[guid].Add(new ItemAttributeElement(attribute, attributeValue));
                }
            }

            return result;
        }
    }
}
