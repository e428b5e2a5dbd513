/*
 * Reports which of four document groups have fiscal documents created within a date range,
 * returned as four boolean out values. The method builds one SQL statement and widens its
 * invoice-type filter when the export is global. It runs the statement through the shared
 * _currentDb connection, passing the two dates as parameters. Document rows from five header
 * tables are counted per type and series, then summed per certification number. The C# side only
 * checks which certification numbers appear and maps each known one to a flag.
 */
using MySql.Data.MySqlClient;
using Npgsql;
using System;
using System.Data;
using System.Data.Common;


namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {

        /// <summary>
        /// All four out flags start false and become true only if the query returns a row whose
        /// CertificationNumber matches that flag's case; isGlobal decides which extra invoice types
        /// count.
        /// </summary>
        public void HasFiscalDocumentsToExport(DateTime startDate, DateTime endDate, out bool hasGCDocuments, out bool hasRestDocuments, out bool hasPOSDocuments, out bool hasRetailDocuments, bool isGlobal)
        {
            // UNION ALL keeps duplicates across the five tables, each filtered by calendar day
            // with both ends inclusive. The WHERE tests columns of the LEFT JOINed tables, so a
            // row with no matching type or series is dropped, as is any series whose sourcebilling
            // is NULL or 4. The middle level counts per DocumentTypeId and SerieId, and the outer
            // level sums those counts per CertificationNumber. The {0} slot is filled by
            // string.Format below, so any literal brace added to this SQL must be doubled.
            var query = @"
                        SELECT SUM(counter) as counter,
                               CertificationNumber
                          FROM (
                                   SELECT xconfigdocumentstypes.KeyId,
                                          SerieId,
                                          count(Number) AS counter,
                                          xconfigdocumentstypes.InvoiceType,
                                          xconfigdocumentsseries.CertificationNumber
                                     FROM (
                                              SELECT DocumentTypeId,
                                                     SerieId,
                                                     Number
                                                FROM documentsheaders
                                               WHERE date(documentsheaders.CreationDate) >= date(@p_startDate) AND 
                                                     date(documentsheaders.CreationDate) <= date(@p_endDate) 
                                              UNION ALL
                                              SELECT DocumentTypeId,
                                                     SerieId,
                                                     Number
                                                FROM docheadersmanual
                                               WHERE date(docheadersmanual.CreationDate) >= date(@p_startDate) AND 
                                                     date(docheadersmanual.CreationDate) <= date(@p_endDate) 
                                              UNION ALL
                                              SELECT DocumentTypeId,
                                                     SerieId,
                                                     Number
                                                FROM docheaderscanceled
                                               WHERE date(docheaderscanceled.CreationDate) >= date(@p_startDate) AND 
                                                     date(docheaderscanceled.CreationDate) <= date(@p_endDate) 
                                              UNION ALL
                                              SELECT DocumentTypeId,
                                                     SerieId,
                                                     Number
                                                FROM documentsheaderssub
                                               WHERE date(documentsheaderssub.CreationDate) >= date(@p_startDate) AND 
                                                     date(documentsheaderssub.CreationDate) <= date(@p_endDate) 
                                              UNION ALL
                                              SELECT DocumentTypeId,
                                                     SerieId,
                                                     Number
                                                FROM receiptsheaders
                                               WHERE date(receiptsheaders.CreationDate) >= date(@p_startDate) AND 
                                                     date(receiptsheaders.CreationDate) <= date(@p_endDate) 
                                          )
                                          AS tabx
                                          LEFT JOIN
                                          xconfigdocumentstypes ON xconfigdocumentstypes.Id = tabx.DocumentTypeId
                                          LEFT JOIN
                                          xconfigdocumentsseries ON xconfigdocumentsseries.Id = tabx.SerieId
                                    WHERE (xconfigdocumentstypes.invoiceType = 'FT' OR 
                                           xconfigdocumentstypes.invoicetype = 'VD' OR 
                                           xconfigdocumentstypes.invoicetype = 'NC' OR 
                                           xconfigdocumentstypes.invoicetype = 'ND' OR 
                                           xconfigdocumentstypes.invoicetype = 'FS' OR 
                                           xconfigdocumentstypes.invoicetype = 'FR' OR 
                                           xconfigdocumentstypes.invoicetype = 'DC'
                                           {0}) AND 
                                          xconfigdocumentsseries.sourcebilling <> 4                                          
                                    GROUP BY DocumentTypeId,
                                             SerieId
                               )
                               AS taby
                         GROUP BY taby.CertificationNumber;";
            // Global exports add thirteen more invoice types to the filter, including RE with no
            // series condition.
            if (isGlobal)
            {
                query = string.Format(query, @"OR 
                                           xconfigdocumentstypes.invoicetype = 'FC' OR 
                                           xconfigdocumentstypes.invoicetype = 'NE' OR 
                                           xconfigdocumentstypes.invoicetype = 'ORC' OR 
                                           xconfigdocumentstypes.invoiceType = 'GR' OR 
                                           xconfigdocumentstypes.invoicetype = 'GT' OR 
                                           xconfigdocumentstypes.invoicetype = 'GA' OR 
                                           xconfigdocumentstypes.invoicetype = 'GC' OR 
                                           xconfigdocumentstypes.invoicetype = 'GD' OR 
                                           xconfigdocumentstypes.invoicetype = 'GAF' OR 
                                           xconfigdocumentstypes.invoicetype = 'GDF' OR 
                                           xconfigdocumentstypes.invoicetype = 'NGT' OR 
                                           xconfigdocumentstypes.invoicetype = 'FPF' OR
                                           xconfigdocumentstypes.invoicetype = 'RE'");
            }
            else
            {
                // Otherwise RE documents count only when their series has CashRegime equal to 1,
                // and the other twelve extra types are not considered.
                query = string.Format(query, @"OR (xconfigdocumentstypes.invoicetype = 'RE' AND xconfigdocumentsseries.CashRegime = 1) ");
            }

            // Dates are passed as yyyy-MM-dd text, so the time of day is dropped before the SQL
            // date() calls compare whole days.
            DbParameter[] parameters = new DbParameter[2];
            parameters[0] = _currentDb.CreateParameter("@p_startDate", startDate.ToString("yyyy-MM-dd"));
            parameters[1] = _currentDb.CreateParameter("@p_endDate", endDate.ToString("yyyy-MM-dd"));
            // The counter column is returned but never read below, so only which certification
            // numbers appear affects the flags.
            DataTable result = _currentDb.GetDataTable(query, parameters);
            bool hasGCDocuments1 = false;
            bool hasRestDocuments1 = false;
            bool hasPOSDocuments1 = false;
            bool hasRetailDocuments1 = false;

            // A null result leaves every flag false instead of throwing.
            if (result != null)
            {
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    // Documents whose series carries no certification number form one NULL group
                    // in the outer GROUP BY, and that row is skipped here.
                    if (!result.Rows[i].IsNull("CertificationNumber"))
                    {
                        // The value is converted through its string form, so a non-numeric
                        // certification number would make Convert.ToInt32 throw a FormatException
                        // out of this method.
                        int certificationNumber = Convert.ToInt32(result.Rows[i]["CertificationNumber"].ToString());
                        // Each row sets at most one flag. Numbers other than these four are
                        // ignored, and a repeated number just sets the same flag again.
                        switch (certificationNumber)
                        {
                            case 2123:
                                hasGCDocuments1 = true;
                                break;
                            case 1522:
                                hasRestDocuments1 = true;
                                break;
                            case 1523:
                                hasPOSDocuments1 = true;
                                break;
                            case 2611:
                                hasRetailDocuments1 = true;
                                break;
                        }
                    }
                }
            }

            // The out parameters are copied from the locals only after the loop, so each out
            // parameter is assigned on every normal return.
            hasGCDocuments = hasGCDocuments1;
            hasRestDocuments = hasRestDocuments1;
            hasPOSDocuments = hasPOSDocuments1;
            hasRetailDocuments = hasRetailDocuments1;
        }
    }
}
