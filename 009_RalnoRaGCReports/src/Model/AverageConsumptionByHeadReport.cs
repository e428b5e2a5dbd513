/*
 * Builds a monthly report of people served, sales total, average spend per person and cashier-type
 * total from document headers. The constructor registers the report parameters and derives the
 * grid columns from the attributes on AverageConsumptionByHeadData. The two selection handlers
 * keep the date range in step with the chosen totals mode and year. Refresh runs GetQuery through
 * ReportDataProvider together with ParameterGroups, turns the returned table into rows through
 * GetValuesFromDataTable, stores them in _values and raises ReportRefreshed. The per-person
 * average is not computed in SQL; each row works it out during that mapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// One row per year and month of the query result. Average is never read from the table;
    /// GetValuesFromDataTable fills it as Total divided by People.
    /// </summary>
    [ClassTranslation(31511)]
    public class AverageConsumptionByHeadData
    {
        [DisplayNameLocalized(10346)]
        [QuantityCellTemplate(DecimalPlaces = 0)]
        public int Year { get; set; }

        [DisplayNameLocalized(31594)]
        [QuantityCellTemplate(DecimalPlaces = 0)]
        public int Month { get; set; }

        /// <summary>
        /// A decimal net count: the query subtracts the persons of documents with CashierFlow 2, so
        /// a month can net to zero or to a negative value.
        /// </summary>
        [QuantityCellTemplate(DecimalPlaces = 0)]
        [DisplayNameLocalized(10313)]
        public decimal People { get; set; }

        [AmountCellTemplate(false)]
        [DisplayNameLocalized(35149)]
        public decimal Total { get; set; }

        [AmountCellTemplate(false)]
        [DisplayNameLocalized(10317)]
        public decimal Average { get; set; }

        [DisplayNameLocalized(38825)]
        [ColumnWidth(100)]
        [AmountCellTemplate()]
        public decimal TotalCashier { get; set; }
    }

    [ClassTranslation(31206)]
    [ReportDataType(typeof(AverageConsumptionByHeadData))]
    public class AverageConsumptionByHeadReport : ReportBase
    {
        /// <summary>
        /// Starts empty, so Values returns an empty list before the first Refresh. Refresh and
        /// SetValues replace the whole list rather than appending to it.
        /// </summary>
        List<AverageConsumptionByHeadData> _values = new List<AverageConsumptionByHeadData>();

        ObservableCollection<Column> _columns;

        /// <summary>
        /// Holds 1 to sum the tax-inclusive Total column or 0 to sum TotalNetAmount. GetQuery reads
        /// this value when it builds the Total expression.
        /// </summary>
        ReportParameterList<int> _taxes;
        /// <summary>
        /// Mode selector: 2 ties the date range to a whole year taken from _anualTotals, and 3
        /// exposes free initial and final dates.
        /// </summary>
        ReportParameterList<int> _totals;

        /// <summary>
        /// Year choice running from the current year back ten years. Selecting a year rewrites both
        /// dates to January 1 and December 31 of that year.
        /// </summary>
        ReportParameterList<int> _anualTotals;
        ReportParameter<RalnoRa.Framework.Date> _initialDate;
        ReportParameter<RalnoRa.Framework.Date> _finalDate;

        public AverageConsumptionByHeadReport()
        {
            // Must run before anything else touches the parameter fields, because GetQuery and
            // both handlers dereference them.
            SetupParams();

            _columns = typeof(AverageConsumptionByHeadData).GetColumns();
        }

        /// <summary>
        /// Registers two groups: the tax and totals-mode lists in the first, and the two dates plus
        /// the year list in the second. The dates start hidden because the default mode, 2, drives
        /// the range from the year instead.
        /// </summary>
        void SetupParams()
        {
            _taxes = new ReportParameterList<int>()
            {
                Name = "TaxIncluded",
                Description = "",
                Caption = Language.Translate(32978),
                ParamHolder = "@widthTaxes",
                Value = 1,
                Dynamic = false,
                ValueList = new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(1, Language.Translate(32986)),
                    new KeyValuePair<int, string>(0, Language.Translate(32987)),
                }
            };

            _totals = new ReportParameterList<int>()
            {
                Name = "Totais",
                Description = "",
                Caption = Language.Translate(32979),
                ParamHolder = "@totals",
                Value = 2,
                Dynamic = false,
                ValueList = new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(2, Language.Translate(32981)),
                    new KeyValuePair<int, string>(3, Language.Translate(32982)),
                }
            };

            // The mode handler is only subscribed here and is not called during setup, so initial
            // visibility comes from the IsVisible values set in the initializers.
            _totals.SelectionChanged += totalsTypeSelectionChanged;

            _anualTotals = new ReportParameterList<int>()
            {
                Name = "AnualTotals",
                Description = "",
                Caption = Language.Translate(32985),
                ParamHolder = "@monthlytotals",
                Value = DateTime.Now.Year,
                Dynamic = false,
                ValueList = populateLastXYears(10)
            };

            _anualTotals.SelectionChanged += anualTotalsTypeSelectionChanged;

            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(32988)) { Parameters = new List<ReportParameter>(2) { _taxes, _totals } });

            // The ParamHolder names are the placeholders GetQuery writes into its WHERE clause, so
            // renaming one here changes what the SQL refers to.
            _initialDate = new ReportParameter<RalnoRa.Framework.Date>()
            {
                Name = "InitialDate",
                Description = Language.Translate(32989),
                Caption = Language.Translate(32970),
                Value = new DateTime(DateTime.Now.Year, 1, 1),
                ParamHolder = "@initialDate",
                IsVisible = false,
                Dynamic = false,
                ShowOnWidget = true,
                IsVisibleOnWidget = true,
            };
            _finalDate = new ReportParameter<RalnoRa.Framework.Date>()
            {
                Name = "EndDate",
                Description = Language.Translate(32990),
                Caption = Language.Translate(32971),
                Value = new DateTime(DateTime.Now.Year, 12, 31),
                ParamHolder = "@finalDate",
                IsVisible = false,
                Dynamic = false,
                ShowOnWidget = true,
                IsVisibleOnWidget = true,
            };

            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(32972)) { Parameters = new List<ReportParameter>(2) { _initialDate, _finalDate, _anualTotals } });

            // Called directly with null arguments to align both dates with the default year. The
            // handler ignores sender and args, so nulls are harmless here.
            anualTotalsTypeSelectionChanged(null, null);
        }

        /// <summary>
        /// Maps the chosen year Y to the range January 1 of Y through December 31 of Y. Both dates
        /// are overwritten on every year change.
        /// </summary>
        void anualTotalsTypeSelectionChanged(object sender, EventArgs e)
        {
            _initialDate.Value = new DateTime(_anualTotals.Value, 1, 1);
            _finalDate.Value = new DateTime(_anualTotals.Value, 12, 31);
        }

        void totalsTypeSelectionChanged(object sender, EventArgs e)
        {
            // Mode 2 shows only the year list and pins the dates to that year. Any other value
            // shows the date pickers and resets them to the current calendar year, leaving the
            // selected year value as it was.
            if (_totals.Value == 2)
            {
                _anualTotals.IsVisible = true;
                _initialDate.IsVisible = false;
                _finalDate.IsVisible = false;
                _initialDate.Value = new DateTime(_anualTotals.Value, 1, 1);
                _finalDate.Value = new DateTime(_anualTotals.Value, 12, 31);
            }
            else
            {
                _anualTotals.IsVisible = false;
                _initialDate.IsVisible = true;
                _finalDate.IsVisible = true;
                _initialDate.Value = new DateTime(DateTime.Now.Year, 1, 1);
                _finalDate.Value = new DateTime(DateTime.Now.Year, 12, 31);
            }
        }

        /// <summary>
        /// Keys and labels carry the same year number. For example, years = 2 gives three entries:
        /// this year, last year and the year before.
        /// </summary>
        public List<KeyValuePair<int, string>> populateLastXYears(int years)
        {
            List<KeyValuePair<int, string>> l = new List<KeyValuePair<int, string>>();

            for (int i = 0; i <= years; i++)
            {
                l.Add(new KeyValuePair<int, string>(DateTime.Now.Year - i, (DateTime.Now.Year - i).ToString()));
            }

            return l;
        }

        public override string Name
        {
            get { return Language.Translate(31206); }
        }

        public override IList Values
        {
            get { return _values; }
        }
        public override void Refresh()
        {
            // The parameter groups are passed along with the query so the provider can supply the
            // values behind placeholders such as @initialDate.
            var data = ReportDataProvider.GetInstance().ExecuteQuery(GetQuery(), ParameterGroups);

            // When the provider returns null, _values keeps its previous rows, but ReportRefreshed
            // is still raised below.
            if (data != null)
            {
                _values = (List<AverageConsumptionByHeadData>)GetValuesFromDataTable(data);
            }

            if (ReportRefreshed != null)
            {
                ReportRefreshed(this, EventArgs.Empty);
            }
        }

        public override Type ValuesType
        {
            get { return typeof(AverageConsumptionByHeadData); }
        }

        public override ReportQuery GetQuery()
        {
            // Only documents whose InvoiceType is not 'CAS' count towards Total, at gross or net
            // value depending on _taxes. 'CAS' documents go to TotalCashier, always at the gross
            // Total, whatever the tax choice.
            string sumTotals = _taxes.Value == 1 ? @"CASE WHEN DocType.InvoiceType <> 'CAS' THEN Total ELSE 0 END" : "CASE WHEN DocType.InvoiceType <> 'CAS' THEN TotalNetAmount ELSE 0 END";
            // CashierFlow decides each document's sign: 1 adds, 2 subtracts and any other value
            // counts zero. A NumberPersons of 0 counts as one person, so a flow-1 document with no
            // persons recorded still adds 1. The columns come back in the order Year, Month,
            // Peoples, Total, TotalCashier, and GetValuesFromDataTable reads the first four by
            // position, so this order has to stay.
            var query = new ReportQuery
            {
                Sql = $@"SELECT 
                        YEAR(dh.CreationDate) AS Year,
                        MONTH(dh.CreationDate) AS Month,
                        SUM(CASE
                            WHEN Doctype.CashierFlow = 1 THEN CASE WHEN NumberPersons = 0 THEN 1 ELSE dh.NumberPersons END
                            WHEN Doctype.CashierFlow = 2 THEN - CASE WHEN NumberPersons = 0 THEN 1 ELSE dh.NumberPersons END
                            ELSE 0
                        END) AS Peoples,
                        SUM(CASE
                            WHEN Doctype.CashierFlow = 1 THEN {sumTotals}
                            WHEN Doctype.CashierFlow = 2 THEN - {sumTotals}
                            ELSE 0.00
                        END) AS Total,
                        SUM(CASE
                            WHEN Doctype.CashierFlow = 1 THEN (CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END)
                            WHEN Doctype.CashierFlow = 2 THEN ((- 1) * (CASE WHEN DocType.InvoiceType = 'CAS' THEN Total ELSE 0 END))
                            ELSE 0.00
                        END) AS TotalCashier
                    FROM
                        DocumentsHeaders AS dh
                            LEFT JOIN
                        XConfigDocumentsTypes AS DocType ON DocType.Id = dh.DocumentTypeId
                    WHERE
                        Date(dh.CreationDate) Between {_initialDate.ParamHolder} and {_finalDate.ParamHolder}
                        and docType.DocumentType=0
                    GROUP BY YEAR(dh.CreationDate) , MONTH(dh.CreationDate); ",
                DataTableName = "AverageConsumptionByHeadReport"
            };

            return query;
        }

        public override ObservableCollection<Column> Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// Columns 0 to 3 are read by position and cast directly, so Year and Month must arrive as
        /// int and people and total as decimal. TotalCashier is read by name with a fallback
        /// instead.
        /// </summary>
        public override IList GetValuesFromDataTable(System.Data.DataTable dataTable)
        {
            List<AverageConsumptionByHeadData> ret = new List<AverageConsumptionByHeadData>(dataTable.Rows.Count);

            try
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var row = dataTable.Rows[i];
                    AverageConsumptionByHeadData data = new AverageConsumptionByHeadData();

                    if (!row.IsNull(0))
                    {
                        data.Year = (int)row[0];
                    }
                    if (!row.IsNull(1))
                    {
                        data.Month = (int)row[1];
                    }
                    if (!row.IsNull(2))
                    {
                        data.People = (decimal)row[2];
                    }
                    if (!row.IsNull(3))
                    {
                        data.Total = (decimal)row[3];
                    }

                    // The guard avoids a division by zero and leaves Average at 0 for such months.
                    // For example, Total 300 with People 12 gives an Average of 25, while a
                    // negative net People flips the sign.
                    if (data.People != 0)
                    {
                        data.Average = data.Total / data.People;
                    }

                    data.TotalCashier = row.GetValueOrFallback<decimal>("TotalCashier");

                    ret.Add(data);
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// The cast means callers must pass a List&lt;AverageConsumptionByHeadData&gt;; any other
        /// IList type throws.
        /// </summary>
        public override void SetValues(IList values)
        {
            _values = (List<AverageConsumptionByHeadData>)values;
        }

        public override string ReportGuid
        {
            get { return "51697C05-4043-4874-92A5-FCFCB285FDB4"; }
        }
    }
}
