using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The item the screen shows and the fields the form binds directly: its code, descriptions,
    /// family, tax and margins; showing another item (SetItem) and the checks that decide whether
    /// it may be saved or deleted.
    /// </summary>
    public partial class ItemViewModel
    {
        private int _itemTaxFor = -1;

        /// <summary>The item shown (the screen edits a copy of the stored one).</summary>
        public ItemBE Item
        {
            get { return _item; }
            set { SetItem(value); }
        }

        /// <summary>Opens the units screen on a new unit; the item's unit lists show it once it is saved.</summary>
        public void ShowItemUnitView()
        {
            var viewModel = new ItemUnitsViewModel();
            EventHandler<EntitySavedEventArgs<ItemUnitBE>> handler = null;
            handler = (sender, args) =>
            {
                viewModel.OnEntitySavedEvent -= handler;
                UpdateListItemUnit();
            };
            viewModel.OnEntitySavedEvent += handler;
            GC.Core.Utils.Views.ShowEntityView(viewModel, null);
        }

        /// <summary>An item chosen in the items search (alternative, associated, factsheet lines); false when none was.</summary>
        public bool FindItem(out ItemBE item, string searchString)
        {
            item = GC.Core.Utils.Search.FindEntity<ItemBE>(_presenter, null, searchString, false, false, false);
            return item != null;
        }

        /// <summary>How the item's barcode is made; any type but Attributes drops the attribute mask.</summary>
        public int BarcodeType
        {
            get { return _item == null ? 0 : _item.BarcodeType; }
            set
            {
                _item.BarcodeType = value;
                RaisePropertyChanged("BarcodeType");
                RaisePropertyChanged("BarcodeAttributeMaskId");
            }
        }

        /// <summary>The attributes barcode mask of an Attributes barcode.</summary>
        public int BarcodeAttributeMaskId
        {
            get { return _item == null ? 0 : _item.BarcodeAttributeMaskId; }
            set
            {
                _item.BarcodeAttributeMaskId = value;
                RaisePropertyChanged("BarcodeAttributeMaskId");
            }
        }

        public string KeyId
        {
            get { return _item?.KeyId; }
            set
            {
                if (_item == null || _item.KeyId == value)
                    return;
                _item.KeyId = value;
                RaisePropertyChanged("KeyId");
                RaisePropertyChanged("EntityKeysValues");
            }
        }

        public string Description
        {
            get { return _item?.Description; }
            set
            {
                if (_item == null)
                    return;
                // The short description (the button text) follows the description while it is empty
                // or was the description's start.
                string oldDescription = _item.Description ?? string.Empty;
                bool shortFollows = string.IsNullOrEmpty(_item.ShortName1) || oldDescription.StartsWith(_item.ShortName1, StringComparison.Ordinal) && _item.ShortName1.Length == Math.Min(oldDescription.Length, 20);
                _item.Description = value;
                if (shortFollows && value != null)
                {
                    _item.ShortName1 = value.Length > 20 ? value.Substring(0, 20) : value;
                    RaisePropertyChanged("ShortDescription");
                }
                RaisePropertyChanged("Description");
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>The short description (ShortName1: what buttons and tickets show).</summary>
        public string ShortDescription
        {
            get { return _item?.ShortName1; }
            set
            {
                if (_item == null)
                    return;
                _item.ShortName1 = value;
                RaisePropertyChanged("ShortDescription");
            }
        }

        /// <summary>The item's family.</summary>
        public int GroupItem
        {
            get { return _item?.GroupId ?? 0; }
            set
            {
                if (_item == null)
                    return;
                _item.GroupId = value;
                ItemGroupBE group = GlobalVars.GlobalListItemGroups?.FirstOrDefault(x => x.Id == value);
                _itemGroupDescription = group?.Description;
                RaisePropertyChanged("GroupItem");
                RaisePropertyChanged("ItemGroupDescription");
            }
        }

        public string ItemGroupDescription => _itemGroupDescription;

        /// <summary>The item's tax code (Tax1).</summary>
        public int Tax
        {
            get { return _item?.Tax1 ?? 0; }
            set
            {
                if (_item == null)
                    return;
                _item.Tax1 = value;
                _itemTax = null;
                RaisePropertyChanged("Tax");
                RaiseMargins();
            }
        }

        /// <summary>The rate of the item's tax in the company's region (0 when unknown).</summary>
        public decimal TaxRate
        {
            get
            {
                if (_item == null)
                    return 0m;
                if (_itemTax == null || _itemTaxFor != _item.Tax1)
                {
                    _itemTax = _presenter.GetTax(_item.Tax1, GlobalVars.GlobalXConfigBE?.RegionId ?? 0);
                    _itemTaxFor = _item.Tax1;
                }
                return _itemTax?.Tax ?? 0m;
            }
        }

        /// <summary>The item has no documents yet (its code and type may still change).</summary>
        public bool WhithoutDocuments
        {
            get { return _whithoutDocuments; }
            set { _whithoutDocuments = value; RaisePropertyChanged("WhithoutDocuments"); }
        }

        /// <summary>The margin of each price over the purchase net price.</summary>
        public decimal Margin1 { get { return Margin(_item?.NetPrice1 ?? 0m); } set { SetPriceByMargin(1, value); } }

        public decimal Margin2 { get { return Margin(_item?.NetPrice2 ?? 0m); } set { SetPriceByMargin(2, value); } }

        public decimal Margin3 { get { return Margin(_item?.NetPrice3 ?? 0m); } set { SetPriceByMargin(3, value); } }

        public decimal Margin4 { get { return Margin(_item?.NetPrice4 ?? 0m); } set { SetPriceByMargin(4, value); } }

        public decimal Margin5 { get { return Margin(_item?.NetPrice5 ?? 0m); } set { SetPriceByMargin(5, value); } }

        private decimal Margin(decimal netPrice)
        {
            if (_item == null)
                return 0m;
            return Math.Round(Calculate.CalculateMargin(netPrice, _item.PurchaseNetPrice), 2);
        }

        /// <summary>A margin typed in sets the net price from the purchase net price, and the price with tax from it.</summary>
        private void SetPriceByMargin(int level, decimal margin)
        {
            if (_item == null || _item.PurchaseNetPrice == 0m)
                return;
            decimal net = Calculate.CalculatePriceByPercentage(margin, _item.PurchaseNetPrice);
            SetPriceLine(level, net, CalculateTaxIncludedPrice(net));
            RaisePropertyChanged("Item");
            RaiseMargins();
        }

        /// <summary>The net price and the price with tax of one of the item's five price lines.</summary>
        private void SetPriceLine(int level, decimal net, decimal retail)
        {
            switch (level)
            {
                case 1: _item.NetPrice1 = net; _item.RetailPrice1 = retail; break;
                case 2: _item.NetPrice2 = net; _item.RetailPrice2 = retail; break;
                case 3: _item.NetPrice3 = net; _item.RetailPrice3 = retail; break;
                case 4: _item.NetPrice4 = net; _item.RetailPrice4 = retail; break;
                case 5: _item.NetPrice5 = net; _item.RetailPrice5 = retail; break;
            }
        }

        /// <summary>
        /// After the purchase net price changes: every price line with a reference margin gets its
        /// net price from that margin over the purchase net price, and its price with tax from it.
        /// </summary>
        public void UpdateNetPricesByRefMargin()
        {
            if (_item == null)
                return;
            decimal[] refs = { _item.MarginRef1, _item.MarginRef2, _item.MarginRef3, _item.MarginRef4, _item.MarginRef5 };
            for (int level = 1; level <= 5; level++)
            {
                if (refs[level - 1] != 0m)
                    SetPriceByMargin(level, refs[level - 1]);
            }
        }

        /// <summary>
        /// After the purchase price with tax changes, or asked (allLines, the calculate-by-margin
        /// button): the price lines with a reference margin (every line when allLines) get their
        /// price with tax from it over the purchase price with tax, and their net price from that.
        /// </summary>
        public void UpdateRetailPricesByRefMargin(bool allLines = false)
        {
            if (_item == null || _item.PurchasePrice == 0m)
                return;
            decimal[] refs = { _item.MarginRef1, _item.MarginRef2, _item.MarginRef3, _item.MarginRef4, _item.MarginRef5 };
            for (int level = 1; level <= 5; level++)
            {
                if (refs[level - 1] == 0m && !allLines)
                    continue;
                decimal retail = Calculate.CalculatePriceByPercentage(refs[level - 1], _item.PurchasePrice);
                SetPriceLine(level, CalculateNetPrice(retail), retail);
            }
            RaisePropertyChanged("Item");
            RaiseMargins();
        }

        private void RaiseMargins()
        {
            RaisePropertyChanged("Margin1");
            RaisePropertyChanged("Margin2");
            RaisePropertyChanged("Margin3");
            RaisePropertyChanged("Margin4");
            RaisePropertyChanged("Margin5");
        }

        /// <summary>The price with the item's tax of a net price.</summary>
        public decimal CalculateTaxIncludedPrice(decimal netPrice)
        {
            return Calculate.CalculateTaxIncludedPrice(netPrice, TaxRate);
        }

        /// <summary>The net price of a price with the item's tax.</summary>
        public decimal CalculateNetPrice(decimal taxIncludedPrice)
        {
            return Calculate.CalculateNetPrice(taxIncludedPrice, TaxRate);
        }

        /// <summary>The units the item may be sold in (the sale unit list).</summary>
        public List<ItemUnitBE> ItemUnits => GlobalVars.GlobalListItemUnit ?? new List<ItemUnitBE>();

        /// <summary>The units the item's capacity may be given in.</summary>
        public List<ItemUnitBE> CapacityItemUnits => GlobalVars.GlobalListItemUnit ?? new List<ItemUnitBE>();

        /// <summary>
        /// Shows the item: a copy of it is edited, with its complements, factsheet, suppliers,
        /// extra values and stock read again.
        /// </summary>
        public void SetItem(ItemBE item)
        {
            if (item == null)
            {
                NewEntity(null);
                return;
            }
            _item = item.Clone();
            _itemTax = null;
            IsNew = false;
            _isDuplicate = false;
            _currentIndex = _presenter.GetItemIndex(_item.KeyId);
            _itemPicture = null;
            _itemBitmap = null;
            _loadedPicsFromResource = false;
            _whithoutDocuments = !_presenter.ItemInUse(_item.KeyId);
            ItemGroupBE group = GlobalVars.GlobalListItemGroups?.FirstOrDefault(x => x.Id == _item.GroupId);
            _itemGroupDescription = group?.Description;
            _alternativeProducts = _presenter.GetAllAlternativeProducts(_item.KeyId) ?? new ObservableCollection<ItemComplementBE>();
            _associatedProducts = _presenter.GetAllAssociatedProducts(_item.KeyId) ?? new ObservableCollection<ItemComplementBE>();
            _ecoTaxes = _presenter.GetAllEcoTaxes(_item.KeyId) ?? new ObservableCollection<ItemComplementBE>();
            _factsheet = _presenter.GetFactsheet(_item.KeyId) ?? new ObservableCollection<ItemCompositionBE>();
            _itemSupplierData = _presenter.GetItemSupplierData(_item.KeyId) ?? new ObservableCollection<ItemSupplier>();
            IsBeingEdited = false;
            SetModel(_item);
            RaiseProperties();
            SetItemStockData();
            RaisePropertyChanged("Item");
            RaisePropertyChanged("AlternativeProducts");
            RaisePropertyChanged("AssociatedProducts");
            RaisePropertyChanged("EcoTaxes");
            RaisePropertyChanged("Factsheet");
            RaisePropertyChanged("ItemSupplierData");
            RaiseMargins();
            RaisePropertyChanged("Title");
        }

        /// <summary>
        /// A screen linked to another (opened to pick or make an item) hands the saved item back
        /// to it.
        /// </summary>
        private void UpdateBindingSources(ItemBE item)
        {
            RaisePropertyChanged("Item");
            RaisePropertyChanged("KeyId");
            BaseModelUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The item may be saved: the user has the right (new or edit), the required fields are
        /// filled and nothing in the form is in error.
        /// </summary>
        private bool CanSaveItem(bool showMessage)
        {
            if (_item == null)
                return false;
            string right = _isnew ? ".new" : ".edit";
            if (SystemSettings.CurrentUser != null && !SystemSettings.CurrentUser.CheckActionPermission(nameof(ItemViewModel) + right))
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                return false;
            }
            string error = GetError();
            if (!string.IsNullOrEmpty(error))
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32301), error);
                return false;
            }
            if (GlobalVars.IsOffline)
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32301), Language.Translate(38543));
                return false;
            }
            return true;
        }

        /// <summary>The item may be deleted: it is stored and the user has the right.</summary>
        private bool CanDeleteItem(bool showMessage)
        {
            if (_item == null || _isnew)
                return false;
            if (SystemSettings.CurrentUser != null && !SystemSettings.CurrentUser.CheckActionPermission(nameof(ItemViewModel) + ".delete"))
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                return false;
            }
            if (GlobalVars.IsOffline)
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32305), Language.Translate(38543));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Like the composition tab: an item whose stock is controlled by batch or serial number
        /// cannot be a factsheet component of an item whose own stock is not controlled.
        /// </summary>
        private bool ValidateFactsheetHaveBatchAndSerialNumber()
        {
            if (_factsheet == null || _factsheet.Count == 0 || _item == null || _item.StockControl)
                return true;
            return !_factsheet.Any(x => FactsheetHaveBatchAndSerialNumber(x.CompositionKeyId));
        }
    }
}
