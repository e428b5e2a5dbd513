using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Checks of the database before a SAF-T file is made from it: the database itself is sound,
    /// and the documents issued hold nothing the file cannot take.
    /// </summary>
    public partial class SaftBO
    {
        /// <summary>
        /// The database is sound: SQLite's integrity check answers "ok"; on MySQL the document
        /// tables check OK.
        /// </summary>
        public static bool IntegrityCheck()
        {
            try
            {
                DbUniversal db = Db.CurrentDatabase;
                if (db.DbType == DatabaseType.SQLite)
                {
                    object answer = db.ExecuteScalarCommand("PRAGMA integrity_check;");
                    return string.Equals(Convert.ToString(answer), "ok", StringComparison.OrdinalIgnoreCase);
                }

                DataTable check = db.GetDataTable("CHECK TABLE DocumentsHeaders, DocumentsBodys;");
                return check != null && check.Rows.Cast<DataRow>()
                    .Where(r => string.Equals(Convert.ToString(r["Msg_type"]), "status", StringComparison.OrdinalIgnoreCase))
                    .All(r => string.Equals(Convert.ToString(r["Msg_text"]), "OK", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// What in the documents issued keeps them out of a SAF-T file, one line per document and
        /// problem: lines closed on another date than their document, documents without lines,
        /// documents of a customer that does not exist, negative lines outside credit notes, and
        /// texts with characters an XML file cannot hold. Empty when there is nothing; null when
        /// the documents could not be read.
        /// </summary>
        public static List<string> CheckAllDataBaseDocumentErrors()
        {
            try
            {
                DbUniversal db = Db.CurrentDatabase;
                var errors = new List<string>();
                const string join = "b.DocumentTypeId = h.DocumentTypeId AND b.SerieId = h.SerieId AND b.Number = h.Number";

                foreach (DataRow row in Rows(db, $"SELECT DISTINCT h.DocumentTypeId, h.SerieId, h.Number FROM DocumentsHeaders h INNER JOIN DocumentsBodys b ON {join} WHERE b.CloseDate <> h.CloseDate"))
                    errors.Add(Identify(row) + ": as linhas têm outra data de fecho que o documento");

                foreach (DataRow row in Rows(db, $"SELECT h.DocumentTypeId, h.SerieId, h.Number FROM DocumentsHeaders h WHERE NOT EXISTS (SELECT 1 FROM DocumentsBodys b WHERE {join})"))
                    errors.Add(Identify(row) + ": documento sem linhas");

                foreach (DataRow row in Rows(db, "SELECT h.DocumentTypeId, h.SerieId, h.Number, h.EntityKeyId FROM DocumentsHeaders h WHERE IFNULL(h.EntityKeyId, '') NOT IN ('', '0') AND NOT EXISTS (SELECT 1 FROM Entities e WHERE e.KeyId = h.EntityKeyId)"))
                    errors.Add(Identify(row) + ": o cliente " + row["EntityKeyId"] + " não existe");

                foreach (DataRow row in Rows(db, $"SELECT DISTINCT h.DocumentTypeId, h.SerieId, h.Number FROM DocumentsHeaders h INNER JOIN DocumentsBodys b ON {join} WHERE (b.Quantity < 0 OR b.RetailPrice < 0) AND b.Deleted = 0"))
                {
                    XConfigDocumentsTypesBE type = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(t => t.Id == Convert.ToInt32(row["DocumentTypeId"]));
                    if (type == null || !type.IsRectifyingFiscalDocument())
                        errors.Add(Identify(row) + ": linhas negativas");
                }

                foreach (DataRow row in Rows(db, $"SELECT DISTINCT h.DocumentTypeId, h.SerieId, h.Number, b.ItemDescription FROM DocumentsHeaders h INNER JOIN DocumentsBodys b ON {join}"))
                {
                    if (HasInvalidXmlCharacters(Convert.ToString(row["ItemDescription"])))
                        errors.Add(Identify(row) + ": a descrição \"" + row["ItemDescription"] + "\" tem caracteres inválidos");
                }

                return errors;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>A character an XML 1.0 file cannot hold (control characters but tab and line ends).</summary>
        public static bool HasInvalidXmlCharacters(string text)
        {
            return !string.IsNullOrEmpty(text) && text.Any(c => (c < 0x20 && c != '\t' && c != '\n' && c != '\r') || c == 0xFFFE || c == 0xFFFF);
        }

        private static IEnumerable<DataRow> Rows(DbUniversal db, string sql)
        {
            DataTable table = db.GetDataTable(sql + ";");
            if (table == null)
                throw new InvalidOperationException("The documents could not be read.");
            return table.Rows.Cast<DataRow>();
        }

        private static string Identify(DataRow row)
        {
            int typeId = Convert.ToInt32(row["DocumentTypeId"]);
            string typeKey = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(t => t.Id == typeId)?.KeyId ?? typeId.ToString();
            return DocumentIdentifier.GenerateIdentifier(typeKey, Convert.ToInt32(row["SerieId"]), Convert.ToInt32(row["Number"]));
        }
    }
}
