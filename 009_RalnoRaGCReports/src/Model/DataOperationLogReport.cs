using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// One operation on the data of a logged kind (table DataOperationLog): who did it, where and when, on which
    /// record, and the record as it was left when the whole operation is logged.
    /// </summary>
    [ClassTranslation(42014)]
    public class DataOperationLogData
    {
        [DisplayNameLocalized(13016)]
        [DateCellTemplate(true)]
        public DateTime OSDate { get; set; }

        [DisplayNameLocalized(4029)]
        public int Terminal { get; set; }

        public int UserId { get; set; }

        [DisplayNameLocalized(30008)]
        public string UserName { get; set; }

        public string DataType { get; set; }

        public DataOperations OperationFlags { get; set; }

        public string KeyId { get; set; }

        public bool FullOperationLog { get; set; }

        public string ObjectState { get; set; }
    }

    /// <summary>The operations on the logged kinds of data in a period, newest first, of one kind or of all (empty).</summary>
    [ClassTranslation(42014)]
    [ReportDataType(typeof(DataOperationLogData))]
    public class DataOperationLogReport : PeriodReportBase<DataOperationLogData>
    {
        private readonly ReportParameter<string> _dataType;

        public DataOperationLogReport()
        {
            _dataType = new ReportParameter<string> { Name = "DataType", Caption = Language.Translate(42014), Value = string.Empty, ParamHolder = "@dataType" };
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(42014)) { Parameters = new List<ReportParameter> { _dataType } });
        }

        public override string Name => Language.Translate(42014);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT l.OSDate, l.Terminal, l.UserId, u.Name AS UserName, l.DataType, l.OperationFlags, l.KeyId, l.FullOperationLog, l.ObjectState " +
                      "FROM DataOperationLog l LEFT JOIN Users u ON u.Id = l.UserId " +
                      "WHERE DATE(l.OSDate) BETWEEN @initialDate AND @finalDate" +
                      (string.IsNullOrEmpty(_dataType.Value) ? string.Empty : " AND l.DataType = @dataType") +
                      " ORDER BY l.OSDate DESC, l.Id DESC;",
                DataTableName = "DataOperationLog"
            };
        }
    }
}
