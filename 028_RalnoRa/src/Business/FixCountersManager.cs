/*
 * Reconciles the per-series, per-document-type counters with the highest document numbers actually
 * stored in the header tables. The counter methods load all counters through
 * DocumentCounterProvider and build one UNION ALL query per counter. They then compare or rewrite
 * the counter and its checksum, a SHA1 of document type, number, series and SolroMex.ClientVat
 * written as one string. RunScripts overwrites counters, CheckDocumentsCounters lists mismatches,
 * and CanAutomaticRectifyCounters decides whether mismatches are backed by valid checksums.
 * UpdateLastDocumentSeriesCheckSum rewinds counters and restamps document checksums through a
 * caller-supplied context. GenerateRandomString, GenerateCryptoString and Validate form a separate
 * challenge-reply check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using RalnoRa.Utils;
using RalnoRa.Data;
using System.Data.Common;
using RalnoRa.Entities;
using System.Data;

namespace RalnoRa.Business
{
    /// <summary>
    /// Holds no state of its own; every method creates its own providers and reads SolroMex
    /// settings, so the methods can be called in any order and on any instance.
    /// </summary>
    public class FixCountersManager
    {
        public FixCountersManager()
        {
        }

        /// <summary>
        /// Esta função serve para gerar uma string de 5 caracteres
        /// </summary>
        /// <returns></returns>
        public string GenerateRandomString()
        {
            // 36 symbols; each random byte is reduced modulo 36 to pick one, e.g. byte 40 gives
            // index 4, which is 'e', and byte 255 gives index 3, 'd'.
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            using (var random = new RNGCryptoServiceProvider())
            {
                // One random byte per output character, so the result is always exactly five
                // lowercase letters or digits.
                var bytes = new byte[5];
                random.GetBytes(bytes);
                var final = new string(bytes
                    .Select(b => chars[b % chars.Length]).ToArray());
                return final;
            }
        }

        /// <summary>
        /// Esta função vai servir para validar se o token colocada na client é confirmado na watcher
        /// </summary>
        /// <param name="unique">Id Único gerado na Local</param>
        /// <param name="original">Valor Original gerado pela Watcher</param>
        /// <param name="reply">Resposta por Parte da Client</param>
        /// <returns></returns>
        public bool Validate(string unique, string original, string reply)
        {
            // Rebuilds the expected five-character reply from unique and original and compares it
            // with reply by case-sensitive ordinal equality; a null reply gives false, and input
            // that is too short throws inside GenerateCryptoString instead of returning false.
            return GenerateCryptoString(unique, original).Equals(reply);
        }

        /// <summary>
        /// Preconditions: original needs at least 5 characters and unique at least 6, or Substring
        /// throws ArgumentOutOfRangeException; unique contributes only its characters at indices 0,
        /// 3, 4 and 5, so changing its characters at 1 or 2 does not change the result.
        /// </summary>
        public string GenerateCryptoString(string unique, string original)
        {
            string final = "";
            // Interleaves fixed separator characters with original[0..4] and the chosen characters
            // of unique, giving an 18-character source; changing any separator, index or order
            // changes every reply, so replies produced with the old layout stop validating.
            string cryptoSource = "Z" + original.Substring(0, 1)
                                    + "X" + unique.Substring(0, 1)
                                    + "2" + original.Substring(1, 1)
                                    + "8" + unique.Substring(3, 1)
                                    + "6" + original.Substring(2, 1)
                                    + "B" + unique.Substring(4, 1)
                                    + "D" + original.Substring(3, 1)
                                    + "B" + unique.Substring(5, 1)
                                    + "5" + original.Substring(4, 1);

            // The hash string must be at least 43 characters long for the picks below, and they
            // are taken in the order 0, 17, 34, 42, 21, not sorted, so the reply is five
            // characters of the hash text.
            final = Hash.GetHash(cryptoSource, Hash.HashType.SHA256);
            //Vou apenas buscar os caracteres 1,18,35,43,22
            final = final.Substring(0, 1) + final.Substring(17, 1) + final.Substring(34, 1) + final.Substring(42, 1) + final.Substring(21, 1);
            return final;
        }

        /// <summary>
        /// Sets each counter to the highest number found for its series and document type across
        /// six tables, recomputes its checksum from that number and saves it; counters that end at
        /// zero or less are then deleted and logged.
        /// </summary>
        public void RunScripts()
        {
            var dacProvider = new DocumentCounterProvider();
            var listDocumentsCounters = dacProvider.GetAll();

            foreach (var counter in listDocumentsCounters)
            {
                // Counters with Id 0 are skipped here and are never saved or deleted by this
                // method.
                if (counter.Id == 0) continue;

                // For each of six tables, keeps the rows whose number equals that table's maximum
                // for this series and type; bankremittance matches on its Serie and Type columns
                // and supplies an empty checksum. ORDER BY number DESC LIMIT 1 then keeps the
                // single highest number over all tables, e.g. maxima 40, 42 and 41 give 42. Ids
                // are inserted as plain numbers.
                string sql = "SELECT " +
                                    "tmp.number, tmp.checksum " +
                                "FROM " +
                                    "(SELECT " +
                                        "number, checksum " +
                                    "FROM " +
                                        "documentsheaders " +
                                    "WHERE " +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT " +
                                                "MAX(number) " +
                                            "FROM " +
                                                "documentsheaders " +
                                            "WHERE " +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ") " +
                                    "UNION ALL SELECT " +
                                        "number, checksum " +
                                    "FROM " +
                                        "docheaderscanceled " +
                                    "WHERE " +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT " +
                                                "MAX(number) " +
                                            "FROM " +
                                                "docheaderscanceled " +
                                            "WHERE " +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ") " +
                                    "UNION ALL SELECT " +
                                        "number, checksum " +
                                    "FROM " +
                                        "documentsheaderssub " +
                                    "WHERE " +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT " +
                                                "MAX(number) " +
                                            "FROM " +
                                                "documentsheaderssub " +
                                            "WHERE " +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ") " +
                                    "UNION ALL SELECT " +
                                        "number, checksum " +
                                    "FROM " +
                                        "docheadersmanual " +
                                    "WHERE " +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT " +
                                                "MAX(number) " +
                                            "FROM " +
                                                "docheadersmanual " +
                                            "WHERE " +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ") " +
                                    "UNION ALL SELECT " +
                                        "number, checksum " +
                                    "FROM " +
                                        "receiptsheaders " +
                                    "WHERE " +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT " +
                                                "MAX(number) " +
                                            "FROM " +
                                                "receiptsheaders " +
                                            "WHERE " +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ") " +
                                    "UNION ALL SELECT " +
                                        "number, '' as checksum " +
                                    "FROM " +
                                        "bankremittance " +
                                    "WHERE " +
                                        "Serie = " + counter.SerieId + " AND Type = " + counter.DocumentId +
                                            " AND number = (SELECT " +
                                                "MAX(number) " +
                                            "FROM " +
                                                "bankremittance " +
                                            "WHERE " +
                                                "Serie = " + counter.SerieId + " AND Type = " + counter.DocumentId + ")) AS tmp " +
                                "ORDER BY number DESC " +
                                "LIMIT 1;";

                // Only the first column, number, is used. The counter is set to the last used
                // number itself, whereas the check methods below treat Counter - 1 as the last
                // used number.
                int lastNumber = Convert.ToInt32(Db.CurrentDatabase.ExecuteScalarCommand(sql));
                counter.Counter = lastNumber;
                // Plain concatenation with no separators, e.g. DocumentId 3, number 120 and
                // SerieId 7 give "31207" followed by the client VAT; the same format is rebuilt in
                // the two methods below, so it must stay identical across all three.
                string cSource = counter.DocumentId.ToString() + lastNumber + counter.SerieId.ToString() + SolroMex.ClientVat;
                counter.CheckSum = Hash.GetHash(cSource, Hash.HashType.SHA1, Encoding.UTF8);

                // The save happens before the check below, so a counter ending at zero or less is
                // written first and then deleted.
                dacProvider.Save(counter, false);
                if(counter != null && counter.Counter <= 0)
                {
                    // Deletion is logged with the document and series ids so the removed counter
                    // can be traced.
                    dacProvider.Delete(counter);
                    Log.Write("COUNTER (DocumentId-"+counter.DocumentId + " SerieId-"+ counter.SerieId +") WAS RECTIFIED");
                }
            }
        }

        /// <summary>
        /// Returns one pair per counter that disagrees with the stored documents: first the last
        /// document actually stored, then the last document the counter implies. Counters at 1 or
        /// below with stored documents, and counters with a nonzero ExclusiveTerminal, are not
        /// reported.
        /// </summary>
        public List<Tuple<string, string>> CheckDocumentsCounters()
        {
            // For any other country code no query runs and an empty list is returned.
            if (SolroMex.ClientCountryCode != 351)
            {
                return new List<Tuple<string, string>>();
            }
            var dacProvider = new DocumentCounterProvider();
            var listDocumentsCounters = dacProvider.GetAll();

            string[] noConsecutiveInvoiceTypes = { "DI" };
            var docTypeProvider = new DocumentTypeProvider();
            var lstDocumentTypes = docTypeProvider.GetAll();
            var docSerieProvider = new DocumentSeriesProvider();
            var lstDocumentSeries = docSerieProvider.GetAll();
            List<Tuple<string, string>> lstWrongCounters = new List<Tuple<string, string>>();

            foreach (var counter in listDocumentsCounters)
            {
                XConfigDocumentsTypesBE type = null;
                // Both lookups stay null when a provider returns null or no entry matches; a null
                // type or series does not exclude the counter from the check.
                if (lstDocumentTypes != null) type = lstDocumentTypes.FirstOrDefault(x => x.Id == counter.DocumentId);
                XConfigDocumentsSeriesBE serie = null;
                if (lstDocumentSeries != null) serie = lstDocumentSeries.FirstOrDefault(x => x.Id == counter.SerieId);
                // Counters for invoice type DI, for types whose DocumentType is 4, or for series
                // whose SourceBilling is SourceBilling.Z are not checked.
                if ((type != null && ( noConsecutiveInvoiceTypes.Contains(type.InvoiceType) || type.DocumentType == 4)) ||
                    (serie != null && serie.SourceBilling == (int)SourceBilling.Z)) continue;

                if (counter.Id == 0) continue;

                // One MAX(number) row per table for five tables, bankremittance not included, each
                // tagged with its table name; the left join adds the document type's KeyId for the
                // report text. The highest non-null maximum comes first; when none of the tables
                // holds a row for this pair, every maximum is null and the returned Number is
                // null.
                string sql = ""
                         + " select tmp.number as number, SerieId, DocumentTypeId, tablename, xconfigdocumentstypes.KeyId as DocumentKeyId from"
                         + " (select "
                         + "      max(number) as number, SerieId, DocumentTypeId," + "'documentsheaders' as tablename "              //table 1 
                         + "  from "
                         + "      documentsheaders "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + "    union all "
                         + "  select "
                         + "      max(number) as number, SerieId, DocumentTypeId, " + "'docheaderscanceled' as tablename "     //table 2 
                         + "  from "
                         + "     docheaderscanceled "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + "     union all "
                         + "  select "
                         + "      max(number) as number, SerieId, DocumentTypeId, " + "'documentsheaderssub' as tablename "    //table 3 
                         + "  from "
                         + "     documentsheaderssub "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + "     union all "
                         + "  select  "
                         + "      max(number) as number, SerieId, DocumentTypeId, " + "'docheadersmanual' as tablename "      //table 4
                         + "  from "
                         + "      docheadersmanual "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + "     union all "
                         + "  select  "
                         + "      max(number) as number, SerieId, DocumentTypeId, " + "'receiptsheaders' as tablename "      //table 5
                         + "   from "
                         + "      receiptsheaders "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + ") as tmp"
                         + "  left join xconfigdocumentstypes on tmp.DocumentTypeId = xconfigdocumentstypes.Id "
                         + "  order by number desc limit 1";

                // A null row leaves the counter out of the report entirely.
                DataRow dr = Db.CurrentDatabase.GetDataRow(sql);
                if (dr != null)
                {
                    // The query aliases the column as number; DataRow lookup falls back to a
                    // case-insensitive name match, so "Number" finds it.
                    if (!dr.IsNull("Number"))
                    {
                        int lastNumber = Convert.ToInt32(dr["Number"].ToString());
                        int lastSerieId = Convert.ToInt32(dr["SerieId"].ToString());
                        int lastDocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                        string DocumentKeyId = dr["DocumentKeyId"].ToString();

                        // Counter holds the next number to issue, so it is consistent when Counter
                        // - 1 equals the last stored number; e.g. Counter 11 with last number 10
                        // passes, while last number 9 or 12 is reported.
                        if ((counter.Counter > 1) && (counter.Counter - 1 != lastNumber) && counter.ExclusiveTerminal == 0)
                        {
                            // Both texts read "KeyId serie/number", e.g. last use "KEY 7/9"
                            // against counter "KEY 7/10".
                            string documentLastUse = DocumentKeyId + " " + lastSerieId + "/" + lastNumber;
                            string documentCounter = DocumentKeyId + " " + counter.SerieId + "/" + (counter.Counter - 1);
                            Tuple<string, string> tuple = new Tuple<string, string>(documentLastUse, documentCounter);
                            lstWrongCounters.Add(tuple);
                        }
                    }
                    else
                    {
                        // No document is stored for the pair, so the pair is reported with "0" as
                        // last use and the counter's short description, whatever the Counter
                        // value; Counter 1 yields a ".../0" entry.
                        string documentLastUse = "0";
                        string documentCounter = counter.DocumentShortDescriptionHolder + " " + counter.SerieId + "/" + (counter.Counter - 1);
                        Tuple<string, string> tuple = new Tuple<string, string>(documentLastUse, documentCounter);
                        lstWrongCounters.Add(tuple);
                    }
                }
            }

            return lstWrongCounters;
        }

        /// <summary>
        /// Returns false as soon as one checked counter disagrees with its stored maximum and that
        /// document's checksum does not match the rebuilt hash, unless the series is offline and
        /// the stored number is ahead of the counter. Returns true otherwise, including when there
        /// are no counters.
        /// </summary>
        public bool CanAutomaticRectifyCounters()
        {
            var dacProvider = new DocumentCounterProvider();
            var listDocumentsCounters = dacProvider.GetAll();

            string[] noConsecutiveInvoiceTypes = { "DI" };
            var docTypeProvider = new DocumentTypeProvider();
            var lstDocumentTypes = docTypeProvider.GetAll();
            var docSerieProvider = new DocumentSeriesProvider();
            var lstDocumentSeries = docSerieProvider.GetAll();
            foreach (var counter in listDocumentsCounters)
            {
                XConfigDocumentsTypesBE type = null;
                if (lstDocumentTypes != null) type = lstDocumentTypes.FirstOrDefault(x => x.Id == counter.DocumentId);
                XConfigDocumentsSeriesBE serie = null;
                if (lstDocumentSeries != null) serie = lstDocumentSeries.FirstOrDefault(x => x.Id == counter.SerieId);
                // Same exclusions as CheckDocumentsCounters, but this method has no country-code
                // gate.
                if ((type != null && (noConsecutiveInvoiceTypes.Contains(type.InvoiceType) || type.DocumentType == 4)) ||
                    (serie != null && serie.SourceBilling == (int)SourceBilling.Z)) continue;

                if (counter.Id == 0) continue;

                // Same shape as the RunScripts query without bankremittance, returning the
                // checksum of the highest-numbered row; every branch labels its rows
                // 'documentsheaders', so tablename does not identify the source table here.
                string sql = "SELECT\r\n" +
                                    " tmp.number as number, SerieId, DocumentTypeId, tablename, checksum\r\n" +
                                "FROM\r\n" +
                                    "(SELECT\r\n" +
                                        "Number, SerieId, DocumentTypeId, 'documentsheaders' as tablename, checksum\r\n" +
                                    "FROM\r\n" +
                                        "documentsheaders\r\n" +
                                    "WHERE\r\n" +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT\r\n" +
                                                "MAX(number)\r\n" +
                                            "FROM\r\n" +
                                                "documentsheaders\r\n" +
                                            "WHERE\r\n" +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ") " +
                                    "UNION ALL SELECT\r\n" +
                                        "Number, SerieId, DocumentTypeId, 'documentsheaders' as tablename, checksum\r\n" +
                                    "FROM\r\n" +
                                        "docheaderscanceled\r\n" +
                                    "WHERE\r\n" +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT\r\n" +
                                                "MAX(number)\r\n" +
                                            "FROM\r\n" +
                                                "docheaderscanceled\r\n" +
                                            "WHERE\r\n" +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ") " +
                                    "UNION ALL SELECT\r\n" +
                                        "Number, SerieId, DocumentTypeId, 'documentsheaders' as tablename, checksum\r\n" +
                                    "FROM\r\n" +
                                        "documentsheaderssub\r\n" +
                                    "WHERE\r\n" +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT\r\n" +
                                                "MAX(number)\r\n" +
                                            "FROM\r\n" +
                                                "documentsheaderssub\r\n" +
                                            "WHERE\r\n" +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ") " +
                                    "UNION ALL SELECT\r\n" +
                                        "Number, SerieId, DocumentTypeId, 'documentsheaders' as tablename, checksum\r\n" +
                                    "FROM\r\n" +
                                        "docheadersmanual\r\n" +
                                    "WHERE\r\n" +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT\r\n" +
                                                "MAX(number)\r\n" +
                                            "FROM\r\n" +
                                                "docheadersmanual\r\n" +
                                            "WHERE\r\n" +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ") " +
                                    "UNION ALL SELECT\r\n" +
                                        "Number, SerieId, DocumentTypeId, 'documentsheaders' as tablename, checksum\r\n" +
                                    "FROM\r\n" +
                                        "receiptsheaders\r\n" +
                                    "WHERE\r\n" +
                                        "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId +
                                            " AND number = (SELECT\r\n" +
                                                "MAX(number)\r\n" +
                                            "FROM\r\n" +
                                                "receiptsheaders\r\n" +
                                            "WHERE\r\n" +
                                                "SerieId = " + counter.SerieId + " AND DocumentTypeId = " + counter.DocumentId + ")) AS tmp\r\n" +
                                "ORDER BY number DESC\r\n" +
                                "LIMIT 1;";

                // A null row, or a null Number because no documents exist, lets the counter pass
                // without further checks.
                DataRow dr = Db.CurrentDatabase.GetDataRow(sql);
                if (dr != null)
                {
                    if (!dr.IsNull("Number"))
                    {
                        int lastNumber = Convert.ToInt32(dr["Number"].ToString());
                        string lastCheckSum = dr["checksum"].ToString();

                        if (lastNumber == counter.Counter - 1)
                        {
                            continue;       //Se o counter estiver igual ao último número então significa que está correto, passar para o próximo counter
                        }
                        else
                        {
                            // A mismatched counter is still accepted when the last document's
                            // stored checksum equals the hash rebuilt from its number, in the same
                            // format RunScripts uses.
                            string cSource = counter.DocumentId.ToString() + lastNumber + counter.SerieId.ToString() + SolroMex.ClientVat;
                            if (lastCheckSum != Hash.GetHash(cSource, Hash.HashType.SHA1, Encoding.UTF8))
                            {
                                // Example: Counter 11 (expecting last number 10) with stored last
                                // number 12 and a bad checksum is skipped only on an offline
                                // series; last number 8, or an online series, makes the method
                                // return false at once without checking later counters.
                                if (lastNumber > counter.Counter - 1 && serie.Offline)
                                {
                                    continue;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the supplied context for every read and write. Rewinds each eligible counter by one
        /// and restamps the checksum of the last stored document of each series and type. If any
        /// counter's checksum does not match its last document, no document checksums are written,
        /// and for country code 351 LicenseMismatchException is thrown.
        /// </summary>
        public void UpdateLastDocumentSeriesCheckSum(DbUniversal context)
        {
            // Counters whose type has one of these InvoiceType codes are skipped; unlike the other
            // checks, DocumentType and SourceBilling are not considered here.
            string[] noConsecutiveInvoiceTypes = { "FTF", "FSF", "FRF", "NDF", "NCF", "FCF", "NEF", "FFF", "ORF", "DIF", "FPF", "ORC", "NE", "DI", "CC" , "NR", "DIS", "PF", "DCP" , "VCH"};
            var dacProvider = new DocumentCounterProvider(context);
            var listDocumentsCounters = dacProvider.GetAll();

            var docTypeProvider = new DocumentTypeProvider(context);
            var lstDocumentTypes = docTypeProvider.GetAll();
            List<Tuple<int, int, int, string, string>> lstSources = new List<Tuple<int, int, int, string, string>>();
            bool hasIncoherentDocuments = false;

            foreach (var counter in listDocumentsCounters)
            {
                // Counters with Id 0 are neither compared nor recorded.
                if (counter.Id == 0) continue;

                XConfigDocumentsTypesBE type = null;
                if (lstDocumentTypes != null) type = lstDocumentTypes.FirstOrDefault(x => x.Id == counter.DocumentId);
                if (type != null && noConsecutiveInvoiceTypes.Contains(type.InvoiceType)) continue;

                // Same per-table MAX(number) query as CheckDocumentsCounters without the KeyId
                // join; tablename is kept because the final UPDATE targets the table the last
                // document came from.
                string sql = ""
                         + " select tmp.number as number, SerieId, DocumentTypeId, tablename from"
                         + " (select "
                         + "      max(number) as number, SerieId, DocumentTypeId," + "'documentsheaders' as tablename "              //table 1 
                         + "  from "
                         + "      documentsheaders "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + "    union all "
                         + "  select "
                         + "      max(number) as number, SerieId, DocumentTypeId, " + "'docheaderscanceled' as tablename "     //table 2 
                         + "  from "
                         + "     docheaderscanceled "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + "     union all "
                         + "  select "
                         + "      max(number) as number, SerieId, DocumentTypeId, " + "'documentsheaderssub' as tablename "    //table 3 
                         + "  from "
                         + "     documentsheaderssub "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + "     union all "
                         + "  select  "
                         + "      max(number) as number, SerieId, DocumentTypeId, " + "'docheadersmanual' as tablename "      //table 4
                         + "  from "
                         + "      docheadersmanual "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + "     union all "
                         + "  select  "
                         + "      max(number) as number, SerieId, DocumentTypeId, " + "'receiptsheaders' as tablename "      //table 5
                         + "   from "
                         + "      receiptsheaders "
                         + "  where "
                         + "     SerieId = " + counter.SerieId + " and DocumentTypeId = " + counter.DocumentId
                         + ") as tmp"
                         + "  order by number desc limit 1";

                // Reads through the caller's context rather than Db.CurrentDatabase.
                DataRow dr = context.GetDataRow(sql);
                if (dr != null)
                {
                    if (!dr.IsNull("Number"))
                    {
                        int lastNumber = Convert.ToInt32(dr["Number"].ToString());
                        int lastSerieId = Convert.ToInt32(dr["SerieId"].ToString());
                        int lastDocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                        string lastTableName = dr["tablename"].ToString();

                        // Same hash input format as RunScripts; the UTF-8 SHA1 of it becomes the
                        // document checksum written later, and it is recorded before the counter
                        // comparison, so the list can include a pair that then fails.
                        string cSource = counter.DocumentId.ToString() + lastNumber + counter.SerieId.ToString() + SolroMex.ClientVat;
                        Tuple<int, int, int, string, string> source = new Tuple<int, int, int, string, string>(lastNumber, lastSerieId, lastDocumentTypeId, lastTableName, Hash.GetHash(cSource, Hash.HashType.SHA1, Encoding.UTF8));
                        lstSources.Add(source);

                        //Fazer aqui a comparação dos checksums

                        if (counter.CheckSum != Hash.GetHash(cSource, Hash.HashType.SHA1) && counter.CheckSum != Hash.GetHash(cSource, Hash.HashType.SHA1, Encoding.UTF8))
                        {
                            // Reached when the counter's checksum equals neither the
                            // default-encoding nor the UTF-8 SHA1 of its last document. The break
                            // stops the loop, but Save calls already made for earlier counters are
                            // not reverted by this method.
                            hasIncoherentDocuments = true;
                            break;
                        }
                        else
                        {
                            // Counters at 1 or below are left unchanged; otherwise, e.g. Counter
                            // 11 becomes 10, and its checksum is rewritten in the UTF-8 form so
                            // both accepted encodings converge on one.
                            if (counter.Counter > 1)
                            {
                                counter.Counter -= 1;
                                counter.CheckSum = Hash.GetHash(cSource, Hash.HashType.SHA1, Encoding.UTF8);
                                dacProvider.Save(counter, false);
                            }
                        }
                    }
                }


            }

            // Document rows are updated only when every processed counter matched.
            if (!hasIncoherentDocuments)
            {
                foreach (var source in lstSources)
                {
                    // The table name comes from the query's literal tablename column, so it is one
                    // of the five fixed names; it is concatenated because identifiers cannot be
                    // bound, while all values go in as parameters.
                    var sql = "update " + source.Item4 + " set checksum = @p_checksum where number = @p_number and serieid = @p_serieid and documenttypeid = @p_documenttypeid;";
                    context.ExecuteCommand(sql, context.CreateParameter("@p_checksum", source.Item5), context.CreateParameter("@p_number", source.Item1),
                                                context.CreateParameter("@p_serieid", source.Item2), context.CreateParameter("@p_documenttypeid", source.Item3));
                }
            }
            else if(SolroMex.ClientCountryCode == 351)
            {
                // Outside country code 351 a mismatch ends the method without writing document
                // checksums and without throwing.
                throw new LicenseMismatchException("Existem documentos associados a um número fiscal de outra empresa. Não foi possivel fechar o documento.\nPor favor verifique a licença atual.");
            }
        }
    }
}
