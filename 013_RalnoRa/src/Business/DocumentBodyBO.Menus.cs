using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Menus on the POS: the prices of the lines of a menu chosen on the menu screen, the lines of a
    /// menu placed on a table, and copies of such a menu.
    /// </summary>
    public partial class DocumentBodyBO
    {
        private const int MenuItemTypeValue = (int)ItemTypeEnum.Menu;
        private const int PizzaItemTypeValue = (int)ItemType.Pizza;

        /// <summary>
        /// Prepares the lines of menus (a header, whose ItemId is its MenuId, and the lines chosen for
        /// it, all with the header's ItemOrder) for the order:
        /// - every line records the price it had before the menu was worked out as its
        ///   OriginalRetailPrice (kept per line in MenuAuxiliaryData, so that the menu can be worked
        ///   out again on another table or price line), and its item's own price as RealItemPrice;
        /// - outside Brazil the menu line carries no price of its own (see
        ///   DocumentControllerBO.AddDocumentBody): the menu's price (header price times the number of
        ///   menus) is shared among its lines, each getting a part in proportion to its item's own
        ///   price times its quantity (by quantity alone when none of them has a price), on top of the
        ///   price the menu sets for it (a supplement); the header's ItemPrice is then 0. In Brazil the
        ///   header keeps the menu's price and the lines keep theirs.
        /// Lines that charge nothing by nature (remarks typed on the screen, complements, production
        /// points and their related items) take no part.
        /// </summary>
        public void ProcessMenu(List<MenuCompositionBE> menuLines)
        {
            if (menuLines == null || menuLines.Count == 0)
            {
                return;
            }

            foreach (MenuCompositionBE line in menuLines)
            {
                if (line.OriginalRetailPrice == 0)
                {
                    line.OriginalRetailPrice = line.ItemPrice;
                }

                line.RealItemPrice = TakesNoPrice(line) ? 0 : OwnPrice(line);
            }

            if (GlobalVars.GlobalIsBrazil)
            {
                foreach (MenuCompositionBE line in menuLines)
                {
                    line.ItemPrice = line.OriginalRetailPrice;
                }

                return;
            }

            foreach (MenuCompositionBE header in menuLines.Where(x => x.IsMenuHeader).ToList())
            {
                List<MenuCompositionBE> lines = menuLines
                    .Where(x => !x.IsMenuHeader && x.ItemOrder == header.ItemOrder && x.MenuId == header.MenuId && x.MenuQuantity > 0 && !TakesNoPrice(x))
                    .ToList();

                foreach (MenuCompositionBE line in menuLines.Where(x => !x.IsMenuHeader && x.ItemOrder == header.ItemOrder && x.MenuId == header.MenuId))
                {
                    line.ItemPrice = line.OriginalRetailPrice;
                }

                if (lines.Count == 0)
                {
                    // Nothing to carry the menu's price: the header keeps it.
                    header.ItemPrice = header.OriginalRetailPrice;
                    continue;
                }

                decimal menuAmount = header.OriginalRetailPrice * Math.Max(1, header.MenuQuantity);
                decimal totalWeight = lines.Sum(x => x.RealItemPrice * x.MenuQuantity);
                bool byQuantity = totalWeight <= 0;
                if (byQuantity)
                {
                    totalWeight = lines.Sum(x => (decimal)x.MenuQuantity);
                }

                decimal shared = 0;
                MenuCompositionBE largest = null;
                decimal largestShare = -1;
                var shares = new Dictionary<MenuCompositionBE, decimal>();
                foreach (MenuCompositionBE line in lines)
                {
                    decimal weight = byQuantity ? line.MenuQuantity : line.RealItemPrice * line.MenuQuantity;
                    decimal share = Math.Round(menuAmount * weight / totalWeight, 2, MidpointRounding.AwayFromZero);
                    shares[line] = share;
                    shared += share;
                    if (share > largestShare)
                    {
                        largestShare = share;
                        largest = line;
                    }
                }

                // What rounding left over goes to the line with the largest part, so the lines add
                // up to the menu's price.
                shares[largest] += menuAmount - shared;

                foreach (MenuCompositionBE line in lines)
                {
                    line.ItemPrice = Math.Round(line.OriginalRetailPrice + shares[line] / line.MenuQuantity, 6, MidpointRounding.AwayFromZero);
                }

                header.ItemPrice = 0;
            }
        }

        private static bool TakesNoPrice(MenuCompositionBE line)
        {
            if (line.IsItemObservation())
            {
                return true;
            }

            ItemBE item = FindItem(line.ItemId);
            return item != null && (item.ItemType == (int)ItemType.Complement || item.ItemType == (int)ItemType.ComplementScreen
                || item.ItemType == (int)ItemType.PRODUCTIONPOINT || item.ItemType == (int)ItemType.RELATEDPPITEM);
        }

        private static decimal OwnPrice(MenuCompositionBE line)
        {
            ItemBE item = FindItem(line.ItemId);
            return item != null ? item.RetailPrice1 : line.OriginalRetailPrice;
        }

        private static ItemBE FindItem(string keyId)
        {
            if (string.IsNullOrEmpty(keyId))
            {
                return null;
            }

            if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.TryGetValue(keyId, out ItemBE item))
            {
                return item;
            }

            return GlobalVars.GlobalListItemBE?.FirstOrDefault(x => string.Equals(x.KeyId, keyId, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The lines of the menu (or pizza) placed at sortLevel on the table, sent ones
        /// (TmpDocumentsTables) first and, with includeTerminalLines, those of this terminal not sent
        /// yet; cancelled lines and cancellations (negative quantities) are left out.
        /// </summary>
        public List<DocumentBodyBE> GetMenuItemsForSortLevel(int sortLevel, int tableNumber, bool includeTerminalLines)
        {
            var lines = new List<DocumentBodyBE>();
            lines.AddRange(_salesDocumentProvider.GetAllDocumentBody("TmpDocumentsTables", tableNumber) ?? new List<DocumentBodyBE>());
            if (includeTerminalLines)
            {
                lines.AddRange(_salesDocumentProvider.GetAllDocumentBody("TmpDocumentsBodys" + IniFile.Terminal, tableNumber) ?? new List<DocumentBodyBE>());
            }

            return lines.Where(x => x.SortLevel == sortLevel && x.Quantity > 0 && !x.Deleted).ToList();
        }

        /// <summary>
        /// A copy, for quantity menus, of the menu (or pizza) at sortLevel: the lines given
        /// (menuLines, e.g. a menu read before it was removed) or else those on the table
        /// (GetMenuItemsForSortLevel). The copy gets a sort level of its own, new Guids (lines under
        /// another line follow it), the employee and the table; each line's quantity is its quantity
        /// per menu times quantity, its price the one it has, its original price the one saved for it
        /// (menuAuxiliaryData, by the source line's Guid) or else its own. The header comes first.
        /// </summary>
        public List<DocumentBodyBE> GetMenuCopy(int sortLevel, int tableNumber, int employeeId, decimal quantity,
            List<DocumentBodyBE> menuLines, Dictionary<Guid, MenuAuxiliaryData> menuAuxiliaryData)
        {
            List<DocumentBodyBE> source = (menuLines ?? GetMenuItemsForSortLevel(sortLevel, tableNumber, true))
                .Where(x => x.SortLevel == sortLevel && x.Quantity > 0 && !x.Deleted)
                .ToList();
            var copy = new List<DocumentBodyBE>();
            if (source.Count == 0 || quantity <= 0)
            {
                return copy;
            }

            DocumentBodyBE header = source.FirstOrDefault(x => (x.ItemType == MenuItemTypeValue || x.ItemType == PizzaItemTypeValue) && x.ParentGuid == Guid.Empty)
                ?? source.FirstOrDefault(x => x.ItemType == MenuItemTypeValue || x.ItemType == PizzaItemTypeValue);
            decimal menus = header != null && header.Quantity > 0 ? header.Quantity : 1;

            var saleZoneAreaObjectProvider = new SaleZoneAreaObjectProvider(_currentDb);
            bool isPizza = sortLevel < 0;
            int newSortLevel;
            if (isPizza)
            {
                newSortLevel = Math.Min(saleZoneAreaObjectProvider.EnsureUniqueSortLevelInTempTables(true),
                    saleZoneAreaObjectProvider.EnsureNewPizzaSortLevelOnTable(tableNumber, "TmpDocumentsBodys" + IniFile.Terminal));
            }
            else
            {
                newSortLevel = Math.Max(saleZoneAreaObjectProvider.EnsureUniqueSortLevelInTempTables(),
                    saleZoneAreaObjectProvider.EnsureNewMenuSortLevelOnTable(tableNumber, "TmpDocumentsBodys" + IniFile.Terminal));
            }

            var newGuids = source.GroupBy(x => x.Guid).ToDictionary(g => g.Key, g => Guid.NewGuid());
            IEnumerable<DocumentBodyBE> ordered = header == null ? source : new[] { header }.Concat(source.Where(x => !ReferenceEquals(x, header)));
            foreach (DocumentBodyBE line in ordered)
            {
                DocumentBodyBE clone = line.Clone(false);
                clone.Guid = newGuids[line.Guid];
                clone.ParentGuid = line.ParentGuid != Guid.Empty && newGuids.TryGetValue(line.ParentGuid, out Guid parentGuid) ? parentGuid : line.ParentGuid;
                clone.Parent = null;
                clone.Id = 0;
                clone.SortLevel = newSortLevel;
                clone.SaleZoneAreaObjectId = tableNumber;
                clone.CreationUserId = employeeId;
                clone.Terminal = IniFile.Terminal;
                clone.CreationDate = DateTime.MinValue;
                clone.Deleted = false;
                clone.Quantity = ReferenceEquals(line, header) ? quantity : Math.Round(line.Quantity / menus * quantity, 6, MidpointRounding.AwayFromZero);

                if (menuAuxiliaryData != null && menuAuxiliaryData.TryGetValue(line.Guid, out MenuAuxiliaryData saved))
                {
                    clone.OriginalRetailPrice = saved.Price.TaxIncludedPrice;
                }
                else if (clone.OriginalRetailPrice == 0)
                {
                    clone.OriginalRetailPrice = line.RetailPrice;
                }

                CalculateBody(clone, true);
                copy.Add(clone);
            }

            return copy;
        }

        /// <summary>
        /// The Id of the board's last line in the table of lines (TmpDocumentsTables), 0 when it has none.
        /// </summary>
        public int GetLastDocumentId(string dataTable, int boardId)
        {
            object id = _currentDb.ExecuteScalarCommand($"SELECT MAX(Id) FROM {dataTable} WHERE SaleZoneAreaObjectId = @p_board;",
                _currentDb.CreateParameter("@p_board", boardId));
            return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
        }

        /// <summary>
        /// Credits the delivery man of a table order with its service charge (the delivery tax that
        /// FECHA_CONTA charges as service tax): every line of the board in TmpDocumentsTables gets him
        /// as ServiceTaxUserId, which the service-tax reports read.
        /// </summary>
        public void UpdateTableDeliveryEmployee(int deliveryEmployeeId, int boardNumber)
        {
            _currentDb.ExecuteCommand("UPDATE TmpDocumentsTables SET ServiceTaxUserId = @p_employee WHERE SaleZoneAreaObjectId = @p_board;",
                _currentDb.CreateParameter("@p_employee", deliveryEmployeeId), _currentDb.CreateParameter("@p_board", boardNumber));
        }
    }
}
