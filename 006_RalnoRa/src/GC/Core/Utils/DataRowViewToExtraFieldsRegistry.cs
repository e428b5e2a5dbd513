using System;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// The extra table record a row picked in an extra table search stands for: the row's first
    /// column is the record Id, the other columns its values by column name.
    /// </summary>
    public class DataRowViewToExtraFieldsRegistry : AiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter)
        {
            if (value is ExtraFieldsRegistry registry)
                return registry;

            DataRow row = (value as DataRowView)?.Row ?? value as DataRow;
            if (row == null || row.Table.Columns.Count == 0)
                return null;

            string[] columns = row.Table.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray();
            object[] data = row.ItemArray.Select(x => x == DBNull.Value ? null : x).ToArray();
            if (data[0] != null && !(data[0] is int))
                data[0] = System.Convert.ToInt32(data[0]);

            ExtraFieldsRegistry.TryParse(columns, data, out ExtraFieldsRegistry result);
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter)
        {
            return value;
        }
    }
}
