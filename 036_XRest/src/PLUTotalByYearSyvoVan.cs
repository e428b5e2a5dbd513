/*
 * Builds a quantity report per item and per month for one chosen year. GetQuery writes the Year
 * parameter into InitialDate and returns SQLite or MySQL text that sums quantities per item key
 * and month. GetTableValuesFromDataTable pivots those rows into one row per item, with twelve
 * month columns and a Total computed from them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(10345)]
    public class PLUTotalByYearSyvoVan :SyvoVanBase
    {
        /// <summary>
        /// Its integer value is spliced into both queries as the DocType.DocumentType filter.
        /// </summary>
        private readonly EDocumentType _documentType;

        /// <summary>
        /// Index 0 is the item key, 1 the description, 2 to 13 January to December, and 14 the
        /// Total; the table step relies on these positions.
        /// </summary>
        private readonly List<Settings> _gridColumns = new List<Settings>();

        private readonly ReportParameterList<int> _year;


        public PLUTotalByYearSyvoVan()
        {
            _gridColumns.Add(new Settings("ItemKeyId", typeof(string), true, false)
            {
                Caption = Language.Translate(10312),
                HorizontalAlignment = HAlignment.right
            });
            _gridColumns.Add(new Settings("ItemDescription", typeof(string), true, false) {Caption = Language.Translate(70), });
            _gridColumns.Add(new Settings("Jan", typeof(decimal), true, false) { Caption = Language.Translate(10323) +" em " + Language.Translate(10356), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Fev", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10357), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Mar", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10358), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Apr", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10359), Format = QuantityFormat });
            _gridColumns.Add(new Settings("May", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10360), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Jun", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10361), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Jul", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10362), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Aug", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10363), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Sep", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10364), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Oct", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10365), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Nov", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10366), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Dec", typeof(decimal), true, false) { Caption = Language.Translate(10323) + " em " + Language.Translate(10367), Format = QuantityFormat });
            _gridColumns.Add(new Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10202), Format = QuantityFormat });

            List<KeyValuePair<int, string>> yearsList = new List<KeyValuePair<int, string>>();
            // Offers years 1970 to 2098, since the upper bound is exclusive.
            for (int i = 1970; i < 2099; i++)
            {
                yearsList.Add(new KeyValuePair<int, string>(i, i.ToString()));
            }
            // ParamHolder ties this value to @year in the SQL text; the default comes from
            // InitialDate.
            _year = new ReportParameterList<int> { Name = "Year", Caption = Language.Translate(32985), ValueList = yearsList, Value = InitialDate.Year, ParamHolder = "@year" };

            ParameterGroups.Add(new ReportParameterGroup { Parameters = new List<ReportParameter> { _year} });


        }

        public override string Name => Language.Translate(10345);

        public override List<Settings> GridColumns => _gridColumns;

        public override bool ShowDateParameters => false;

        public override ReportQuery GetQuery()
        {
            // Only the year changes: month, hour and minute are kept, seconds become zero and the
            // day is clamped. 29 February 2024 moved to 2023 becomes the 28th.
            InitialDate = new DateTime(_year.Value, InitialDate.Month, Math.Min(InitialDate.Day, DateTime.DaysInMonth(_year.Value, InitialDate.Month)), InitialDate.Hour, InitialDate.Minute, 0);
            // SQLite gets the strftime-based query; any other database type gets the MySQL text.
            if (IniFile.DbType == DbTypes.SQLITE)
            {
                return new ReportQuery
                {
                    Sql = GetSqlLite()
                };
            }

            return new ReportQuery
            {
                Sql = GetMySql()
            };
        }

        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            var retTable = new DataTable();
            // All 15 columns are always added, since every year has twelve months.
            foreach (var column in _gridColumns){
                retTable.Columns.Add(column.Field, column.DataType);
            }

            if (data != null)
            {
                // Maps each item key to its description and a quantity per month, which stays zero
                // where no row came back.
                Dictionary<string, Tuple<string, decimal[]>> values =
                    new Dictionary<string, Tuple<string, decimal[]>>();

                foreach (DataRow row in data.Rows)
                {
                    string key = row["ItemKeyId"].ToString();
                    if (!values.ContainsKey(key))
                    {
                        // The description is taken from the first row seen for that key.
                        values.Add(key, new Tuple<string, decimal[]>(row["ItemDescription"].ToString(), new decimal[12]));
                    }
                    // Month 3, or the text '03' from SQLite, lands in slot 2. Because the query
                    // groups by item key and month, each slot is written once.
                    values[key].Item2[Convert.ToInt32(row["Month"]) - 1] = row["Total"].ToString().StringToDecimal();
                }

                foreach (KeyValuePair<string, Tuple<string, decimal[]>> value in values)
                {
                    decimal total = 0;
                    DataRow row = retTable.NewRow();
                    row[_gridColumns[0].Field] = value.Key;
                    row[_gridColumns[1].Field] = value.Value.Item1;

                    // Total sums the twelve month values here rather than coming from the query.
                    for (int i = 0; i < 12; i++)
                    {
                        total += value.Value.Item2[i];
                        row[_gridColumns[i + 2].Field] = value.Value.Item2[i];
                    }
                    row[_gridColumns[14].Field] = total;

                    retTable.Rows.Add(row);
                }
            }
            return retTable;
        }

        private string GetMySql()
        {
            // Groups by item key and month; StockFlow 2 adds the quantity, 1 subtracts it, and
            // other values add zero. The <<CERTIFICATIONNUMBER>> marker becomes an extra series
            // condition only when the terminal criterion is non-empty.
            return (
                    @"Select 
      ifnull(YEAR(CloseDate),0) as Year,
      ifnull(MONTH(CloseDate),0) as Month,
      ifnull(DAY(CloseDate),0) as Day,
      ItemKeyId as ItemKeyId,
      ItemDescription as ItemDescription,
      SUM( CASE
          WHEN Doctype.StockFlow = 2 THEN( DocumentsBodys.Quantity )
          WHEN Doctype.StockFlow = 1 THEN( ( -1 )  *( DocumentsBodys.Quantity )  )
          ELSE 0.00
      END )  AS Total
  from DocumentsBodys
 LEFT JOIN XConfigDocumentsTypes AS DocType
         ON DocType.Id = DocumentsBodys.DocumentTypeId
 LEFT JOIN XConfigDocumentsSeries 
         ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId 
  WHERE YEAR(DocumentsBodys.CloseDate) = @year and DocType.DocumentType = " + ((int)_documentType).ToString() + @" <<CERTIFICATIONNUMBER>> 
 GROUP BY ItemKeyId, MONTH(CloseDate)
 ORDER BY " + DbUtil.GetSQLOrderBy("ItemKeyId") + "; ").
                    Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }

        private string GetSqlLite()
        {
            // Signs by CashierFlow instead, with 1 adding and 2 subtracting, and adding 0.000000
            // keeps the sum a real number. Month comes back as two-digit text, which the table
            // step converts to an integer.
            return (
                    @"SELECT strftime( '%Y', DocumentsBodys.CloseDate ) AS Year,
        strftime( '%m', DocumentsBodys.CloseDate ) AS Month,
        strftime( '%d', DocumentsBodys.CloseDate ) AS Day,
        DocumentsBodys.ItemKeyId AS ItemKeyId,
        DocumentsBodys.ItemDescription AS ItemDescription,
        sum( CASE
            WHEN Doctype.CashierFlow = 1 THEN( Quantity + 0.000000 )
            WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( Quantity + 0.000000 )  ) 
             ELSE 0.000000
       END )  AS Total  
  FROM DocumentsBodys
       LEFT JOIN XConfigDocumentsTypes AS DocType
              ON DocType.Id = DocumentTypeId
LEFT JOIN XConfigDocumentsSeries
          ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId
 WHERE cast(strftime( '%Y', DocumentsBodys.CloseDate ) as integer) = @year 
 AND DocType.DocumentType = " + ((int)_documentType).ToString() + @" <<CERTIFICATIONNUMBER>> 
 GROUP BY DocumentsBodys.ItemKeyId, strftime( '%m', DocumentsBodys.CloseDate )
 ORDER BY " + DbUtil.GetSQLOrderBy("DocumentsBodys.ItemKeyId") + "; ").
                    Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }
    }
}
