using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The item cost changes screen (from the price changes setup, or from a purchase document whose
    /// type shows cost changes): one row per item price line with its previous, document and average
    /// cost and its current and new sale price. New prices are proposed by a margin over the new
    /// cost or by passing the cost variation on to the price; the rows not ignored are written to
    /// the items through ItemCostChangesPresenter.
    /// </summary>
    public class ItemCostChangesViewModel : ViewModelBase, IFilterData
    {
        private readonly ItemCostChangesPresenter _presenter = new ItemCostChangesPresenter();
        private readonly ItemPriceChangesSetupVars _setup;
        private MenuGroups _menu;

        /// <summary>The rows changed from code (recomputed prices, ignored rows): the view refreshes its grid.</summary>
        public event EventHandler ItemCostDataChanged;

        /// <summary>Asks the view to commit the cell being edited before the rows are read.</summary>
        public event EventHandler ShenenigansRequest;

        /// <summary>The view answers with the rows it shows (filtered and sorted); without it all rows are used.</summary>
        public event Func<object, EventArgs, List<ItemCostChange>> GetVisibleDataRequest;

        /// <summary>The price lines chosen in the filter panel changed the rows shown.</summary>
        public event EventHandler FilterDataUpdated;

        public event EventHandler RefreshPriceLineRequest;

        public event EventHandler QuickFilterRequest;

        public event EventHandler ManageFiltersRequest;

        /// <summary>Asks the view for the scheduling window (new prices applied on a date).</summary>
        public event EventHandler ShowItemPricesSchedulerRequest;

        /// <summary>The prices were scheduled: the scheduling window closes.</summary>
        public event EventHandler PricesSchedulingSaved;

        /// <summary>Asks the view for the progress window of a long update; it hands back the token that closes it.</summary>
        public event EventHandler<ItemPriceProgressEventArgs> ShowItemPriceChangesProgressDialog;

        public event EventHandler<ProgressChangedEventArgs> ReportProgressRequest;

        public event EventHandler<ItemCostEventArgs> SetProgressMaximum;

        /// <summary>Asks which attribute combination a row of an item with attributes is for.</summary>
        public event EventHandler<SelectItemAttributeEventArgs> SelectItemAttributeRequest;

        public ItemCostChangesViewModel(ItemPriceChangesSetupVars setup)
            : this(setup.SelectedSetupOption == ItemPricesChangesSetupOption.PurchaseDocument ? new ItemCostChangesPresenter().GetItemCostFromPurchase(setup) : new ItemCostChangesPresenter().GetItemCostData(setup), setup)
        {
        }

        public ItemCostChangesViewModel(List<ItemCostChange> itemCostChanges, ItemPriceChangesSetupVars setup)
        {
            _setup = setup;
            ViewId = GetType().Name;
            AllowMultipleInstances = true;
            ItemCostChanges = new ObservableCollection<ItemCostChange>(itemCostChanges ?? new List<ItemCostChange>());
            List<int> selectedLines = ConfigHelper.Load<List<int>>(ViewId + ".PriceLines", SecondaryIdMode.User);
            PriceLines = Enumerable.Range(1, 5).Select(x => new ItemPriceLines(x, selectedLines == null || selectedLines.Contains(x))).ToList();
            PricesTasks = _presenter.GetUpdatePriceTasks();
        }

        public ObservableCollection<Filter> Filters { get; set; } = new ObservableCollection<Filter>();

        public string AppliedFilter { get; set; }

        public ObservableCollection<Column> GetColumnsToFilter() => ModelType.GetColumns(BrowsableFlagTypes.ShowInList);

        public Type GetColumnsModelType() => ModelType;

        public string SaveId => ViewId;

        /// <summary>The price lines (1 to 5) whose rows are shown and changed.</summary>
        public List<ItemPriceLines> PriceLines { get; private set; }

        /// <summary>The rows of the chosen price lines.</summary>
        public List<ItemCostChange> FilteredItemCostChanges
        {
            get { return ItemCostChanges.Where(x => PriceLines.Any(l => l.IsSelected && l.PriceLine == x.PriceLine)).ToList(); }
        }

        /// <summary>The schedules prices can be added to.</summary>
        public List<UpdatePricesTask> PricesTasks { get; private set; }

        public UpdatePricesTask SelectedTask { get; set; }

        /// <summary>The schedule being created in the scheduling window (null when none).</summary>
        public UpdatePricesTask NewPricesTask { get; private set; }

        public ObservableCollection<ItemCostChange> ItemCostChanges { get; private set; }

        public ItemCostChange ItemCostChange { get; set; }

        /// <summary>The margin (%) over the new cost that ApplyMargin gives the new prices.</summary>
        public decimal Margin { get; set; }

        /// <summary>The tax code ApplyTax gives the rows.</summary>
        public int NewTax { get; set; }

        /// <summary>The warehouse ApplyWarehouseFilter keeps the items with stock of.</summary>
        public int WarehouseId { get; set; }

        public override string Title
        {
            get { return Language.Translate(35726); }
        }

        public override Type ModelType
        {
            get { return typeof(ItemCostChange); }
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return ItemCostChange; }
        }

        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups { Caption = Title };
                    MenuGroup group = new MenuGroup("ItemCostChangesGroup", Title);
                    MenuGroup edit = new MenuGroup("edit", Language.Translate(30425));
                    edit.Items.Add(CreateMenuButton("save", Language.Translate(30427), "save", "16x16/save.png", "32x32/save.png", p => UpdatePrices()));
                    edit.Items.Add(CreateMenuButton("schedule", Language.Translate(32820), "schedule", "16x16/clock.png", "32x32/clock.png", p => ShowItemPricesSchedulerRequest?.Invoke(this, EventArgs.Empty)));
                    group.Items.Add(edit);
                    MenuGroup filters = new MenuGroup("filters", Language.Translate(30349));
                    filters.Items.Add(CreateMenuButton("quickfilter", Language.Translate(31542), "quickfilter", "16x16/filter-execute.png", "32x32/zoom.png", p => QuickFilterRequest?.Invoke(this, EventArgs.Empty)));
                    filters.Items.Add(CreateMenuButton("ManagerFilters", Language.Translate(30349), "ManagerFilters", "16x16/filter.png", "32x32/filter.png", p => ManageFiltersRequest?.Invoke(this, EventArgs.Empty)));
                    filters.Items.Add(CreateMenuButton("ApplyPriceLines", Language.Translate(30351), "ApplyPriceLines", "16x16/filter.png", "32x32/filter.png", p => ApplyPriceLinesFilter()));
                    group.Items.Add(filters);
                    MenuGroup close = new MenuGroup("CloseGroup", Language.Translate(30429));
                    close.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", p => RaiseViewClosureRequest()));
                    group.Items.Add(close);
                    _menu.Items.Add(group);
                }
                return _menu;
            }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        /// <summary>New price = new cost (document value) plus Margin %, on the shown rows not ignored.</summary>
        public void ApplyMargin()
        {
            foreach (ItemCostChange row in RowsToChange())
            {
                SetNewValue(row, Math.Round(row.DocumentValue * (1 + Margin / 100), 2));
            }
            ItemCostDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>New price = current price changed by the cost variation (%), on the shown rows not ignored.</summary>
        public void ApplyPrice()
        {
            foreach (ItemCostChange row in RowsToChange())
            {
                SetNewValue(row, Math.Round(row.CurrentValue * (1 + row.Variation / 100), 2));
            }
            ItemCostDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Gives the shown rows not ignored the tax code NewTax.</summary>
        public void ApplyTax()
        {
            foreach (ItemCostChange row in RowsToChange())
            {
                row.NewTax = NewTax;
                ItemCostChange_NewTaxChanged(row);
            }
            ItemCostDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Ignores the rows of items without stock in the warehouse WarehouseId (0: every row counts again).</summary>
        public void ApplyWarehouseFilter()
        {
            var stockProvider = new ItemStockProvider();
            foreach (ItemCostChange row in ItemCostChanges)
            {
                ItemStock stock = WarehouseId == 0 ? null : stockProvider.Get(row.ItemKeyId, WarehouseId);
                row.IgnoreUpdate = WarehouseId != 0 && (stock == null || stock.AvailableQuantity <= 0);
            }
            ItemCostDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A row whose tax changed is written even when its price did not.</summary>
        public void ItemCostChange_NewTaxChanged(ItemCostChange row)
        {
            row.HasPriceChanged = row.NewTax != row.Tax1 || row.NewValue != row.CurrentValue;
        }

        /// <summary>The error of a value typed in the grid, or null: prices and margins cannot be negative.</summary>
        public string ValidateItemCostValue(string fieldName, object value)
        {
            if ((fieldName == nameof(ItemCostChange.NewValue) || fieldName == nameof(ItemCostChange.NewValuePercentage)) && value != null
                && Convert.ToDecimal(value) < 0)
            {
                return Language.Translate(33884);
            }
            return null;
        }

        /// <summary>Writes the new prices of the changed rows not ignored to their items, with the progress window; false when one failed.</summary>
        public bool UpdatePrices()
        {
            ShenenigansRequest?.Invoke(this, EventArgs.Empty);
            bool allSaved = true;
            List<ItemCostChange> rows = ChangedRows();
            var progress = new ItemPriceProgressEventArgs { Maximum = rows.Count, Message = Title };
            ShowItemPriceChangesProgressDialog?.Invoke(this, progress);
            SetProgressMaximum?.Invoke(this, new ItemCostEventArgs(rows.Count));
            for (int i = 0; i < rows.Count; i++)
            {
                if (_presenter.UpdateItemPrice(rows[i]))
                {
                    rows[i].HasPriceChanged = false;
                }
                else
                {
                    allSaved = false;
                }
                ReportProgressRequest?.Invoke(this, new ProgressChangedEventArgs(i + 1, null));
            }
            progress.CancellationToken?.Cancel();
            ItemCostDataChanged?.Invoke(this, EventArgs.Empty);
            if (!allSaved)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(33860));
            }
            return allSaved;
        }

        /// <summary>Shows only the rows of the chosen price lines.</summary>
        public void ApplyPriceLinesFilter()
        {
            RefreshPriceLineRequest?.Invoke(this, EventArgs.Empty);
            FilterDataUpdated?.Invoke(this, EventArgs.Empty);
            ItemCostDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Keeps the chosen price lines for the next time the screen opens (per user).</summary>
        public void SaveConfigurations()
        {
            ConfigHelper.Save(ViewId + ".PriceLines", PriceLines.Where(x => x.IsSelected).Select(x => x.PriceLine).ToList(), SecondaryIdMode.User);
        }

        /// <summary>Starts a new schedule, by default for tomorrow.</summary>
        public void NewTask()
        {
            NewPricesTask = new UpdatePricesTask { TaskGuid = Guid.NewGuid(), ExecutionDate = DateTime.Today.AddDays(1), Status = AppTaskStatus.NotExecuted, IsNew = true };
            RaisePropertyChanged(nameof(NewPricesTask));
        }

        public void CancelNewTask()
        {
            NewPricesTask = null;
            RaisePropertyChanged(nameof(NewPricesTask));
        }

        /// <summary>Saves the new schedule (it needs a description and a future date) with the new prices; false when refused.</summary>
        public bool SaveTaskAndSchedules()
        {
            if (NewPricesTask == null || string.IsNullOrWhiteSpace(NewPricesTask.Description) || NewPricesTask.ExecutionDate <= DateTime.Now)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return false;
            }
            SelectedTask = NewPricesTask;
            NewPricesTask = null;
            SaveSchedule();
            PricesTasks = _presenter.GetUpdatePriceTasks();
            RaisePropertyChanged(nameof(PricesTasks));
            return true;
        }

        /// <summary>
        /// Schedules the new prices of the changed rows not ignored in the chosen schedule: each row
        /// becomes its item's pending prices for its price line (the other lines left as they are),
        /// applied on the schedule's date.
        /// </summary>
        public void SaveSchedule()
        {
            UpdatePricesTask task = SelectedTask;
            if (task == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            ShenenigansRequest?.Invoke(this, EventArgs.Empty);
            var tempPrices = new List<ItemTempPrices>();
            foreach (ItemCostChange row in ChangedRows())
            {
                tempPrices.Add(ToTempPrices(row, task));
            }
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, e) => ReportProgressRequest?.Invoke(this, e);
            _presenter.SaveTempPricesList(tempPrices, task, worker);
            foreach (ItemCostChange row in ChangedRows())
            {
                row.IsAlreadyScheduled = true;
            }
            PricesSchedulingSaved?.Invoke(this, EventArgs.Empty);
        }

        private ItemTempPrices ToTempPrices(ItemCostChange row, UpdatePricesTask task)
        {
            ItemBE item;
            GlobalVars.GlobalDictionaryItems.TryGetValue(row.ItemKeyId, out item);
            XConfigTaxesBE tax = item == null ? null : _presenter.GetTax(row.NewTax != 0 ? row.NewTax : item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
            decimal taxValue = tax == null ? 0 : tax.Tax;
            decimal net = row.SalePriceTaxOption == 1 ? row.NewValue : Calculate.CalculateNetPrice(row.NewValue, taxValue);
            decimal retail = row.SalePriceTaxOption == 1 ? Calculate.CalculateTaxIncludedPrice(row.NewValue, taxValue) : row.NewValue;
            var prices = new ItemTempPrices
            {
                ItemKeyId = row.ItemKeyId,
                AppTaskGuid = task.TaskGuid,
                ApplyPricesDate = task.ExecutionDate,
                ApplyOnDate = true,
                DocumentGuid = row.DocumentGuid,
                DetailGuid = row.DetailGuid,
                NewTax = row.NewTax,
                IgnorePrice1 = row.PriceLine != 1,
                IgnorePrice2 = row.PriceLine != 2,
                IgnorePrice3 = row.PriceLine != 3,
                IgnorePrice4 = row.PriceLine != 4,
                IgnorePrice5 = row.PriceLine != 5
            };
            switch (row.PriceLine)
            {
                case 1: prices.NetPrice1 = net; prices.RetailPrice1 = retail; break;
                case 2: prices.NetPrice2 = net; prices.RetailPrice2 = retail; break;
                case 3: prices.NetPrice3 = net; prices.RetailPrice3 = retail; break;
                case 4: prices.NetPrice4 = net; prices.RetailPrice4 = retail; break;
                case 5: prices.NetPrice5 = net; prices.RetailPrice5 = retail; break;
            }
            return prices;
        }

        private List<ItemCostChange> ChangedRows()
        {
            return FilteredItemCostChanges.Where(x => !x.IgnoreUpdate && x.HasPriceChanged).ToList();
        }

        private IEnumerable<ItemCostChange> RowsToChange()
        {
            ShenenigansRequest?.Invoke(this, EventArgs.Empty);
            List<ItemCostChange> rows = GetVisibleDataRequest?.Invoke(this, EventArgs.Empty) ?? FilteredItemCostChanges;
            return rows.Where(x => x != null && !x.IgnoreUpdate).ToList();
        }

        private static void SetNewValue(ItemCostChange row, decimal newValue)
        {
            row.NewValue = newValue;
            row.NewValuePercentage = row.DocumentValue == 0 ? 0 : Math.Round((newValue - row.DocumentValue) / row.DocumentValue * 100, 2);
            row.HasPriceChanged = newValue != row.CurrentValue || row.NewTax != row.Tax1;
        }
    }

    /// <summary>The progress window of a long price update: its total and caption; the view sets the token that closes it.</summary>
    public class ItemPriceProgressEventArgs : EventArgs
    {
        public int Maximum { get; set; }

        public string Message { get; set; }

        public CancellationTokenSource CancellationToken { get; set; }
    }

    /// <summary>A price line (1 to 5) of the cost changes' filter panel and whether its rows are shown.</summary>
    public class ItemPriceLines
    {
        public ItemPriceLines(int priceLine, bool isSelected)
        {
            PriceLine = priceLine;
            IsSelected = isSelected;
        }

        public int PriceLine { get; private set; }

        public string Description
        {
            get { return Language.Translate(32243) + " " + PriceLine; }
        }

        public bool IsSelected { get; set; }
    }
}
