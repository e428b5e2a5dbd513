using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Business
{
    /// <summary>
    /// Prices an item on a price line. Lines 1 to 5 are the item's own prices; higher ids are price
    /// tables (PriceTables, with their lines in PriceTableItems):
    /// <list type="bullet">
    /// <item>an absolute table holds a price per item (a family line only carries discounts, the
    /// price then comes from the table's base line);</item>
    /// <item>a relative table prices an item from a base line (the line's own item price line, else
    /// the table's AbsolutePriceLineId, else line 1) moved by the table's PercentageReference
    /// (+10 is ten percent dearer, -10 ten percent cheaper).</item>
    /// </list>
    /// Discounts come from the item's line, else its family's line, else the table. Which table is
    /// active comes from the terminal's priority list, then the company's, keeping the first table
    /// that is valid on the session date (and, for an item, prices it).
    /// </summary>
    public class PriceTableManager
    {
        /// <summary>Highest id of the item's own price lines.</summary>
        public const int ItemPriceLines = 5;

        /// <summary>Longest chain of relative tables followed before giving up (guards against loops).</summary>
        private const int MaxDepth = 8;

        private readonly DbUniversal _currentDb;

        /// <summary>Tables read by this manager, with their lines.</summary>
        private readonly Dictionary<int, PriceTable> _loaded = new Dictionary<int, PriceTable>();

        public PriceTableManager() : this(Db.CurrentDatabase)
        {
        }

        public PriceTableManager(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>Where the item data comes from; by default the loaded item list.</summary>
        public Func<string, ItemBE> ItemSource { get; set; } = DefaultItemSource;

        /// <summary>The date tables must be valid on; by default the session date.</summary>
        public Func<DateTime> DateSource { get; set; } = DefaultDate;

        private static ItemBE DefaultItemSource(string itemKeyId)
        {
            ItemBE item = null;
            if (itemKeyId != null && GlobalVars.GlobalDictionaryItems != null)
                GlobalVars.GlobalDictionaryItems.TryGetValue(itemKeyId, out item);
            return item;
        }

        private static DateTime DefaultDate()
        {
            return GlobalVars.GlobalXConfigBE != null && GlobalVars.GlobalXConfigBE.SessionDate > DateTime.MinValue
                ? GlobalVars.GlobalXConfigBE.SessionDate
                : DateTime.Now;
        }

        #region Prices

        /// <summary>Price and discounts of an item on the default line (<see cref="GetCurrentDefaultPriceLine"/>).</summary>
        public PriceAndDiscounts GetPriceAndDiscounts(string itemKeyId)
        {
            return GetPriceAndDiscounts(GetCurrentDefaultPriceLine(), itemKeyId);
        }

        /// <summary>
        /// Price and discounts of an item on a line. An unknown item gives zero prices; an unknown
        /// table (or one not valid on the date) prices the item on line 1.
        /// </summary>
        public PriceAndDiscounts GetPriceAndDiscounts(int priceLineId, string itemKeyId)
        {
            ItemBE item = (ItemSource ?? DefaultItemSource)(itemKeyId);
            if (item == null)
                return new PriceAndDiscounts { Prices = new Price(), Discounts = new DiscountPercentage() };
            return Resolve(priceLineId, item, 0);
        }

        private PriceAndDiscounts Resolve(int priceLineId, ItemBE item, int depth)
        {
            if (priceLineId <= ItemPriceLines || depth > MaxDepth)
                return ItemLine(item, priceLineId <= ItemPriceLines && priceLineId >= 1 ? priceLineId : 1);

            PriceTable table = GetPriceTable(priceLineId);
            if (table == null || !IsValidOn(table, (DateSource ?? DefaultDate)()))
                return ItemLine(item, 1);

            PriceTableItem itemLine = FindItemLine(table, item.KeyId);
            PriceTableItem familyLine = FindFamilyLine(table, item.GroupId);
            PriceTableItem line = itemLine ?? familyLine;

            var result = new PriceAndDiscounts
            {
                Discounts = line != null ? line.Discounts : table.Discounts
            };

            if (table.PriceTableType == PriceTableType.Absolute)
            {
                if (itemLine != null)
                {
                    result.Prices = itemLine.Prices;
                }
                else
                {
                    int baseLine = table.AbsolutePriceLineId > 0 && table.AbsolutePriceLineId != table.Id ? table.AbsolutePriceLineId : 1;
                    result.Prices = Resolve(baseLine, item, depth + 1).Prices;
                }
                return result;
            }

            // Relative: the base line's price moved by the table's percentage.
            int relativeBase = line != null && line.ItemPriceLineId > 0
                ? line.ItemPriceLineId
                : (table.AbsolutePriceLineId > 0 && table.AbsolutePriceLineId != table.Id ? table.AbsolutePriceLineId : 1);
            Price basePrice = Resolve(relativeBase, item, depth + 1).Prices;
            decimal factor = 1m + table.PercentageReference / 100m;
            result.Prices = new Price
            {
                NetPrice = basePrice.NetPrice * factor,
                TaxIncludedPrice = Math.Round(basePrice.TaxIncludedPrice * factor, 2, MidpointRounding.AwayFromZero)
            };
            return result;
        }

        private static PriceAndDiscounts ItemLine(ItemBE item, int priceLineId)
        {
            return new PriceAndDiscounts
            {
                Prices = new Price
                {
                    NetPrice = item.NetPrice(priceLineId),
                    TaxIncludedPrice = item.RetailPrice(priceLineId)
                },
                Discounts = new DiscountPercentage()
            };
        }

        private static PriceTableItem FindItemLine(PriceTable table, string itemKeyId)
        {
            PriceTableItem line = null;
            if (table.Items != null && itemKeyId != null)
                table.Items.TryGetValue("I" + itemKeyId, out line);
            return line;
        }

        private static PriceTableItem FindFamilyLine(PriceTable table, int groupId)
        {
            PriceTableItem line = null;
            if (table.Items != null && groupId > 0)
                table.Items.TryGetValue("G" + groupId, out line);
            return line;
        }

        internal static bool IsValidOn(PriceTable table, DateTime date)
        {
            DateTime day = date.Date;
            bool started = table.StartDate == DateTime.MinValue || table.StartDate.Date <= day;
            bool notEnded = table.EndDate == DateTime.MinValue || table.EndDate.Date >= day;
            return started && notEnded;
        }

        /// <summary>
        /// Whether a line prices the item itself: the item's own lines always do; an absolute table
        /// only for the items (or families) it lists; a relative table for every item when it lists
        /// none, otherwise for those it lists.
        /// </summary>
        public bool IsItemConfiguredInPriceLine(int priceLineId, string itemKeyId)
        {
            if (priceLineId >= 1 && priceLineId <= ItemPriceLines)
                return true;

            PriceTable table = GetPriceTable(priceLineId);
            if (table == null)
                return false;

            ItemBE item = (ItemSource ?? DefaultItemSource)(itemKeyId);
            bool listed = FindItemLine(table, itemKeyId) != null || (item != null && FindFamilyLine(table, item.GroupId) != null);
            if (listed)
                return true;

            return table.PriceTableType == PriceTableType.Relative && (table.Items == null || table.Items.Count == 0);
        }

        #endregion

        #region Active tables

        /// <summary>The first table of the terminal's priority list valid today that prices the item (any item when null); 0 when none.</summary>
        public int GetActiveTerminalPriceTableId(string itemKeyId)
        {
            var priorities = IniFile.TerminalConfiguration?.TerminalMisc?.PriceTablePrioritiesList;
            return FirstActive(priorities, itemKeyId);
        }

        /// <summary>The first table of the company's priority list valid today that prices the item (any item when null); 0 when none.</summary>
        public int GetActiveGeneralPriceTableId(string itemKeyId)
        {
            var priorities = GlobalVars.GlobalXConfigBE?.OtherConfigurations?.PriceTablePrioritiesList;
            return FirstActive(priorities, itemKeyId);
        }

        /// <summary>The terminal's active table, else the company's; 0 when neither has one.</summary>
        public int GetActivePriceTableId(string itemKeyId)
        {
            int id = GetActiveTerminalPriceTableId(itemKeyId);
            return id > 0 ? id : GetActiveGeneralPriceTableId(itemKeyId);
        }

        /// <summary>The line used when nothing else chooses one: the active table for any item, else line 1.</summary>
        public int GetCurrentDefaultPriceLine()
        {
            int id = GetActivePriceTableId(null);
            return id > 0 ? id : 1;
        }

        private int FirstActive(IEnumerable<PriceTablePriorities> priorities, string itemKeyId)
        {
            if (priorities == null)
                return 0;

            DateTime date = (DateSource ?? DefaultDate)();
            foreach (var priority in priorities)
            {
                if (priority == null)
                    continue;
                int id = priority.PriceTableId;
                if (id >= 1 && id <= ItemPriceLines)
                    return id;

                PriceTable table = GetPriceTable(id);
                if (table == null || !IsValidOn(table, date))
                    continue;
                if (itemKeyId == null || IsItemConfiguredInPriceLine(id, itemKeyId))
                    return id;
            }
            return 0;
        }

        #endregion

        #region Tables

        /// <summary>A table with its lines: from the active list, this manager's reads, or the database.</summary>
        public PriceTable GetPriceTable(int priceTableId)
        {
            if (priceTableId <= ItemPriceLines)
                return null;

            PriceTable table;
            if (_loaded.TryGetValue(priceTableId, out table))
                return table;

            table = GlobalVars.GlobalListActivePriceTables?.FirstOrDefault(t => t.Id == priceTableId);
            if (table == null && _currentDb != null)
            {
                table = new PriceTableProvider(_currentDb).Get(priceTableId);
                if (table != null)
                    LoadPriceTableItems(table);
            }

            if (table != null)
                _loaded[priceTableId] = table;
            return table;
        }

        /// <summary>Reads a table's lines into it.</summary>
        public void LoadPriceTableItems(PriceTable priceTable)
        {
            if (priceTable == null)
                return;
            priceTable.Items = new PriceTableItemProvider(_currentDb).GetAllFromPriceTable(priceTable.Id)
                ?? new Dictionary<string, PriceTableItem>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>Every table header (without lines); with <paramref name="includeItemPriceLines"/> the item's own lines 1 to 5 come first.</summary>
        public List<PriceTable> GetAllPriceTableHeadersList(bool includeItemPriceLines = false)
        {
            var list = new List<PriceTable>();
            if (includeItemPriceLines)
            {
                for (int i = 1; i <= ItemPriceLines; i++)
                {
                    list.Add(new PriceTable
                    {
                        Id = i,
                        PriceTableType = PriceTableType.Absolute,
                        Description = Localization.Language.Translate(61) + " " + i,
                        StartDate = DateTime.MinValue,
                        EndDate = DateTime.MaxValue
                    });
                }
            }

            if (GlobalVars.GlobalListPriceTablesHeaders.Count == 0)
                LoadPriceTablesHeaders();
            list.AddRange(GlobalVars.GlobalListPriceTablesHeaders);
            return list;
        }

        /// <summary>The absolute tables (the ones relative tables can be based on).</summary>
        public List<PriceTable> GetAbsolutePriceTableList()
        {
            return GetAllPriceTableHeadersList(false).Where(t => t.PriceTableType == PriceTableType.Absolute).ToList();
        }

        /// <summary>(Re)reads every table header into the list the price tables screen shows.</summary>
        public void LoadPriceTablesHeaders()
        {
            GlobalVars.GlobalListPriceTablesHeaders = new PriceTableProvider(_currentDb).GetAll() ?? new List<PriceTable>();
        }

        /// <summary>Loads, with their lines, the tables valid today into the active list (replacing what it held).</summary>
        public void LoadActivePriceTables()
        {
            if (GlobalVars.GlobalListPriceTablesHeaders.Count == 0)
                LoadPriceTablesHeaders();

            DateTime date = (DateSource ?? DefaultDate)();
            var active = new List<PriceTable>();
            foreach (var header in GlobalVars.GlobalListPriceTablesHeaders.Where(t => IsValidOn(t, date)))
            {
                LoadPriceTableItems(header);
                active.Add(header);
            }
            GlobalVars.GlobalListActivePriceTables = active;
        }

        /// <summary>Tables that customers use as their price line (with their lines).</summary>
        public List<PriceTable> GetPriceTablesInUseByOtherEntities()
        {
            var ids = new HashSet<int>((GlobalVars.GlobalListEntity ?? new List<Entity>())
                .Where(e => e.PriceLine > ItemPriceLines)
                .Select(e => e.PriceLine));
            var list = new List<PriceTable>();
            foreach (int id in ids)
            {
                PriceTable table = GetPriceTable(id);
                if (table != null)
                    list.Add(table);
            }
            return list;
        }

        /// <summary>A new, empty absolute table with the next free id (never below 6), valid from today.</summary>
        public PriceTable GetNewPriceTable()
        {
            int id = Math.Max(new PriceTableProvider(_currentDb).GetNextId(), ItemPriceLines + 1);
            return new PriceTable
            {
                Id = id,
                PriceTableType = PriceTableType.Absolute,
                StartDate = DateTime.Today,
                EndDate = DateTime.Today.AddYears(1),
                Items = new Dictionary<string, PriceTableItem>(StringComparer.InvariantCultureIgnoreCase)
            };
        }

        /// <summary>Gives every line of the table the table's three discounts.</summary>
        public void ApplyMainDiscountsToAll(PriceTable priceTable)
        {
            if (priceTable?.Items == null)
                return;
            foreach (var line in priceTable.Items.Values)
                line.Discounts = priceTable.Discounts;
        }

        /// <summary>Sets (adds or replaces) one line of the table.</summary>
        public void AddItemPriceToPriceTable(PriceTable priceTable, PriceTableItem line)
        {
            if (priceTable == null || line == null)
                return;
            if (priceTable.Items == null)
                priceTable.Items = new Dictionary<string, PriceTableItem>(StringComparer.InvariantCultureIgnoreCase);
            line.PriceLineId = priceTable.Id;
            string key = (line.ItemType == PriceTableItemType.Item ? "I" : "G") + line.UniqueKeyHolder;
            priceTable.Items[key] = line;
        }

        /// <summary>
        /// Adds (or replaces) a line for each item: the given three discounts, the item's price on
        /// the given price line (1 to 5; 0 the item's first), with or without tax as the table's box says.
        /// </summary>
        public void AddItemToPriceTable(PriceTable priceTable, IEnumerable<ItemBE> items, decimal discount1, decimal discount2, decimal discount3, int priceLine)
        {
            if (priceTable == null || items == null)
                return;
            int line = priceLine >= 1 && priceLine <= ItemPriceLines ? priceLine : 1;
            foreach (ItemBE item in items.Where(x => x != null && !string.IsNullOrEmpty(x.KeyId)))
            {
                AddItemPriceToPriceTable(priceTable, new PriceTableItem
                {
                    ItemKeyId = item.KeyId,
                    ItemType = PriceTableItemType.Item,
                    ItemPriceLineId = line,
                    IsTaxIncludedPrice = priceTable.IsTaxIncludedPrice,
                    Discounts = new CommonStructures.DiscountPercentage { Percentage1 = discount1, Percentage2 = discount2, Percentage3 = discount3 },
                    Prices = new CommonStructures.Price { TaxIncludedPrice = item.RetailPrice(line), NetPrice = item.NetPrice(line) }
                });
            }
        }

        /// <summary>
        /// Adds (or replaces) a line for each item group with the given discounts; the group's items
        /// keep their own prices of the given price line.
        /// </summary>
        public void AddItemGroupToPriceTable(PriceTable priceTable, IEnumerable<ItemGroupBE> groups, decimal discount1, decimal discount2, decimal discount3, int priceLine)
        {
            if (priceTable == null || groups == null)
                return;
            int line = priceLine >= 1 && priceLine <= ItemPriceLines ? priceLine : 1;
            foreach (ItemGroupBE group in groups.Where(x => x != null))
            {
                AddItemPriceToPriceTable(priceTable, new PriceTableItem
                {
                    ItemKeyId = group.Id.ToString(),
                    ItemType = PriceTableItemType.ItemGroup,
                    ItemPriceLineId = line,
                    IsTaxIncludedPrice = true,
                    Discounts = new CommonStructures.DiscountPercentage { Percentage1 = discount1, Percentage2 = discount2, Percentage3 = discount3 }
                });
            }
        }

        public void RemoveItemsFromPriceTable(PriceTable priceTable, IEnumerable<PriceTableItem> lines)
        {
            if (priceTable?.Items == null || lines == null)
                return;
            foreach (var line in lines.ToList())
            {
                string key = (line.ItemType == PriceTableItemType.Item ? "I" : "G") + line.UniqueKeyHolder;
                priceTable.Items.Remove(key);
            }
        }

        /// <summary>What keeps the table from being saved (one problem a line); empty when it can be.</summary>
        public string PreValidate(PriceTable priceTable)
        {
            var problems = new List<string>();
            if (priceTable == null)
                return "-";
            if (priceTable.Id <= ItemPriceLines)
                problems.Add("Id > " + ItemPriceLines);
            if (string.IsNullOrWhiteSpace(priceTable.Description))
                problems.Add(Localization.Language.Translate(42160));
            if (priceTable.EndDate != DateTime.MinValue && priceTable.EndDate < priceTable.StartDate)
                problems.Add(priceTable.StartDate.ToShortDateString() + " > " + priceTable.EndDate.ToShortDateString());
            if (priceTable.PriceTableType == PriceTableType.Relative && priceTable.AbsolutePriceLineId == priceTable.Id)
                problems.Add(priceTable.Description + ": " + priceTable.AbsolutePriceLineId);
            return string.Join("\n", problems);
        }

        /// <summary>Stores the table and its lines; refreshes the headers.</summary>
        public bool Save(PriceTable priceTable)
        {
            if (!string.IsNullOrEmpty(PreValidate(priceTable)))
                return false;

            var provider = new PriceTableProvider(_currentDb);
            bool isNew = provider.Get(priceTable.Id) == null;
            bool saved = provider.Save(priceTable, isNew) && new PriceTableItemProvider(_currentDb).SaveAllFromPriceTable(priceTable);
            if (saved)
            {
                _loaded[priceTable.Id] = priceTable;
                LoadPriceTablesHeaders();
            }
            return saved;
        }

        public bool Delete(PriceTable priceTable)
        {
            if (priceTable == null)
                return false;
            bool deleted = new PriceTableItemProvider(_currentDb).DeleteAllFromPriceTable(priceTable.Id)
                && new PriceTableProvider(_currentDb).Delete(priceTable);
            if (deleted)
            {
                _loaded.Remove(priceTable.Id);
                LoadPriceTablesHeaders();
            }
            return deleted;
        }

        #endregion
    }
}
