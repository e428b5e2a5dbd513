using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>A line of the label printing screen: an item, how many labels and with which layout.</summary>
    public class LinePrintItem : BindableBase
    {
        private string _itemKeyId;
        private decimal _quantity = 1;
        private int _numCopies = 1;
        private bool _isChecked = true;

        public ItemBE Item { get; private set; }

        /// <summary>A line whose item is not typed in yet (only its key may still be edited).</summary>
        public bool IsNew => string.IsNullOrEmpty(_itemKeyId);

        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set
            {
                _itemKeyId = value;
                Item = string.IsNullOrEmpty(value) || GlobalVars.GlobalDictionaryItems == null || !GlobalVars.GlobalDictionaryItems.ContainsKey(value)
                    ? null : GlobalVars.GlobalDictionaryItems[value];
                RaisePropertyChanged("ItemKeyId");
                RaisePropertyChanged("Description");
            }
        }

        public string Description => Item?.Description;

        /// <summary>The barcode printed (the item's own, or one of its alternative barcodes).</summary>
        public string Barcode { get; set; }

        /// <summary>The variant of the item (attribute values) the labels are for.</summary>
        public string AttributeCode { get; set; }

        public decimal Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value, "Quantity"); }
        }

        /// <summary>The labels printed for the line (the quantity, unless a fixed number is printed).</summary>
        public int NumCopies
        {
            get { return _numCopies; }
            set { SetProperty(ref _numCopies, value, "NumCopies"); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value, "IsChecked"); }
        }

        /// <summary>The layout of the line's labels (null: the one chosen when printing).</summary>
        public Layout Layout { get; set; }
    }

    /// <summary>
    /// The label printing screen: lines of items (typed in, searched, or handed in by the item
    /// and price screens) with how many labels each; the checked lines are printed through
    /// PrintEngine with a label layout of the items, each item repeated by its number of labels.
    /// The number of labels is a fixed number or the item's quantity (its stock in the chosen
    /// warehouse when asked).
    /// </summary>
    public class PrintLabelsViewModel : ViewModelBase<LinePrintItem>, IFilterData
    {
        private readonly ItemPresenter _itemPresenter = new ItemPresenter();
        private ObservableCollection<LinePrintItem> _listPrintItems = new ObservableCollection<LinePrintItem>();
        private LinePrintItem _selectedPrintItem;
        private MenuGroups _menu;
        private List<Layout> _layouts;
        private int _selectedWarehouse;
        private bool _isFixedNumberPrint;
        private int _fixedNumber = 1;

        public EventHandler<EventArgs> NewLineAddedRequest;
        public EventHandler<EventArgs> RefreshListRequest;
        public EventHandler<EventArgsWithHandle> ManageFiltersRequest;
        public EventHandler<EventArgsWithHandle> QuickFilterRequest;
        public EventHandler<PrintLayoutOptsRequestEventArgs> PrintLayoutOptsRequest;
        public EventHandler<SelectItemAttributeEventArgs> SelectItemAttributeRequest;
        public EventHandler<ProgressChangedEventArgs> ReportProgressRequest;
        public EventHandler<ItemCostEventArgs> SetProgressMaximum;
        public EventHandler<ItemPriceProgressEventArgs> ShowItemPriceChangesProgressDialog;

        public PrintLabelsViewModel()
        {
            AllowMultipleInstances = false;
            ViewId = nameof(PrintLabelsViewModel);
            _selectedWarehouse = GlobalVars.GlobalListWarehouses?.FirstOrDefault()?.Id ?? 1;
            _isFixedNumberPrint = ConfigHelper.Load<bool>(ViewId + ".IsFixedNumberPrint", SystemSettings.CurrentUser?.Id.ToString() ?? "0", true);
            IncludeAlternativeBarCodes = ConfigHelper.Load<bool>(ViewId + ".IncludeAlternativeBarCodes", SystemSettings.CurrentUser?.Id.ToString() ?? "0", true);
            VisiblePrintItems = new List<LinePrintItem>();
        }

        /// <summary>With the items to label (one line each, one label each).</summary>
        public PrintLabelsViewModel(List<ItemBE> items) : this()
        {
            foreach (ItemBE item in items ?? new List<ItemBE>())
                AddItem(item);
        }

        #region Lines

        public ObservableCollection<LinePrintItem> ListPrintItems
        {
            get { return _listPrintItems; }
            set { SetProperty(ref _listPrintItems, value, "ListPrintItems"); }
        }

        /// <summary>The lines the grid shows (after its filter): the ones printed.</summary>
        public List<LinePrintItem> VisiblePrintItems { get; set; }

        public LinePrintItem SelectedPrintItem
        {
            get { return _selectedPrintItem; }
            set { _selectedPrintItem = value; RaisePropertyChanged("SelectedPrintItem"); }
        }

        /// <summary>The header check: true when every line is checked, false when none, null when some.</summary>
        public bool? GridHeaderIsChecked
        {
            get
            {
                int count = _listPrintItems.Count(x => x.IsChecked);
                if (count == 0)
                    return false;
                return count == _listPrintItems.Count ? true : (bool?)null;
            }
            set
            {
                if (value.HasValue)
                    foreach (LinePrintItem line in _listPrintItems)
                        line.IsChecked = value.Value;
                RaisePropertyChanged("GridHeaderIsChecked");
            }
        }

        public void RefreshGridHeaderIsChecked()
        {
            RaisePropertyChanged("GridHeaderIsChecked");
        }

        public List<WarehouseBE> Warehouses => GlobalVars.GlobalListWarehouses?.ToList() ?? new List<WarehouseBE>();

        public int SelectedWarehouse
        {
            get { return _selectedWarehouse; }
            set { _selectedWarehouse = value; RaisePropertyChanged("SelectedWarehouse"); }
        }

        /// <summary>How the number of labels of a line is taken (the stock of the warehouse, the documents...).</summary>
        public PrintLabelsCriteria SelectedCriteria { get; set; } = PrintLabelsCriteria.NoneCriteria;

        /// <summary>Every line prints FixedNumber labels (else its quantity).</summary>
        public bool IsFixedNumberPrint
        {
            get { return _isFixedNumberPrint; }
            set { _isFixedNumberPrint = value; RaisePropertyChanged("IsFixedNumberPrint"); }
        }

        public int FixedNumber
        {
            get { return _fixedNumber; }
            set { _fixedNumber = Math.Max(1, value); RaisePropertyChanged("FixedNumber"); }
        }

        /// <summary>Each alternative barcode of an item added gets a line of its own.</summary>
        public bool IncludeAlternativeBarCodes { get; set; }

        /// <summary>A line for the item (one label, its own barcode).</summary>
        public LinePrintItem AddItem(ItemBE item, string barcode = null)
        {
            if (item == null)
                return null;
            var line = new LinePrintItem { ItemKeyId = item.KeyId, Barcode = barcode ?? item.Barcode, NumCopies = _isFixedNumberPrint ? _fixedNumber : 1 };
            _listPrintItems.Add(line);
            VisiblePrintItems.Add(line);
            SelectedPrintItem = line;
            NewLineAddedRequest?.Invoke(this, EventArgs.Empty);
            if (IncludeAlternativeBarCodes && barcode == null)
                AddAlternativeBarcode(item.KeyId);
            return line;
        }

        public bool ExistItem(string itemKeyId)
        {
            return !string.IsNullOrEmpty(itemKeyId) && GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId);
        }

        public bool AlreadyExistInPrintLines(string itemKeyId)
        {
            return _listPrintItems.Count(x => string.Equals(x.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase)) > 1;
        }

        /// <summary>A line for each alternative barcode of the item.</summary>
        public void AddAlternativeBarcode(string itemKeyId)
        {
            if (GlobalVars.GlobalDictionaryItemBarcodes == null || !ExistItem(itemKeyId))
                return;
            ItemBE item = GlobalVars.GlobalDictionaryItems[itemKeyId];
            foreach (ItemBarcodeBE barcode in GlobalVars.GlobalDictionaryItemBarcodes.Values.Where(x => string.Equals(x.ItemKeyId, itemKeyId, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                if (barcode.Barcode != item.Barcode)
                    AddItem(item, barcode.Barcode);
            }
        }

        /// <summary>The item's stock in the warehouse (what the labels count is when it follows the stock).</summary>
        public decimal GetQuantityStockbyWarehouse(string itemKeyId, int warehouseId)
        {
            ItemStock stock = new ItemStockProvider().Get(itemKeyId, warehouseId);
            return stock == null ? 0m : Math.Max(0m, stock.AvailableQuantity);
        }

        /// <summary>Asks for an item (the search dialog).</summary>
        public bool FindItem(out ItemBE item)
        {
            item = Search.FindEntity(_itemPresenter, (ItemBE)null);
            return item != null;
        }

        /// <summary>The column the cursor moves to after the given one (key, quantity, labels, back to key).</summary>
        public Column GetNextEditableColumn(string fieldName)
        {
            switch (fieldName)
            {
                case "ItemKeyId":
                    return new Column(_isFixedNumberPrint ? "NumCopies" : "Quantity", string.Empty);
                case "Quantity":
                    return new Column("NumCopies", string.Empty);
                default:
                    return new Column("ItemKeyId", string.Empty);
            }
        }

        public ObservableCollection<Filter> Filters { get; set; } = new ObservableCollection<Filter>();

        public string AppliedFilter { get; set; }

        public Type GetColumnsModelType() => ModelType;

        public string SaveId => ViewId;

        public ObservableCollection<Column> GetColumnsToFilter()
        {
            return new ObservableCollection<Column>
            {
                new Column("ItemKeyId", Language.Translate(32358)),
                new Column("Description", Language.Translate(32359)),
                new Column("Quantity", Language.Translate(32362)),
            };
        }

        public void SaveSettings()
        {
            string user = SystemSettings.CurrentUser?.Id.ToString() ?? "0";
            ConfigHelper.Save<bool>(ViewId + ".IsFixedNumberPrint", user, _isFixedNumberPrint, true);
            ConfigHelper.Save<bool>(ViewId + ".IncludeAlternativeBarCodes", user, IncludeAlternativeBarCodes, true);
        }

        #endregion

        #region Printing

        /// <summary>The label layouts of items.</summary>
        public List<Layout> Layouts
        {
            get
            {
                if (_layouts == null)
                {
                    try
                    {
                        _layouts = new LayoutProvider().GetLayoutsForPath(typeof(ItemBE).GetListingsLayoutPath(), false, true, true, true, true)
                            .Where(x => x.ContentType == LayoutProjectType.Label || x.ContentType == LayoutProjectType.List).ToList();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        _layouts = new List<Layout>();
                    }
                }
                return _layouts;
            }
        }

        /// <summary>The labels to print: each checked line's item as many times as its labels.</summary>
        public List<ItemBE> GetLabels()
        {
            var labels = new List<ItemBE>();
            foreach (LinePrintItem line in (VisiblePrintItems != null && VisiblePrintItems.Count > 0 ? VisiblePrintItems : _listPrintItems.ToList()).Where(x => x.IsChecked && x.Item != null))
            {
                int copies = _isFixedNumberPrint ? _fixedNumber : Math.Max(line.NumCopies, (int)Math.Ceiling(line.Quantity));
                for (int i = 0; i < copies; i++)
                {
                    ItemBE label = line.Item.Clone();
                    if (!string.IsNullOrEmpty(line.Barcode))
                        label.Barcode = line.Barcode;
                    labels.Add(label);
                }
            }
            return labels;
        }

        /// <summary>Prints the labels with the layout (the first label layout when none is given).</summary>
        public bool Print(Layout layout, PrintingMode mode = PrintingMode.Print)
        {
            layout = layout ?? Layouts.FirstOrDefault(x => x.IsDefault) ?? Layouts.FirstOrDefault();
            List<ItemBE> labels = GetLabels();
            if (layout == null || labels.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
                return false;
            }
            if (layout.Content == null)
                new LayoutPresenter().FillContent(ref layout);
            return PrintEngine.Print(labels, layout, new PrintingSetting { PrintMode = mode, LayoutName = layout.Name });
        }

        private void PrintCommand(CommandParameter param)
        {
            Guid guid;
            Layout layout = param != null && Guid.TryParse(param.Action, out guid) ? Layouts.FirstOrDefault(x => x.Guid == guid) : null;
            Print(layout, param?.ActionCategory == "preview" ? PrintingMode.Preview : PrintingMode.Print);
        }

        private void RemoveCheckedLines(CommandParameter param)
        {
            foreach (LinePrintItem line in _listPrintItems.Where(x => x.IsChecked).ToList())
            {
                _listPrintItems.Remove(line);
                VisiblePrintItems.Remove(line);
            }
            RefreshListRequest?.Invoke(this, EventArgs.Empty);
            RefreshGridHeaderIsChecked();
        }

        private void AddSearchedItem(CommandParameter param)
        {
            ItemBE item;
            if (FindItem(out item))
                AddItem(item);
        }

        #endregion

        #region ViewModelBase

        public override LinePrintItem Model => _selectedPrintItem;

        public override PresenterBase<LinePrintItem> Presenter => null;

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => _selectedPrintItem;

        public override Type ModelType => typeof(LinePrintItem);

        public override string Title => Language.Translate(32373);

        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null && (param.Action == "print" || param.ActionCategory == "preview"))
                return _listPrintItems.Any(x => x.IsChecked);
            return true;
        }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups { Caption = Title };
                    var options = new MenuGroup("Options", Language.Translate(30326));
                    var lines = new MenuGroup("Lines", Language.Translate(30425));
                    lines.Items.Add(CreateMenuButton("addItem", Language.Translate(30426), "addItem", "16x16/application-add.png", "32x32/application-add.png", AddSearchedItem));
                    lines.Items.Add(CreateMenuButton("removeLines", Language.Translate(30428), "removeLines", "16x16/delete.png", "32x32/delete.png", RemoveCheckedLines));
                    var print = new MenuGroup("PrintGroup", Language.Translate(30363));
                    print.Items.Add(CreateMenuButton("print", Language.Translate(30370), "print", "16x16/print.png", "32x32/print.png", PrintCommand));
                    print.Items.Add(CreateMenuButton("preview", Language.Translate(30371), new CommandParameter("preview", "preview"), "16x16/print_preview.png", "32x32/print_preview.png", PrintCommand));
                    var close = new MenuGroup("CloseGroup", Language.Translate(30429));
                    close.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", p => RaiseViewClosureRequest()));
                    options.Items.Add(lines);
                    options.Items.Add(print);
                    options.LastItem = close;
                    _menu.Items.Add(options);
                }
                return _menu;
            }
        }

        #endregion
    }
}
