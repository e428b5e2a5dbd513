using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The table rules the waiter handhelds and the table transfer rest on: zones whose tables
    /// belong to the first employee, the history of moved lines, the kitchen display's transfer
    /// message, the table discount the lines carry and the customer found by card.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class TableRulesTests
    {
        private static void AddTable(DbUniversal db, int id, int initialUser)
        {
            new SaleZoneAreaObjectBO(db).DbInsert(new SaleZoneAreaObjectBE
            {
                Id = id,
                SaleZoneAreaId = (int)DefaultSaleZones.FreeSell,
                Description = "T" + id,
                CustomerKeyId = "0",
                LoginDate = DateTime.Now,
                LogoutDate = DateTime.Now
            });
            if (initialUser > 0)
                new SaleZoneAreaObjectBO(db).MarkBoardUserExclusivity(id, initialUser);
        }

        /// <summary>
        /// Zone 1..10 keeps its tables for the first employee (the flag is saved, changed and read
        /// back by both readers), zone 11..20 does not: employee 7 holds table 3, so employee 8 finds
        /// table 5 of the same zone held by 7, employee 7 itself finds nothing held by another, and
        /// a table of no zone is never held.
        /// </summary>
        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySql)]
        public void ZoneOfTheFirstEmployeeIsHeldByThatEmployee(int type)
        {
            if (type == DatabaseType.MySql && !SalesDatabase.MySqlConfigured())
                return;
            using (var database = new SalesDatabase(type))
            {
                DbUniversal db = database.Context;
                new BoardZoneProvider(db).SaveBoardsZones(new List<BoardZoneBE>
                {
                    new BoardZoneBE { Terminal = 1, Description = "Terrace", InitialValue = 1, FinalValue = 10, ItemPrice = 1, AuthorizedEmployees = "", AuthorizedTerminals = "", InitialUserOnly = true },
                    new BoardZoneBE { Terminal = 1, Description = "Room", InitialValue = 11, FinalValue = 20, ItemPrice = 1, AuthorizedEmployees = "", AuthorizedTerminals = "", InitialUserOnly = true }
                });
                // The room is then opened to everyone, as the zones screen saves a change.
                BoardZoneBE room = new BoardZoneProvider(db).GetAll().Single(z => z.Description == "Room");
                room.InitialUserOnly = false;
                new BoardZoneProvider(db).Update(room);

                List<BoardZoneBE> zones = new BoardZoneProvider(db).GetAll();
                Assert.Equal(new[] { true, false }, zones.Select(z => z.InitialUserOnly));
                Assert.Equal(new[] { true, false }, db.BoardZoneSelectAll().OrderBy(z => z.InitialValue).Select(z => z.InitialUserOnly));

                AddTable(db, 3, 7);
                AddTable(db, 5, 0);
                AddTable(db, 12, 9);

                var provider = new BoardZoneProvider(db);
                Assert.True(provider.HasTablesInUseByAnotherEmployee(8, 5, out int holder));
                Assert.Equal(7, holder);
                Assert.False(provider.HasTablesInUseByAnotherEmployee(7, 5, out holder));
                Assert.Equal(0, holder);
                Assert.False(provider.HasTablesInUseByAnotherEmployee(8, 50, out holder));

                // Closing the table frees it (InitialUser back to 0): nobody holds the zone.
                db.ExecuteCommand("UPDATE XConfigSaleZonesAreaObjects SET InitialUser = 0 WHERE Id = 3;");
                Assert.False(provider.HasTablesInUseByAnotherEmployee(8, 5, out holder));
            }
        }

        /// <summary>
        /// A line moved from table 4 to table 9 is kept in the history and read back by date.
        /// </summary>
        [Fact]
        public void MovedLineIsKeptInTheHistory()
        {
            using (var database = new SalesDatabase())
            {
                var provider = new TransactionHistoryProvider(database.Context);
                provider.Insert(new TransactionHistoryBE
                {
                    InitialTable = 4, FinalTable = 9, Employee = 1, ItemKeyId = "A", Quantity = 2, TransactionValue = 20m,
                    Date = DateTime.Now, Function = "TRANMESA", EntityKeyId = "0", EntityDescription = "Final customer"
                });

                TransactionHistoryBE read = provider.GetAll(DateTime.Today, DateTime.Today.AddDays(1)).Single();
                Assert.Equal(4, read.InitialTable);
                Assert.Equal(9, read.FinalTable);
                Assert.Equal("A", read.ItemKeyId);
                Assert.Equal(2m, read.Quantity);
                Assert.Equal(20m, read.TransactionValue);
                Assert.Equal("TRANMESA", read.Function);
            }
        }

        /// <summary>
        /// The kitchen displays learn that lines moved: the message names the destination table
        /// (from the lines) and the source table; a line split onto the destination as a new line
        /// carries the guid it had on the source, a line moved whole keeps its own; the printers
        /// the lines go to are kept.
        /// </summary>
        [Fact]
        public void TransferMessageLinksMovedLinesToTheLinesSent()
        {
            Guid sent = Guid.NewGuid();
            var split = new DocumentBodyBE { Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 9, OrderNumber = 31, ItemKeyId = "A", ItemDescription = "Item A", Quantity = 1, Terminal = 2 };
            var whole = new DocumentBodyBE { Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 9, OrderNumber = 31, ItemKeyId = "B", ItemDescription = "Item B", Quantity = 3, Terminal = 2 };
            var lines = new List<DocumentBodyBE> { split, whole };
            System.Data.DataTable table = lines.ToDataTable();
            table.Columns.Add("Printer2", typeof(bool));
            table.Rows[0]["Printer2"] = true;

            MobileKitchenOrder order = KitchenDisplay.BuildTransferOrder(table, 4, new List<TransferedBody> { new TransferedBody(sent, split) });

            Assert.Equal(9, order.TableNumber);
            Assert.Equal(4, order.TransferredFromTable);
            Assert.Equal(31, order.OrderId);
            Assert.Equal(2, order.TerminalId);
            Assert.Equal(new[] { "A", "B" }, order.Content.Select(c => c.ItemKeyId));
            Assert.Equal(new[] { 1m, 3m }, order.Content.Select(c => c.Quantity));
            Assert.Equal(sent, order.Content[0].OriginalGuid);
            Assert.Equal(split.Guid, order.Content[0].Guid);
            Assert.Equal(whole.Guid, order.Content[1].OriginalGuid);
            Assert.True(order.Content[0].Printers[1]);
            Assert.False(order.Content[1].Printers[1]);
            Assert.True(order.Printers[1]);
            Assert.Null(KitchenDisplay.BuildTransferOrder(lines.Take(0).ToList().ToDataTable(), 4, null));
        }

        /// <summary>
        /// An order taken by a user who is not in the employee list (user 5) goes to the kitchen
        /// displays like any other: sending it does not fail.
        /// </summary>
        [Fact]
        public void OrderOfAUserMissingFromTheEmployeeListGoesThrough()
        {
            using (var database = new SalesDatabase())
            {
                AddTable(database.Context, 9, 0);
                var line = new DocumentBodyBE { Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 9, OrderNumber = 31, CreationUserId = 5, ItemKeyId = "A", ItemDescription = "Item A", Quantity = 1, Terminal = 2 };
                System.Data.DataTable table = new List<DocumentBodyBE> { line }.ToDataTable();
                table.Columns.Add("FollowItem");
                for (int j = 1; j <= 20; j++)
                {
                    table.Columns.Add("Printer" + j);
                    table.Columns.Add("XTPrinter" + j);
                    table.Columns.Add("XUPrinter" + j);
                }

                Assert.Null(Record.Exception(() => KitchenDisplay.SendOrders(table)));
            }
        }

        /// <summary>
        /// The table discount the lines carry is the last ordinary line's: shipment costs (10)
        /// and type 23 lines don't carry it; no lines, no discount.
        /// </summary>
        [Fact]
        public void TableDiscountIsTheOneOrdinaryLinesCarry()
        {
            var lines = new List<DocumentBodyBE>
            {
                new DocumentBodyBE { ItemType = 0, DiscountValue = 10m },
                new DocumentBodyBE { ItemType = 0, DiscountValue = 15m },
                new DocumentBodyBE { ItemType = 10, DiscountValue = 0m },
                new DocumentBodyBE { ItemType = 23, DiscountValue = 0m }
            };
            Assert.Equal(15m, lines.GetDiscountValue());
            Assert.Equal(0m, lines.Where(l => l.ItemType == 10).ToList().GetDiscountValue());
            Assert.Equal(0m, new List<DocumentBodyBE>().GetDiscountValue());
        }

        /// <summary>
        /// A checking-account card finds its customer; an unknown card finds none.
        /// </summary>
        [Fact]
        public void CustomerIsFoundByCardNumber()
        {
            using (var database = new SalesDatabase())
            {
                var provider = new EntityProvider(database.Context);
                Entity customer = provider.Get("C1");
                customer.CustomerCardNumber = 4711;
                provider.Save(customer, false);

                Assert.Equal("C1", provider.GetCustomerByCardNumber(4711)?.KeyId);
                Assert.Null(provider.GetCustomerByCardNumber(4712));
            }
        }
    }
}
