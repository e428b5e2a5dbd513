using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    internal static partial class CommonDataAccess
    {
        private static IDbDataParameter P(ISqlDA db, string name, object value)
        {
            return db.CreateParameter(name, value ?? DBNull.Value);
        }

        private static bool Flag(object value)
        {
            return value != DBNull.Value && value != null && Convert.ToInt32(value) != 0;
        }

        #region Printers (XConfigPrinters; the name of printer N is XConfig.PrinterN)

        public static int PrinterManagerInsertOrUpdate(ISqlDA db, PrinterManagerBE printer)
        {
            IDbDataParameter[] parameters =
            {
                P(db, "@p_id", printer.Id), P(db, "@p_configId", printer.ConfigId), P(db, "@p_description", printer.Description),
                P(db, "@p_driver", printer.Driver), P(db, "@p_driverId", printer.DriverId), P(db, "@p_port", printer.Port),
                P(db, "@p_reportConfiguration", printer.ReportConfiguration), P(db, "@p_redirected", printer.Redirected),
                P(db, "@p_usePrinter", printer.UsePrinter), P(db, "@p_invertPrinting", printer.InvertPrinting),
                P(db, "@p_terminal", printer.Terminal), P(db, "@p_numberCopies", printer.NumberCopies), P(db, "@p_syncStamp", DateTime.Now)
            };
            // The printer number names the XConfig column, as for the sale points.
            return db.ExecuteCommand("update XConfig set Printer" + printer.Id + @" = @p_description where Id = @p_configId;
                delete from XConfigPrinters where Id = @p_id and ConfigId = @p_configId;
                insert into XConfigPrinters (Id, ConfigId, Driver, DriverId, Port, ReportConfiguration, Redirected, UsePrinter, InvertPrinting, Terminal, NumberCopies, SyncStamp)
                values (@p_id, @p_configId, @p_driver, @p_driverId, @p_port, @p_reportConfiguration, @p_redirected, @p_usePrinter, @p_invertPrinting, @p_terminal, @p_numberCopies, @p_syncStamp);", parameters);
        }

        public static int PrinterManagerDelete(ISqlDA db, PrinterManagerBE printer)
        {
            return db.ExecuteCommand("update XConfig set Printer" + printer.Id + " = NULL where Id = @p_configId; delete from XConfigPrinters where Id = @p_id and ConfigId = @p_configId;",
                new[] { P(db, "@p_id", printer.Id), P(db, "@p_configId", printer.ConfigId) });
        }

        /// <summary>
        /// The printer of the configuration, or null.
        /// </summary>
        public static PrinterManagerBE PrinterManagerSelect(ISqlDA db, int printerId, int configId)
        {
            DataRow row = db.GetDataRow("select * from XConfigPrinters where Id = @p_id and ConfigId = @p_configId;", new[] { P(db, "@p_id", printerId), P(db, "@p_configId", configId) });
            if (row == null)
            {
                return null;
            }
            return new PrinterManagerBE
            {
                Id = printerId,
                ConfigId = configId,
                Description = PrinterManagerSelectPrinterName(db, printerId, configId),
                Driver = row["Driver"].ToString(),
                DriverId = row.IsNull("DriverId") ? 0 : Convert.ToInt32(row["DriverId"]),
                Port = row["Port"].ToString(),
                ReportConfiguration = row["ReportConfiguration"].ToString(),
                Redirected = row.IsNull("Redirected") ? 0 : Convert.ToInt32(row["Redirected"]),
                UsePrinter = Flag(row["UsePrinter"]),
                InvertPrinting = Flag(row["InvertPrinting"]),
                Terminal = row.IsNull("Terminal") ? 0 : Convert.ToInt32(row["Terminal"]),
                NumberCopies = row.IsNull("NumberCopies") ? 0 : Convert.ToInt32(row["NumberCopies"]),
                SyncStamp = row.IsNull("SyncStamp") ? DateTime.MinValue : Convert.ToDateTime(row["SyncStamp"])
            };
        }

        /// <summary>
        /// The printers the terminal uses (Id, Driver, DriverId, Port, InvertPrinting,
        /// Redirected, ReportConfiguration).
        /// </summary>
        public static DataTable PrinterManagerSelectTerminalPrinters(ISqlDA db, int terminalId, int configId)
        {
            return db.GetDataTable("select Id, Driver, DriverId, Port, InvertPrinting, Redirected, ReportConfiguration from XConfigPrinters where Terminal = @p_terminal and ConfigId = @p_configId and UsePrinter = 1 order by Id;",
                new[] { P(db, "@p_terminal", terminalId), P(db, "@p_configId", configId) });
        }

        public static string PrinterManagerSelectPrinterName(ISqlDA db, int printerId, int configId)
        {
            DataRow row = db.GetDataRow("select Printer" + printerId + " from XConfig where Id = @p_configId;", new[] { P(db, "@p_configId", configId) });
            return row == null ? string.Empty : row[0].ToString();
        }

        /// <summary>
        /// The ids of the orders still to print on the printer, oldest first.
        /// </summary>
        public static DataTable PrinterManagerGetActivePrinterOrders(ISqlDA db, int printerId)
        {
            return db.GetDataTable("select Id from PrinterOrder where PrinterId = @p_printerId and ToPrint = 1 order by Id;", new[] { P(db, "@p_printerId", printerId) });
        }

        public static List<PrinterOrderBE> PrinterManagerGetActivePrinterOrdersFromPrintersList(ISqlDA db, List<PrinterManagerBE> listPrinters)
        {
            var orders = new List<PrinterOrderBE>();
            foreach (PrinterManagerBE printer in listPrinters)
            {
                foreach (DataRow row in PrinterManagerGetActivePrinterOrders(db, printer.Id).Rows)
                {
                    orders.Add(PrinterOrderSelect(db, Convert.ToInt32(row[0])));
                }
            }
            return orders;
        }

        /// <summary>
        /// The text queued for the order, its queue lines joined in order.
        /// </summary>
        public static string PrinterManagerGetQueueText(ISqlDA db, int orderId)
        {
            var text = new System.Text.StringBuilder();
            foreach (DataRow row in db.GetDataTable("select PrintText from PrinterQueue where PrinterOrderId = @p_orderId order by Id;", new[] { P(db, "@p_orderId", orderId) }).Rows)
            {
                text.Append(row[0].ToString());
            }
            return text.ToString();
        }

        /// <summary>
        /// True when a printer of the configuration has the driver and port of the given one;
        /// printerId is then its id.
        /// </summary>
        public static bool CheckIfPrinterExists(ISqlDA db, PrinterFixedBE printer, int configId, out int printerId)
        {
            DataRow row = db.GetDataRow("select Id from XConfigPrinters where ConfigId = @p_configId and Driver = @p_driver and Port = @p_port;",
                new[] { P(db, "@p_configId", configId), P(db, "@p_driver", printer.Driver), P(db, "@p_port", printer.Port) });
            printerId = row == null ? 0 : Convert.ToInt32(row[0]);
            return row != null;
        }

        #endregion

        #region PrinterOrder, PrinterQueue

        public static int PrinterOrderInsert(ISqlDA db, PrinterOrderBE order)
        {
            return db.ExecuteCommand("insert into PrinterOrder (Id, PrinterId, TerminalId, Copies, ToPrint, UserId) values (@p_id, @p_printerId, @p_terminalId, @p_copies, @p_toPrint, @p_userId);", PrinterOrderParameters(db, order));
        }

        public static int PrinterOrderUpdate(ISqlDA db, PrinterOrderBE order)
        {
            return db.ExecuteCommand("update PrinterOrder set PrinterId = @p_printerId, TerminalId = @p_terminalId, Copies = @p_copies, ToPrint = @p_toPrint, UserId = @p_userId where Id = @p_id;", PrinterOrderParameters(db, order));
        }

        public static int PrinterOrderDelete(ISqlDA db, PrinterOrderBE order)
        {
            return db.ExecuteCommand("delete from PrinterQueue where PrinterOrderId = @p_id; delete from PrinterOrder where Id = @p_id;", new[] { P(db, "@p_id", order.Id) });
        }

        private static IDbDataParameter[] PrinterOrderParameters(ISqlDA db, PrinterOrderBE order)
        {
            return new[] { P(db, "@p_id", order.Id), P(db, "@p_printerId", order.PrinterId), P(db, "@p_terminalId", order.TerminalId), P(db, "@p_copies", order.Copies), P(db, "@p_toPrint", order.ToPrint), P(db, "@p_userId", order.UserId) };
        }

        /// <summary>
        /// The order with this id, or null.
        /// </summary>
        public static PrinterOrderBE PrinterOrderSelect(ISqlDA db, int printerOrderId)
        {
            DataRow row = db.GetDataRow("select Id, PrinterId, TerminalId, Copies, ToPrint, UserId from PrinterOrder where Id = @p_id;", new[] { P(db, "@p_id", printerOrderId) });
            if (row == null)
            {
                return null;
            }
            return new PrinterOrderBE
            {
                Id = Convert.ToInt32(row["Id"]),
                PrinterId = Convert.ToInt32(row["PrinterId"]),
                TerminalId = Convert.ToInt32(row["TerminalId"]),
                Copies = Convert.ToInt32(row["Copies"]),
                ToPrint = Flag(row["ToPrint"]),
                UserId = Convert.ToInt32(row["UserId"])
            };
        }

        /// <summary>
        /// Gives the order the next free id.
        /// </summary>
        public static PrinterOrderBE PrinterOrderNewId(ISqlDA db, PrinterOrderBE order)
        {
            order.Id = Convert.ToInt32(db.ExecuteScalarCommand("select ifnull(max(Id), 0) + 1 from PrinterOrder;"));
            return order;
        }

        public static int PrinterQueueInsert(ISqlDA db, PrinterQueueBE queue)
        {
            return db.ExecuteCommand("insert into PrinterQueue (PrinterOrderId, PrintText) values (@p_orderId, @p_text);", new[] { P(db, "@p_orderId", queue.PrinterOrderId), P(db, "@p_text", queue.PrintText) });
        }

        public static int PrinterQueueUpdate(ISqlDA db, PrinterQueueBE queue)
        {
            return db.ExecuteCommand("update PrinterQueue set PrinterOrderId = @p_orderId, PrintText = @p_text where Id = @p_id;", new[] { P(db, "@p_id", queue.Id), P(db, "@p_orderId", queue.PrinterOrderId), P(db, "@p_text", queue.PrintText) });
        }

        public static int PrinterQueueDelete(ISqlDA db, PrinterQueueBE queue)
        {
            return db.ExecuteCommand("delete from PrinterQueue where Id = @p_id;", new[] { P(db, "@p_id", queue.Id) });
        }

        public static PrinterQueueBE PrinterQueueSelect(ISqlDA db, int printerQueueId)
        {
            DataRow row = db.GetDataRow("select Id, PrinterOrderId, PrintText from PrinterQueue where Id = @p_id;", new[] { P(db, "@p_id", printerQueueId) });
            return row == null ? null : new PrinterQueueBE { Id = Convert.ToInt32(row["Id"]), PrinterOrderId = Convert.ToInt32(row["PrinterOrderId"]), PrintText = row["PrintText"].ToString() };
        }

        #endregion

        #region Languages (XConfig.LanguageN and LanguageIconN)

        public static int XConfigLanguageInsertOrUpdate(ISqlDA db, int configId, LanguageBE lang)
        {
            return db.ExecuteCommand("update XConfig set Language" + lang.Id + " = @p_description, LanguageIcon" + lang.Id + " = @p_icon where Id = @p_configId;",
                new[] { P(db, "@p_description", lang.Description), P(db, "@p_icon", lang.IconPath), P(db, "@p_configId", configId) });
        }

        public static int XConfigLanguageDelete(ISqlDA db, int configId, LanguageBE lang)
        {
            return db.ExecuteCommand("update XConfig set Language" + lang.Id + " = NULL, LanguageIcon" + lang.Id + " = NULL where Id = @p_configId;", new[] { P(db, "@p_configId", configId) });
        }

        /// <summary>
        /// Language number languageId of the configuration, or null when it has none.
        /// </summary>
        public static LanguageBE XConfigLanguageSelect(ISqlDA db, int languageId, int configId)
        {
            DataRow row = db.GetDataRow("select Language" + languageId + ", LanguageIcon" + languageId + " from XConfig where Id = @p_configId;", new[] { P(db, "@p_configId", configId) });
            if (row == null || row.IsNull(0))
            {
                return null;
            }
            return new LanguageBE { Id = languageId, Description = row[0].ToString(), IconPath = row[1].ToString() };
        }

        #endregion

        #region CustomerAddress

        public static CustomerAddressBE CustomerAddressSelect(ISqlDA db, int entityId)
        {
            List<CustomerAddressBE> list = CustomerAddressSelectAll(db, "where Id = " + entityId);
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// The addresses that match the where clause (empty: all).
        /// </summary>
        public static List<CustomerAddressBE> CustomerAddressSelectAll(ISqlDA db, string where)
        {
            var list = new List<CustomerAddressBE>();
            foreach (DataRow row in db.GetDataTable("select Id, CustomerKeyId, Address, Number, Complement, Neighborhood, City, ZipCode, Reference, DeliveryRegionId from CustomerAddress " + where + ";").Rows)
            {
                list.Add(new CustomerAddressBE
                {
                    Id = Convert.ToInt32(row["Id"]),
                    CustomerKeyId = row["CustomerKeyId"].ToString(),
                    Address = row["Address"].ToString(),
                    Number = row.IsNull("Number") ? 0 : Convert.ToInt32(row["Number"]),
                    Complement = row["Complement"].ToString(),
                    Neighborhood = row["Neighborhood"].ToString(),
                    City = row["City"].ToString(),
                    ZipCode = row["ZipCode"].ToString(),
                    Reference = row["Reference"].ToString(),
                    DeliveryRegionId = row.IsNull("DeliveryRegionId") ? 0 : Convert.ToInt32(row["DeliveryRegionId"])
                });
            }
            return list;
        }

        #endregion

        #region ItemComposition (ItemsComposition)

        public static int ItemCompositionUpdate(ISqlDA db, ItemCompositionBE composition)
        {
            return db.ExecuteCommand("update ItemsComposition set Description = @p_description, Quantity = @p_quantity, SyncStamp = @p_syncStamp where ItemKeyId = @p_itemKeyId and CompositionKeyId = @p_compositionKeyId;",
                new[] { P(db, "@p_description", composition.Description), P(db, "@p_quantity", composition.Quantity), P(db, "@p_syncStamp", composition.SyncStamp), P(db, "@p_itemKeyId", composition.ItemKeyId), P(db, "@p_compositionKeyId", composition.CompositionKeyId) });
        }

        public static int ItemCompositionDelete(ISqlDA db, ItemCompositionBE composition)
        {
            return db.ExecuteCommand("delete from ItemsComposition where ItemKeyId = @p_itemKeyId and CompositionKeyId = @p_compositionKeyId;",
                new[] { P(db, "@p_itemKeyId", composition.ItemKeyId), P(db, "@p_compositionKeyId", composition.CompositionKeyId) });
        }

        /// <summary>
        /// Removes every component of the item.
        /// </summary>
        public static int ItemCompositionDeleteAll(ISqlDA db, string itemKeyId)
        {
            return db.ExecuteCommand("delete from ItemsComposition where ItemKeyId = @p_itemKeyId;", new[] { P(db, "@p_itemKeyId", itemKeyId) });
        }

        public static ItemCompositionBE ItemCompositionSelect(ISqlDA db, string itemKeyId, string compositionKeyId)
        {
            List<ItemCompositionBE> list = ItemCompositions(db, "where ItemKeyId = @p_itemKeyId and CompositionKeyId = @p_compositionKeyId", P(db, "@p_itemKeyId", itemKeyId), P(db, "@p_compositionKeyId", compositionKeyId));
            return list.Count > 0 ? list[0] : null;
        }

        public static List<ItemCompositionBE> ItemCompositionSelectAll(ISqlDA db, string itemKeyId)
        {
            return ItemCompositions(db, "where ItemKeyId = @p_itemKeyId", P(db, "@p_itemKeyId", itemKeyId));
        }

        public static List<ItemCompositionBE> ItemCompositionSelectAll(ISqlDA db)
        {
            return ItemCompositions(db, string.Empty);
        }

        private static List<ItemCompositionBE> ItemCompositions(ISqlDA db, string where, params IDbDataParameter[] parameters)
        {
            var list = new List<ItemCompositionBE>();
            foreach (DataRow row in db.GetDataTable("select ItemKeyId, CompositionKeyId, Description, Quantity, SyncStamp from ItemsComposition " + where + " order by ItemKeyId, CompositionKeyId;", parameters).Rows)
            {
                list.Add(new ItemCompositionBE
                {
                    ItemKeyId = row["ItemKeyId"].ToString(),
                    CompositionKeyId = row["CompositionKeyId"].ToString(),
                    Description = row["Description"].ToString(),
                    Quantity = row.IsNull("Quantity") ? 0 : Convert.ToDecimal(row["Quantity"]),
                    SyncStamp = row.IsNull("SyncStamp") ? DateTime.MinValue : Convert.ToDateTime(row["SyncStamp"])
                });
            }
            return list;
        }

        #endregion
    }
}
