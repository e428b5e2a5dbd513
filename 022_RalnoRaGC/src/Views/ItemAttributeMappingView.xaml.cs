/*
 * Code-behind for a dialog that maps attributes and their values onto one item.
 * ItemAttributeMappingViewModel, built from the item and the checkMovements flag, holds the state
 * and is the DataContext. Add, remove and keyboard handlers pass their work to the view model or
 * to an ItemAttributeMappingConfig. Apply closes with true only if every assigned attribute has at
 * least one value. After that the caller reads the result through GetItemAttributes.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;
using RalnoRa.UI.Utils;
using DXToolWindow = RalnoRa.GC.Utils.DXToolWindow;
using DXToolWindowStyle = RalnoRa.GC.Utils.DXToolWindowStyle;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    public partial class ItemAttributeMappingView : DXWindow
    {
        private ItemAttributeMappingViewModel _viewModel;
        public ItemAttributeMappingView(ItemBE item, bool checkMovements)
        {
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment-properties.png", IconPathType = System.UriKind.Absolute });
            // Owner is read right after the DXToolWindow call, so it must be non-null by then or
            // this line throws, and the dialog is capped at the owner's current height.
            MaxHeight = Owner.ActualHeight;
            // The view model is set before InitializeComponent, so XAML bindings resolve against
            // it from the start.
            DataContext = _viewModel = new ItemAttributeMappingViewModel(item, checkMovements);
            InitializeComponent();
        }

        public List<ItemAttribute> GetItemAttributes()
        {
            return _viewModel.GetItemAttributes();
        }

        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty list passes straight to DialogResult = true.
            if (_viewModel.AssignedAttributes != null && _viewModel.AssignedAttributes.Count > 0)
            {
                foreach (var attributeConfig in _viewModel.AssignedAttributes)
                {
                    if (attributeConfig.AssignedAttributeValues == null || attributeConfig.AssignedAttributeValues.Count == 0)
                    {
                        // Stops at the first attribute without values, names it in the warning,
                        // and leaves the dialog open.
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41321), RalnoRa.Utils.Localization.Language.Translate(41362, attributeConfig.ItemAttribute.Name));
                        return;
                    }
                }
            }
            DialogResult = true;
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void AddItemAtribute(object sender, RoutedEventArgs e)
        {
            _viewModel.AssignAttribute();
        }
        private void RemoveAttribute(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if the handler is wired to anything but a ButtonClose, and
            // the button's Tag carries its config row.
            var bt = (ButtonClose)sender;
            _viewModel.RemoveAttribute(bt.Tag as ItemAttributeMappingConfig);
        }

        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                var tableView = (TableView)sender;
                // Each TableView's DataContext is a single attribute config, so Space acts on that
                // attribute's values.
                var config = (ItemAttributeMappingConfig)tableView.DataContext;
                // The XAML name decides the direction: the available-values table assigns and any
                // other table unassigns.
                if (tableView.Name == "AvailableTableView")
                {
                    config.AssignAttributeValue(null);
                }
                else
                {
                    config.UnassignAttributeValue(null);
                }
                // Handled stops the grid from also applying its own Space handling.
                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                // Tab is not marked handled here, so default Tab handling can still run after
                // FocusNext.
                Utils.Utils.FocusNext();
            }
        }
    }
}
