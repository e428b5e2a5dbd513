/*
 * Reads and writes the numbering counters kept per document type and series in
 * XConfigDocumentsCounters, adding the type's KeyId and Description through a left join. The
 * GetDocumentCounter overloads are the numbering path. They take a row lock by writing this
 * terminal's number into ExclusiveTerminal (VerifyAndLockCounter), read the row with Get(type,
 * series), refuse a document dated before the last increment, and raise Counter in memory. A
 * missing row is inserted at 1 and then reread. Saving an existing counter through Save with isNew
 * false recomputes its SHA1 checksum and writes ExclusiveTerminal 0, which also frees the lock.
 * CheckConsistency and VerifyLockedIncrementedCounter recompute those checksums over GetAll's
 * rows, falling back to the checksum held on the last issued document header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class DocumentCounterProvider : IEntityProvider<XConfigDocumentsCountersBE>
    {
        /// <summary>
        /// Database wrapper used by every query here except the header lookup in
        /// VerifyLockedIncrementedCounter and GetWithDatabaseForSeries, which uses its own
        /// argument.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Captures Db.CurrentDatabase once, so this provider keeps that wrapper even if the
        /// current database changes later.
        /// </summary>
        public DocumentCounterProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Stores the given wrapper as is; a null context fails with NullReferenceException on the
        /// first query.
        /// </summary>
        public DocumentCounterProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Loads one counter by primary key and returns null when no row matches. The ifnull calls
        /// in the select give SignatureHashPT '', SignatureVersionPT 0, both dates 1900-01-01 and
        /// ExclusiveTerminal 0 when those columns are null, so the IsNull branches below only
        /// matter for the plain columns. Conversion or query errors are logged and rethrown.
        /// </summary>
        public XConfigDocumentsCountersBE Get(int id)
        {
            var parms = new DbParameter[1];

            string query =

				@"Select " +
                   "counters.id as Id," +
                   "counters.DocumentId as DocumentId, " +
                   "counters.SerieId as SerieId, " +
                   "counters.Counter as Counter," +
                   "ifnull(counters.SignatureHashPT,'') as SignatureHashPT," +
                   "ifnull(counters.SignatureVersionPT,0) as SignatureVersionPT," +
                   "dtypes.keyid as DocumentShortDescription, " +
                   "dtypes.Description as DocumentDescription, " +
                   "   ifnull(counters.LastIncrementDate,'1900-01-01') as LastIncrementDate, " +
                   "ifnull(counters.LastOsDate,'1900-01-01') as LastOsDate, " +
                   "ifnull(counters.ExclusiveTerminal,0) as ExclusiveTerminal, " +
                   "HasTaxIncludedPrices, " +
                   "CheckSum, " +
                   "ifnull(counters.ATCUD,'') as ATCUD " +
                   "From XConfigDocumentsCounters counters " +
                   "left join XConfigDocumentsTypes dtypes on " +
                   "counters.DocumentId = dtypes.id " +
                   "Where " +
                    "           counters.Id = @p_id ";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_Id", id);
                // A null row is treated as "no counter with that id", which the caller receives as
                // null.
                DataRow row = this._currentDb.GetDataRow(query, parms);
                if (row != null)
                {
                    var entity = new XConfigDocumentsCountersBE();

                    // Id is taken from the argument, since the row was matched on it.
                    entity.Id = id;

                    // DocumentId, SerieId and Counter have no ifnull, so a null column becomes 0
                    // here. Each value goes through ToString before Convert.ToInt32, so a
                    // non-numeric text throws FormatException and ends in the catch.
                    if (!row.IsNull("DocumentId"))

                        entity.DocumentId = Convert.ToInt32(row["DocumentId"].ToString());
                    else
                        entity.DocumentId = 0;

                    if (!row.IsNull("SerieId"))
                        entity.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                    else
                        entity.SerieId = 0;

                    if (!row.IsNull("Counter"))
                        entity.Counter = Convert.ToInt32(row["Counter"].ToString());
                    else
                        entity.Counter = 0;

                    if (!row.IsNull("SignatureHashPT"))
                        entity.SignatureHashPT = row["SignatureHashPT"].ToString();
                    else
                        entity.SignatureHashPT = "";

                    if (!row.IsNull("SignatureVersionPT"))
                        entity.SignatureVersionPT = Convert.ToInt32(row["SignatureVersionPT"].ToString());
                    else
                        entity.SignatureVersionPT = 0;

                    // The descriptions come from the left join, so a counter whose DocumentId has
                    // no type row gets empty strings rather than null.
                    if (!row.IsNull("DocumentShortDescription"))
                        entity.DocumentShortDescriptionHolder = row["DocumentShortDescription"].ToString();
                    else
                        entity.DocumentShortDescriptionHolder = "";

                    if (!row.IsNull("DocumentDescription"))
                        entity.DocumentDescriptionHolder = row["DocumentDescription"].ToString();
                    else
                        entity.DocumentDescriptionHolder = "";

                    // The SQL turns a null date into 1900-01-01, which parses. Unlike Get(type,
                    // series), a stored text that Convert.ToDateTime cannot read throws here
                    // instead of falling back.
                    if (!row.IsNull("LastIncrementDate"))
                        entity.LastIncrementDate = Convert.ToDateTime(row["LastIncrementDate"].ToString());

                    if (!row.IsNull("ExclusiveTerminal"))
                        entity.ExclusiveTerminal = Convert.ToInt32(row["ExclusiveTerminal"].ToString());

                    if (!row.IsNull("LastOsDate"))
                        entity.LastOsDate = Convert.ToDateTime(row["LastOsDate"].ToString());

                    // The database type is passed along so the wrapper's boolean conversion can
                    // depend on how that provider stores the column.
                    if (!row.IsNull("HasTaxIncludedPrices"))
                        entity.HasTaxIncludedPrices = DbUtil.GetBoolean(_currentDb.DbType, row["HasTaxIncludedPrices"]);

                    // CheckSum has no SQL default; when it is null the entity keeps whatever its
                    // constructor gives it.
                    if (!row.IsNull("CheckSum"))
                        entity.CheckSum = row["CheckSum"].ToString();


                    // ifnull maps a missing ATCUD to '', so a counter without a code gets an empty
                    // DocumentSeriesId rather than leaving it unset.
                    if (row.Table.Columns.Contains("ATCUD") && !row.IsNull("ATCUD"))

                        entity.DocumentSeriesId = row["ATCUD"].ToString();

                    return entity;
                }

                return null;
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so callers still see the failure.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the counter for one document type and series pair. This is the key that
        /// GetDocumentCounter, VerifyAndLockCounter, Update and UnlockCounter all use. It differs
        /// from Get(int) in two ways: Id is read from the row, and a date that cannot be parsed
        /// falls back to 1900-01-01 instead of throwing. Returns null when the pair has no row.
        /// </summary>
        public XConfigDocumentsCountersBE Get(int documentTypeId, int documentSerieId)
        {
            var parms = new DbParameter[2];

            string query =

				@"Select " +
                   "counters.id as Id," +
                   "counters.DocumentId as DocumentId, " +
                   "counters.SerieId as SerieId, " +
                   "counters.Counter as Counter," +
                   "ifnull(counters.SignatureHashPT,'') as SignatureHashPT," +
                   "ifnull(counters.SignatureVersionPT,0) as SignatureVersionPT," +
                   "dtypes.keyid as DocumentShortDescription, " +
                   "dtypes.Description as DocumentDescription, " +
                   "   ifnull(counters.LastIncrementDate,'1900-01-01') as LastIncrementDate, " +
                   "ifnull(counters.LastOsDate,'1900-01-01') as LastOsDate, " +
                   "ifnull(counters.ExclusiveTerminal,0) as ExclusiveTerminal, " +
                   "HasTaxIncludedPrices, " +
                   "CheckSum, " +
                   "ifnull(counters.ATCUD,'') as ATCUD " +
                   "From XConfigDocumentsCounters counters " +
                   "left join XConfigDocumentsTypes dtypes on " +
                   "counters.DocumentId = dtypes.id " +
                   "Where " +
                    "           counters.DocumentId = @p_documentTypeId and \t\t " +
                    "counters.SerieId = @p_documentSerieId;";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_documentTypeId", documentTypeId);
                parms[1] = _currentDb.CreateParameter("@p_documentSerieId", documentSerieId);
                DataRow row = this._currentDb.GetDataRow(query, parms);
                if (row != null)
                {
                    var entity = new XConfigDocumentsCountersBE();

                    if (!row.IsNull("Id"))
                        entity.Id = Convert.ToInt32(row["Id"].ToString());
                    else
                        entity.Id = 0;

                    if (!row.IsNull("DocumentId"))
                        entity.DocumentId = Convert.ToInt32(row["DocumentId"].ToString());
                    else
                        entity.DocumentId = 0;

                    if (!row.IsNull("SerieId"))
                        entity.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                    else
                        entity.SerieId = 0;

                    if (!row.IsNull("Counter"))
                        entity.Counter = Convert.ToInt32(row["Counter"].ToString());
                    else
                        entity.Counter = 0;

                    if (!row.IsNull("SignatureHashPT"))
                        entity.SignatureHashPT = row["SignatureHashPT"].ToString();
                    else
                        entity.SignatureHashPT = "";

                    if (!row.IsNull("SignatureVersionPT"))
                        entity.SignatureVersionPT = Convert.ToInt32(row["SignatureVersionPT"].ToString());
                    else
                        entity.SignatureVersionPT = 0;

                    if (!row.IsNull("DocumentShortDescription"))
                        entity.DocumentShortDescriptionHolder = row["DocumentShortDescription"].ToString();
                    else
                        entity.DocumentShortDescriptionHolder = "";

                    if (!row.IsNull("DocumentDescription"))
                        entity.DocumentDescriptionHolder = row["DocumentDescription"].ToString();
                    else
                        entity.DocumentDescriptionHolder = "";

                    // An unreadable date becomes 1 Jan 1900, the same value the SQL ifnull gives
                    // for null. GetDocumentCounter then never sees it as later than a document
                    // date, so such a counter behaves as if never incremented.
                    if (!row.IsNull("LastIncrementDate"))
                        try
                        {
                            entity.LastIncrementDate = Convert.ToDateTime(row["LastIncrementDate"].ToString());
                        }
                        catch (Exception)
                        {
                            entity.LastIncrementDate = new DateTime(1900, 1, 1);
                        }

                    if (!row.IsNull("ExclusiveTerminal"))
                        entity.ExclusiveTerminal = Convert.ToInt32(row["ExclusiveTerminal"].ToString());

                    // Same fallback for LastOsDate, the wall-clock time of the last increment.
                    if (!row.IsNull("LastOsDate"))
                        try
                        {
                            entity.LastOsDate = Convert.ToDateTime(row["LastOsDate"].ToString());
                        }
                        catch (Exception)
                        {
                            entity.LastOsDate = new DateTime(1900, 1, 1);
                        }

                    if (!row.IsNull("HasTaxIncludedPrices"))
                        entity.HasTaxIncludedPrices = DbUtil.GetBoolean(_currentDb.DbType, row["HasTaxIncludedPrices"]);

                    if (!row.IsNull("CheckSum"))
                        entity.CheckSum = row["CheckSum"].ToString();


                    if (row.Table.Columns.Contains("ATCUD") && !row.IsNull("ATCUD"))

                        entity.DocumentSeriesId = row["ATCUD"].ToString();

                    return entity;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Runs the same select against a caller-supplied MySqlDA, filtered only by series, and
        /// returns the counters of every document type in that series. The parameter shadows the
        /// field, so _currentDb inside this method is the argument and the provider's own database
        /// is not used. Errors are rethrown without logging.
        /// </summary>
        public List<XConfigDocumentsCountersBE> GetWithDatabaseForSeries(MySqlDA _currentDb, int documentSerieId)
        {
            List<XConfigDocumentsCountersBE> list = new List<XConfigDocumentsCountersBE>();
            var parms = new DbParameter[1];

            string query =

                @"Select " +
                   "counters.id as Id," +
                   "counters.DocumentId as DocumentId, " +
                   "counters.SerieId as SerieId, " +
                   "counters.Counter as Counter," +
                   "ifnull(counters.SignatureHashPT,'') as SignatureHashPT," +
                   "ifnull(counters.SignatureVersionPT,0) as SignatureVersionPT," +
                   "dtypes.keyid as DocumentShortDescription, " +
                   "dtypes.Description as DocumentDescription, " +
                   "   ifnull(counters.LastIncrementDate,'1900-01-01') as LastIncrementDate, " +
                   "ifnull(counters.LastOsDate,'1900-01-01') as LastOsDate, " +
                   "ifnull(counters.ExclusiveTerminal,0) as ExclusiveTerminal, " +
                   "HasTaxIncludedPrices, " +
                   "CheckSum, " +
                   "ifnull(counters.ATCUD,'') as ATCUD " +
                   "From XConfigDocumentsCounters counters " +
                   "left join XConfigDocumentsTypes dtypes on " +
                   "counters.DocumentId = dtypes.id " +
                   "Where " +
                    "          counters.SerieId = @p_documentSerieId;";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_documentSerieId", documentSerieId);
                // A null table yields an empty list, the same as a series with no counters.
                DataTable table = _currentDb.GetDataTable(query, parms);
                if (table != null)
                {

                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        var entity = new XConfigDocumentsCountersBE();

                        if (!table.Rows[i].IsNull("Id"))
                            entity.Id = Convert.ToInt32(table.Rows[i]["Id"].ToString());
                        else
                            entity.Id = 0;

                        if (!table.Rows[i].IsNull("DocumentId"))
                            entity.DocumentId = Convert.ToInt32(table.Rows[i]["DocumentId"].ToString());
                        else
                            entity.DocumentId = 0;

                        if (!table.Rows[i].IsNull("SerieId"))
                            entity.SerieId = Convert.ToInt32(table.Rows[i]["SerieId"].ToString());
                        else
                            entity.SerieId = 0;

                        if (!table.Rows[i].IsNull("Counter"))
                            entity.Counter = Convert.ToInt32(table.Rows[i]["Counter"].ToString());
                        else
                            entity.Counter = 0;

                        if (!table.Rows[i].IsNull("SignatureHashPT"))
                            entity.SignatureHashPT = table.Rows[i]["SignatureHashPT"].ToString();
                        else
                            entity.SignatureHashPT = "";

                        if (!table.Rows[i].IsNull("SignatureVersionPT"))
                            entity.SignatureVersionPT = Convert.ToInt32(table.Rows[i]["SignatureVersionPT"].ToString());
                        else
                            entity.SignatureVersionPT = 0;

                        if (!table.Rows[i].IsNull("DocumentShortDescription"))
                            entity.DocumentShortDescriptionHolder = table.Rows[i]["DocumentShortDescription"].ToString();
                        else
                            entity.DocumentShortDescriptionHolder = "";

                        if (!table.Rows[i].IsNull("DocumentDescription"))
                            entity.DocumentDescriptionHolder = table.Rows[i]["DocumentDescription"].ToString();
                        else
                            entity.DocumentDescriptionHolder = "";

                        if (!table.Rows[i].IsNull("LastIncrementDate"))
                            try
                            {
                                entity.LastIncrementDate = Convert.ToDateTime(table.Rows[i]["LastIncrementDate"].ToString());
                            }
                            catch (Exception)
                            {
                                entity.LastIncrementDate = new DateTime(1900, 1, 1);
                            }

                        if (!table.Rows[i].IsNull("ExclusiveTerminal"))
                            entity.ExclusiveTerminal = Convert.ToInt32(table.Rows[i]["ExclusiveTerminal"].ToString());

                        if (!table.Rows[i].IsNull("LastOsDate"))
                            try
                            {
                                entity.LastOsDate = Convert.ToDateTime(table.Rows[i]["LastOsDate"].ToString());
                            }
                            catch (Exception)
                            {
                                entity.LastOsDate = new DateTime(1900, 1, 1);
                            }

                        // The boolean is decoded as MySql regardless of the provider's own DbType,
                        // matching the MySqlDA argument.
                        if (!table.Rows[i].IsNull("HasTaxIncludedPrices"))
                            entity.HasTaxIncludedPrices = DbUtil.GetBoolean((int)DatabaseType.MySql, table.Rows[i]["HasTaxIncludedPrices"]);

                        if (!table.Rows[i].IsNull("CheckSum"))
                            entity.CheckSum = table.Rows[i]["CheckSum"].ToString();


                        // table.Rows[i].Table is the table itself, so this is the same ATCUD check
                        // as in Get, giving '' for a counter without a code.
                        if (table.Rows[i].Table.Columns.Contains("ATCUD") && !table.Rows[i].IsNull("ATCUD"))

                            entity.DocumentSeriesId = table.Rows[i]["ATCUD"].ToString();

                        list.Add(entity);
                    }

                }
                return list;
            }
            catch (Exception ex)
            {
                // Unlike Get, nothing is logged before the rethrow.
                throw ex;
            }
        }

        /// <summary>
        /// The counter that numbered the last document (the latest LastOsDate), as it is stored, to
        /// check its checksum against the licence before anything is written (its checksum hashes
        /// the document type, the stored number, the series and the licence's VAT number); null
        /// when no document was numbered yet.
        /// </summary>
        public XConfigDocumentsCountersBE GetForLicenseValidation()
        {
            // Counter > 0 leaves out rows that never numbered anything. Sorting by LastOsDate then
            // Id, both descending, picks the most recently incremented counter, and the highest Id
            // wins a tie.
            DataRow row = _currentDb.GetDataRow(
                "SELECT DocumentId, SerieId FROM XConfigDocumentsCounters WHERE Counter > 0 ORDER BY LastOsDate DESC, Id DESC LIMIT 1;");
            // Either key being null is treated the same as no row.
            if (row == null || row.IsNull("DocumentId") || row.IsNull("SerieId"))
            {
                return null;
            }

            // Only the key pair is read above; the full entity comes from Get(type, series), so it
            // carries that method's defaults and date fallbacks.
            return Get(Convert.ToInt32(row["DocumentId"]), Convert.ToInt32(row["SerieId"]));
        }

        /// <summary>
        /// The counters whose series were communicated to the tax authority: those with the series'
        /// validation code (ATCUD), which DocumentSeriesId carries.
        /// </summary>
        /// <summary>The communicated counters of one series.</summary>
        public List<XConfigDocumentsCountersBE> GetAllSerieCommunicated(int serieId)
        {
            // Filters in memory, so each call still runs the full communicated-counter query plus
            // one Get per communicated row.
            return GetAllSerieCommunicated().Where(x => x.SerieId == serieId).ToList();
        }

        /// <summary>
        /// Selects every type and series pair whose ATCUD is neither null nor empty, ordered by
        /// DocumentId then SerieId. It then loads each full counter through Get, so N communicated
        /// rows cost one query plus N lookups.
        /// </summary>
        public List<XConfigDocumentsCountersBE> GetAllSerieCommunicated()
        {
            var counters = new List<XConfigDocumentsCountersBE>();
            // The "not null and not ''" filter matches the '' that UpdateDocumentSeriesId stores
            // for a missing code, so clearing the code removes the counter from this list.
            DataTable table = _currentDb.GetDataTable(
                "SELECT DocumentId, SerieId, ATCUD FROM XConfigDocumentsCounters WHERE ATCUD IS NOT NULL AND ATCUD <> '' ORDER BY DocumentId, SerieId;");
            if (table == null)
            {
                return counters;
            }

            foreach (DataRow row in table.Rows)
            {
                // If Get returns null because the row vanished between the two queries, a bare
                // entity carrying only the key pair is returned instead of dropping the row.
                XConfigDocumentsCountersBE counter = Get(Convert.ToInt32(row["DocumentId"]), Convert.ToInt32(row["SerieId"]))
                    ?? new XConfigDocumentsCountersBE { DocumentId = Convert.ToInt32(row["DocumentId"]), SerieId = Convert.ToInt32(row["SerieId"]) };
                // DocumentSeriesId is overwritten with the ATCUD read by this query.
                counter.DocumentSeriesId = row["ATCUD"].ToString();
                counters.Add(counter);
            }

            return counters;
        }

        /// <summary>
        /// Lists every document type crossed with every series, whether or not a counter row
        /// exists. The inner join on 1=1 is a cross join, and the counters are left-joined onto it,
        /// so a pair with no row gets CounterId 0, SignatureVersionPT 1 and HasTaxIncludedPrices 0.
        /// Counter is the stored value plus one, i.e. the next number to issue: a stored 41 comes
        /// back as 42, and a pair without a row as 1.
        /// </summary>
        public List<XConfigDocumentsCountersBE> GetAll()
        {
            var collection = new List<XConfigDocumentsCountersBE>();

            string query =

				@"Select " +
				"TypesSeries.DocumentId as DocumentId, " +
				"TypesSeries.DocumentKeyId as DocumentKeyId, " +
				"TypesSeries.DocumentDescription as DocumentDescription, " +
				"TypesSeries.SerieId as SerieId, " +
				"TypesSeries.SerieDescription as SerieDescription, " +
				"ifnull(XConfigDocumentsCounters.SignatureHashPT,'') as SignatureHashPT, " +
				"ifnull(XConfigDocumentsCounters.SignatureVersionPT,1) as SignatureVersionPT, " +
				"ifnull(XConfigDocumentsCounters.Id,0) as CounterId, " +
				 "ifnull(XConfigDocumentsCounters.Counter,0) + 1 as Counter, " +
				"ifnull(XConfigDocumentsCounters.LastIncrementDate,'1900-01-01') as LastIncrementDate, " +
                "ifnull(XConfigDocumentsCounters.LastOsDate,'1900-01-01') as LastOsDate, " +
                "ifnull(XConfigDocumentsCounters.HasTaxIncludedPrices, 0) as HasTaxIncludedPrices, " +
                "XConfigDocumentsCounters.ExclusiveTerminal as ExclusiveTerminal, " +
                "CheckSum, " +
                "ifnull(XConfigDocumentsCounters.ATCUD,'') as ATCUD " +
                "from " +
                "( " +
                "select " +
				"XConfigDocumentsTypes.Id as DocumentId, " +
				"XConfigDocumentsTypes.KeyId as DocumentKeyId, " +
				"XConfigDocumentsTypes.Description as DocumentDescription, " +
				"XConfigDocumentsSeries.Id as SerieId, " +
                "XConfigDocumentsSeries.Description as SerieDescription " +
                "from  XConfigDocumentsTypes " +
				"inner join XConfigDocumentsSeries on " +
                    "1=1 " +
                ") TypesSeries " +
                "left join XConfigDocumentsCounters on " +
                    "TypesSeries.DocumentId = XConfigDocumentsCounters.DocumentId and " +
                    "TypesSeries.SerieId = XConfigDocumentsCounters.SerieId; ";
			
			// There is no try/catch here, so query or conversion errors reach the caller unlogged;
			// a null table gives an empty list.
			DataTable table = _currentDb.GetDataTable(query);
			// These only serve as out targets for TryParse below.
			DateTime dataaux = DateTime.MinValue;
			DateTime dataosaux = DateTime.MinValue;
			if (table != null)
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    var entity = new XConfigDocumentsCountersBE();
                    // A CounterId of 0 from the ifnull is how CheckConsistency recognises a pair
                    // without a counter row.
                    entity.Id = Convert.ToInt32(table.Rows[i]["CounterId"].ToString());
                    entity.SerieId = Convert.ToInt32(table.Rows[i]["SerieId"].ToString());
                    entity.DocumentId = Convert.ToInt32(table.Rows[i]["DocumentId"].ToString());
                    entity.SignatureHashPT = table.Rows[i]["SignatureHashPT"].ToString();
                    entity.SignatureVersionPT = Convert.ToInt32(table.Rows[i]["SignatureVersionPT"].ToString());
                    // This is already the next number (stored + 1), not the last one issued.
                    entity.Counter = Convert.ToInt32(table.Rows[i]["Counter"].ToString());
					entity.DocumentShortDescriptionHolder = table.Rows[i]["DocumentKeyId"].ToString();
					entity.DocumentDescriptionHolder = table.Rows[i]["DocumentDescription"].ToString();
					entity.DocumentSerieDescriptionHolder = table.Rows[i]["SerieDescription"].ToString();

                    // DataRow column lookup falls back to a case-insensitive match, so
                    // "LastIncrementdate" still finds LastIncrementDate. A failed parse gives
                    // DateTime.MinValue here, not the 1900 value used by Get.
                    if (DateTime.TryParse(table.Rows[i]["LastIncrementdate"].ToString(), out dataaux))
                    {
                        entity.LastIncrementDate = dataaux;
                    }
                    else
                        entity.LastIncrementDate = DateTime.MinValue;

                    if (DateTime.TryParse(table.Rows[i]["LastOsDate"].ToString(), out dataosaux))
                        entity.LastOsDate = dataosaux;
                    else
                        entity.LastOsDate = DateTime.MinValue;

                    // The SQL defaults this column to 0, so a pair without a counter reads as
                    // false.
                    entity.HasTaxIncludedPrices = DbUtil.GetBoolean(_currentDb.DbType, table.Rows[i]["HasTaxIncludedPrices"]);

                    // ExclusiveTerminal has no ifnull in this query and is null for pairs without
                    // a row, so the guard leaves the entity's default.
                    if (!table.Rows[i].IsNull("ExclusiveTerminal"))
                        entity.ExclusiveTerminal = Convert.ToInt32(table.Rows[i]["ExclusiveTerminal"]);

                    // DBNull.ToString() is an empty string, so a missing checksum becomes ""
                    // rather than null.
                    entity.CheckSum = table.Rows[i]["CheckSum"].ToString();
                    if (table.Columns.Contains("ATCUD") && !table.Rows[i].IsNull("ATCUD"))
                        entity.DocumentSeriesId = table.Rows[i]["ATCUD"].ToString();
                    collection.Add(entity);
                }
            }
			
            return collection;
        }

        /// <summary>
        /// Obtem o próximo contador para a série indicada, dependendo do tipo de Documento
        /// </summary>
        /// <param name="documentTypeId"></param>
        /// <param name="documentSerieId"></param>
        /// <returns></returns>
        public XConfigDocumentsCountersBE GetDocumentCounter(int documentTypeId, int documentSerieId, XConfigBE xconf)
        {
            // Só este terminal pode ler o contador
            this.VerifyAndLockCounter(documentTypeId, documentSerieId);

            // The read happens only after the lock is held, so another terminal using the same
            // lock cannot increment between this read and the save. For an existing row nothing is
            // written here: the new number exists only in the returned entity until the caller
            // saves it. The lock stays with this terminal until Update writes 0 or UnlockCounter
            // runs.
            XConfigDocumentsCountersBE counter = Get(documentTypeId, documentSerieId);

            // The session date is the default, but a non-MinValue
            // GlobalVars.GlobalCurrentDocumentDate overrides it.
            DateTime facturaDate = xconf.SessionDate;

            if ((GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue))
            {
                facturaDate = GlobalVars.GlobalCurrentDocumentDate;
            }

            // Both dates are cut to midnight so the order check works per day. A last increment on
            // day D at 18:40 and a document on day D at 09:00 both become D 00:00 and pass; a
            // document dated D−1 is refused.
            facturaDate = new DateTime(facturaDate.Year, facturaDate.Month, facturaDate.Day, 0, 0, 0);

            if (counter != null)
            {
                var lastiDate = new DateTime(counter.LastIncrementDate.Year, counter.LastIncrementDate.Month, counter.LastIncrementDate.Day, 0, 0, 0);

                // A backdated document is refused only when its type is missing from
                // GlobalListXConfigDocumentsTypes or has DocumentType 0; other types may go back
                // in date. The lock is released before throwing so the counter is not left held by
                // this terminal.
                if (lastiDate > facturaDate)
                {
                    var parentdoctype = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(o => o.Id == documentTypeId);
                    if (parentdoctype == null || (parentdoctype != null && parentdoctype.DocumentType == 0))
                    {
                        this.UnlockCounter(documentTypeId, documentSerieId);
                        throw new Exception(RalnoRa.Utils.Localization.Language.Translate(4119)+ "\n" + RalnoRa.Utils.Localization.Language.Translate(4120));
                    }
                }

                // LastIncrementDate takes the document day. LastOsDate takes the current clock
                // time, which GetLastOsDate and GetForLicenseValidation's ordering read.
                counter.Counter += 1;
                counter.LastIncrementDate = facturaDate;
                counter.LastOsDate = DateTime.Now;
            }
            else // Novo Registo
            {
                // No row exists yet, so the new counter starts at 1. Its checksum hashes the type,
                // counter and series numbers and ClientVat concatenated without separators: type
                // 3, counter 1 and series 12 give "3112" followed by the VAT number.
                counter = new XConfigDocumentsCountersBE();
                counter.DocumentId = documentTypeId;
                counter.SerieId = documentSerieId;
                counter.Counter = 1;
                counter.LastIncrementDate = facturaDate;
                counter.LastOsDate = DateTime.Now;
                string cs = counter.DocumentId.ToString() + counter.Counter.ToString() + counter.SerieId.ToString() + SolroMex.ClientVat;
                counter.CheckSum = cs.GetHash(Hash.HashType.SHA1, System.Text.Encoding.UTF8);
                // Insert stores this as a new row with ExclusiveTerminal 0. Unlike the
                // existing-row branch, the number 1 is already in the table when this method
                // returns.
                this.Save(counter, true);
                // The first VerifyAndLockCounter found no row and so locked nothing; the lock is
                // taken now that the row exists.
                this.VerifyAndLockCounter(documentTypeId, documentSerieId);
                // Rereading gives the database-assigned Id and the same SQL defaults as any other
                // loaded counter.
                counter = Get(documentTypeId, documentSerieId);
            }

            return counter;
        }

        /// <summary>
        /// Same flow as the overload above, keyed by doc.Type and doc.Series, with doc.CreateDate
        /// as the base date. For a new row it also stores hasTaxIncludedPrices. When the counter
        /// exists, the backdating check reads doc.TypeEntity.DocumentType, so doc.TypeEntity must
        /// be set.
        /// </summary>
        public XConfigDocumentsCountersBE GetDocumentCounter(Entities.Document doc, bool hasTaxIncludedPrices)
        {
            // Só este terminal pode ler o contador
            this.VerifyAndLockCounter(doc.Type, doc.Series);
            XConfigDocumentsCountersBE counter = Get(doc.Type, doc.Series);
            DateTime facturaDate = doc.CreateDate;

            if ((GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue))
            {
                facturaDate = GlobalVars.GlobalCurrentDocumentDate;
            }

            facturaDate = new DateTime(facturaDate.Year, facturaDate.Month, facturaDate.Day, 0, 0, 0);

            if (counter != null)
            {
                var lastiDate = new DateTime(counter.LastIncrementDate.Year, counter.LastIncrementDate.Month, counter.LastIncrementDate.Day, 0, 0, 0);

                // Only a DocumentType of 0 refuses an earlier date here. Unlike the other
                // overload, there is no fallback for an unknown type.
                if (lastiDate > facturaDate && doc.TypeEntity.DocumentType == 0)
                {
                    this.UnlockCounter(doc.Type, doc.Series);
                    throw new Exception(RalnoRa.Utils.Localization.Language.Translate(4119) + "\n" + RalnoRa.Utils.Localization.Language.Translate(4120));
                }

                counter.Counter += 1;
                counter.LastIncrementDate = facturaDate;
                counter.LastOsDate = DateTime.Now;
            }
            else // Novo Registo
            {
                counter = new XConfigDocumentsCountersBE();
                counter.DocumentId = doc.Type;
                counter.SerieId = doc.Series;
                counter.Counter = 1;
                counter.LastIncrementDate = facturaDate;
                counter.LastOsDate = DateTime.Now;
                // Only a new row takes the argument; an existing counter keeps the stored
                // HasTaxIncludedPrices.
                counter.HasTaxIncludedPrices = hasTaxIncludedPrices;

                string cs = counter.DocumentId.ToString() + counter.Counter.ToString() + counter.SerieId.ToString() +
                            SolroMex.ClientVat;

                counter.CheckSum = cs.GetHash(Hash.HashType.SHA1, System.Text.Encoding.UTF8);
                this.Save(counter, true);
                // As in the other overload, the lock is taken only now that a row exists to hold
                // it.
                this.VerifyAndLockCounter(doc.Type, doc.Series);
                counter = Get(doc.Type, doc.Series);
            }

            return counter;
        }

        /// <summary>
        /// Returns the stored Counter, i.e. the last number issued, not GetAll's next number. It
        /// gives 0 when the pair has no row and −1 after logging any error, including a null
        /// Counter that Convert.ToInt32 cannot convert.
        /// </summary>
        public int GetLastNumber(int documentTypeId, int serieId)
        {
            try
            {
                DataRow row = _currentDb.GetDataRow("select Counter from XconfigDocumentsCounters where DocumentId = " + documentTypeId + " and SerieId = " + serieId + ";");
                if (row != null)
                    return Convert.ToInt32(row[0]);
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return -1;
            }
        }

        /// <summary>
        /// Given a documentId and Serie id, updates the LastIncrementDate to the newdate.
        /// </summary>
        /// <param name="documentTypeId"></param>
        /// <param name="serieId"></param>
        /// <param name="newdate"></param>
        public void UpdateLastIncrementDate(int documentTypeId, int serieId, DateTime newdate)
        {
            // Only the date part is written (yyyy-MM-dd), matching the per-day comparison in
            // GetDocumentCounter. Moving it earlier lets a document with an earlier date pass that
            // check. The checksum and the lock are left as they are, and a pair without a row is
            // unaffected.
            string comType = "update XConfigDocumentsCounters set LastIncrementDate = '<<DATE>>' where DocumentId = <<DOCUMENTID>> and SerieId = <<SERIEID>>;";
            comType = comType.Replace("<<DATE>>", newdate.ToString("yyyy-MM-dd"));
            comType = comType.Replace("<<DOCUMENTID>>", documentTypeId.ToString());
            comType = comType.Replace("<<SERIEID>>", serieId.ToString());

            _currentDb.ExecuteCommand(comType);
        }

        /// <summary>
        /// ExclusiveTerminal holds the IniFile.Terminal number of the terminal that owns the
        /// counter; 0 or null means free. When no row exists the update matches nothing and the
        /// method returns as if locked, so a brand-new counter starts unlocked.
        /// </summary>
        public void VerifyAndLockCounter(int documentTypeId, int serieId)
        {
            DataRow row;
            var ready = false;

            string query = "select ifnull(ExclusiveTerminal,0) from XConfigDocumentsCounters " +
                     "     where DocumentId = " + documentTypeId + "" +
                     "     and SerieId = " + serieId + ";";

            // The update is a compare-and-set: it only matches while the lock is free or already
            // this terminal's. If two terminals both see 0, the one whose update runs second finds
            // the other's number and matches nothing.
            string docAccess = "update XConfigDocumentsCounters set ExclusiveTerminal = " + IniFile.Terminal + "" +
                               "     where DocumentId = " + documentTypeId + "" +
                               "     and SerieId = " + serieId + "" +
                               "     and ifnull(ExclusiveTerminal,0) in (0, " + IniFile.Terminal + ");";

            // This polls every 300 ms with no timeout until the counter is free (0) or already
            // held by this terminal, so a lock left by a crashed terminal blocks here until
            // someone clears it. The update only takes a free lock, and the value is read back to
            // confirm this terminal holds it.
            while (!ready)
            {
                row = this._currentDb.GetDataRow(query);
                if (row != null)
                {
                    // Held by another terminal: wait and read again.
                    if (Convert.ToInt32(row[0].ToString()) != 0 && Convert.ToInt32(row[0].ToString()) != IniFile.Terminal)
                        Thread.Sleep(300);
                    else
                    {
                        this._currentDb.ExecuteCommand(docAccess);
                        row = this._currentDb.GetDataRow(query);
                        // Ready once the reread shows this terminal's number, or the row has gone.
                        // If another terminal won the race, the loop goes round and waits.
                        ready = row == null || Convert.ToInt32(row[0].ToString()) == IniFile.Terminal;
                    }
                }
                else
                {
                    // No row to lock, so the method returns at once.
                    this._currentDb.ExecuteCommand(docAccess);
                    ready = true;
                }
            }
        }


        /// <summary>
        /// Counts counters of one type with a stored counter above 1. A type whose counters all
        /// stand at 0 or 1 reports false.
        /// </summary>
        public bool DocumentHasCounters(int documentTypeId)
        {

            DbParameter[] parms = new DbParameter[1];

            parms[0] = this._currentDb.CreateParameter("@p_documentId", documentTypeId);

            string query = "Select count(*) from xconfigDocumentsCounters where counter>1 and documentid=@p_documentId;";

            object scalar;
            try
            {
                scalar = this._currentDb.ExecuteScalarCommand(query, parms);
                return (Convert.ToInt32(scalar) > 0);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Logged and rethrown to the caller.
                throw ex;
            }

        }

        /// <summary>
        /// Frees the pair only if this terminal holds it; a lock held by another terminal is left
        /// in place, and a second call changes nothing.
        /// </summary>
        public void UnlockCounter(int documentTypeId, int serieId)
        {
            string docAccess = "update XConfigDocumentsCounters set ExclusiveTerminal = 0" +
                               "     where DocumentId = " + documentTypeId + "" +
                               "     and SerieId = " + serieId + "" +
                               "     and ExclusiveTerminal = " + IniFile.Terminal + ";";

            this._currentDb.ExecuteCommand(docAccess);
        }

        /// <summary>
        /// Frees every counter this terminal holds, across all types and series.
        /// </summary>
        public void UnlockCounter()
        {
            string docAccess = "update XConfigDocumentsCounters set ExclusiveTerminal = 0" +
                               "     where ExclusiveTerminal = " + IniFile.Terminal + ";";

            this._currentDb.ExecuteCommand(docAccess);
        }

        /// <summary>
        /// Returns the latest LastOsDate across all counters. DateTime.MinValue covers an empty
        /// table (MAX gives null), no row, and any error after logging, so callers cannot tell
        /// these cases apart.
        /// </summary>
        public DateTime GetLastOsDate()
        {
            try
            {
                DataRow row = _currentDb.GetDataRow("select MAX(lastosdate) as lastosdate from XconfigDocumentsCounters;");
                if (row != null)
                {
                    if (!row.IsNull("lastosdate"))
                        return Convert.ToDateTime(row[0]);
                    else
                        return DateTime.MinValue;
                }
                else
                    return DateTime.MinValue;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Walks GetAll's counters, which are in next-number form, and returns false at the first
        /// one that fails VerifyLockedIncrementedCounter. A type missing from
        /// GlobalListXConfigDocumentsTypes is still checked; only types whose InvoiceType is in the
        /// list below are skipped.
        /// </summary>
        public bool CheckConsistency()
        {
            // Counters whose type has one of these InvoiceType codes are left out of the checksum
            // check.
            string[] docs = { "FTF", "FSF", "FRF", "NDF", "NCF", "FCF", "NEF", "FFF", "ORF", "DIF", "FPF", "ORC", "NE", "DI", "CC", "NR", "DIS", "PF", "DCP", "VCH" };
            var counters = GetAll();
            foreach (var counter in counters)
            {
                // An Id of 0 comes from the ifnull in GetAll and marks a type/series pair that has
                // no counter row, and a counter at 1 has issued nothing yet (its own check is this
                // whole scan): there is nothing to check.
                if (counter.Id == 0 || counter.Counter == 1)
                    continue;

                XConfigDocumentsTypesBE documentType = null;
                documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == counter.DocumentId);

                if (documentType != null && docs.Contains(documentType.InvoiceType))
                    continue;

                // Each counter reaching this point is past 1, so the call never re-enters
                // CheckConsistency.
                if (!VerifyLockedIncrementedCounter(counter))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Expects a counter in GetAll's next-number form and hashes Counter − 1, the stored
        /// number. For example, stored 41 comes in as 42, and type + "41" + series + VAT must match
        /// the CheckSum that Insert or Update computed from 41. On a mismatch, the document
        /// numbered 41 in the five header tables is checked with the same formula. Clients outside
        /// Portugal always pass.
        /// </summary>
        public bool VerifyLockedIncrementedCounter(XConfigDocumentsCountersBE counter)
        {
            bool checksumValue = true;

            // Only a client country code of Portugal is checked; every other client returns true
            // without hashing.
            if (SolroMex.ClientCountryCode != (int)CountryCode.Portugal)
                return checksumValue;

            // A counter at 1 (nothing issued yet) returns the whole-table result from CheckConsistency.
            if (counter.Counter == 1)
            {
                return CheckConsistency();
            }

            // Same concatenation as the GetDocumentCounter and Update checksums, with the number
            // stepped back to the stored value.
            string cs = counter.DocumentId.ToString() + (counter.Counter - 1).ToString() + counter.SerieId.ToString() + SolroMex.ClientVat;
            checksumValue = cs.CheckHash(counter.CheckSum, Hash.HashType.SHA1, System.Text.Encoding.UTF8);

            if (!checksumValue)
            {
                // The target is the last issued number, the one a document header carries.
                int counterToValidate = 0;

                if (counter.Counter == 1)
                {
                    counterToValidate = counter.Counter;
                }
                else
                {
                    counterToValidate = counter.Counter - 1;
                }

                // Gathers, by series, type and number, the checksum from the issued, canceled,
                // sub, manual and receipt header tables via UNION ALL, so a number found in any of
                // them can confirm the counter.
                string query = @"SELECT
                                   IFNULL(tmp.checksum,'')
                                FROM
                                    (SELECT
                                        number, checksum
                                    FROM
                                        documentsheaders
                                    WHERE
                                        SerieId = " + counter.SerieId + @" AND DocumentTypeId = " + counter.DocumentId + @"
                                            AND number = " + counterToValidate + @" UNION ALL SELECT
                                        number, checksum
                                    FROM
                                        docheaderscanceled
                                    WHERE
                                        SerieId = " + counter.SerieId + @" AND DocumentTypeId = " + counter.DocumentId + @"
                                            AND number = " + counterToValidate + @" UNION ALL SELECT
                                        number, checksum
                                    FROM
                                        documentsheaderssub
                                    WHERE
                                        SerieId = " + counter.SerieId + @" AND DocumentTypeId = " + counter.DocumentId + @"
                                            AND number = " + counterToValidate + @" UNION ALL SELECT
                                        number, checksum
                                    FROM
                                        docheadersmanual
                                    WHERE
                                        SerieId = " + counter.SerieId + @" AND DocumentTypeId = " + counter.DocumentId + @"
                                            AND number = " + counterToValidate + @" UNION ALL SELECT
                                        number, checksum
                                    FROM
                                        receiptsheaders
                                    WHERE
                                        SerieId = " + counter.SerieId + @" AND DocumentTypeId = " + counter.DocumentId + @"
                                            AND number = " + counterToValidate + @") AS tmp";

                // This query runs on Db.CurrentDatabase rather than the provider's _currentDb. The
                // scalar is cast to string, so a non-string result throws InvalidCastException.
                var cSum = (string)Db.CurrentDatabase.ExecuteScalarCommand(query);

                // Passes when that document's stored checksum matches the counter formula applied
                // to the same number.
                string str = counter.DocumentId.ToString() + counterToValidate + counter.SerieId.ToString() + SolroMex.ClientVat;

                checksumValue = str.CheckHash(cSum, Hash.HashType.SHA1, System.Text.Encoding.UTF8);
            }
            
            return checksumValue;
        }

        /// <summary>
        /// On MySql it first hands the entity to ExtendableObjectDataProvider.Delete, then deletes
        /// the counter row by Id. An Id of 0 matches nothing, yet true is still returned; any error
        /// is logged and rethrown.
        /// </summary>
        public bool Delete(XConfigDocumentsCountersBE xConfigDocumentsCounter)
        {
            var parms = new DbParameter[1];
            string query = @"delete from XConfigDocumentsCounters
		          Where Id = @p_Id;";

            try
            {
                if (this._currentDb.DbType == (int)DatabaseType.MySql)
                {
                    var provider = new ExtendableObjectDataProvider<XConfigDocumentsCountersBE>(this._currentDb);
                    provider.Delete(xConfigDocumentsCounter);
                }

                parms[0] = this._currentDb.CreateParameter("@p_Id", xConfigDocumentsCounter.Id);
                this._currentDb.ExecuteCommand(query, parms);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Stores the counter's series code at the tax authority (its ATCUD validation code,
        /// DocumentSeriesId). True when the counter's row was found.
        /// </summary>
        public bool UpdateDocumentSeriesId(XConfigDocumentsCountersBE counter)
        {
            // A null counter returns false without touching the database.
            if (counter == null)
                return false;

            // A null code is stored as ''. Reads map that to an empty DocumentSeriesId, and
            // GetAllSerieCommunicated then leaves the counter out.
            var parameters = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_atcud", counter.DocumentSeriesId ?? string.Empty),
                _currentDb.CreateParameter("@p_documentId", counter.DocumentId),
                _currentDb.CreateParameter("@p_serieId", counter.SerieId)
            };
            return _currentDb.ExecuteCommand("UPDATE XConfigDocumentsCounters SET ATCUD = @p_atcud WHERE DocumentId = @p_documentId AND SerieId = @p_serieId;", parameters) > 0;
        }

        /// <summary>
        /// Chooses Insert or Update by isNew and returns true, or logs and rethrows. Only the
        /// Update path recomputes the checksum and frees the lock.
        /// </summary>
        public bool Save(XConfigDocumentsCountersBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                    this.Insert(Entity);
                else
                    this.Update(Entity);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes every column but Id, which the database assigns; that is why GetDocumentCounter
        /// rereads the row afterwards. ExclusiveTerminal is always written as 0. CheckSum is stored
        /// as given rather than computed, so a caller inserting must set it first, as
        /// GetDocumentCounter does.
        /// </summary>
        private void Insert(XConfigDocumentsCountersBE xConfigDocumentsCounter)
        {

            var parms = new DbParameter[11];

            string query = @"insert into XConfigDocumentsCounters ( 
		DocumentId, SerieId, Counter, SignatureHashPT, SignatureVersionPT, LastIncrementDate, ExclusiveTerminal, LastOsDate, HasTaxIncludedPrices, CheckSum 
 ) 
                values 
                ( 
		@p_DocumentId, @p_SerieId, @p_Counter, @p_SignatureHashPT, @p_SignatureVersionPT, @p_lastIncrementDate, @p_exclusiveTerminal, @p_lastOsDate, @p_hasTaxIncludedPrices, @p_checkSum 
 )";

            try
            {
                parms[0] = this._currentDb.CreateParameter("@p_Id", xConfigDocumentsCounter.Id);
                parms[1] = this._currentDb.CreateParameter("@p_DocumentId", xConfigDocumentsCounter.DocumentId);
                parms[2] = this._currentDb.CreateParameter("@p_SerieId", xConfigDocumentsCounter.SerieId);
                parms[3] = this._currentDb.CreateParameter("@p_Counter", xConfigDocumentsCounter.Counter);
                parms[4] = this._currentDb.CreateParameter("@p_SignatureHashPT", xConfigDocumentsCounter.SignatureHashPT);
                parms[5] = this._currentDb.CreateParameter("@p_SignatureVersionPT", xConfigDocumentsCounter.SignatureVersionPT);
                parms[6] = this._currentDb.CreateParameter("@p_lastIncrementDate", xConfigDocumentsCounter.LastIncrementDate);
                parms[7] = this._currentDb.CreateParameter("@p_exclusiveTerminal", 0);
                parms[8] = this._currentDb.CreateParameter("@p_lastOsDate", xConfigDocumentsCounter.LastOsDate);
                parms[9] = this._currentDb.CreateParameter("@p_hasTaxIncludedPrices", xConfigDocumentsCounter.HasTaxIncludedPrices);
                parms[10] = this._currentDb.CreateParameter("@p_checkSum", xConfigDocumentsCounter.CheckSum);

                // On MySql the entity also goes to ExtendableObjectDataProvider.Save before this
                // insert runs; an exception from either ends in the catch.
                if (this._currentDb.DbType == (int)DatabaseType.MySql)
                {
                    var provider = new ExtendableObjectDataProvider<XConfigDocumentsCountersBE>(this._currentDb);
                    provider.Save(xConfigDocumentsCounter, false);
                }

                this._currentDb.ExecuteCommand(query, parms);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Recomputes CheckSum from the entity's current Counter before writing, so the stored
        /// checksum always follows DocumentId + Counter + SerieId + ClientVat; the caller's entity
        /// is changed too. The row is matched by type and series pair, not by Id. ExclusiveTerminal
        /// is written as 0, so saving releases the lock whichever terminal held it.
        /// </summary>
        private void Update(XConfigDocumentsCountersBE xConfigDocumentsCounter)
        {
            string cs;
            // For type 3, counter 42 and series 12, this hashes "34212" followed by the VAT
            // number, the string VerifyLockedIncrementedCounter rebuilds from GetAll's 43 − 1.
            cs = xConfigDocumentsCounter.DocumentId.ToString() + xConfigDocumentsCounter.Counter.ToString() + xConfigDocumentsCounter.SerieId.ToString() + SolroMex.ClientVat;
            xConfigDocumentsCounter.CheckSum = cs.GetHash(Hash.HashType.SHA1, System.Text.Encoding.UTF8);

            var parms = new DbParameter[10];

            string query = @"update XConfigDocumentsCounters 
                 set 
		Counter = @p_Counter, 
		SignatureHashPT = @p_SignatureHashPT, SignatureVersionPT = @p_SignatureVersionPT, 
		LastIncrementdate = @p_lastIncrementDate, ExclusiveTerminal = @p_exclusiveTerminal, LastOsDate = @p_lastOsDate, HasTaxIncludedPrices = @p_hasTaxIncludedPrices, CheckSum = @p_checkSum 
 Where DocumentId = @p_DocumentId and SerieId = @p_SerieId;";

            try
            {
                parms[0] = this._currentDb.CreateParameter("@p_DocumentId", xConfigDocumentsCounter.DocumentId);
                parms[1] = this._currentDb.CreateParameter("@p_SerieId", xConfigDocumentsCounter.SerieId);
                parms[2] = this._currentDb.CreateParameter("@p_Counter", xConfigDocumentsCounter.Counter);
                parms[3] = this._currentDb.CreateParameter("@p_SignatureHashPT", xConfigDocumentsCounter.SignatureHashPT);
                parms[4] = this._currentDb.CreateParameter("@p_SignatureVersionPT", xConfigDocumentsCounter.SignatureVersionPT);
                parms[5] = this._currentDb.CreateParameter("@p_lastIncrementDate", xConfigDocumentsCounter.LastIncrementDate);
                parms[6] = this._currentDb.CreateParameter("@p_exclusiveTerminal", 0);
                parms[7] = this._currentDb.CreateParameter("@p_lastOsDate", xConfigDocumentsCounter.LastOsDate);
                parms[8] = this._currentDb.CreateParameter("@p_hasTaxIncludedPrices", xConfigDocumentsCounter.HasTaxIncludedPrices);
                parms[9] = this._currentDb.CreateParameter("@p_checkSum", xConfigDocumentsCounter.CheckSum);

                // As in Insert, MySql also saves through ExtendableObjectDataProvider before the
                // update itself runs.
                if (this._currentDb.DbType == (int)DatabaseType.MySql)
                {
                    var provider = new ExtendableObjectDataProvider<XConfigDocumentsCountersBE>(this._currentDb);
                    provider.Save(xConfigDocumentsCounter, false);
                }

                this._currentDb.ExecuteCommand(query, parms);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtem o ultimo número de documento (fiscal) e a sua respectiva data
        /// para ser usado em registos de auto-facturação
        /// </summary>
        /// <param name="activityLog"></param>
        public void FillLastDocNumberAndDate(CustomerActivityLog activityLog)
        {
            // Takes the highest counter and the latest LastIncrementDate separately across all
            // counters of the three listed invoice types, so the number and the date may come from
            // different series or types.
            string query = @"SELECT 
                            MAX(counter) AS LastDocNumber,
                            MAX(LastIncrementDate) AS LastDocDate
                        FROM
                            xconfigdocumentscounters AS xcdc
                                INNER JOIN
                            xconfigdocumentstypes AS xcdt ON xcdc.DocumentId = xcdt.Id
                        WHERE
                            xcdt.InvoiceType IN ('FS' , 'FR', 'FT');";
            try
            {
                DataRow row = _currentDb.GetDataRow(query);
                if (row != null)
                {
                    int number;
                    // With no matching counters the MAX values are null; ToString gives "",
                    // TryParse fails and the log fields keep their previous values.
                    if (int.TryParse(row[0].ToString(), out number))
                    {
                        activityLog.LastFiscalDocNumber = number;
                    }

                    DateTime date;
                    if (DateTime.TryParse(row[1].ToString(), out date))
                    {
                        // The date is stored on the activity log through ToUnix.
                        activityLog.LastFiscalDocDate = date.ToUnix();
                    }
                }
            }
            catch
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// A string that is not an integer returns null, the same as an id with no row; otherwise
        /// this defers to Get(int).
        /// </summary>
        public XConfigDocumentsCountersBE Get(string id)
        {
            int number;
            return int.TryParse(id, out number) ? Get(number) : null;
        }

        /// <summary>
        /// Not supported: any call throws NotSupportedException.
        /// </summary>
        public void Fill(XConfigDocumentsCountersBE Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
