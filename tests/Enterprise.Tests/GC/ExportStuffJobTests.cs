using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    [Collection(CoreSettingsCollection.Name)]
    public class ExportStuffJobTests
    {
        /// <summary>
        /// The export screen's dynamic reports: the reports of the chosen type go out as JSON and the
        /// import brings a report gone from the database back, without doubling one still there.
        /// </summary>
        [Fact]
        public void ExportedDynamicReportsComeBackOnImport()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, GroupId = 1, IsAdmin = true, Preferences = new Preferences() };
                var provider = new DynamicReportProvider<DynamicReportData>();
                var pivot = new DynamicReportData { Name = "Vendas por loja", ReportType = (int)GCReportType.DynamicPivotReport, PermissionType = 1, UserId = 1, Query = new ReportQuery { Sql = "select 1 as Total" } };
                var kept = new DynamicReportData { Name = "Vendas por dia", ReportType = (int)GCReportType.DynamicPivotReport, PermissionType = 1, UserId = 1, Query = new ReportQuery { Sql = "select 2 as Total" } };
                Assert.True(provider.Save(pivot, true));
                Assert.True(provider.Save(kept, true));
                Assert.True(provider.Save(new DynamicReportData { Name = "Grelha", ReportType = (int)GCReportType.DynamicReport, PermissionType = 1, UserId = 1, Query = new ReportQuery { Sql = "select 3 as Total" } }, true));
                var export = new RalnoRa.GC.Core.Utils.ExportStuff();

                string json = export.ExportDynamicReports(GCReportType.Tree);
                Assert.DoesNotContain("Grelha", json);
                Assert.True(provider.Delete(pivot));
                export.ImportDynamicReports(json);

                var back = provider.GetAll((int)GCReportType.DynamicPivotReport);
                Assert.Equal(new[] { "Vendas por dia", "Vendas por loja" }, back.Select(x => x.Name).OrderBy(x => x).ToArray());
                Assert.Equal("select 1 as Total", provider.Get(pivot.Guid).Query.Sql);
            }
        }
    }
}
