/*
 * Online shop window whose buttons call OnlineShopViewModel: opening global or shop-specific
 * settings, importing orders and syncing items. The view model is created in the constructor and
 * set as the data context. The window is set up as a tool window owned by App.ContextWindow() that
 * does not stay on top.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    public partial class OnlineShopView : DXWindow
    {
        #region Members 

        private OnlineShopViewModel _viewModel;

        #endregion Members 

        public OnlineShopView()
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/money.png",
                IconPathType = UriKind.Absolute,
                Owner = App.ContextWindow(),
                Topmost = false
            });

            this.InitializeComponent();
            this._viewModel = new OnlineShopViewModel();
            this.DataContext = this._viewModel;
        }

        private void GlobalConfigClick(object sender, RoutedEventArgs e)
        {
            this._viewModel.OpenGlobalSettings();
        }

        private void IntegrateOrdersClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this._viewModel.ImportOrders();
            }
            catch (Exception exception)
            {
                // A failed import is reported with the translated message, then a new line and the
                // exception text; the window stays open.
                MessageDispatcher.Show(Language.Translate(37844) + "\n" + exception.Message, Language.Translate(65));
            }
        }

        private void SpecificConfigClick(object sender, RoutedEventArgs e)
        {
            this._viewModel.OpenSpecificSettings(this);
        }

        private void ExportItemsClick(object sender, RoutedEventArgs e)
        {
            // Clicking does nothing when the shop client cannot sync items.
            if (_viewModel.ShopClient.CanSyncItems)
            {
                if (MessageDispatcher.Show(Language.Translate(44231), Language.Translate(44230), MessageButton.YesNo,
                    MessageImage.Question) == MessageResult.Yes)
                {
                    _viewModel.ImportOrders();
                }

                // Items are synced whether the user answered yes or no; answering yes only adds an
                // order import first.
                _viewModel.SyncItems();
            }
        }
    }
}
