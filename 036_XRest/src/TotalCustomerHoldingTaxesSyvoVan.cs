/*
 * Reports holding taxes withheld per customer and holding-tax rate, with a bar chart of the
 * results. GetQuery chooses an SQLite or MySQL statement from the configured database type. Both
 * statements sum TotalHoldingTaxes from closed documents, signed by the document type's
 * CashierFlow, for documents with a positive HoldingTaxValue. They group by customer key and rate
 * and apply the same date, time-window and certification-number filters as the other totals
 * reports. Chart reads the filled ValuesTable by column name and plots one bar per result row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.GC.Reports.Model;
using System.Linq;
using RalnoRa.Entities;

//new field added - xconfigdocumentsseries - CertificationNumber
namespace XRest
{
    [ClassTranslation(401)]
    public class TotalCustomerHoldingTaxesSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Cast to int and concatenated into both queries as the DocType.DocumentType filter.
        /// </summary>
        private EDocumentType _documentType;
        /// <summary>
        /// Names match the query aliases EntityKeyId, EntityDescription, HoldingTaxValue and
        /// TotalHoldingTaxes.
        /// </summary>
        private List<Settings> _gridColumns = new List<Settings>();
        public TotalCustomerHoldingTaxesSyvoVan()
        {
            _gridColumns.Add(new Settings("EntityKeyId", typeof(string), true, false) { Caption = Language.Translate(6006) });
            _gridColumns.Add(new Settings("EntityDescription", typeof(string), true, false) { Caption = Language.Translate(10012) });
            // The rate column is shown through TaxSymbolFormat; the summed total uses TotalFormat.
            _gridColumns.Add(new Settings("HoldingTaxValue", typeof(decimal), true, false) { Caption = Language.Translate(10201), Format = TaxSymbolFormat });
            _gridColumns.Add(new Settings("TotalHoldingTaxes", typeof(decimal), true, false) { Caption = Language.Translate(401), Format = TotalFormat });
        }

        public override string Name
        {
            get
            {
                return Language.Translate(401);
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
                // Without a ValuesTable the getter returns null and no chart is drawn.
                if (ValuesTable != null)
                {
                    // Any exception, including a failed conversion below, is swallowed by the
                    // empty catch, and the getter returns null.
                    try
                    {
                        int valuesCount = ValuesTable.Rows.Count;
                        bool isTotalInThousands = false;
                        string[] labels = new string[valuesCount];
                        double[] values = new double[valuesCount];

                        int i = 0;
                        foreach (DataRow row in ValuesTable.Rows)
                        {
                            // Reads by column name, unlike the per-terminal report. A customer
                            // with two different rates yields two rows, and so two bars with the
                            // same label.
                            labels[i] = row["EntityDescription"].ToString();
                            // Convert.ToInt32 rounds to the nearest whole number, with halves
                            // going to the even neighbour, before storing as double; 12.6 plots as
                            // 13. A total outside the Int32 range throws, and the chart becomes
                            // null.
                            values[i] = Convert.ToInt32(row["TotalHoldingTaxes"]);
                            // One total of 5000 or more scales every bar by 1/1000; for example,
                            // 6000 and 800 plot as 6 and 0.8.
                            if (values[i] >= 5000d)
                                isTotalInThousands = true;
                            i++;
                        }

                        String xLabel = Language.Translate(10012);
                        String yLabel = Language.Translate(401);

                        if (isTotalInThousands)
                        {
                            // In scaled mode the y label is the translated title followed by a
                            // translated unit in parentheses.
                            yLabel = Language.Translate(401) + " (" + Language.Translate(10339) + ")";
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
        /// SQLite gets its own text; every other DbType uses the MySQL statement.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            if(IniFile.DbType == DbTypes.SQLITE) // sqlite
                return new ReportQuery { Sql = GetSqlLite() };

            return new ReportQuery { Sql = GetMySql() };
        }

        /// <summary>
        /// Each document's TotalHoldingTaxes is added when CashierFlow is 1, subtracted when it is
        /// 2, or counted as 0 otherwise. For example, a flow-1 document withholding 30 and a flow-2
        /// document withholding 10 for the same customer and rate give 20. Documents with a
        /// HoldingTaxValue of 0 or less are skipped. The placeholder becomes a CertificationNumber
        /// filter when TerminalAplicationSeriesCriteria is non-empty, or is removed otherwise.
        /// </summary>
        private string GetMySql()
        {
            return @"Select 
    EntityKeyId,
    EntityDescription, 
	HoldingTaxValue, 
	SUM( CASE  
		 WHEN Doctype.CashierFlow = 1 THEN( DocumentsHeaders.TotalHoldingTaxes ) 
		 WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DocumentsHeaders.TotalHoldingTaxes )  ) 
		 ELSE 0.000 
	END )  AS TotalHoldingTaxes
from DocumentsHeaders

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
    AND HoldingTaxValue > 0
GROUP BY EntityKeyId, HoldingTaxValue; ".Replace("<<CERTIFICATIONNUMBER>>", !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : string.Empty);
        }

        /// <summary>
        /// Same filters and grouping as the MySQL text, with columns qualified by DocumentsHeaders.
        /// Adding 0.000000 to the rate and to each tax amount makes SQLite return real values
        /// rather than integers.
        /// </summary>
        private string GetSqlLite()
        {
            return @"SELECT DocumentsHeaders.EntityKeyId,
        DocumentsHeaders.EntityDescription,
        DocumentsHeaders.HoldingTaxValue + 0.000000 as HoldingTaxValue,
        SUM( CASE
             WHEN Doctype.CashierFlow = 1 THEN( DocumentsHeaders.TotalHoldingTaxes + 0.000000 )
             WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DocumentsHeaders.TotalHoldingTaxes + 0.000000 )  )
             ELSE 0.000
        END )  AS TotalHoldingTaxes
   FROM DocumentsHeaders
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
    AND DocumentsHeaders.HoldingTaxValue > 0 
  GROUP BY DocumentsHeaders.EntityKeyId,
           DocumentsHeaders.HoldingTaxValue; ".Replace("<<CERTIFICATIONNUMBER>>", !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : string.Empty);
        }
    }
}
