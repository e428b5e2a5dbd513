using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    /// <summary>One function used, as the log of the functions used keeps it (table CommandExecutionLog).</summary>
    [ClassTranslation(42013)]
    public class FunctionLogData
    {
        [DisplayNameLocalized(13016)]
        [DateCellTemplate(true)]
        public DateTime OSDate { get; set; }

        [DisplayNameLocalized(4029)]
        public int Terminal { get; set; }

        public int UserId { get; set; }

        [DisplayNameLocalized(30008)]
        public string UserName { get; set; }

        public string CommandId { get; set; }

        public string ViewId { get; set; }
    }

    /// <summary>
    /// The functions used in a period (the log kept when the data protection settings ask for it), newest first, of
    /// one terminal or user or of all (0).
    /// </summary>
    [ClassTranslation(42013)]
    [ReportDataType(typeof(FunctionLogData))]
    public class FunctionLogReport : PeriodReportBase<FunctionLogData>
    {
        private readonly ReportParameter<int> _terminal;
        private readonly ReportParameterLookup<int, UserBE> _user;

        public FunctionLogReport()
        {
            _terminal = new ReportParameter<int> { Name = "Terminal", Caption = Language.Translate(1100), Value = 0, ParamHolder = "@terminal" };
            _user = new ReportParameterLookup<int, UserBE> { Name = "User", Caption = Language.Translate(30008), Value = 0, ParamHolder = "@user", Dynamic = false };
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(42013)) { Parameters = new List<ReportParameter> { _terminal, _user } });
        }

        public override string Name => Language.Translate(42013);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT l.OSDate, l.Terminal, l.UserId, u.Name AS UserName, l.CommandId, l.ViewId FROM CommandExecutionLog l " +
                      "LEFT JOIN Users u ON u.Id = l.UserId " +
                      "WHERE DATE(l.OSDate) BETWEEN @initialDate AND @finalDate" +
                      (_terminal.Value > 0 ? " AND l.Terminal = @terminal" : string.Empty) +
                      (_user.Value > 0 ? " AND l.UserId = @user" : string.Empty) +
                      " ORDER BY l.OSDate DESC, l.Id DESC;",
                DataTableName = "CommandExecutionLog"
            };
        }
    }
}
