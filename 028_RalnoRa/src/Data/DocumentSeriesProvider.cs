/*
 * Reads and writes the XConfigDocumentsSeries table through one DbUniversal handle, and applies
 * the checks that decide whether a series may be used, certified or re-certified. Get, GetAll,
 * Save, Delete and the private Insert and Update map rows to XConfigDocumentsSeriesBE; on a MySql
 * database, each save or delete also goes through ExtendableObjectDataProvider first.
 * CountCurrentDocuments, HasDocuments and HasAssociatedTerminal count the references to a series
 * in document and configuration tables, and CanChangeCertificationNumber builds on them.
 * CertifyUncertifiedSeries chains GetUncertifiedSeries, sales document headers, GetCertificationId
 * and Save to store a certification number on series that lack one. VerifySerieUse and
 * VerifyDateOfSeries throw an exception with a message when a series cannot take a new document.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;
using System.Data;
using static RalnoRa.Utils.Localization;
using System.Linq;

namespace RalnoRa.Data
{
    /// <summary>
    /// Implements IEntityProvider for XConfigDocumentsSeriesBE; the string overload of Get and the
    /// Fill member of that interface both throw NotSupportedException.
    /// </summary>
    public class DocumentSeriesProvider : IEntityProvider<XConfigDocumentsSeriesBE>   
    {
        /// <summary>
        /// Every query and command in this class runs on this handle. It is set once by a
        /// constructor and is also handed to the ExtendableObjectDataProvider and
        /// DocumentCounterProvider instances created below.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Binds to Db.CurrentDatabase as it is at construction time, so a later change of the
        /// current database is not seen by this instance.
        /// </summary>
        public DocumentSeriesProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the given handle for all later calls instead of the current database.
        /// </summary>
        public DocumentSeriesProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Lookup by string key is not supported; callers must use the int overload.
        /// </summary>
        public XConfigDocumentsSeriesBE Get(string KeyId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the series with this Id, or null when the query finds no row.
        /// </summary>
        public XConfigDocumentsSeriesBE Get(int documentSerieId)
        {
            DbDataReader dataReader = null;

            try
            {
                // Manual, Inactive, CashRegime and Rectifying pass through DbUtil.CastToInt with
                // the current database type and are read back below with GetBoolean or GetInt32.
                // ifnull turns a null EACCode into an empty string and a null Offline into 0.
                string SQL = @"Select 
                        Description, " +
                        "" + DbUtil.CastToInt(_currentDb.DbType, "Manual", 0) + " as Manual, " +
                        "" + DbUtil.CastToInt(_currentDb.DbType, "Inactive", 0) + " as Inactive, " +
                        "SyncStamp, ifnull(EACCode,'') as EACCode, " +
                        "" + DbUtil.CastToInt(_currentDb.DbType, "CashRegime", 0) + " as CashRegime, " +
                        "" + DbUtil.CastToInt(_currentDb.DbType, "Rectifying", 0) + " as Rectifying, " +
                        "SourceBilling, " +
                        "CertificationNumber, " +
                        "Ral, " +
                        "ifnull(Offline,0) as Offline " +
                    "From XConfigDocumentsSeries " +
                   "Where " +
                       "Id = @p_id;";

                DbParameter[] parameter = new DbParameter[1];
                // The id goes in as a parameter rather than being spliced into the SQL text.
                parameter[0] = _currentDb.CreateParameter("@p_id", documentSerieId);

                using (dataReader = _currentDb.GetDataReader(SQL, parameter))
                {
                    XConfigDocumentsSeriesBE documentSerie;
                    // A null reader, or one with no rows, falls to the else branch and returns
                    // null.
                    if (dataReader != null && dataReader.HasRows)
                    {   
                        documentSerie = new XConfigDocumentsSeriesBE();

                        // Each row read overwrites the same object, so if several rows came back
                        // the last one wins. Id is taken from the argument, not from the row.
                        while (dataReader.Read())
                        {
                            documentSerie.Id = documentSerieId;

                            int ordinal = dataReader.GetOrdinal("Description");
                            // A null Description leaves the property at the default value of the
                            // new object.
                            if (!dataReader.IsDBNull(ordinal))
                            {
                                documentSerie.Description = dataReader.GetString(ordinal);
                            }
                            
                            documentSerie.Manual = dataReader.GetBoolean(dataReader.GetOrdinal("Manual"));
                            documentSerie.Inactive = dataReader.GetBoolean(dataReader.GetOrdinal("Inactive"));
                            documentSerie.Rectifying = dataReader.GetBoolean(dataReader.GetOrdinal("Rectifying"));

                            ordinal = dataReader.GetOrdinal("SyncStamp");

                            // A null SyncStamp is replaced by the current local time, so the
                            // returned object always carries a value.
                            if (!dataReader.IsDBNull(ordinal))
                            {
                                documentSerie.SyncStamp = dataReader.GetDateTime(ordinal);
                            }
                            else
                            {
                                documentSerie.SyncStamp = DateTime.Now;
                            }

                            // ifnull in the query has already turned a null EACCode into an empty
                            // string, so it is read without an IsDBNull check.
                            documentSerie.EACCode = dataReader.GetString(dataReader.GetOrdinal("EACCode"));
                            documentSerie.CashRegime = dataReader.GetInt32(dataReader.GetOrdinal("CashRegime"));
                            documentSerie.SourceBilling = dataReader.GetInt32(dataReader.GetOrdinal("SourceBilling"));
                            documentSerie.CertificationNumber = dataReader.GetInt32(dataReader.GetOrdinal("CertificationNumber"));

                            ordinal = dataReader.GetOrdinal("Ral");
                            // Ral and Offline are assigned only when not null; otherwise the
                            // defaults of the new object stand.
                            if (!dataReader.IsDBNull(ordinal))
                            {
                                documentSerie.Ral = dataReader.GetString(ordinal);
                            }
                            ordinal = dataReader.GetOrdinal("Offline");
                            if (!dataReader.IsDBNull(ordinal))
                            {
                                documentSerie.Offline = dataReader.GetBoolean(ordinal);
                            }
                        }
                        
                        // The reader is closed and disposed here before returning; the using block
                        // then disposes it again on exit.
                        if (!dataReader.IsClosed)
                            dataReader.Close();

                        dataReader.Dispose();

                        return documentSerie;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the reader is closed if it is still open, the error is logged, and
                // the same exception is thrown again for the caller.
                if (dataReader != null && !dataReader.IsClosed)
                {
                    dataReader.Close();
                    dataReader.Dispose();
                }

                Log.Write(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Returns every series ordered by id. The list is empty, never null, when the table has no
        /// rows or the reader is null.
        /// </summary>
        public List<XConfigDocumentsSeriesBE> GetAll()
        {
            // ifnull gives Description and EACCode an empty string, and the flags and CashRegime
            // 0, when null, so the reads below use GetString, GetBoolean and GetInt32 directly.
            // SourceBilling, CertificationNumber and Ral get no default.
            string SQL = "select " +
                "    id, " +
                "    ifnull(Description,'') as Description, " +
                "    ifnull(Manual,0) as Manual, " +
                "    ifnull(Inactive,0) as Inactive, " +
                "   ifnull(EACCode,'') as EACCode, " +
                "   ifnull(CashRegime,0) as CashRegime, " +
                "    ifnull(Rectifying,0) as Rectifying, " +
                "    SourceBilling, " +
                "    CertificationNumber, " +
                "    Ral, " +
                "    ifnull(Offline,0) as Offline " +
                "    from XConfigDocumentsSeries " +
                "    order by id; ";

            List<XConfigDocumentsSeriesBE> list = new List<XConfigDocumentsSeriesBE>();
            
            using (DbDataReader dataReader = _currentDb.GetDataReader(SQL))
            {
                XConfigDocumentsSeriesBE documentSerie;

                if (dataReader != null && dataReader.HasRows)
                {
                    while (dataReader.Read())
                    {
                        // A fresh object is created per row, unlike Get, which fills a single one.
                        documentSerie = new XConfigDocumentsSeriesBE();
                        documentSerie.Id = dataReader.GetInt32(dataReader.GetOrdinal("id"));
                        documentSerie.Description = dataReader.GetString(dataReader.GetOrdinal("Description"));
                        documentSerie.Manual = dataReader.GetBoolean(dataReader.GetOrdinal("Manual"));
                        documentSerie.Inactive = dataReader.GetBoolean(dataReader.GetOrdinal("Inactive"));
                        documentSerie.EACCode = dataReader.GetString(dataReader.GetOrdinal("EACCode"));
                        documentSerie.CashRegime = dataReader.GetInt32(dataReader.GetOrdinal("CashRegime"));
                        documentSerie.SourceBilling = dataReader.GetInt32(dataReader.GetOrdinal("SourceBilling"));
                        documentSerie.CertificationNumber = dataReader.GetInt32(dataReader.GetOrdinal("CertificationNumber"));
                        documentSerie.Rectifying = dataReader.GetBoolean(dataReader.GetOrdinal("Rectifying"));

                        var ordinal = dataReader.GetOrdinal("Ral");
                        if (!dataReader.IsDBNull(ordinal))
                        {
                            documentSerie.Ral = dataReader.GetString(ordinal);
                        }

                        ordinal = dataReader.GetOrdinal("Offline");
                        if (!dataReader.IsDBNull(ordinal))
                        {
                            documentSerie.Offline = dataReader.GetBoolean(ordinal);
                        }

                        list.Add(documentSerie);
                    }
                }
            }
            
            return list;
        }

        public bool Delete(XConfigDocumentsSeriesBE documentSerie)
        {
            string SQL = "Delete from XConfigDocumentsSeries " +
                   "Where " +
                       "Id = @p_id;" +
                       "Delete from XConfigDocumentsCounters where SerieId = @p_id;";

            try
            {
                // On MySql, the extendable-object data for the entity is deleted first, through
                // ExtendableObjectDataProvider on the same handle, before the table rows.
                if (_currentDb.DbType == Enums.DatabaseType.MySql)
                {
                    new ExtendableObjectDataProvider<XConfigDocumentsSeriesBE>(_currentDb).Delete(documentSerie);
                }

                DbParameter[] parameter = new DbParameter[1];
                parameter[0] = _currentDb.CreateParameter("@p_id", documentSerie.Id);

                _currentDb.ExecuteCommand(SQL, parameter);
                
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                throw ex;
            }
            
        }

        /// <summary>
        /// Sends the entity to Insert when isNew is true and to Update otherwise. The caller must
        /// know which case applies, because Insert and Update do not check whether the Id already
        /// exists. Returns true or throws.
        /// </summary>
        public bool Save(XConfigDocumentsSeriesBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Retorna o número de faturas, subfaturas, manuais, e canceladas a partir da série especificada
        /// </summary>
        /// <param name="serieId"></param>
        /// <param name="documentsHeaders"></param>
        /// <returns></returns>
        public bool CountCurrentDocuments(int serieId, out int documentsHeaders, out int subHeaders, out int manualHeaders, out int canceledHeaders)
        {
            // Each of the four branches counts one table and puts 0 in the other three columns, so
            // the outer Sum folds them into one row. Example: 3 headers, 0 sub, 1 manual and 2
            // canceled give the rows (3,0,0,0), (0,0,0,0), (0,0,1,0) and (0,0,0,2), which sum to
            // (3,0,1,2).
            string SQL = @"Select
    Sum(DocumentsHeadersCounter) as DocumentsHeadersCounter,
    Sum(DocumentsHeadersSubCounter) as DocumentsHeadersSubCounter,
    Sum(DocHeadersManualCounter) as DocHeadersManualCounter,
    Sum(DocHeadersCanceledCounter) as DocHeadersCanceledCounter
    from 
        (
        select 
            Count(id) as DocumentsHeadersCounter,
            0 as DocumentsHeadersSubCounter,
            0 as DocHeadersManualCounter,
            0 as DocHeadersCanceledCounter
            from DocumentsHeaders
            Where
                serieId = <<SERIEID>>
        union all
        select 
            0 as DocumentsHeadersCounter,
            Count(id) as DocumentsHeadersSubCounter,
            0 as DocHeadersManualCounter,
            0 as DocHeadersCanceledCounter
            from DocumentsHeadersSub
            Where
                serieId = <<SERIEID>>
        union all
        select 
            0 as DocumentsHeadersCounter,
            0 as DocumentsHeadersSubCounter,
            Count(id) as DocHeadersManualCounter,
            0 as DocHeadersCanceledCounter
            from DocHeadersManual
            Where
                serieId = <<SERIEID>>
        union all
        select 
            0 as DocumentsHeadersCounter,
            0 as DocumentsHeadersSubCounter,
            0 as DocHeadersManualCounter,
            Count(id) as DocHeadersCanceledCounter
            from DocHeadersCanceled
            Where
                serieId = <<SERIEID>>
        ) as TabX ";

            // The id is written into the SQL text from an int, and Replace swaps every occurrence,
            // so the same value fills all four placeholders.
            SQL = SQL.Replace("<<SERIEID>>", serieId.ToString());

            try
            {
                DataTable dataTable = _currentDb.GetDataTable(SQL);

                // The aggregate returns one row. Each sum is read as text and then converted,
                // whatever numeric type the provider hands back.
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    documentsHeaders = Convert.ToInt32(dataTable.Rows[0]["DocumentsHeadersCounter"].ToString());
                    subHeaders = Convert.ToInt32(dataTable.Rows[0]["DocumentsHeadersSubCounter"].ToString());
                    manualHeaders = Convert.ToInt32(dataTable.Rows[0]["DocHeadersManualCounter"].ToString());
                    canceledHeaders = Convert.ToInt32(dataTable.Rows[0]["DocHeadersCanceledCounter"].ToString());

                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                throw ex;
            }

            // Reached only when no row came back. All four counts are set to 0 and false is
            // returned, so HasDocuments then reports no documents.
            documentsHeaders = 0;
            subHeaders = 0;
            manualHeaders = 0;
            canceledHeaders = 0;

            return false;
        }

        /// <summary>
        /// True when any of the series is referenced by a terminal, a user or a sale zone object (see below).
        /// </summary>
        public bool HasAssociatedTerminal(List<int> serieIds)
        {
            // A null or empty list gives false. Otherwise the int overload runs for each id in
            // order and stops at the first id that is referenced.
            return serieIds != null && serieIds.Exists(HasAssociatedTerminal);
        }

        /// <summary>
        /// Verifica se exite alguma refêrencia para a série como offlineserie num terminal. Existindo refêrencia não será possivel efectuar a certificação das séries
        /// </summary>
        /// <returns></returns>
        public bool HasAssociatedTerminal(int serieId)
        {
            // One parameter is used in all four places of the query. The same series id is
            // therefore matched against the offline and default columns of terminals and against
            // the default column of users and of sale zone objects.
            DbParameter[] parameter = new DbParameter[1];
            parameter[0] = _currentDb.CreateParameter("@p_OfflineSerieId", serieId);

            string SQL = @" Select Count(Id) as Count from (
                           select Id from xconfigterminals where OfflineSerieId = @p_OfflineSerieId or DefaultSerieId = @p_OfflineSerieId
                           union all
                           Select Id from Users where DefaultSerieId = @p_OfflineSerieId
                           union all
                           Select  Id from xconfigsalezonesareaobjects where DefaultSerieId = @p_OfflineSerieId ) as tabx";
            try
            {
                DataRow dataRow = _currentDb.GetDataRow(SQL, parameter);

                int count = 0;
                // A missing row, a null Count, or text that does not parse as an int all give
                // false; only a count above 0 gives true.
                if (dataRow != null && !dataRow.IsNull("Count") && int.TryParse(dataRow["Count"].ToString(), out count))
                {
                    if (count > 0)
                        return true;
                }

                return false;

            }
            catch (Exception ex)
            {
                Log.Write(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Insert a new Document Serie
        /// </summary>
        /// <param name="documentSerie"></param>
        private void Insert(XConfigDocumentsSeriesBE documentSerie)
        {
            // The twelve parameters match the twelve columns and values below, in order. The Id
            // comes from the entity and is not generated here; GetNextFreeSerieId gives one above
            // the current maximum.
            DbParameter[] parameter = new DbParameter[12];
            string SQL = "Insert into XConfigDocumentsSeries(" +
                    "Id," +
                    "Description," +
                    "Manual," +
                    "Inactive, " +
                    "SyncStamp, " +
                    "EACCode, " +
                    "CashRegime, " +
                    "SourceBilling, " +
                    "CertificationNumber, " +
                    "Rectifying, " +
                    "Ral, " +
                    "Offline) " +
                "values(" +
                    "@p_id, " +
                    "@p_description, " +
                    "@p_manual, " +
                    "@p_inactive, " +
                    "@p_syncStamp, " +
                    "@p_eACCode, " +
                    "@p_cashRegime, " +
                    "@p_sourceBilling, " +
                    "@p_certificationNumber, " +
                    "@p_rectifying, " +
                    "@p_ral, " +
                    "@p_offline " +
                    ");";

            try
            {
                parameter[0] = _currentDb.CreateParameter("@p_id", documentSerie.Id);
                parameter[1] = _currentDb.CreateParameter("@p_description", documentSerie.Description);
                parameter[2] = _currentDb.CreateParameter("@p_manual", documentSerie.Manual);
                parameter[3] = _currentDb.CreateParameter("@p_inactive", documentSerie.Inactive);
                // SyncStamp is always written as the current local time, whatever the entity
                // holds.
                parameter[4] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                parameter[5] = _currentDb.CreateParameter("@p_eACCode", documentSerie.EACCode);
                parameter[6] = _currentDb.CreateParameter("@p_cashRegime", documentSerie.CashRegime);
                parameter[7] = _currentDb.CreateParameter("@p_sourceBilling", documentSerie.SourceBilling);
                parameter[8] = _currentDb.CreateParameter("@p_certificationNumber", documentSerie.CertificationNumber);
                parameter[9] = _currentDb.CreateParameter("@p_rectifying", documentSerie.Rectifying);
                parameter[10] = _currentDb.CreateParameter("@p_ral", documentSerie.Ral);
                parameter[11] = _currentDb.CreateParameter("@p_offline", documentSerie.Offline);
                // On MySql, the extendable-object data is saved first through
                // ExtendableObjectDataProvider, with false as its isNew flag, before the row
                // itself is inserted.
                if (_currentDb.DbType == Enums.DatabaseType.MySql)
                {
                    new ExtendableObjectDataProvider<XConfigDocumentsSeriesBE>(_currentDb).Save(documentSerie, false);
                }

                _currentDb.ExecuteCommand(SQL, parameter);
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Update an existing Document Serie
        /// </summary>
        /// <param name="documentSerie"></param>
        private void Update(XConfigDocumentsSeriesBE documentSerie)
        {
            // Uses the same parameter set as Insert. The Id is used only in the Where clause, so a
            // change of Id cannot be saved this way, and an unknown Id updates no row.
            DbParameter[] parameter = new DbParameter[12];

            string SQL = "Update XConfigDocumentsSeries " +
                    "Set " +
                        "Description = @p_description, " +
                        "Manual = @p_manual, " +
                        "Inactive = @p_inactive, " +
                        "SyncStamp = @p_syncStamp, " +
                         "EACCode = @p_eACCode, " +
                         "CashRegime = @p_cashRegime, " +
                         "SourceBilling = @p_sourceBilling, " +
                         "CertificationNumber = @p_certificationNumber, " +
                         "Rectifying = @p_rectifying, " +
                         "Ral = @p_ral, " +
                         "Offline = @p_offline " +
                    "Where " +
                        "Id = @p_id;";

            try
            {
                parameter[0] = _currentDb.CreateParameter("@p_id", documentSerie.Id);
                parameter[1] = _currentDb.CreateParameter("@p_description", documentSerie.Description);
                parameter[2] = _currentDb.CreateParameter("@p_manual", documentSerie.Manual);
                parameter[3] = _currentDb.CreateParameter("@p_inactive", documentSerie.Inactive);
                // SyncStamp is stamped with the current local time on every update.
                parameter[4] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                parameter[5] = _currentDb.CreateParameter("@p_eACCode", documentSerie.EACCode);
                parameter[6] = _currentDb.CreateParameter("@p_cashRegime", documentSerie.CashRegime);
                parameter[7] = _currentDb.CreateParameter("@p_sourceBilling", documentSerie.SourceBilling);
                parameter[8] = _currentDb.CreateParameter("@p_certificationNumber", documentSerie.CertificationNumber);
                parameter[9] = _currentDb.CreateParameter("@p_rectifying", documentSerie.Rectifying);
                parameter[10] = _currentDb.CreateParameter("@p_ral", documentSerie.Ral);
                parameter[11] = _currentDb.CreateParameter("@p_offline", documentSerie.Offline);

                // On MySql, the extendable-object data goes first, as in Insert.
                if (_currentDb.DbType == Enums.DatabaseType.MySql)
                {
                    new ExtendableObjectDataProvider<XConfigDocumentsSeriesBE>(_currentDb).Save(documentSerie, false);
                }

                _currentDb.ExecuteCommand(SQL, parameter);
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Lists (document type id, series id) pairs for series whose CertificationNumber is 0 or
        /// below and that have at least one counter row, ordered by series and then by document id.
        /// </summary>
        public List<KeyValuePair<int, int>> GetUncertifiedSeries()
        {
            // The not-null conditions on the counter columns drop series without counters, so the
            // left join behaves like an inner join here.
            string SQL = @"
                select
	                c.serieid,
	                c.documentid
	                from XConfigDocumentsSeries s
	                left join XConfigDocumentsCounters c on
		                s.id  = c.serieid
	                where
		                s.CertificationNumber <= 0 and
		                c.SerieId is not null and
		                c.documentid is not null
	                order by serieid,documentid;";

            List <KeyValuePair<int,int>> list = new List<KeyValuePair<int, int>>();
            DataTable dataTable = _currentDb.GetDataTable(SQL);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                for (int x = 0; x < dataTable.Rows.Count; x++)
                {
                    // Key is the document id and Value the series id, the reverse of the column
                    // order in the select. DataRow lookup by name ignores case, so DocumentId and
                    // SerieId find documentid and serieid.
                    list.Add(new KeyValuePair<int, int>(Convert.ToInt32(dataTable.Rows[x]["DocumentId"].ToString()), Convert.ToInt32(dataTable.Rows[x]["SerieId"].ToString())));
                }
            }
            
            return list;
        }

        /// <summary>
        /// Filling an existing entity is not supported by this provider.
        /// </summary>
        public void Fill(XConfigDocumentsSeriesBE Entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Verifica se existem documentos na série
        /// </summary>
        /// <param name="serieId"></param>
        /// <returns></returns>
        public bool HasDocuments(int serieId)
        {
            int documentsHeaders;
            int subHeaders;
            int manualHeaders;
            int canceledHeaders;

            // The boolean result is ignored: when no row comes back, all four out values are 0,
            // which reads as no documents.
            CountCurrentDocuments(serieId, out documentsHeaders, out subHeaders, out manualHeaders, out canceledHeaders);
            // Any one kind of document is enough to return true; all four counts must be 0 for
            // false.
            if (documentsHeaders > 0 || subHeaders > 0 || manualHeaders > 0 || canceledHeaders > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Certifificar Uncertified Series e rectificar caso a apl do utilizador seja a ultima do cliente
        /// </summary>
        /// <returns></returns>
        public bool CertifyUncertifiedSeries()
        {
            // Errors in any step are logged and turned into a false result instead of being
            // thrown, unlike the other methods here.
            try
            {
                //Buscar as séries por certificar
                List<KeyValuePair<int, int>> uncertifiedSeries = GetUncertifiedSeries();
                if (uncertifiedSeries.Count == 0)
                  return true;
                
                // Maps each series id to the certification number found so far: 0 for none, -1 for
                // conflicting numbers, otherwise the number itself.
                Dictionary<int, int> seriesCertified = new Dictionary<int, int>();
                // Built with its parameterless constructor, not with _currentDb.
                SalesDocumentProvider docProvider = new SalesDocumentProvider();

                foreach (KeyValuePair<int, int> kp in uncertifiedSeries)
                {
                    //Para cada serie por certificar obter as últimas 5 faturas da série
                    List<DocumentHeaderBE> lastSerieHeaders = docProvider.GetHeadersForCheckCertificationProgram(kp.Key, kp.Value, 5);

                    //Obter o número de certificação dentro das ultimas facturas
                    int currentCertificationNumber = GetCertificationId(lastSerieHeaders);
                    // The same series shows up once per document type in the uncertified list,
                    // because rows are (documentId, serieId). The certifications found for each
                    // type are merged. Two different non-zero numbers mark the series with -1.
                    // Otherwise a non-zero latest number replaces the stored one.
                    if (seriesCertified.ContainsKey(kp.Value))
                    {
                        int actualCert = 0;
                        seriesCertified.TryGetValue(kp.Value, out actualCert);
                        if (actualCert != currentCertificationNumber && actualCert!=0 && currentCertificationNumber!=0)
                        {
                            //Existe uma faturação não certificada!
                            seriesCertified[kp.Value] = -1;
                        }
                        else if (currentCertificationNumber != 0)
                        {
                            //Não existe alteração na certificação da serie, mantem a actual
                            seriesCertified[kp.Value] = currentCertificationNumber;
                        }
                    }
                    else
                    {
                        // The first pair seen for a series stores its number even when that number
                        // is 0, so a later document type can still replace it. Example for series
                        // 7: type A gives 0 and type B gives 1234, leaving 1234. A gives 1234 and
                        // B gives 5678, leaving -1. A gives 1234 and B gives 0, keeping 1234.
                        seriesCertified.Add(kp.Value, currentCertificationNumber);
                    }
                }

                //Guarda as certificações na tabela de series
                foreach (KeyValuePair<int, int> kp in seriesCertified)
                {
                    // Only positive numbers are written; series left at 0 or marked -1 keep their
                    // stored value.
                    if (seriesCertified[kp.Key] > 0)
                    {
                        // The series is reloaded and saved as an update, which also stamps its
                        // SyncStamp with the current time. A series that no longer exists is
                        // skipped.
                        XConfigDocumentsSeriesBE serie = Get(kp.Key);
                        if (serie != null)
                        {
                            serie.CertificationNumber = kp.Value;
                            Save(serie,false);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
            return true;
        }
            
            
           

        /// <summary>
        /// Iterar a lista de faturação e retira o número de certificação da lista
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public int GetCertificationId(List<DocumentHeaderBE> list)
        {
            // A null or empty list means no certification could be found, which is returned as 0.
            if (list == null || list.Count <= 0)//caso esteja vazia retorna 0
                return 0;

            //Caso esteja lá certificação retorna a certificação da ultima fatura da série
            int result = 0;
            // The number of XDProg values bounds the loops below. They try each value from 1 up to
            // that count minus one by casting the index, so value 0 is never tried.
            int max = Enum.GetValues(typeof(RalnoRa.License.XDProg)).Length;
            // The signature of the last item is the start of the chain walked below.
            string previousSignature = list[list.Count-1].SignatureHashPT;

            //Percorrer as Linhas da lista
            if (list.Count == 1)
            {
                // A single item has no previous signature, so it is verified against an empty one,
                // and the first program that verifies it with a positive number wins. If none
                // does, the backward loop below does not run for one item and 0 is returned.
                for (int j = 1; j < max; j++)
                {
                    if (XDCrypt.GetInstance().VerifyDocumentCertification(list[0], "", (RalnoRa.License.XDProg)j))
                    {
                        result = XDCrypt.GetInstance().GetProgramCertificationNumber((RalnoRa.License.XDProg)j);
                        if (result > 0)
                        {
                            return result;
                        }
                    }
                }
            }
            // Walks backwards from the second-to-last item down to index 0, so list[0] is also
            // checked in this loop. Each item is verified against previousSignature, which starts
            // as the last item's SignatureHashPT and moves one step back after each match. An
            // empty previousSignature is not verified; the walk instead takes that item's
            // signature as the starting link.
            for (int hl= list.Count-2; hl >= 0; hl--)
            {
                if (previousSignature == "")
                {
                    previousSignature = list[hl].SignatureHashPT;
                }
                else
                {
                    // Programs are tried in order, and the first one that verifies this item
                    // against the previous signature is taken. Its number becomes the result, and
                    // this item's signature becomes the next link.
                    for (int j = 1; j < max; j++)
                    {
                        if (XDCrypt.GetInstance().VerifyDocumentCertification(list[hl], previousSignature, (RalnoRa.License.XDProg)j))
                        {
                            // Two links verified by programs with different certification numbers
                            // return 0 at once. Example: list[3] verifying with 1234 and list[2]
                            // with 5678 gives 0; if both verify with 1234, the walk goes on.
                            if (result > 0 && result != XDCrypt.GetInstance().GetProgramCertificationNumber((RalnoRa.License.XDProg)j)) //caso esteja lá certificação e não seja igual a que foi verificada
                            { //Vai fazer reset da rectificação
                                return 0;
                            }

                            result = XDCrypt.GetInstance().GetProgramCertificationNumber((RalnoRa.License.XDProg)j);
                            previousSignature = list[hl].SignatureHashPT;
                            break;
                        }
                    }

                    //Caso result = 0 é porque não foi assinada com a licença da certificação tem que repor a 0
                    if (result == 0)
                    {
                        return 0;
                    }

                }

            }

            // The result is the number of the last program matched during the walk down to index
            // 0. It stays positive once a link has matched, even if a later item matches no
            // program, because previousSignature is then left as it was.
            return result;

        }
        /// <summary>
        /// Throws an exception with a message at the first rule that the series, user, entity or
        /// document type breaks; returning normally means a new document may be started. The checks
        /// run in a fixed order, so a missing permission is reported before an invalid series.
        /// </summary>
        public void VerifySerieUse(XConfigDocumentsTypesBE documentType,XConfigDocumentsSeriesBE xconfigDocumentsSerie,UserBE user,Entity entity)
        {
            // A null user skips the permission check.
            if (user != null && !user.CheckActionPermission(documentType, DocAction.New))
            {
                throw new Exception(Language.Translate(39165));
            }

            // A null entity skips this check; an inactive entity is refused.
            if (entity != null && entity.Inactive)
            {
                throw new Exception(Language.Translate(20524));
            }

            if (xconfigDocumentsSerie == null)
            {
                throw new Exception("A série actual é inválida");
            }

            if (xconfigDocumentsSerie.Inactive)
            {
                throw new Exception("Não é possível movimentar na série actual porque está inativa!");
            }

            // A series fed by another program, whether by import or by web service, cannot take
            // documents made here.
            if (xconfigDocumentsSerie.SourceBilling == (int)Enums.DocumentSourceBilling.ExternalProgram)
            {
                throw new Exception("Não é possivel movimentar na série actual porque está definida para integração de documentos produzidos noutra aplicação.");
            }

            if (xconfigDocumentsSerie.SourceBilling == (int)Enums.DocumentSourceBilling.ExternalWsProgram)
            {
                throw new Exception(Language.Translate(38870));
            }

            if (xconfigDocumentsSerie.SourceBilling == (int)Enums.DocumentSourceBilling.ManualWhitelock)
	        {
	            // Both manual source-billing kinds need GlobalVars.GlobalDocRef set to the
	            // original document's reference before a document can be started; a null or empty
	            // value is refused.
	            if (string.IsNullOrEmpty(GlobalVars.GlobalDocRef))
	            {
		            throw new Exception("Deve indicar a natureza do documento original, a série e número do documento manual original!");
	            }
	        }

        	if (xconfigDocumentsSerie.SourceBilling == (int)Enums.DocumentSourceBilling.ManualWhitelabel)
	        {
	            if (string.IsNullOrEmpty(GlobalVars.GlobalDocRef))
	            {
	                throw new Exception("Deve indicar a natureza do documento original, a identificação, a série e número do documento manual original!");
	            }
	        }

	        // For Portugal, a cash-regime series refuses the FR, GT, GR, GA, GC and GD invoice
	        // types, whatever the global option says.
	        if (SolroMex.ClientCountryCode == (int)Enums.CountryCode.PT && xconfigDocumentsSerie.CashRegime == (int)Enums.DocumentCashRegime.CashRegime)
	        {
                if (documentType.InvoiceType.Equals("FR") ||
                    documentType.InvoiceType.Equals("GT") ||
                    documentType.InvoiceType.Equals("GR") ||
                    documentType.InvoiceType.Equals("GA") ||
                    documentType.InvoiceType.Equals("GC") ||
                    documentType.InvoiceType.Equals("GD"))
                {
                    throw new Exception("Não é possível movimentar na série actual porque é reservada a Documentos no Regime de IVA de Caixa!");
                }
	        }

		    // When the global cash VAT option is off, a cash-regime series accepts only the RE
		    // type; this holds for any country.
		    if (!GlobalVars.GlobalXConfigBE.CashVatRegime && xconfigDocumentsSerie.CashRegime == (int)Enums.DocumentCashRegime.CashRegime && !documentType.InvoiceType.Equals("RE"))
	        {
				throw new Exception("Não é possível movimentar na série actual porque é reservada a Documentos no Regime de IVA de Caixa!\nPara activar emissão de documentos em regime de iva de caixa deve activar a opção em 'Configurações Gerais'");
			}

            //Negar a alteração de documentos no caso da série ser de uma aplicação diferente
            if (SolroMex.ClientCountryCode == (int)Enums.CountryCode.PT && xconfigDocumentsSerie.CertificationNumber != Convert.ToInt32(Constant.SoftwareCertificateNumber))
            {
                // For Portugal, any stored number other than Constant.SoftwareCertificateNumber is
                // refused, and the message shows the stored number.
                throw new Exception("A série não pode ser utilizada para novos documentos nesta aplicação pois foi certificada numa aplicação diferente (" + xconfigDocumentsSerie.CertificationNumber + ").");
            }


            //Negar a emissão de documentos de transporte caso a licença da aplicação seja S
            if (SolroMex.ClientCountryCode == (int)Enums.CountryCode.PT && SolroMex.XDProgramLine == License.XDProgLine.Small && documentType.IsShipmentDocument())
            {
                throw new Exception("A versão da licença em utilização não permite a emissão de documentos de transporte");
            }

            // The Offline flag of the series must match GlobalVars.IsOffline in both directions:
            // an online series cannot be used offline, and an offline series cannot be used
            // online.
            if (GlobalVars.IsOffline && !xconfigDocumentsSerie.Offline)
            {
                throw new Exception(Language.Translate(38527));
            }

            if (!GlobalVars.IsOffline && xconfigDocumentsSerie.Offline)
            {
                throw new Exception(Language.Translate(38528));
            }

        }

        /// <summary>
        /// Refuses a document dated (by day) before the last number already issued in the series, the
        /// rule DocumentCounterProvider.GetDocumentCounter applies when it hands out the number, checked
        /// here before the sale goes any further: every counter of the series (one per document type)
        /// is looked at, and only types that may not be back-dated (DocumentType 0, or a type not in the
        /// global list) refuse. A global document date, when set, stands for the given date.
        /// </summary>
        public void VerifyDateOfSeries(XConfigDocumentsSeriesBE xconfigDocumentsSerie, DateTime documentDate)
        {
            // The null check comes first, before any global date or counter is read.
            if (xconfigDocumentsSerie == null)
            {
                throw new Exception("A série actual é inválida");
            }

            if (GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
            {
                documentDate = GlobalVars.GlobalCurrentDocumentDate;
            }
            // Only the day is compared, so a counter last used late on a day and a document dated
            // earlier that same day pass.
            DateTime documentDay = documentDate.Date;

            // Every counter of every series is loaded on the same handle and filtered here,
            // skipping counters of other series and counters whose last day is on or before the
            // document's day.
            foreach (XConfigDocumentsCountersBE counter in new DocumentCounterProvider(_currentDb).GetAll())
            {
                if (counter.SerieId != xconfigDocumentsSerie.Id || counter.LastIncrementDate.Date <= documentDay)
                {
                    continue;
                }

                // A null type list, or no type with this id, counts as not back-datable.
                // SingleOrDefault throws if two types share the id.
                var documentType = GlobalVars.GlobalListXConfigDocumentsTypes?.SingleOrDefault(o => o.Id == counter.DocumentId);
                if (documentType == null || documentType.DocumentType == 0)
                {
                    throw new Exception(Language.Translate(4119) + "\n" + Language.Translate(4120));
                }
            }
        }

        /// <summary>
        /// Refuses only when all of these hold: the country is Portugal, the number differs, the
        /// series has documents, and the current number is not 0. A series still at 0 can always
        /// take its first number. Because of short-circuit evaluation, HasDocuments queries the
        /// database only after the country and change checks pass.
        /// </summary>
        public bool CanChangeCertificationNumber(XConfigDocumentsSeriesBE serie,int newCertificationNumber)
        {
            //Caso a certificação seja alterada numa série com documentos não podemos permitir porque fica com dois certificados
            if (SolroMex.ClientCountryCode == (int)Enums.CountryCode.PT && serie.CertificationNumber != newCertificationNumber && HasDocuments(serie.Id) && serie.CertificationNumber!=0)
            {
               return false;
            }

            return true;
        }


        /// <summary>
        /// Keeps the series from GetAll whose Inactive is false, in the same id order.
        /// </summary>
        public List<XConfigDocumentsSeriesBE> GetInventorySeriesList()
        {
            List<XConfigDocumentsSeriesBE> fullSeriesList = GetAll();
            List<XConfigDocumentsSeriesBE>  inventorySerieList = new List<XConfigDocumentsSeriesBE>();

            for (int i=0;i<fullSeriesList.Count;i++)
            {
                if (fullSeriesList[i].Inactive != true)
                {
                    inventorySerieList.Add(fullSeriesList[i]);
                }
            }

            return inventorySerieList;
        }

        /// <summary>
        /// Returns a row whose single column is one above the largest Id, cast to a signed number,
        /// or 1 when the table is empty. Example: Ids 1, 2 and 7 give 8, so gaps are not reused.
        /// </summary>
        public DataRow GetNextFreeSerieId()
        {
            DataRow dataRow;

            try
            {
                dataRow = _currentDb.GetDataRow("Select ifnull( Max(cast(Id as signed)) + 1,1) From xconfigdocumentsseries");

                return dataRow;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
