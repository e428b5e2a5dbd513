using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A report of the rows its query gives for a period (@initialDate to @finalDate, whole days), each row read into
    /// a TData by its columns' names. The log, item contract and online platform reports are of this kind.
    /// </summary>
    public abstract class PeriodReportBase<TData> : RowsReportBase<TData> where TData : new()
    {
        protected readonly ReportParameter<Date> InitialDate;
        protected readonly ReportParameter<Date> FinalDate;

        protected PeriodReportBase()
        {
            InitialDate = new ReportParameter<Date> { Name = "InitialDate", Caption = Language.Translate(32970), Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), ParamHolder = "@initialDate" };
            FinalDate = new ReportParameter<Date> { Name = "FinalDate", Caption = Language.Translate(32971), Value = DateTime.Today, ParamHolder = "@finalDate" };
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(32972)) { Parameters = new List<ReportParameter> { InitialDate, FinalDate } });
        }
    }

    /// <summary>A report of the rows its query gives, each row read into a TData by its columns' names.</summary>
    public abstract class RowsReportBase<TData> : ReportBase where TData : new()
    {
        private List<TData> _values = new List<TData>();

        public override IList Values => _values;

        public override Type ValuesType => typeof(TData);

        /// <summary>True when the reports run on SQLite (the POS's database), whose date functions differ from MySQL's.</summary>
        protected static bool IsSqlite => (Db.CurrentDatabase?.DbType ?? IniFile.DbType) == DatabaseType.SQLite;

        /// <summary>The hour (0 to 23) of a date column, in the current database's SQL.</summary>
        protected static string HourOf(string column)
        {
            return IsSqlite ? "CAST(strftime('%H', " + column + ") AS INTEGER)" : "HOUR(" + column + ")";
        }

        public override IList GetValuesFromDataTable(DataTable data)
        {
            var values = new List<TData>();
            PropertyInfo[] properties = typeof(TData).GetProperties().Where(p => p.CanWrite && data.Columns.Contains(p.Name)).ToArray();
            foreach (DataRow row in data.Rows)
            {
                var value = new TData();
                foreach (PropertyInfo property in properties)
                {
                    if (row.IsNull(property.Name))
                        continue;
                    Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    object field = row[property.Name];
                    if (type.IsEnum)
                        property.SetValue(value, Enum.ToObject(type, Convert.ToInt32(field)));
                    else if (type == typeof(DateTime) && field is string text)
                        property.SetValue(value, DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
                    else
                        property.SetValue(value, Convert.ChangeType(field, type, System.Globalization.CultureInfo.InvariantCulture));
                }
                values.Add(value);
            }
            return values;
        }

        public override void SetValues(IList values)
        {
            _values = values.Cast<TData>().ToList();
        }
    }
}
