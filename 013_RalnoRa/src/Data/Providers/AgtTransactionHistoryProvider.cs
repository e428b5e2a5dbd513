/*
 * Stores and reads AgtTransactionHistory rows through one DbUniversal instance and maps them to
 * AgtTransactionHistory entities. It also builds an invoice status report by joining that table
 * with document, receipt and canceled-document headers. Save either inserts, or updates
 * conditionally: it first calls GetDocumentGuidByRequestId to see whether the entity's RequestId
 * is already stored, then builds the UPDATE text from the answer. GetInvoiceStatusList fills a
 * templated UNION query through ApplyFiltersToQuery, maps each row with MapDataRowToInvoiceStatus
 * and can collapse paired rows with UnifyCanceledInvoices. GetDocumentGuid, GetAll, Save and
 * Delete log and rethrow errors; the lookup, report and status-update methods log them and return
 * an empty, null or false result instead.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Serviço responsável pela gestão dos documentos fiscais enviados e recebidos pela Autoridade Tributária
    /// </summary>
    public class AgtTransactionHistoryProvider : IEntityProvider<AgtTransactionHistory>, IEntityProvider<AgtTransactionHistory, string>
    {
        /// <summary>
        /// The database every query of this instance uses; it is set once in a constructor and
        /// never reassigned.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Base SELECT shared by GetDocumentGuid and GetAll, which append their own WHERE or ORDER
        /// BY. GetFromDataRow reads these columns by name.
        /// </summary>
        readonly string _sql = "SELECT docId, DocumentGuid, DocNumber, SerieId, DocStatus, DocType, ErrorDescription, SynTimestamp, RequestId, CreateDate, SubmissionId FROM AgtTransactionHistory";

        /// <summary>
        /// Reads Db.CurrentDatabase once, at construction, and keeps that reference for the life of
        /// the instance.
        /// </summary>
        public AgtTransactionHistoryProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Binds the provider to the given database instead of the current global one.
        /// </summary>
        public AgtTransactionHistoryProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Lookup by string key is not supported and always throws. Use GetDocumentGuid to find a
        /// row by its document Guid.
        /// </summary>
        public AgtTransactionHistory Get(string primaryKey)
        {
            throw new NotSupportedException();
        }

        public AgtTransactionHistory GetDocumentGuid(Guid documentGuid)
        {
            // Appends a parameterised WHERE to the shared base SELECT, so no key value is
            // concatenated into the SQL.
            string sql = _sql + " WHERE DocumentGuid = @p_documentGuid;";
            try
            {
                var parameters = new[] {
                    _currentDb.CreateParameter("@p_documentGuid", documentGuid)
                };

                var dt = _currentDb.GetDataTable(sql, parameters);
                // Only the first matching row is mapped. If no row matches, the method falls
                // through to return null.
                if (dt.Rows.Count > 0)
                    return GetFromDataRow(dt.Rows[0]);
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown unchanged, so callers still see the
                // original failure.
                Log.Write(ex);
                throw;
            }

            return null;
        }
        public List<AgtTransactionHistory> GetAll()
        {
            // Newest rows first, by CreateDate.
            string sql = _sql + " ORDER BY CreateDate DESC;";
            List<AgtTransactionHistory> result = new List<AgtTransactionHistory>();
            try
            {
                DataTable dt = _currentDb.GetDataTable(sql);
                foreach (DataRow dr in dt.Rows)
                {
                    // A row whose columns fail to parse throws out of the loop, so the caller gets
                    // an exception rather than a partial list.
                    result.Add(GetFromDataRow(dr));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }

            return result;
        }
        public bool Save(AgtTransactionHistory entity, bool isNew)
        {
            try
            {
                // When isNew is true, every column is written from the entity, DocId included, so
                // the caller must supply it.
                if (isNew)
                {
                    // Inserir novo registro
                    string sql = @"INSERT INTO AgtTransactionHistory 
                                (DocId, DocumentGuid, DocNumber, SerieId, DocStatus,DocType,ErrorDescription, SynTimestamp, RequestId, CreateDate, SubmissionId) 
                                VALUES (@p_docId, @p_documentGuid, @p_docNumber, @p_serieId, @p_docStatus, @p_docType, @p_errorDescription, @p_synTimestamp, @p_requestId, @p_createDate, @p_submissionId);";

                    var parameters = BuildParameters(entity);
                    // Succeeds only when the command reports exactly one affected row.
                    return _currentDb.ExecuteCommand(sql, parameters) == 1;
                }
                else
                {
                    // Verificar se RequestId está preenchido e não é vazio
                    bool hasRequestId = !string.IsNullOrWhiteSpace(entity.RequestId);

                    // Verificar se RequestId já existe na base de dados
                    bool requestIdExists = hasRequestId && GetDocumentGuidByRequestId(entity.RequestId) != Guid.Empty;

                    // Construir SQL UPDATE dinamicamente
                    string sql = "UPDATE AgtTransactionHistory SET DocStatus = @p_docStatus, ErrorDescription = @p_errorDescription, SynTimestamp = @p_synTimestamp";

                    // Atualizar RequestId e SubmissionId apenas se RequestId estiver preenchido 
                    // e ainda não existir na base de dados
                    if (hasRequestId && !requestIdExists)
                    {
                        // Worked cases: a RequestId "R1" not yet in the table sets RequestId and
                        // SubmissionId and matches on DocumentGuid only. If "R1" is already
                        // stored, only the status, error and timestamp columns change, and the row
                        // must also carry RequestId "R1". A blank or whitespace RequestId updates
                        // only the status fields. A failed lookup returns Guid.Empty, so it
                        // behaves as "not stored".
                        sql += ", RequestId = @p_requestId, SubmissionId = @p_submissionId";
                    }

                    // Rows are addressed by DocumentGuid, not by DocId.
                    sql += " WHERE DocumentGuid = @p_documentGuid";

                    // Se RequestId existe, incluir condição para garantir que é o registro correto
                    if (requestIdExists)
                        sql += " AND RequestId = @p_requestId";

                    sql += ";";

                    // The full parameter set built for the INSERT is passed here too; the UPDATE
                    // text refers only to the names it actually contains.
                    var parameters = BuildParameters(entity);
                    // Returns false when no row matched, for example when RequestId was already
                    // stored on a row with a different DocumentGuid.
                    return _currentDb.ExecuteCommand(sql, parameters) == 1;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Delete(AgtTransactionHistory entity)
        {
            // Deletion is keyed on DocId; DocumentGuid and RequestId are ignored.
            string sql = "DELETE FROM AgtTransactionHistory WHERE DocId = @p_id;";

            try
            {
                return _currentDb.ExecuteCommand(sql, new[] { _currentDb.CreateParameter("@p_id", entity.DocId) }) == 1;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Not supported; always throws.
        /// </summary>
        public void Fill(AgtTransactionHistory Entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Obtém o DocumentGuid da AgtTransactionHistory pelo RequestId
        /// </summary>
        /// <param name="requestId">RequestId para procurar</param>
        /// <returns>DocumentGuid se encontrado, Guid.Empty caso contrário</returns>
        public Guid GetDocumentGuidByRequestId(string requestId)
        {
            // Errors are logged and swallowed, so a query or parse failure returns Guid.Empty, the
            // same value as "not found".
            try
            {
                // There is no ORDER BY or LIMIT, so if several rows share a RequestId, only the
                // first row returned is used.
                string sql = @"SELECT DocumentGuid 
                              FROM AgtTransactionHistory 
                              WHERE RequestId = @p_requestId";

                var parameters = new[] {
                    _currentDb.CreateParameter("@p_requestId", requestId)
                };

                var dt = _currentDb.GetDataTable(sql, parameters);
                // A matching row with a NULL DocumentGuid is treated as not found.
                if (dt != null && dt.Rows.Count > 0 && !dt.Rows[0].IsNull("DocumentGuid"))
                {
                    // Text that is not a valid Guid makes Guid.Parse throw; the catch turns that
                    // into Guid.Empty.
                    return Guid.Parse(dt.Rows[0]["DocumentGuid"].ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Verifica se existe pelo menos um registo na tabela AgtTransactionHistory com RequestId válido
        /// </summary>
        /// <returns>true se existe pelo menos um registo com RequestId, false caso contrário</returns>
        public bool HasAgtTransactionHistory()
        {
            // Only rows with a non-blank RequestId are counted. A table holding only NULL or empty
            // RequestIds gives 0.
            DataRow countRow = _currentDb.GetDataRow(@"SELECT COUNT(*) AS Count 
                                                   FROM AgtTransactionHistory 
                                                   WHERE RequestId IS NOT NULL AND RequestId <> '';");
            // A missing row or a NULL count both yield false.
            return countRow != null && !countRow.IsNull("Count") && Convert.ToInt32(countRow["Count"]) > 0;
        }

        /// <summary>
        /// Unifies documents that appear twice with different RequestIds, keeping only the later one
        /// with a message stating that the document was annulled and communicated
        /// </summary>
        /// <param name="source">The source list of invoice status data</param>
        /// <returns>Filtered list with duplicates removed and the kept duplicate's message updated</returns>
        private static List<InvoiceStatusData> UnifyCanceledInvoices(List<InvoiceStatusData> source)
        {
            // An empty list is returned as it is.
            if (!source.Any())
                return source ?? new List<InvoiceStatusData>();

            // Groups on the Document key that MapDataRowToInvoiceStatus builds from type, series
            // and number, so a canceled header and its live counterpart with the same numbering
            // fall into one group.
            var duplicatesCanceled = source
                .GroupBy(x => x.Document)
                .ToList();

            var result = new List<InvoiceStatusData>(source.Count);

            foreach (var grouped in duplicatesCanceled)
            {
                // Sorting by CreationDate puts the later entry at index 1.
                var ddifrun = grouped.OrderBy(x => x.CreationDate).ToList();
                // Example: two rows for one Document, RequestId "A" created at 10:00 and "B" at
                // 11:00, collapse to the "B" row with its message replaced. Groups of one row, of
                // three or more rows, or of two rows with equal RequestIds are kept whole.
                if (ddifrun.Count == 2 && ddifrun[0].RequestId != ddifrun[1].RequestId)
                {
                    InvoiceStatusData item = ddifrun[1];
                    // This fixed Portuguese text replaces any ErrorDescription the kept row
                    // carried.
                    item.Message = $"O Documento {grouped.Key} foi anulado é comunicado pela AGT";
                    result.Add(item);
                }
                else
                {
                    result.AddRange(ddifrun);
                }
            }

            // Grouping reorders the rows, so chronological order is restored. OrderBy is stable,
            // so ties keep their order within a group.
            return result
                .OrderBy(x => x.CreationDate)
                .ToList();
        }

        /// <summary>
        /// Maps a DataRow to an InvoiceStatusData object
        /// </summary>
        /// <param name="dr">DataRow to map</param>
        /// <returns>InvoiceStatusData object</returns>
        private InvoiceStatusData MapDataRowToInvoiceStatus(DataRow dr)
        {
            // DocumentType, Series and Number go through Convert.ToInt32 here, before the IsNull
            // checks below.
            var document= new DocumentIdentifier(
                Convert.ToInt32(dr["DocumentTypeId"]),
                Convert.ToInt32(dr["Series"]),
                Convert.ToInt32(dr["Number"]));

            // NULL text columns become "". A NULL DocStatus, as with a canceled header that has no
            // history row, shows the description of FiscalDocumentStatus.D, and a NULL DocType
            // becomes Normal. Enum.Parse accepts either an enum name or numeric text such as "1".
            return new InvoiceStatusData
            {
                Document = document.ToString(),
                Number = dr.IsNull("Number") ? "" : dr["Number"].ToString(),
                DocumentType = dr.IsNull("TypeDescription") ? "" : dr["TypeDescription"].ToString(),
                DocumentKeyId = dr["DocTypeKeyId"].ToString(),
                Serie = dr.IsNull("Series") ? "" : dr["Series"].ToString(),
                RequestId = dr.IsNull("RequestId") ? "" : dr["RequestId"].ToString(),
                Status = dr.IsNull("DocStatus") ? AgtApiHelper.GetDocumentStatusDescription(FiscalDocumentStatus.D) : AgtApiHelper.GetDocumentStatusDescription((FiscalDocumentStatus)Enum.Parse(typeof(FiscalDocumentStatus), dr["DocStatus"].ToString())),
                DocType = dr.IsNull("DocType") ? AgtDocumentType.Normal : (AgtDocumentType)Enum.Parse(typeof(AgtDocumentType), dr["DocType"].ToString()),
                Message = dr.IsNull("ErrorDescription") ? "" : dr["ErrorDescription"].ToString(),
                DocumentGuid = dr.IsNull("GuidHistory") ? "" : dr["GuidHistory"].ToString(),
                Terminal = Convert.ToInt32(dr["Terminal"]),
                // O parse falha se a data estiver fora do formato aceite pelo .NET (ex: dia/mês inválido).
                CreationDate = DateTime.Parse(dr["CreationDate"].ToString())
            };
        }

        /// <summary>
        /// Applies common filters to a SQL query
        /// </summary>
        /// <param name="sql">SQL query to modify</param>
        /// <param name="serieId">Filter by series ID (optional)</param>
        /// <param name="documentTypeId">Filter by document type ID (optional)</param>
        /// <param name="statusFilter">Filter by AGT status (optional): 1 - Com Comunicação, 2 - Sem Comunicação and 0 - Todos</param>
        /// <returns>SQL query with filters applied</returns>
        private string ApplyFiltersToQuery(string sql, DateTime startDate, DateTime endDate, out List<DbParameter> parameters, int? serieId = null, int? documentTypeId = null, int? statusFilter = null)
        {
            // Adicionar filtros condicionais após os campos do agthistory (AgtTransactionHistory)
            // Os alias não conflitam porque agthistory adiciona campos ao SELECT
            string sqlFilterConditionsDocHeader = "";
            // Three fragments, one per UNION branch of GetInvoiceStatusList, because each branch
            // uses its own table alias.
            string sqlFilterConditionsReceiptHeader = "";
            string sqlFilterConditionsCanceledHeader = "";

            // A fresh list is created on every call; the caller receives it through the out
            // parameter.
            parameters = new List<DbParameter>();

            // Both null and 0 mean "no series filter". Documents whose SerieId is 0 therefore
            // cannot be selected on their own.
            if (serieId.HasValue && serieId != 0)
            {
                sqlFilterConditionsDocHeader += " AND DocHeader.SerieId = @p_serieId";
                sqlFilterConditionsReceiptHeader += " AND ReceiptHeader.SerieId = @p_serieId";
                sqlFilterConditionsCanceledHeader += " AND CanceledHeader.SerieId = @p_serieId";
                // One parameter serves all three branches, because they share the name @p_serieId.
                parameters.Add(_currentDb.CreateParameter("@p_serieId", serieId.Value));
            }

            // Both null and 0 mean "no document type filter".
            if (documentTypeId.HasValue && documentTypeId != 0)
            {
                sqlFilterConditionsDocHeader += " AND DocHeader.DocumentTypeId = @p_documentTypeId";
                sqlFilterConditionsReceiptHeader += " AND ReceiptHeader.DocumentTypeId = @p_documentTypeId";
                sqlFilterConditionsCanceledHeader += " AND CanceledHeader.DocumentTypeId = @p_documentTypeId";
                parameters.Add(_currentDb.CreateParameter("@p_documentTypeId", documentTypeId.Value));
            }

            // Filtro por status AGT (comunicado/não comunicado)
            if (statusFilter.HasValue && statusFilter.Value > 0)
            {
                string sqlStatusFilter;
                // 1 keeps rows that have a non-blank RequestId. Because canceled headers are
                // left-joined, a canceled document with no history row has a NULL RequestId and
                // counts under 2.
                if (statusFilter.Value == 1) // Com Comunicação (tem RequestId)
                {
                    // The parentheses keep the IS NOT NULL and <> '' tests together after the
                    // preceding ANDs.
                    sqlStatusFilter = " AND (agthistory.RequestId IS NOT NULL AND agthistory.RequestId <> '')";
                }
                else if (statusFilter.Value == 2) // Sem Comunicação (sem RequestId)
                {
                    // The OR is bracketed so it does not break out of the surrounding AND chain.
                    sqlStatusFilter = " AND (agthistory.RequestId IS NULL OR agthistory.RequestId = '')";
                }
                else
                {
                    // Positive values other than 1 or 2, for example 3, add no condition. Values
                    // of 0 or less never reach this branch.
                    sqlStatusFilter = string.Empty;
                }

                sqlFilterConditionsDocHeader += sqlStatusFilter;
                sqlFilterConditionsReceiptHeader += sqlStatusFilter;
                sqlFilterConditionsCanceledHeader += sqlStatusFilter;
            }

            // Dates are sent as yyyy-MM-dd text and compared with date(), so the time of day is
            // dropped and both ends are whole days. An endDate at 08:30 still includes documents
            // created at 23:59 that day.
            parameters.Add(_currentDb.CreateParameter("@p_startDate", startDate.ToString("yyyy-MM-dd")));
            parameters.Add(_currentDb.CreateParameter("@p_endDate", endDate.ToString("yyyy-MM-dd")));

            // Aplicar os filtros na posição correta (imediatamente após o JOIN do agthistory)
            sql = sql.Replace("{FilterConditionsDocHeader}", sqlFilterConditionsDocHeader);
            // Replace leaves the SQL unchanged when a placeholder is absent, so that branch simply
            // gets no extra filter.
            sql = sql.Replace("{FilterConditionsReceiptHeader}", sqlFilterConditionsReceiptHeader);
            sql = sql.Replace("{FilterConditionsCanceledHeader}", sqlFilterConditionsCanceledHeader);
            return sql;

        }

        /// <summary>
        /// DocId, DocumentGuid, SerieId, SubmissionId, DocStatus, DocType, SynTimestamp and
        /// CreateDate are parsed from ToString(). A NULL in any of them becomes "", which the
        /// matching Parse rejects with an exception.
        /// </summary>
        private AgtTransactionHistory GetFromDataRow(DataRow dr)
        {
            if (dr == null) return null;

            return new AgtTransactionHistory()
            {
                DocId = int.Parse(dr["DocId"].ToString()),
                DocumentGuid = Guid.Parse(dr["DocumentGuid"].ToString()),
                DocNumber = dr["DocNumber"].ToString(),
                SerieId = int.Parse(dr["SerieId"].ToString()),
                DocStatus = (FiscalDocumentStatus)Enum.Parse(typeof(FiscalDocumentStatus), dr["DocStatus"].ToString()),
                DocType = (AgtDocumentType)Enum.Parse(typeof(AgtDocumentType), dr["DocType"].ToString()),
                ErrorDescription = dr["ErrorDescription"].ToString(),
                RequestId = dr["RequestId"].ToString(),
                SynTimestamp = DateTime.Parse(dr["SynTimestamp"].ToString()),
                CreateDate = DateTime.Parse(dr["CreateDate"].ToString()),
                SubmissionId = Guid.Parse(dr["SubmissionId"].ToString())
            };
        }

        /// <summary>
        /// Builds all eleven parameters, with names matching the INSERT column list. Save reuses
        /// the same array for both its INSERT and its UPDATE.
        /// </summary>
        private DbParameter[] BuildParameters(AgtTransactionHistory entity)
        {
            return new[]
            {
                   _currentDb.CreateParameter("@p_docId", entity.DocId),
                   _currentDb.CreateParameter("@p_documentGuid", entity.DocumentGuid),
                   _currentDb.CreateParameter("@p_docNumber", entity.DocNumber),
                   _currentDb.CreateParameter("@p_serieId", entity.SerieId),
                   _currentDb.CreateParameter("@p_docStatus", entity.DocStatus),
                    _currentDb.CreateParameter("@p_docType", entity.DocType),
                   _currentDb.CreateParameter("@p_errorDescription", entity.ErrorDescription),
                   _currentDb.CreateParameter("@p_synTimestamp", entity.SynTimestamp),
                   _currentDb.CreateParameter("@p_requestId", entity.RequestId),
                   _currentDb.CreateParameter("@p_createDate", entity.CreateDate),
                   _currentDb.CreateParameter("@p_submissionId", entity.SubmissionId)
            };
        }
        /// <summary>
        /// Obtém a data do último comunicado AGT de documentos comunicados anteriores à data especificada
        /// </summary>
        /// <param name="startDate">Data de início do período a verificar (exclusive)</param>
        /// <returns>DateTime?: a data do SynTimestamp mais recente se existir documento comunicado; null caso contrário</returns>
        public DateTime? HasPendingDocumentsBeforeDate(DateTime startDate)
        {
            // Stays null when nothing is found or the query fails.
            DateTime? lastCommunicationDate = null;
            try
            {
                // Only documents and receipts are considered, not canceled headers. Creation must
                // be on a day strictly before startDate, and the history row must have a non-blank
                // RequestId. MAX over no rows gives NULL.
                string sql = @"
                SELECT MAX(CombinedResults.SynTimestamp) as LastCommDate
                FROM (
                    SELECT agthistory.SynTimestamp
                    FROM documentsHeaders AS DocHeader
                    INNER JOIN agttransactionhistory AS agthistory
                        ON agthistory.DocumentGuid = DocHeader.Guid
                    WHERE 
                        date(DocHeader.CreationDate) < date(@p_startDate)
                        AND agthistory.RequestId IS NOT NULL 
                        AND agthistory.RequestId <> ''
                
                    UNION ALL
                
                    SELECT agthistory.SynTimestamp
                    FROM receiptsheaders AS ReceiptHeader
                    INNER JOIN agttransactionhistory AS agthistory
                        ON agthistory.DocumentGuid = ReceiptHeader.Guid
                    WHERE 
                        date(ReceiptHeader.CreationDate) < date(@p_startDate)
                        AND agthistory.RequestId IS NOT NULL 
                        AND agthistory.RequestId <> ''
                ) as CombinedResults";

                var parameters = new List<DbParameter>();
                parameters.Add(_currentDb.CreateParameter("@p_startDate", startDate.ToString("yyyy-MM-dd")));

                // GetDataRow is expected to return the single aggregate row, or null.
                DataRow resultRow = _currentDb.GetDataRow(sql, parameters.ToArray());

                // Verifica se encontrou documentos com RequestId (última data = SynTimestamp)
                if (resultRow != null && !resultRow.IsNull("LastCommDate"))
                {
                    // A NULL maximum is skipped by the check above, so the method returns null.
                    lastCommunicationDate = Convert.ToDateTime(resultRow["LastCommDate"]);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller cannot tell a failure from "no
                // communicated document".
                Log.Write(ex);
            }

            return lastCommunicationDate;
        }

        /// <summary>
        /// showInvoiceCanceled defaults to true, which keeps every row. Passing false collapses
        /// paired rows through UnifyCanceledInvoices.
        /// </summary>
        public List<InvoiceStatusData> GetInvoiceStatusList(DateTime startDate, DateTime endDate, int? serieId = null, int? documentTypeId = null, int? statusFilter = null, bool showInvoiceCanceled = true)
        {
            List<InvoiceStatusData> invoiceStatusList = new List<InvoiceStatusData>();

            try
            {
                // Three branches with identical column aliases so UNION ALL can stack them.
                // Documents and receipts need a history row (INNER JOIN), while canceled headers
                // are left-joined and may appear without one. Receipts have no close date, and a
                // NULL terminal on receipts and canceled headers becomes 0. The {Filter…}
                // placeholders must be replaced before execution.
                string sql = @"
                SELECT * FROM (
                SELECT DocHeader.Id as DocumentId,
                    DocHeader.Terminal as Terminal,
                    DocHeader.SerieId as Series,
                    DocHeader.Number as Number,
                    DocHeader.CreationDate as CreationDate,
                    DocHeader.CreationUserId as CreationUserId,
                    DocHeader.SyncStamp as CloseDate,
                    DocHeader.DocumentTypeId as DocumentTypeId,
                    DocHeader.CurrencyRate as CurrencyRate,
                    DocHeader.DiscountValue as DiscountValue,
                    doctype.KeyId as DocTypeKeyId,
                    doctype.Description as TypeDescription,
                    agthistory.DocStatus,
                    agthistory.DocType,
                    agthistory.RequestId,
                    agthistory.ErrorDescription,
                    agthistory.DocumentGuid AS GuidHistory,
                    DocHeader.Guid as GuidHeader
                FROM documentsHeaders AS DocHeader
                INNER JOIN xconfigdocumentstypes as doctype on doctype.Id = DocHeader.DocumentTypeId
                INNER JOIN agttransactionhistory AS agthistory
                    ON agthistory.DocumentGuid = DocHeader.Guid
                WHERE 
                    date(DocHeader.CreationDate) >= date(@p_startDate) 
                    AND date(DocHeader.CreationDate) <= date(@p_endDate)
                    {FilterConditionsDocHeader}
                
                UNION ALL
                
                SELECT ReceiptHeader.Id as DocumentId,
                    COALESCE(ReceiptHeader.Terminal, 0) as Terminal,
                    ReceiptHeader.SerieId as Series,
                    ReceiptHeader.Number as Number,
                    ReceiptHeader.CreationDate as CreationDate,
                    ReceiptHeader.CreationUserId as CreationUserId,
                    NULL as CloseDate,
                    ReceiptHeader.DocumentTypeId as DocumentTypeId,
                    ReceiptHeader.CurrencyRate as CurrencyRate,
                    ReceiptHeader.DiscountValue as DiscountValue,
                    doctype.KeyId as DocTypeKeyId,
                    doctype.Description as TypeDescription,
                    agthistory.DocStatus,
                    agthistory.DocType,
                    agthistory.RequestId,
                    agthistory.ErrorDescription,
                    agthistory.DocumentGuid AS GuidHistory,
                    ReceiptHeader.Guid as GuidHeader
                FROM receiptsheaders AS ReceiptHeader
                INNER JOIN xconfigdocumentstypes as doctype on doctype.Id = ReceiptHeader.DocumentTypeId
                INNER JOIN agttransactionhistory AS agthistory
                    ON agthistory.DocumentGuid = ReceiptHeader.Guid
                WHERE 
                    date(ReceiptHeader.CreationDate) >= date(@p_startDate) 
                    AND date(ReceiptHeader.CreationDate) <= date(@p_endDate)
                    {FilterConditionsReceiptHeader}
                
                UNION ALL
                
                SELECT CanceledHeader.Id as DocumentId,
                    COALESCE(CanceledHeader.Terminal, 0) as Terminal,
                    CanceledHeader.SerieId as Series,
                    CanceledHeader.Number as Number,
                    CanceledHeader.CreationDate as CreationDate,
                    CanceledHeader.CreationUserId as CreationUserId,
                    CanceledHeader.CloseDate as CloseDate,
                    CanceledHeader.DocumentTypeId as DocumentTypeId,
                    CanceledHeader.CurrencyRate as CurrencyRate,
                    CanceledHeader.DiscountValue as DiscountValue,
                    doctype.KeyId as DocTypeKeyId,
                    doctype.Description as TypeDescription,
                    agthistory.DocStatus,
                    agthistory.DocType,
                    agthistory.RequestId,
                    agthistory.ErrorDescription,
                    agthistory.DocumentGuid AS GuidHistory,
                    CanceledHeader.Guid as GuidHeader
                FROM DocHeadersCanceled AS CanceledHeader
                INNER JOIN xconfigdocumentstypes as doctype on doctype.Id = CanceledHeader.DocumentTypeId
                LEFT JOIN agttransactionhistory AS agthistory
                    ON agthistory.DocumentGuid = CanceledHeader.Guid
                WHERE 
                    date(CanceledHeader.CreationDate) >= date(@p_startDate) 
                    AND date(CanceledHeader.CreationDate) <= date(@p_endDate)
                    {FilterConditionsCanceledHeader}
            ) as CombinedResults
            ORDER BY CreationDate";

                List<DbParameter> parameters;
                // Fills the placeholders and creates every parameter the query needs, including
                // the two date bounds.
                sql = ApplyFiltersToQuery(sql, startDate, endDate, out parameters, serieId, documentTypeId, statusFilter);

                DataTable resultTable = _currentDb.GetDataTable(sql, parameters.ToArray());

                // An empty or null result leaves the list empty.
                if (resultTable != null && resultTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in resultTable.Rows)
                        invoiceStatusList.Add(MapDataRowToInvoiceStatus(dr));
                }

                // UnifyCanceledInvoices is applied only when canceled entries should be hidden.
                if (!showInvoiceCanceled && invoiceStatusList.Count > 0)
                {
                    invoiceStatusList = UnifyCanceledInvoices(invoiceStatusList);
                }
            }
            catch (Exception ex)   
            {
                // Errors are logged, not rethrown. Rows mapped before a failure stay in the
                // returned list.
                Log.Write(ex);
            }

            return invoiceStatusList;
        }


        /// <summary>
        /// Verifica se a base de dados pode ser resetada
        /// </summary>
        /// <returns>true se a base de dados pode ser resetada</returns>
        public bool CanResetDatabase()
        {
            // If electronic invoicing is not configured, the history table is not queried at all.
            // Otherwise, a reset is allowed only while no row has a non-blank RequestId.
            return !GlobalVars.IsElectronicInvoiceAOConfigured || !HasAgtTransactionHistory();
        }

        public bool UpdateDocStatus(Guid documentGuid, FiscalDocumentStatus docStatus)
        {
            try
            {
                // Updates every row carrying this DocumentGuid, not just one.
                string sql = "UPDATE AgtTransactionHistory SET DocStatus = @p_docStatus WHERE DocumentGuid = @p_documentGuid;";
                var parameters = new[] {
                    _currentDb.CreateParameter("@p_docStatus", docStatus),
                    _currentDb.CreateParameter("@p_documentGuid", documentGuid)
                };
                // Unlike Save, any positive row count counts as success.
                return _currentDb.ExecuteCommand(sql, parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // On error it returns false, the same value as "no matching row".
                return false;
            }
        }

        /// <summary>
        /// Verifica se existe um registo na tabela AgtTransactionHistory com o mesmo documentGuid
        /// </summary>
        /// <param name="documentGuid">DocumentGuid do documento</param>
        /// <returns>true se existe, false caso contrário</returns>
        public bool Exists(Guid documentGuid)
        {
            // Has no try block, so database errors propagate to the caller.
            return Convert.ToInt32(_currentDb.ExecuteScalarCommand("Select count(*) from AgtTransactionHistory where DocumentGuid=@p_documentGuid",
                new[] {
                    _currentDb.CreateParameter("@p_documentGuid", documentGuid),

                })) > 0;
        }
    }
}
