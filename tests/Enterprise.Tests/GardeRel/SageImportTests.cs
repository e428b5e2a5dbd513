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
        /// The wizard's mapping steps read the Sage source (a MariaDB database of the test holding Sage's
        /// tables) through the settings' external connection: the years that hold documents, newest first,
        /// and the receipt document types of customers apart from those of suppliers (Sage's PartyTypeCode).
        /// </summary>
        [Fact]
        public void MappingStepsReadTheSageSource()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            string source = "sage_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var connection = new ExternalConnectionConfig
            {
                ConnType = ExtConnType.MySQL, DbName = source, Server = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER"),
                Port = Convert.ToInt32(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PORT") ?? "3306"),
                User = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_USER") ?? "root", Password = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PASSWORD") ?? ""
            };
            Sage(connection, "", "CREATE DATABASE `" + source + "`");
            try
            {
                Sage(connection, source,
                    "CREATE TABLE SaleTransaction (CreateDate DATETIME)", "CREATE TABLE BuyTransaction (CreateDate DATETIME)", "CREATE TABLE StockTransaction (CreateDate DATETIME)",
                    "INSERT INTO SaleTransaction VALUES ('2023-03-01'), ('2024-05-02')", "INSERT INTO BuyTransaction VALUES ('2022-01-10'), ('2024-07-01')",
                    "CREATE TABLE Documents (TransDocumentID VARCHAR(10))", "CREATE TABLE DocumentsName (TransDocumentID VARCHAR(10), Description VARCHAR(50))",
                    "CREATE TABLE AccountTransaction (TransDocument VARCHAR(10), TransDocType INT, PartyTypeCode INT)",
                    "INSERT INTO Documents VALUES ('RC'), ('RF'), ('FT')", "INSERT INTO DocumentsName VALUES ('RC', 'Recibo'), ('RF', 'Pagamento'), ('FT', 'Fatura')",
                    "INSERT INTO AccountTransaction VALUES ('RC', 3, 0), ('RC', 3, 0), ('RF', 3, 1), ('FT', 1, 0)");
                var provider = new SageProvider(new SageConfig { ExtConnection = connection });

                Assert.Equal(new List<int> { 2024, 2023, 2022 }, provider.GetDocumentDates());
                Assert.Equal("RC=Recibo", string.Join(",", provider.GetReceiptsDocTypes(EDocumentType.Sales).Select(x => x.Key + "=" + x.Value)));
                Assert.Equal("RF=Pagamento", string.Join(",", provider.GetReceiptsDocTypes(EDocumentType.Purchase).Select(x => x.Key + "=" + x.Value)));
            }
            finally
            {
                Sage(connection, "", "DROP DATABASE IF EXISTS `" + source + "`");
            }
        }

        private static void Sage(ExternalConnectionConfig connection, string database, params string[] commands)
        {
            using (var cn = new MySqlConnection(string.Format("server={0};port={1};uid={2};pwd={3};database={4};", connection.Server, connection.Port, connection.User, connection.Password, database)))
            {
                cn.Open();
                foreach (string command in commands)
                    new MySqlCommand(command, cn).ExecuteNonQuery();
            }
        }
    }
}
