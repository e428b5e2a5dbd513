using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.Presenter
{
    /// <summary>
    /// Presenter of the price tables screen (ItemPriceTableViewModel): the tables and their lines
    /// through the core's PriceTableManager. Ids 1 to 5 are the item's own price lines, so tables
    /// start at 6 and navigation only walks ids above 5.
    /// </summary>
    public class ItemPriceTablePresenter : PresenterBase<PriceTable>
    {
        private readonly PriceTableManager _manager = new PriceTableManager();

        private List<PriceTable> Headers => _manager.GetAllPriceTableHeadersList(false);

        /// <summary>The highest table id stored; 0 when there is none.</summary>
        public int MaxId => Headers.Count == 0 ? 0 : Headers.Max(x => x.Id);

        public PriceTable GetNew() => _manager.GetNewPriceTable();

        public List<PriceTable> GetAbsolutePriceTableList() => _manager.GetAbsolutePriceTableList();

        public override List<PriceTable> GetEntityList(bool LoadFullData = false) => Headers;

        public override IList GetAll(bool LoadFullData = false) => GetEntityList(LoadFullData);

        /// <summary>The table with its lines; null for an id that is no table.</summary>
        public override PriceTable GetEntity<K>(K id) => _manager.GetPriceTable(Convert.ToInt32(id));

        public void LoadPriceTable(PriceTable priceTable) => _manager.LoadPriceTableItems(priceTable);

        /// <summary>What keeps the table from being saved; empty when it can be.</summary>
        public string PreValidate(PriceTable priceTable) => _manager.PreValidate(priceTable);

        /// <summary>The manager tells a new table from a stored one by its id.</summary>
        public override bool Save(PriceTable value, bool isNew) => _manager.Save(value);

        public override bool Save(object value, bool isNew) => Save((PriceTable)value, isNew);

        public override bool Delete(PriceTable value) => _manager.Delete(value);

        public override bool Delete(object value) => Delete((PriceTable)value);

        public int GetMinId() => Headers.Where(x => x.Id > PriceTableManager.ItemPriceLines).Select(x => x.Id).DefaultIfEmpty(0).Min();

        /// <summary>The next table id after <paramref name="id"/>; the id itself when none follows.</summary>
        public int GetNextId(int id) => Headers.Where(x => x.Id > id).Select(x => x.Id).DefaultIfEmpty(id).Min();

        /// <summary>The table id before <paramref name="id"/>; 0 when none comes before.</summary>
        public int GetPreviousId(int id) => Headers.Where(x => x.Id < id).Select(x => x.Id).DefaultIfEmpty(0).Max();

        /// <summary>One item at the given price (a line that keeps its price: no item price line).</summary>
        public void AddItem(PriceTable priceTable, ItemBE item, decimal price, bool isTaxIncluded, decimal discount1, decimal discount2, decimal discount3)
        {
            if (item == null)
                return;
            var line = new PriceTableItem
            {
                ItemKeyId = item.KeyId,
                ItemType = PriceTableItemType.Item,
                IsTaxIncludedPrice = isTaxIncluded,
                Discounts = new CommonStructures.DiscountPercentage { Percentage1 = discount1, Percentage2 = discount2, Percentage3 = discount3 }
            };
            line.Price = price;
            _manager.AddItemPriceToPriceTable(priceTable, line);
        }

        /// <summary>The items at their first price line's prices.</summary>
        public void AddItems(PriceTable priceTable, List<ItemBE> items, decimal discount1, decimal discount2, decimal discount3)
            => _manager.AddItemToPriceTable(priceTable, items, discount1, discount2, discount3, 1);

        public void AddGroup(PriceTable priceTable, ItemGroupBE group, decimal discount1, decimal discount2, decimal discount3)
            => AddGroups(priceTable, new List<ItemGroupBE> { group }, discount1, discount2, discount3);

        public void AddGroups(PriceTable priceTable, List<ItemGroupBE> groups, decimal discount1, decimal discount2, decimal discount3)
            => _manager.AddItemGroupToPriceTable(priceTable, groups, discount1, discount2, discount3, 1);

        public void RemoveItems(PriceTable priceTable, List<PriceTableItem> lines) => _manager.RemoveItemsFromPriceTable(priceTable, lines);

        /// <summary>
        /// Opens the spreadsheet import (the program's swift import screen) for lines of this table;
        /// every imported line is added to it. False when the import was cancelled.
        /// </summary>
        public bool OpenSwiftImport(PriceTable priceTable)
        {
            if (priceTable == null)
                return false;
            var args = new SwiftImportRequestEventArgs(new PriceTableLinesImport(_manager, priceTable));
            MainWindowViewModel.OnShowSwiftImportRequest(this, args);
            return !args.Cancel;
        }

        /// <summary>The swift import of price table lines into one table (in memory: the table is saved by the screen).</summary>
        private class PriceTableLinesImport : PresenterBase<PriceTableItem>, ISwiftImport
        {
            private readonly PriceTableManager _manager;
            private readonly PriceTable _priceTable;

            public PriceTableLinesImport(PriceTableManager manager, PriceTable priceTable)
            {
                _manager = manager;
                _priceTable = priceTable;
            }

            public Type ModelType => typeof(PriceTableItem);

            public PresenterBase Presenter => this;

            public SwiftImportConfig Config { get; set; }

            public SwiftImportDataSource Source { get; set; }

            public bool ShowMessages => true;

            public List<ImportDataField> GetFields() => typeof(PriceTableItem).GetSwiftImportFields(true, false);

            public ObservableCollection<Column> GetColumns() => SwiftImportApplyViewModel.GetColumns<PriceTableItem>(Config.Fields);

            public object Parse(DataRow tableRow, out bool isNew)
            {
                var line = new PriceTableItem { ItemType = PriceTableItemType.Item, IsTaxIncludedPrice = _priceTable.IsTaxIncludedPrice };
                SwiftImportApplyViewModel.SetValues(typeof(PriceTableItem), tableRow, Config.Fields, line);
                isNew = _priceTable.Items == null || !_priceTable.Items.Values.Any(x => x.ItemType == line.ItemType && x.UniqueKeyHolder == line.UniqueKeyHolder);
                return line;
            }

            /// <summary>A line needs an item (or family) key.</summary>
            public FunctionResponse Validate(object entity)
            {
                var response = new FunctionResponse();
                if (string.IsNullOrWhiteSpace((entity as PriceTableItem)?.ItemKeyId))
                    response.AppendError(Localization.Language.Translate(42158));
                return response;
            }

            public override List<PriceTableItem> GetEntityList(bool LoadFullData = false) => _priceTable.Items?.Values.ToList() ?? new List<PriceTableItem>();

            public override IList GetAll(bool LoadFullData = false) => GetEntityList(LoadFullData);

            public override bool Save(PriceTableItem value, bool isNew)
            {
                _manager.AddItemPriceToPriceTable(_priceTable, value);
                return true;
            }

            public override bool Save(object value, bool isNew) => Save((PriceTableItem)value, isNew);

            public override bool Delete(PriceTableItem value)
            {
                _manager.RemoveItemsFromPriceTable(_priceTable, new[] { value });
                return true;
            }

            public override bool Delete(object value) => Delete((PriceTableItem)value);
        }
    }
}
