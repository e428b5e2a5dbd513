/*
 * Builds a per-terminal sales report and a bar chart of it. The constructor sets up four grid
 * columns, and GetQuery picks an SQLite or MySQL statement based on the configured database type.
 * Both statements sum the totals of closed documents per terminal. Amounts whose document type has
 * invoice type 'CAS' go into TotalCashier and all others go into Total, and the type's CashierFlow
 * sets the sign. Chart then reads the filled ValuesTable by column position, so it depends on the
 * SELECT keeping Description at index 1 and Total at index 2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Utils;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Entities;

//new field added - xconfigdocumentsseries - CertificationNumber
namespace XRest
{
    [ClassTranslation(5043)]
    public class TotalByTerminalSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Cast to int and concatenated into both SQL statements as the DocType.DocumentType
        /// filter, so its value decides which document type is summed.
        /// </summary>
        private EDocumentType _documentType;
        /// <summary>
        /// The names given here match the aliases returned by both queries (Terminal, Description,
        /// Total, TotalCashier); renaming an alias in the SQL without changing it here breaks that
        /// match.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();
        public TotalByTerminalSyvoVan()
        {
            _gridColumns.Add(new Settings("Terminal", typeof(string), true, false) { Caption = Language.Translate(8510), HorizontalAlignment = HAlignment.right });
            _gridColumns.Add(new Settings("Description", typeof(string), true, false) { Caption = Language.Translate(10012) });
            _gridColumns.Add(new Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10202), Format = TotalFormat });
            _gridColumns.Add(new Settings("TotalCashier", typeof(decimal), true, false) { Caption = Language.Translate(38825), Format = TotalFormat });
        }

        public override string Name
        {
            get
            {
                return Language.Translate(5043);
            }
        }

        public override List<Settings> GridColumns
        {
            get
            {
                return _gridColumns;
            }
        }

        public override bool HasChart
        {
            get
            {
                return true;
            }
        }

        public override Image Chart
        {
            get
            {
                // Without a ValuesTable there is nothing to plot, so the getter returns null.
                if (ValuesTable != null)
                {
                    // Any exception while reading rows or drawing lands in the empty catch, and
                    // the getter then returns null instead of throwing.
                    try
                    {
                        int valuesCount = ValuesTable.Rows.Count;
                        string[] labels = new string[valuesCount];
                        double[] values = new double[valuesCount];
                        bool isTotalInThousands = false;

                        int i = 0;
                        foreach (DataRow row in ValuesTable.Rows)
                        {
                            // Reads by position: index 1 is Description (the bar label) and index
                            // 2 is Total. TotalCashier at index 3 is not plotted.
                            labels[i] = row[1].ToString();
                            values[i] = StringUtils.StringToDouble(row[2]);
                            // One value of 5000 or more switches the whole chart to scaled mode.
                            // For example, totals 1200 and 7500 are drawn as 1.2 and 7.5.
                            if (values[i] >= 5000d)
                                isTotalInThousands = true;
                            i++;
                        }

                        String xLabel = Language.Translate(1007);
                        String yLabel = Language.Translate(10202) + " (" + GlobalVars.GlobalActualCurrency.Symbol + ")";

                        if (isTotalInThousands)
                        {
                            // The scaled label replaces the translated one built just above; it
                            // does not go through Language.Translate.
                            yLabel = "Total (mill " + GlobalVars.GlobalActualCurrency.Symbol + ")";
                            for (int position = 0; position < values.Length ; position++)
                                values[position] = values[position] / 1000;
                        }

                        Color[] background = new Color[] { Color.CornflowerBlue, Color.White, Color.CornflowerBlue };
                        Color[] foreground = new Color[] { Color.White, Color.CornflowerBlue };

                        return new XCChart().CreateBarChart(Name, false, xLabel, 0, yLabel, 90, labels, values, background, foreground, 8);
                    }
                    catch { }
                }

                return null;
            }
        }

        /// <summary>
        /// The SQLite dialect is used only when DbType is SQLITE; every other database type gets
        /// the MySQL text.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            if(IniFile.DbType == DbTypes.SQLITE) // sqlite
                return new ReportQuery { Sql = GetSqlLite() };

            return new ReportQuery { Sql = GetMySql() };
        }

        private string GetMySql()
        {
            // The placeholder becomes a CertificationNumber filter on the joined series when
            // TerminalAplicationSeriesCriteria is non-empty. Otherwise it is replaced with nothing
            // and every series counts.
            return @"SELECT cast(DocumentsHeaders.Terminal as char(11)) AS Terminal,
        XConfigTerminals.Description,
        sum( CASE
             WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) )
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2 ) )  )
            ELSE 0.000
        END )  AS Total,
        sum( CASE
             WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) )
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2 ) )  )
            ELSE 0.000
        END )  AS TotalCashier
   FROM DocumentsHeaders

    LEFT JOIN XConfigTerminals
           ON DocumentsHeaders.Terminal = XConfigTerminals.Id
    LEFT JOIN XConfigDocumentsTypes AS DocType
             ON DocType.Id = DocumentsHeaders.DocumentTypeId
   LEFT JOIN XConfigDocumentsSeries
             ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId
  WHERE
    (
  	(DATE(DocumentsHeaders.Closedate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.Closedate) <= DATE(@finalDate))
    AND
    (
		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)
	)

  )

    AND DocType.DocumentType = " + (int)_documentType + @" <<CERTIFICATIONNUMBER>>

  GROUP BY Terminal; ".Replace("<<CERTIFICATIONNUMBER>>", !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : string.Empty);
        }

        /// <summary>
        /// Same logic as the MySQL text. Adding 0.000000 to each rounded amount makes SQLite do
        /// real arithmetic, because an integer plus a real yields a real, so the sums come back as
        /// decimals even when the stored totals are whole numbers.
        /// </summary>
        private string GetSqlLite()
        {
            // The terminal table is aliased XCTerm here; the placeholder is handled exactly as in
            // the MySQL version.
            return @"SELECT cast(DocumentsHeaders.Terminal as char(11)) AS Terminal,
        XCTerm.Description as Description,
        sum( CASE
             WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )
             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )  )
             ELSE 0.00
        END )  AS Total,
        sum( CASE
             WHEN Doctype.CashierFlow = 1 THEN( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )
             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( ROUND( CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END, 2) + 0.000000 )  )
             ELSE 0.00
        END )  AS TotalCashier
   FROM DocumentsHeaders
        LEFT JOIN XConfigTerminals AS XCTerm
               ON DocumentsHeaders.Terminal = XCTerm.Id
        LEFT JOIN XConfigDocumentsTypes AS DocType
               ON DocType.Id = DocumentsHeaders.DocumentTypeId
        LEFT JOIN XConfigDocumentsSeries
               ON XConfigDocumentsSeries.Id = DocumentsHeaders.SerieId
  WHERE
    (
  	(DATE(DocumentsHeaders.CloseDate) >= DATE(@initialDate) AND DATE(DocumentsHeaders.CloseDate) <= DATE(@finalDate))
    AND
    (
		TIME(DocumentsHeaders.CloseDate) >= TIME(@initialTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@initialSecondTime)
		OR
		TIME(DocumentsHeaders.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsHeaders.CloseDate) <= TIME(@finalTime)
	)
  )

    AND DocType.DocumentType = " + (int)_documentType + @" <<CERTIFICATIONNUMBER>>
  GROUP BY Terminal; ".Replace("<<CERTIFICATIONNUMBER>>", !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : string.Empty);
        }
    }
}
