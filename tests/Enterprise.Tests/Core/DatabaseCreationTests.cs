using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// A new database is created from nothing, as the programs start it (IniFile, Db.Configure,
    /// Db.Connect, Db.InitializeDatabase without screens), on MariaDB and on SQLite; then the core's
    /// providers write and read back an item, an entity and a document in it. The MariaDB server
    /// comes from RALNORA_TEST_MYSQL_* (.ci/run starts one); without it the MariaDB test passes
    /// empty, unless RALNORA_TEST_MYSQL_REQUIRED is set.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DatabaseCreationTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ralnora-db-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _paths = { Constant.PathConfig, Constant.PathDatabase, Constant.PathLog };
        private string _mySqlDatabase;

        public DatabaseCreationTests()
        {
            Directory.CreateDirectory(_folder);
            Constant.PathConfig = _folder + Path.DirectorySeparatorChar;
            Constant.PathDatabase = _folder + Path.DirectorySeparatorChar;
            Constant.PathLog = _folder + Path.DirectorySeparatorChar;
            IniFile.LoadDefaultValues();
            IniFile.ConfigID = 1;
            IniFile.Terminal = 1;
            IniFile.CheckDatabase = "OFF";
            IniFile.VerifyDatabase = "OFF";
            IniFile.UsePreconfig = "OFF";
            Localization.Language = new Languages("EN");
        }

        [Fact]
        public void MySqlDatabaseIsCreatedFromNothingAndKeepsItemsEntitiesAndDocuments()
        {
            string server = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER");
            if (string.IsNullOrEmpty(server))
            {
                Assert.True(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_REQUIRED")), "RALNORA_TEST_MYSQL_SERVER is not set");
                return;
            }

            _mySqlDatabase = "ralnora_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            IniFile.DbType = DatabaseType.MySql;
            IniFile.DbServer = server;
            IniFile.DbPort = Convert.ToInt32(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PORT") ?? "3306");
            IniFile.DbUser = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_USER") ?? "root";
            IniFile.DbPassword = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PASSWORD") ?? string.Empty;
            IniFile.DbName = _mySqlDatabase;

            CreateAndRoundTrip();
        }

        [Fact]
        public void SqliteDatabaseIsCreatedFromNothingAndKeepsItemsEntitiesAndDocuments()
        {
            IniFile.DbType = DatabaseType.SQLite;
            IniFile.DbName = Path.Combine(_folder, "xd.db");

            CreateAndRoundTrip();

            Assert.True(File.Exists(IniFile.DbName));
        }

        /// <summary>A SQLite database asked for by name (CreateDatabase) is the file of that name, and the connection works on it.</summary>
        [Fact]
        public void SqliteDatabaseCreatedByNameIsItsFileAndIsWorkedOn()
        {
            var sqlite = new SqliteDA("first.db", null);
            sqlite.Open();
            sqlite.CreateDatabase("second.db");
            sqlite.ExecuteCommand("CREATE TABLE Notes (Id INT);");
            sqlite.Close();

            var second = new SqliteDA(Path.Combine(_folder, "second.db"), null);
            second.Open();
            Assert.True(second.TableExists("Notes"));
            second.Close();
        }

        [Fact]
        public void OlderSqliteFileGetsTheMissingTablesAndColumnsAndKeepsItsRows()
        {
            IniFile.DbType = DatabaseType.SQLite;
            IniFile.DbName = Path.Combine(_folder, "old.db");
            using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + IniFile.DbName + ",version=3"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "CREATE TABLE Items (Id INTEGER PRIMARY KEY AUTOINCREMENT, KeyId VARCHAR(25), Description VARCHAR(255));" +
                                          "INSERT INTO Items (KeyId, Description) VALUES ('OLD', 'Old item');";
                    command.ExecuteNonQuery();
                }
            }

            Db.Configure();
            Assert.Equal(0, Db.Connect());
            Db.InitializeDatabase(null, true);

            DbUniversal db = Db.CurrentDatabase;
            Assert.True(db.Connection().TableExists("Entities"));
            Assert.Equal("Old item", new ItemProvider(db).Get("OLD").Description);
            Assert.True(new ItemProvider(db).Save(new ItemBE { KeyId = "NEW", Description = "New item", RetailPrice1 = 1m }, true));
            Assert.Equal(1m, new ItemProvider(db).Get("NEW").RetailPrice1);
        }

        /// <summary>
        /// A MariaDB database made before an address's State, the customers' account MovementType and the communication log
        /// table came with the schema, at the schema version (whose steps do not run again): the next start adds them, so the
        /// age balances find their column, an address keeps its State and a logged communication reaches its report with its type.
        /// </summary>
        [Fact]
        public void OlderMySqlDatabaseGetsTheAddressStateAndTheCommunicationLogAtStart()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                db.Context.ExecuteCommand("ALTER TABLE EntityAddresses DROP COLUMN State; DROP TABLE EntityComunicationLog; ALTER TABLE CheckingAccountCustomers DROP COLUMN MovementType;");
                Db.InitializeDatabase(null, true);
                Assert.True(((MySqlDA)db.Context.Connection()).ColumnExists("CheckingAccountCustomers", "MovementType"));
                var address = new EntityAddress { Id = -1, EntityKeyId = "C1", AddressType = 1, AddressLine1 = "Rua 1", City = "Porto", PostalCode = "4000-001", State = "Douro" };
                Assert.True(new EntityAddressProvider(db.Context).Save(address, true));
                Assert.Equal("Douro", new EntityAddressProvider(db.Context).Get(address.Id).State);
                new EntityCommunicationLogProvider(db.Context).Save(new EntityCommunicationLog { KeyId = "C1", Type = EntityCommunicationType.TextMessage, SendDate = DateTime.Now });
                var report = new RalnoRa.GC.Reports.Reports.EntityCommunicationLogReport();
                report.Refresh();
                Assert.Equal(EntityCommunicationType.TextMessage, Assert.Single(report.Values.Cast<RalnoRa.GC.Reports.Reports.EntityCommunicationLogData>()).CommunicationType);
            }
        }

        /// <summary>
        /// A MariaDB database whose AGT history still keeps DocStatus as text letters, as MySqlInit202314 made it, is
        /// brought to version 440: the column becomes a number and a validated (V) and a cancelled (A) status stay 1 and 3.
        /// </summary>
        [Fact]
        public void AgtHistoryWithLetterStatusesKeepsThemWhenTheColumnBecomesANumber()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                db.Context.ExecuteCommand("DROP TABLE IF EXISTS AgtTransactionHistory;");
                db.Context.ExecuteCommand("CREATE TABLE AgtTransactionHistory (DocId INT(11) NULL, DocStatus VARCHAR(255) NULL, DocumentGuid VARCHAR(50) NULL);");
                db.Context.ExecuteCommand("INSERT INTO AgtTransactionHistory (DocId, DocStatus) VALUES (1, 'V'), (2, 'A');");

                ((MySqlDA)db.Context.Connection()).RunUpdateScripts(439);

                Assert.Equal(new[] { 1, 3 }, db.Context.GetDataTable("SELECT DocStatus FROM AgtTransactionHistory ORDER BY DocId;")
                    .Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToInt32(r[0])));
            }
        }

        /// <summary>
        /// A Brazilian MariaDB database whose items keep their ICMS tax as a position in the list of ICMS taxes (1 and 2,
        /// ids 5 and 6): the 202107 step stops on item B's update (here a trigger refuses it) and runs again at the next start;
        /// each item then holds its tax's id, none converted twice.
        /// </summary>
        [Fact]
        public void ItemTaxesInterruptedWhileTurnedIntoIdsAreTurnedOnceAtTheNextStart()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            FieldInfo country = typeof(SolroMex).GetField("_clientCountryCode", BindingFlags.Static | BindingFlags.NonPublic);
            object was = country.GetValue(null);
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                try
                {
                    country.SetValue(null, 55);
                    db.Context.ExecuteCommand("DELETE FROM FiscalTaxesBrazil; INSERT INTO FiscalTaxesBrazil (Id, Code, Type, InOrOut) VALUES (5, '00', 'ICMS', 'A'), (6, '10', 'ICMS', 'A');");
                    foreach (var (item, position) in new[] { ("A", 1), ("B", 2) })
                        new ItemTaxesBrazilProvider(db.Context).InsertOrUpdateTaxesBrazil(new ItemTaxesBrazil { ItemKeyId = item, IcmsCode = position });
                    var step = new MySqlInit202107((MySqlDA)db.Context.Connection());

                    db.Context.ExecuteCommand("CREATE TRIGGER ItemBIsBusy BEFORE UPDATE ON Items FOR EACH ROW IF NEW.KeyId = 'B' THEN SIGNAL SQLSTATE '45000'; END IF;");
                    Assert.ThrowsAny<Exception>(() => step.GetExecuteCommands());
                    db.Context.ExecuteCommand("DROP TRIGGER ItemBIsBusy;");
                    step.GetExecuteCommands();

                    Assert.Equal(new[] { 5, 6 }, new[] { "A", "B" }.Select(item => new ItemTaxesBrazilProvider(db.Context).Get(item).IcmsCode));
                }
                finally
                {
                    country.SetValue(null, was);
                }
            }
        }

        /// <summary>
        /// A new MariaDB database of a Portuguese client is refused at its first start (its document
        /// counters are not signed); the mark this terminal set while starting is taken off, so the
        /// other terminals are not told that it is still updating the database.
        /// </summary>
        [Fact]
        public void RefusedPortugueseMySqlDatabaseLeavesNoUpdateMark()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            _mySqlDatabase = "ralnora_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            IniFile.DbType = DatabaseType.MySql;
            IniFile.DbServer = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER");
            IniFile.DbPort = Convert.ToInt32(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PORT") ?? "3306");
            IniFile.DbUser = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_USER") ?? "root";
            IniFile.DbPassword = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PASSWORD") ?? string.Empty;
            IniFile.DbName = _mySqlDatabase;
            Db.Configure();
            Assert.Equal(0, Db.Connect());
            GlobalVars.GlobalShownMySqlVersionCheck = true;

            Assert.Throws<RalnoRa.Exceptions.CountersNotSignedException>(() =>
                Db.CurrentDatabase.InitializeDatabase(null, true, SolroMex.XDProgram, CountryCode.Portugal, string.Empty));
            Assert.Equal(0, Convert.ToInt32(Db.CurrentDatabase.ExecuteScalarCommand("SELECT COUNT(*) FROM updatecheck;")));
        }

        private void CreateAndRoundTrip()
        {
            Db.Configure();
            Assert.Equal(0, Db.Connect());
            try
            {
                Db.InitializeDatabase(null, true);
            }
            catch (RalnoRa.Exceptions.MySqlServerNotRecommendedVersion)
            {
                // The programs ask whether to go on with this server version, and on yes start
                // again with the question marked as shown.
                GlobalVars.GlobalShownMySqlVersionCheck = true;
                Db.InitializeDatabase(null, true);
            }

            DbUniversal db = Db.CurrentDatabase;
            foreach (string table in new[] { "Items", "Entities", "DocumentsHeaders", "DocumentsBodys", "XConfig", "XConfigDocumentsTypes" })
            {
                Assert.True(db.Connection().TableExists(table), table);
            }
            Assert.NotNull(new EntityProvider(db).Get("0"));

            var item = new ItemBE { KeyId = "TST1", Description = "Test item", RetailPrice1 = 2.5m, NetPrice1 = 2.03m, Tax1 = 1, GroupId = 1 };
            Assert.True(new ItemProvider(db).Save(item, true));
            ItemBE readItem = new ItemProvider(db).Get("TST1");
            Assert.Equal("Test item", readItem.Description);
            Assert.Equal(2.5m, readItem.RetailPrice1);

            var entity = new Entity { KeyId = "C1", Name = "Test customer", Vat = "123456789", City = "Porto" };
            Assert.True(new EntityProvider(db).Save(entity, true));
            Entity readEntity = new EntityProvider(db).Get("C1");
            Assert.Equal("Test customer", readEntity.Name);
            Assert.Equal("Porto", readEntity.City);

            // The next start finds the database and only brings it up to date: nothing is lost and
            // no update script runs twice.
            Db.InitializeDatabase(null, true);
            Assert.Equal("Test item", new ItemProvider(db).Get("TST1").Description);

            // The programs load their configuration lists before any sale (in the order of
            // GlobalVars.LoadInitialConfigurations).
            GlobalVars.LoadXConfig();
            Assert.Equal(1, GlobalVars.GlobalXConfigBE.RegionId);
            GlobalVars.LoadTerminalConfig();
            GlobalVars.LoadPaymentConfig();
            GlobalVars.LoadTaxes();
            GlobalVars.LoadWarehouses();
            GlobalVars.LoadListPaymentTypes();
            GlobalVars.LoadListPaymentModes();
            GlobalVars.LoadCurrency();
            GlobalVars.LoadListItemsUnits();
            GlobalVars.LoadListItemGroups();
            GlobalVars.LoadListItemBE();
            GlobalVars.LoadListBusinessAccount();
            GlobalVars.LoadListEntities();
            GlobalVars.LoadListXConfigDocumentsSeries();
            GlobalVars.LoadListXConfigDocumentsCounters();
            GlobalVars.LoadListXConfigDocumentsTypes();
            XConfigTaxesBE vat = new TaxCodeProvider(db).GetPrimaryTax(readItem.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
            Assert.Equal(23m, vat.Tax);
            // As the sale managers do: the type and series are set both as ids and as entities.
            XConfigDocumentsTypesBE invoice = new DocumentTypeProvider(db).Get("FT");
            XConfigDocumentsSeriesBE series = new DocumentSeriesProvider(db).Get(1);
            var document = new SalesDocument
            {
                Type = invoice.Id,
                TypeEntity = invoice,
                Series = series.Id,
                SeriesEntity = series,
                Number = 1,
                CreateDate = DateTime.Today,
                Account = readEntity,
                PaymentType = new PaymentTypeProvider(db).Get(1),
                Currency = GlobalVars.GlobalActualCurrency
            };
            document.Details.Add(new SalesDocumentDetail
            {
                Item = readItem,
                ItemKeyId = readItem.KeyId,
                Description = readItem.Description,
                Quantity = 2,
                Price = new CommonStructures.Price { NetPrice = 2.03m, TaxIncludedPrice = 2.5m },
                TaxValue = new TaxValue(vat)
            });
            Assert.True(new SalesDocumentProvider(db).Save(document, true));
            SalesDocument readDocument = new SalesDocumentProvider(db).Get<SalesDocument>(document.Guid);
            Assert.Equal("C1", readDocument.Entity.KeyId);
            SalesDocumentDetail readDetail = Assert.Single(readDocument.Details);
            Assert.Equal("TST1", readDetail.Item.KeyId);
            Assert.Equal(2m, readDetail.Quantity);
        }

        public void Dispose()
        {
            try
            {
                if (_mySqlDatabase != null && Db.CurrentDatabase != null)
                {
                    Db.CurrentDatabase.ExecuteCommand("DROP DATABASE IF EXISTS `" + _mySqlDatabase + "`;");
                }
                if (Db.CurrentDatabase != null)
                {
                    Db.CurrentDatabase.Close();
                }
            }
            finally
            {
                Db.CurrentDatabase = null;
                Mono.Data.Sqlite.SqliteConnection.ClearAllPools();
                MySqlConnector.MySqlConnection.ClearAllPools();
                Directory.Delete(_folder, true);
                Constant.PathConfig = _paths[0];
                Constant.PathDatabase = _paths[1];
                Constant.PathLog = _paths[2];
            }
        }
    }
}
