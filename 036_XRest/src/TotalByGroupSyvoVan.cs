/*
 * Reports sales per item group from document body lines: quantity, discounts, totals and
 * 'CAS'-type totals, plus a bar chart of totals. GetSql returns one row per body line, already
 * signed by CashierFlow and converted by CurrencyRate. GetTableValuesFromDataTable sums those rows
 * per GroupId into a new table built from _gridColumns and sorts it by id. Chart reads
 * GroupDescription and Total from the inherited ValuesTable. The same SQL serves both database
 * types, with a SQLite-only suffix on quantities, and filters by date, time windows, document type
 * and optional certification number.
 */
namespace XRest
{
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Linq;

    using RalnoRa.GC.Reports;
    using RalnoRa.GC.Reports.Model;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    [ClassTranslation(10350)]
    public class TotalByGroupSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Cast to int and written directly into the DocType.DocumentType filter in GetSql.
        /// </summary>
        private RalnoRa.Entities.EDocumentType _documentType;
        /// <summary>
        /// Order matters: GetTableValuesFromDataTable writes values by index 0 to 6, so reordering
        /// these entries moves values into other columns.
        /// </summary>
        private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();

        public TotalByGroupSyvoVan()
        {
            // GroupId is a string column, so ids would sort as text; the zero-padding in
            // GetTableValuesFromDataTable makes numeric ids sort by value.
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("GroupId", typeof(string), true, false) { Caption = "ID", HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("GroupDescription", typeof(string), true, false) { Caption = Language.Translate(70) });
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("Qnt", typeof(decimal), true, false) { Caption = Language.Translate(10323), Format = QuantityFormat });
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("TotalDiscounts", typeof(decimal), true, false) { Caption = Language.Translate(10200), Format = TotalFormat });
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("TotalWhitoutDiscounts", typeof(decimal), true, false) { Caption = Language.Translate(43212), Format = TotalFormat });
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10202), Format = TotalFormat });
            this._gridColumns.Add(new XDctrGridViewColumn.Settings("TotalCashier", typeof(decimal), true, false) { Caption = Language.Translate(38825), Format = TotalFormat });
        }

        public override string Name
        {
            get
            {
                return Language.Translate(10350);
            }
        }

        public override List<XDctrGridViewColumn.Settings> GridColumns
        {
            get
            {
                return this._gridColumns;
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
                // A null ValuesTable, or any exception while building the chart, results in null.
                if (this.ValuesTable != null)
                {
                    try
                    {
                        int valuesCount = this.ValuesTable.Rows.Count;
                        string[] category = new string[valuesCount];
                        double[] values = new double[valuesCount];
                        bool printWithMilChartScale = false;

                        int i = 0;
                        foreach (DataRow row in this.ValuesTable.Rows)
                        {
                            // Labels are cut to the first 10 characters, so "Vegetables and fruit"
                            // shows as "Vegetables"; shorter descriptions stay whole.
                            int length = row["GroupDescription"].ToString().Length > 10 ? 10 : row["GroupDescription"].ToString().Length;
                            category[i] = row["GroupDescription"].ToString().Substring(0, length);
                            values[i] = StringUtils.StringToDouble(row["Total"]);
                            // The threshold here is 5000. If any group reaches it, every value is
                            // divided by 1000 and the axis title gets a translated suffix, so 4200
                            // and 6100 plot as 4.2 and 6.1.
                            if (values[i] >= 5000)
                            {
                                printWithMilChartScale = true;
                            }

                            ++i;
                        }

                        string categoryTitle = Language.Translate(72);
                        string valueTitle = Language.Translate(4090);

                        if (printWithMilChartScale)
                        {
                            valueTitle = Language.Translate(4090) + " (" + Language.Translate(10339) + ")";
                            for (int j = 0; j < values.Length; j++)
                            {
                                values[j] = values[j] / 1000;
                            }
                        }

                        Color[] barColors = { Color.CornflowerBlue, Color.White, Color.CornflowerBlue };
                        Color[] valueColors = { Color.White, Color.CornflowerBlue };

                        return new XCChart().CreateBarChart(this.Name, false, categoryTitle, 90f, valueTitle, 90f, category, values, barColors, valueColors, 8);
                    }
                    catch
                    {
                    }
                }

                return null;
            }
        }

        public override ReportQuery GetQuery()
        {
            // One statement serves every database type, because GetSql adjusts its own text for
            // SQLite.
            return new ReportQuery { Sql = this.GetSql() };
        }

        /// <summary>
        /// Input rows are body lines from GetSql; the output has one row per distinct GroupId,
        /// keeping the description from the first line seen for that id. Discounts, total and
        /// cashier total are rounded to 2 places away from zero per line before summing, so 2.345
        /// becomes 2.35. Quantity is summed unrounded.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            Dictionary<string, string> itemGroups = new Dictionary<string, string>();
            Dictionary<string, decimal> groupQuantity = new Dictionary<string, decimal>();
            Dictionary<string, decimal> groupDiscounts = new Dictionary<string, decimal>();
            Dictionary<string, decimal> groupTotal = new Dictionary<string, decimal>();
            Dictionary<string, decimal> groupTotalWithoutTaxes = new Dictionary<string, decimal>();
            Dictionary<string, decimal> groupTotalCashier = new Dictionary<string, decimal>();
            foreach (DataRow row in data.Rows)
            {
                string groupId = row["GroupId"].ToString();
                decimal qnt = StringUtils.StringToDecimal(row["Qnt"]);
                decimal totalDiscounts = System.Math.Round(StringUtils.StringToDecimal(row["TotalDiscounts"]), 2, System.MidpointRounding.AwayFromZero);
                decimal total = System.Math.Round(StringUtils.StringToDecimal(row["Total"]), 2, System.MidpointRounding.AwayFromZero);
                decimal totalCashier = System.Math.Round(StringUtils.StringToDecimal(row["TotalCashier"]), 2, System.MidpointRounding.AwayFromZero);

                if (!itemGroups.ContainsKey(groupId))
                {
                    itemGroups.Add(groupId, row["GroupDescription"].ToString());
                    groupQuantity.Add(groupId, qnt);
                    groupDiscounts.Add(groupId, totalDiscounts);
                    // TotalWhitoutDiscounts (column 4) accumulates discount plus total, while
                    // Total (column 5) accumulates total alone. A line with discount 1.00 and
                    // total 9.00 adds 10.00 to the first and 9.00 to the second.
                    groupTotal.Add(groupId, totalDiscounts + total);
                    groupTotalWithoutTaxes.Add(groupId, total);
                    groupTotalCashier.Add(groupId, totalCashier);
                }
                else
                {
                    groupQuantity[groupId] += qnt;
                    groupDiscounts[groupId] += totalDiscounts;
                    groupTotal[groupId] += (totalDiscounts + total);
                    groupTotalWithoutTaxes[groupId] += total;
                    groupTotalCashier[groupId] += totalCashier;
                }
            }

            DataTable table = new DataTable();

            // Field names and types come from _gridColumns, so GroupId and GroupDescription are
            // strings and the other columns are decimals.
            for (int j = 0; j < this._gridColumns.Count; j++)
            {
                table.Columns.Add(this._gridColumns[j].Field, this._gridColumns[j].DataType);
            }

            foreach (KeyValuePair<string, string> kvp in itemGroups)
            {
                DataRow row = table.NewRow();
                row[this._gridColumns[0].Field] = kvp.Key;
                row[this._gridColumns[1].Field] = kvp.Value;
                row[this._gridColumns[2].Field] = groupQuantity[kvp.Key];
                row[this._gridColumns[3].Field] = groupDiscounts[kvp.Key];
                row[this._gridColumns[4].Field] = groupTotal[kvp.Key];
                row[this._gridColumns[5].Field] = groupTotalWithoutTaxes[kvp.Key];
                row[this._gridColumns[6].Field] = groupTotalCashier[kvp.Key];
                table.Rows.Add(row);
            }

            // Ids are left-padded with zeros to 20 characters before comparison, so "9" sorts
            // before "10". CopyToDataTable throws on an empty sequence, so an empty result returns
            // null instead.
            if (table.Rows.Count > 0)
            {
                return (from x in table.AsEnumerable()
                        orderby x.Field<string>(this._gridColumns[0].Field).PadLeft(20, '0')
                        select x).CopyToDataTable();
            }

            return null;
        }

        private string GetSql()
        {
            string dateColumn = string.Empty;

            // Under SQLite, " + 0.000000 " is appended to each quantity expression so the result
            // is a real value; other databases get an empty string.
            if (IniFile.DbType == DbTypes.SQLITE)
            {
                dateColumn = " + 0.000000 ";
            }

            // A non-empty series criteria is appended unquoted as a CertificationNumber condition;
            // otherwise nothing is added.
            string terminalCertificationNumberCriteria = !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria)
                ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria
                : "";

            // Rounding inside the SQL uses the global currency's decimal places, not a fixed 2.
            int currencyDecimalPlaces = GlobalVars.GlobalCurrency.DecimalPlaces;
            // Non-'CAS' lines compute rate × (TotalAmount + Total × PaymentDivisionDiscount / 100,
            // rounded). For example, rate 1, TotalAmount 9.00, Total 10, PaymentDivisionDiscount
            // 10 and 2 places give 9.00 + 1.00 = 10.00. totalCashier does the same only for 'CAS'
            // lines, and each expression is 0 for the other type.
            string total = $" (db.CurrencyRate * (CASE WHEN DocType.InvoiceType <> 'CAS' THEN db.TotalAmount ELSE 0 END + round(CASE WHEN DocType.InvoiceType <> 'CAS' THEN db.Total ELSE 0 END * db.PaymentDivisionDiscount / 100, {currencyDecimalPlaces}))) ";
            string totalCashier = $" (db.CurrencyRate * (CASE WHEN DocType.InvoiceType = 'CAS' THEN db.TotalAmount ELSE 0 END + round(CASE WHEN DocType.InvoiceType = 'CAS' THEN db.Total ELSE 0 END * db.PaymentDivisionDiscount / 100, {currencyDecimalPlaces}))) ";

            // With tax-included prices this is rate × RetailPrice × quantity minus rate ×
            // TotalAmount, so rate 1, price 5, quantity 2 and TotalAmount 9 give 1.00. Otherwise
            // rate × NetPrice × quantity plus TotalTaxAmount replaces the first term.
            string totalTaxAmount = $@"CASE
    WHEN dh.HasTaxIncludedPrices = 1 THEN
        Round((db.CurrencyRate * db.RetailPrice * db.quantity) - (db.CurrencyRate * db.TotalAmount), {currencyDecimalPlaces})
    ELSE
        Round((db.CurrencyRate * db.NetPrice * db.quantity) + db.TotalTaxAmount - (db.CurrencyRate * db.TotalAmount), {currencyDecimalPlaces})
END";

            string discountPercentage = "db.Total * db.PaymentDivisionDiscount / 100";

            // Used as the description when the LEFT JOIN finds no ItemsGroups row. Single quotes
            // are doubled so the text stays a valid SQL literal, and a null translation becomes an
            // empty string.
            string noGroupDescription = (Language.Translate(12333) ?? string.Empty).Replace("'", "''");

            // CashierFlow 1 keeps quantity and amounts positive, 2 negates them, and anything else
            // gives 0. TotalDiscounts is 0 for 'CAS' lines and for lines whose DiscountValue
            // equals a positive PaymentDivisionDiscount. Otherwise it is totalTaxAmount, minus the
            // rounded payment-division share when that percentage is positive. Lines with
            // ItemKeyId '9000' are excluded, and lines with negative SortLevel are kept only when
            // ItemType is 6. Date and time windows apply to db.CloseDate.
            return $"SELECT db.Id,\r\n" +
                "    db.Number,\r\n" +
                "    db.SerieId,\r\n" +
                "    db.DocumentTypeId,\r\n" +
                "    db.ItemGroupId AS GroupId,\r\n" +
                $"    IFNULL( IG.Description,'{noGroupDescription}' ) AS GroupDescription,\r\n" +
                "    ( CASE \r\n" +
                "        WHEN Doctype.CashierFlow = 1 THEN( db.Quantity " + dateColumn + ")\r\n" +
                "        WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) " +
                " *( db.Quantity " + dateColumn + ") " +
                " ) \r\n" +
                "        ELSE 0.000\r\n" +
                "    END )  AS Qnt,\r\n" +
                "    ( CASE\r\n" +
                "        when DocType.InvoiceType = 'CAS' THEN 0\r\n" +
                "        when db.DiscountValue = db.PaymentDivisionDiscount and db.DiscountValue > 0 then 0\r\n" +
                $"        when DocType.CashierFlow = 1 and db.PaymentDivisionDiscount > 0 then round({totalTaxAmount} - round({discountPercentage}, {currencyDecimalPlaces}), {currencyDecimalPlaces})\r\n" +
                $"        when DocType.CashierFlow = 1 and db.PaymentDivisionDiscount <= 0 then {totalTaxAmount}\r\n" +
                $"        when DocType.CashierFlow = 2 and db.PaymentDivisionDiscount > 0 then -round({totalTaxAmount} - round({discountPercentage}, {currencyDecimalPlaces}), {currencyDecimalPlaces})\r\n" +
                $"        when DocType.CashierFlow = 2 and db.PaymentDivisionDiscount <= 0 then - {totalTaxAmount}\r\n" +
                "        else 0.000\r\n" +
                "    END )  AS TotalDiscounts,\r\n" +
                "    ( CASE \r\n" +
                $"        WHEN Doctype.CashierFlow = 1 THEN {total}\r\n" +
                $"        WHEN Doctype.CashierFlow = 2 THEN  -1 * {total}\r\n" +
                "        ELSE 0.000\r\n" +
                "    END )  AS Total,\r\n" +
                "    ( CASE \r\n" +
                $"        WHEN Doctype.CashierFlow = 1 THEN {totalCashier}\r\n" +
                $"        WHEN Doctype.CashierFlow = 2 THEN  -1 * {totalCashier}\r\n" +
                "        ELSE 0.000\r\n" +
                "    END )  AS TotalCashier\r\n" +
                "FROM DocumentsBodys AS db\r\n" +
                "LEFT JOIN documentsheaders as dh ON dh.Guid = db.DocumentGuid\r\n" +
                "LEFT JOIN ItemsGroups AS IG\r\n" +
                "    ON db.ItemGroupId = IG.Id\r\n" +
                "LEFT JOIN XConfigDocumentsTypes AS DocType\r\n" +
                "    ON DocType.Id = db.DocumentTypeId\r\n" +
                "LEFT JOIN XConfigDocumentsSeries   \r\n" +
                "    ON XConfigDocumentsSeries.Id = db.SerieId\r\n" +
                "WHERE db.ItemKeyId <> '9000' AND \r\n" +
                "(\r\n" +
                "    (DATE(db.Closedate) >= DATE(@initialDate) AND DATE(db.Closedate) <= DATE(@finalDate))\r\n" +
                "AND \r\n" +
                "(\r\n" +
                "    TIME(db.CloseDate) >= TIME(@initialTime) and TIME(db.CloseDate) <= TIME(@initialSecondTime)\r\n" +
                "    OR\r\n" +
                "    TIME(db.CloseDate) >= TIME(@finalSecondTime) and TIME(db.CloseDate) <= TIME(@finalTime)\r\n" +
                ")\r\n" +
                ")\r\n" +
                "AND\r\n" +
                "( \r\n" +
                "    (db.SortLevel < 0 AND db.ItemType = 6)\r\n" +
                "    OR\r\n" +
                "    (db.SortLevel >= 0)\r\n" +
                ")\r\n" +
                $" AND DocType.DocumentType = {(int)this._documentType} {terminalCertificationNumberCriteria};";
        }
    }
}
