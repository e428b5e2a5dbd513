/*
 * Code-behind for a two-tab editor of barcode masks built from item attributes. Most data work is
 * handed to ItemAttributeBarcodeConfigViewModel, which is also the DataContext. The handlers
 * switch tabs: tab 0 lists masks, and New and Edit open the editor in tab 1, while Back cancels
 * and returns to the list. Edit and Delete first check that a mask is selected. Changes to a
 * mask's attribute list are not picked up by the bindings on their own. After each change the code
 * raises PropertyChanged for the derived mask properties and calls RefreshBindings to re-read the
 * combo box and refresh the grid.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    public partial class ItemAttributeBarcodeConfigView : DXWindow
    {
        /// <summary>
        /// Assigned once in the constructor and used by every handler, so every handler relies on
        /// the constructor having been given a non-null view model.
        /// </summary>
        private ItemAttributeBarcodeConfigViewModel _viewModel;

        public ItemAttributeBarcodeConfigView(ItemAttributeBarcodeConfigViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/barcode.png", IconPathType = System.UriKind.Absolute, Topmost = false });
            InitializeComponent();

            // Bindings declared in XAML stay unresolved until DataContext is set here.
            _viewModel = viewModel;
            //screen data context to update data view model, after it's initialized in the previous line of code
            DataContext = _viewModel;

            // Opens on the list of masks rather than the editor tab.
            uiBarcodeMaskTabControl.SelectedIndex = 0;
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return moves focus to the next control instead of reaching the focused control
                // or a default button.
                Utils.Utils.FocusNext();
            }
        }

        private void uiNewBarcodeMask_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Unlike Edit, the tab switches before the view model creates the new mask.
            uiBarcodeMaskTabControl.SelectedIndex = 1;
            _viewModel.NewBarcodeMask();
        }

        private void uiEditBarcodeMask_ItemClick(object sender, ItemClickEventArgs e)
        {
            //1.check if an item from the list is selected
            if (_viewModel.SelectedItemAttributeBarcodeMask != null)
            {
                _viewModel.EditBarcodeMask();
                uiBarcodeMaskTabControl.SelectedIndex = 1;
            }
            else
            {
                // Shown instead of opening the editor when no mask is selected, so EditBarcodeMask
                // is only called with a selection.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41321), RalnoRa.Utils.Localization.Language.Translate(41353));
            }
        }

        private void uiDeleteBarcodeMask_ItemClick(object sender, ItemClickEventArgs e)
        {
            //1.check if an item from the list is selected
            if (_viewModel.SelectedItemAttributeBarcodeMask != null)
            {
                _viewModel.DeleteBarcodeMask();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41321), RalnoRa.Utils.Localization.Language.Translate(41354));
            }
        }

        private void uiBarcodeMaskExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes with true whichever tab is showing, and without calling SaveBarcodeMask or
            // CancelBarcodeMask.
            DialogResult = true;
        }
        private void uiBarcodeMaskBack_ItemClick(object sender, ItemClickEventArgs e)
        {
            _viewModel.CancelBarcodeMask();
            uiBarcodeMaskTabControl.SelectedIndex = 0;
            // -1 clears the attribute picker so nothing stays preselected the next time the editor
            // opens.
            uiListAttributesValue.SelectedIndex = -1;
        }

        private void uiBarcodeMaskSave_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Stays on the editor tab after saving, and only Back returns to the list.
            _viewModel.SaveBarcodeMask();
        }

        private void uiButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            //add item attribute to the list below
            if (uiListAttributesValue.SelectedItem != null)
            {
                // The attribute comes from the combo box above the grid, and nothing happens if
                // none is picked.
                _viewModel.ListAttributes.Add((ItemAttribute)uiListAttributesValue.SelectedItem);
                // Both the total length and the mask display depend on the attribute list, so both
                // are raised after it changes.
                _viewModel.SelectedItemAttributeBarcodeMask.RaisePropertyChanged("TotalLength");
                _viewModel.SelectedItemAttributeBarcodeMask.RaisePropertyChanged("BarcodeMaskHolder");
                RefreshBindings();
            }
        }

        private void uiButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            // as yields null if no ItemAttribute row is selected, and that null is passed to
            // Remove.
            ItemAttribute itemAtribute = uiListAttributesGridControl.SelectedItem as ItemAttribute;
            _viewModel.ListAttributes.Remove(itemAtribute);
            _viewModel.SelectedItemAttributeBarcodeMask.RaisePropertyChanged("TotalLength");
            _viewModel.SelectedItemAttributeBarcodeMask.RaisePropertyChanged("BarcodeMaskHolder");
            RefreshBindings();
        }

        private void uiButtonUp_Click(object sender, RoutedEventArgs e)
        {
            ItemAttribute itemAtribute = uiListAttributesGridControl.SelectedItem as ItemAttribute;
            _viewModel.ListAttributeItemMoveUp(itemAtribute);
            // The refresh can reset the grid's selection, so the moved attribute is selected again
            // afterwards and successive Up clicks keep moving the same row.
            RefreshBindings();
            uiListAttributesGridControl.SelectedItem = itemAtribute;
            // Only the mask display is raised here, because reordering keeps the same attributes
            // and TotalLength is not re-raised.
            _viewModel.SelectedItemAttributeBarcodeMask.RaisePropertyChanged("BarcodeMaskHolder");
        }

        private void uiButtonDown_Click(object sender, RoutedEventArgs e)
        {
            ItemAttribute itemAtribute = uiListAttributesGridControl.SelectedItem as ItemAttribute;
            _viewModel.ListAttributeItemMoveDown(itemAtribute);
            RefreshBindings();
            uiListAttributesGridControl.SelectedItem = itemAtribute;
            _viewModel.SelectedItemAttributeBarcodeMask.RaisePropertyChanged("BarcodeMaskHolder");
        }

        private void RefreshBindings()
        {
            // UpdateTarget makes the combo box re-read its ItemsSource from the view model, since
            // the changes above raise no notification for that binding.
            System.Windows.Data.BindingExpression bindingExpressionSource = uiListAttributesValue.GetBindingExpression(ComboBoxEdit.ItemsSourceProperty);

            if (bindingExpressionSource != null)
            {
                bindingExpressionSource.UpdateTarget();
            }
            // The grid is refreshed separately from the combo box because it is a different
            // control.
            uiListAttributesGridControl.RefreshData();
        }

        private void uiBarcodeUp(object sender, RoutedEventArgs e)
        {
            _viewModel.SwitchBarcodeMaskUp();
        }

        private void uiBarcodeDown(object sender, RoutedEventArgs e)
        {
            _viewModel.SwitchBarcodeMaskDown();
        }

        private void uiListAttributesTableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // The refresh comes before the notification, so the grid shows the edited value when
            // views bound to the selected mask are notified.
            uiListAttributesGridControl.RefreshData();
            _viewModel.RaisePropertyChanged("SelectedItemAttributeBarcodeMask");
        }
    }
}
