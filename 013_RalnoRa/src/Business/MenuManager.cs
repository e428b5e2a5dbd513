/*
 * Translates between sale-document lines and menu compositions, using the menu configuration and
 * item dictionary held in GlobalVars. RebuildMenuCompositions walks document lines in order,
 * opening a composition for each menu line and attaching later component lines to a menu already
 * present in its result. BuildDocumentLines goes the other way, turning compositions back into
 * document lines. Other methods refresh header prices for a price line, reorder menu children so
 * each follows its parent, and combine pending temporary deletions on this terminal with active
 * menu campaigns. Only that campaign check uses the injected database.
 */
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class MenuManager
    {
        /// <summary>
        /// Document lines whose ItemType equals this value are treated as menu headers, both when
        /// rebuilding compositions and when reordering children.
        /// </summary>
        private const int MenuItemType = 4;
        /// <summary>
        /// Non-menu lines with SortLevel at or below this are ignored as menu components; only
        /// deeper levels are matched to a menu.
        /// </summary>
        private const int FixedItemSortLevel = 1;
        /// <summary>
        /// Prefix of a configuration ItemId that targets a whole item group; the part after the
        /// first underscore is parsed as the group id, so "FAMI_12" matches lines with ItemGroupId
        /// 12.
        /// </summary>
        private const string FamilyIdentification = "FAMI_";
        private const char UnderscoreChar = '_';

        private readonly DbUniversal _currentDb;

        /// <summary>
        /// Defaults to Db.CurrentDatabase; the stored database is read only by the campaign check.
        /// </summary>
        public MenuManager() : this(Db.CurrentDatabase) { }
        public MenuManager(DbUniversal dbContext)
        {
            _currentDb = dbContext;
        }

        /// <summary>
        /// Processing depends on order: a component line is matched only against menus whose
        /// compositions were already added, so each menu line must come before its components. The
        /// first menu line with neither configuration nor auxiliary data, or the first component
        /// line with no item or family match, stops the loop and the compositions built so far are
        /// returned. Non-menu lines with SortLevel 1 or less are skipped.
        /// </summary>
        public List<MenuCompositionBE> RebuildMenuCompositions(
            List<MenuAuxiliaryData> menuAuxData,
            List<DocumentBodyBE> documentLines)
        {
            var result = new List<MenuCompositionBE>();
            var globalMenuCompositions = GlobalVars.GlobalListMenuComposition;

            // Null inputs, an empty line list, or a list with no menu line and no deeper line all
            // yield an empty result.
            if (!HasValidConfiguration(documentLines, globalMenuCompositions))
                return result;

            foreach (var line in documentLines)
            {
                if (line.ItemType == MenuItemType)
                {
                    // Prefer the menu's header entry (ItemId equal to MenuId) and fall back to any
                    // entry of that menu.
                    var menuConfig = globalMenuCompositions.FirstOrDefault(gm => gm.MenuId == line.ItemKeyId &&
                                                                                 gm.ItemId == gm.MenuId) ??
                                     globalMenuCompositions.FirstOrDefault(gm => gm.MenuId == line.ItemKeyId);
                    var menuAuxDataForLine = FindMenuAuxDataForLine(menuAuxData, line);

                    // Past this check at least one of the two is set, and
                    // FillCommonCompositionFields reads the config price only when auxiliary data
                    // is missing.
                    if (menuConfig == null && menuAuxDataForLine == null)
                        return result;

                    var menuComposition = new MenuCompositionBE
                    {
                        MenuId = line.ItemKeyId
                    };
                    FillCommonCompositionFields(menuComposition, line, menuAuxDataForLine, menuConfig);

                    result.Add(menuComposition);
                }
                else if (line.SortLevel > FixedItemSortLevel)
                {
                    var menuAuxDataForLine = FindMenuAuxDataForLine(menuAuxData, line); 
                    // An exact item match is tried before a family match, so an item listed
                    // explicitly wins over its group.
                    var configMenuComposition = FindItemConfig(globalMenuCompositions, line, result) ??
                                                FindFamilyConfig(globalMenuCompositions, line, result);

                    if (configMenuComposition == null)
                        return result;

                    // Layout fields come from the configuration; order, quantity, identity and
                    // price are then overwritten from the line.
                    var menuComposition = new MenuCompositionBE
                    {
                        MenuId = configMenuComposition.MenuId,
                        LineLevel = configMenuComposition.LineLevel,
                        LinePosition = configMenuComposition.LinePosition,
                        ItemRequired = configMenuComposition.ItemRequired,
                        LineItems = configMenuComposition.LineItems,
                        IsFamiN = configMenuComposition.IsFamiN,
                        IsFamiNZeroPrice = configMenuComposition.IsFamiNZeroPrice
                    };
                    FillCommonCompositionFields(menuComposition, line, menuAuxDataForLine, configMenuComposition);

                    result.Add(menuComposition);
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up each header's item by MenuId in the global item dictionary and replaces its
        /// price with the retail price for the given price line when they differ; non-header
        /// entries are left unchanged.
        /// </summary>
        public void UpdateMenuHeadersWithPriceLine(List<MenuCompositionBE> listCompositions, int priceLine)
        {
            foreach (var comp in listCompositions)
            {
                if (comp.IsMenuHeader)
                {
                    var menuConfigDetail = GlobalVars.GlobalDictionaryItems[comp.MenuId];
                    if (comp.ItemPrice != menuConfigDetail.RetailPrice(priceLine))
                        comp.ItemPrice = menuConfigDetail.RetailPrice(priceLine);
                }
            }
        }

        /// <summary>
        /// Each composition whose ItemId is in the item dictionary becomes a new line with a fresh
        /// Guid, the composition's price and quantity, and ItemOrder as SortLevel; unknown items
        /// are skipped without error.
        /// </summary>
        public List<DocumentBodyBE> BuildDocumentLines(List<MenuCompositionBE> menuComposition)
        {
            var result = new List<DocumentBodyBE>();

            if (menuComposition == null)
                return result;

            // Refuse the whole list if any entry sits at order 1 or below, or if no entry is a
            // header with MenuId equal to ItemId.
            if (menuComposition.Any(comp => comp.ItemOrder <= 1))
                return result;

            if (menuComposition.All(comp => comp.MenuId != comp.ItemId))
                return result;

            foreach (var composition in menuComposition)
            {
                if (GlobalVars.GlobalDictionaryItems.TryGetValue(composition.ItemId, out var item))
                {
                    var documentBody = new DocumentBodyBE
                    {
                        Guid = System.Guid.NewGuid(),
                        ItemType = item.ItemType,
                        ItemKeyId = item.KeyId,
                        ItemGroupId = item.GroupId,
                        ItemDescription = item.Description,
                        RetailPrice = composition.ItemPrice,
                        Quantity = composition.MenuQuantity,
                        SortLevel = composition.ItemOrder
                    };

                    result.Add(documentBody);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false at once when no pending temporary deletions exist for this terminal.
        /// Otherwise checks the given menu, or every non-discontinued menu item when itemKeyId is
        /// null or not in the item dictionary, and returns true if any of them has an active
        /// campaign.
        /// </summary>
        public bool CampaignsAndPendingDeletionsArePresentForMenu(string itemKeyId)
        {
            CampaignManager campaignManager = new CampaignManager(_currentDb, DocumentControllerBO.GetInstance());
            DocumentBodyProvider documentBodyProvider = new DocumentBodyProvider(_currentDb);
            List<ItemBE> menus = new List<ItemBE>();

            if (!documentBodyProvider.PendingTemporaryDeletionsExist(IniFile.Terminal))
                return false;

            if (itemKeyId != null && GlobalVars.GlobalDictionaryItems.TryGetValue(itemKeyId, out var menu))
                menus.Add(menu);
            else
                menus = GlobalVars.GlobalListItemBE.FindAll(l => l.ItemType == Convert.ToInt32(ItemType.Menu) && !l.Discontinued);

            return menus.Exists(menu => campaignManager.GetActiveCampaignForItem(menu) != null);
        }

        /// <summary>
        /// Non-menu lines keep their place; each menu line gets its ChildrenMenu rebuilt and
        /// reassigned on the same object, so the input items are modified.
        /// </summary>
        public static List<DocumentBodyBE> ReorderMenuItemsWithObservations(List<DocumentBodyBE> sentBodiesList)
        {
            var newOrder = new List<DocumentBodyBE>(sentBodiesList.Count);

            foreach (var item in sentBodiesList)
            {
                if (item.ItemType != MenuItemType)
                {
                    newOrder.Add(item);
                    continue;
                }

                var reorderedComposition = new List<DocumentBodyBE>(item.ChildrenMenu.Count);
                foreach (var orphan in item.ChildrenMenu)
                {
                    // Children without a parent keep their relative order and are appended.
                    if (orphan.ParentGuid == Guid.Empty)
                    {
                        reorderedComposition.Add(orphan);
                        continue;
                    }

                    var parent = item.ChildrenMenu.FirstOrDefault(x => x.Guid == orphan.ParentGuid);
                    // A child whose parent is a top-level sent line rather than a sibling goes to
                    // the front; several such children end up in reverse order.
                    if (parent == null && sentBodiesList.Any(m => m.Guid == orphan.ParentGuid))
                    {
                        reorderedComposition.Insert(0, orphan);
                        continue;
                    }

                    // A child whose parent is neither a sibling nor a sent line matches no branch
                    // and is dropped.
                    if (parent != null)
                    {
                        // Inserting right after the parent puts later children closer to it: with
                        // parent P followed by children A then B, the list becomes P, B, A. A
                        // child whose parent is not placed yet is appended.
                        var parentIndex = reorderedComposition.IndexOf(parent);

                        if (parentIndex != -1)
                            reorderedComposition.Insert(parentIndex + 1, orphan);
                        else
                            reorderedComposition.Add(orphan);
                    }
                }

                item.ChildrenMenu = reorderedComposition;
                newOrder.Add(item);
            }

            return newOrder;
        }
        private static MenuCompositionBE FindItemConfig(List<MenuCompositionBE> globalMenuCompositions, DocumentBodyBE line,
            List<MenuCompositionBE> linesMenuCompositions)
        {
            // Matches by exact item id, limited to menus already present among the compositions
            // built so far.
            var result = globalMenuCompositions
                .FirstOrDefault(gm => gm.ItemId == line.ItemKeyId &&
                                      linesMenuCompositions.Any(m => m.MenuId == gm.MenuId));
            return result;
        }

        private static MenuCompositionBE FindFamilyConfig(List<MenuCompositionBE> globalMenuCompositions, DocumentBodyBE line,
            List<MenuCompositionBE> linesMenuCompositions)
        {
            // The prefix test runs first, so only family entries have their ItemId split and
            // converted; the match is also limited to menus already rebuilt.
            var result = globalMenuCompositions
                .FirstOrDefault(gm => gm.ItemId.Contains(FamilyIdentification) &&
                                      Convert.ToInt32(gm.ItemId.Split(UnderscoreChar)[1]) == line.ItemGroupId &&
                                      linesMenuCompositions.Any(m => m.MenuId == gm.MenuId));

            return result;
        }

        private static MenuAuxiliaryData FindMenuAuxDataForLine(IReadOnlyCollection<MenuAuxiliaryData> menuAuxData,
            DocumentBodyBE line)
        {
            if (menuAuxData == null)
                return null;

            // Auxiliary data must match both the line's Guid and its sale zone area object id.
            var result = menuAuxData.FirstOrDefault(aux => aux.Guid == line.Guid &&
                                                          aux.TableId == line.SaleZoneAreaObjectId);
            return result;
        }

        private static bool HasValidConfiguration(
            IReadOnlyCollection<DocumentBodyBE> documentLines,
            IReadOnlyCollection<MenuCompositionBE> globalMenuCompositions)
        {
            if (globalMenuCompositions == null || documentLines == null)
                return false;

            var result = !documentLines.All(line =>
                line.ItemType != MenuItemType &&
                line.SortLevel <= FixedItemSortLevel);
            return result;
        }

        private static void FillCommonCompositionFields(
            MenuCompositionBE menuComposition,
            DocumentBodyBE line,
            MenuAuxiliaryData menuAuxData,
            MenuCompositionBE configMenuComposition)
        {
            // Order, quantity, id and description always come from the document line, whatever the
            // configuration holds.
            menuComposition.ItemOrder = line.SortLevel;
            menuComposition.MenuQuantity = (int)line.Quantity;
            menuComposition.ItemId = line.ItemKeyId;
            menuComposition.ItemDescription = line.ItemDescription;

            // The tax-included auxiliary price takes precedence over the configured price.
            menuComposition.ItemPrice = menuAuxData != null
                ? menuAuxData.Price.TaxIncludedPrice
                : configMenuComposition.ItemPrice;

            // Derived prices and complements are reset rather than copied, so each rebuilt
            // composition starts without them.
            menuComposition.RealItemPrice = 0;
            menuComposition.OriginalRetailPrice = 0;
            menuComposition.ComplementsList = null;
        }
    }
}
