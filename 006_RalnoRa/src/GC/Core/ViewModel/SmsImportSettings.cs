using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// A bulk SMS campaign read from a CSV file: its rows (the first line names the columns), the
    /// column that holds the phone numbers and the message, where [Column] stands for that
    /// column's value in each row.
    /// </summary>
    public class SmsImportSettings
    {
        public string FilePath { get; set; }

        public DataTable Data { get; set; }

        public string PhoneColumn { get; set; }

        public string Message { get; set; }

        public List<string> Columns => Data == null ? new List<string>() : Data.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();

        /// <summary>
        /// The message with every [Column] replaced by the row's value.
        /// </summary>
        public string GetMessage(DataRow row)
        {
            string text = Message ?? string.Empty;
            foreach (DataColumn column in row.Table.Columns)
                text = text.Replace("[" + column.ColumnName + "]", row[column]?.ToString());
            return text;
        }

        /// <summary>
        /// The row's numbers: the phone column may hold several, separated by ';' or ','.
        /// </summary>
        public List<string> GetPhoneNumbers(DataRow row)
        {
            string value = row[PhoneColumn]?.ToString() ?? string.Empty;
            return value.Split(';', ',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }
    }
}
