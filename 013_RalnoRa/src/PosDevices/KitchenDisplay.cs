/*
 * Turns the lines of an order, given as a DataTable, into a MobileKitchenOrder and hands it to
 * GlobalVars.GlobalSyncService.OnCreateKitchen for the kitchen displays. Each row carries the
 * order number, table, user, terminal, item and per-printer flags. SendOrders builds a new order:
 * it links lines to a parent by SortKey and SortLevel, adds preparation times and printer routing,
 * and sends only when some printer slot is set. SendOrdersToTransfer sends a table move through
 * BuildTransferOrder, which reads columns leniently through RowString, RowInt and RowGuid and maps
 * each line to the guid it had before the move. Both builders fill the same header fields and the
 * same 20 printer slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    public class KitchenDisplay
    {
        /// <summary>
        /// Sends with no delivery data, so the message's Delivery stays null.
        /// </summary>
        public static void SendOrders(DataTable dtOrders)
        {
            SendOrders(dtOrders, null);
        }

        /// <summary>
        /// As SendOrders; a delivery order also carries its delivery data (customer, address,
        /// platform...) for the display.
        /// </summary>
        public static void SendOrders(DataTable dtOrders, DeliveryPrintBE deliveryPrint)
        {
            // A null or empty table sends nothing. The header below is read from the first row
            // only; the other rows' order, table, user and terminal values are never looked at.
            if (dtOrders == null || dtOrders.Rows.Count <= 0)
            {
                return;
            }

            MobileKitchenOrder mOrder = new MobileKitchenOrder();
            // Unlike the Row* helpers used by BuildTransferOrder, these reads throw when a column
            // is missing or holds no integer text. For example, a DBNull gives an empty string,
            // which Convert.ToInt32 rejects.
            mOrder.OrderId = Convert.ToInt32(dtOrders.Rows[0]["OrderNumber"].ToString());
            mOrder.TableNumber = Convert.ToInt32(dtOrders.Rows[0]["SaleZoneAreaObjectId"].ToString());
            mOrder.UserId = Convert.ToInt32(dtOrders.Rows[0]["CreationUserId"].ToString());
            // The user name is left empty if the creation user is not in the global employee
            // list, because FirstOrDefault then returns null.
            var employee = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id.Equals(mOrder.UserId));
            mOrder.UserName = employee != null ? employee.Name : String.Empty;
            mOrder.TerminalId = Convert.ToInt32(dtOrders.Rows[0]["Terminal"].ToString());
            // A fixed value, the same one BuildTransferOrder sets.
            mOrder.ApplicationVersion = new Decimal(2294, 0, 0, false, 3);
            mOrder.Content = new List<MobileKitchenOrderContent>();
            // Twenty slots, one per column Printer1 to Printer20; a slot turns true once any line
            // routes to that printer.
            mOrder.Printers = new Boolean[20];
            mOrder.Delivery = deliveryPrint;

            MobileKitchenOrderContent order = null;
            // parentId and sortKey carry the previous row's Id and SortKey into the next pass, so
            // parent links depend on the rows' order in the table.
            Int32 parentId = 0;
            Int32 uniqueId = 0;
            Int32 sortKey = 0;
            // The table's own description wins. With no record or an empty description, it falls
            // back to the configured phrase plus the number, e.g. phrase P and table 12 give "P
            // 12".
            SaleZoneAreaObjectBE mesaFechada = SaleZoneAreaObjectBO.GetInstance().DbSelect(mOrder.TableNumber);
            if (mesaFechada != null && !String.IsNullOrEmpty(mesaFechada.Description))
            {
                mOrder.TableDescription = mesaFechada.Description;
            }
            else
            {
                mOrder.TableDescription = GlobalVars.GlobalTranslateConfigLangBE.OriginalPhrase + " " + mOrder.TableNumber;
            }
            for (int i = 0; i < dtOrders.Rows.Count; i++)
            {
                MobileKitchenOrderContent item = new MobileKitchenOrderContent();
                // Ids are 1-based row positions. ParentId 0 means no parent, which is why the
                // FollowItem step needs a ParentId above 0.
                item.Id = i + 1;
                item.ParentOrder = mOrder.OrderId;
                item.ParentId = 0;
                item.ItemKeyId = dtOrders.Rows[i]["ItemKeyId"].ToString();
                item.ItemDescription = dtOrders.Rows[i]["ItemDescription"].ToString();
                item.Quantity = StringUtils.StringToDecimal(dtOrders.Rows[i]["Quantity"].ToString());
                item.Printers = new Boolean[20];
                // A row without a parseable Guid gets Guid.Empty; for a new order the original
                // guid is the same as Guid.
                item.Guid = RowGuid(dtOrders.Rows[i]);
                item.OriginalGuid = item.Guid;
                order = item;

                // A row becomes the previous row's child when it shares a non-zero SortKey with
                // it, or when its SortLevel is above 1 or negative. E.g. SortKeys 5, 5, 7 at
                // SortLevel 1 give the second row ParentId 1 and leave the third without a parent;
                // a SortLevel 2 row after row 3 gets ParentId 3.
                if (Convert.ToInt32(dtOrders.Rows[i]["SortKey"].ToString()) != 0 && Convert.ToInt32(dtOrders.Rows[i]["SortKey"].ToString()) == sortKey)
                {
                    order.ParentId = parentId;
                }
                else if (Convert.ToInt32(dtOrders.Rows[i]["SortLevel"].ToString()) > 1 || Convert.ToInt32(dtOrders.Rows[i]["SortLevel"].ToString()) < 0)
                {
                    order.ParentId = parentId;
                }

                // Every row, child or not, becomes the candidate parent for the next one, so a run
                // of level-2 rows links each to the one before it, not to the first.
                parentId = order.Id;
                sortKey = Convert.ToInt32(dtOrders.Rows[i]["SortKey"].ToString());

                // Preparation time comes from the global item list by ItemKeyId; it is 0 when the
                // item is not in the list.
                ItemBE extra = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == order.ItemKeyId);
                if (extra != null)
                {
                    order.PreparationTime = extra.PreparationTime;
                }
                else
                {
                    order.PreparationTime = 0;
                }

                // A FollowItem child first copies its parent's 20 printer slots, so it shows
                // wherever the parent shows. The parent is always the previous row and is already
                // in Content. The child's own flags below can only add printers, never clear the
                // copied ones.
                if (order.ParentId > 0 && StringUtils.StringToBool(dtOrders.Rows[i]["FollowItem"].ToString()))
                {
                    MobileKitchenOrderContent parent = mOrder.Content.FirstOrDefault(o => o.Id == order.ParentId);
                    if (parent != null && parent.Printers != null && parent.Printers.Length == 20)
                    {
                        for (int j = 0; j < 20; j++)
                        {
                            order.Printers[j] = parent.Printers[j];
                            if (order.Printers[j])
                            {
                                mOrder.Printers[j] = true;
                            }
                        }
                    }
                }

                for (int j = 0; j < 20; j++)
                {
                    // A printer counts for the line only when PrinterN is true and both XTPrinterN
                    // and XUPrinterN are false, for N from 1 to 20. All sixty columns must exist,
                    // or the indexer throws.
                    if (StringUtils.StringToBool(dtOrders.Rows[i]["Printer" + (j + 1)].ToString()) && !StringUtils.StringToBool(dtOrders.Rows[i]["XTPrinter" + (j + 1)].ToString()) && !StringUtils.StringToBool(dtOrders.Rows[i]["XUPrinter" + (j + 1)].ToString()))
                    {
                        mOrder.Printers[j] = true;
                        order.Printers[j] = true;
                    }
                }
                mOrder.Content.Add(order);
            }

            // An order that routes to no printer is dropped without sending.
            if (mOrder.Printers.Contains(true))
            {
                GlobalVars.GlobalSyncService.OnCreateKitchen(mOrder);
            }
        }
    
        /// <summary>
        /// Tells the kitchen displays that lines already sent moved to another table: the lines
        /// as they are now (on the destination table, read from SaleZoneAreaObjectId), each with
        /// the guid it had on the source table (from transferedBodies; a line moved whole keeps
        /// its guid). Sent whatever the printers, since the displays hold the orders already.
        /// </summary>
        public static void SendOrdersToTransfer(DataTable dtOrders, int sourceTable, List<TransferedBody> transferedBodies)
        {
            // Unlike SendOrders, nothing is sent when GlobalSyncService is null, and the message
            // goes out even when no printer slot is set.
            MobileKitchenOrder order = BuildTransferOrder(dtOrders, sourceTable, transferedBodies);
            if (order != null && GlobalVars.GlobalSyncService != null)
            {
                GlobalVars.GlobalSyncService.OnCreateKitchen(order);
            }
        }

        /// <summary>
        /// The transfer message SendOrdersToTransfer sends; null for no lines.
        /// </summary>
        public static MobileKitchenOrder BuildTransferOrder(DataTable dtOrders, int sourceTable, List<TransferedBody> transferedBodies)
        {
            if (dtOrders == null || dtOrders.Rows.Count <= 0)
            {
                return null;
            }

            // Header fields come from the first row; missing or non-numeric columns read as 0
            // through RowInt rather than throwing.
            DataRow first = dtOrders.Rows[0];
            MobileKitchenOrder mOrder = new MobileKitchenOrder();
            mOrder.OrderId = RowInt(first, "OrderNumber");
            mOrder.TableNumber = RowInt(first, "SaleZoneAreaObjectId");
            mOrder.TransferredFromTable = sourceTable;
            mOrder.UserId = RowInt(first, "CreationUserId");
            // The null-conditional on the employee list means a null list or an unknown user
            // leaves the name empty.
            UserBE user = GlobalVars.GlobalListEmployee?.FirstOrDefault(x => x.Id == mOrder.UserId);
            mOrder.UserName = user?.Name ?? string.Empty;
            mOrder.TerminalId = RowInt(first, "Terminal");
            mOrder.ApplicationVersion = new Decimal(2294, 0, 0, false, 3);
            mOrder.Content = new List<MobileKitchenOrderContent>();
            mOrder.Printers = new Boolean[20];

            for (int i = 0; i < dtOrders.Rows.Count; i++)
            {
                DataRow row = dtOrders.Rows[i];
                var item = new MobileKitchenOrderContent();
                item.Id = i + 1;
                // Each line takes its own row's OrderNumber, so lines from different orders in one
                // transfer each keep theirs.
                item.ParentOrder = RowInt(row, "OrderNumber");
                item.ItemKeyId = RowString(row, "ItemKeyId");
                item.ItemDescription = RowString(row, "ItemDescription");
                item.Quantity = StringUtils.StringToDecimal(RowString(row, "Quantity"));
                item.Printers = new Boolean[20];
                item.Guid = RowGuid(row);
                // Matches the moved line by its current guid. With a null list or no match, moved
                // is the default value, whose Body is null, so OriginalGuid falls back to Guid, as
                // for a line moved whole.
                TransferedBody moved = transferedBodies?.FirstOrDefault(t => t.Body != null && t.Body.Guid == item.Guid) ?? default(TransferedBody);
                item.OriginalGuid = moved.Body != null ? moved.OriginalGuid : item.Guid;
                // Only PrinterN is read here: there is no XTPrinterN or XUPrinterN exclusion, no
                // parent link and no preparation time.
                for (int j = 0; j < 20; j++)
                {
                    if (StringUtils.StringToBool(RowString(row, "Printer" + (j + 1))))
                    {
                        item.Printers[j] = true;
                        mOrder.Printers[j] = true;
                    }
                }
                mOrder.Content.Add(item);
            }
            return mOrder;
        }

        /// <summary>
        /// Missing columns and DBNull both read as an empty string, which RowInt and RowGuid turn
        /// into 0 and Guid.Empty.
        /// </summary>
        private static string RowString(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
            {
                return string.Empty;
            }
            return row[column].ToString();
        }

        /// <summary>
        /// Text that is not an int, including empty text and values beyond the int range, yields 0.
        /// </summary>
        private static int RowInt(DataRow row, string column)
        {
            int value;
            return int.TryParse(RowString(row, column), out value) ? value : 0;
        }

        private static Guid RowGuid(DataRow row)
        {
            Guid value;
            return Guid.TryParse(RowString(row, "Guid"), out value) ? value : Guid.Empty;
        }
}
}
