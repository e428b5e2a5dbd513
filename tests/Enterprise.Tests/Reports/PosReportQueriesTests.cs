using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.Reports
{
    /// <summary>
    /// Every POS report (036's SyvoVanBase classes) run as the report screen runs it (VerifyParameters, then Refresh,
    /// default period: today) on a new SQLite sales database with the day's sales saved as the POS saves them.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PosReportQueriesTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        private void Sale(params (string Item, decimal Quantity, decimal Discount)[] lines)
        {
            SalesDocumentManager sale = SalesJobsTests.NewSale(_db.Context);
            foreach (var (item, quantity, discount) in lines)
                SalesJobsTests.AddLine(sale, item, quantity, discount);
            sale.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            sale.Calculate();
            Assert.True(sale.Save());
        }

        /// <summary>
        /// Each report's query runs; the reports of the day's lines keep the fractions of the figures (item B: 1.5
        /// sold for 6.75, the day 36.75) where a whole figure comes first (SQLite types a computed column by its
        /// first row).
        /// </summary>
        [Fact]
        public void EveryPosReportRunsOnSqliteWithTheDaysFigures()
        {
            Sale(("A", 1m, 0m));
            Sale(("A", 2m, 0m), ("B", 1.5m, 10m));

            var byItem = new Dictionary<Type, string[]>
            {
                [typeof(TotalPLUSyvoVan)] = new[] { "Qnt", "Total" },
                [typeof(TotalItemsByItemGroupSyvoVan)] = new[] { "ItemQuantity", "Total" },
                [typeof(SalesBySalesmanSyvoVan)] = new[] { "Qnt", "Total" },
            };
            var dayTotal = new[] { typeof(TopRegistryOpenHoursSyvoVan), typeof(TopEmployeeOpeningSyvoVan), typeof(TotalBySalesmanSyvoVan) };

            var failures = new List<string>();
            foreach (Type type in typeof(SyvoVanBase).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(SyvoVanBase)) && !t.IsAbstract).OrderBy(t => t.Name))
            {
                try
                {
                    var report = (SyvoVanBase)Activator.CreateInstance(type);
                    report.VerifyParameters();
                    report.Refresh();
                    var rows = report.ValuesTable?.Rows.Cast<DataRow>().ToList() ?? new List<DataRow>();
                    if (byItem.TryGetValue(type, out string[] columns))
                    {
                        DataRow b = rows.Single(r => r["ItemKeyId"].ToString() == "B");
                        var figures = columns.Select(c => Convert.ToDecimal(b[c])).ToArray();
                        if (!figures.SequenceEqual(new[] { 1.5m, 6.75m }))
                            failures.Add(type.Name + ": item B " + string.Join(" ", figures));
                    }
                    if (dayTotal.Contains(type) && rows.Sum(r => Convert.ToDecimal(r["Total"])) != 36.75m)
                        failures.Add(type.Name + ": day " + rows.Sum(r => Convert.ToDecimal(r["Total"])));
                }
                catch (Exception ex)
                {
                    failures.Add(type.Name + ": " + (ex.InnerException ?? ex).Message);
                }
            }
            Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
        }

        /// <summary>
        /// The check-ins by employee reports of yesterday and today on SQLite: employee 1 in from 9:00 to 13:00 yesterday and
        /// from 14:00 to 18:30 today is listed once a check-in, each with its time (CheckingByEmployeeSyvoVan), and with the
        /// 8:30 of both in the totals by employee (CheckingByEmployeeGroupedSyvoVan).
        /// </summary>
        [Fact]
        public void CheckInsByEmployeeListEachCheckInOfThePeriodWithItsTime()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            var checkings = new RalnoRa.Data.Repository.EmployeeCheckingRepository();
            foreach (var (time, movement) in new[] { (yesterday.AddHours(9), EmployeMovementType.InMovement), (yesterday.AddHours(13), EmployeMovementType.OutMovement),
                (DateTime.Today.AddHours(14), EmployeMovementType.InMovement), (DateTime.Today.AddHours(18.5), EmployeMovementType.OutMovement) })
                checkings.CreateAsync(new RalnoRa.Entities.EmployeeCheckingBE { Date = time, EmployeeId = 1, MovementType = movement }).Wait();
            DateTime start = SyvoVanBase.InitialDate;
            SyvoVanBase.InitialDate = yesterday;
            try
            {
                var report = new CheckingByEmployeeSyvoVan();
                report.VerifyParameters();
                report.Refresh();
                Assert.Equal(new[] { "04:00:00", "04:30:00" }, report.ValuesTable.Rows.Cast<DataRow>().Select(r => r["TotalTime"].ToString()));
                var totals = new CheckingByEmployeeGroupedSyvoVan();
                totals.VerifyParameters();
                totals.Refresh();
                Assert.Equal("08:30:00", Assert.Single(totals.ValuesTable.Rows.Cast<DataRow>())["TotalTime"].ToString());
            }
            finally
            {
                SyvoVanBase.InitialDate = start;
            }
        }

        /// <summary>
        /// The age balances report (AgeBalancesSyvoVan) of a sale on the customer's account, on SQLite and on MariaDB:
        /// the customer owes the sale's total.
        /// </summary>
        [Fact]
        public void AgeBalancesGiveTheCustomersSaleOnAccount()
        {
            void Check(string database)
            {
                Sale(("A", 1m, 0m));
                var report = new AgeBalancesSyvoVan();
                report.VerifyParameters();
                report.Refresh();
                DataRow customer = Assert.Single(report.ValuesTable.Rows.Cast<DataRow>());
                Assert.True(customer["EntityKeyId"].ToString() == "C1" && Convert.ToDecimal(customer["Total"]) == 10m, database + " " + customer["Total"]);
            }
            _db.CheckAlsoOnMariaDb(Check);
        }

        /// <summary>
        /// The employees' check-ins report (EmployeeCheckingSyvoVan) of yesterday and today from 20:00 to 08:00, on SQLite
        /// and on MariaDB: the hours run over midnight, so the check-in at 22:00 and the check-out at 06:00 are reported,
        /// the one at 12:00 is not.
        /// </summary>
        [Fact]
        public void EmployeeCheckingsOverMidnightAreReported()
        {
            DateTime from = SyvoVanBase.InitialDate, to = SyvoVanBase.FinalDate;
            DateTime yesterday = DateTime.Today.AddDays(-1);
            void Check(string database)
            {
                foreach (DateTime moment in new[] { yesterday.AddHours(12), yesterday.AddHours(22), DateTime.Today.AddHours(6) })
                    Db.CurrentDatabase.ExecuteCommand("INSERT INTO EmployeeChecking (Date, Hours, EmployeeId, MovementType) VALUES (@p_moment, @p_moment, 1, 1);",
                        Db.CurrentDatabase.CreateParameter("@p_moment", moment));
                var report = new EmployeeCheckingSyvoVan();
                report.VerifyParameters();
                List<ReportParameter> parameters = report.ParameterGroups.SelectMany(g => g.Parameters).ToList();
                parameters.Single(p => p.Name == "InitialDate").SetParameterValue(yesterday, true);
                parameters.Single(p => p.Name == "FinalDate").SetParameterValue(DateTime.Today, true);
                parameters.Single(p => p.Name == "InitialTime").SetParameterValue(DateTime.Today.AddHours(20), true);
                parameters.Single(p => p.Name == "FinalTime").SetParameterValue(DateTime.Today.AddHours(8), true);
                report.Refresh();
                var hours = report.ValuesTable.Rows.Cast<DataRow>().Select(r => r["Hours"].ToString()).OrderBy(h => h).ToList();
                Assert.True(hours.Count == 2 && hours[0].StartsWith("06:00") && hours[1].StartsWith("22:00"), database + ": " + string.Join(" ", hours));
            }
            try
            {
                _db.CheckAlsoOnMariaDb(Check);
            }
            finally
            {
                SyvoVanBase.InitialDate = from;
                SyvoVanBase.FinalDate = to;
            }
        }

        /// <summary>
        /// The items by group report (TotalItemsByItemGroupSyvoVan) of yesterday and today from 20:00 to 08:00: the hours
        /// run over midnight, so item B sold yesterday at 22:00 is reported.
        /// </summary>
        [Fact]
        public void ItemsByGroupOverMidnightKeepTheNightsSale()
        {
            DateTime from = SyvoVanBase.InitialDate, to = SyvoVanBase.FinalDate;
            DateTime yesterday = DateTime.Today.AddDays(-1);
            Sale(("B", 1.5m, 10m));
            Db.CurrentDatabase.ExecuteCommand("UPDATE DocumentsBodys SET CloseDate = @p_moment;", Db.CurrentDatabase.CreateParameter("@p_moment", yesterday.AddHours(22)));
            try
            {
                var report = new TotalItemsByItemGroupSyvoVan();
                report.VerifyParameters();
                List<ReportParameter> parameters = report.ParameterGroups.SelectMany(g => g.Parameters).ToList();
                parameters.Single(p => p.Name == "InitialDate").SetParameterValue(yesterday, true);
                parameters.Single(p => p.Name == "FinalDate").SetParameterValue(DateTime.Today, true);
                parameters.Single(p => p.Name == "InitialTime").SetParameterValue(DateTime.Today.AddHours(20), true);
                parameters.Single(p => p.Name == "FinalTime").SetParameterValue(DateTime.Today.AddHours(8), true);
                report.Refresh();
                DataRow b = report.ValuesTable.Rows.Cast<DataRow>().SingleOrDefault(r => r["ItemKeyId"].ToString() == "B");
                Assert.True(b != null && Convert.ToDecimal(b["ItemQuantity"]) == 1.5m, report.ValuesTable.Rows.Count + " rows");
            }
            finally
            {
                SyvoVanBase.InitialDate = from;
                SyvoVanBase.FinalDate = to;
            }
        }

        /// <summary>
        /// The customer's detailed balance (CustomerDetailedBalanceSyvoVan) of today from 09:00 to 12:00: the sale (10.00)
        /// on the customer's account registered at 10:00 is reported.
        /// </summary>
        [Fact]
        public void CustomerDetailedBalanceKeepsTheMovementsOfItsHours()
        {
            DateTime from = SyvoVanBase.InitialDate, to = SyvoVanBase.FinalDate;
            Sale(("A", 1m, 0m));
            Db.CurrentDatabase.ExecuteCommand("UPDATE CheckingAccountCustomers SET RegisterDate = @p_moment;", Db.CurrentDatabase.CreateParameter("@p_moment", DateTime.Today.AddHours(10)));
            try
            {
                var report = new CustomerDetailedBalanceSyvoVan();
                report.VerifyParameters();
                List<ReportParameter> parameters = report.ParameterGroups.SelectMany(g => g.Parameters).ToList();
                parameters.Single(p => p.Name == "Customer").SetParameterValue("C1", true);
                parameters.Single(p => p.Name == "InitialTime").SetParameterValue(DateTime.Today.AddHours(9), true);
                parameters.Single(p => p.Name == "FinalTime").SetParameterValue(DateTime.Today.AddHours(12), true);
                report.Refresh();
                DataRow day = report.ValuesTable.Rows.Cast<DataRow>().FirstOrDefault();
                Assert.True(day != null && Convert.ToDecimal(day["Total"]) == 10m, report.ValuesTable.Rows.Count + " rows");
            }
            finally
            {
                SyvoVanBase.InitialDate = from;
                SyvoVanBase.FinalDate = to;
            }
        }

        /// <summary>
        /// The totals per zone report (TotalPerSoneSyvoVan) of a sale (10.00) on table 5 of a zone stored without a name
        /// gives the day's total.
        /// </summary>
        [Fact]
        public void TotalsPerZoneTakeTheSaleOfAZoneWithoutName()
        {
            Sale(("A", 1m, 0m));
            new RalnoRa.Data.Providers.BoardZoneProvider().Save(new RalnoRa.Entities.BoardZoneBE { Terminal = 1, Description = "", InitialValue = 1, FinalValue = 10, AuthorizedEmployees = "", AuthorizedTerminals = "" }, true);
            Db.CurrentDatabase.ExecuteCommand("UPDATE DocumentsHeaders SET SaleZoneAreaObjectId = 5;");
            var report = new TotalPerSoneSyvoVan();
            report.VerifyParameters();
            report.Refresh();
            DataRow day = Assert.Single(report.ValuesTable.Rows.Cast<DataRow>());
            Assert.Equal(10m, Convert.ToDecimal(day["Total"]) + Convert.ToDecimal(day["TotalCashier"]));
        }

        /// <summary>
        /// The cashier totals by payment type (TotalCashierByPaymentTypeSyvoVan) run under the Portuguese number format
        /// that the POS sets for a Portuguese client, on SQLite and on MariaDB.
        /// </summary>
        [Fact]
        public void CashierTotalsByPaymentTypeRunWithThePortugueseNumberFormat()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
            try
            {
                _db.CheckAlsoOnMariaDb(database =>
                {
                    var report = new TotalCashierByPaymentTypeSyvoVan();
                    report.VerifyParameters();
                    report.Refresh();
                    Assert.True(report.ValuesTable != null, database);
                });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
