/*
 * A window for editing extra descriptions, keyed by an id string and an ExtraDescriptionType,
 * which it passes to the ExtraDescriptionViewModel it creates and binds as its DataContext. A grid
 * double-click and the toolbar buttons call the view model's item-description methods. After New
 * and Save, focus returns to the country field so another entry can be typed straight away.
 * Pressing Return in the country or title field moves focus onward, and the Save button closes the
 * dialog only when the view model's Save succeeds.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using SolitaireGames;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Exceptions;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Widgets;
using RalnoRa.License;
using System.Windows.Documents.Serialization;
using DevExpress.Xpf.Core.Native;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.UI;
using System.Net.NetworkInformation;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para ExtraDescriptionsView.xaml
    /// </summary>
    public partial class ExtraDescriptionsView : DXWindow
    {
        private ExtraDescriptionViewModel _viewModel;
        
        public ExtraDescriptionsView(string id, ExtraDescriptionType type)
        {
            new DXToolWindow(
                this,
                new DXToolWindowStyle
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/shipment-info.png",
                    IconPathType = UriKind.Absolute
                });

            InitializeComponent();

            // The view model is created after InitializeComponent, so every handler below relies
            // on _viewModel being set.
            _viewModel = new ExtraDescriptionViewModel(id, type);
            DataContext = _viewModel;
        }

        private void uiExtraDescriptionGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) 
        { 
            _viewModel.SetItemDescription(); 
        }

        private void uiItemExtraDescriptionNewBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            _viewModel.NewItemDescription();
            // Focus moves to the country field after the new item is created, so typing starts
            // there.
            uiExtraDescriptionCountryValue.Focus();
        }

        private void uiItemExtraDescriptionDeleteBt_ItemClick(object sender, ItemClickEventArgs e) 
        { 
            _viewModel.DeleteItemDescription(); 
        }

        private void uiItemExtraDescriptionSaveBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            _viewModel.SaveItemDescription();
            uiExtraDescriptionCountryValue.Focus();
        }
        
        #region Events
        private void uiExtraDescriptionCountryValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handled is not set here, so the Return keeps routing after focus moves. This
                // differs from the title handler.
                Utils.Utils.FocusNext();
            }
        }
        private void uiExtraDescriptionTitleValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
                // Marking the key as handled stops the Return from routing further after focus has
                // moved.
                e.Handled = true;
            }
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            // If Save returns false, the window stays open.
            if (_viewModel.Save())
            {
                this.DialogResult = true;
            }
        }
        #endregion

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
