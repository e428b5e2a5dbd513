/*
 * Turns order rows whose ItemType parses to 1 into KitchenWeightBE records. Each record is
 * appended to GlobalVars.GlobalListKitchenWeight and passed to the global sync service's OnCreate.
 * Once the loop ends, if at least one row qualified, one KitchenWeightNotification goes through
 * the sync service and GlobalVars.KitchenWeightNotify is called once, so listeners get one batch
 * signal per call.
 */
using System;
using System.Linq;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class KitchenWeightManager
    {
        public KitchenWeightManager()
        {
        }

        /// <summary>
        /// Sends the orders to the kitchen weight list and the sync service.
        /// </summary>
        /// <param name="dtOrders">The orders to be sent.</param>
        public static void SendOrders(DataTable dtOrders)
        {
            if (dtOrders == null || dtOrders.Rows.Count <= 0)
                return;
            int itemType = 0;
            bool send = false;
            KitchenWeightBE kw = null;
            for (int i = 0; i < dtOrders.Rows.Count; i++)
            {
                // Rows whose ItemType text is not an integer are skipped, and any integer other
                // than 1 is ignored by the check below.
                if (!int.TryParse(dtOrders.Rows[i]["ItemType"].ToString(), out itemType))
                    continue;
                if (itemType == 1)
                {
                    kw = new KitchenWeightBE();
                    kw.BoardNumber = StringUtils.StringToIntIgnoreErrors(dtOrders.Rows[i]["SaleZoneAreaObjectId"].ToString(), 0);
                    // The numeric columns fall back to 0 when unparsable, but Guid.Parse throws on
                    // malformed guid text, ending the call with earlier rows already added and no
                    // notification sent.
                    kw.BodyGuid = Guid.Parse(dtOrders.Rows[i]["guid"].ToString());
                    kw.EmployeeId = StringUtils.StringToIntIgnoreErrors(dtOrders.Rows[i]["creationuserid"].ToString(), 0);
                    kw.ItemDescription = dtOrders.Rows[i]["ItemDescription"].ToString();
                    kw.ItemGroupId = StringUtils.StringToIntIgnoreErrors(dtOrders.Rows[i]["ItemGroupId"].ToString(), 0);
                    kw.Quantity = StringUtils.StringToDecimalIgnoreErrors(dtOrders.Rows[i]["Quantity"].ToString(), 0m);
                    GlobalVars.GlobalListKitchenWeight.Add(kw);
                    GlobalVars.GlobalSyncService.OnCreate(kw);
                    send = true;
                }
            }
            if (send)
            {
                Console.WriteLine("Sending kitchenWeight notifications...");
                GlobalVars.GlobalSyncService.OnCreate(new KitchenWeightNotification());
                GlobalVars.KitchenWeightNotify(null,null);
            }
        }
    }
}
