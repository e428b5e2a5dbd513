/*
 * Checks stored sales documents from a chosen date range for structural and fiscal-data problems
 * and reports each finding as a row of a three-column DataTable. The row holds a document
 * identifier, an error or warning label and a message. The constructor fixes the range, builds a
 * shared SQL filter on document type and prepares an empty template table. A check then clones
 * that template, runs its query through the database context and turns qualifying result rows into
 * report rows. Most queries union the main, sub and cancelled table sets, and the checks keep no
 * state between calls, so they can run in any order.
 */
using System;
using System.Data;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa
{
	/// <summary>
	/// The queries below choose their SQL dialect at call time from IniFile.DbType. Any type other
	/// than MySQL concatenates with ||, while MySQL uses concat(). Both give null when any part is
	/// null, which is why the loops skip rows whose identifier is null. A document identifier is a
	/// key, a space, the series, a slash and the number: key K, series A and number 12 give "K
	/// A/12".
	/// </summary>
	public class SaftValidationProvider
    {
        /// <summary>
        /// Label written to the ErrorType column. InvalidVats and both subtotal checks use this
        /// warning label, and the other reporting checks use the error label below.
        /// </summary>
        private const string WARNING_MESSAGE = "Aviso";
        private const string ERROR_MESSAGE = "Erro";

        /// <summary>
        /// Message for InvalidVats; {0} receives the VAT number that FunctionValidation.ValidateNIF
        /// rejected.
        /// </summary>
        private const string WARNING_INVALID_CUSTOMER_VAT = "O NIF {0} não parece ser válido";

        /// <summary>
        /// The message texts are fixed. Those with placeholders are filled by string.Format, so
        /// adding or reordering a placeholder means changing the matching Format call as well.
        /// </summary>
        private const string ERROR_MISSING_DOCUMENT_LINES = "O documento não apresenta linhas";
        private const string ERROR_MISSING_DOCUMENT = "Foram encontradas linhas que não estão relacionadas com nenhum documento";
        /// <summary>
        /// Filled with the line Guid by LinesWithoutDescription; the text's threshold of fewer than
        /// 2 characters is the same one the SQL applies.
        /// </summary>
        private const string ERROR_MISSING_LINE_DESCRIPTION = "Descrição do artigo é menor que 2 caracteres na linha com Guid = {0}";
        /// <summary>
        /// {0} is the line's item key. MissingItems uses this message both when no item row exists
        /// and when the item's description is empty.
        /// </summary>
        private const string ERROR_MISSING_ITEM = "Artigo em falta ou sem descrição com o código = {0}";
        /// <summary>
        /// {0} is the line's tax id and {1} its Guid, which is the argument order
        /// LinesWithoutMatchTax passes.
        /// </summary>
        private const string ERROR_MISSING_LINE_TAX = "Não existe referência para taxa com Id = {0} indicada na linha com Guid = {1}";
        /// <summary>
        /// {0} is the tax id and {1} the tax description, joined by a single space in the final
        /// text.
        /// </summary>
        private const string ERROR_MISSING_LINE_TAX_EXEMPTIONCODE = "É necessário definir o código do motivo de isenção para o imposto com Id = {0} {1}";

        /// <summary>
        /// {0} receives the sub-document type key followed by the series and number, as assembled
        /// in CheckSubtotalReferences.
        /// </summary>
        private const string WARNING_MISSING_SUB_REFERENCES = "Este documento faz referência à consulta de mesa {0} e este não foi encontrado na base de dados";
        /// <summary>
        /// Used by CheckSubtotalWithoutReference. It needs no placeholder because the sub's
        /// identifier already goes in the DocumentIdentifier column.
        /// </summary>
        private const string WARNING_SUBTOTAL_NOT_REFERENCE = "Este documento não está referenciado";

        /// <summary>
        /// Schema template only. The constructor adds the three string columns and no rows are
        /// added to it in this class, so each Clone call yields an empty table. Because every check
        /// clones the same template, the results of different checks share one column layout.
        /// </summary>
        private DataTable _errorList;
        /// <summary>
        /// Range bounds. The queries format both as yyyy-MM-dd and compare them with date() of a
        /// column, so the time of day is ignored and BETWEEN includes both end days.
        /// </summary>
        private DateTime _initialdate;
        private DateTime _finalDate;
        /// <summary>
        /// Document type codes accepted by the union-based checks through _invoiceTypeCondition.
        /// The subtotal checks do not use this list and filter on their own hard-coded types
        /// instead. Adding a code here widens all the union-based checks at once.
        /// </summary>
        private ArrayList _invoiceTypeList = new ArrayList { "FT", "FS", "FR", "NC", "ND", "DC", "GT", "GR", "GA", "GC", "GD", "GAF", "GDF", "NGT", "NE", "ORC", "FPF" };
        /// <summary>
        /// Built once in the constructor from the list above, so changing the list after
        /// construction has no effect on the filter.
        /// </summary>
        private string _invoiceTypeCondition = string.Empty;

        /// <summary>
        /// The field initializer runs before either constructor body. The default therefore comes
        /// from Db.CurrentDatabase, and the three-argument constructor then overwrites it.
        /// </summary>
        private DbUniversal _context = Db.CurrentDatabase;

        /// <summary>
        /// Sets up the date range, the type filter and the report schema. No query runs here, so
        /// the database is first touched when a check is called.
        /// </summary>
        public SaftValidationProvider(DateTime initialDate, DateTime finalDate)
        {
            this._initialdate = initialDate;
            this._finalDate = finalDate;

            // Joining the list yields " XConfigDocumentsTypes.InvoiceType IN ('FT','FS',...,'FPF')
            // ", with surrounding spaces so it can be spliced between other SQL fragments. Any
            // query that splices it must join xconfigdocumentstypes. Because that join is a left
            // join, a row whose type has no configuration gets a null InvoiceType, and the IN test
            // then drops it.
            this._invoiceTypeCondition = " XConfigDocumentsTypes.InvoiceType IN ('" + string.Join("','", this._invoiceTypeList.ToArray()) + "') ";

            _errorList = new DataTable();

            // The checks write these column names as literal strings, so renaming a column here
            // means changing every row assignment below.
            DataColumn documentIdentifier = new DataColumn("DocumentIdentifier", typeof(string));
            DataColumn errorType = new DataColumn("ErrorType", typeof(string));
            DataColumn errorDescription = new DataColumn("ErrorDescription", typeof(string));

            _errorList.Columns.Add(documentIdentifier);
            _errorList.Columns.Add(errorType);
            _errorList.Columns.Add(errorDescription);
        }

        /// <summary>
        /// The chained constructor runs first and builds everything else. Only the database context
        /// is then replaced, so every check queries the supplied database instead of the current
        /// one.
        /// </summary>
        public SaftValidationProvider(DbUniversal context, DateTime initialDate, DateTime finalDate) : this(initialDate, finalDate)
        {
            this._context = context;
        }

        public DataTable IntegrityCheck()
        {
            DataTable result = _errorList.Clone();

            string sql = "PRAGMA integrity_check;";

            //MySQL nÃ£o tem um comando para check de integridade por isso vamos utilizar o SQlite que Ã© baseado em Btree 
            //https://stackoverflow.com/questions/10054907/how-can-i-find-which-row-is-corrupted-in-a-sqlite3-database
            //Como fazer o check em postgressql esta discutido em 
            //https://dba.stackexchange.com/questions/75196/find-a-corrupted-row-in-a-postgresql-table-and-delete-it
            //verificar 3ª e 7ª resposta da pergunta

            if (IniFile.DbType == (int)DataBaseType.SQLite)
            {
                DataRow dr = this._context.GetDataRow(sql);

                // Any value that lacks the substring ok is treated as a failure message and copied
                // verbatim into ErrorDescription, giving at most one report row.
                if (!dr[0].ToString().Contains("ok"))
                {
                    DataRow row = result.NewRow();
                    row["DocumentIdentifier"] = "CORROMPIDA";
                    row["ErrorType"] = ERROR_MESSAGE;
                    row["ErrorDescription"] = dr[0].ToString();
                    result.Rows.Add(row);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Finds document headers that have no body lines. Each of the three unioned selects
        /// left-joins a header table to its body table on document type, series and number, and a
        /// null body id after the join means no line matched. Headers are filtered by type through
        /// _invoiceTypeCondition and by creationdate within the range. The identifier comes from
        /// the header's own DocumentKeyId.
        /// </summary>
        public DataTable HeaderWithoutLines()
        {
            DataTable result = _errorList.Clone();

            //Documentos sem linhas

            string sql = "select " + ((IniFile.DbType != (int) DataBaseType.MySQL) ? " documentsheaders.DocumentKeyId || ' ' || documentsheaders.serieid || '/' || documentsheaders.number as documentidentifier" : " concat(documentsheaders.DocumentKeyId,' ', documentsheaders.serieid, '/', documentsheaders.number) as documentidentifier ") + @" from
                                documentsheaders
                                    left join
                                documentsbodys ON documentsheaders.documenttypeid = documentsbodys.documenttypeid and documentsheaders.serieid = documentsbodys.serieid and documentsheaders.number = documentsbodys.number
                                    left join
                                xconfigdocumentstypes ON documentsheaders.documenttypeid = xconfigdocumentstypes.id
                            where
                                documentsbodys.id is null and " + this._invoiceTypeCondition + @" and date(documentsheaders.creationdate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                 @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " documentsheaderssub.DocumentKeyId || ' ' || documentsheaderssub.serieid || '/' || documentsheaderssub.number as documentidentifier" : " concat(documentsheaderssub.DocumentKeyId,' ', documentsheaderssub.serieid, '/', documentsheaderssub.number) as documentidentifier ") + @" from
                                documentsheaderssub
                                    left join
                                documentsbodyssub ON documentsheaderssub.documenttypeid = documentsbodyssub.documenttypeid and documentsheaderssub.serieid = documentsbodyssub.serieid and documentsheaderssub.number = documentsbodyssub.number
                                    left join
                                xconfigdocumentstypes ON documentsheaderssub.documenttypeid = xconfigdocumentstypes.id
                            where
                                documentsbodyssub.id is null and " + this._invoiceTypeCondition + @" and date(documentsheaderssub.creationdate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " + 
                @" union all " +
                @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " docheaderscanceled.DocumentKeyId || ' ' || docheaderscanceled.serieid || '/' || docheaderscanceled.number as documentidentifier" : " concat(docheaderscanceled.DocumentKeyId,' ', docheaderscanceled.serieid, '/', docheaderscanceled.number) as documentidentifier ") + @" from
                                docheaderscanceled
                                    left join
                                docbodyscanceled ON docheaderscanceled.documenttypeid = docbodyscanceled.documenttypeid and docheaderscanceled.serieid = docbodyscanceled.serieid and docheaderscanceled.number = docbodyscanceled.number
                                    left join
                                xconfigdocumentstypes ON docheaderscanceled.documenttypeid = xconfigdocumentstypes.id
                            where
                                docbodyscanceled.id is null and " + this._invoiceTypeCondition + @" and date(docheaderscanceled.creationdate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' ";


            // The whole three-part union runs as one query. A null result is treated as no
            // findings, and the empty clone is returned.
            DataTable headerWithoutLines = this._context.GetDataTable(sql);

            if (headerWithoutLines != null)
            {
                for (int i = 0; i < headerWithoutLines.Rows.Count; i++)
                {
                    DataRow dr = headerWithoutLines.Rows[i];

                    string documentidentifier = string.Empty;

                    // A null identifier means one of its parts was null, and such headers are
                    // skipped without a report.
                    if (!dr.IsNull("documentidentifier"))
                    {
                        documentidentifier = dr["documentidentifier"].ToString();

                        // Every found header gets the same fixed missing-lines message, so only
                        // the identifier column tells the rows apart.
                        DataRow row = result.NewRow();
                        row["DocumentIdentifier"] = documentidentifier;
                        row["ErrorType"] = ERROR_MESSAGE;
                        row["ErrorDescription"] = ERROR_MISSING_DOCUMENT_LINES;
                        result.Rows.Add(row);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reverse of HeaderWithoutLines: finds body lines whose header is missing, in the main,
        /// sub and cancelled tables. Since no header exists, the key comes from
        /// xconfigdocumentstypes.KeyId, and the range is tested on the line's closedate rather than
        /// on a header creationdate. The query returns one row per orphan line, so a document with
        /// three orphan lines yields three identical report rows.
        /// </summary>
        public DataTable LinesWithoutHeader()
        {
            DataTable result = _errorList.Clone();

            // Same union shape as HeaderWithoutLines with the join direction reversed. The body
            // table is the left side, so the header columns are null whenever no header shares the
            // line's type, series and number.
            string sql = "select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodys.serieid || '/' || documentsbodys.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodys.serieid, '/', documentsbodys.number) as documentidentifier ") + @" from
                                documentsbodys
                                    left join
                                documentsheaders ON documentsbodys.documenttypeid = documentsheaders.documenttypeid and documentsbodys.serieid = documentsheaders.serieid and documentsbodys.number = documentsheaders.number
                                    left join
                                xconfigdocumentstypes ON documentsbodys.documenttypeid = xconfigdocumentstypes.id
                            where
                                documentsheaders.id is null and " + this._invoiceTypeCondition + @" and date(documentsbodys.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                 @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodyssub.serieid || '/' || documentsbodyssub.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodyssub.serieid, '/', documentsbodyssub.number) as documentidentifier ") + @" from
                                documentsbodyssub
                                    left join
                                documentsheaderssub ON documentsbodyssub.documenttypeid = documentsheaderssub.documenttypeid and documentsbodyssub.serieid = documentsheaderssub.serieid and documentsbodyssub.number = documentsheaderssub.number
                                    left join
                                xconfigdocumentstypes ON documentsbodyssub.documenttypeid = xconfigdocumentstypes.id
                            where
                                documentsheaderssub.id is null and " + this._invoiceTypeCondition + @" and date(documentsbodyssub.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " + 
                @" union all " +
                @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || docbodyscanceled.serieid || '/' || docbodyscanceled.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', docbodyscanceled.serieid, '/', docbodyscanceled.number) as documentidentifier ") + @" from
                                docbodyscanceled
                                    left join
                                docheaderscanceled ON docbodyscanceled.documenttypeid = docheaderscanceled.documenttypeid and docbodyscanceled.serieid = docheaderscanceled.serieid and docbodyscanceled.number = docheaderscanceled.number
                                    left join
                                xconfigdocumentstypes ON docbodyscanceled.documenttypeid = xconfigdocumentstypes.id
                            where
                                docheaderscanceled.id is null and " + this._invoiceTypeCondition + @" and date(docbodyscanceled.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' ";




            DataTable linesWithoutHeader = this._context.GetDataTable(sql);

            if (linesWithoutHeader != null)
            {
                for (int i = 0; i < linesWithoutHeader.Rows.Count; i++)
                {
                    DataRow dr = linesWithoutHeader.Rows[i];

                    string documentidentifier = string.Empty;

                    // Lines whose series or number is null produce a null identifier here and are
                    // not reported.
                    if (!dr.IsNull("documentidentifier"))
                    {
                        documentidentifier = dr["documentidentifier"].ToString();

                        DataRow row = result.NewRow();
                        row["DocumentIdentifier"] = documentidentifier;
                        row["ErrorType"] = ERROR_MESSAGE;
                        row["ErrorDescription"] = ERROR_MISSING_DOCUMENT;
                        result.Rows.Add(row);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reports body lines whose item cannot be described. The left join to items leaves a null
        /// description when no item row matches itemkeyid or when the item's description is null.
        /// The like '' test, which has no wildcard, catches an empty description. Lines with
        /// ItemType 12 or 13 are excluded, and each offending line gives its own row.
        /// </summary>
        public DataTable MissingItems()
        {
            DataTable result = _errorList.Clone();

            // The extra itemkeyid column feeds the message. The items join compares items.KeyId
            // with the line's itemkeyid, and the range is tested on the line's closedate.
            string sql = "select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodys.serieid || '/' || documentsbodys.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodys.serieid, '/', documentsbodys.number) as documentidentifier ") + @", documentsBodys.itemkeyid  from
                                documentsbodys
                                    left join
                                xconfigdocumentstypes ON documentsbodys.documenttypeid = xconfigdocumentstypes.id
                                    left join
                                items ON items.KeyId = documentsbodys.itemkeyid
                            where
                                documentsbodys.ItemType != 12 and documentsbodys.ItemType != 13 and (items.description like '' or items.description is null) and " + this._invoiceTypeCondition + @" and date(documentsbodys.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                 @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodyssub.serieid || '/' || documentsbodyssub.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodyssub.serieid, '/', documentsbodyssub.number) as documentidentifier ") + @", documentsbodyssub.itemkeyid  from
                                documentsbodyssub
                                    left join
                                xconfigdocumentstypes ON documentsbodyssub.documenttypeid = xconfigdocumentstypes.id
                                    left join
                                items ON items.KeyId = documentsbodyssub.itemkeyid
                            where
                                documentsbodyssub.ItemType != 12 and documentsbodyssub.ItemType != 13 and (items.description like '' or items.description is null) and " + this._invoiceTypeCondition + @" and date(documentsbodyssub.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || docbodyscanceled.serieid || '/' || docbodyscanceled.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', docbodyscanceled.serieid, '/', docbodyscanceled.number) as documentidentifier ") + @", docbodyscanceled.itemkeyid  from
                                docbodyscanceled
                                    left join
                                xconfigdocumentstypes ON docbodyscanceled.documenttypeid = xconfigdocumentstypes.id
                                    left join
                                items ON items.KeyId = docbodyscanceled.itemkeyid
                            where
                                docbodyscanceled.ItemType != 12 and docbodyscanceled.ItemType != 13 and (items.description like '' or items.description is null) and " + this._invoiceTypeCondition + @" and date(docbodyscanceled.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' ";




            DataTable missingItems = this._context.GetDataTable(sql);

            if (missingItems != null)
            {
                for (int i = 0; i < missingItems.Rows.Count; i++)
                {
                    DataRow dr = missingItems.Rows[i];

                    string documentidentifier = string.Empty;
                    string itemid = string.Empty;

                    // Both the identifier and the item key must be present. A line with a null
                    // itemkeyid joins no item and is flagged by the query, but it is dropped here
                    // and never reported.
                    if (!dr.IsNull("documentidentifier") && !dr.IsNull("itemkeyid"))
                    {
                        documentidentifier = dr["documentidentifier"].ToString();
                        itemid = dr["itemkeyid"].ToString();

                        DataRow row = result.NewRow();
                        row["DocumentIdentifier"] = documentidentifier;
                        row["ErrorType"] = ERROR_MESSAGE;
                        // Example: item key 501 yields the message with 501 in place of {0}.
                        row["ErrorDescription"] = string.Format(ERROR_MISSING_ITEM, itemid);
                        result.Rows.Add(row);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reports lines whose own itemdescription is empty, null or shorter than 2 characters,
        /// ignoring ItemType 12 and 13. On MySQL the length function is char_length, which counts
        /// characters as length does for text in SQLite. For example, "X" has length 1 and is
        /// reported, while "XY" has length 2 and is not.
        /// </summary>
        public DataTable LinesWithoutDescription()
        {
            DataTable result = _errorList.Clone();

            string sql = "select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodys.serieid || '/' || documentsbodys.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodys.serieid, '/', documentsbodys.number) as documentidentifier ") + @", documentsBodys.guid  from
                                documentsbodys
                                    left join
                                xconfigdocumentstypes ON documentsbodys.documenttypeid = xconfigdocumentstypes.id
                            where
                                documentsbodys.ItemType != 12 and documentsbodys.ItemType != 13 and (documentsbodys.itemdescription like '' or documentsbodys.itemdescription is null or " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? "length(documentsbodys.itemdescription)" : "char_length(documentsbodys.itemdescription)") + @" < 2)
                            and " + this._invoiceTypeCondition + @" and date(documentsbodys.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                 @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodyssub.serieid || '/' || documentsbodyssub.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodyssub.serieid, '/', documentsbodyssub.number) as documentidentifier ") + @", documentsbodyssub.guid  from
                                documentsbodyssub
                                    left join
                                xconfigdocumentstypes ON documentsbodyssub.documenttypeid = xconfigdocumentstypes.id
                            where
                                documentsbodyssub.ItemType != 12 and documentsbodyssub.ItemType != 13 and (documentsbodyssub.itemdescription like '' or documentsbodyssub.itemdescription is null or " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? "length(documentsbodyssub.itemdescription)" : "char_length(documentsbodyssub.itemdescription)") + @" < 2)
                            and " + this._invoiceTypeCondition + @" and date(documentsbodyssub.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || docbodyscanceled.serieid || '/' || docbodyscanceled.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', docbodyscanceled.serieid, '/', docbodyscanceled.number) as documentidentifier ") + @", docbodyscanceled.guid  from
                                docbodyscanceled
                                    left join
                                xconfigdocumentstypes ON docbodyscanceled.documenttypeid = xconfigdocumentstypes.id
                            where
                                docbodyscanceled.ItemType != 12 and docbodyscanceled.ItemType != 13 and (docbodyscanceled.itemdescription like '' or docbodyscanceled.itemdescription is null or " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? "length(docbodyscanceled.itemdescription) " : "char_length(docbodyscanceled.itemdescription) ") + @" < 2)
                            and " + this._invoiceTypeCondition + @" and date(docbodyscanceled.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' ";

            // One query covers all three body tables. A null result leaves the report empty.
            DataTable linesWitoutDescription = this._context.GetDataTable(sql);

            if (linesWitoutDescription != null)
            {
                for (int i = 0; i < linesWitoutDescription.Rows.Count; i++)
                {
                    DataRow dr = linesWitoutDescription.Rows[i];

                    string documentidentifier = string.Empty;
                    string lineguid = string.Empty;

                    // Rows without a Guid are skipped, because the message identifies the line by
                    // its Guid.
                    if (!dr.IsNull("documentidentifier") && !dr.IsNull("guid"))
                    {
                        documentidentifier = dr["documentidentifier"].ToString();
                        lineguid = dr["guid"].ToString();

                        DataRow row = result.NewRow();
                        row["DocumentIdentifier"] = documentidentifier;
                        row["ErrorType"] = ERROR_MESSAGE;
                        // The Guid goes into {0}, so the offending line can be found even when the
                        // document has many lines.
                        row["ErrorDescription"] = string.Format(ERROR_MISSING_LINE_DESCRIPTION, lineguid);
                        result.Rows.Add(row);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reports lines that point at a tax id with no row in xconfigtaxes. Tax id 0 is excluded
        /// by the query. A null TaxId is also excluded, because TaxId != 0 is then not true.
        /// ItemType 12 and 13 are skipped as well. After the left join, xconfigtaxes.id is null
        /// only when no tax row matches, and that is the condition tested.
        /// </summary>
        public DataTable LinesWithoutMatchTax()
        {
            DataTable result = _errorList.Clone();

            // taxid and guid are selected for the message. xconfigtaxes is joined only to test
            // whether its row is absent.
            string sql = "select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodys.serieid || '/' || documentsbodys.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodys.serieid, '/', documentsbodys.number) as documentidentifier ") + @", documentsbodys.taxid, documentsbodys.guid  from
                                documentsbodys
                                    left join
                                xconfigtaxes ON xconfigtaxes.id = documentsbodys.taxid
                                    left join
                                xconfigdocumentstypes ON documentsbodys.documenttypeid = xconfigdocumentstypes.id
                            where
                                documentsbodys.ItemType != 12 and documentsbodys.ItemType != 13 and documentsbodys.TaxId != 0 and xconfigtaxes.id is null and " + this._invoiceTypeCondition + @" and date(documentsbodys.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                 @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodyssub.serieid || '/' || documentsbodyssub.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodyssub.serieid, '/', documentsbodyssub.number) as documentidentifier ") + @", documentsbodyssub.taxid, documentsbodyssub.guid  from
                                documentsbodyssub
                                  left join
                                xconfigtaxes ON xconfigtaxes.id = documentsbodyssub.taxid
                                    left join
                                xconfigdocumentstypes ON documentsbodyssub.documenttypeid = xconfigdocumentstypes.id
                            where
                                  documentsbodyssub.ItemType != 12 and documentsbodyssub.ItemType != 13 and documentsbodyssub.TaxId != 0 and xconfigtaxes.id is null and " + this._invoiceTypeCondition + @" and date(documentsbodyssub.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || docbodyscanceled.serieid || '/' || docbodyscanceled.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', docbodyscanceled.serieid, '/', docbodyscanceled.number) as documentidentifier ") + @", docbodyscanceled.taxid, docbodyscanceled.guid  from
                                docbodyscanceled
                                   left join
                                xconfigtaxes ON xconfigtaxes.id = docbodyscanceled.taxid
                                    left join
                                xconfigdocumentstypes ON docbodyscanceled.documenttypeid = xconfigdocumentstypes.id
                            where
                                  docbodyscanceled.ItemType != 12 and docbodyscanceled.ItemType != 13 and docbodyscanceled.TaxId != 0 and xconfigtaxes.id is null and " + this._invoiceTypeCondition + @" and date(docbodyscanceled.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' ";


            DataTable linesWithoutMatchTax = this._context.GetDataTable(sql);

            if (linesWithoutMatchTax != null)
            {
                for (int i = 0; i < linesWithoutMatchTax.Rows.Count; i++)
                {
                    DataRow dr = linesWithoutMatchTax.Rows[i];

                    string documentidentifier = string.Empty;
                    string taxid = string.Empty;
                    string lineguid = string.Empty;

                    // All three values are required. The query already excludes a null taxid, so
                    // in practice only a null identifier or Guid drops a row here.
                    if (!dr.IsNull("documentidentifier") && !dr.IsNull("taxid") && !dr.IsNull("guid"))
                    {
                        documentidentifier = dr["documentidentifier"].ToString();
                        taxid = dr["taxid"].ToString();
                        lineguid = dr["guid"].ToString();

                        DataRow row = result.NewRow();
                        row["DocumentIdentifier"] = documentidentifier;
                        row["ErrorType"] = ERROR_MESSAGE;
                        // Argument order matches the message: tax id first, then line Guid.
                        row["ErrorDescription"] = string.Format(ERROR_MISSING_LINE_TAX, taxid, lineguid);
                        result.Rows.Add(row);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reports lines whose tax has a rate of 0 but no exemption key. For a line with no
        /// matching tax row, the join leaves tax and ExemptionKeyId null, so tax = 0 fails and such
        /// lines are left to LinesWithoutMatchTax. A tax used on many lines is reported once per
        /// line, each time against that line's document.
        /// </summary>
        public DataTable TaxesWithoutExemptionCode()
        {
            DataTable result = _errorList.Clone();

            // The tax id and description selected here come from the joined xconfigtaxes row, not
            // from the line.
            string sql = "select " + ((IniFile.DbType != (int) DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodys.serieid || '/' || documentsbodys.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodys.serieid, '/', documentsbodys.number) as documentidentifier ") + @", xconfigtaxes.id as taxid, xconfigtaxes.description as taxdescription  from
                                documentsbodys
                                    left join
                                xconfigtaxes ON xconfigtaxes.id = documentsbodys.taxid
                                    left join
                                xconfigdocumentstypes ON documentsbodys.documenttypeid = xconfigdocumentstypes.id
                            where
                                documentsbodys.ItemType != 12 and documentsbodys.ItemType != 13 and  xconfigtaxes.tax = 0 and (xconfigtaxes.ExemptionKeyId like '' or xconfigtaxes.ExemptionKeyId is null)
                            and " + this._invoiceTypeCondition + @" and date(documentsbodys.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                 @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || documentsbodyssub.serieid || '/' || documentsbodyssub.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', documentsbodyssub.serieid, '/', documentsbodyssub.number) as documentidentifier ") + @", xconfigtaxes.id as taxid, xconfigtaxes.description as taxdescription  from
                                documentsbodyssub
                                  left join
                                xconfigtaxes ON xconfigtaxes.id = documentsbodyssub.taxid
                                    left join
                                xconfigdocumentstypes ON documentsbodyssub.documenttypeid = xconfigdocumentstypes.id
                            where
                                  documentsbodyssub.ItemType != 12 and documentsbodyssub.ItemType != 13 and  xconfigtaxes.tax = 0 and (xconfigtaxes.ExemptionKeyId like '' or xconfigtaxes.ExemptionKeyId is null)
                                and " + this._invoiceTypeCondition + @" and date(documentsbodyssub.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                 @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " xconfigdocumentstypes.KeyId || ' ' || docbodyscanceled.serieid || '/' || docbodyscanceled.number as documentidentifier" : " concat(xconfigdocumentstypes.KeyId, ' ', docbodyscanceled.serieid, '/', docbodyscanceled.number) as documentidentifier ") + @", xconfigtaxes.id as taxid, xconfigtaxes.description as taxdescription  from
                                docbodyscanceled
                                   left join
                                xconfigtaxes ON xconfigtaxes.id = docbodyscanceled.taxid
                                    left join
                                xconfigdocumentstypes ON docbodyscanceled.documenttypeid = xconfigdocumentstypes.id
                            where
                                  docbodyscanceled.ItemType != 12 and docbodyscanceled.ItemType != 13 and   xconfigtaxes.tax = 0 and (xconfigtaxes.ExemptionKeyId like '' or xconfigtaxes.ExemptionKeyId is null)
                                and " + this._invoiceTypeCondition + @" and date(docbodyscanceled.closedate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' ";

            DataTable taxesWithoutExemptionCode = this._context.GetDataTable(sql);

            if (taxesWithoutExemptionCode != null)
            {
                for (int i = 0; i < taxesWithoutExemptionCode.Rows.Count; i++)
                {
                    DataRow dr = taxesWithoutExemptionCode.Rows[i];

                    string documentidentifier = string.Empty;
                    string taxid = string.Empty;
                    string taxdescription = string.Empty;

                    // The tax description must also be non-null, so a zero-rate tax with a null
                    // description produces no report row.
                    if (!dr.IsNull("documentidentifier") && !dr.IsNull("taxid") && !dr.IsNull("taxdescription"))
                    {
                        documentidentifier = dr["documentidentifier"].ToString();
                        taxid = dr["taxid"].ToString();
                        taxdescription = dr["taxdescription"].ToString();

                        DataRow row = result.NewRow();
                        row["DocumentIdentifier"] = documentidentifier;
                        row["ErrorType"] = ERROR_MESSAGE;
                        // Example: tax id 4 with description D ends the message with "Id = 4 D".
                        row["ErrorDescription"] = string.Format(ERROR_MISSING_LINE_TAX_EXEMPTIONCODE, taxid, taxdescription);
                        result.Rows.Add(row);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tests customer VAT numbers on document headers whose EntityCountry is PT or null, within
        /// the range by creationdate. The union of the three header tables is wrapped in an outer
        /// select grouped by entityvat. Each distinct VAT number is therefore validated once and
        /// reported against a single one of its documents rather than all of them. Failures are
        /// warnings, not errors.
        /// </summary>
        public DataTable InvalidVats()
        {
            DataTable result = _errorList.Clone();

            // like 'PT' has no wildcard, so it acts as a comparison with PT, and under SQLite's
            // LIKE that comparison ignores ASCII case.
            string sql = "select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " documentsheaders.DocumentKeyId || ' ' || documentsheaders.serieid || '/' || documentsheaders.number as documentidentifier" : " concat(documentsheaders.DocumentKeyId,' ', documentsheaders.serieid, '/', documentsheaders.number) as documentidentifier ") + @", entityvat   from
                                documentsheaders
                                    left join
                                xconfigdocumentstypes ON documentsheaders.documenttypeid = xconfigdocumentstypes.id
                            where " + this._invoiceTypeCondition + @" and (documentsheaders.EntityCountry like 'PT' or EntityCountry is null) and date(documentsheaders.creationdate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " +
                @" union all " +
                 @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " documentsheaderssub.DocumentKeyId || ' ' || documentsheaderssub.serieid || '/' || documentsheaderssub.number as documentidentifier" : " concat(documentsheaderssub.DocumentKeyId,' ', documentsheaderssub.serieid, '/', documentsheaderssub.number) as documentidentifier ") + @", entityvat   from
                                documentsheaderssub
                                    left join
                                xconfigdocumentstypes ON documentsheaderssub.documenttypeid = xconfigdocumentstypes.id
                            where " + this._invoiceTypeCondition + @" and (documentsheaderssub.EntityCountry like 'PT' or EntityCountry is null) and date(documentsheaderssub.creationdate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' " + 
                @" union all " +
                @" select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " docheaderscanceled.DocumentKeyId || ' ' || docheaderscanceled.serieid || '/' || docheaderscanceled.number as documentidentifier" : " concat(docheaderscanceled.DocumentKeyId,' ', docheaderscanceled.serieid, '/', docheaderscanceled.number) as documentidentifier ") + @", entityvat   from
                                docheaderscanceled
                                    left join
                                xconfigdocumentstypes ON docheaderscanceled.documenttypeid = xconfigdocumentstypes.id
                            where " + this._invoiceTypeCondition + @" and (docheaderscanceled.EntityCountry like 'PT' or EntityCountry is null) and date(docheaderscanceled.creationdate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"' ";


            // Grouping by entityvat keeps one row per distinct value, and all null VAT numbers
            // fall into one group that the loop then skips. The database decides which document
            // identifier accompanies each group.
            string sqlRes = @"Select documentidentifier, entityvat from (" + sql + @") as tabx group by entityvat;";

            DataTable invalidVats = this._context.GetDataTable(sqlRes);

            if (invalidVats != null)
            {
                for (int i = 0; i < invalidVats.Rows.Count; i++)
                {
                    DataRow dr = invalidVats.Rows[i];

                    string documentidentifier = string.Empty;
                    string entityvat = string.Empty;

                    if (!dr.IsNull("documentidentifier") && !dr.IsNull("entityvat"))
                    {
                        documentidentifier = dr["documentidentifier"].ToString();
                        entityvat = dr["entityvat"].ToString();

                        // FunctionValidation.ValidateNIF decides validity. Only numbers it rejects
                        // produce a row, and that row is labelled as a warning.
                        if (!FunctionValidation.ValidateNIF(entityvat))
                        {
                            DataRow row = result.NewRow();
                            row["DocumentIdentifier"] = documentidentifier;
                            row["ErrorType"] = WARNING_MESSAGE;
                            row["ErrorDescription"] = string.Format(WARNING_INVALID_CUSTOMER_VAT, entityvat);
                            result.Rows.Add(row);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Warns when a main document refers to a sub-document that cannot be found. FT, FR, FS, NC
        /// and ND headers in the range carry a subtotalreference list of sub identifiers separated
        /// by semicolons. Each listed identifier is looked up among the DC sub-headers. The sub
        /// search starts 5 days before the initial date, so a sub created just before the period
        /// still satisfies a reference from a document inside it.
        /// </summary>
        public DataTable CheckSubtotalReferences()
        {

            DataTable result = _errorList.Clone();

            // subidentifier uses the numeric documenttypeid rather than the key, so it can be
            // compared with the entries split out of subtotalreference. For example, type 7,
            // series 1 and number 15 give "7/1/15".
            string sql = "select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? @" documentsheaderssub.DocumentKeyId || ' ' || documentsheaderssub.serieid || '/' || documentsheaderssub.number as documentidentifier, documentsheaderssub.documenttypeid || '/' || documentsheaderssub.serieid || '/' || documentsheaderssub.number as subidentifier " : 
                                                      " concat(documentsheaderssub.DocumentKeyId,' ', documentsheaderssub.serieid, '/', documentsheaderssub.number) as documentidentifier, concat(documentsheaderssub.documenttypeid, '/', documentsheaderssub.serieid, '/', documentsheaderssub.number) as subidentifier ") + @" from documentsheaderssub 
                    where documentsheaderssub.invoicetype = 'DC' and date(documentsheaderssub.creationdate) BETWEEN '" + this._initialdate.AddDays(-5).ToString("yyyy-MM-dd") + @"' AND '" + this._finalDate.ToString("yyyy-MM-dd") + @"'" +
                    " order by documentsheaderssub.documenttypeid, documentsheaderssub.serieid, documentsheaderssub.number;"; 

            // Returns one row per FT, FR, FS, NC or ND header in the range with a non-empty
            // subtotalreference. The ordering decides which document is kept when several
            // documents list the same sub.
            string sqlRes = "Select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? " documentsheaders.DocumentKeyId || ' ' || documentsheaders.serieid || '/' || documentsheaders.number as documentidentifier, documentsheaders.subtotalreference " : " concat(documentsheaders.DocumentKeyId,' ', documentsheaders.serieid, '/', documentsheaders.number) as documentidentifier, documentsheaders.subtotalreference ") +
                    "from documentsheaders where documentsheaders.subtotalreference is not null and documentsheaders.subtotalreference <> '' and documentsheaders.invoicetype in ('FT', 'FR', 'FS', 'NC', 'ND') " +
                    " and date(documentsheaders.creationdate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + "' " +
                                                                                "order by documentsheaders.documenttypeid, documentsheaders.serieid, documentsheaders.number;";
            try
            {
                // Both queries run before any comparison. A null table from either query leaves
                // its dictionary empty below.
                DataTable listSubtotalReferences = this._context.GetDataTable(sql);
                DataTable listDocumentsReferences = this._context.GetDataTable(sqlRes);


                // listReferences maps each DC sub identifier found to that sub's document
                // identifier. listSubIdentifier maps each referenced sub identifier to the first
                // main document that listed it.
                var listReferences = new Dictionary<string, string>();
                var listSubIdentifier = new Dictionary<string, string>();

                // 3. References
                if (listDocumentsReferences != null)
                {
                    for (int i = 0; i < listDocumentsReferences.Rows.Count; i++)
                    {
                        string[] subtotalreference = null;
                        if (listDocumentsReferences.Rows[i]["subtotalreference"].ToString() != null)
                        {
                            // Example: "7/1/15;7/1/16" splits into two keys. Empty pieces, such as
                            // the one after a trailing semicolon, are ignored by the check below.
                            subtotalreference = listDocumentsReferences.Rows[i]["subtotalreference"].ToString().Split(';');
                        }
                        string documentidentifier = listDocumentsReferences.Rows[i]["documentidentifier"].ToString();

                        if (subtotalreference != null)
                        {
                            foreach (string itemsubtotal in subtotalreference)
                            {
                                // Documents arrive in type, series and number order. When several
                                // documents list the same sub, the first in that order is kept and
                                // is the one named in the warning.
                                if (!string.IsNullOrEmpty(itemsubtotal) && !listSubIdentifier.ContainsKey(itemsubtotal))
                                    listSubIdentifier.Add(itemsubtotal, documentidentifier);
                            }
                        }
                    }
                }
                
                // 3. SubTotal's
                if (listSubtotalReferences != null)
                {
                    for (int i = 0; i < listSubtotalReferences.Rows.Count; i++)
                    {
                        // Dictionary.Add throws on a repeated key. Two DC subs with the same type
                        // id, series and number therefore end the check with an exception, which
                        // the catch below rethrows.
                        listReferences.Add(listSubtotalReferences.Rows[i]["subidentifier"].ToString(), listSubtotalReferences.Rows[i]["documentidentifier"].ToString());
                    }
                }
                
                // 3. Check if all SubTotal's have Documents even the last document from the last period and first from the next period
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                // The starting value "0" means the first key triggers a type lookup unless its own
                // type id is 0.
                string subdocumentType = String.Empty;

                string subdocumentid = "0";

                // Each referenced identifier with no matching sub in the widened window gives one
                // warning, filed under the referencing document.
                foreach (KeyValuePair<string, string> kv in listSubIdentifier)
                {
                    if (!listReferences.ContainsKey(kv.Key))
                    {
                        // The first segment of the key is the type id. It is mapped to a type
                        // KeyId through GlobalVars.GlobalListXConfigDocumentsTypes, and the result
                        // is cached in subdocumentid and subdocumentType, so the lookup runs only
                        // when the id differs from the previous key's.
                        string id = kv.Key.Split('/')[0];

                        if (subdocumentid != id)
                        {
                            subdocumentid = id;
                            // SingleOrDefault throws if two configured types share the same id,
                            // and the exception goes up through the catch.
                            XConfigDocumentsTypesBE tpSubDocument = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(x => x.Id.ToString().Equals(subdocumentid, StringComparison.InvariantCultureIgnoreCase));
                            if (tpSubDocument != null)
                            {
                                subdocumentType = tpSubDocument.KeyId;
                            }
                            
                        }
                       
                        DataRow row = result.NewRow();
                        row["DocumentIdentifier"] = kv.Value;
                        row["ErrorType"] = WARNING_MESSAGE;
                        // The message shows the type key, a space and series/number. A key with
                        // fewer than three slash-separated parts makes the indexing throw.
                        // Example: key "7/1/16" with type key K gives "K 1/16".
                        row["ErrorDescription"] = string.Format(WARNING_MISSING_SUB_REFERENCES, subdocumentType + " " + kv.Key.Split('/')[1] + "/" + kv.Key.Split('/')[2]);
                        result.Rows.Add(row);
                    }
                }
                // Prints the elapsed milliseconds of the comparison loop to the console; the
                // result is not affected.
                Console.WriteLine(stopwatch.ElapsedMilliseconds);

                return result;
            }
            catch (Exception ex)
            {
                // Rethrows whatever the queries, the splitting or the dictionary operations
                // raised, so callers see those exceptions directly.
                throw ex;
            }
        }

        /// <summary>
        /// Checks the opposite direction to CheckSubtotalReferences: each DC sub-header in the
        /// range is expected to appear in the subtotalreference of some FT, FR, FS, NC or ND
        /// document. The document search ends 5 days after the final date, so a sub referenced by a
        /// document created shortly after the period still counts as referenced. Unmatched subs are
        /// warned about under their own identifier.
        /// </summary>
        public DataTable CheckSubtotalWithoutReference()
        {
            DataTable result = _errorList.Clone();

            // Sub-headers are limited to invoicetype DC and to the plain range, without the 5-day
            // backward widening used by CheckSubtotalReferences.
            string sql = "select " + ((IniFile.DbType != (int)DataBaseType.MySQL) ? @" documentsheaderssub.DocumentKeyId || ' ' || documentsheaderssub.serieid || '/' || documentsheaderssub.number as documentidentifier, documentsheaderssub.documenttypeid || '/' || documentsheaderssub.serieid || '/' || documentsheaderssub.number as subidentifier " : @" concat(documentsheaderssub.DocumentKeyId,' ', documentsheaderssub.serieid, '/', documentsheaderssub.number) as documentidentifier, concat(documentsheaderssub.documenttypeid, '/', documentsheaderssub.serieid, '/', documentsheaderssub.number) as subidentifier ") + @" from documentsheaderssub 
                    where documentsheaderssub.invoicetype = 'DC' and date(documentsheaderssub.creationdate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.ToString("yyyy-MM-dd") + "' " +
             "order by documentsheaderssub.documenttypeid, documentsheaderssub.serieid, documentsheaderssub.number;";

            // Only the reference text is selected, because findings are reported under the sub's
            // identifier rather than the referencing document's.
            string sqlRes = "Select subtotalreference from documentsheaders where documentsheaders.subtotalreference is not null and documentsheaders.subtotalreference <> '' and documentsheaders.invoicetype in ('FT', 'FR', 'FS', 'NC', 'ND') " +
                    " and date(documentsheaders.creationdate) BETWEEN '" + this._initialdate.ToString("yyyy-MM-dd") + "' AND '" + this._finalDate.AddDays(5).ToString("yyyy-MM-dd") + "' " +
                                                                                "order by documentsheaders.documenttypeid, documentsheaders.serieid, documentsheaders.number;";
            try
            {
                // Both lists are loaded before comparing. A null table from either query simply
                // leaves its dictionary empty.
                DataTable listSubtotalReferences = this._context.GetDataTable(sql);
                DataTable listDocumentsReferences = this._context.GetDataTable(sqlRes);


                var listReferences = new Dictionary<string, string>();
                var listSubIdentifier = new Dictionary<string, string>();

                // 3. References
                if (listDocumentsReferences != null)
                {
                    for (int i = 0; i < listDocumentsReferences.Rows.Count; i++)
                    {

                        string[] subtotalreference = null;
                        if (listDocumentsReferences.Rows[i]["subtotalreference"].ToString() != null)
                        {
                            subtotalreference = listDocumentsReferences.Rows[i]["subtotalreference"].ToString().Split(';');
                        }
                        
                        if(subtotalreference != null)
                        {
                            foreach (string itemsubtotal in subtotalreference)
                            {
                                if (!string.IsNullOrEmpty(itemsubtotal) && !listSubIdentifier.ContainsKey(itemsubtotal))
                                    listSubIdentifier.Add(itemsubtotal, string.Empty);
                            }
                        }
                    }
                }
                
                // 3. SubTotal's
                if (listSubtotalReferences != null)
                {
                    for (int i = 0; i < listSubtotalReferences.Rows.Count; i++)
                    {
                        // Here the dictionary is keyed by the sub's document identifier and holds
                        // its subidentifier as the value. A repeated document identifier makes Add
                        // throw.
                        listReferences.Add(listSubtotalReferences.Rows[i]["documentidentifier"].ToString(), listSubtotalReferences.Rows[i]["subidentifier"].ToString());
                    }
                }
                
                // 3. Check if all SubTotal's have Documents even the last document from the last period and first from the next period
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                foreach (KeyValuePair<string, string> kv in listReferences)
                {
                    // Tests the sub identifier against every referenced identifier. For example,
                    // sub "7/1/15" is reported when no document in the extended window lists
                    // "7/1/15".
                    if (!listSubIdentifier.ContainsKey(kv.Value))
                    {
                        DataRow row = result.NewRow();
                        row["DocumentIdentifier"] = kv.Key;
                        row["ErrorType"] = WARNING_MESSAGE;
                        row["ErrorDescription"] = WARNING_SUBTOTAL_NOT_REFERENCE;
                        result.Rows.Add(row);
                    }
                }
                // Prints the elapsed milliseconds of the loop to the console; the returned table
                // does not depend on it.
                Console.WriteLine(stopwatch.ElapsedMilliseconds);

                return result;
            }
            catch (Exception ex)
            {
                // Rethrows any failure from the queries or dictionary operations to the caller.
                throw ex;
            }
        }


        public DataTable CheckSequenceNumber()
        {
            DataTable result = new DataTable();

            return result;
        }

        private void DocumentsCertification()
        {
            
        }
    }
}
