/*
 * Hosts a dialog window for editing the price rules of one item's attributes. The constructor
 * builds an ItemAttributePriceRulesViewModel from the item and sets it as DataContext before the
 * XAML loads, and most handlers forward to that view model. The Return key is rerouted at window
 * level so it moves focus like Tab unless a control's own handler claims it, which is how the
 * Apply and Cancel buttons react to Return. When the price grid first loads, the PurchasePrice
 * column gets a button editor that removes the selected row. Callers read the outcome through
 * DialogResult and GetItemAttributePrices.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ItemAttributePriceRulesView.xaml
    /// </summary>
    public partial class ItemAttributePriceRulesView : DevExpress.Xpf.Core.DXWindow
    {
        #region Variaveis

        private ItemAttributePriceRulesViewModel _viewModel;
        /// <summary>
        /// True only while DXWindow_PreviewKeyDown re-raises a key event, so the copy passing back
        /// through this window is ignored instead of recursing.
        /// </summary>
        private bool _routingReturn;
        #endregion
        
        #region Contrutor

        public ItemAttributePriceRulesView(ItemBE item)
        {
            new DXToolWindow(this, new DXToolWindowStyle { IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment-properties.png", IconPathType = System.UriKind.Absolute });
            
            // The view model is assigned before InitializeComponent so XAML bindings resolve
            // against it from the start.
            DataContext = _viewModel = new ItemAttributePriceRulesViewModel(item);
            InitializeComponent();
            // Must run after InitializeComponent, because it touches LastGrid.
            CanViewCostPrice();

            PricesConfigView.Loaded += AvailableTableView_Loaded;
        }

        private void Apply(object sender, RoutedEventArgs e)
        {
            this.ItemAttributeValueChooser.SetResult(false);
            _viewModel.Apply();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            _viewModel.New();
        }

        private void Apply_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                Apply(sender, e);
                // After applying, focus goes back to the first input of the chooser, so the next
                // rule can be typed without the mouse.
                this.ItemAttributeValueChooser.FocusFirst();
            }
        }

        private void Cancel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;                
                Cancel(sender, e);
            }
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (_routingReturn)
                    return;
                // Return works like Tab across the window. The per-control PreviewKeyDown handlers
                // get the key first and mark it handled when they need a different action.
                var source = e.OriginalSource as IInputElement;
                if (source != null)
                {
                    // Keyboard.PreviewKeyDownEvent tunnels from the root down, so raising this
                    // copy on the source passes through this window again; _routingReturn makes
                    // that pass return early while the per-control handlers below still run.
                    var args = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = Keyboard.PreviewKeyDownEvent };
                    _routingReturn = true;
                    try { source.RaiseEvent(args); }
                    finally { _routingReturn = false; }
                    // If a control handler claimed the copy, the original is marked handled too
                    // and focus does not move.
                    if (args.Handled)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                Utils.Utils.FocusNext();
                e.Handled = true;
            }
        }

        private void CanViewCostPrice()
        {
            if (!ItemViewModel.CanViewCostPrice)
            {
                LastGrid.Visibility = Visibility.Collapsed;
                // Without cost-price rights the last grid is hidden and the view model's
                // TextBoxWidth is set to 109.
                _viewModel.TextBoxWidth = 109;
            }
        }

        private void RemovePriceConfig(object sender, RoutedEventArgs args)
        {
            var selectedPriceConfig = (PricesConfigGrid.SelectedItem);
            if (selectedPriceConfig != null)
            {
                // Grid rows are ExpandoObject instances; the view model removes whichever one is
                // stored in SelectedPriceConfig.
                _viewModel.SelectedPriceConfig = (ExpandoObject) selectedPriceConfig;
                _viewModel.Remove();
            }
        }
        private void AvailableTableView_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (var column in PricesConfigGrid.Columns)
            {
                // Every column gets the same translated NullText; only the PurchasePrice column
                // also gets a new editor.
                column.ActualEditSettings.NullText = RalnoRa.Utils.Localization.Language.Translate(39655);
                if (column.FieldName == "PurchasePrice")
                {
                    // The column must already use TextEditSettings, or this cast throws; its mask
                    // settings are copied so the value looks the same after the editor is swapped.
                    var preEditSettings = (TextEditSettings)column.EditSettings;

                    var btInfo = new ButtonInfo
                    {
                        GlyphKind = GlyphKind.Cancel,
                        Content = RalnoRa.Utils.Localization.Language.Translate(37409)
                    };
                    // The button acts on the grid's selected row, as read by RemovePriceConfig,
                    // not on the clicked cell.
                    btInfo.Click += RemovePriceConfig;

                    var Settings = new ButtonEditSettings
                    {
                        AllowDefaultButton = false,
                        IsTextEditable = false                        
                    };
                    Settings.Buttons.Add(btInfo);
                    Settings.MaskType = preEditSettings.MaskType;
                    Settings.Mask = preEditSettings.Mask;
                    Settings.MaskUseAsDisplayFormat = preEditSettings.MaskUseAsDisplayFormat;

                    column.EditSettings = Settings;
                }
            }
            // Unsubscribing makes this column setup run only on the first load.
            PricesConfigView.Loaded -= AvailableTableView_Loaded;
        }

        private void PricesConfigView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            var selectedPriceConfig = (PricesConfigGrid.SelectedItem);
            if (selectedPriceConfig != null)
            {
                // A double-click only selects the row in the view model; nothing is removed.
                _viewModel.SelectedPriceConfig = (ExpandoObject) selectedPriceConfig;                
            }
        }

        public List<ItemAttributePrices> GetItemAttributePrices()
        {
            return _viewModel.GetItemAttributePrices();
        }

        #endregion

        #region Métodos

        private void PurchaseNetPriceKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return here jumps straight to the Apply button instead of the next field.
                ApplyBt.Focus();
                e.Handled = true;
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion
    }
}
