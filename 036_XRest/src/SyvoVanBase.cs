using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static XRest.XDctrGridViewColumn;

namespace XRest
{
    /// <summary>
    /// The POS's reports: their rows are the table of their query (ValuesTable), shown in a grid with the columns
    /// GridColumns and printed from LayoutValuesTable. Each report has the period parameters (@initialDate and
    /// @finalDate, and the hours @initialTime and @finalTime); a period that ends at an hour before the one it starts
    /// at runs over midnight, so the queries take the hours in two windows: from @initialTime to @initialSecondTime
    /// and from @finalSecondTime to @finalTime.
    /// </summary>
    public abstract class SyvoVanBase : ReportBase
    {
        public static string DateFormat = "dd-MM-yyyy";

        public static string TimeFormat = "HH:mm";

        /// <summary>The half hours of a day, "00:00" to "24:00".</summary>
        public static readonly string[] HourRange = Enumerable.Range(0, 49).Select(i => string.Format("{0:00}:{1:00}", i / 2, i % 2 * 30)).ToArray();

        /// <summary>The period of the report that ran last: its first and last moment.</summary>
        public static DateTime InitialDate { get; set; } = DateTime.Today;

        public static DateTime FinalDate { get; set; } = DateTime.Today.AddDays(1).AddSeconds(-1);

        /// <summary>A report whose class says nothing else is shown to everyone.</summary>
        public static bool CanShowReport => true;

        private readonly ReportParameter<Date> _initialDate;
        private readonly ReportParameter<Date> _finalDate;
        private readonly ReportParameter<DateTime> _initialTime;
        private readonly ReportParameter<DateTime> _finalTime;
        private readonly ReportParameter<DateTime> _initialSecondTime;
        private readonly ReportParameter<DateTime> _finalSecondTime;
        private readonly ReportParameterGroup _periodGroup;
        protected DataTable _layoutValuesTable;

        protected SyvoVanBase()
        {
            _initialDate = new ReportParameter<Date> { Name = "InitialDate", Caption = Language.Translate(32970), Value = InitialDate, ParamHolder = "@initialDate" };
            _finalDate = new ReportParameter<Date> { Name = "FinalDate", Caption = Language.Translate(32971), Value = FinalDate, ParamHolder = "@finalDate" };
            _initialTime = new ReportParameter<DateTime> { Name = "InitialTime", Caption = Language.Translate(32970), Value = DateTime.Today, ParamHolder = "@initialTime" };
            _finalTime = new ReportParameter<DateTime> { Name = "FinalTime", Caption = Language.Translate(32971), Value = DateTime.Today.AddDays(1).AddSeconds(-1), ParamHolder = "@finalTime" };
            _initialSecondTime = new ReportParameter<DateTime> { Name = "InitialSecondTime", ParamHolder = "@initialSecondTime", IsVisible = false };
            _finalSecondTime = new ReportParameter<DateTime> { Name = "FinalSecondTime", ParamHolder = "@finalSecondTime", IsVisible = false };
            _periodGroup = new ReportParameterGroup(Language.Translate(32972))
            {
                Parameters = new List<ReportParameter> { _initialDate, _finalDate, _initialTime, _finalTime, _initialSecondTime, _finalSecondTime }
            };
            ParameterGroups.Add(_periodGroup);
            RefreshParameters();
        }

        public abstract List<Settings> GridColumns { get; }

        public virtual bool HasChart => false;

        public virtual Image Chart => null;

        /// <summary>The columns (row id, parent id) that make the rows a tree, or null.</summary>
        public virtual Tuple<string, string> MasterDetail => null;

        /// <summary>The grid takes the columns again at each run (their number follows the rows).</summary>
        public virtual bool VerifyColumns => false;

        public virtual bool ShowDateParameters => true;

        public virtual bool ShowTimeParameters => true;

        /// <summary>Without it the period has its end only.</summary>
        public virtual bool ShowInitialParameters => true;

        public virtual bool CanPrintCuppon => true;

        /// <summary>The name of the report's print layouts.</summary>
        public virtual string DokName => GetType().Name;

        /// <summary>The period of the last run as the prints show it.</summary>
        public string ActionDate => ShowDateParameters
            ? InitialDate.ToString(DateFormat + " " + TimeFormat) + " - " + FinalDate.ToString(DateFormat + " " + TimeFormat)
            : FinalDate.ToString(DateFormat);

        /// <summary>Parameters the query takes that no screen shows.</summary>
        protected List<ReportParameter> ExtraParams { get; } = new List<ReportParameter>();

        protected static string TotalFormat => "#,##0.00";

        protected static string CurrencyFormat => "#,##0.00";

        protected static string TaxFormat => "0.00";

        protected static string TaxSymbolFormat => "0.00'%'";

        protected static string QuantityFormat => Formats.QuantityFormat;

        /// <summary>The format of a column that holds a date and its hour.</summary>
        protected static string DateTimeFormat => DateFormat + " " + TimeFormat;

        /// <summary>The rows as the print layouts take them.</summary>
        public DataTable LayoutValuesTable => _layoutValuesTable ?? (_layoutValuesTable = ValuesTable == null ? null : GetLayoutValuesFromDataTable(ValuesTable));

        public override IList Values => ValuesTable?.DefaultView;

        public override Type ValuesType => typeof(DataRowView);

        public override System.Collections.ObjectModel.ObservableCollection<Column> Columns => null;

        /// <summary>Shows the period parameters this report takes.</summary>
        public void VerifyParameters()
        {
            _initialDate.IsVisible = ShowDateParameters && ShowInitialParameters;
            _finalDate.IsVisible = ShowDateParameters;
            _initialTime.IsVisible = ShowTimeParameters && ShowInitialParameters;
            _finalTime.IsVisible = ShowTimeParameters;
            _periodGroup.IsVisible = ShowDateParameters || ShowTimeParameters;
        }

        /// <summary>
        /// Takes the period from its parameters (a report without them ends now, one without a start starts at the
        /// first day) and the two hour windows from the hours.
        /// </summary>
        protected void RefreshParameters()
        {
            DateTime startTime = ShowTimeParameters && ShowInitialParameters ? _initialTime.Value : DateTime.Today;
            DateTime endTime = ShowTimeParameters ? _finalTime.Value : DateTime.Today.AddDays(1).AddSeconds(-1);
            DateTime startDay = !ShowDateParameters ? DateTime.Today : ShowInitialParameters ? _initialDate.Value.DateTimeValue : new DateTime(1900, 1, 1);
            DateTime endDay = ShowDateParameters ? _finalDate.Value.DateTimeValue : DateTime.Today;
            InitialDate = startDay.Add(startTime.TimeOfDay);
            FinalDate = endDay.Add(endTime.TimeOfDay);

            TimeSpan from = startTime.TimeOfDay, to = endTime.TimeOfDay;
            DateTime day = DateTime.Today;
            _initialTime.SetParameterValue(day.Add(from), false);
            _finalTime.SetParameterValue(day.Add(to), false);
            if (from <= to)
            {
                _initialSecondTime.SetParameterValue(day.Add(to), false);
                _finalSecondTime.SetParameterValue(day.Add(from), false);
            }
            else
            {
                _initialSecondTime.SetParameterValue(day.Add(new TimeSpan(23, 59, 59)), false);
                _finalSecondTime.SetParameterValue(day, false);
            }
            if (!ShowInitialParameters)
                _initialDate.SetParameterValue(InitialDate, false);
        }

        /// <summary>Runs the query with the period and the report's parameters and makes the grid's table of its rows.</summary>
        public override void Refresh()
        {
            RefreshParameters();
            var groups = ExtraParams.Count > 0 ? ParameterGroups.Concat(new[] { new ReportParameterGroup { Parameters = ExtraParams } }).ToList() : ParameterGroups;
            DataTable data = ReportDataProvider.GetInstance().ExecuteQuery(GetQuery(), groups);
            _layoutValuesTable = null;
            ValuesTable = data == null ? null : GetTableValuesFromDataTable(data);
            ReportRefreshed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The grid's table of the query's rows; by default the rows themselves.</summary>
        protected virtual DataTable GetTableValuesFromDataTable(DataTable data)
        {
            return data;
        }

        /// <summary>The print layouts' table of the grid's rows; by default the grid's table.</summary>
        protected virtual DataTable GetLayoutValuesFromDataTable(DataTable data)
        {
            return data;
        }

        public override IList GetValuesFromDataTable(DataTable data)
        {
            return GetTableValuesFromDataTable(data)?.DefaultView;
        }

        public override void SetValues(IList values)
        {
            _layoutValuesTable = null;
            ValuesTable = (values as DataView)?.Table;
        }
    }
}
