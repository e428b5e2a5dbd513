/*
 * A WPF window for viewing and editing one item's barcodes through ItemBarcodeManagerViewModel,
 * which is also its DataContext. The item constructor chains to the parameterless one, so
 * InitializeComponent has created the named controls before the view model is wired up and
 * label-layout buttons are added. Toolbar clicks go to the view model's New, Save, Delete and
 * PrintLabelLayout. A double-click or Return on the grid loads a clone of the selected row into
 * the view model. View-model events come back here to refresh the grid, answer the attribute
 * chooser, or show the print options dialog.
 */
namespace RalnoRa.GC.Views
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Grid;
    using RalnoRa.GC.Utils;
    using RalnoRa.Utils;
    using RalnoRa.Framework;
    using static RalnoRa.Utils.Localization;
    using Key = System.Windows.Input.Key;
    using RalnoRa.Entities;
    using RalnoRa.ViewModel;

    /// <summary>
    /// Interaction logic for ItemBarcodeManagerView.xaml
    /// </summary>
    public partial class ItemBarcodeManagerView : DXWindow
    {
        /// <summary>
        /// Set only by the item constructor; the parameterless constructor leaves it null.
        /// </summary>
        private ItemBarcodeManagerViewModel _viewModel;

        public ItemBarcodeManagerView()
        {
            new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/barcode.png", IconPathType = UriKind.Absolute });
            InitializeComponent();
        }

        public ItemBarcodeManagerView(ItemBE item) : this()
        {
            _viewModel = new ItemBarcodeManagerViewModel(item);
            _viewModel.ItemBarcodeSaved += _viewModel_ItemBarcodeSaved;
            _viewModel.GetAttributeResult += _viewModel_GetAttributeResult;
            _viewModel.PrintLayoutOptsRequest += _viewModel_PrintLayoutOptsRequest;
            DataContext = _viewModel;

            // Each layout becomes a button named "Button_" plus its index, so two layouts give
            // Button_0 and Button_1. The button is registered with BarManagerBarCode, and the
            // popup menu links to it by that name, so the names must match. Tag carries the Layout
            // for the click handler.
            List<RalnoRa.Utils.Printing.Layout> layouts = _viewModel.LayoutsPrintLabelCard();
            for (int a = 0; a < layouts.Count; a++)
            {
                BarButtonItem b = new BarButtonItem() { BarItemName = "Button_" + a.ToString(), Content = layouts[a].Name, BarItemDisplayMode = BarItemDisplayMode.Content, Tag = layouts[a] };
                b.ItemClick += layoutButton_ItemClick;
                this.BarManagerBarCode.Items.Add(b);
                PopupMenuLayouts.ItemLinks.Add(new BarButtonItemLink { BarItemName = b.BarItemName });


            }
        }
        private void layoutButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (sender != null && sender is BarButtonItem)
            {
                BarButtonItem button = (BarButtonItem)sender;
                // Buttons whose Tag is not a Layout are ignored.
                if (button.Tag != null && button.Tag is RalnoRa.Utils.Printing.Layout)
                {
                    RalnoRa.Utils.Printing.Layout layout = (RalnoRa.Utils.Printing.Layout)button.Tag;
                    _viewModel.PrintLabelLayout(layout);
                }
            }
        }

        void _viewModel_GetAttributeResult(object sender, EventArgs e)
        {
            ItemAttributeValueChooser.SetResult(false);
        }

        void _viewModel_PrintLayoutOptsRequest(object sender, PrintLayoutOptsRequestEventArgs e)
        {
            // The job header and the print, email and PDF checks are turned off before the dialog
            // is built from the same event args. ShowDialog blocks until the dialog closes.
            e.Controls.ShowJobHeader = false;
            e.Controls.HidePrintCheck = true;
            e.Controls.HideSendEmailCheck = true;
            e.Controls.HidePdfCheck = true;

            PrintingOptionsView po = new PrintingOptionsView(e);

            po.ShowDialog();
        }

        void _viewModel_ItemBarcodeSaved(object sender, EventArgs e)
        {
            // Reloads the grid after the view model saves, so the saved row's values are shown.
            uiItemBarcodeGrid.RefreshData();
        }

        private void uiItemBarCodeNewBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            _viewModel.New();
        }

        private void uiItemBarCodeSaveBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            try
            {
                // This compares references, not text. Whenever the two are different objects, the
                // editor's text is written into the selected barcode before Save. A null EditValue
                // makes ToString throw, and that exception is shown by the catch below.
                if ((object)_viewModel.ItemBarcodeCode != uiItemBarcodeCodeValue.EditValue)
                {
                    _viewModel.SelectedItemBarcode.Barcode = uiItemBarcodeCodeValue.EditValue.ToString();
                }
                _viewModel.Save();

            }
            catch (Exception ex)
            {
                // Any exception from copying the code or saving is shown as an error message with
                // the exception's text instead of propagating.
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(63), ex.Message);
            }
        }

        private void uiItemBarCodeDeleteBt_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            _viewModel.Delete();
        }

        private void uiItemBarcodeGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Open_Selected_Item();
        }

        private void uiItemBarcodeGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Open_Selected_Item();
            }
        }

        private void Open_Selected_Item()
        {
            // SelectedItem is null when no row is selected. The direct cast assumes the grid rows
            // are ItemBarcodeBE.
            var selected_barcode = (ItemBarcodeBE)uiItemBarcodeGrid.SelectedItem;

            if (selected_barcode != null)
            {
                // The view model receives a clone, not the grid's own row object, and
                // OnItemSelected is called only after it has been assigned.
                _viewModel.SelectedItemBarcode = selected_barcode.Clone();
                _viewModel.OnItemSelected();
            }
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // As a window-level preview handler, this runs for Return anywhere in the window and
            // moves focus to the next control.
            if (e.Key == Key.Return)
            {
                RalnoRa.GC.Utils.Utils.FocusNext();
            }
        }

        private void uiItemBarCodePrintLabel_ItemClick(object sender, ItemClickEventArgs e)
        {
        }
    }
}
