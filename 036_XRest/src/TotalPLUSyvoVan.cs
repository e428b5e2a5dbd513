/*
 * Builds a per-item sales report from document body lines. GetQuery wraps the SQL from GetSql,
 * which returns one row per line, with quantity and amounts signed by the document type's cashier
 * flow. GetTableValuesFromDataTable merges those lines into one grid row per item key, description
 * and tax rate, and sorts the result by zero-padded item key. Chart reads ValuesTable to draw one
 * bar per row's Total. The field names in _gridColumns must match the SQL aliases and the
 * aggregation code, because they name both the source columns and the output columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(5056)]
    public class TotalPLUSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Cast to int and placed in the SQL document-type filter.
        /// </summary>
        private EDocumentType _documentType;
        /// <summary>
        /// Column definitions that serve as the schema of the aggregated table: each Field becomes
        /// a column name and each DataType that column's type.
        /// </summary>
        private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();

        public TotalPLUSyvoVan()
        {
            // Keep ItemKeyId first: the aggregated table is sorted by _gridColumns[0].
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemKeyId", typeof(string), true, false) { Caption = Language.Translate(10312), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemDescription", typeof(string), true, false) { Caption = Language.Translate(70) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("GroupId", typeof(string), true, false) { Caption = Language.Translate(72), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("GroupDescription", typeof(string), true, false) { Caption = Language.Translate(103) });
            // This column holds the rate divided by 100, as set during aggregation (23 becomes
            // 0.23).
            _gridColumns.Add(new XDctrGridViewColumn.Settings("TaxValue", typeof(decimal), true, false) { Caption = Language.Translate(1053), Format = TaxFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Qnt", typeof(decimal), true, false) { Caption = Language.Translate(10323), Format = QuantityFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("TotalIncome", typeof(decimal), true, false) { Caption = Language.Translate(10390), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("TotalTaxes", typeof(decimal), true, false) { Caption = Language.Translate(10391), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10202), Format = TotalFormat });
        }
        public override string Name
        {
            get { return Language.Translate(5056); }
        }
        public override List<XDctrGridViewColumn.Settings> GridColumns
        {
            get { return _gridColumns; }
        }
        public override bool HasChart
        {
            get { return true; }
        }
        public override Image Chart
        {
            get
            {
                // Returns null when there is no values table or when building the chart throws.
                if (ValuesTable != null)
                {
                    try
                    {
                        int rowsLeng = ValuesTable.Rows.Count;
                        bool isMoney = false;                        
                        string[] keys = new string[rowsLeng];
                        double[] vals = new double[rowsLeng];
                        int cKay = 0;
                        foreach (DataRow row in ValuesTable.Rows)
                        {
                            // Bar labels are cut to their first 10 characters, so "Chocolate Cake"
                            // becomes "Chocolate ".
                            int stkeyLeng = row["ItemDescription"].ToString().Length > 10 ? 10 : row["ItemDescription"].ToString().Length;
                            keys[cKay] = row["ItemDescription"].ToString().Substring(0,stkeyLeng);

                            // Convert.ToInt32 rounds the decimal total to the nearest integer,
                            // with halves going to the even neighbour (12.7 becomes 13, 2.5
                            // becomes 2).
                            vals[cKay] = Convert.ToInt32(row["Total"]);

                            // A single total of 5000 or more switches the whole chart to
                            // thousands.
                            if (vals[cKay] >= 5000)
                                isMoney = true;

                            cKay++;
                        }

                        string keyValue = Language.Translate(72);
                        string val_String = Language.Translate(4090);

                        if (isMoney)
                        {
                            // With thousands on, 12500 is drawn as 12.5 and the axis caption gets
                            // the extra suffix.
                            val_String = Language.Translate(4090) + " (" + Language.Translate(10339) + ")";
                            for (int i = 0; i < vals.Length; i++)
                                vals[i] = vals[i] / 1000;
                        }

                        Color[] colors1 = { Color.FromArgb(100, 149, 237), Color.White, Color.FromArgb(100, 149, 237) };
                        Color[] colors2 = { Color.White, Color.CornflowerBlue };

                        return new XCChart().CreateBarChart(this.Name, false, keyValue, 0, val_String, 90, keys, vals, colors1, colors2, 8);
                    }
                    catch { }
                }
                return null;
            }
        }
        public override ReportQuery GetQuery()
        {
            // The SQL uses the named parameters @initialDate, @finalDate, @initialTime,
            // @initialSecondTime, @finalSecondTime and @finalTime, which are not set on this query
            // object.
            return new ReportQuery() { Sql = GetSql() };
        }
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            DataTable table = new DataTable();
            // Output columns follow _gridColumns, so editing that list changes the returned
            // schema.
            for (int i = 0; i < _gridColumns.Count; i++)
                table.Columns.Add(_gridColumns[i].Field, _gridColumns[i].DataType);

            // Index of item key, then description, then raw tax value, then output row. Source
            // lines that share all three are summed into one row.
            Dictionary<string, Dictionary<string, Dictionary<decimal, DataRow>>> indexsIds = new Dictionary<string, Dictionary<string, Dictionary<decimal, DataRow>>>();
            foreach (DataRow row in data.Rows)
            {
                string itemKeyId = row["ItemKeyId"].ToString();
                string itemDescr = row["ItemDescription"].ToString();
                // The unscaled tax value is the innermost key; it is divided by 100 only when
                // stored in the row.
                decimal taxValue = StringUtils.StringToDecimal(row["TaxValue"].ToString());

                if (!indexsIds.ContainsKey(itemKeyId))
                    indexsIds.Add(itemKeyId, new Dictionary<string, Dictionary<decimal, DataRow>>());

                if (!indexsIds[itemKeyId].ContainsKey(itemDescr))
                    indexsIds[itemKeyId].Add(itemDescr, new Dictionary<decimal, DataRow>());

                DataRow currRow;
                if (indexsIds[itemKeyId][itemDescr].ContainsKey(taxValue))
                    currRow = indexsIds[itemKeyId][itemDescr][taxValue];
                else
                {
                    currRow = table.NewRow();        
                    currRow["ItemKeyId"] = itemKeyId;
                    currRow["ItemDescription"] =itemDescr;
                    // Group id and description come from the first source line of each
                    // combination. Later lines with another group do not change them.
                    currRow["GroupId"] = row["GroupId"].ToString();
                    currRow["GroupDescription"] = row["GroupDescription"].ToString();
                    currRow["TaxValue"] = taxValue/100;
                    //Padando a soma com zeros
                    currRow["Qnt"] = 0m;
                    currRow["TotalIncome"] = 0m;
                    currRow["TotalTaxes"] = 0m;
                    currRow["Total"] = 0m;

                    indexsIds[itemKeyId][itemDescr].Add(taxValue, currRow);
                    table.Rows.Add(currRow);  
                }

                // Quantity is summed as it comes. Each money amount is rounded to 2 decimals away
                // from zero before it is added (1.005 becomes 1.01).
                currRow["Qnt"] = (decimal)currRow["Qnt"] + StringUtils.StringToDecimal(row["Qnt"]);
                currRow["TotalIncome"] = (decimal)currRow["TotalIncome"] + Math.Round(StringUtils.StringToDecimal(row["TotalIncome"]), 2, MidpointRounding.AwayFromZero);
                currRow["TotalTaxes"] = (decimal)currRow["TotalTaxes"] + Math.Round(StringUtils.StringToDecimal(row["TotalTaxes"]), 2, MidpointRounding.AwayFromZero);
                currRow["Total"] = (decimal)currRow["Total"] + Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, MidpointRounding.AwayFromZero);
            }

            // An input with no rows gives null, not an empty table.
            if (table.Rows.Count > 0)
            {
                // Keys are left-padded with zeros to 20 characters so numeric keys sort by value:
                // "9" sorts before "10".
                return table.AsEnumerable()
                    .OrderBy(x => x.Field<string>(_gridColumns[0].Field).PadLeft(20, '0'))
                    .CopyToDataTable();
            }

            return null;
        }
        //SQL
        private string GetSql()
        {
            // When a series criterion is configured, a certification-number condition is appended.
            // The configured text is inserted into the SQL as it is.
            string extraCriteria = !String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "";
            // Currency decimal places used by the SQL round calls.
            int dp = GlobalVars.GlobalCurrency.DecimalPlaces;

            // Gross line value: currency rate times (TotalAmount plus the line's share of the
            // payment-division discount, rounded to dp places).
            string netTotalToStr = String.Format(" (DocBody.CurrencyRate * (DocBody.TotalAmount + round(DocBody.Total * DocBody.PaymentDivisionDiscount / 100, {0}))) ", dp);
            // Same expression as netTotalToStr without the outer parentheses, used inside the tax
            // calculation.
            string valueToStr = String.Format("DocBody.CurrencyRate * (DocBody.TotalAmount + round(DocBody.Total * DocBody.PaymentDivisionDiscount / 100, {0}))", dp);
            // Like netTotalToStr but built on TotalNetAmount.
            string netTotalNoTaxToStr = String.Format(" (DocBody.CurrencyRate * (DocBody.TotalNetAmount + round(DocBody.Total * DocBody.PaymentDivisionDiscount / 100, {0}))) ", dp);

            // Cashier flow 1 keeps the sign, 2 negates it, and any other flow gives 0. Item key
            // '9000' is excluded. Close times must fall in one of two windows on dates in the
            // range. TotalTaxes is gross minus gross/(1+rate/100) rounded to dp: 123 at 23% gives
            // 123 − 100 = 23.
            string sqlsrc = @"SELECT
    DocBody.ItemKeyId AS ItemKeyId,
    DocBody.ItemDescription AS ItemDescription,
    IFNULL(IG.Id,9999) AS GroupId,
    IFNULL(IG.Description,'Desconhecido') AS GroupDescription,
    ( CASE 
        WHEN Doctype.CashierFlow = 1 THEN( DocBody.Quantity + 0.000000 )
        WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( DocBody.Quantity + 0.000000 )  )
        ELSE 0.000
    END )  AS Qnt,
    TaxValue,
    ( CASE 
        WHEN Doctype.CashierFlow = 1 THEN {0}
        WHEN Doctype.CashierFlow = 2 THEN -1 * {1}
        ELSE 0.000
    END )  AS TotalIncome,
    ( CASE 
        WHEN DocType.CashierFlow = 1 then  ({2}) - round({3} / (1 + (DocBody.taxvalue / 100.0)),{4})
        WHEN DocType.CashierFlow = 2 then -({5}) + round({6} / (1 + (DocBody.taxvalue / 100.0)),{7})
        ELSE 0.000
    END )  AS TotalTaxes,
    ( CASE 
        WHEN Doctype.CashierFlow = 1 THEN {8}
        WHEN Doctype.CashierFlow = 2 THEN -1 * {9}
        ELSE 0.000
    END )  AS Total
FROM DocumentsBodys AS DocBody
LEFT JOIN ItemsGroups AS IG
	    ON IG.Id = DocBody.ItemGroupId
LEFT JOIN XConfigDocumentsTypes AS DocType
       ON DocType.Id = DocBody.DocumentTypeId
LEFT JOIN XConfigDocumentsSeries
       ON XConfigDocumentsSeries.Id = DocBody.SerieId
 WHERE DocBody.ItemKeyId <> '9000' AND 
 (
 	(DATE(DocBody.Closedate) >= DATE(@initialDate) AND DATE(DocBody.Closedate) <= DATE(@finalDate))
 	AND 
 	(
 		TIME(DocBody.CloseDate) >= TIME(@initialTime) and TIME(DocBody.CloseDate) <= TIME(@initialSecondTime)
 		OR
 		TIME(DocBody.CloseDate) >= TIME(@finalSecondTime) and TIME(DocBody.CloseDate) <= TIME(@finalTime)
 	)
 ) and
 Doctype.DocumentType = {10} {11} ;";

            // TotalIncome gets the net-amount expression in {0}/{1}, the tax calculation gets the
            // gross expression in {2}/{3}/{5}/{6} with dp in {4}/{7}, and Total gets the
            // gross-with-parentheses expression in {8}/{9}.
            return String.Format(sqlsrc,
                netTotalNoTaxToStr, netTotalNoTaxToStr, valueToStr, valueToStr, dp, valueToStr, valueToStr, dp, netTotalToStr, netTotalToStr, (int)_documentType, extraCriteria);
        }
    }
}
