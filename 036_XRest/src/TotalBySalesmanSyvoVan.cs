/*
 * Builds a per-salesman sales report plus a bar chart of each salesman's total. GetQuery picks the
 * SQLite or the MySQL text, and both return one row per document line for the document type held
 * in _documentType. Both queries also apply the close-date range and two time-of-day windows. The
 * lines carry signed quantities and amounts, and GetTableValuesFromDataTable folds them into one
 * row per UserId. It rounds each amount to two decimals before adding it, then sorts the rows by
 * numeric-looking user id. The Chart property reads the resulting ValuesTable, so it only has data
 * after that table has been filled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
    [RalnoRa.Utils.ClassTranslation(5058)]
    public class TotalBySalesmanSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Cast to int and written straight into both queries as the DocType.DocumentType value to
        /// match.
        /// </summary>
        private EDocumentType _documentType;
        private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();

        public TotalBySalesmanSyvoVan()
        {
            _gridColumns.Add(new XDctrGridViewColumn.Settings("UserId", typeof(string), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(6006), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("UserName", typeof(string), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(10012) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Qnt", typeof(decimal), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(10323), Format = QuantityFormat });
            // The discount column caption depends on the terminal's UnlimitedNumberTables setting;
            // the values in the column do not change.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("TotalDiscounts", typeof(decimal), true, false) { Caption = IniFile.TerminalConfiguration.UnlimitedNumberTables ? RalnoRa.Utils.Localization.Language.Translate(15020) : RalnoRa.Utils.Localization.Language.Translate(10200), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("TotalWhitoutDiscounts", typeof(decimal), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(5057), Format = TotalFormat });
            // Formatted with a fixed "0.00" pattern instead of TotalFormat.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ServiceTaxValue", typeof(decimal), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(12256), Format = "0.00" });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("SubTotal", typeof(decimal), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(20332), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(decimal), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(10202), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("TotalCashier", typeof(decimal), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(38825), Format = TotalFormat });
        }

        public override string Name
        {
            get
            {
                return RalnoRa.Utils.Localization.Language.Translate(5058);
            }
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
                // Returns null when there is no table yet, and also when anything in the block
                // throws, because the empty catch falls through to the final return.
                if (ValuesTable != null)
                {
                    try
                    {
                        int value_count = ValuesTable.Rows.Count;
                        bool change_values = false;
                        String[] labels = new String[value_count];
                        double[] values = new double[value_count];

                        int row = 0;
                        foreach (DataRow dro in ValuesTable.Rows)
                        {
                            labels[row] = dro["UserName"].ToString();
                            // Charts the Total column, one bar per aggregated user row, labelled
                            // with UserName.
                            values[row] = StringUtils.StringToDouble(dro["Total"]);

                            // A single value of 5000 or more switches the whole chart to
                            // thousands.
                            if (values[row] >= 5000)
                                change_values = true;

                            row++;
                        }
                        string series = Language.Translate(1007);
                        string avis_axis = Language.Translate(10202) + " (" + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.Symbol + ")";
                        // When scaling, every value is divided by 1000 and the axis caption
                        // changes. For example, totals 12000 and 800 are drawn as 12 and 0.8.
                        if (change_values)
                        {
                            avis_axis = "Total (mill " + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.Symbol + ")";
                            for (int i = 0; i < values.Length; i++)
                                values[i] = values[i] / 1000;
                        }
                        Color[] colors1 = {
                        System.Drawing.Color.CornflowerBlue,
                        System.Drawing.Color.White,
                        System.Drawing.Color.CornflowerBlue};
                        Color[] colors2 = {
                        System.Drawing.Color.White,
                        System.Drawing.Color.CornflowerBlue};

                        return new XCChart().CreateBarChart(this.Name, false, series, 0, avis_axis, 90, labels, values, colors1, colors2, 8);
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
            // Chooses the query text by the configured database type; any type other than SQLite
            // gets the MySQL text.
            if (IniFile.DbType == RalnoRa.Utils.DbTypes.SQLITE)
                return new ReportQuery()
                {
                    Sql = GetSqlLite()
                };

            return new ReportQuery()
            {
                Sql = GetMySql()
            };
        }

        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            // The result table's schema is copied from _gridColumns, so every field assigned below
            // must also be one of those columns.
            DataTable result = new DataTable();
            for (int i = 0; i < _gridColumns.Count; i++)
                result.Columns.Add(_gridColumns[i].Field, _gridColumns[i].DataType);

            // Maps UserId text to its accumulated row, so each user gets exactly one row however
            // many document lines they have.
            Dictionary<string, DataRow> list = new Dictionary<string, DataRow>();
            foreach (DataRow dro in data.Rows)
            {
                // A line with no creation user reads as DBNull, whose ToString is empty, so all
                // such lines share the "" key.
                string key = dro["UserId"].ToString();
                DataRow row;
                if (list.ContainsKey(key))
                    row = list[key];
                else
                {
                    // New rows start every sum at 0m so that the (decimal) casts below always find
                    // a decimal.
                    row = result.NewRow();
                    row["UserId"] = key;
                    row["UserName"] = dro["UserName"].ToString();
                    row["Qnt"] = 0m;
                    row["TotalDiscounts"] = 0m;
                    row["TotalWhitoutDiscounts"] = 0m;
                    row["Total"] = 0m;
                    row["ServiceTaxValue"] = 0m;
                    row["SubTotal"] = 0m;
                    row["TotalCashier"] = 0m;

                    list.Add(key, row);
                    result.Rows.Add(row);
                }

                // Quantity is summed without rounding, while every monetary field is rounded per
                // line to 2 decimals, midpoint away from zero, before being added.
                row["Qnt"] = (decimal)row["Qnt"] + StringUtils.StringToDecimal(dro["Qnt"]);
                row["TotalDiscounts"] = (decimal)row["TotalDiscounts"] + Math.Round(StringUtils.StringToDecimal(dro["TotalDiscounts"]), 2, MidpointRounding.AwayFromZero);
                // Rebuilds the pre-discount amount as discount plus total for each line. For
                // example, TotalDiscounts 1.005 and Total 9.994 round to 1.01 and 9.99, which adds
                // 11.00.
                row["TotalWhitoutDiscounts"] = (decimal)row["TotalWhitoutDiscounts"] + Math.Round(StringUtils.StringToDecimal(dro["TotalDiscounts"]), 2, MidpointRounding.AwayFromZero) + Math.Round(StringUtils.StringToDecimal(dro["Total"]), 2, MidpointRounding.AwayFromZero);
                row["Total"] = (decimal)row["Total"] + Math.Round(StringUtils.StringToDecimal(dro["Total"]), 2, MidpointRounding.AwayFromZero);
                row["ServiceTaxValue"] = (decimal)row["ServiceTaxValue"] + Math.Round(StringUtils.StringToDecimal(dro["ServiceTaxValue"]), 2, MidpointRounding.AwayFromZero);
                row["SubTotal"] = (decimal)row["SubTotal"] + Math.Round(StringUtils.StringToDecimal(dro["SubTotal"]), 2, MidpointRounding.AwayFromZero);
                row["TotalCashier"] = (decimal)row["TotalCashier"] + Math.Round(StringUtils.StringToDecimal(dro["TotalCashier"]), 2, MidpointRounding.AwayFromZero);
            }

            // Pads the first column (UserId) to 20 characters with leading zeros so that numeric
            // ids sort numerically. "9" becomes "000…09" and so sorts before "10".
            if (result.Rows.Count > 0)
                return result.AsEnumerable().OrderBy(x => x.Field<string>(_gridColumns[0].Field).PadLeft(20, '0')).CopyToDataTable();

            // Returns null rather than an empty table when the input has no rows.
            return null;
        }

        /// <summary>
        /// CashierFlow 1 keeps a line's amounts positive and 2 negates them, so returns subtract;
        /// any other flow contributes 0. TotalAmount on 'CAS' invoice types goes only to
        /// TotalCashier, and on other types to SubTotal and to Total, which also adds the service
        /// tax. Lines must close inside the date range and inside either of the two time windows.
        /// </summary>
        private string GetMySql()
        {
            // Replace binds only to the last literal, which holds the placeholder. When
            // TerminalAplicationSeriesCriteria is non-empty it is appended unquoted as a
            // CertificationNumber condition; otherwise the placeholder is removed.
            return @"SELECT DocumentsBodys.CreationUserId AS UserId,         Users.Name AS UserName,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.Quantity )             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * (DocumentsBodys.Quantity ) )             ELSE 0.000        END )  AS Qnt,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.ServiceTaxValue )             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( DocumentsBodys.ServiceTaxValue ) )             ELSE 0.000        END )  AS ServiceTaxValue,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END)             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END ) )             ELSE 0.000        END )  AS SubTotal,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.TotalDiscounts )             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( DocumentsBodys.TotalDiscounts ) )             ELSE 0.000        END )  AS TotalDiscounts,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + DocumentsBodys.ServiceTaxValue )             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + DocumentsBodys.ServiceTaxValue ) )             ELSE 0.000        END )  AS Total,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END)             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) *( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END ) )             ELSE 0.000        END )  AS TotalCashier    FROM DocumentsBodys    LEFT JOIN Users         ON CreationUserId = Users.Id    LEFT JOIN XConfigDocumentsTypes AS DocType           ON DocType.Id = DocumentsBodys.DocumentTypeId   LEFT JOIN XConfigDocumentsSeries        ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId  WHERE   (  	(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate))  	AND   	(  		TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime)  		OR  		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime)  	)  )        AND DocType.DocumentType = "+ (int)_documentType + " <<CERTIFICATIONNUMBER>> ;".Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }

        /// <summary>
        /// Same filters and sign rules as GetMySql. It also selects the line's Id, Number, SerieId
        /// and DocumentTypeId, which the aggregation does not read.
        /// </summary>
        private string GetSqlLite()
        {
            // Adding 0.000000 to each operand makes SQLite compute real rather than integer
            // values, so the sums keep their fractional part.
            return @"SELECT DocumentsBodys.Id AS Id, 	   DocumentsBodys.Number AS Number, 	   DocumentsBodys.Serieid AS SerieId, 	   DocumentsBodys.DocumentTypeId AS DocumentTypeId, 	   DocumentsBodys.CreationUserId AS UserId,         Users.Name AS UserName,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.Quantity + 0.000000 )             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * (DocumentsBodys.Quantity + 0.000000 ) )             ELSE 0.000        END )  AS Qnt,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.ServiceTaxValue + 0.000000 )             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( DocumentsBodys.ServiceTaxValue + 0.000000 ) )             ELSE 0.000        END )  AS ServiceTaxValue,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END  + 0.000000 ))             ELSE 0.000        END )  AS SubTotal,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( DocumentsBodys.TotalDiscounts + 0.000000 )             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( DocumentsBodys.TotalDiscounts  + 0.000000) )             ELSE 0.000        END )  AS TotalDiscounts,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + DocumentsBodys.ServiceTaxValue + 0.000000)             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) * ( CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalAmount ELSE 0 END + DocumentsBodys.ServiceTaxValue + 0.000000) )             ELSE 0.000        END )  AS Total,         ( CASE              WHEN Doctype.CashierFlow = 1 THEN( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 )             WHEN Doctype.CashierFlow = 2 THEN( ( -1 ) *( CASE WHEN DocType.InvoiceType = 'CAS' THEN TotalAmount ELSE 0 END + 0.000000 ) )             ELSE 0.000        END )  AS TotalCashier    FROM DocumentsBodys    LEFT JOIN Users         ON CreationUserId = Users.Id    LEFT JOIN XConfigDocumentsTypes AS DocType           ON DocType.Id = DocumentsBodys.DocumentTypeId   LEFT JOIN XConfigDocumentsSeries        ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId  WHERE   (  	(DATE(DocumentsBodys.Closedate) >= DATE(@initialDate) AND DATE(DocumentsBodys.Closedate) <= DATE(@finalDate))  	AND   	(  		TIME(DocumentsBodys.CloseDate) >= TIME(@initialTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@initialSecondTime)  		OR  		TIME(DocumentsBodys.CloseDate) >= TIME(@finalSecondTime) and TIME(DocumentsBodys.CloseDate) <= TIME(@finalTime)  	)  )        AND DocType.DocumentType = " + (int)_documentType + " <<CERTIFICATIONNUMBER>>;".Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }
    }
}
