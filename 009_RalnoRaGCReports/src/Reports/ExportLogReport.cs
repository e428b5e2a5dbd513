using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    /// <summary>The exports of personal data (table PersonalDataExportLog) made between two dates.</summary>
    [ReportDataType(typeof(PersonalDataExportLog))]
    public class ExportLogReport : ReportBase
    {
        private readonly ReportParameter<Date> _initialDate;
        private readonly ReportParameter<Date> _finalDate;
        private List<PersonalDataExportLog> _values = new List<PersonalDataExportLog>();

        public ExportLogReport()
        {
            _initialDate = new ReportParameter<Date> { Name = "InitialDate", Caption = Language.Translate(32970), Value = DateTime.Today.AddMonths(-1), ParamHolder = "@initialDate" };
            _finalDate = new ReportParameter<Date> { Name = "FinalDate", Caption = Language.Translate(32971), Value = DateTime.Today, ParamHolder = "@finalDate" };
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(32972)) { Parameters = new List<ReportParameter> { _initialDate, _finalDate } });
        }

        public override string Name => Language.Translate(42015);

        public override IList Values => _values;

        public override Type ValuesType => typeof(PersonalDataExportLog);

        /// <summary>The exports are read through their provider, not a query of the report.</summary>
        public override ReportQuery GetQuery()
        {
            return null;
        }

        public override void Refresh()
        {
            DateTime from = _initialDate.Value, to = _finalDate.Value.DateTimeValue.AddDays(1);
            _values = new PersonalDataExportLogProvider().GetAll().Where(x => x.OSDate >= from && x.OSDate < to).OrderBy(x => x.OSDate).ToList();
            ReportRefreshed?.Invoke(this, EventArgs.Empty);
        }

        public override IList GetValuesFromDataTable(DataTable data)
        {
            return _values;
        }

        public override void SetValues(IList values)
        {
            _values = values.Cast<PersonalDataExportLog>().ToList();
        }
    }
}
