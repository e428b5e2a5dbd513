using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Enterprise.Tests.Core;
using GardeRel.Data;
using GardeRel.Entities;
using GardeRel.Utils;
using GardeRel.ViewModel;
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
        /// The wizard's import as its last slide runs it: with the source tested and the warehouses chosen, the
        /// view model imports them in the background from the Sage source (a MariaDB database of the test);
        /// one the product already has stays as it is (import only what does not exist), and a new one gets
        /// its load place from its address.
        /// </summary>
        [Fact]
        public void ChosenTablesAreImportedFromTheSageSource()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            using (var source = new SageSource(
                "CREATE TABLE Warehouse (WarehouseID INT, Description VARCHAR(50), AddressLine1 VARCHAR(50), AddressLine2 VARCHAR(50), CountryID VARCHAR(5), Postalcode VARCHAR(30))",
                "INSERT INTO Warehouse VALUES (1, 'Central', 'Rua A', NULL, 'PT', '4000-001 Porto'), (2, 'Loja', 'Rua B 5', '', 'PT', '1000-001 Lisboa')"))
            {
                var viewModel = new SageConverterViewModel();
                Copy(source.Connection, viewModel.Connection);
                Assert.False(viewModel.HasConnectionChanged());
                Assert.True(viewModel.TestConnection());
                Assert.True(viewModel.HasConnectionChanged());
                viewModel.ImportTablesValue = ImportTables.Warehouses;
                var completed = new ManualResetEventSlim();
                viewModel.ImportCompleted += (sender, e) => completed.Set();

                viewModel.BeginImport();

                Assert.True(completed.Wait(60000));
                Assert.Empty(viewModel.ErrorList);
                Assert.Equal("Armazéns: 1", viewModel.ImportDetails.Trim());
                var warehouses = new WarehouseProvider(db.Context).GetAll();
                Assert.Equal("Armazém", warehouses.Single(w => w.Id == 1).Description);
                Assert.Equal("Loja", warehouses.Single(w => w.Id == 2).Description);
                var place = new LoadUnloadAddressProvider(db.Context).GetAll().Single();
                Assert.Equal(2, place.WarehouseId);
                Assert.Equal("1000-001", place.PostalCode);
                Assert.Equal("Lisboa", place.City);
            }
        }

        /// <summary>
        /// The item suppliers' prices of the Sage source replace the product's (Sage's supplier numbers under
        /// the supplier prefix, as the suppliers are imported); an empty source leaves them as they are.
        /// </summary>
        [Fact]
        public void ItemSuppliersOfTheSageSourceReplaceTheProducts()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            using (var source = new SageSource(
                "CREATE TABLE ItemSupplier (ItemID VARCHAR(25), SizeID INT, SupplierID INT, ReorderID VARCHAR(25), CostPrice DECIMAL(18,6), TaxIncludedCostPrice DECIMAL(18,6), " +
                "CostPriceDate DATETIME, CurrencyID VARCHAR(3), CurrencyExchange DECIMAL(18,6), Discount1 DECIMAL(18,6), Discount2 DECIMAL(18,6), Discount3 DECIMAL(18,6), MinOrder DECIMAL(18,6))"))
            {
                var suppliers = new ItemSupplierProvider(db.Context);
                suppliers.Save(new ItemSupplier { ItemId = "B", SupplierId = "F9", SupplierItemId = "OLD" });
                var provider = new SageProvider(new SageConfig { ExtConnection = source.Connection });
                List<string> errors;

                Assert.Equal(0, provider.ImportItemSupplier(0, out errors));
                Assert.Single(suppliers.GetAll());

                source.Run("INSERT INTO ItemSupplier VALUES ('A', 0, 5, 'REF-A', 8.13, 10, '2024-02-01', 'EUR', 1, 5, 0, 0, 2)");
                Assert.Equal(1, provider.ImportItemSupplier(0, out errors));

                Assert.Empty(errors);
                ItemSupplier imported = suppliers.GetAll().Single();
                Assert.Equal(new[] { "A", "F5", "REF-A" }, new[] { imported.ItemId, imported.SupplierId, imported.SupplierItemId });
                Assert.Equal(8.13m, imported.NetPrice);
                Assert.Equal(5m, imported.Discount1);
            }
        }

        /// <summary>
        /// The mapping slides read the Sage source: the years that hold documents, newest first, and the
        /// document types of the chosen kind of documents only (Sage's TransDocType; with sales the customers' receipts,
        /// not the payments to suppliers), which must all be given a type of the product before the wizard goes on.
        /// </summary>
        [Fact]
        public void DocumentMappingListsTheTypesOfTheChosenDocuments()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var source = new SageSource(
                "CREATE TABLE SaleTransaction (TransDocument VARCHAR(10), CreateDate DATETIME)", "CREATE TABLE BuyTransaction (TransDocument VARCHAR(10), CreateDate DATETIME)",
                "CREATE TABLE StockTransaction (TransDocument VARCHAR(10), CreateDate DATETIME)",
                "INSERT INTO SaleTransaction VALUES ('FT', '2023-03-01'), ('FT', '2024-05-02')", "INSERT INTO BuyTransaction VALUES ('VFA', '2022-01-10'), ('VFA', '2024-07-01')",
                "CREATE TABLE Documents (TransDocumentID VARCHAR(10), TransDocType INT)", "CREATE TABLE DocumentsName (TransDocumentID VARCHAR(10), Description VARCHAR(50))",
                "CREATE TABLE AccountTransaction (TransDocument VARCHAR(10), PartyTypeCode INT)", "INSERT INTO AccountTransaction VALUES ('RC', 0), ('PG', 1)",
                "INSERT INTO Documents VALUES ('FT', 1), ('VFA', 0), ('RC', 3), ('PG', 3)",
                "INSERT INTO DocumentsName VALUES ('FT', 'Fatura'), ('VFA', 'Fatura de fornecedor'), ('RC', 'Recibo'), ('PG', 'Pagamento')"))
            {
                var viewModel = new SageConverterViewModel();
                Copy(source.Connection, viewModel.Connection);
                viewModel.ImportDocumentsValue = ImportDocuments.Sales;

                viewModel.LoadDates();
                viewModel.LoadDocuments();

                Assert.Equal(new List<int> { 2024, 2023, 2022 }, viewModel.Years);
                Assert.Equal("FT=Fatura,RC=Recibo", string.Join(",", viewModel.DocumentsMapping.Select(x => x.SageKey + "=" + x.Description)));
                Assert.False(viewModel.DocumentsSelected());
                viewModel.DocumentsMapping[0].XDId = 1;
                viewModel.DocumentsMapping[1].XDId = 2;
                Assert.True(viewModel.DocumentsSelected());
            }
        }

        /// <summary>
        /// A customer receipt of the Sage source settles the invoice the document import brought in (found by its
        /// "Importado de" note): the receipt is numbered in the series and stored with the invoice as its paid line,
        /// paid in cash (the source has no tender lines), what the invoice owes goes down and the customer's account
        /// gets the credit. A receipt of a type not chosen is passed over.
        /// </summary>
        [Fact]
        public void ReceiptsOfTheSageSourceSettleTheImportedInvoices()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            using (var source = new SageSource(
                "CREATE TABLE AccountTransaction (TransDocument VARCHAR(10), TransSerial VARCHAR(10), TransDocNumber INT, PartyTypeCode INT, PartyID VARCHAR(25), PartyFederalTaxID VARCHAR(25), " +
                "CreateDate DATETIME, CreateTime DATETIME, SystemEntryDate DATETIME, PartyName VARCHAR(50), PartyAddress1 VARCHAR(50), PartyAddress2 VARCHAR(50), PartyCountryID VARCHAR(5), " +
                "PartyPostalCode VARCHAR(30), SalesmanID INT, TotalAmount DECIMAL(18,2), TotalNetAmount DECIMAL(18,2), TotalOtherDebit DECIMAL(18,2), TotalDiscountAmount DECIMAL(18,2), " +
                "TotalRetentionAmount DECIMAL(18,2), TotalExchangeDifference DECIMAL(18,2), Comments VARCHAR(50), CurrencyFactor DECIMAL(18,6))",
                "INSERT INTO AccountTransaction VALUES ('RC', 'A', 3, 0, 'C1', '123456789', '2024-03-01', '2024-03-01 10:00', '2024-03-01', 'Customer', 'Rua A', '', 'PT', '4000-001 Porto', 1, 60, 60, 0, 0, 0, 0, '', 1), " +
                "('RX', 'A', 4, 0, 'C1', '123456789', '2024-03-02', '2024-03-02 10:00', '2024-03-02', 'Customer', 'Rua A', '', 'PT', '4000-001 Porto', 1, 10, 10, 0, 0, 0, 0, '', 1)",
                "CREATE TABLE AccountTransactionDetails (TransDocument VARCHAR(10), TransSerial VARCHAR(10), TransDocNumber INT, PartyID VARCHAR(25), DocSerial VARCHAR(10), DocID VARCHAR(10), " +
                "DocNumber INT, DocContractReference VARCHAR(25), DocCreateDate DATETIME, DocDeferredPaymentDate DATETIME, TotalPendingAmount DECIMAL(18,2), TotalOriginalAmount DECIMAL(18,2), " +
                "TotalPayedAmount DECIMAL(18,2), TotalDiscountAmount DECIMAL(18,2), TotalDiscountPercent DECIMAL(18,2), RetentionPayedAmount DECIMAL(18,2), DocCurrencyFactor DECIMAL(18,6))",
                "INSERT INTO AccountTransactionDetails VALUES ('RC', 'A', 3, 'C1', 'A', 'FA', 5, '', '2024-02-01', '2024-03-01', 40, 100, 60, 0, 0, 0, 1)",
                "CREATE TABLE Tender (TenderID INT, TenderType INT, SAFTPaymentMechanism VARCHAR(5))",
                "CREATE TABLE TenderLineItem (TransSerial VARCHAR(10), TransDocument VARCHAR(10), TransDocNumber INT, CreateDate DATETIME, SalesmanID INT, PartyTypeCode INT, PartyID VARCHAR(25), " +
                "PartyName VARCHAR(50), Amount DECIMAL(18,2), TenderID INT, CurrencyFactor DECIMAL(18,6))"))
            {
                db.Context.ExecuteCommand("INSERT INTO XConfigDocumentsTypes (EntityType, Description, CheckingAccountFlow, StockFlow, KeyId, DocumentType, CashierFlow, InvoiceType) VALUES (0, 'Receipt', 2, 0, 'RE', 2, 0, 'RE')");
                GlobalVars.LoadListXConfigDocumentsTypes();
                GlobalVars.GlobalListPaymentType.First(x => x.Id == 1).PaymentMechanism = "NU";
                XConfigDocumentsTypesBE invoice = GlobalVars.GlobalListXConfigDocumentsTypes.First(x => x.KeyId == "FT");
                XConfigDocumentsTypesBE receipt = GlobalVars.GlobalListXConfigDocumentsTypes.First(x => x.InvoiceType == "RE");
                var header = new DocumentHeaderBE
                {
                    Guid = Guid.NewGuid(), DocumentTypeId = invoice.Id, DocumentKeyId = invoice.KeyId, InvoiceType = invoice.InvoiceType ?? "", SerieId = 1, Number = 5,
                    EntityKeyId = "C1", EntityDescription = "Customer", Total = 100, DueValue = 100, CreationDate = new DateTime(2024, 2, 1), CloseDate = new DateTime(2024, 2, 1),
                    DueDate = new DateTime(2024, 3, 1), OsDate = DateTime.Now, CheckingAccountFlow = 1, Terminal = 1, CurrencyId = 1, CurrencyRate = 1, ATCUD = "0", Obs = "Importado de FA A/5"
                };
                Assert.True(new SalesDocumentProvider(db.Context).DocumentHeaderInsert(header, "DocumentsHeaders") > 0);

                int imported = new SageProvider(new SageConfig { ExtConnection = source.Connection })
                    .ImportReceiptDocuments(EntityBaseType.Customer, new Dictionary<string, int> { { "RC", receipt.Id } }, 1, 2024, out List<string> errors);

                Assert.Empty(errors);
                Assert.Equal(1, imported);
                ReceiptHeaderBE stored = new ReceiptDocumentProvider(db.Context).ReceiptHeaderSelect(1, 1, receipt.Id);
                Assert.Equal(new object[] { "C1", 60m }, new object[] { stored.EntityKeyId, stored.Total });
                Assert.Equal(5, stored.ReceiptBodyList.Single().Number);
                Assert.Equal("NU", stored.ReceiptPaymentDetailList.Single().PaymentMechanism);
                Assert.Equal(40m, Convert.ToDecimal(db.Context.ExecuteScalarCommand("SELECT DueValue FROM DocumentsHeaders WHERE Number = 5")));
                Assert.Equal(60m, new CheckingAccountCustomerProvider(db.Context).GetCustomerBalance("C1"));
            }
        }

        private static void Copy(ExternalConnectionConfig from, ExternalConnectionConfig to)
        {
            to.ConnType = from.ConnType;
            to.Server = from.Server;
            to.Port = from.Port;
            to.User = from.User;
            to.Password = from.Password;
            to.DbName = from.DbName;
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

            public void Run(params string[] commands)
            {
                Run(Connection.DbName, commands);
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
