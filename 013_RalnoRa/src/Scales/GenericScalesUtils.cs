/*
 * Loads the item catalogue into global lookup structures, makes sure a terminal configuration
 * exists, and asks the sales document logic for an item's campaign price. LoadItems and
 * LoadTerminalConfig only write shared state: GlobalVars.GlobalListItemBE and
 * GlobalDictionaryItems for the first, and IniFile.TerminalConfiguration for the second. Other
 * code reads these values afterwards. VerifyItemPromo has no side effects on that state and
 * returns its result directly.
 */
using System;
using System.Collections.Generic;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

using RalnoRa.Utils;


namespace RalnoRa.Scales
{
    public class GenericScalesUtils
    {
        /// <summary>
        /// Each call replaces both the global list and the dictionary. A null itemGroupsIds is
        /// passed through as null, so no group filter is applied; any list, even an empty one, is
        /// forwarded as the filter.
        /// </summary>
        public static void LoadItems(DbUniversal dbContext, List<int> itemGroupsIds = null)
        {
            ItemProvider provider = new ItemProvider(dbContext);
            if (itemGroupsIds == null)
            {
                GlobalVars.GlobalListItemBE = provider.GetAllForGenericScales(null);  // Para balanzas no se filtran por servidores
            }
            else
            {
                GlobalVars.GlobalListItemBE = provider.GetAllForGenericScales(itemGroupsIds);  // Para balanzas no se filtran por servidores
            }

            // Keys are compared ignoring case, so the KeyIds "ab1" and "AB1" land on the same
            // entry.
            GlobalVars.GlobalDictionaryItems = new Dictionary<String, ItemBE>(StringComparer.InvariantCultureIgnoreCase);

            for (int i = 0; i < GlobalVars.GlobalListItemBE.Count; i++)
            {
                // Add throws on a duplicate or null KeyId. The empty catch drops that item from
                // the dictionary only, so the first item with a given key wins, while the list
                // still holds every item.
                try
                {
                    ItemBE itemBE = GlobalVars.GlobalListItemBE[i];
                    GlobalVars.GlobalDictionaryItems.Add(itemBE.KeyId, itemBE);
                }
                catch
                { }
            }
        }


        public static void LoadTerminalConfig(DbUniversal dbContext)
        {
            TerminalProvider provider = new TerminalProvider(dbContext);

            // The "?? throw" turns a null lookup result into an exception. Because of this, a
            // missing terminal and a failing lookup both end in the default-creation branch.
            try
            {
                IniFile.TerminalConfiguration = provider.Get(IniFile.Terminal) ?? throw new KeyNotFoundException();

            }
            catch
            {
                // A default record is built for the IniFile.Terminal id and saved through the
                // provider. Later loads then find a stored row instead of rebuilding the defaults.
                IniFile.TerminalConfiguration = new TerminalBE();
                IniFile.TerminalConfiguration.Id = IniFile.Terminal;
                IniFile.TerminalConfiguration.Description = Language.Translate(30892) + " " + IniFile.Terminal.ToString();
                IniFile.TerminalConfiguration.HasX64Device = false;
                IniFile.TerminalConfiguration.InitialPage = 1;
                IniFile.TerminalConfiguration.PrintSystemTimerTick = 2000;
                IniFile.TerminalConfiguration.Shift = 0;

                IniFile.TerminalConfiguration.DefaultSerieId = 1;

                provider.Save(IniFile.TerminalConfiguration, true);
            }
        }

        public static decimal VerifyItemPromo(DbUniversal dbContext, ItemBE item, out bool isPercentageValue)
        {
            isPercentageValue = true;
            // A throwaway manager with a non-new document and an empty type entity gives the
            // detail manager enough context. DetailManager.Init must run before
            // SetDiscountCampaign is called.
            SalesDocumentManager manager = new SalesDocumentManager(dbContext, EDocumentType.Sales);

            manager.CurrentDocument = new SalesDocument() { IsNew = false };
            manager.CurrentDocument.TypeEntity = new XConfigDocumentsTypesBE();

            manager.DetailManager.Init(false, false);

            decimal purchasePrice = 0;
            decimal salesPrice = 0;
            decimal campaignDiscount = 0;

            // The campaign is checked for today's date only. If a campaign applies and salesPrice
            // is above 0, that price is returned with isPercentageValue set to false. Otherwise
            // purchasePrice is returned with the flag still true: salesPrice 0 and purchasePrice
            // 10 gives 10 and true. When no campaign applies, the result is 0 and true.
            if (manager.DetailManager.SetDiscountCampaign(DateTime.Now.Date, item, out purchasePrice, out salesPrice, out campaignDiscount, false))
            {
                if (salesPrice > 0)
                {
                    isPercentageValue = false;
                    return salesPrice;
                }
                else
                {
                    return purchasePrice;
                }
            }
            return 0;
        }
    }
}
