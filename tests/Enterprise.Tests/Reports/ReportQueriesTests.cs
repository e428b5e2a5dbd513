using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Reports
{
    /// <summary>
    /// Every report of the back office (the ribbon's buttons, the reports the report manager finds and the other
    /// reports of 009 and 006 that can be made without arguments) opened as the ribbon opens it
    /// (MainWindowViewModel.ShowReportLinkToView with the button's parameter) and refreshed with its default parameters
    /// on one MariaDB database the program creates, with rows in every table: its query runs, names no parameter
    /// the report does not set, and its rows are read. Needs RALNORA_TEST_MYSQL_*.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ReportQueriesTests
    {
        /// <summary>Reports left out of the sweep, each with why.</summary>
        private static readonly Dictionary<string, string> LeftOut = new Dictionary<string, string>
        {
            // Angola only (country 244): made with the AGT settings and asks AGT's web service, no query.
            { "AgtInvoiceStatusReport", "Angolan AGT web service report" }
        };

        [Fact]
        public void EveryReportsQueryRunsOnTheDatabaseTheProgramCreates()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new SalesDatabase(DatabaseType.MySql))
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, ShowEntityViewDirectly = true } };
                FillEveryTable();
                List<string> faults = Faults();
                Assert.True(faults.Count == 0, string.Join("\n", faults));
            }
        }

        /// <summary>
        /// The interventions report gives an intervention's type and status as the intervention keeps them (their texts,
        /// as the intervention screen picks them from its lists).
        /// </summary>
        [Fact]
        public void InterventionsReportGivesTheInterventionsTypeAndStatus()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                new SimpleObjectProvider<InterventionType>(db.Context).Save(new InterventionType { Description = "Install" }, true);
                new SimpleObjectProvider<InterventionType>(db.Context).Save(new InterventionType { Description = "Repair" }, true);
                new SimpleObjectProvider<InterventionStatus>(db.Context).Save(new InterventionStatus { Status = "Open" }, true);
                new SimpleObjectProvider<InterventionStatus>(db.Context).Save(new InterventionStatus { Status = "Waiting" }, true);
                Assert.True(new InterventionProvider(db.Context).Save(new Intervention { Type = "Repair", Status = "Waiting", Description = "Screen", EntityKeyId = "C1", OpeningTime = DateTime.Now }, true));

                var report = new RalnoRa.GC.Reports.InterventionReport();
                report.Refresh();
                RalnoRa.GC.Reports.InterventionData row = Assert.Single(report.Values.Cast<RalnoRa.GC.Reports.InterventionData>());
                Assert.Equal(new[] { "Screen", "Repair", "Waiting" }, new[] { row.Description, row.Type, row.Status });
            }
        }

        /// <summary>
        /// Three rows in every table: numbers 1 (2, 0), texts '1' ('2', '0'), switches off, dates now; so the reports'
        /// joins meet and their rows are read. The second kind of document is made a purchase, the third a stock document.
        /// </summary>
        private static void FillEveryTable()
        {
            var db = Db.CurrentDatabase;
            db.ExecuteCommand("DELETE FROM Items; DELETE FROM Entities;");
            DataTable columns = db.GetDataTable("SELECT c.TABLE_NAME, c.COLUMN_NAME, IF(c.COLUMN_TYPE = 'tinyint(1)', 'bit', c.DATA_TYPE) AS DATA_TYPE FROM information_schema.COLUMNS c " +
                                                "JOIN information_schema.TABLES t ON t.TABLE_SCHEMA = c.TABLE_SCHEMA AND t.TABLE_NAME = c.TABLE_NAME WHERE c.TABLE_SCHEMA = DATABASE() " +
                                                "AND t.TABLE_TYPE = 'BASE TABLE' AND c.EXTRA NOT LIKE '%GENERATED%' ORDER BY c.TABLE_NAME, c.ORDINAL_POSITION;");
            foreach (var table in columns.Rows.Cast<DataRow>().GroupBy(r => (string)r["TABLE_NAME"]))
                foreach (int v in new[] { 1, 2, 0 })
                {
                    var values = table.Select(r => ((string)r["COLUMN_NAME"]).IndexOf("Guid", StringComparison.OrdinalIgnoreCase) >= 0 ? "guid" : ((string)r["DATA_TYPE"]).ToLowerInvariant()).Select(t =>
                        t == "guid" ? "'00000000-0000-0000-0000-00000000000" + v + "'" : t == "bit" ? "0" : t.Contains("int") || t == "decimal" || t == "double" || t == "float" ? v.ToString()
                        : t.Contains("date") || t.Contains("time") ? "NOW()" : t.Contains("blob") || t.Contains("binary") ? "NULL" : "'" + v + "'");
                    db.ExecuteCommand("SET FOREIGN_KEY_CHECKS = 0; INSERT IGNORE INTO `" + table.Key + "` (" + string.Join(", ", table.Select(r => "`" + r["COLUMN_NAME"] + "`")) + ") VALUES (" + string.Join(", ", values) + ");");
                }
            db.ExecuteCommand("UPDATE XConfigDocumentsTypes SET DocumentType = 1, CashierFlow = 0, CheckingAccountFlow = 0 WHERE Id = 2; UPDATE XConfigDocumentsTypes SET DocumentType = 3 WHERE Id = 3;");
        }

        /// <summary>Each report that fails, with its error.</summary>
        private static List<string> Faults()
        {
            var buttons = new List<CommandParameter>();
            try
            {
                var main = new MainWindowViewModel(null, new RalnoRa.ViewModel.SchedulerViewModel(), new RalnoRa.ViewModel.UserTasksViewModel());
                buttons.AddRange(Buttons(main.Menu.Items).Select(x => x.CommandParameter).Where(x => x?.Parameter1 != null && typeof(ReportBase).IsAssignableFrom(x.Parameter1) && !x.Parameter1.IsAbstract));
            }
            finally
            {
                MainWindowViewModel.GetMainMenuDelegate = null;
            }
            Assert.NotEmpty(buttons);
            // The reports the POS's report buttons name (ShowXDRetailReportView), then the others that can be made as they are.
            buttons.AddRange(ReportManager.FindAllReports().Where(t => buttons.All(b => b.Parameter1 != t)).Select(t => new CommandParameter(t) { CommandId = t.Name }));
            buttons.AddRange(new[] { typeof(ReportBase).Assembly, typeof(MainWindowViewModel).Assembly }.SelectMany(a => a.GetTypes())
                .Where(t => typeof(ReportBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null && buttons.All(b => b.Parameter1 != t))
                .Select(t => new CommandParameter(t) { CommandId = t.Name }).ToList());

            var faults = new List<string>();
            foreach (CommandParameter button in buttons.Where(b => !LeftOut.ContainsKey(b.Parameter1.Name)))
            {
                string name = button.CommandId + " " + button.Parameter1.Name + (button.ExtraData is EDocumentType kind ? "(" + kind + ")" : "");
                try
                {
                    var report = (ReportBase)MainWindowViewModel.ShowReportLinkToView(button, null, null).BaseModel;
                    report.Refresh();
                    string sql = report.GetQuery()?.FinalQuery ?? string.Empty;
                    var holders = report.ParameterGroups.Where(g => g?.Parameters != null).SelectMany(g => g.Parameters).Select(p => p.ParamHolder).ToList();
                    var unset = Regex.Matches(sql, @"@\w+").Cast<Match>().Select(m => m.Value).Distinct().Where(n => !holders.Contains(n) && !Regex.IsMatch(sql, n + @"\s*:=")).ToList();
                    if (unset.Count > 0)
                        faults.Add(name + ": parameters never set " + string.Join(" ", unset));
                }
                catch (Exception e)
                {
                    Exception inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    faults.Add(name + ": " + inner.GetType().Name + " " + inner.Message.Split('\n')[0]);
                }
            }
            return faults;
        }

        private static IEnumerable<MenuButton> Buttons(IEnumerable<MenuItem> items)
        {
            foreach (MenuItem item in items)
            {
                if (item is MenuButton button)
                    yield return button;
                IEnumerable<MenuItem> children = item is MenuGroup group ? group.Items : item is SplitMenuButton split ? split.Items : null;
                if (children != null)
                    foreach (MenuButton child in Buttons(children))
                        yield return child;
            }
        }
    }
}
