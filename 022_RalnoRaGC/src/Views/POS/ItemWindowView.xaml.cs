/*
 * Edits one item in a modal window whose controls bind to an ItemViewModel. Show loads a blank or
 * given item, blocks in ShowDialog, then unregisters the view's commands and disposes the view
 * model, so each window instance serves one Show call. The handlers mostly forward edits to the
 * view model: price recalculation from margins, a below-100 limit on margins under the
 * negative-margin setting, offline blocking of new and save, barcode generation and a
 * short-description default. Stock rebuilding disables the window and opens a progress bar that
 * two view-model events then advance and close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Docking;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using XConfigOtherBE = RalnoRa.Entities.XConfigMisc;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Framework;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using RalnoRa.Business;

namespace RalnoRa.GC.Views.POS
{
    /// <summary>
    /// Lógica interna para ItemWindowView.xaml
    /// </summary>
    public partial class ItemWindowView : DXWindow
    {
        private ItemViewModel _viewModel;
        private ItemPresenter _presenter;

        /// <summary>
        /// Created fresh on each rebuild click; the two progress event handlers below update and
        /// close it.
        /// </summary>
        private GenericProgressBarView rStock;

        public ItemWindowView(ItemViewModel viewModel)
        {
            var toolWindow = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment.png",
                IconPathType = UriKind.Absolute
            });
            this.InitializeComponent();
            this._viewModel = viewModel;
            // These view-model events drive the progress bar opened by RebuildStock_click.
            this._viewModel.ProgressBarStockRequest += _viewModel_ProgressBarStockRequest;
            this._viewModel.ProgressBarStockCloseRequest += _viewModel_ProgressBarStockCloseRequest;
            // The cast throws if the view model's presenter is not an ItemPresenter.
            this._presenter = (ItemPresenter)ViewModel.Presenter;
            this.DataContext = _viewModel;

            // Initial focus goes to the key field once loaded, setting both the focus scope's
            // focused element and keyboard focus.
            this.Loaded += ItemWindowView_Loaded;
        }

        private void ItemWindowView_Loaded(object sender, RoutedEventArgs e)
        {
            FocusManager.SetFocusedElement(this, keyId);
            Keyboard.Focus(keyId);
        }

        #region PROPERTIES

        public ItemViewModel ViewModel
        {
            get { return this._viewModel; }
        }
        public ItemPresenter Presenter
        {
            get { return this._presenter; }
        }
        #endregion PROPERTIES

        #region METHODS
        /// <summary>
        /// This hides Window.Show: calling Show() through this type opens a new item as a modal
        /// dialog, while a call through a Window reference runs the base, non-modal Show.
        /// </summary>
        public void Show()
        {
            this.Show(null);
        }

        public void Show(ItemBE Entity)
        {
            // A null entity makes the view model create a blank item; otherwise the given item is
            // loaded for editing.
            if (Entity == null)
                this._viewModel.NewEntity(null);
            else
                this._viewModel.SetItem(Entity);
            // ShowDialog blocks until the window closes, so the cleanup after it runs only once,
            // when editing is over; the view model is disposed afterwards and should not be
            // reused.
            this.ShowDialog();
            CommandBroker.UnregisterViewCommands(this._viewModel.ViewId);
            this._viewModel.Dispose();
        }

        #endregion METHODS

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts like Tab and moves focus to the next control.
            if (e.Key == Key.Return) Utils.Utils.FocusNext();
        }

        private void New_button_Click(object sender, RoutedEventArgs e)
        {
            // Creating or saving is refused while offline, with the same warning for both buttons.
            if (GlobalVars.IsOffline)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32302),
                    RalnoRa.Utils.Localization.Language.Translate(38891));
                return;
            }
            ViewModel.NewEntity(null);
        }

        private void Save_button_Click(object sender, RoutedEventArgs e)
        {
            if (GlobalVars.IsOffline)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32302),
                    RalnoRa.Utils.Localization.Language.Translate(38891));
                return;
            }
            ViewModel.SaveEntity(null);
        }

        private void Cancel_button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ItemDescrTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Fills the short description only when it is empty, copying the description and
            // cutting it to the short-name box's MaxLength; with a MaxLength of 20, a 30-character
            // description gives its first 20 characters.
            if (!string.IsNullOrEmpty(_viewModel.Description))
                if (string.IsNullOrEmpty(_viewModel.ShortDescription))
                    if (_viewModel.Description.Length > ShortName1TextBox.MaxLength)
                        _viewModel.ShortDescription = _viewModel.Description.Substring(0, ShortName1TextBox.MaxLength);
                    else _viewModel.ShortDescription = _viewModel.Description;
        }

        private void taxOverProfit_EditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            // Only acts while the checkbox is visible; turning it on is cancelled when the view
            // model rejects the change, and both EditValue and IsChecked are reset to false so the
            // box shows unchecked.
            if((sender as CheckEdit).Visibility == Visibility.Visible)
            {
                if ((bool)e.NewValue == true && !_viewModel.VerifyIfCanChangeTaxOverProfit())
                {
                    e.Handled = true;
                    e.IsCancel = true;
                    (sender as CheckEdit).EditValue = false;
                    (sender as CheckEdit).IsChecked = false;
                }                
            }
        }

        private void TextEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving this field recalculates net prices from the reference margin.
            _viewModel.UpdateNetPricesByRefMargin();
        }

        private void TextEdit_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // Leaving this field runs the same retail-price recalculation as
            // calculateByMargin_Click, but passing false instead of true.
            _viewModel.UpdateRetailPricesByRefMargin(false);
        }

        private void TextEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Under the negative-margin setting, a margin 1 of 100 or more is reset to 0 with a
            // warning; 100 becomes 0, while 99.9 is kept. The check reads the view model's Margin1
            // rather than e.NewValue, so it depends on the binding having already pushed the new
            // value.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == (int)XConfigOtherBE.MarginTypes.NegativeMargin)
            {
                if (_viewModel.Margin1 >= 100)
                {
                    (sender as TextEdit).EditValue = 0M;
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
                }
            }
        }

        private void TextEdit_EditValueChanged_1(object sender, EditValueChangedEventArgs e)
        {
            // Same 100 limit and reset as above, applied to Margin2.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == (int)XConfigOtherBE.MarginTypes.NegativeMargin)
            {
                if (_viewModel.Margin2 >= 100)
                {
                    (sender as TextEdit).EditValue = 0M;
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
                }
            }
        }

        private void TextEdit_EditValueChanged_2(object sender, EditValueChangedEventArgs e)
        {
            // Same 100 limit and reset, applied to Margin3.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == (int)XConfigOtherBE.MarginTypes.NegativeMargin)
            {
                if (_viewModel.Margin3 >= 100)
                {
                    (sender as TextEdit).EditValue = 0M;
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
                }
            }
        }

        private void TextEdit_EditValueChanged_3(object sender, EditValueChangedEventArgs e)
        {
            // Same 100 limit and reset, applied to Margin4.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == (int)XConfigOtherBE.MarginTypes.NegativeMargin)
            {
                if (_viewModel.Margin4 >= 100)
                {
                    (sender as TextEdit).EditValue = 0M;
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
                }
            }
        }

        private void TextEdit_EditValueChanged_4(object sender, EditValueChangedEventArgs e)
        {
            // Same 100 limit and reset, applied to Margin5.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == (int)XConfigOtherBE.MarginTypes.NegativeMargin)
            {
                if (_viewModel.Margin5 >= 100)
                {
                    (sender as TextEdit).EditValue = 0M;
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), RalnoRa.Utils.Localization.Language.Translate(37798));
                }
            }
        }

        private void generateNewBarcode(object sender, RoutedEventArgs e)
        {
            // The barcode is built from the current item; on success it is written into the sender
            // box's Text, and on failure the generator's own error message is shown.
            var generatedInfo = BarcodeGenerator.Generate(_viewModel.Item);
            if(generatedInfo.Success)
            {
                (sender as TextButtonBox).Text = generatedInfo.ResponseData;
                return;
            }
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(37797), generatedInfo.GetErrorMessage());
        }

        private void calculateByMargin_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.UpdateRetailPricesByRefMargin(true);
        }

        private void RebuildStock_click(object sender, RoutedEventArgs e)
        {
            // The window stays disabled until the view model raises its close request, which
            // re-enables it in the handler below.
            this.IsEnabled = false;
            rStock = new GenericProgressBarView(this, RalnoRa.Utils.Localization.Language.Translate(38013) + " \"" + _viewModel.Item.KeyId + "\"");
            rStock.Show();
            _viewModel.RebuildItemStock();
        }

        void _viewModel_ProgressBarStockRequest(object sender, ProgressBarEventArgs e)
        {
            // Passes the rebuild's main progress value and total to the progress bar.
            rStock.SetCurrentProgressValue(e.MainProgress, e.MainTotal);
        }

        void _viewModel_ProgressBarStockCloseRequest(object sender, EventArgs e)
        {
            rStock.CloseProgressBarView();
            this.IsEnabled = true;
        }

        private void ClosePopupAfterSelectedChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Walks from the selector up through PopupContentContainer, PopupBorderControl and
            // EditorPopupBase, and closes the editor's popup after a selection; if any link in
            // that chain has another type, nothing happens.
            if (sender != null && sender is FrameworkElement)
            {
                FrameworkElement fElem = (FrameworkElement)sender;
                if (fElem.TemplatedParent != null && fElem.TemplatedParent is PopupContentContainer)
                {
                    PopupContentContainer popUp = (PopupContentContainer)(fElem.TemplatedParent);
                    if (popUp.Parent != null && popUp.Parent is PopupBorderControl)
                    {
                        PopupBorderControl popupB = (PopupBorderControl)popUp.Parent;
                        if (popupB.Parent != null && popupB.Parent is EditorPopupBase)
                            ((EditorPopupBase)popupB.Parent).IsPopupOpen = false;
                    }
                }
            }
        }
    }
}
