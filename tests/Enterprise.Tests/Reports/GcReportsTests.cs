using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.ChartReports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.Reports
{
    /// <summary>
    /// The back office's reports (009) on a MariaDB database the program creates, with documents of its own: the
    /// report's parameters set as the parameter screens set them, Refresh runs its query with them as SQL parameters
    /// and its rows come back. Needs RALNORA_TEST_MYSQL_* as DatabaseCreationTests does.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class GcReportsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ralnora-reports-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _paths = { Constant.PathConfig, Constant.PathDatabase, Constant.PathLog };
        private readonly UserBE _user = SystemSettings.CurrentUser;
        private string _database;

        public GcReportsTests()
        {
            Directory.CreateDirectory(_folder);
            Constant.PathConfig = Constant.PathDatabase = Constant.PathLog = _folder + Path.DirectorySeparatorChar;
            IniFile.LoadDefaultValues();
            IniFile.ConfigID = 1;
            IniFile.Terminal = 1;
            IniFile.CheckDatabase = IniFile.VerifyDatabase = IniFile.UsePreconfig = "OFF";
            Localization.Language = new Languages("EN");
            // The administrator is logged in, as in the back office.
            SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
        }

        private bool CreateMySqlDatabase()
        {
            string server = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER");
            if (string.IsNullOrEmpty(server))
            {
                Assert.True(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_REQUIRED")), "RALNORA_TEST_MYSQL_SERVER is not set");
                return false;
            }
            _database = "ralnora_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            IniFile.DbType = DatabaseType.MySql;
            IniFile.DbServer = server;
            IniFile.DbPort = Convert.ToInt32(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PORT") ?? "3306");
            IniFile.DbUser = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_USER") ?? "root";
            IniFile.DbPassword = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PASSWORD") ?? string.Empty;
            IniFile.DbName = _database;
            Db.Configure();
            Assert.Equal(0, Db.Connect());
            try
            {
                Db.InitializeDatabase(null, true);
            }
            catch (RalnoRa.Exceptions.MySqlServerNotRecommendedVersion)
            {
                GlobalVars.GlobalShownMySqlVersionCheck = true;
                Db.InitializeDatabase(null, true);
            }
            return true;
        }

        private static void AddDocument(int typeId, DateTime date, int people, decimal total, decimal net)
        {
            var db = Db.CurrentDatabase;
            db.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, NumberPersons, Total, TotalNetAmount) " +
                              "VALUES (@guid, @type, 1, @number, @date, @date, @people, @total, @net);",
                new System.Data.IDbDataParameter[]
                {
                    db.CreateParameter("@guid", Guid.NewGuid().ToString()), db.CreateParameter("@type", typeId), db.CreateParameter("@number", (int)(date.Ticks % 100000)),
                    db.CreateParameter("@date", date), db.CreateParameter("@people", people), db.CreateParameter("@total", total), db.CreateParameter("@net", net)
                });
        }

        /// <summary>
        /// Sales add their guests and totals to their month, returns take them off, a header without guests counts
        /// one, cash-in documents (CAS) go to TotalCashier only, and the year chosen in the list decides the months.
        /// </summary>
        [Fact]
        public void AverageConsumptionByHeadSumsGuestsAndTotalsPerMonthOfTheChosenYear()
        {
            if (!CreateMySqlDatabase())
                return;
            Db.CurrentDatabase.ExecuteCommand(
                "INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, InvoiceType) VALUES " +
                "(901, 'TS', 'Sale', 0, 1, 'FT'), (902, 'TR', 'Return', 0, 2, 'NC'), (903, 'TC', 'Cash in', 0, 1, 'CAS'), (904, 'TP', 'Purchase', 1, 1, 'FT');");
            int year = DateTime.Now.Year - 1;
            AddDocument(901, new DateTime(year, 3, 10, 12, 0, 0), 2, 30m, 24.39m);
            AddDocument(901, new DateTime(year, 3, 20, 20, 0, 0), 0, 10m, 8.13m);
            AddDocument(902, new DateTime(year, 3, 21, 13, 0, 0), 1, 5m, 4.07m);
            AddDocument(903, new DateTime(year, 3, 22, 9, 0, 0), 1, 7m, 7m);
            AddDocument(904, new DateTime(year, 3, 23, 9, 0, 0), 3, 99m, 99m);
            AddDocument(901, new DateTime(year, 4, 1, 13, 0, 0), 4, 40m, 32.52m);
            AddDocument(901, new DateTime(year + 1, 1, 5, 13, 0, 0), 2, 50m, 40.65m);

            var report = new AverageConsumptionByHeadReport();
            ReportParameter years = report.ParameterGroups.SelectMany(g => g.Parameters).Single(p => p.Name == "AnualTotals");
            years.SetParameterValue(year, true);
            var changed = new CommandParameter("SelectedChanged");
            Assert.True(years.SelectedChanged.CanExecute(changed));
            years.SelectedChanged.Execute(changed);
            bool refreshed = false;
            report.ReportRefreshed += (s, e) => refreshed = true;
            report.Refresh();

            Assert.True(refreshed);
            var rows = report.Values.Cast<AverageConsumptionByHeadData>().OrderBy(r => r.Month).ToList();
            Assert.Equal(new[] { 3, 4 }, rows.Select(r => r.Month));
            Assert.All(rows, r => Assert.Equal(year, r.Year));
            Assert.Equal(new[] { 3m, 4m }, rows.Select(r => r.People));
            Assert.Equal(new[] { 35m, 40m }, rows.Select(r => r.Total));
            Assert.Equal(new[] { 7m, 0m }, rows.Select(r => r.TotalCashier));
            Assert.Equal(10m, rows[1].Average);

            // Without tax: the net amounts.
            report.ParameterGroups.SelectMany(g => g.Parameters).Single(p => p.Name == "TaxIncluded").SetParameterValue(0, true);
            report.Refresh();
            Assert.Equal(new[] { 28.45m, 32.52m }, report.Values.Cast<AverageConsumptionByHeadData>().OrderBy(r => r.Month).Select(r => r.Total));
        }

        /// <summary>
        /// The contract items sold in the period to the chosen customer, with the value used of each, and their lines
        /// with the quantity used of each component; a contract of another customer or of another month is left out.
        /// </summary>
        [Fact]
        public void ItemContractReportsGiveTheCustomersContractsAndTheirLines()
        {
            if (!CreateMySqlDatabase())
                return;
            new EntityProvider(Db.CurrentDatabase).Save(new Entity { KeyId = "C1", Name = "Customer one" }, true);
            var records = new ItemContractRecordProvider(Db.CurrentDatabase);
            ItemContractRecord Contract(string customer, DateTime date, decimal used, params (string component, decimal max, decimal taken)[] lines)
            {
                var record = new ItemContractRecord
                {
                    Guid = Guid.NewGuid(), DocumentGuid = Guid.NewGuid(), DocumentBodyGuid = Guid.NewGuid(), ItemKeyId = "K1", EntityKeyId = customer,
                    RecordDate = date, Quantity = 1, MaxValue = 100m, TotalValue = used
                };
                foreach (var line in lines)
                    record.Details.Add(new ItemContractDetailRecord { Guid = Guid.NewGuid(), ItemKeyId = "K1", ComponentKeyId = line.component, MaxQuantity = line.max, TotalQuantity = line.taken });
                Assert.True(records.Save(record));
                return record;
            }
            DateTime today = DateTime.Today;
            Contract("C1", today, 30m, ("A", 10m, 3m), ("B", 5m, 1m));
            Contract("C1", today.AddMonths(-2), 60m, ("A", 10m, 9m));
            Contract("C2", today, 10m, ("A", 10m, 1m));

            var sales = new ItemContractSalesReport();
            ReportParameter[] parameters = sales.ParameterGroups.SelectMany(g => g.Parameters).ToArray();
            parameters.Single(p => p.Name == "Customer").SetParameterValue("C1", true);
            parameters.Single(p => p.Name == "InitialDate").SetParameterValue(today.AddDays(-7), true);
            sales.Refresh();
            ItemContractSalesData sold = Assert.Single(sales.Values.Cast<ItemContractSalesData>());
            Assert.Equal(new object[] { "C1", "Customer one", 30m, 100m }, new object[] { sold.EntityKeyId, sold.EntityName, sold.TotalValue, sold.MaxValue });

            var details = new ItemContractDetailSalesReport();
            parameters = details.ParameterGroups.SelectMany(g => g.Parameters).ToArray();
            parameters.Single(p => p.Name == "Customer").SetParameterValue("C1", true);
            parameters.Single(p => p.Name == "InitialDate").SetParameterValue(today.AddDays(-7), true);
            details.Refresh();
            Assert.Equal(new[] { "A 3/10", "B 1/5" }, details.Values.Cast<ItemContractDetailSalesData>().Select(x => $"{x.ComponentKeyId} {x.TotalQuantity:0}/{x.MaxQuantity:0}"));
        }

        private static void AddLine(string table, int typeId, int groupId, DateTime date, decimal quantity, decimal total)
        {
            var db = Db.CurrentDatabase;
            db.ExecuteCommand("INSERT INTO " + table + " (Guid, DocumentGuid, DocumentTypeId, SerieId, Number, ItemKeyId, ItemDescription, ItemGroupId, CreationDate, CloseDate, " +
                              "Quantity, Total, TotalAmount, TotalNetAmount, TotalTaxAmount) VALUES (@guid, @document, @type, 1, 1, 'I1', 'Item', @group, @date, @date, @quantity, @total, @total, @net, @tax);",
                new System.Data.IDbDataParameter[]
                {
                    db.CreateParameter("@guid", Guid.NewGuid().ToString()), db.CreateParameter("@document", Guid.NewGuid().ToString()), db.CreateParameter("@type", typeId),
                    db.CreateParameter("@group", groupId), db.CreateParameter("@date", date), db.CreateParameter("@quantity", quantity), db.CreateParameter("@total", total),
                    db.CreateParameter("@net", Math.Round(total / 1.23m, 2)), db.CreateParameter("@tax", total - Math.Round(total / 1.23m, 2))
                });
        }

        /// <summary>
        /// A report of the back office's ribbon opened as its button opens it (its type and the kind of documents, through
        /// ReportViewModel) and refreshed: the sales totals by family sum the period's sales lines of each family, a return
        /// taken off; a purchase, a canceled sale and a sale of the month before are left out.
        /// </summary>
        [Fact]
        public void RibbonSalesTotalsByFamilySumTheSalesLinesOfThePeriod()
        {
            if (!CreateMySqlDatabase())
                return;
            Db.CurrentDatabase.ExecuteCommand(
                "INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, InvoiceType) VALUES " +
                "(901, 'TS', 'Sale', 0, 1, 'FT'), (902, 'TR', 'Return', 0, 2, 'NC'), (904, 'TP', 'Purchase', 1, 1, 'FT');" +
                "INSERT INTO ItemsGroups (Id, Description) VALUES (71, 'Drinks'), (72, 'Food');");
            DateTime today = DateTime.Today.AddHours(12);
            AddLine("DocumentsBodys", 901, 71, today, 3, 6m);
            AddLine("DocumentsBodys", 901, 72, today, 1, 12.3m);
            AddLine("DocumentsBodys", 902, 71, today, 1, 2m);
            AddLine("DocumentsBodys", 904, 71, today, 10, 100m);
            AddLine("DocBodysCanceled", 901, 71, today, 5, 10m);
            AddLine("DocumentsBodys", 901, 72, new DateTime(today.Year, today.Month, 1).AddDays(-1), 1, 50m);

            var viewModel = new RalnoRa.GC.Core.ViewModel.ReportViewModel(typeof(TotalSalesByGroupReport), EDocumentType.SalesDocument);
            var report = (TotalSalesByGroupReport)viewModel.BaseModel;
            using (var refreshed = new System.Threading.ManualResetEventSlim())
            {
                report.ReportRefreshed += (s, e) => refreshed.Set();
                viewModel.Refresh(null);
                Assert.True(refreshed.Wait(TimeSpan.FromSeconds(30)));
            }

            Assert.Equal(new[] { "71 Drinks 2 4.00 3.25", "72 Food 1 12.30 10.00" },
                report.Values.Cast<DocumentTotalData>().Select(x => $"{x.KeyId} {x.Description} {x.Quantity:0} {x.Total:0.00} {x.TotalNetAmount:0.00}"));
        }

        private static void AddAccountDocument(string table, int typeId, string customer, DateTime date, DateTime due, int flow, decimal total, decimal paid)
        {
            var db = Db.CurrentDatabase;
            string sql = table == "ReceiptsHeaders"
                ? "INSERT INTO ReceiptsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CreationUserId, EntityKeyId, EntityDescription, Total) " +
                  "VALUES (@guid, @type, 1, @number, @date, (SELECT MIN(Id) FROM Users), @customer, @customer, @total);"
                : "INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, DueDate, EntityKeyId, EntityDescription, CheckingAccountFlow, Total, PaidAmount) " +
                  "VALUES (@guid, @type, 1, @number, @date, @date, @due, @customer, @customer, @flow, @total, @paid);";
            db.ExecuteCommand(sql, new System.Data.IDbDataParameter[]
            {
                db.CreateParameter("@guid", Guid.NewGuid().ToString()), db.CreateParameter("@type", typeId), db.CreateParameter("@number", (int)(date.Ticks % 100000)),
                db.CreateParameter("@date", date), db.CreateParameter("@due", due), db.CreateParameter("@customer", customer), db.CreateParameter("@flow", flow),
                db.CreateParameter("@total", total), db.CreateParameter("@paid", paid)
            });
        }

        /// <summary>
        /// A customer's current account as the receipt screen opens it (its Customer parameter set): invoices debit it, a
        /// credit note and a receipt credit it, each row with the balance after it; another customer's documents are left
        /// out. The age balance puts what each invoice still owes under the days it is overdue.
        /// </summary>
        [Fact]
        public void CustomerAccountRunsTheBalanceAndTheAgeBalanceSortsWhatIsOwedByDaysOverdue()
        {
            if (!CreateMySqlDatabase())
                return;
            Db.CurrentDatabase.ExecuteCommand("INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow) VALUES " +
                                              "(901, 'TF', 'Invoice', 0, 0), (902, 'TN', 'Credit note', 0, 0), (903, 'TE', 'Receipt', 2, 0);");
            DateTime today = DateTime.Today;
            AddAccountDocument("DocumentsHeaders", 901, "C1", today.AddDays(-50), today.AddDays(-45), 1, 100m, 20m);
            AddAccountDocument("DocumentsHeaders", 902, "C1", today.AddDays(-40), today.AddDays(-40), 2, 30m, 0m);
            AddAccountDocument("ReceiptsHeaders", 903, "C1", today.AddDays(-30), today, 0, 20m, 0m);
            AddAccountDocument("DocumentsHeaders", 901, "C1", today.AddDays(-10), today.AddDays(20), 1, 50m, 0m);
            AddAccountDocument("DocumentsHeaders", 901, "C2", today.AddDays(-10), today.AddDays(-5), 1, 70m, 0m);

            var viewModel = new RalnoRa.GC.Core.ViewModel.ReportViewModel(typeof(CustomerAccountReport));
            var account = (CustomerAccountReport)viewModel.BaseModel;
            account.Customer.Value = "C1";
            account.ParameterGroups.SelectMany(g => g.Parameters).Single(p => p.Name == "InitialDate").SetParameterValue(today.AddDays(-60), true);
            account.Refresh();
            Assert.Equal(new[] { "100 0 100", "0 30 70", "0 20 50", "50 0 100" },
                account.Values.Cast<CustomerAccountData>().Select(x => $"{x.Debit:0} {x.Credit:0} {x.Balance:0}"));

            var ages = new CustomerAgeBalanceReport();
            ages.Refresh();
            Assert.Equal(new[] { "C1 50 0 80 0 0 130", "C2 0 70 0 0 0 70" },
                ages.Values.Cast<CustomerAgeBalanceData>().Select(x => $"{x.EntityKeyId} {x.NotDue:0} {x.Days30:0} {x.Days60:0} {x.Days90:0} {x.Over90:0} {x.Total:0}"));
        }

        /// <summary>
        /// The entity contacts report as the ribbon opens it: a customer's row with its phone, and the row of its contact
        /// under the contact's own name, listed for its e-mail alone.
        /// </summary>
        [Fact]
        public void EntityContactsGivesEachContactItsOwnNameAndItsEmail()
        {
            if (!CreateMySqlDatabase())
                return;
            new EntityProvider(Db.CurrentDatabase).Save(new Entity { KeyId = "C1", Name = "Customer one", Phone1 = "211000111" }, true);
            Db.CurrentDatabase.ExecuteCommand("INSERT INTO CustomersContacts (CustomerKeyId, Name, Email1) VALUES ('C1', 'Rui Costa', 'rui@example.test');");

            var report = (RalnoRa.GC.Reports.Reports.EntityContactsReport)new ReportViewModel(typeof(RalnoRa.GC.Reports.Reports.EntityContactsReport)).BaseModel;
            report.Refresh();
            Assert.Equal(new[] { "Customer one  211000111 ", "Customer one Rui Costa  rui@example.test" },
                report.Values.Cast<RalnoRa.GC.Reports.Reports.EntityContactsReportData>().Where(x => x.EntityKeyId == "C1").OrderBy(x => x.EntityContactName)
                    .Select(x => $"{x.EntityName} {x.EntityContactName} {x.EntityPhone1} {x.EntityContactEmail}"));
        }

        /// <summary>
        /// The treasury's headings chart as the ribbon opens it (ShowChartTableView: ChartTableReportViewModel of its type):
        /// the business accounts' movements of the period summed by heading, credits taken off, one point a heading.
        /// </summary>
        [Fact]
        public void TreasuryHeadingsChartSumsTheLedgerByHeading()
        {
            if (!CreateMySqlDatabase())
                return;
            var db = Db.CurrentDatabase;
            db.ExecuteCommand("INSERT INTO AccountHeadings (Id, Description, Name) VALUES (81, 'Rent', 'Rent'), (82, 'Sales', 'Sales');");
            void Movement(int heading, int balanceType, decimal amount, DateTime date) =>
                db.ExecuteCommand("INSERT INTO BusinessAccountLedger (BusinessAccountId, CreationDate, PaymentDate, EntityType, EntityKeyId, AccountHeadingId, AccountCategoryId, BalanceType, " +
                                  "Amount, Comments, CurrencyId, CurrencyRate, DocReferences, DocumentTypeId, DocumentSerieId, DocumentNumber, IsManual) " +
                                  "VALUES (1, @date, @date, 0, '', @heading, 0, @type, @amount, '', 1, 1, '', 0, 0, 0, 1);",
                    new System.Data.IDbDataParameter[] { db.CreateParameter("@date", date), db.CreateParameter("@heading", heading), db.CreateParameter("@type", balanceType), db.CreateParameter("@amount", amount) });
            DateTime today = DateTime.Today.AddHours(10);
            Movement(82, (int)BalanceTypes.debit, 100m, today);
            Movement(82, (int)BalanceTypes.debit, 50m, today);
            Movement(81, (int)BalanceTypes.credit, 30m, today);
            Movement(81, (int)BalanceTypes.credit, 99m, new DateTime(today.Year, today.Month, 1).AddDays(-1));

            var viewModel = new RalnoRa.GC.Core.ViewModel.ChartTableReportViewModel(typeof(HeadingChartTableReport));
            using (var refreshed = new System.Threading.ManualResetEventSlim())
            {
                viewModel.Model.ReportRefreshed += (s, e) => refreshed.Set();
                viewModel.Refresh(null);
                Assert.True(refreshed.Wait(TimeSpan.FromSeconds(30)));
            }

            Assert.Equal(new[] { "Rent -30", "Sales 150" }, viewModel.Model.Series.Single().Values.Cast<ChartPointData>().Select(x => $"{x.Argument} {x.Value:0}"));
        }

        /// <summary>
        /// A dashboard widget's report parameters as its parameter settings screen keeps them: a fixed value and a date
        /// function saved for the widget are stored, and in a later session that widget's report starts with them (the
        /// function giving its date then); another widget of the same report keeps the report's own values.
        /// </summary>
        [Fact]
        public void WidgetReportParametersSavedInTheSettingsScreenAreTheWidgetsNextTime()
        {
            if (!CreateMySqlDatabase())
                return;
            var settings = new ReportParameterConfigViewModel(new ItemContractSalesReport(), "w1");
            ReportParameterConfigHelper customer = settings.Parameters.Single(p => p.Parameter.Name == "Customer");
            customer.Parameter.SetParameterValue("C7", true);
            customer.DefaultValueType = ParamDefaultValue.FixedValue;
            ReportParameterConfigHelper from = settings.Parameters.Single(p => p.Parameter.Name == "InitialDate");
            from.DateTimeFunction = DateTimeFunctions.Yesterday;
            from.FunctionParamValueChanged();
            settings.Save();
            ReportGlobalVars.ParametersConfig.Clear();

            var report = new ItemContractSalesReport();
            ReportParameterConfigViewModel.UpdateWidgetParametersValues(report.ReportGuid, report.ParameterGroups, "w1");
            var values = report.ParameterGroups.SelectMany(g => g.Parameters).ToDictionary(p => p.Name, p => p.ParamValue);
            Assert.Equal("C7", values["Customer"]);
            Assert.Equal(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), values["InitialDate"]);

            var other = new ItemContractSalesReport();
            ReportParameterConfigViewModel.UpdateWidgetParametersValues(other.ReportGuid, other.ParameterGroups, "w2");
            Assert.Equal(string.Empty, other.ParameterGroups.SelectMany(g => g.Parameters).Single(p => p.Name == "Customer").ParamValue);
        }

        /// <summary>
        /// The back office's start reads the widgets' saved report parameters (LoadParametersConfig): after a restart a
        /// widget's settings are there before its report asks for them.
        /// </summary>
        [Fact]
        public void SavedWidgetReportParametersAreReadAtTheStart()
        {
            if (!CreateMySqlDatabase())
                return;
            var settings = new ReportParameterConfigViewModel(new ItemContractSalesReport(), "w1");
            ReportParameterConfigHelper customer = settings.Parameters.Single(p => p.Parameter.Name == "Customer");
            customer.Parameter.SetParameterValue("C7", true);
            customer.DefaultValueType = ParamDefaultValue.FixedValue;
            settings.Save();
            ReportGlobalVars.ParametersConfig.Clear();

            ReportGlobalVars.LoadParametersConfig();

            var loaded = (ReportParametersConfig)ReportGlobalVars.ParametersConfig["ReportParamConfig_widget_w1_" + new ItemContractSalesReport().ReportGuid];
            Assert.Equal("C7", loaded.Configs["Customer"].Value);
        }

        /// <summary>
        /// The dashboard's daily sales widget (and the ribbon's sales per day) charts the sales of each day of the period:
        /// one point a day, purchases and days before the period left out.
        /// </summary>
        [Fact]
        public void SalesPerDayChartSumsEachDaysSales()
        {
            if (!CreateMySqlDatabase())
                return;
            Db.CurrentDatabase.ExecuteCommand(
                "INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, InvoiceType) VALUES " +
                "(901, 'TS', 'Sale', 0, 1, 'FT'), (904, 'TP', 'Purchase', 1, 1, 'FT');");
            DateTime today = DateTime.Today.AddHours(12);
            AddLine("DocumentsBodys", 901, 71, today, 3, 6m);
            AddLine("DocumentsBodys", 901, 71, today, 1, 12.3m);
            AddLine("DocumentsBodys", 901, 71, today.AddDays(-1), 1, 50m);
            AddLine("DocumentsBodys", 904, 71, today, 10, 100m);
            AddLine("DocumentsBodys", 901, 71, today.AddDays(-5), 1, 70m);

            var viewModel = new ChartReportViewModel(typeof(TotalSalesPerDayReport));
            var from = (ReportParameter<Date>)viewModel.Model.ParameterGroups.SelectMany(g => g.Parameters).Single(p => p.Name == "InitialDate");
            from.Value = DateTime.Today.AddDays(-2);
            using (var refreshed = new System.Threading.ManualResetEventSlim())
            {
                viewModel.Model.ReportRefreshed += (s, e) => refreshed.Set();
                viewModel.Refresh(null);
                Assert.True(refreshed.Wait(TimeSpan.FromSeconds(30)));
            }

            Assert.Equal(new[] { $"{DateTime.Today.AddDays(-1):yyyy-MM-dd} 50.00", $"{DateTime.Today:yyyy-MM-dd} 18.30" },
                viewModel.Model.Series.Single().Values.Cast<ChartPointData>().Select(x => $"{DateTime.Parse(x.Argument):yyyy-MM-dd} {x.Value:0.00}"));
        }

        /// <summary>
        /// A field a user adds to a report's grid in the grid fields screen is stored, and that report's screen then
        /// shows it as a column with its caption and expression; another user does not see it.
        /// </summary>
        [Fact]
        public void GridFieldAddedToAReportBecomesItsColumnForItsAuthorOnly()
        {
            if (!CreateMySqlDatabase())
                return;
            GlobalVars.LoadXConfig();
            var report = new ReportViewModel(typeof(ItemContractSalesReport));
            var screen = new DynamicGridFieldsViewModel(report.ModelColumns, report.ModelType);
            screen.FieldName = "UsedPercent";
            screen.FieldDescription = "Used %";
            screen.FieldType = typeof(decimal);
            screen.FieldExpression = "[TotalValue] * 100 / [MaxValue]";
            Assert.True(screen.SaveField());

            report.UpdateDynamicFields();
            Column added = report.ModelColumns.Single(c => c.FieldName == "UsedPercent");
            Assert.Equal(new object[] { "Used %", "[TotalValue] * 100 / [MaxValue]", typeof(decimal), true }, new object[] { added.FieldCaption, added.Expression, added.PropertyType, added.IsDynamicGridField });

            SystemSettings.CurrentUser = new UserBE { Id = 2, Preferences = new Preferences() };
            var other = new ReportViewModel(typeof(ItemContractSalesReport));
            other.UpdateDynamicFields();
            Assert.DoesNotContain(other.ModelColumns, c => c.FieldName == "UsedPercent");
        }

        /// <summary>
        /// A filter written in a report's filters screen is stored for the report's rows and applied: the report's grid
        /// takes its criteria and the screen opened again lists it; deleted there, it is gone from the database.
        /// </summary>
        [Fact]
        public void FilterSavedInAReportsFiltersScreenIsAppliedAndKept()
        {
            if (!CreateMySqlDatabase())
                return;
            var report = new ReportViewModel(typeof(ItemContractSalesReport));
            Assert.NotNull(report.Menu);
            var screen = new FilterManagerViewModel(report);
            screen.New("[TotalValue] > 10");
            screen.SelectedFilter.Description = "Big contracts";
            Assert.True(screen.Save());
            Assert.True(screen.Apply());
            Assert.Equal("[TotalValue] > 10", report.GridFilter);
            FilterAndViewSettings stored = Assert.Single(new FilterAndViewSettingsProvider().GetAll(AssetsType.Filter));
            Assert.Equal(new object[] { "ItemContractSalesData", "Big contracts", "[TotalValue] > 10", 1 }, new object[] { stored.TypeName, stored.Description, stored.FilterAndViewData, stored.UserId });

            var again = new FilterManagerViewModel(report);
            again.SelectedFilter = Assert.Single(again.Filters);
            again.Delete();
            Assert.Empty(new FilterAndViewSettingsProvider().GetAll(AssetsType.Filter));
        }

        /// <summary>
        /// A report's current layout saved as a view (with the columns it shows and its filter) and marked as the one it
        /// opens with: the report opened again lists it among its views and applies it.
        /// </summary>
        [Fact]
        public void CurrentLayoutSavedAsAViewIsTheReportsViewNextTime()
        {
            if (!CreateMySqlDatabase())
                return;
            var report = new ReportViewModel(typeof(ItemContractSalesReport));
            Assert.NotNull(report.Menu);
            report.LoadViews();
            var save = new ViewManagerViewModel(report, report.Model.ValuesType, "ItemContractSalesData.ReportList.InitialView");
            save.New("bGF5b3V0", "[TotalValue] > 10");
            save.SelectedView.Description = "Big";
            save.SelectedView.IsDefault = true;
            save.VisibleColumns.Add(report.ModelColumns[0].FieldCaption);
            Assert.True(save.Save());

            var again = new ReportViewModel(typeof(ItemContractSalesReport));
            Assert.NotNull(again.Menu);
            again.LoadViews();
            RalnoRa.GC.Core.Model.LayoutView view = again.Views.Single(v => v.Description == "Big");
            Assert.Equal(view.ViewID, again.AppliedView);
            Assert.Equal("[TotalValue] > 10", view.AppliedFilter);
            Assert.Equal(new[] { report.ModelColumns[0].FieldName }, view.Details[typeof(ItemContractSalesData).FullName].VisibleColumns);
        }

        /// <summary>
        /// A report written as SQL in the dynamic report screen: saving checks its query, takes the fields it gives and
        /// stores it; opened as the ribbon opens dynamic reports (by its guid), it runs and gives the query's rows.
        /// </summary>
        [Fact]
        public void DynamicReportWrittenAsSqlIsStoredAndRuns()
        {
            if (!CreateMySqlDatabase())
                return;
            new EntityProvider(Db.CurrentDatabase).Save(new Entity { KeyId = "C1", Name = "Customer one" }, true);
            var screen = new DynamicReportViewModel();
            screen.Model.Name = "Customers";
            screen.SQLQuery = "SELECT KeyId, Name FROM Entities " + ReportQuery.WHERE_CLAUSE;
            screen.SQLQueryWhere = "WHERE KeyId = 'C1'";
            screen.SQLQueryOthers = "ORDER BY Name";
            screen.SaveEntity(null);
            Assert.False(screen.IsNew);
            Assert.Equal(new[] { "KeyId", "Name" }, screen.Fields.Select(f => f.Name));

            var report = new ReportViewModel(screen.Model.Guid);
            report.Model.Refresh();
            System.Data.DataRowView row = Assert.Single(report.Model.Values.Cast<System.Data.DataRowView>());
            Assert.Equal("Customer one", row["Name"]);

            // Given to group 5 only: a user of group 6 no longer lists it, one of group 5 does.
            AssetsGroupsPermissionsProvider.SetDatabaseContext(Db.CurrentDatabase);
            screen.Model.PermissionType = (int)PermissionTypes.UserGroups;
            screen.Model.PermissionGroups.Add(new UserGroupBE { Id = 5 });
            screen.SaveEntity(null);
            SystemSettings.CurrentUser = new UserBE { Id = 2, GroupId = 6, Preferences = new Preferences() };
            Assert.Empty(new RalnoRa.Presenter.DynamicReportPresenter(false).GetEntityList());
            SystemSettings.CurrentUser = new UserBE { Id = 3, GroupId = 5, Preferences = new Preferences() };
            Assert.Single(new RalnoRa.Presenter.DynamicReportPresenter(false).GetEntityList());
        }

        /// <summary>
        /// The dashboard's customer widgets: the top customers rank the period's buyers by their sales (returns and
        /// purchases left out), and the return rate gives what each customer returned of what they bought.
        /// </summary>
        [Fact]
        public void DashboardCustomerWidgetsRankCustomersAndTheirReturns()
        {
            if (!CreateMySqlDatabase())
                return;
            Db.CurrentDatabase.ExecuteCommand(
                "INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, InvoiceType) VALUES " +
                "(901, 'TS', 'Sale', 0, 1, 'FT'), (902, 'TR', 'Return', 0, 2, 'NC'), (904, 'TP', 'Purchase', 1, 1, 'FT');");
            DateTime today = DateTime.Today.AddHours(12);
            void Document(int type, string customer, decimal total) =>
                Db.CurrentDatabase.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, EntityKeyId, EntityDescription, Total) " +
                                                  "VALUES (UUID(), " + type + ", 1, 1, @date, @date, '" + customer + "', 'Name " + customer + "', " + total.ToString(System.Globalization.CultureInfo.InvariantCulture) + ");",
                    new System.Data.IDbDataParameter[] { Db.CurrentDatabase.CreateParameter("@date", today) });
            Document(901, "C1", 100m);
            Document(902, "C1", 25m);
            Document(901, "C2", 300m);
            Document(904, "C3", 999m);

            var top = new TopCustomersReport();
            top.Refresh();
            Assert.Equal(new[] { "C2 300", "C1 100" }, top.Values.Cast<WidgetTotalData>().Select(x => $"{x.KeyId} {x.Total:0}"));

            var returns = new CustomerReturnRateReport();
            returns.Refresh();
            Assert.Equal(new[] { "C1 100 25 25", "C2 300 0 0" }, returns.Values.Cast<CustomerReturnRateData>().Select(x => $"{x.EntityKeyId} {x.Sales:0} {x.Returns:0} {x.Rate:0}"));
        }

        /// <summary>
        /// The customer's summary: the customer's sales (with or without tax) and receipts of each month, a series a year
        /// (the year before last, last year, this year), January first; other customers' documents and purchases are left out.
        /// </summary>
        [Fact]
        public void CustomerSummaryGivesTheCustomersSalesAndReceiptsOfEachMonthOfThreeYears()
        {
            if (!CreateMySqlDatabase())
                return;
            Db.CurrentDatabase.ExecuteCommand(
                "INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, InvoiceType) VALUES " +
                "(901, 'TS', 'Sale', 0, 1, 'FT'), (904, 'TP', 'Purchase', 1, 1, 'FT'), (905, 'TE', 'Receipt', 2, 0, NULL);");
            DateTime january = new DateTime(DateTime.Today.Year, 1, 1, 12, 0, 0);
            AddLine("DocumentsBodys", 901, 71, january, 1, 123m);
            AddLine("DocumentsBodys", 901, 71, january.AddYears(-1).AddMonths(2), 1, 24.6m);
            AddLine("DocumentsBodys", 904, 71, january, 1, 1000m);
            Db.CurrentDatabase.ExecuteCommand("UPDATE DocumentsBodys SET EntityKeyId = 'C1';");
            AddLine("DocumentsBodys", 901, 71, january, 1, 500m);
            AddAccountDocument("ReceiptsHeaders", 905, "C1", january.AddYears(-2).AddMonths(11), january, 1, 80m, 0m);
            AddAccountDocument("ReceiptsHeaders", 905, "C2", january.AddYears(-2).AddMonths(11).AddTicks(1), january, 1, 999m, 0m);

            var sales = new TotalSalesByMonthForCustomerChartReport("C1", false);
            sales.Refresh();
            List<ChartSeries> salesSeries = sales.Series;
            Assert.Equal(3, salesSeries.Count);
            Assert.All(salesSeries, s => Assert.Equal(12, s.Values.Count));
            Assert.Equal(100m, ((TotalSalesByMonthForCustomerData)salesSeries[2].Values[0]).Total);
            Assert.Equal(20m, ((TotalSalesByMonthForCustomerData)salesSeries[1].Values[2]).Total);
            Assert.Equal(120m, salesSeries.Sum(s => s.Values.Cast<TotalSalesByMonthForCustomerData>().Sum(x => x.Total)));
            Assert.Equal(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(1), ((TotalSalesByMonthForCustomerData)salesSeries[0].Values[0]).Month);

            var receipts = new TotalReceiptsByMonthForCustomerChartReport("C1");
            receipts.Refresh();
            Assert.Equal(new[] { "0 11 80" }, receipts.Series.SelectMany((s, year) => s.Values.Cast<TotalReceiptsByMonthForCustomerData>().Select((x, month) => new { year, month, x.Total }))
                .Where(x => x.Total != 0).Select(x => $"{x.year} {x.month} {x.Total:0}"));
        }

        /// <summary>
        /// The ribbon's business account movements in the scheduler: each movement of the period becomes an appointment
        /// from its date to its payment date, named by its comment, at its account.
        /// </summary>
        [Fact]
        public void BusinessAccountMovementsShowInTheSchedulerFromTheirDateToTheirPayment()
        {
            if (!CreateMySqlDatabase())
                return;
            var db = Db.CurrentDatabase;
            db.ExecuteCommand("INSERT INTO BusinessAccounts (Id, Description, Name, Type) VALUES (7, 'Main bank', 'Bank', 0);" +
                              "INSERT INTO BusinessAccountLedger (BusinessAccountId, CreationDate, PaymentDate, EntityType, EntityKeyId, AccountHeadingId, AccountCategoryId, BalanceType, " +
                              "Amount, Comments, CurrencyId, CurrencyRate, DocReferences, DocumentTypeId, DocumentSerieId, DocumentNumber, IsManual) " +
                              "VALUES (7, @date, @paid, 0, '', 0, 0, 0, 40, 'Rent cheque', 1, 1, '', 0, 0, 0, 1);",
                new System.Data.IDbDataParameter[] { db.CreateParameter("@date", DateTime.Today.AddHours(9)), db.CreateParameter("@paid", DateTime.Today.AddDays(20)) });

            var viewModel = new RalnoRa.GC.Core.ViewModel.SchedulerReportViewModel(typeof(BusinessAccountReport));
            using (var shown = new System.Threading.ManualResetEventSlim())
            {
                viewModel.RaiseAppoitmentBEtoSchedulerAppointment += (s, e) => shown.Set();
                viewModel.Refresh(null);
                Assert.True(shown.Wait(TimeSpan.FromSeconds(30)));
            }
            SchedulerReportBaseData appointment = Assert.Single(viewModel.Appointments);
            Assert.Equal(new object[] { "Rent cheque", "Main bank", DateTime.Today.AddHours(9), DateTime.Today.AddDays(20) },
                new object[] { appointment.Subject, appointment.Location, appointment.StartTime, appointment.EndTime });
        }

        /// <summary>
        /// A report whose rows give their start and end as days (Date, which the scheduler's mapping accepts) shows each
        /// row as an appointment from its day to its end day.
        /// </summary>
        [Fact]
        public void ARowMappedByItsDaysShowsInTheScheduler()
        {
            if (!CreateMySqlDatabase())
                return;
            var viewModel = new RalnoRa.GC.Core.ViewModel.SchedulerReportViewModel(typeof(VisitDaysReport));
            using (var shown = new System.Threading.ManualResetEventSlim())
            {
                viewModel.RaiseAppoitmentBEtoSchedulerAppointment += (s, e) => shown.Set();
                viewModel.Refresh(null);
                Assert.True(shown.Wait(TimeSpan.FromSeconds(30)));
            }
            SchedulerReportBaseData appointment = Assert.Single(viewModel.Appointments);
            Assert.Equal(new object[] { "Visit", DateTime.Today, DateTime.Today.AddDays(1) }, new object[] { appointment.Subject, appointment.StartTime, appointment.EndTime });
        }

        [SchedulerReportMapping(nameof(Subject), nameof(Day), nameof(Until))]
        public class VisitDayData
        {
            public string Subject { get; set; }

            public Date Day { get; set; }

            public Date Until { get; set; }
        }

        public class VisitDaysReport : ReportBase
        {
            private System.Collections.IList _values = new List<VisitDayData>();

            public override string Name => "Visit days";

            public override System.Collections.IList Values => _values;

            public override Type ValuesType => typeof(VisitDayData);

            public override ReportQuery GetQuery() => new ReportQuery { Sql = "SELECT 'Visit' AS Subject, CURDATE() AS Day, CURDATE() + INTERVAL 1 DAY AS Until;" };

            public override System.Collections.IList GetValuesFromDataTable(System.Data.DataTable data) =>
                data.Rows.Cast<System.Data.DataRow>().Select(r => new VisitDayData { Subject = (string)r["Subject"], Day = (DateTime)r["Day"], Until = (DateTime)r["Until"] }).ToList();

            public override void SetValues(System.Collections.IList values) => _values = values;
        }

        /// <summary>
        /// A dynamic chart over a dynamic report, stored and read back as the dashboards read it, draws the report's rows:
        /// its argument and value columns as the chart's points, one series for each value of its series column.
        /// </summary>
        [Fact]
        public void DynamicChartDrawsItsDynamicReportsRows()
        {
            if (!CreateMySqlDatabase())
                return;
            new EntityProvider(Db.CurrentDatabase).Save(new Entity { KeyId = "C1", Name = "North" }, true);
            new EntityProvider(Db.CurrentDatabase).Save(new Entity { KeyId = "C2", Name = "South" }, true);
            var report = new DynamicReportData { Name = "Customers", ReportType = (int)GCReportType.DynamicReport, Query = new ReportQuery { Sql = "SELECT KeyId, Name, LENGTH(KeyId) + 1 AS Amount FROM Entities WHERE KeyId IN ('C1', 'C2')" } };
            Assert.True(new RalnoRa.Presenter.DynamicReportPresenter(false).Save(report, true));
            var chart = new DynamicChartData { Name = "Customer chart" };
            chart.SettingsEntity.DynamicReportGuid = report.Guid;
            chart.SettingsEntity.Argument = "KeyId";
            chart.SettingsEntity.Value = "Amount";
            chart.SettingsEntity.SerieMember = "Name";
            Assert.True(new RalnoRa.Presenter.DynamicChartPresenter().Save(chart, true));

            var viewModel = new ChartReportViewModel(Assert.Single(new RalnoRa.Presenter.DynamicChartPresenter().GetEntityList()));
            viewModel.Model.Refresh();
            Assert.True(viewModel.IsDynamicChart);
            Assert.Equal(new[] { "C1 3", "C2 3" }, viewModel.Model.Values.Cast<ChartPointData>().OrderBy(p => p.Argument).Select(p => $"{p.Argument} {p.Value:0}"));
            Assert.Equal(new[] { "North", "South" }, viewModel.ChartSeries.Select(s => s.DisplayName).OrderBy(n => n));
        }

        /// <summary>
        /// A dashboard stored with its widgets' settings (each widget's factory key and typed configuration) and its
        /// panels' layout is opened in the dashboard viewer with them; a dashboard of another user is not listed.
        /// </summary>
        [Fact]
        public void DashboardKeepsItsWidgetsSettingsForTheViewer()
        {
            if (!CreateMySqlDatabase())
                return;
            Guid widget = Guid.NewGuid();
            var dash = new RalnoRa.GC.Core.Model.DynamicDashboardData { Name = "Sales", UserId = 1, PermissionType = (int)PermissionTypes.CurrenUser, Config = new RalnoRa.GC.Core.Model.DynamicDashboardConfig { LayoutSettings = "panels" } };
            dash.Config.Configs[widget] = Tuple.Create("TopCustomersReportWidget", (IConfigExtended)new ReportWithParamWidgetConfig { Id = widget, RefreshRate = 60000, ParametersValues = new Dictionary<string, object> { { "Customer", "C1" } } });
            Assert.True(new RalnoRa.Presenter.DynamicDashboardPresenter().Save(dash, true));

            var viewer = new RalnoRa.GC.Core.ViewModel.DefaultGenericDashboardViewModel(Assert.Single(new RalnoRa.Presenter.DynamicDashboardPresenter().GetEntityList()), false);
            Assert.Equal("panels", viewer.LayoutSettings);
            var stored = Assert.IsType<ReportWithParamWidgetConfig>(viewer.DashboardData.Config.Configs[widget].Item2);
            Assert.Equal(new object[] { "TopCustomersReportWidget", 60000, "C1" }, new object[] { viewer.DashboardData.Config.Configs[widget].Item1, stored.RefreshRate, stored.ParametersValues["Customer"] });

            SystemSettings.CurrentUser = new UserBE { Id = 2, Preferences = new Preferences() };
            Assert.Empty(new RalnoRa.Presenter.DynamicDashboardPresenter().GetEntityList());
        }

        /// <summary>A report widget's settings saved with its description are read back with it.</summary>
        [Fact]
        public void AReportWidgetIsReadBackWithItsDescription()
        {
            var loaded = new ReportWidgetConfig();
            Assert.True(loaded.Deserialize(new ReportWidgetConfig { Id = Guid.NewGuid(), Description = "Top customers" }.Serialize()));
            Assert.Equal("Top customers", loaded.Description);
        }

        public void Dispose()
        {
            try
            {
                if (_database != null && Db.CurrentDatabase != null)
                    Db.CurrentDatabase.ExecuteCommand("DROP DATABASE IF EXISTS `" + _database + "`;");
                Db.CurrentDatabase?.Close();
            }
            finally
            {
                Db.CurrentDatabase = null;
                MySqlConnector.MySqlConnection.ClearAllPools();
                SystemSettings.CurrentUser = _user;
                Directory.Delete(_folder, true);
                Constant.PathConfig = _paths[0];
                Constant.PathDatabase = _paths[1];
                Constant.PathLog = _paths[2];
            }
        }
    }
}
