using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using GardeRel.Data;
using GardeRel.Entities;
using MySql.Data.MySqlClient;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GardeRel
{
    [Collection(CoreSettingsCollection.Name)]
    public class SageImportTests
    {
        /// <summary>
        /// The wizard's import of the Sage tables, as its last step runs it: the warehouses of the Sage source
        /// (a MariaDB database of the test) come into the product's database; one the product already has
        /// stays as it is (import only what does not exist), and a new one gets its load place from its address.
        /// </summary>
        [Fact]
        public void WarehousesOfTheSageSourceAreImported()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            using (var source = new SageSource(
                "CREATE TABLE Warehouse (WarehouseID INT, Description VARCHAR(50), AddressLine1 VARCHAR(50), AddressLine2 VARCHAR(50), CountryID VARCHAR(5), Postalcode VARCHAR(30))",
                "INSERT INTO Warehouse VALUES (1, 'Central', 'Rua A', NULL, 'PT', '4000-001 Porto'), (2, 'Loja', 'Rua B 5', '', 'PT', '1000-001 Lisboa')"))
            {
                var provider = new SageProvider(new SageConfig(new DatabaseParams()) { ExtConnection = source.Connection });
                List<string> errors;

                Assert.Equal(1, provider.InsertXDWarehouses(out errors));

                Assert.Empty(errors);
                Assert.Equal("2 de 2", provider.DetailProgress);
                var warehouses = new WarehouseProvider(db.Context).GetAll();
                Assert.Equal("Main", warehouses.Single(w => w.Id == 1).Description);
                Assert.Equal("Loja", warehouses.Single(w => w.Id == 2).Description);
                var place = new LoadUnloadAddressProvider(db.Context).GetAll().Single();
                Assert.Equal(2, place.WarehouseId);
                Assert.Equal("1000-001", place.PostalCode);
                Assert.Equal("Lisboa", place.City);
            }
        }

        /// <summary>
        /// The wizard's mapping steps read the Sage source through the settings' external connection: the
        /// years that hold documents, newest first, and the receipt document types of customers apart from
        /// those of suppliers (Sage's PartyTypeCode).
        /// </summary>
        [Fact]
        public void MappingStepsReadTheSageSource()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var source = new SageSource(
                "CREATE TABLE SaleTransaction (CreateDate DATETIME)", "CREATE TABLE BuyTransaction (CreateDate DATETIME)", "CREATE TABLE StockTransaction (CreateDate DATETIME)",
                "INSERT INTO SaleTransaction VALUES ('2023-03-01'), ('2024-05-02')", "INSERT INTO BuyTransaction VALUES ('2022-01-10'), ('2024-07-01')",
                "CREATE TABLE Documents (TransDocumentID VARCHAR(10))", "CREATE TABLE DocumentsName (TransDocumentID VARCHAR(10), Description VARCHAR(50))",
                "CREATE TABLE AccountTransaction (TransDocument VARCHAR(10), TransDocType INT, PartyTypeCode INT)",
                "INSERT INTO Documents VALUES ('RC'), ('RF'), ('FT')", "INSERT INTO DocumentsName VALUES ('RC', 'Recibo'), ('RF', 'Pagamento'), ('FT', 'Fatura')",
                "INSERT INTO AccountTransaction VALUES ('RC', 3, 0), ('RC', 3, 0), ('RF', 3, 1), ('FT', 1, 0)"))
            {
                var provider = new SageProvider(new SageConfig { ExtConnection = source.Connection });

                Assert.Equal(new List<int> { 2024, 2023, 2022 }, provider.GetDocumentDates());
                Assert.Equal("RC=Recibo", string.Join(",", provider.GetReceiptsDocTypes(EDocumentType.Sales).Select(x => x.Key + "=" + x.Value)));
                Assert.Equal("RF=Pagamento", string.Join(",", provider.GetReceiptsDocTypes(EDocumentType.Purchase).Select(x => x.Key + "=" + x.Value)));
            }
        }

        /// <summary>A Sage database of the test's own on the MariaDB server, with the tables the commands make; dropped at the end.</summary>
        private sealed class SageSource : IDisposable
        {
            public readonly ExternalConnectionConfig Connection;

            public SageSource(params string[] commands)
            {
                Connection = new ExternalConnectionConfig
                {
                    ConnType = ExtConnType.MySQL, DbName = "sage_test_" + Guid.NewGuid().ToString("N").Substring(0, 12),
                    Server = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER"),
                    Port = Convert.ToInt32(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PORT") ?? "3306"),
                    User = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_USER") ?? "root",
                    Password = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PASSWORD") ?? ""
                };
                Run("", "CREATE DATABASE `" + Connection.DbName + "`");
                Run(Connection.DbName, commands);
            }

            public void Dispose()
            {
                Run("", "DROP DATABASE IF EXISTS `" + Connection.DbName + "`");
            }

            private void Run(string database, params string[] commands)
            {
                using (var cn = new MySqlConnection(string.Format("server={0};port={1};uid={2};pwd={3};database={4};", Connection.Server, Connection.Port, Connection.User, Connection.Password, database)))
                {
                    cn.Open();
                    foreach (string command in commands)
                        new MySqlCommand(command, cn).ExecuteNonQuery();
                }
            }
        }
    }
}
