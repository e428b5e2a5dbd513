using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// A report over a customer extra table (ExtraTablesDynamicReportConfigViewModel, as the
    /// ExtraTablesDynamicReportConfigView wizard drives it): named, given the table, its columns chosen among the
    /// table's fields and the customer's; kept as one of the table's reports, it runs on the report screen
    /// with each registry's values beside its customer's.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ExtraTablesReportJobTests
    {
        [Fact]
        public void AReportOverACustomerExtraTableIsMadeKeptAndRun()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    AssetsGroupsPermissionsProvider.SetDatabaseContext(Db.CurrentDatabase);
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var customers = new CustomerViewModel();
                    var tables = new ExtraFieldsManagerViewModel(customers, false);
                    tables.NewTable();
                    tables.SelectedExtraTable.Name = "Warranty";
                    tables.SaveTable();
                    tables.NewExtraField();
                    tables.SelectedExtraField.Name = "Months";
                    tables.SaveExtraField();
                    Db.CurrentDatabase.ExecuteCommand("CREATE TABLE Warranty_Entity_extrafields (Id INT, Entity_KeyId VARCHAR(25), Months INT); INSERT INTO Warranty_Entity_extrafields VALUES (1, 'C1', 24)");

                    var wizard = new ExtraTablesDynamicReportConfigViewModel(customers);
                    wizard.New();
                    Assert.False(wizard.ValidateExtraReportFields());
                    wizard.SelectedExtraReport.Name = "Warranties";
                    wizard.SelectedExtraTable = wizard.ExtraTables.Single();
                    Assert.True(wizard.ValidateExtraReportFields());
                    wizard.GetExtraTableReportFields();
                    Assert.Equal(new[] { "Months" }, wizard.ExtraTableFields);
                    wizard.SelectedExtraTableFields = new List<object> { "Months" };
                    wizard.SelectedEntityColumns = new List<object> { "Name" };
                    Assert.True(wizard.ValidateSelectedExtraTableFields());
                    wizard.SetupDynamicReport();
                    Assert.True(wizard.Save());

                    var kept = Assert.Single(new ExtraTablesDynamicReportConfigViewModel(customers).ExtraReports);
                    Assert.Equal("Warranties", kept.Name);
                    var report = new ReportViewModel(kept.Guid);
                    report.Model.Refresh();
                    System.Data.DataRowView row = Assert.Single(report.Model.Values.Cast<System.Data.DataRowView>());
                    Assert.Equal(24, System.Convert.ToInt32(row["x_Months"]));
                    Assert.Equal(new EntityProvider().Get("C1").Name, row["e_Name"]);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
