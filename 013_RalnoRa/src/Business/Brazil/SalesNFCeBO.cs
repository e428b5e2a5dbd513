/*
 * Reads and writes rows of the salesnfce table, which holds one fiscal receipt record per sales
 * document and issue type: access key, receipt number, QR code, delivery and cancelation dates,
 * status, document type, retry count and event count. Save inserts or updates a row from a
 * SalesNFCeBE, and the Get and GetAll readers map rows back into that entity using one fixed
 * column list and the same casts. A second path joins salesnfce to the active and canceled
 * document header tables. It filters them with a WHERE clause built by GetHeaderConditions and
 * turns each joined row into a DocumentHeaderBE through FillHeaderRow. The count methods back the
 * static HasPendingDocs and HasAnything checks, which run on one lazily created shared instance.
 * Every query goes through the DbUniversal held by the instance, and status integers written by
 * Save must agree with the literal numbers in the count queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// Data access object for salesnfce. It holds no state besides the database handle, so several
    /// instances over the same DbUniversal behave the same way.
    /// </summary>
    public class SalesNFCeBO
    {
        /// <summary>
        /// Every command and query in the class runs on this handle. It is set once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly DbUniversal _currentDb;
        #region Singleton

        /// <summary>
        /// Shared instance created on the first call to GetInstance. It stays bound to whatever
        /// Db.CurrentDatabase was at that moment.
        /// </summary>
        private static SalesNFCeBO _instance;

        /// <summary>
        /// The parameterless form reads Db.CurrentDatabase at construction time. An instance made
        /// this way keeps that database even if Db.CurrentDatabase later points elsewhere.
        /// </summary>
        public SalesNFCeBO() : this(Db.CurrentDatabase)
        {
        }

        /// <summary>
        /// Lets callers supply a specific DbUniversal instead of the current one. The static
        /// helpers HasPendingDocs and HasAnything do not use such an instance; they always go
        /// through GetInstance.
        /// </summary>
        public SalesNFCeBO(DbUniversal dbContext)
        {
            _currentDb = dbContext;
        }
        /// <summary>
        /// Builds the shared instance on first use and returns the same object afterwards. The
        /// public constructors still allow separate instances alongside it.
        /// </summary>
        public static SalesNFCeBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SalesNFCeBO();
            }
            return _instance;
        }
        #endregion
        /// <summary>
        /// Writes the sale with the same twelve parameters in both cases, and isNew chooses between
        /// the insert and the update statement. The update finds the row by documentguid together
        /// with issuetype, so neither of those columns can be changed through this method. An
        /// update whose pair matches no row does nothing. The method returns whatever
        /// ExecuteCommand returns for the statement.
        /// </summary>
        public int Save(Entities.Brazil.SalesNFCeBE sale, bool isNew)
        {
            var pList = new DbParameter[12];
            pList[0] = this._currentDb.CreateParameter("@p_documentguid", sale.DocumentGuid);
            pList[1] = this._currentDb.CreateParameter("@p_accesskey", sale.AccessKey);
            pList[2] = this._currentDb.CreateParameter("@p_receiptNumber", sale.ReceiptNumber);
            pList[3] = this._currentDb.CreateParameter("@p_qrcode", sale.QRCode);
            pList[4] = this._currentDb.CreateParameter("@p_deliveryDate", sale.DeliveryDate);
            pList[5] = this._currentDb.CreateParameter("@p_cancelationDate", sale.CancelationDate);
            // Status is stored as its integer value. The readers cast it back without a range
            // check, so the BRFiscalDocumentStatus numbers must stay stable.
            pList[6] = this._currentDb.CreateParameter("@p_status", (int)sale.Status);
            // The document type is also stored as its integer. The readers cast it back to
            // BRDocumentType, and GetAll with criteria compares it against (int)documentType, so
            // these numbers must stay in step.
            pList[7] = this._currentDb.CreateParameter("@p_documenttype", (int)sale.DocumentType);
            // IssueType is passed without an int cast, unlike Status and DocumentType. How it is
            // stored depends on how CreateParameter handles the enum value.
            pList[8] = this._currentDb.CreateParameter("@p_issuetype", sale.IssueType);
            pList[9] = this._currentDb.CreateParameter("@p_trycount", sale.TryCount);
            pList[10] = this._currentDb.CreateParameter("@p_additionalinfo", sale.AdditionalInfo);
            pList[11] = this._currentDb.CreateParameter("@p_eventcount", sale.EventCount);

            // Both statements use the same parameter array, so each placeholder name here must
            // match one created above. Parameters a statement does not reference are still sent;
            // for example, the insert has no WHERE clause yet still receives every parameter.
            var sql =
            isNew
            ? @"
                insert into salesnfce 
                (
                    documentguid, accesskey, receiptnumber,
                    qrcode, deliverydate, cancelationdate, status, documenttype, issuetype, trycount, additionalinfo, eventcount
                )
                values
                (
                    @p_documentguid, @p_accesskey, @p_receiptNumber,
                    @p_qrcode, @p_deliverydate, @p_cancelationdate, @p_status, @p_documenttype, @p_issuetype, @p_trycount, @p_additionalinfo, @p_eventcount

                );
            "
           : @"
                update salesnfce
                set
                    accesskey = @p_accesskey,
                    receiptnumber = @p_receiptNumber,
                    qrcode = @p_qrcode,
                    deliverydate = @p_deliverydate,
                    cancelationdate = @p_cancelationdate,
                    status = @p_status,
                    documenttype = @p_documenttype,
                    issuetype = @p_issuetype,
                    trycount = @p_trycount,
                    additionalinfo = @p_additionalinfo,
                    eventcount = @p_eventcount
                where
                    documentguid = @p_documentguid AND
                    issuetype = @p_issuetype;
            ";
            // Any database error is logged and then rethrown with a bare throw. This keeps the
            // original stack trace, and the caller still sees the failure.
            try
            {
                return _currentDb.ExecuteCommand(sql, pList);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Removes every salesnfce row for the sale's document guid, whatever its issue type. One
        /// call can therefore remove several rows.
        /// </summary>
        public int Delete(Entities.Brazil.SalesNFCeBE sale)
        {
            DbParameter[] pList =
            {
                _currentDb.CreateParameter("@p_documentGuid", sale.DocumentGuid)
            };

            // The WHERE clause has no issuetype condition, unlike the update in Save, so rows for
            // all issue types of the document are removed together.
            var sql = @"
                delete from salesnfce
                where
                    documentguid = @p_documentguid;
            ";

            try
            {
                return _currentDb.ExecuteCommand(sql, pList);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Same deletion as the overload above, keyed by the header's Guid. The Guid is converted
        /// to its default string form, which must match the text Save stored in documentguid.
        /// </summary>
        public int Delete(SalesDocument document)
        {
            DbParameter[] pList =
            {
                _currentDb.CreateParameter("@p_documentGuid", document.Guid.ToString())
            };

            var sql = @"
                delete from salesnfce
                where
                    documentguid = @p_documentguid;
            ";

            try
            {
                return _currentDb.ExecuteCommand(sql, pList);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns every row stored for the document, one per issue type, with the highest
        /// issuetype first. The result is an empty list, never null, when nothing matches or the
        /// table comes back null.
        /// </summary>
        public List<Entities.Brazil.SalesNFCeBE> Get(Guid documentGuid)
        {
            DbParameter[] pList =
            {
                _currentDb.CreateParameter("@p_documentGuid", documentGuid.ToString())
            };

            var sql = @"
                select  
                    documentguid, accesskey, receiptnumber,
                    qrcode, deliverydate, cancelationdate, status, documenttype, issuetype, trycount, additionalinfo, eventcount
                    from salesnfce
                    where
                    documentguid = @p_documentguid
                    ORDER BY issuetype DESC;
            ";

            // The guid is passed in Guid.ToString() form, which is lowercase with hyphens. Rows
            // whose documentguid text was saved in another form will not match.
            DataTable dt = _currentDb.GetDataTable(sql, pList);

            List<Entities.Brazil.SalesNFCeBE> ret = new List<Entities.Brazil.SalesNFCeBE>();

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];

                    // Each column is read through ToString and then converted. A NULL in
                    // deliverydate or cancelationdate becomes empty text, which Convert.ToDateTime
                    // rejects with a FormatException. A NULL in any integer column fails the same
                    // way in Convert.ToInt32.
                    if (row != null)
                    {
                        var resultado = new Entities.Brazil.SalesNFCeBE();
                        resultado.DocumentGuid = row["documentguid"].ToString();
                        resultado.AccessKey = row["accesskey"].ToString();
                        resultado.ReceiptNumber = row["receiptnumber"].ToString();
                        resultado.QRCode = row["qrcode"].ToString();
                        resultado.DeliveryDate = Convert.ToDateTime(row["deliverydate"].ToString());
                        resultado.CancelationDate = Convert.ToDateTime(row["cancelationdate"].ToString());

                        // An integer outside BRFiscalDocumentStatus becomes an undefined enum value rather
                        // than an error; the same holds for the issue type cast below.
                        resultado.Status = ((BRFiscalDocumentStatus)Convert.ToInt32(row["status"].ToString()));
                        resultado.DocumentType = (BRDocumentType)Convert.ToInt32(row["documenttype"].ToString());
                        resultado.IssueType = (TNFeInfNFeIdeTpEmis)Convert.ToInt32(row["issuetype"].ToString());
                        resultado.TryCount = Convert.ToInt32(row["trycount"].ToString());
                        resultado.AdditionalInfo = row["additionalinfo"].ToString();
                        resultado.EventCount = Convert.ToInt32(row["eventcount"].ToString());

                        ret.Add(resultado);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks up the single row for a document and issue type, the same pair that Save's update
        /// uses as its key. Returns null when GetDataRow finds no row.
        /// </summary>
        public Entities.Brazil.SalesNFCeBE Get(Guid documentGuid, TNFeInfNFeIdeTpEmis issueType)
        {
            // The issue type is handed to CreateParameter as the enum itself, matching how Save
            // passes sale.IssueType.
            DbParameter[] pList = {
                _currentDb.CreateParameter("@p_documentguid", documentGuid.ToString()),
                _currentDb.CreateParameter("@p_issuetype", issueType)
            };

            var sql = @"
                select  
                    documentguid, accesskey, receiptnumber,
                    qrcode, deliverydate, cancelationdate, status, documenttype, issuetype, trycount, additionalinfo, eventcount
                    from salesnfce
                    where
                    documentguid = @p_documentguid AND issuetype = @p_issuetype;
            ";

            Entities.Brazil.SalesNFCeBE resultado = null;

            // Unlike the access key lookup and Save, this method has no try/catch. Errors reach
            // the caller without being logged here.
            var row = _currentDb.GetDataRow(sql, pList);

            if (row != null)
            {
                resultado = new Entities.Brazil.SalesNFCeBE();
                resultado.DocumentGuid = row["documentguid"].ToString();
                resultado.AccessKey = row["accesskey"].ToString();
                resultado.ReceiptNumber = row["receiptnumber"].ToString();
                resultado.QRCode = row["qrcode"].ToString();
                resultado.DeliveryDate = Convert.ToDateTime(row["deliverydate"].ToString());
                resultado.CancelationDate = Convert.ToDateTime(row["cancelationdate"].ToString());

                resultado.Status = ((BRFiscalDocumentStatus)Convert.ToInt32(row["status"].ToString()));
                resultado.DocumentType = (BRDocumentType)Convert.ToInt32(row["documenttype"].ToString());
                resultado.IssueType = (TNFeInfNFeIdeTpEmis)Convert.ToInt32(row["issuetype"].ToString());
                resultado.TryCount = Convert.ToInt32(row["trycount"].ToString());
                resultado.AdditionalInfo = row["additionalinfo"].ToString();
                resultado.EventCount = Convert.ToInt32(row["eventcount"].ToString());
            }

            return resultado;
        }

        /// <summary>
        /// Finds a sale by its access key. If several rows share the key, the result is whichever
        /// row GetDataRow yields. Returns null when no row matches.
        /// </summary>
        public Entities.Brazil.SalesNFCeBE Get(string accessKey)
        {
            DbParameter[] pList = {
                _currentDb.CreateParameter("@p_accessKey", accessKey)
            };

            var sql = @"
                select  
                    documentguid, accesskey, receiptnumber,
                    qrcode, deliverydate, cancelationdate, status, documenttype, issuetype, trycount, additionalinfo, eventcount
                    from salesnfce
                    where
                    accesskey = @p_accessKey;
            ";

            try
            {
                Entities.Brazil.SalesNFCeBE resultado = null;

                var row = _currentDb.GetDataRow(sql, pList);

                if (row != null)
                {
                    resultado = new Entities.Brazil.SalesNFCeBE();
                    resultado.DocumentGuid = row["documentguid"].ToString();
                    resultado.AccessKey = row["accesskey"].ToString();
                    resultado.ReceiptNumber = row["receiptnumber"].ToString();
                    resultado.QRCode = row["qrcode"].ToString();
                    resultado.DeliveryDate = Convert.ToDateTime(row["deliverydate"].ToString());
                    resultado.CancelationDate = Convert.ToDateTime(row["cancelationdate"].ToString());

                    resultado.Status = ((BRFiscalDocumentStatus)Convert.ToInt32(row["status"].ToString()));
                    resultado.DocumentType = (BRDocumentType)Convert.ToInt32(row["documenttype"].ToString());
                    resultado.IssueType = (TNFeInfNFeIdeTpEmis)Convert.ToInt32(row["issuetype"].ToString());
                    resultado.TryCount = Convert.ToInt32(row["trycount"].ToString());
                    resultado.AdditionalInfo = row["additionalinfo"].ToString();
                    resultado.EventCount = Convert.ToInt32(row["eventcount"].ToString());
                }

                // The entity is built inside the try block, so a conversion failure such as an
                // empty date is logged as well as rethrown.
                return resultado;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Lists the rows whose stored status integer equals the argument, ordered by access key.
        /// The caller passes the raw number, so it must use the same values Save writes from
        /// BRFiscalDocumentStatus.
        /// </summary>
        public List<Entities.Brazil.SalesNFCeBE> GetAll(int status)
        {

            DbParameter[] pList =
            {
                _currentDb.CreateParameter("@p_status",status)
            };

            var sql = @"
                select  
                    documentguid, accesskey, receiptnumber,
                    qrcode, deliverydate, cancelationdate, status, documenttype, issuetype, trycount, additionalinfo, eventcount
                    from salesnfce
                    where
                    status = @p_status order by accesskey;
            ";

            // There is no try/catch here. A failing query or conversion propagates without being
            // logged.
            DataTable dt = _currentDb.GetDataTable(sql, pList);

            List<Entities.Brazil.SalesNFCeBE> ret = new List<Entities.Brazil.SalesNFCeBE>();

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];

                    if (row != null)
                    {
                        var resultado = new Entities.Brazil.SalesNFCeBE();
                        resultado.DocumentGuid = row["documentguid"].ToString();
                        resultado.AccessKey = row["accesskey"].ToString();
                        resultado.ReceiptNumber = row["receiptnumber"].ToString();
                        resultado.QRCode = row["qrcode"].ToString();
                        resultado.DeliveryDate = Convert.ToDateTime(row["deliverydate"].ToString());
                        resultado.CancelationDate = Convert.ToDateTime(row["cancelationdate"].ToString());

                        resultado.Status = ((BRFiscalDocumentStatus)Convert.ToInt32(row["status"].ToString()));
                        resultado.DocumentType = (BRDocumentType)Convert.ToInt32(row["documenttype"].ToString());
                        resultado.IssueType = (TNFeInfNFeIdeTpEmis)Convert.ToInt32(row["issuetype"].ToString());
                        resultado.TryCount = Convert.ToInt32(row["trycount"].ToString());
                        resultado.AdditionalInfo = row["additionalinfo"].ToString();
                        // The column is looked up as "EventCount" while the query selects
                        // eventcount. DataRow lookup by name falls back to a case-insensitive
                        // match, so this still finds the column when only one column has that
                        // name.
                        resultado.EventCount = Convert.ToInt32(row["EventCount"].ToString());

                        ret.Add(resultado);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Despite the name, this returns at most one SalesNFCeBE: the row GetDataRow yields from
        /// an unfiltered select with no ORDER BY. It returns null when the table is empty.
        /// </summary>
        public Entities.Brazil.SalesNFCeBE GetAll()
        {


            var sql = @"
                select  
                    documentguid, accesskey, receiptnumber,
                    qrcode, deliverydate, cancelationdate, status, documenttype, issuetype, trycount, additionalinfo, eventcount
                    from salesnfce;
            ";

            try
            {
                Entities.Brazil.SalesNFCeBE resultado = null;

                var row = _currentDb.GetDataRow(sql);

                if (row != null)
                {
                    resultado = new Entities.Brazil.SalesNFCeBE();
                    resultado.DocumentGuid = row["documentguid"].ToString();
                    resultado.AccessKey = row["accesskey"].ToString();
                    resultado.ReceiptNumber = row["receiptnumber"].ToString();
                    resultado.QRCode = row["qrcode"].ToString();
                    resultado.DeliveryDate = Convert.ToDateTime(row["deliverydate"].ToString());
                    resultado.CancelationDate = Convert.ToDateTime(row["cancelationdate"].ToString());

                    resultado.Status = ((BRFiscalDocumentStatus)Convert.ToInt32(row["status"].ToString()));
                    resultado.DocumentType = (BRDocumentType)Convert.ToInt32(row["documenttype"].ToString());
                    resultado.IssueType = (TNFeInfNFeIdeTpEmis)Convert.ToInt32(row["issuetype"].ToString());
                    resultado.TryCount = Convert.ToInt32(row["trycount"].ToString());
                    resultado.AdditionalInfo = row["additionalinfo"].ToString();
                    resultado.EventCount = Convert.ToInt32(row["eventcount"].ToString());
                }

                return resultado;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns document headers of one document type together with their receipt data, drawn
        /// from both documentsheaders and docHeadersCanceled, each joined to salesnfce on the
        /// document guid. When entityKeyId is null, empty or "0", each branch gets AND 1!=1 and the
        /// result is empty. Otherwise each branch keeps rows for that entity key or for entity key
        /// '0'.
        /// </summary>
        public List<DocumentHeaderBE> GetAll(
            DocumentSelectionCriteria criteria,
            BRDocumentType documentType,
            string entityKeyId = null)
        {


            // obter campos das duas tablas para garantir
            // que os campos estão nomeados e a ordem dos mesmos
            // quando fizer o select, possibilitando o uso do union all
            var documentHeaderFields = _currentDb.GetTableColumns("documentsheaders");
            // The documentsheaders column names come first and the salesnfce names follow. This
            // same list is later used for the canceled branch, so docHeadersCanceled must expose
            // columns with the same names.
            documentHeaderFields.AddRange(_currentDb.GetTableColumns("salesnfce"));

            var fields = string.Empty;
            // Builds a comma-separated list from the combined names. Only an exact "Id" is
            // skipped, because string comparison here is case-sensitive. For example, names [Id,
            // Guid, Number] give "Guid,Number".
            for (int i = 0; i < documentHeaderFields.Count; i++)
            {
                if (documentHeaderFields[i] != "Id")
                {
                    fields += documentHeaderFields[i];
                    // A comma follows every kept name except the one at the last index of the
                    // whole list. The separator therefore depends on position in the combined
                    // list, not on how many names were kept.
                    if (i < documentHeaderFields.Count - 1)
                    {
                        fields += ",";
                    }
                }
            }

            // The parameter is always created, even when entityKeyId is null or "0" and the SQL
            // does not reference it.
            DbParameter[] pList =
            {
                _currentDb.CreateParameter("@p_entitykeyid", entityKeyId)
            };

            // The WHERE text from GetHeaderConditions is inserted after each join, and the
            // document type and entity conditions follow as AND clauses. GetHeaderConditions
            // returns null when no criterion is set, and string concatenation treats null as empty
            // text. The document type is inlined as its integer value. ORDER BY OsDate applies to
            // the whole UNION ALL result.
            var sql = @"SELECT <<HEADERFIELDS>>
                          FROM documentsheaders
                               INNER JOIN
                               salesnfce ON documentsheaders.Guid = salesnfce.DocumentGuid " + GetHeaderConditions(criteria) + @"
                            AND documenttype = " + (int)documentType + @"
                            " + (!string.IsNullOrEmpty(entityKeyId) && entityKeyId != "0" ? @"
                            AND (entitykeyid = @p_entitykeyid OR entitykeyid = '0')" : " AND 1!=1") + @"
                        UNION ALL
                        SELECT <<HEADERFIELDS>>
                          FROM docHeadersCanceled
                               INNER JOIN
                               salesnfce ON docHeadersCanceled.Guid = salesnfce.DocumentGuid " + GetHeaderConditions(criteria) + @"
                            AND documenttype = " + (int)documentType + @"
                            " + (!string.IsNullOrEmpty(entityKeyId) && entityKeyId != "0" ? @"
                            AND (entitykeyid = @p_entitykeyid OR entitykeyid = '0')" : " AND 1!=1") + @"
                        ORDER BY OsDate ";

            // Both SELECT lists are replaced with the same text, which gives the two UNION ALL
            // branches the same columns in the same order.
            sql = sql.Replace("<<HEADERFIELDS>>", fields);

            // The rows are mapped by FillHeaderRow. It reads columns by name, so every column it
            // checks must be present in this select list.
            DataTable dt = _currentDb.GetDataTable(sql, pList);
            return FillHeaderList(dt);
        }

        /// <summary>
        /// Maps each row of the table in order. A null table gives an empty list.
        /// </summary>
        internal List<DocumentHeaderBE> FillHeaderList(DataTable dt)
        {
            var ret = new List<DocumentHeaderBE>();

            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    ret.Add(FillHeaderRow(row));
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds a DocumentHeaderBE from a row that holds document header columns, and optionally
        /// salesnfce columns. A NULL column leaves the property at its default, except for the
        /// defaults set explicitly below. Each name passed to IsNull must exist in the row's table,
        /// because DataRow.IsNull throws for an unknown column. A null row returns an empty header.
        /// </summary>
        internal DocumentHeaderBE FillHeaderRow(DataRow dr)
        {
            var documentHeader = new DocumentHeaderBE();

            if (dr != null)
            {
                if (!dr.IsNull("Terminal"))
                {
                    documentHeader.Terminal = Convert.ToInt32(dr["Terminal"].ToString());
                }

                if (!dr.IsNull("Session"))
                {
                    documentHeader.Session = Convert.ToInt32(dr["Session"].ToString());
                }

                if (!dr.IsNull("Shift"))
                {
                    documentHeader.Shift = Convert.ToInt32(dr["Shift"].ToString());
                }

                if (!dr.IsNull("SaleZoneAreaObjectId"))
                {
                    documentHeader.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());
                }

                if (!dr.IsNull("SerieId"))
                {
                    documentHeader.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
                }

                if (!dr.IsNull("Number"))
                {
                    documentHeader.Number = Convert.ToInt32(dr["Number"].ToString());
                }

                if (!dr.IsNull("OsDate"))
                {
                    // Dates go through ToString and back through Convert.ToDateTime. The result
                    // therefore depends on the current culture's date format both when writing the
                    // text and when parsing it.
                    documentHeader.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());
                }

                if (!dr.IsNull("CreationDate"))
                {
                    documentHeader.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                }

                if (!dr.IsNull("CreationUserId"))
                {
                    documentHeader.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());
                }

                if (!dr.IsNull("CloseUserId"))
                {
                    documentHeader.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());
                }

                if (!dr.IsNull("CloseDate"))
                {
                    documentHeader.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString());
                }

                if (!dr.IsNull("EntityKeyId"))
                {
                    documentHeader.EntityKeyId = dr["EntityKeyId"].ToString();
                }

                if (!dr.IsNull("EntityDescription"))
                {
                    documentHeader.EntityDescription = dr["EntityDescription"].ToString();
                }

                if (!dr.IsNull("EntityAddress"))
                {
                    documentHeader.EntityAddress = dr["EntityAddress"].ToString();
                }

                if (!dr.IsNull("EntityPostalCode"))
                {
                    documentHeader.EntityPostalCode = dr["EntityPostalCode"].ToString();
                }

                if (!dr.IsNull("EntityCity"))
                {
                    documentHeader.EntityCity = dr["EntityCity"].ToString();
                }

                if (!dr.IsNull("EntityState"))
                {
                    documentHeader.EntityState = dr["EntityState"].ToString();
                }

                if (!dr.IsNull("EntityVat"))
                {
                    documentHeader.EntityVat = dr["EntityVat"].ToString();
                }

                if (!dr.IsNull("CurrencyId"))
                {
                    documentHeader.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                }

                if (!dr.IsNull("CurrencyRate"))
                {
                    // Decimal columns go through StringUtils.StringToDecimal rather than Convert,
                    // so their parsing rules come from that helper.
                    documentHeader.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
                }

                if (!dr.IsNull("Discount"))
                {
                    documentHeader.Discount = dr["Discount"].ToString();
                }

                if (!dr.IsNull("DiscountValue"))
                {
                    documentHeader.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());
                }

                if (!dr.IsNull("RoundValue"))
                {
                    documentHeader.RoundValue = StringUtils.StringToDecimal(dr["RoundValue"].ToString());
                }

                if (!dr.IsNull("TotalIncome"))
                {
                    // Quando emite uma nota de crédito sem nenhuma linha de documentos referenciados, esta nota de crédito fica com valor positivo, ou seja, adiciona o total do documento aos dados totais dentro do documento
                    // no futuro podemos fazer com que esta nota fique negativa mas por enquanto resolve com o modulo.
                    documentHeader.TotalIncome = Math.Abs(StringUtils.StringToDecimal(dr["TotalIncome"].ToString()));
                }

                // The same absolute value is taken for taxes and discounts as for the income
                // above, so all three totals are non-negative whatever sign is stored.
                if (!dr.IsNull("TotalTaxes"))
                {
                    documentHeader.TotalTaxes = Math.Abs(StringUtils.StringToDecimal(dr["TotalTaxes"].ToString()));
                }

                if (!dr.IsNull("TotalDiscounts"))
                {
                    documentHeader.TotalDiscounts = Math.Abs(StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString()));
                }

                if (!dr.IsNull("Total"))
                {
                    // Total is made non-negative and then rounded to two places with
                    // decimal.Round's default banker's rounding. For example, -12.345 becomes
                    // 12.345 and then 12.34, while 12.355 becomes 12.36.
                    documentHeader.Total = decimal.Round(Math.Abs(StringUtils.StringToDecimal(dr["Total"].ToString())), 2);
                }

                if (!dr.IsNull("PaymentType"))
                {
                    documentHeader.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());
                }

                // Boolean columns are read through DbUtil.GetBoolean on the raw value, not through
                // ToString.
                if (!dr.IsNull("DocumentCopy"))
                {
                    documentHeader.DocumentCopy = DbUtil.GetBoolean(dr["DocumentCopy"]);
                }

                if (!dr.IsNull("Deleted"))
                {
                    documentHeader.Deleted = DbUtil.GetBoolean(dr["Deleted"]);
                }

                if (!dr.IsNull("TotalCustomers"))
                {
                    documentHeader.TotalCustomers = Convert.ToInt32(dr["TotalCustomers"].ToString());
                }

                if (!dr.IsNull("SignatureHashPT"))
                {
                    documentHeader.SignatureHashPT = dr["SignatureHashPT"].ToString();
                }

                if (!dr.IsNull("SignatureVersionPT"))
                {
                    documentHeader.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString());
                }

                if (!dr.IsNull("SignatureStampPT"))
                {
                    documentHeader.SignatureStampPT = dr["SignatureStampPT"].ToString();
                }

                if (!dr.IsNull("NumDocCX"))
                {
                    documentHeader.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());
                }

                if (!dr.IsNull("SubTotalReference"))
                {
                    documentHeader.SubTotalReference = dr["SubTotalReference"].ToString();
                }

                if (!dr.IsNull("DocReference"))
                {
                    documentHeader.DocReference = dr["DocReference"].ToString();
                }

                if (!dr.IsNull("DocumentTypeId"))
                {
                    documentHeader.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                }

                if (!dr.IsNull("DocumentKeyId"))
                {
                    documentHeader.DocumentKeyId = dr["DocumentKeyId"].ToString();
                }

                if (!dr.IsNull("IdShop"))
                {
                    documentHeader.IdShop = Convert.ToInt32(dr["IdShop"].ToString());
                }

                if (!dr.IsNull("DueDate"))
                {
                    // DueDate is converted from the raw value directly, unlike the other dates,
                    // which go through ToString first.
                    documentHeader.DueDate = Convert.ToDateTime(dr["DueDate"]);
                }

                if (!dr.IsNull("LoadPlaceDate"))
                {
                    documentHeader.LoadPlaceDate = Convert.ToDateTime(dr["LoadPlaceDate"].ToString());
                }

                if (!dr.IsNull("UnloadPlaceDate"))
                {
                    documentHeader.UnloadPlaceDate = Convert.ToDateTime(dr["UnloadPlaceDate"].ToString());
                }

                if (!dr.IsNull("LoadPlaceDescription"))
                {
                    documentHeader.LoadPlaceDescription = dr["LoadPlaceDescription"].ToString();
                }

                if (!dr.IsNull("UnloadPlaceDescription"))
                {
                    documentHeader.UnloadPlaceDescription = dr["UnloadPlaceDescription"].ToString();
                }

                if (!dr.IsNull("CarrierDescription"))
                {
                    documentHeader.CarrierDescription = dr["CarrierDescription"].ToString();
                }

                if (!dr.IsNull("NumberPersons"))
                {
                    documentHeader.NumberPersons = Convert.ToInt32(dr["NumberPersons"].ToString());
                }

                if (!dr.IsNull("HoldingTaxValue"))
                {
                    documentHeader.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());
                }

                if (!dr.IsNull("TotalHoldingTaxes"))
                {
                    documentHeader.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());
                }

                if (!dr.IsNull("DueValue"))
                {
                    documentHeader.DueValue = StringUtils.StringToDecimal(dr["DueValue"].ToString());
                }

                if (!dr.IsNull("ATDocCodeId"))
                {
                    documentHeader.ATDocCodeId = dr["ATDocCodeId"].ToString();
                }

                if (!dr.IsNull("StatusReason"))
                {
                    documentHeader.StatusReason = dr["StatusReason"].ToString();
                }

                if (!dr.IsNull("EmissionReason"))
                {
                    documentHeader.EmissionReason = dr["EmissionReason"].ToString();
                }

                if (!dr.IsNull("InvoiceType"))
                {
                    documentHeader.InvoiceType = dr["InvoiceType"].ToString();
                }


                // NumberCopies starts at zero. Unparseable text also leaves zero, because TryParse
                // sets its output to 0 on failure.
                int numberCopies = 0;
                if (!dr.IsNull("NumberCopies"))
                {
                    Int32.TryParse(dr["NumberCopies"].ToString(), out numberCopies);
                }
                documentHeader.NumberCopies = numberCopies;

                // PaymentModeId has no IsNull check. A DBNull value turns into empty text,
                // TryParse fails, and the property becomes 0. The column must still exist in the
                // row.
                int paymentMode;
                Int32.TryParse(dr["PaymentModeId"].ToString(), out paymentMode);
                documentHeader.PaymentModeId = paymentMode;

                if (!dr.IsNull("PaymentDivisionDiscount"))
                {
                    documentHeader.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString());
                }

                if (!dr.IsNull("TotalServiceTax"))
                {
                    documentHeader.TotalServiceTax = StringUtils.StringToDecimal(dr["TotalServiceTax"].ToString());
                }

                // An empty Guid string is skipped here as well as NULL, because the Guid
                // constructor would throw on empty text. Any other text that is not a valid guid
                // still throws.
                if (!dr.IsNull("Guid") && !String.IsNullOrEmpty(dr["Guid"].ToString()))
                {
                    documentHeader.Guid = new Guid(dr["Guid"].ToString());
                }

                if (!dr.IsNull("HasTaxIncludedPrices"))
                {
                    documentHeader.HasTaxIncludedPrices = DbUtil.GetBoolean(dr["HasTaxIncludedPrices"]);
                }

                if (!dr.IsNull("DiscountPercent1"))
                {
                    documentHeader.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString());
                }

                if (!dr.IsNull("DiscountPercent2"))
                {
                    documentHeader.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString());
                }

                if (!dr.IsNull("DiscountPercent3"))
                {
                    documentHeader.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString());
                }

                if (!dr.IsNull("LineDiscountAmount"))
                {
                    documentHeader.LineDiscountAmount = StringUtils.StringToDecimal(dr["LineDiscountAmount"].ToString());
                }

                if (!dr.IsNull("PaidAmount"))
                {
                    documentHeader.PaidAmount = StringUtils.StringToDecimal(dr["PaidAmount"].ToString());
                }

                if (!dr.IsNull("AdvancementAmount"))
                {
                    documentHeader.AdvancementAmount = StringUtils.StringToDecimal(dr["AdvancementAmount"].ToString());
                }

                if (!dr.IsNull("TotalNetAmount"))
                {
                    documentHeader.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString());
                }

                if (!dr.IsNull("TotalTaxAmount"))
                {
                    documentHeader.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString());
                }

                if (!dr.IsNull("EntityAddressId"))
                {
                    documentHeader.EntityAddressId = Convert.ToInt32(dr["EntityAddressId"].ToString());
                }

                if (!dr.IsNull("EntityCountry"))
                {
                    documentHeader.EntityCountry = dr["EntityCountry"].ToString();
                }

                if (!dr.IsNull("ExtraDocReference"))
                {
                    documentHeader.ExtraDocReference = dr["ExtraDocReference"].ToString();
                }

                if (!dr.IsNull("CashierFlow"))
                {
                    documentHeader.CashierFlow = Convert.ToInt32(dr["CashierFlow"].ToString());
                }

                // TaxRegionId is one of the few fields with an explicit fallback. A NULL region
                // becomes 1 instead of the type's default.
                if (!dr.IsNull("TaxRegionId"))
                {
                    documentHeader.TaxRegionId = Convert.ToInt32(dr["TaxRegionId"].ToString());
                }
                else
                {
                    documentHeader.TaxRegionId = 1;
                }

                if (!dr.IsNull("CheckingAccountFlow"))
                {
                    documentHeader.CheckingAccountFlow = Convert.ToInt32(dr["CheckingAccountFlow"].ToString());
                }

                if (!dr.IsNull("PublicRelationsId"))
                {
                    documentHeader.PublicRelationsId = Convert.ToInt32(dr["PublicRelationsId"].ToString());
                }

                if (!dr.IsNull("Points"))
                {
                    documentHeader.Points = StringUtils.StringToDecimal(dr["Points"].ToString());
                }

                if (!dr.IsNull("ClientVat"))
                {
                    documentHeader.ClientVat = dr["ClientVat"].ToString();
                }

                if (!dr.IsNull("CheckSum"))
                {
                    documentHeader.CheckSum = dr["CheckSum"].ToString();
                }

                // The salesnfce columns fill the holder properties and fall back to empty text
                // when NULL. They are NULL, for example, in a row read without the salesnfce join.
                if (!dr.IsNull("AccessKey"))
                {
                    documentHeader.SatAccessKeyHolder = dr["AccessKey"].ToString();
                }
                else
                {
                    documentHeader.SatAccessKeyHolder = string.Empty;
                }
                // Only a file name is stored, never the QR code content. It is derived from
                // DocumentIdentifier with each "/" turned into "-". For example, an identifier
                // "A/7" gives "A-7-QRCode.png".
                if (!dr.IsNull("QrCode"))
                {
                    documentHeader.SatQrcodeHolder = $"{documentHeader.DocumentIdentifier.Replace("/", "-")}-QRCode.png";
                }
                else
                {
                    documentHeader.SatQrcodeHolder = string.Empty;
                }
                if (!dr.IsNull("ReceiptNumber"))
                {
                    documentHeader.NFCeReceiptNumberHolder = dr["ReceiptNumber"].ToString();
                }
                else
                {
                    documentHeader.NFCeReceiptNumberHolder = string.Empty;
                }
                // The stored status integer is cast to NFCeStatus here, whereas the entity readers
                // above cast the same column to BRFiscalDocumentStatus. Any integer is accepted,
                // and NULL becomes NFCeStatus.None.
                if (!dr.IsNull("Status"))
                {
                    documentHeader.NFCeStatusHolder = ((NFCeStatus)Convert.ToInt32(dr["Status"].ToString()));
                }
                else
                {
                    documentHeader.NFCeStatusHolder = NFCeStatus.None;
                }

                // The value from the QeroDiscountAmount column is stored in LoyaltyDiscountAmount.
                if (!dr.IsNull("QeroDiscountAmount"))
                {
                    documentHeader.LoyaltyDiscountAmount = StringUtils.StringToDecimal(dr["QeroDiscountAmount"].ToString());
                }
            }

            return documentHeader;
        }

        /// <summary>
        /// Turns the set criteria into one WHERE clause, joining conditions with AND in a fixed
        /// order. It returns null when no criterion is set. Numbers are written into the SQL as
        /// they are, and text values are quoted with doubled single quotes. Column names are
        /// unqualified, so each one must be unambiguous in both joined queries.
        /// </summary>
        internal string GetHeaderConditions(DocumentSelectionCriteria criteria)
        {
            // Criteria
            var criteriaFields = new List<string>();
            // The nullable values format through string.Format, so a set value such as 3 yields
            // DocumentTypeId=3.
            if (criteria.TypeId.HasValue)
            {
                criteriaFields.Add(string.Format("DocumentTypeId={0}", criteria.TypeId));
            }

            if (criteria.DocumentType != null)
            {
                criteriaFields.Add(string.Format("DocumentType = {0}", (int)criteria.DocumentType));
            }

            if (criteria.SeriesId.HasValue)
            {
                criteriaFields.Add(string.Format("SerieId={0}", criteria.SeriesId));
            }

            // Each range becomes BETWEEN when both ends are set, which includes both ends. With
            // only one end set it becomes >= or <=. For example, InitialNumber 10 alone gives
            // Number >= 10, and 10 with 20 gives Number BETWEEN 10 AND 20.
            if (criteria.InitialNumber.HasValue
                && criteria.FinalNumber.HasValue)
            {
                criteriaFields.Add(string.Format("Number BETWEEN {0} AND {1}", criteria.InitialNumber, criteria.FinalNumber));
            }
            else
            {
                if (criteria.InitialNumber.HasValue)
                {
                    criteriaFields.Add(string.Format("Number >= {0}", criteria.InitialNumber));
                }
                else
                {
                    if (criteria.FinalNumber.HasValue)
                    {
                        criteriaFields.Add(string.Format("Number <= {0}", criteria.FinalNumber));
                    }
                }
            }

            if (criteria.InitialEntity != null
                && criteria.FinalEntity != null)
            {
                // Entity keys are compared as quoted text, so the range follows the database's
                // string order, not numeric order. For example, '10' sorts before '9'.
                criteriaFields.Add(string.Format("EntityKeyId BETWEEN {0} AND {1}", ToSqlLiteral(criteria.InitialEntity), ToSqlLiteral(criteria.FinalEntity)));
            }
            else
            {
                if (criteria.InitialEntity != null)
                {
                    criteriaFields.Add(string.Format("EntityKeyId >= {0}", ToSqlLiteral(criteria.InitialEntity)));
                }
                else
                {
                    if (criteria.FinalEntity != null)
                    {
                        criteriaFields.Add(string.Format("EntityKeyId <= {0}", ToSqlLiteral(criteria.FinalEntity)));
                    }
                }
            }
            if (criteria.InitialSalesman.HasValue && criteria.FinalSalesman.HasValue)
            {
                criteriaFields.Add(string.Format("CreationUserId BETWEEN {0} AND {1}", criteria.InitialSalesman, criteria.FinalSalesman));
            }
            else
            {
                if (criteria.InitialSalesman.HasValue)
                {
                    criteriaFields.Add(string.Format("CreationUserId >= {0}", criteria.InitialSalesman));
                }
                else
                {
                    if (criteria.FinalSalesman.HasValue)
                    {
                        criteriaFields.Add(string.Format("CreationUserId <= {0}", criteria.FinalSalesman));
                    }
                }
            }

            // Each date is cut to yyyy-MM-dd and compared with date(CreationDate), so the time of
            // day is ignored on both sides. A final date of any time on a day therefore includes
            // that whole day.
            if (criteria.InitialDate != null && criteria.FinalDate != null)
            {
                var initialDate = criteria.InitialDate.Value;
                var finalDate = criteria.FinalDate.Value;
                criteriaFields.Add(string.Format("date(CreationDate) BETWEEN '{0}' AND '{1}'", initialDate.ToString("yyyy-MM-dd"), finalDate.ToString("yyyy-MM-dd")));
            }
            else
            {
                if (criteria.InitialDate != null)
                {
                    var initialDate = criteria.InitialDate.Value;
                    criteriaFields.Add(string.Format("date(CreationDate) >= '{0}'", initialDate.ToString("yyyy-MM-dd")));
                }
                else
                {
                    if (criteria.FinalDate != null)
                    {
                        var finalDate = criteria.FinalDate.Value;
                        criteriaFields.Add(string.Format("date(CreationDate) <= '{0}'", finalDate.ToString("yyyy-MM-dd")));
                    }
                }
            }

            // An empty list adds no condition at all, so it does not filter everything out.
            if (criteria.InvoiceTypes != null
                && criteria.InvoiceTypes.Count > 0)
            {
                // Single quotes inside each type are doubled before quoting. Null entries stay
                // null, and string.Join writes them as empty text, which makes them match ''. For
                // example, [A, B'C] gives InvoiceType IN ('A','B''C').
                string[] types = criteria.InvoiceTypes.Select(t => t == null ? t : t.Replace("'", "''")).ToArray();
                criteriaFields.Add(string.Format(" InvoiceType IN ('{0}') ", string.Join("','", types)));
            }

            // criteriaFields is never null at this point, so only the count decides whether a
            // clause is returned.
            if (criteriaFields != null
                && criteriaFields.Count > 0)
            {
                return " WHERE " + string.Join(" AND ", criteriaFields.ToArray());
            }

            return null;
        }

        /// <summary>
        /// Quotes any value as an SQL string literal and doubles embedded single quotes. For
        /// example, O'Neil becomes 'O''Neil'. A null value becomes '' because
        /// Convert.ToString(null) returns an empty string.
        /// </summary>
        private static string ToSqlLiteral(object value)
        {
            return "'" + Convert.ToString(value).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Runs on the shared instance, so it checks the database that GetInstance was first bound
        /// to. It is true when any row has status 0 or 5.
        /// </summary>
        public static bool HasPendingDocs()
        {
            return GetInstance().CountPendingAndArchivedError() > 0;
        }
        /// <summary>
        /// True when CountAll finds at least one row with a non-NULL access key, again on the
        /// shared instance.
        /// </summary>
        public static bool HasAnything()
        {
            return GetInstance().CountAll() > 0;
        }
        /// <summary>
        /// Returns the count from the single aggregate row. It stays 0 if no row comes back.
        /// </summary>
        public int CountAll()
        {
            int ret = 0;

            // count(accesskey) skips rows whose access key is NULL, so such rows are not counted
            // here even though they exist in the table.
            var sql = @"
                select  
                    count(accesskey) as amount
                    from salesnfce";

            try
            {
                var row = _currentDb.GetDataRow(sql);

                if (row != null)
                {
                    ret = Convert.ToInt32(row["amount"].ToString());
                }

                return ret;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }

        }
        public int CountPendingAndArchivedError()
        {
            int ret = 0;

            // The status numbers are written straight into the SQL. CountPending counts only 0,
            // and this count adds 5. Both must match the integers Save stores from BRFiscalDocumentStatus.
            var sql = @"
                select  
                    count(*) as amount
                    from salesnfce
                    where
                    status = " + 0 + " OR status = " + 5;

            try
            {
                var row = _currentDb.GetDataRow(sql);

                if (row != null)
                {
                    ret = Convert.ToInt32(row["amount"].ToString());
                }

                return ret;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }

        }


        /// <summary>
        /// Counts only rows stored with status 0. CountPendingAndArchivedError counts those same
        /// rows plus the rows with status 5, so its result is never smaller than this one.
        /// </summary>
        public int CountPending()
        {
            int ret = 0;

            var sql = @"
                select  
                    count(*) as amount
                    from salesnfce
                    where
                    status = " + 0;

            try
            {
                var row = _currentDb.GetDataRow(sql);

                if (row != null)
                {
                    ret = Convert.ToInt32(row["amount"].ToString());
                }

                return ret;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
    }

}
