/*
 * Keeps the global ConfigList ordered so that each rule's Order equals its 1-based position in the
 * list. Inserts, moves and deletes shift the Order values of the rules they displace.
 */
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;


namespace RalnoRa.Business
{
    public static class PointsConfigHelper
    {
        public static void SaveToList(PointsConfig config, bool isNew)
        {
            if (isNew)
            {
                // Example: with orders 1,2,3, a new rule with Order 2 goes in at index 1. The loop
                // starts at index 2 and turns the old 2 and 3 into 3 and 4. Order equal to Count +
                // 1 just appends.
                if (config.Order != GlobalVars.GlobalPointSystemSettings.ConfigList.Count + 1)
                {
                    GlobalVars.GlobalPointSystemSettings.ConfigList.Insert(config.Order - 1, config);
                    for (int i = config.Order; i < GlobalVars.GlobalPointSystemSettings.ConfigList.Count; i++)
                    {
                        GlobalVars.GlobalPointSystemSettings.ConfigList[i].Order += 1;
                    }
                }
                else
                {
                    GlobalVars.GlobalPointSystemSettings.ConfigList.Add(config);
                }

            }
            else
            {
                // The stored copy's Order is compared with the new one to find the direction of
                // the move.
                if (GlobalVars.GlobalPointSystemSettings.ConfigList.FirstOrDefault(x => x.Id == config.Id).Order > config.Order)
                {
                    //supostamente mudar a ordem e pus o mais tarde mais cedo
                    int i = GlobalVars.GlobalPointSystemSettings.ConfigList.FindIndex(x => x.Id == config.Id);
                    GlobalVars.GlobalPointSystemSettings.ConfigList.RemoveAt(i);
                    GlobalVars.GlobalPointSystemSettings.ConfigList.Insert(config.Order - 1, config);
                    // Only the items between the new and old positions shift down. Example: with
                    // 1,2,3,4, moving the item at index 3 to Order 2 bumps indexes 2..3 to orders
                    // 3 and 4.
                    for (int j = config.Order; j <= i; j++)
                    {
                        GlobalVars.GlobalPointSystemSettings.ConfigList[j].Order += 1;
                    }
                }
                else if (GlobalVars.GlobalPointSystemSettings.ConfigList.FirstOrDefault(x => x.Id == config.Id).Order < config.Order)
                {
                    //foi mudado para mais tarde
                    int i = GlobalVars.GlobalPointSystemSettings.ConfigList.FindIndex(x => x.Id == config.Id);
                    GlobalVars.GlobalPointSystemSettings.ConfigList.RemoveAt(i);
                    GlobalVars.GlobalPointSystemSettings.ConfigList.Insert(config.Order - 1, config);
                    // Example: with 1,2,3,4, moving order 1 to 3 leaves the displaced items at
                    // indexes 0..1 as 2 and 3, and they become 1 and 2.
                    for(int j= config.Order - 2; j >= i; j--)
                    {
                        GlobalVars.GlobalPointSystemSettings.ConfigList[j].Order -= 1; 
                    }
                }
                else
                {
                    int i = GlobalVars.GlobalPointSystemSettings.ConfigList.FindIndex(x => x.Id == config.Id);
                    // Order is unchanged, so the entry is replaced in place.
                    GlobalVars.GlobalPointSystemSettings.ConfigList[i] = config;
                }
            }
        }

        /// <summary>
        /// Elimina regra que vai vindo do manager
        /// </summary>
        public static void DeleteFromList(PointsConfig value) {
           
            int i = GlobalVars.GlobalPointSystemSettings.ConfigList.FindIndex(x => x.Id == value.Id);
            if (i < 0) return;
            GlobalVars.GlobalPointSystemSettings.ConfigList.RemoveAt(i);

            // Every rule after the removed one moves up one place, keeping the orders gap-free.
            for (int j = i; j < GlobalVars.GlobalPointSystemSettings.ConfigList.Count; j++)
            {
                GlobalVars.GlobalPointSystemSettings.ConfigList[j].Order -= 1;
            }
        }
    }
}
