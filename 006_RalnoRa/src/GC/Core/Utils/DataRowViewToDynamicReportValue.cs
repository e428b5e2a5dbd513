using System;
using System.Data;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// The value a row picked from a dynamic report's search stands for: its first column (the
    /// report's key column), or the column named by the parameter when given.
    /// </summary>
    public class DataRowViewToDynamicReportValue : AiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter)
        {
            DataRow row = (value as DataRowView)?.Row ?? value as DataRow;
            if (row == null || row.Table.Columns.Count == 0)
                return value;
            string column = parameter as string;
            object result = !string.IsNullOrEmpty(column) && row.Table.Columns.Contains(column) ? row[column] : row[0];
            return result == DBNull.Value ? null : result;
        }

        public object ConvertBack(object value, Type targetType, object parameter)
        {
            return value;
        }
    }
}
