using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
    public class ItemCostChangesViewModel : ViewModelBase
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
        }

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
                    group.Items.Add(edit);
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

        /// <summary>Writes the new prices of the changed rows not ignored to their items; false when one failed.</summary>
        public bool UpdatePrices()
        {
            ShenenigansRequest?.Invoke(this, EventArgs.Empty);
            bool allSaved = true;
            foreach (ItemCostChange row in ItemCostChanges.Where(x => !x.IgnoreUpdate && x.HasPriceChanged))
            {
                if (_presenter.UpdateItemPrice(row))
                {
                    row.HasPriceChanged = false;
                }
                else
                {
                    allSaved = false;
                }
            }
            ItemCostDataChanged?.Invoke(this, EventArgs.Empty);
            if (!allSaved)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(33860));
            }
            return allSaved;
        }

        private IEnumerable<ItemCostChange> RowsToChange()
        {
            ShenenigansRequest?.Invoke(this, EventArgs.Empty);
            List<ItemCostChange> rows = GetVisibleDataRequest?.Invoke(this, EventArgs.Empty) ?? ItemCostChanges.ToList();
            return rows.Where(x => x != null && !x.IgnoreUpdate).ToList();
        }

        private static void SetNewValue(ItemCostChange row, decimal newValue)
        {
            row.NewValue = newValue;
            row.NewValuePercentage = row.DocumentValue == 0 ? 0 : Math.Round((newValue - row.DocumentValue) / row.DocumentValue * 100, 2);
            row.HasPriceChanged = newValue != row.CurrentValue || row.NewTax != row.Tax1;
        }
    }
}
