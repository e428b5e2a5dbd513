using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// What the POS knows of its printed reports (ReportType): their caption, their A4 template, the column layout of
    /// their tables, the hours the report screens offer.
    /// </summary>
    public static class ReportInfoBO
    {
        /// <summary>The half hours of a day, "00:00" to "23:30".</summary>
        public static readonly string[] HourRange = Enumerable.Range(0, 48).Select(i => string.Format("{0:00}:{1:00}", i / 2, i % 2 * 30)).ToArray();

        /// <summary>The text id of the report's caption (the one its ReportType value is shown with), or 0.</summary>
        public static int GetTranslateId(ReportType reportType)
        {
            FieldInfo field = typeof(ReportType).GetField(reportType.ToString());
            CustomAttributeData caption = field == null ? null : CustomAttributeData.GetCustomAttributes(field)
                .FirstOrDefault(a => a.AttributeType == typeof(EnumDisplayNameAttribute) && a.ConstructorArguments.Count == 1 && a.ConstructorArguments[0].ArgumentType == typeof(int));
            return caption == null ? 0 : (int)caption.ConstructorArguments[0].Value;
        }

        /// <summary>The text id of the caption of the report of that name (a ReportType name), or 0.</summary>
        public static int GetTranslateId(string reportName)
        {
            return Enum.TryParse(reportName, true, out ReportType reportType) ? GetTranslateId(reportType) : 0;
        }

        /// <summary>The A4 template of the report: REPORT_&lt;TYPE&gt;.xdr in the A4 reports' folder.</summary>
        public static ReportBE GetReportA4Entity(ReportType reportType)
        {
            string file = "REPORT_" + reportType.ToString().ToUpper() + ".xdr";
            return new ReportBE
            {
                Name = reportType.ToString(),
                ReportURI = Constant.PathReportA4(file) + file,
                Parameters = reportType.ToString(),
                Visible = true,
                TerminalId = IniFile.Terminal
            };
        }

        /// <summary>
        /// The columns of a report's table as its layout file lists them ("header,field,alignment" in each
        /// element of the root); none when the file is missing.
        /// </summary>
        public static string[] GetColumnsOrder(string layoutFile)
        {
            if (!File.Exists(layoutFile))
                return new string[0];
            return XDocument.Load(layoutFile).Root?.Elements().Select(e => e.Value.Trim()).Where(v => v.Length > 0).ToArray() ?? new string[0];
        }

        /// <summary>
        /// Fills the empty cells of the report's rows with the empty value of their column (0, "" or the first
        /// date), so that the rows can be summed and grouped; with onlyNumeric, the number columns only.
        /// </summary>
        public static DataTable FillAllReports(DataTable data, bool onlyNumeric)
        {
            foreach (DataColumn column in data.Columns)
            {
                object empty = column.DataType == typeof(string) ? string.Empty
                    : column.DataType == typeof(DateTime) ? (object)DateTime.MinValue
                    : column.DataType.IsPrimitive || column.DataType == typeof(decimal) ? Convert.ChangeType(0, column.DataType) : null;
                if (empty == null || (onlyNumeric && !(empty is IConvertible number && number.GetTypeCode() >= TypeCode.SByte && number.GetTypeCode() <= TypeCode.Decimal)))
                    continue;
                bool readOnly = column.ReadOnly;
                column.ReadOnly = false;
                foreach (DataRow row in data.Rows)
                {
                    if (row.IsNull(column))
                        row[column] = empty;
                }
                column.ReadOnly = readOnly;
            }
            return data;
        }
    }
}
