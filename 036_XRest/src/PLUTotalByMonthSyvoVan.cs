/*
 * Builds a quantity report per item and per day for one chosen month and year. GetQuery first
 * writes the Year and Month parameters into InitialDate, then returns SQLite or MySQL text that
 * sums quantities per item key and day. GetTableValuesFromDataTable pivots those rows into one row
 * per item, with a column for each day of that month plus a Total, and stores the month's last day
 * in _tmpDate. GetLayoutValuesFromDataTable reads that pivoted shape and _tmpDate, so it depends
 * on the table step having run first. It turns each item back into one row for every day with a
 * positive quantity.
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
    [ClassTranslation(10344)]
    public class PLUTotalByMonthSyvoVan :SyvoVanBase
    {
        /// <summary>
        /// Last day of the reported month. GetTableValuesFromDataTable sets it and the layout step
        /// reads it; until it is set it holds default(DateTime), whose Day is 1.
        /// </summary>
        private DateTime _tmpDate;

        /// <summary>
        /// Its integer value is spliced into both queries as the DocType.DocumentType filter.
        /// </summary>
        private readonly EDocumentType _documentType;

        /// <summary>
        /// Fixed layout of 34 columns: index 0 is the item key, 1 the description, 2 to 32 days 1
        /// to 31, and 33 the Total. The table and layout steps address columns by these indexes.
        /// </summary>
        private readonly List<Settings> _gridColumns = new List<Settings>();

        private readonly ReportParameterList<int> _year;
        private readonly ReportParameterList<int> _month;


        public PLUTotalByMonthSyvoVan()
        {
            _gridColumns.Add(new Settings("ItemKeyId", typeof(string), true, false)
            {
                Caption = Language.Translate(10312),
                HorizontalAlignment = HAlignment.right
            });
            _gridColumns.Add(new Settings("ItemDescription", typeof(string), true, false) {Caption = Language.Translate(70), });
            // Always creates 31 day columns so any month fits; the table step copies only as many
            // as the month has days.
            for (int i = 1; i < 32; i++)
            {
                _gridColumns.Add(new Settings(i.ToString(), typeof(decimal), true, false) { Caption = Language.Translate(10322) + " " + i.ToString(), Format = QuantityFormat });
            }
            _gridColumns.Add(new Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10202), Format = QuantityFormat });

            List<KeyValuePair<int, string>> yearsList = new List<KeyValuePair<int, string>>();
            // Offers years 1970 to 2098, since the upper bound is exclusive; the default is
            // InitialDate's year.
            for (int i = 1970; i < 2099; i++)
            {
                yearsList.Add(new KeyValuePair<int, string>(i, i.ToString()));
            }
            _year = new ReportParameterList<int> { Name = "Year", Caption = Language.Translate(32985), ValueList = yearsList, Value = InitialDate.Year, ParamHolder = "@year" };


            List<KeyValuePair<int, string>> monthsList = new List<KeyValuePair<int, string>>();
            for (int i = 1; i <= 12; i++)
            {
                monthsList.Add(new KeyValuePair<int, string>(i, i.ToString()));
            }
            _month = new ReportParameterList<int>() { Name = "Month", Caption = Language.Translate(33034), ValueList = monthsList, Value = InitialDate.Month, ParamHolder = "@month" };


            // Year and month share one parameter group.
            ParameterGroups.Add(new ReportParameterGroup { Parameters = new List<ReportParameter> { _year, _month} });


        }

        public override string Name => Language.Translate(10344);
        public override bool VerifyColumns => true;

        public override List<Settings> GridColumns => _gridColumns;

        /// <summary>
        /// The period is not taken from a date range here; GetQuery derives it from the Year and
        /// Month values.
        /// </summary>
        public override bool ShowDateParameters => false;

        public override ReportQuery GetQuery()
        {
            // Moves InitialDate into the chosen year and month, clamps the day to the month's
            // length and sets seconds to zero. A day of 31 with April selected becomes the 30th.
            // The table step later derives the month's last day from this value.
            InitialDate = new DateTime(_year.Value, _month.Value, Math.Min(InitialDate.Day, DateTime.DaysInMonth(_year.Value, _month.Value)), InitialDate.Hour, InitialDate.Minute, 0);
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
            // The first of the month plus one month minus one day gives the last day: any date in
            // February 2024 yields 2024-02-29, so Day is 29.
            _tmpDate = new DateTime(InitialDate.Year, InitialDate.Month, 1).AddMonths(1).AddDays(-1);
            var retTable = new DataTable();
            // Copies the key, the description and the first Day day columns. For a 29-day month
            // that is indexes 0 through 30.
            for (int i = 0; i < _tmpDate.Day + 2;i++){
                retTable.Columns.Add(_gridColumns[i].Field, _gridColumns[i].DataType);
            }

            // Total is added by its fixed index 33, so it follows the last used day column
            // whatever the month length.
            retTable.Columns.Add(_gridColumns[33].Field, _gridColumns[33].DataType);

            if (data != null)
            {
                // Maps each item key to its description and a quantity per day, which stays zero
                // where the query returned no row for that day.
                Dictionary<string, Tuple<string, decimal[]>> values =
                    new Dictionary<string, Tuple<string, decimal[]>>();

                foreach (DataRow row in data.Rows)
                {
                    string key = row["ItemKeyId"].ToString();
                    if (!values.ContainsKey(key))
                    {
                        // The description comes from the first row seen for the key; the array
                        // length equals the number of days in the month.
                        values.Add(key, new Tuple<string, decimal[]>(row["ItemDescription"].ToString(), new decimal[_tmpDate.Day]));
                    }

                    // Day 7, or the text '07' from SQLite, lands in slot 6. Because the query
                    // groups by day and item key, each slot is written once.
                    values[key].Item2[Convert.ToInt32(row["Day"]) - 1] = row["Total"].ToString().StringToDecimal();
                }

                foreach (KeyValuePair<string, Tuple<string, decimal[]>> value in values)
                {
                    decimal total = 0;
                    DataRow row = retTable.NewRow();
                    row[_gridColumns[0].Field] = value.Key;
                    row[_gridColumns[1].Field] = value.Value.Item1;

                    // The row's Total is summed here from the day values rather than taken from
                    // the query.
                    for (int i = 0; i < _tmpDate.Day; i++)
                    {
                        total += value.Value.Item2[i];
                        row[_gridColumns[i + 2].Field] = value.Value.Item2[i];
                    }
                    row[_gridColumns[33].Field] = total;

                    retTable.Rows.Add(row);
                }
            }
            return retTable;
        }

        protected override DataTable GetLayoutValuesFromDataTable(DataTable data)
        {
            // Reads _tmpDate from the table step; only its month and year feed the date columns.
            var lastDayOfMonth = _tmpDate;


            var retTable = new DataTable();
            retTable.Columns.Add(_gridColumns[0].Field, _gridColumns[0].DataType);
            retTable.Columns.Add(_gridColumns[1].Field, _gridColumns[1].DataType);
            retTable.Columns.Add("Day", typeof(string));
            retTable.Columns.Add("Month", typeof(string));
            retTable.Columns.Add("Year", typeof(string));
            retTable.Columns.Add("Date", typeof(string));
            retTable.Columns.Add(_gridColumns[33].Field, _gridColumns[33].DataType);
            // Expects rows shaped by GetTableValuesFromDataTable, since it casts the Total and day
            // cells to decimal.
            foreach (DataRow row in data.Rows)
            {
                // Items whose month total is zero or negative produce no rows.
                if ((decimal)row[_gridColumns[33].Field] > 0)
                {
                    var first = true;
                    for (var i = 0; i < _tmpDate.Day; i++)
                    {
                        // Each day with a positive quantity becomes its own row; days that are
                        // zero or negative are dropped.
                        if ((decimal)row[_gridColumns[i + 2].Field] > 0)
                        {
                            var newRow = retTable.NewRow();
                            // The item key is written only on the item's first row and left blank
                            // on the later ones, so it appears once per group. The description
                            // repeats on every row.
                            if (first)
                            {
                                first = false;
                                newRow[_gridColumns[0].Field] = row[_gridColumns[0].Field];
                            }
                            else
                            {
                                newRow[_gridColumns[0].Field] = "";
                            }

                            newRow[_gridColumns[1].Field] = row[_gridColumns[1].Field];
                            newRow["Day"] = (i + 1).ToString("00");
                            newRow["Month"] = lastDayOfMonth.ToString("MM");
                            newRow["Year"] = lastDayOfMonth.ToString("yyyy");
                            // Builds a date such as 2024-02-07 from the month's year and month
                            // plus the two-digit day.
                            newRow["Date"] = lastDayOfMonth.ToString("yyyy-MM-") + (i + 1).ToString("00");
                            // In this table the Total column carries that single day's quantity,
                            // not the month sum.
                            newRow[_gridColumns[33].Field] = row[_gridColumns[i + 2].Field];
                            retTable.Rows.Add(newRow);
                        }
                    }
                }
            }

            return retTable;
        }

        private string GetMySql()
        {
            // Sums quantity per day and item key, counting StockFlow 2 as positive, 1 as negative
            // and anything else as zero. The <<CERTIFICATIONNUMBER>> marker becomes an extra
            // CertificationNumber condition when the terminal's series criterion is non-empty, and
            // is removed otherwise.
            return (
                    @"SELECT  
	ifnull(MONTH(CloseDate),0) as Month, 
	ifnull(DAY(CloseDate),0) as Day,
    date_format(CloseDate,'%Y-%m-%d') AS Date, 
  ItemKeyId as ItemKeyId, 
	ItemDescription AS ItemDescription, 
	sum(CASE
         WHEN Doctype.StockFlow = 2 THEN( DocumentsBodys.Quantity )
         WHEN Doctype.StockFlow = 1 THEN( ( -1 ) * ( DocumentsBodys.Quantity ) )
         ELSE 0.00
     END )  AS Total, 
	ifnull(YEAR(CloseDate),0) as Year
FROM DocumentsBodys
LEFT JOIN XConfigDocumentsTypes AS DocType
        ON DocType.Id = DocumentsBodys.DocumentTypeId
LEFT JOIN XConfigDocumentsSeries 
        ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId 
  WHERE MONTH(CloseDate) = @month AND YEAR(CloseDate) = @year and DocType.DocumentType = " + ((int)_documentType).ToString() + @" <<CERTIFICATIONNUMBER>> 
  GROUP BY DAY(CloseDate),ItemKeyId 
  ORDER BY " + DbUtil.GetSQLOrderBy("ItemKeyId") + "; ").
                    Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }

        private string GetSqlLite()
        {
            // Same shape as the MySQL query, but signed by CashierFlow with 1 positive and 2
            // negative. It groups per day and item key. Adding 0.000000 makes
            // SQLite sum as a real number. Day comes back as text such as '07', which the table
            // step converts to an integer.
            return (
                    @"SELECT
        strftime( '%m', DocumentsBodys.CloseDate ) AS Month,
        strftime( '%d', DocumentsBodys.CloseDate ) AS Day,
        strftime( '%Y-%m-%d', DocumentsBodys.CloseDate ) AS Date,
        DocumentsBodys.ItemKeyId AS ItemKeyId,
        DocumentsBodys.ItemDescription AS ItemDescription,
        sum( CASE
            WHEN DocType.CashierFlow = 1 THEN( DocumentsBodys.Quantity + 0.000000 )
             WHEN DocType.CashierFlow = 2 THEN( ( -1 )  *( DocumentsBodys.Quantity + 0.000000 )  ) 
              ELSE 0.000000
         END )  AS Total  
  FROM DocumentsBodys
LEFT JOIN XConfigDocumentsTypes AS DocType
           ON DocType.Id = DocumentsBodys.DocumentTypeId
LEFT JOIN XConfigDocumentsSeries
           ON XConfigDocumentsSeries.Id = DocumentsBodys.SerieId
 WHERE cast(strftime( '%m', DocumentsBodys.CloseDate ) as integer) = @month 
        AND
        cast(strftime( '%Y', DocumentsBodys.CloseDate ) as integer) = @year 
  AND DocType.DocumentType = " + ((int)_documentType).ToString() + @" <<CERTIFICATIONNUMBER>> 
 GROUP BY strftime( '%d', DocumentsBodys.CloseDate ),
           DocumentsBodys.ItemKeyId
 ORDER BY " + DbUtil.GetSQLOrderBy("DocumentsBodys.ItemKeyId") + "; ").
                    Replace("<<CERTIFICATIONNUMBER>>", !string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? " and xconfigdocumentsseries.CertificationNumber = " + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria : "");
        }
    }
}
