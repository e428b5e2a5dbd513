using System.Collections.Generic;
using System.Data;
using RalnoRa.GC.Reports.Data;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A report parameter chosen from the rows of a query: the first column is the key, the second its caption.
    /// </summary>
    public class ReportParameterQuery<T> : ReportParameterList<T>
    {
        public ReportParameterQuery()
        {
            ViewType = ParameterViewType.Query;
        }

        public ReportQuery Query { get; set; }

        /// <summary>Runs the query and takes its rows as the list of values.</summary>
        public void Refresh()
        {
            var list = new List<KeyValuePair<T, string>>();
            DataTable data = Query == null ? null : ReportDataProvider.GetInstance().ExecuteQuery(Query, null);
            if (data != null)
            {
                foreach (DataRow row in data.Rows)
                    list.Add(new KeyValuePair<T, string>((T)ConvertValue(row[0], typeof(T)), data.Columns.Count > 1 ? row[1].ToString() : row[0].ToString()));
            }
            ValueList = list;
        }
    }
}
