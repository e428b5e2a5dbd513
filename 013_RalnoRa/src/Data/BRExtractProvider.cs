/*
 * Builds date-ranged extracts of Brazilian fiscal documents (SAT, NFCe, NFSe, NFe) as lists of
 * BRExtractBE, with the sum of their paid amounts passed back through an out parameter. GetExtract
 * picks one per-kind method by BRDocumentType. Each of those runs its own SQL through the shared
 * _currentDb and maps every row with GetFromDataRow. The SAT, NFCe and NFe methods then adjust
 * some fields for their kind. GetExtractByStatus sits on top of GetExtract and narrows both the
 * list and its total by status. Query failures are logged and rethrown, so a caller gets either
 * the whole list or an exception.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Business.Brazil;
using RalnoRa.Utils;
using RalnoRa.Data;
using System.Linq;


namespace RalnoRa.Data
{
    /// <summary>
    /// Reads every extract through the one DbUniversal chosen when the instance is built; it holds
    /// no other state between calls.
    /// </summary>
    public class BRExtractProvider
    {
        /// <summary>
        /// Creates the query parameters and runs each extract query; assigned only by the
        /// constructors.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Reads Db.CurrentDatabase once, here; the instance keeps that reference for its lifetime.
        /// </summary>
        public BRExtractProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// The given context is stored as is, with no null check; a null one fails at the first
        /// query.
        /// </summary>
        public BRExtractProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Every path assigns total, as out requires. A BRDocumentType without a case here runs no
        /// query and yields an empty list with a zero total.
        /// </summary>
        public List<BRExtractBE> GetExtract(DateTime initialDate, DateTime finalDate, out decimal total, BRDocumentType docType)
        {           
            switch (docType)
            {
                case BRDocumentType.SAT:
                    return GetSatExtract(initialDate, finalDate, out total);
                case BRDocumentType.NFCe:
                    return GetNFCeExtract(initialDate, finalDate, out total);
                case BRDocumentType.NFSe:
                    return GetNFSeExtract(initialDate, finalDate, out total);
                case BRDocumentType.NFe:
                    return GetNFeExtract(initialDate, finalDate, out total);
                default:
                    total = 0m;
                    return new List<BRExtractBE>();
            }
        }

        /// <summary>
        /// The extract of the kind with only the documents in the given status (All keeps every one); the total is
        /// theirs.
        /// </summary>
        public List<BRExtractBE> GetExtractByStatus(DateTime initialDate, DateTime finalDate, out decimal total, BRDocumentType docType, BRExtractDocumentStatus status)
        {
            List<BRExtractBE> extracts = GetExtract(initialDate, finalDate, out total, docType);
            if (status == BRExtractDocumentStatus.All)
                return extracts;
            // Maps one enum to the other by member name, so each BRExtractDocumentStatus member
            // except All needs a same-named BRFiscalDocumentStatus member, or Enum.Parse throws
            // ArgumentException. For example, Canceled maps to BRFiscalDocumentStatus.Canceled.
            var fiscalStatus = (BRFiscalDocumentStatus)Enum.Parse(typeof(BRFiscalDocumentStatus), status.ToString());
            extracts = extracts.Where(x => x.Status == fiscalStatus).ToList();
            // Replaces the total from GetExtract with one over the kept rows only. For example,
            // rows of 10.00 Authorized and 5.00 Canceled, filtered to Canceled, give a total of
            // 5.00.
            total = extracts.Sum(x => x.Total);
            return extracts;
        }

        /// <summary>
        /// Copies one result row into a BRExtractBE by column name, so each extract query must name
        /// its columns documentid, Guid, AccessKey, EntityVat, Status, PaidAmount, Number, SerieId,
        /// DocumentTypeId, CreationDate and OsDate. A null row gives null.
        /// </summary>
        BRExtractBE GetFromDataRow(DataRow dr)
        {
            if (dr == null)
            {
                return null;
            }

            BRExtractBE be = new BRExtractBE();

            if (!dr.IsNull("Guid"))
            {
                // The value is parsed from its string form, so a non-null value that is not a GUID
                // makes Guid.Parse throw FormatException.
                be.Guid = Guid.Parse(dr["Guid"].ToString());
            }

            be.DocumentId = dr.GetValueOrFallback<string>("documentid");
            be.AccessKey = dr.GetValueOrFallback<string>("AccessKey");
            be.CpfCnpj = dr.GetValueOrFallback<string>("EntityVat");

            // This literal and a missing value both give an empty CpfCnpj. Any other value is
            // passed through FiscalTaxesBrazilManager.FormatVat.
            if (be.CpfCnpj == "999999990" || be.CpfCnpj == null)
            {
                be.CpfCnpj = "";
            }
            else
            {
                be.CpfCnpj = RalnoRa.Business.Brazil.FiscalTaxesBrazilManager.FormatVat(be.CpfCnpj);
            }

            // A missing Status becomes -1 cast to BRFiscalDocumentStatus, which need not match a named member.
            be.Status = (BRFiscalDocumentStatus)dr.GetValueOrFallback<int>("Status", -1);
            // The row total comes from PaidAmount. The SAT query supplies it by aliasing
            // salessat.Total to that name.
            be.Total = dr.GetValueOrFallback<decimal>("PaidAmount");
            be.Number = dr.GetValueOrFallback<int>("Number");
            be.SerieId = dr.GetValueOrFallback<int>("SerieId");
            be.DocumentTypeId = dr.GetValueOrFallback<int>("DocumentTypeId");
            be.DocumentCreationDate = dr.GetValueOrFallback<DateTime>("CreationDate");
            be.DocumentOSDate = dr.GetValueOrFallback<DateTime>("OsDate");

            return be;
        }

        /// <summary>
        /// Starts from salessat and left-joins both the live and the canceled header tables on the
        /// header guid. Each row then takes its id, guid and dates from the live header when one
        /// exists, else from the canceled one.
        /// </summary>
        public List<BRExtractBE> GetSatExtract(DateTime initialDate, DateTime finalDate, out decimal total)
        {
            List<BRExtractBE> BRExtractBEs = new List<BRExtractBE>();            
            DbParameter[] parameters = {
                                            _currentDb.CreateParameter("@p_initialDate", initialDate),
                                            _currentDb.CreateParameter("@p_finalDate", finalDate)
                                        };

            try
            {
                // The WHERE keeps a sale when either header's OsDate falls in the range. It
                // compares date() values only, so a document issued at any time on the final day
                // is included. Number, SerieId and DocumentTypeId come from the live header only,
                // so they are null when only a canceled header matches. No Status column is
                // selected.
                DataTable dt = _currentDb.GetDataTable(
                    @"
                    select
	                    case when (dh.id is null) then
		                    concat(dhc.documentkeyid, ' ', dhc.serieid, '/', dhc.number)
	                    else
		                    concat(dh.documentkeyid, ' ', dh.serieid, '/', dh.number)
	                    end as documentid,
                        case when (dh.id is null) then dhc.guid
	                    else dh.guid
	                    end as guid,
                        case when (dh.id is null) then dhc.creationDate
	                    else dh.creationDate
	                    end as creationDate,
                        case when (dh.id is null) then dhc.OsDate
                            else dh.OsDate
                            end as OsDate,
                        s.AccessKey,
                        s.cpfcnpj as EntityVat,
                        s.Canceled,
                        s.Total as PaidAmount,
                        dh.number as Number,
                        dh.serieid as SerieId,
                        dh.DocumentTypeId as DocumentTypeId
                        from salessat s
                        left join documentsheaders dh on
		                    s.headerguid = dh.guid
	                    left join docheaderscanceled dhc on
		                    s.headerguid = dhc.guid
                        where
                            (date(dh.OsDate) >= date(@p_initialDate) and date(dh.OsDate) <= date(@p_finalDate)) or
                            (date(dhc.OsDate) >= date(@p_initialDate) and date(dhc.OsDate) <= date(@p_finalDate))
	                    order by
		                    case when dh.id is null then dhc.OsDate else dh.OsDate end 
                ",
                    parameters);

                BRExtractBE be = null;
                total = 0m;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    be = GetFromDataRow(dr);

                    // Status here comes from the salessat canceled flag. When that flag is null,
                    // Status keeps whatever GetFromDataRow set.
                    if (!dt.Rows[i].IsNull("canceled"))
                    {
                        be.Status = DbUtil.GetBoolean(dt.Rows[i]["canceled"]) ? BRFiscalDocumentStatus.Canceled : BRFiscalDocumentStatus.Authorized;
                    }

                    // The total adds every row, canceled sales included.
                    total += be.Total;

                    BRExtractBEs.Add(be);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged before it reaches the caller, and no partial list is
                // returned.
                Log.Write(ex);
                throw ex;
            }

            return BRExtractBEs;
        }

        /// <summary>
        /// Collects NFCe rows from both the live and the canceled header tables, each left-joined
        /// to salesnfce. Rows are limited to the listed invoice types, to the date range and to the
        /// documenttype code of BRDocumentType.NFCe.
        /// </summary>
        public List<BRExtractBE> GetNFCeExtract(DateTime initialDate, DateTime finalDate, out decimal total)
        {
            List<BRExtractBE> BRExtractBEs = new List<BRExtractBE>();
            BRDocumentType documentType = BRDocumentType.NFCe;
            SalesNFCeBO bo = new Business.Brazil.SalesNFCeBO();
            // These codes are inlined into the SQL as the IN list 'FT','FR','FS'.
            List<string> invoiceTypes = new List<string> { "FT", "FR", "FS" };

            var columns = Db.CurrentDatabase.GetTableColumns("documentsheaders");
            columns.AddRange(Db.CurrentDatabase.GetTableColumns("salesnfce"));

            string columnsToSelect = string.Empty;
            for (int i = 0; i < columns.Count; i++)
            {
                if (columns[i] == "Id")
                {
                    continue;
                }
                columnsToSelect += columns[i];

                if (i < columns.Count - 1)
                {
                    columnsToSelect += ",";
                }
            }

            try
            {
                DbParameter[] parameters = {
                                                _currentDb.CreateParameter("@p_initialDate", initialDate),
                                                _currentDb.CreateParameter("@p_finalDate", finalDate)
                                            };

                // UNION ALL keeps every row of both selects. With the left join, a header that has
                // several salesnfce rows appears once per row, sorted by OsDate and then
                // IssueType. MaxIssueType is the highest IssueType among the salesnfce rows for
                // the document.
                string query = $@"SELECT 
                                DocumentKeyId,
                                AccessKey,
                                EntityVat,
                                Status,
                                PaidAmount,
                                Number,
                                SerieId,
                                DocumentTypeId,
                                CreationDate,
                                OsDate,
                                Guid,
                                IssueType,
                                (SELECT MAX(IssueType) FROM salesnfce WHERE DocumentGuid = Guid) AS MaxIssueType
                          FROM documentsheaders
                               LEFT JOIN
                               salesnfce ON documentsheaders.Guid = salesnfce.DocumentGuid
                            WHERE InvoiceType IN ('{string.Join("','", invoiceTypes)}') AND date(OsDate) BETWEEN date(@p_initialDate) AND date(@p_finalDate) AND documenttype = {((int)documentType).ToString()}
                        UNION ALL
                        SELECT 
                                DocumentKeyId,
                                AccessKey,
                                EntityVat,
                                Status,
                                PaidAmount,
                                Number,
                                SerieId,
                                DocumentTypeId,
                                CreationDate,
                                OsDate,
                                Guid,
                                IssueType,
                                (SELECT MAX(IssueType) FROM salesnfce WHERE DocumentGuid = Guid) AS MaxIssueType
                          FROM docHeadersCanceled
                               LEFT JOIN
                               salesnfce ON docHeadersCanceled.Guid = salesnfce.DocumentGuid 
                            WHERE InvoiceType IN ('{string.Join("','", invoiceTypes)}') AND date(OsDate) BETWEEN date(@p_initialDate) AND date(@p_finalDate) AND documenttype = {((int)documentType).ToString()}
                        ORDER BY OsDate, IssueType ";

                DataTable dt = _currentDb.GetDataTable(query, parameters);

                BRExtractBE be = null;
                total = 0m;
                int DocNumber = 0;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    be = GetFromDataRow(dr);
                    // The shown number starts from the row's Number and may be lowered below.
                    // be.Number itself is never changed.
                    DocNumber = be.Number;

                    // The two values are compared as strings. When this row's IssueType is "1" and
                    // the document's MaxIssueType is "9", the shown number drops by one. For
                    // example, Number 120 is shown as 119.
                    if (!dt.Rows[i].IsNull("IssueType") && !dt.Rows[i].IsNull("MaxIssueType") && dt.Rows[i]["IssueType"].ToString() == "1" && dt.Rows[i]["MaxIssueType"].ToString() == "9")
                    {
                        DocNumber--;
                    }

                    // DocumentId is rebuilt only when DocumentKeyId, SerieId and Number are all
                    // present. For example, key K, serie 1 and shown number 119 give "K 1/119".
                    // Otherwise it stays as GetFromDataRow mapped it, and this query selects no
                    // documentid column.
                    if (!dt.Rows[i].IsNull("DocumentKeyId") && !dt.Rows[i].IsNull("SerieId") && !dt.Rows[i].IsNull("Number"))
                    {
                        be.DocumentId = dt.Rows[i]["DocumentKeyId"].ToString() + " " + dt.Rows[i]["SerieId"].ToString() + "/" + DocNumber.ToString();
                    }

                    // In C#, concatenating a null string yields the prefix alone, so a row without
                    // an access key still becomes "NFe".
                    be.AccessKey = "NFe" + be.AccessKey;

                    total += be.Total;

                    BRExtractBEs.Add(be);
                }
            }
            catch (Exception ex)
            {
                // Logged, then rethrown to the caller; the out total is not relied on when this
                // happens.
                Log.Write(ex);
                throw ex;
            }

            return BRExtractBEs;
        }

        /// <summary>
        /// Builds the document id in SQL as key, space, serie, slash, number. Live headers are
        /// inner-joined, so only those with a salesnfce row count; canceled headers are
        /// left-joined. Unlike NFCe and NFe, the access key gets no prefix.
        /// </summary>
        public List<BRExtractBE> GetNFSeExtract(DateTime initialDate, DateTime finalDate, out decimal total)
        {
            List<BRExtractBE> BRExtractBEs = new List<BRExtractBE>();
            BRDocumentType documentType = BRDocumentType.NFSe;
            SalesNFCeBO bo = new Business.Brazil.SalesNFCeBO();
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria
            {
                InitialDate = initialDate,
                FinalDate = finalDate,
                InvoiceTypes = new List<string> { "FT", "FR", "FS" }
            };

            var columns = Db.CurrentDatabase.GetTableColumns("documentsheaders");
            columns.AddRange(Db.CurrentDatabase.GetTableColumns("salesnfce"));

            string columnsToSelect = string.Empty;
            for (int i = 0; i < columns.Count; i++)
            {
                if (columns[i] == "Id")
                {
                    continue;
                }
                columnsToSelect += columns[i];

                if (i < columns.Count - 1)
                {
                    columnsToSelect += ",";
                }
            }

            try
            {
                DbParameter[] parameters = {
                                                _currentDb.CreateParameter("@p_initialDate", initialDate),
                                                _currentDb.CreateParameter("@p_finalDate", finalDate)
                                            };

                // A UNION takes its column names from the first select, so the canceled rows'
                // ClientVat values arrive under EntityVat, which GetFromDataRow reads. Both
                // selects filter on the whole day range and on the documenttype code of
                // BRDocumentType.NFSe.
                string query = $"SELECT \r\n" +
                                "CONCAT(DocumentKeyId, ' ', SerieId, '/', Number) AS documentid,\r\n" +
                                "AccessKey,\r\n" +
                                "EntityVat,\r\n" +
                                "Status,\r\n" +
                                "PaidAmount,\r\n" +
                                "Number,\r\n" +
                                "SerieId,\r\n" +
                                "DocumentTypeId,\r\n" +
                                "CreationDate,\r\n" +
                                "OsDate,\r\n" +
                                "Guid\r\n" +
                          "FROM documentsheaders\r\n" +
                               "INNER JOIN\r\n" +
                               "salesnfce ON documentsheaders.Guid = salesnfce.DocumentGuid\r\n" +
                            $"WHERE date(OsDate) BETWEEN date(@p_initialDate) AND date(@p_finalDate) AND documenttype = {((int)documentType).ToString()}\r\n" +
                        "UNION ALL\r\n" +
                        $"SELECT CONCAT(DocumentKeyId, ' ', SerieId, '/', Number) AS documentid,\r\n" +
                                "AccessKey,\r\n" +
                                "ClientVat,\r\n" +
                                "Status,\r\n" +
                                "PaidAmount,\r\n" +
                                "Number,\r\n" +
                                "SerieId,\r\n" +
                                "DocumentTypeId,\r\n" +
                                "CreationDate,\r\n" +
                                "OsDate,\r\n" +
                                "Guid\r\n" +
                          "FROM docHeadersCanceled\r\n" +
                               "LEFT JOIN\r\n" +
                               "salesnfce ON docHeadersCanceled.Guid = salesnfce.DocumentGuid \r\n" +
                            $"WHERE date(OsDate) BETWEEN date(@p_initialDate) AND date(@p_finalDate) AND documenttype = {((int)documentType).ToString()}\r\n" +
                        "ORDER BY OsDate ";

                DataTable dt = _currentDb.GetDataTable(query, parameters);

                BRExtractBE be = null;
                total = 0m;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    be = GetFromDataRow(dr);

                    // Every row adds to the total, whatever its Status.
                    total += be.Total;

                    BRExtractBEs.Add(be);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return BRExtractBEs;
        }

        /// <summary>
        /// Uses the same two-part query shape as GetNFSeExtract, but filters on the documenttype
        /// code of BRDocumentType.NFe. Each access key then gets an "NFe" prefix.
        /// </summary>
        public List<BRExtractBE> GetNFeExtract(DateTime initialDate, DateTime finalDate, out decimal total)
        {
            List<BRExtractBE> BRExtractBEs = new List<BRExtractBE>();
            BRDocumentType documentType = BRDocumentType.NFe;
            SalesNFCeBO bo = new Business.Brazil.SalesNFCeBO();
            DocumentSelectionCriteria criteria = new DocumentSelectionCriteria
            {
                InitialDate = initialDate,
                FinalDate = finalDate,
                InvoiceTypes = new List<string> { "FT", "FR", "FS" }
            };

            var columns = Db.CurrentDatabase.GetTableColumns("documentsheaders");
            columns.AddRange(Db.CurrentDatabase.GetTableColumns("salesnfce"));

            string columnsToSelect = string.Empty;
            for (int i = 0; i < columns.Count; i++)
            {
                if (columns[i] == "Id")
                {
                    continue;
                }
                columnsToSelect += columns[i];

                if (i < columns.Count - 1)
                {
                    columnsToSelect += ",";
                }
            }

            try
            {
                DbParameter[] parameters = {
                                                _currentDb.CreateParameter("@p_initialDate", initialDate),
                                                _currentDb.CreateParameter("@p_finalDate", finalDate)
                                            };

                // Canceled rows again reach EntityVat through the first select's column names.
                // They come in sorted by OsDate only.
                string query = $"SELECT \r\n" +
                                "CONCAT(DocumentKeyId, ' ', SerieId, '/', Number) AS documentid,\r\n" +
                                "AccessKey,\r\n" +
                                "EntityVat,\r\n" +
                                "Status,\r\n" +
                                "PaidAmount,\r\n" +
                                "Number,\r\n" +
                                "SerieId,\r\n" +
                                "DocumentTypeId,\r\n" +
                                "CreationDate,\r\n" +
                                "OsDate,\r\n" +
                                "Guid\r\n" +
                          "FROM documentsheaders\r\n" +
                               "INNER JOIN\r\n" +
                               "salesnfce ON documentsheaders.Guid = salesnfce.DocumentGuid\r\n" +
                            $"WHERE date(OsDate) BETWEEN date(@p_initialDate) AND date(@p_finalDate) AND documenttype = {((int)documentType).ToString()}\r\n" +
                        "UNION ALL\r\n" +
                        $"SELECT CONCAT(DocumentKeyId, ' ', SerieId, '/', Number) AS documentid,\r\n" +
                                "AccessKey,\r\n" +
                                "ClientVat,\r\n" +
                                "Status,\r\n" +
                                "PaidAmount,\r\n" +
                                "Number,\r\n" +
                                "SerieId,\r\n" +
                                "DocumentTypeId,\r\n" +
                                "CreationDate,\r\n" +
                                "OsDate,\r\n" +
                                "Guid\r\n" +
                          "FROM docHeadersCanceled\r\n" +
                               "LEFT JOIN\r\n" +
                               "salesnfce ON docHeadersCanceled.Guid = salesnfce.DocumentGuid \r\n" +
                            $"WHERE date(OsDate) BETWEEN date(@p_initialDate) AND date(@p_finalDate) AND documenttype = {((int)documentType).ToString()}\r\n" +
                        "ORDER BY OsDate ";

                DataTable dt = _currentDb.GetDataTable(query, parameters);

                BRExtractBE be = null;
                total = 0m;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    be = GetFromDataRow(dr);

                    // The same prefix is added as in the NFCe extract, so keys of both kinds have
                    // one shape.
                    be.AccessKey = "NFe" + be.AccessKey;

                    // The total counts every row, canceled documents included, and
                    // GetExtractByStatus recomputes it when it filters by status.
                    total += be.Total;

                    BRExtractBEs.Add(be);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return BRExtractBEs;
        }
    }
}
