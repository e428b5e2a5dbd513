/*
 * A modal full-size window for handling incoming delivery orders held by DeliveryExtenderManager.
 * The orders appear as a grid of tiles, and a tile marked with a forbidden icon means the client
 * phone is blacklisted. Clicking a tile makes it the current order, fills the detail frame and
 * enables the accept, reject and discard buttons, which all act on _currentOrder. The constructor
 * subscribes to three static manager events: a changed collection rebuilds the grid, a changed
 * order redraws the details of the current order, and a clear request empties the details and
 * drops the selection. The exit handler detaches these events and asks the manager to hide the
 * window. When the AirMenu configuration belongs to this terminal, the window can also block new
 * orders for a chosen time through the AirMenu API.
 */
namespace XRest
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Gtk;
    using RalnoRa.Business;
    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Entities.AirMenu;
    using RalnoRa.Framework;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    public class OnlineOrderRequestUI : Window
    {
        /// <summary>
        /// Both sizes are scaled from a 1024x768 base, and the background and data box use the same
        /// values.
        /// </summary>
        private readonly int _formWidth = ViewUtils.scale(1024);
        private readonly int _formHeight = ViewUtils.scaleHeight(768);

        private Table                                       _orderTable;
        private Viewport                                    _viewPortOrder;
        
        private Gtk.Frame                                   _orderDetailsFrame;

        private XDctrButtonWT                               _discardOrderButton;
        private XDctrButtonWT                               _rejectOrderButton;
        private XDctrButtonWT                               _acceptOrderButton;

        private bool                                        blackListChanged;
        /// <summary>
        /// The order picked by the last tile click. The accept, reject, discard and blacklist
        /// buttons use it. It is null before any click and after a clear request.
        /// </summary>
        private IDeliveryOrder                              _currentOrder;

        public OnlineOrderRequestUI(Window parentForm)
            : base(WindowType.Toplevel)
        {
            // Alerts are silenced on opening, on exit and on every tile click.
            DeliveryExtenderManager.StopAlerts();

            this.TransientFor = parentForm;
            this.SetSizeRequest(_formWidth, _formHeight);
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Title = "OnlineOrderRequestUI";
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.Modal = true;
            this.Decorated = false;
            this.Resizable = false;
            this.AllowGrow = false;

            this.MyBuild();

            this.RefreshTables();

            DeliveryExtenderManager.OrderCollectionChanged += this.DeliveryExtenderOrderReceived;
            DeliveryExtenderManager.ClearUpInfoWidget += this.DeliveryExtenderClearUpInfoWidget;
            DeliveryExtenderManager.OrderChanged += OnOrderChanged;

            // Run last, after the window is built and its handlers are attached.
            DeliveryExtenderManager.OnConfirmationWindowOpen();            
        }

        private void OnOrderChanged(object sender, EventArgs e)
        {
            this.UpdateInfoWidget();
        }

        private void UpdateInfoWidget()
        {
            // A null widget, for example when no order is selected, leaves the current detail view
            // as it is.
            var infoWidget = DeliveryExtenderManager.GetOrderInfoWidget(_currentOrder) as Container;
            if (infoWidget == null) return;

            // Remove all childrens.
            if (this._orderDetailsFrame.Children.Length != 0)
            {   
                // The frame holds at most one child. The old view is destroyed and disposed so
                // that replaced views do not pile up.
                Gtk.Widget _currentWidget = this._orderDetailsFrame.Children[0];
                this._orderDetailsFrame.Remove(_currentWidget);
                _currentWidget.Destroy();
                _currentWidget.Dispose();
            }

            // Add new child.
            this._orderDetailsFrame.Add(infoWidget);
            this._orderDetailsFrame.ShowAll();
        }

        private void DeliveryExtenderClearUpInfoWidget(object sender, EventArgs e)
        {
            // Posted to the main loop because the event may be raised off the GTK thread. Clearing
            // _currentOrder here does not change the sensitivity of the action buttons.
            Gtk.Application.Invoke(delegate
            {
                // Remove all childrens.
                if (this._orderDetailsFrame.Children.Length != 0)
                {
                    Gtk.Widget _currentWidget = this._orderDetailsFrame.Children[0];
                    this._orderDetailsFrame.Remove(_currentWidget);
                    _currentWidget.Destroy();
                    _currentWidget.Dispose();
                }
                _currentOrder = null;
                // Refresh the whole view.
                this.RefreshTables();
            });
        }

        private void DeliveryExtenderOrderReceived(object sender, EventArgs e)
        {
            // A change in the order collection rebuilds the whole grid.
            Gtk.Application.Invoke(delegate
            {
                this.RefreshTables();
            });
        }

        /// <summary>
        /// The left column holds the scrollable order grid and takes the spare width. The right
        /// column holds the detail frame, whose width RefreshTables sets through WidthRequest.
        /// </summary>
        private void MyBuild()
        {
            var fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, this._formWidth, this._formHeight);
            this.Add(fix);

            VBox orderVBox = new VBox();
            VBox detailsVBox = new VBox();
            
            VBox rightVBox = new VBox();
            Label lblOrderReqTitle = new Label();
            lblOrderReqTitle.LabelProp = Language.Translate(4006);
            lblOrderReqTitle.Xalign = 0.0f;
            SkinUtilsUI.Font.SetLabelFont(lblOrderReqTitle, true, SkinUtilsUI.Font.FontSize.H2);

            HBox hboxTitle = new HBox();
            hboxTitle.PackStart(lblOrderReqTitle, false, false, 6);

            ScrolledWindow scroll = new ScrolledWindow();
            scroll.Name = "ScroolBarLarge";
            scroll.ShadowType = ShadowType.None;
            this._viewPortOrder = new Viewport();
            scroll.Add(this._viewPortOrder);

            Label lblDetailsTitle = new Label(Language.Translate(13539));
            lblDetailsTitle.Xalign = 0.0f;
            SkinUtilsUI.Font.SetLabelFont(lblDetailsTitle, true, SkinUtilsUI.Font.FontSize.H2);

            HBox hboxDetailsTitle = new HBox();
            hboxDetailsTitle.PackStart(lblDetailsTitle, false, false, 6);
            rightVBox.PackStart(hboxDetailsTitle, false, false, 6);

            _orderDetailsFrame = new Gtk.Frame();
            rightVBox.PackStart(_orderDetailsFrame, true, true, 6);

            detailsVBox.PackStart(scroll, true, true, 0);

            orderVBox.PackStart(hboxTitle, false, false, 6);
            orderVBox.PackStart(detailsVBox, true, true, 6);

            HBox viewHBox = new HBox();
            viewHBox.PackStart(orderVBox, true, true, 6);
            // The right column does not expand, so its width follows the frame's WidthRequest of
            // 297 or 328 scaled pixels.
            viewHBox.PackStart(rightVBox, false, false, 6);

            VBox dataVBox = new VBox();
            dataVBox.BorderWidth = 20;
            dataVBox.SetSizeRequest(this._formWidth, this._formHeight);
            dataVBox.PackStart(viewHBox, true, true, 0);            

            HBox hboxBottomButtons = new HBox(false, 5);
            dataVBox.PackEnd(hboxBottomButtons, false, false, 0);

            // Unlike the action buttons, the blacklist button starts enabled, so it can open with
            // no order selected.
            var blackListButton = new XDctrButtonWT(ButtonType.NotifyCancel, Language.Translate(20263));
            blackListButton.WidthRequest = ViewUtils.scale(120);
            blackListButton.Clicked += this.BlackListButton_Clicked;
            hboxBottomButtons.PackStart(blackListButton, false, false, 5);

            // Button for blocking orders.
            if (GlobalVars.GlobalAirMenuConfig != null &&
                GlobalVars.GlobalAirMenuConfig.Terminal == IniFile.Terminal &&
                !string.IsNullOrEmpty(GlobalVars.GlobalAirMenuConfig.LoginData.username))
            {
                // Shown only when the AirMenu configuration exists, belongs to this terminal and
                // has a login username.
                var blockOrderButton = new XDctrButtonWT(ButtonType.NotifyOk, Language.Translate(43981));
                blockOrderButton.WidthRequest = ViewUtils.scale(180);
                blockOrderButton.Clicked += BlockOrdersButton_Clicked;
                hboxBottomButtons.PackStart(blockOrderButton, false, false, 5);
            }

            var exitButton = new XDctrButtonWT(ButtonType.Exit);
            exitButton.Clicked += this.FormButtonExit_Clicked;
            // PackEnd fills from the right, so the order is exit, accept, reject, then discard
            // moving left.
            hboxBottomButtons.PackEnd(exitButton, false, false, 5);

            this._acceptOrderButton = new XDctrButtonWT(ButtonType.NotifyAccept, Language.Translate(41558));
            this._acceptOrderButton.WidthRequest = ViewUtils.scale(120);
            this._acceptOrderButton.Clicked += this.AcceptOrderButtonClicked;
            // The three order actions stay disabled until a tile is clicked.
            this._acceptOrderButton.Sensitive = false;
            hboxBottomButtons.PackEnd(this._acceptOrderButton, false, false, 0);

            this._rejectOrderButton = new XDctrButtonWT(ButtonType.NotifyCancel, Language.Translate(43982));
            this._rejectOrderButton.WidthRequest = ViewUtils.scale(120);
            this._rejectOrderButton.Clicked += this.RejectOrderButtonClicked;
            this._rejectOrderButton.Sensitive = false;
            hboxBottomButtons.PackEnd(this._rejectOrderButton, false, false, 0);

            this._discardOrderButton = new XDctrButtonWT(ButtonType.NotifyDelete, Language.Translate(43983));
            this._discardOrderButton.WidthRequest = ViewUtils.scale(120);
            this._discardOrderButton.Clicked += this.DiscardOrderButtonClicked;
            this._discardOrderButton.Sensitive = false;
            hboxBottomButtons.PackEnd(this._discardOrderButton, false, false, 0);
            
            fix.Put(dataVBox, 0, 0);
        }

        private void BlockOrdersButton_Clicked(XDctrButtonWT button)
        {
            try
            {
                int n;
                RestaurantBlockSettings blockSettings = new RestaurantBlockSettings();
                ConfigProvider configProvider = new ConfigProvider();
                AirMenuAPI API = new AirMenuAPI(GlobalVars.GlobalAirMenuConfig.LoginData.username, GlobalVars.GlobalAirMenuConfig.LoginData.password);
                List<Tuple<int, string>> list = new List<Tuple<int, string>>();

                // The preselected entry starts at 60, which matches the value of the one-hour
                // option. It becomes 0 when an unexpired block exists, matching the entry added
                // for that block.
                int index = 60;

                // A saved block that has not ended yet is listed first with its end time. Choosing
                // that entry gives 0 minutes.
                if(configProvider.Get(blockSettings) && blockSettings.BlockEnd > DateTime.Now)
                {
                    list.Add(new Tuple<int, string>(0, Language.Translate(43984, new string[] { blockSettings.BlockEnd.ToShortTimeString() })));
                    index = 0;
                }

                list.Add(new Tuple<int, string>(15, "15 " + Language.Translate(15052)));
                list.Add(new Tuple<int, string>(30, "30 " + Language.Translate(15052)));
                list.Add(new Tuple<int, string>(60, "1 " + Language.Translate(14408)));
                list.Add(new Tuple<int, string>(90, "1:30 " + Language.Translate(15053)));
                list.Add(new Tuple<int, string>(120, "2 " + Language.Translate(15053)));
                list.Add(new Tuple<int, string>(240, "4 " + Language.Translate(15053)));
                list.Add(new Tuple<int, string>(480, "8 " + Language.Translate(15053)));
                list.Add(new Tuple<int, string>(720, "12 " + Language.Translate(15053)));
                
                // The tuple property names Item2 and Item1 are passed along with the list, and the
                // chosen minute count is read back from Value.
                RequestItemOptions requestItem = new RequestItemOptions(Language.Translate(43985) + ":", index, list, "Item2", "Item1");

                if (MessageDispatcher.RequestData(Language.Translate(43986), 550, 200, requestItem))
                {
                    // For example, picking the 90 entry gives n = 90.
                    n = (int)requestItem.Value;

                    // With no enterprise id the choice is dropped without any message.
                    if (!string.IsNullOrEmpty(GlobalVars.GlobalAirMenuConfig.EnterpriseId))
                    {
                        API.EnterpriseId = GlobalVars.GlobalAirMenuConfig.EnterpriseId;

                        if (API.SetUnavailableRestaurant(n))
                        {
                            blockSettings.BlockStart = DateTime.Now;
                            // The block is saved only after the API accepts it. With n = 90 at
                            // 14:00, BlockEnd is 15:30. Choosing the existing-block entry saves a
                            // block that ends now, so that entry no longer appears next time.
                            blockSettings.BlockEnd = DateTime.Now.AddMinutes(n);
                            configProvider.Save(blockSettings);
                        }
                        else
                            MessageDG.ShowExclamation(this, Language.Translate(65), Language.Translate(43989));
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception, whether from the config provider, the API or the request dialog,
                // is shown without blocking the UI.
                MessageDG.ShowErrorNonBlocking(this, Language.Translate(65), Language.Translate(43993) + ":\n" + ex.Message);
            }
        }

        public void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            DeliveryExtenderManager.StopAlerts();
            DeliveryExtenderManager.OrderCollectionChanged -= this.DeliveryExtenderOrderReceived;
            DeliveryExtenderManager.ClearUpInfoWidget -= this.DeliveryExtenderClearUpInfoWidget;
            DeliveryExtenderManager.OrderChanged -= OnOrderChanged;
            // The handlers are detached first; hiding or closing the window is left to the
            // manager.
            DeliveryExtenderManager.OnShowOrderRequestUI(false);
        }

        private void BlackListButton_Clicked(XDctrButtonWT button)
        {
            // Opened with the phone of the current order. Its ListChanged event leads to a grid
            // refresh once it is destroyed.
            var blackListUI = new DeliveryBlackListUI(DeliveryExtenderManager.GetClientOrderPhone(_currentOrder), this, DialogFlags.DestroyWithParent) { Modal = true };
            blackListUI.ListChanged += BlackListChanged;

            blackListUI.Show();
        }

        private void DiscardOrderButtonClicked(XDctrButtonWT button)
        {   
            DeliveryExtenderManager.DiscardOrder(this._currentOrder);
        }

        private void RejectOrderButtonClicked(XDctrButtonWT button)
        {   
            // Passes false, the same flag that accept uses.
            DeliveryExtenderManager.RejectOrder(_currentOrder, false);
        }

        private void AcceptOrderButtonClicked(XDctrButtonWT button)
        {
            try
            {
                var phone = DeliveryExtenderManager.GetClientOrderPhone(_currentOrder);
                // The blacklist is checked only when the order has a phone. If the phone is empty,
                // the order is accepted without a check.
                if (!string.IsNullOrEmpty(phone))
                {
                    var deliveryBlackListBEs = new RalnoRa.Data.Providers.DeliveryBlacklistProvider().GetAll(phone);
                    if (deliveryBlackListBEs != null && deliveryBlackListBEs.Count > 0)
                    {
                        var message = Language.Translate(43998) + ".\n";
                        // If the configuration blocks blacklisted clients, acceptance stops after
                        // an error message. Otherwise the user must answer Yes to go on.
                        if (GlobalVars.GlobalDeliveryConfig.IsBlockBlackList)                        
                        {
                            MessageDispatcher.Show(message + Language.Translate(44001), Language.Translate(32275), MessageButton.OK, MessageImage.Error);
                            return;
                        }
                        if (MessageDispatcher.Show(message + Language.Translate(44003), Language.Translate(32275), MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                        {
                            return;
                        }
                    }
                }

                DeliveryExtenderManager.AcceptOrder(this._currentOrder, false);
            }
            catch (Exception ex)
            {
                MessageDG.ShowErrorNonBlocking(this, Language.Translate(65), Language.Translate(43993) + ":\n" + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the grid from DeliveryExtenderManager.Orders, replacing the previous table
        /// widget.
        /// </summary>
        private void RefreshTables()
        {
            // Remove all childrens of the order table.
            if (this._orderTable != null)
            {
                this._viewPortOrder.Remove(this._orderTable);
                this._orderTable.Destroy();
                this._orderTable.Dispose();
            }

            // The table starts at 1x1 with equal cells and grows as tiles are attached past its
            // size.
            this._orderTable = new Table(1, 1, true) { ColumnSpacing = 2, RowSpacing = 2 };
            this._viewPortOrder.Add(this._orderTable);

            _orderTable.ExposeEvent += (o, args) =>
            {
                // the order table is larget than the viewport, we need to make some space.
                if (_orderTable.Allocation.Height > _viewPortOrder.Allocation.Height)
                    _orderDetailsFrame.WidthRequest = ViewUtils.scale(297);
                else
                    _orderDetailsFrame.WidthRequest = ViewUtils.scale(328);
            };

            // Populate table with orders.
            uint column = 0;
            // Column and row bounds are tracked as left/right and top/bottom attach edges, so each
            // tile covers one cell.
            uint columnMax = 1;
            uint row = 0;
            uint rowMax = 1;
            foreach (IDeliveryOrder order in DeliveryExtenderManager.Orders)
            {
                var orderSmallWidget = DeliveryExtenderManager.GetOrderWidget(order) as Gtk.Widget;
                // Orders that the manager gives no widget for are skipped and take no cell.
                if (orderSmallWidget == null) continue;
                
                var phone = DeliveryExtenderManager.GetClientOrderPhone(order);
                Gtk.Widget _currentWidget;
                if (string.IsNullOrEmpty(phone))
                    _currentWidget = orderSmallWidget;
                else
                {
                    // The blacklist provider is queried once per order with a phone on every
                    // refresh.
                    var deliveryBlackListBEs = new RalnoRa.Data.Providers.DeliveryBlacklistProvider().GetAll(phone);
                    if (deliveryBlackListBEs != null && deliveryBlackListBEs.Count > 0)
                    {
                        var fixedWithArrow = new Fixed();
                        fixedWithArrow.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                        fixedWithArrow.Add(orderSmallWidget);
                        var ArrowImagePath = Constant.PathImageControls + "forbidden.png";
                        if (File.Exists(ArrowImagePath))
                        {
                            var ArrowThumbnail = new Gdk.Pixbuf(ArrowImagePath);
                            if (ArrowThumbnail != null)
                            {
                                // The icon is scaled to 25x25 and placed at x = scale(94), y =
                                // scale(1), which puts it in the top-right corner of the 120-wide
                                // tile.
                                fixedWithArrow.Put(new Image(ArrowThumbnail.ScaleSimple(ViewUtils.scale(25), ViewUtils.scaleHeight(25), Gdk.InterpType.Bilinear)), ViewUtils.scale(120 - 26), ViewUtils.scaleHeight(1));                                
                            }

                        }
                        _currentWidget = fixedWithArrow;
                    }
                    else
                        _currentWidget = orderSmallWidget;
                }
                
                var eventBox = new EventBox();
                // Named with the order id so each tile can be matched to its order.
                eventBox.Name = order.Id;
                eventBox.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                eventBox.BorderWidth = 0;
                eventBox.Add(_currentWidget);

                eventBox.ButtonReleaseEvent += delegate
                {
                    DeliveryExtenderManager.StopAlerts();
                    // The closure captures this loop's order, so each tile selects its own order.
                    this._currentOrder = order;
                    
                    this._discardOrderButton.Sensitive = DeliveryExtenderManager.AllowDiscard(order);                    
                    this._acceptOrderButton.Sensitive = order != null;
                    this._rejectOrderButton.Sensitive = order != null;

                    var orderDetails = DeliveryExtenderManager.GetOrderInfoWidget(order) as Container;
                    if (orderDetails == null) return;

                    // Remove all childrens.
                    if (this._orderDetailsFrame.Children.Length != 0)
                    {
                        Gtk.Widget _currentWidget2 = this._orderDetailsFrame.Children[0];
                        this._orderDetailsFrame.Remove(_currentWidget2);
                        _currentWidget2.Destroy();
                        _currentWidget2.Dispose();
                    }

                    // Add new child.
                    this._orderDetailsFrame.Add(orderDetails);
                    this._orderDetailsFrame.ShowAll();
                };
                // The check runs before attaching. Columns 0 to 4 fill first; after the fifth tile
                // columnMax is 6, so the sixth tile wraps to row 1, column 0, giving five tiles
                // per row.
                if (columnMax == 6)
                {
                    column = 0;
                    columnMax = 1;
                    row++;
                    rowMax++;
                }
                this._orderTable.Attach(eventBox, column, columnMax, row, rowMax, AttachOptions.Shrink, AttachOptions.Shrink, 2, 2);
                column++;
                columnMax++;
            }

            this._viewPortOrder.ShowAll();
        }

        private void BlackListChanged(object sender, EventArgs e)
        {
            if (sender == null) return;

            var blackListUI = sender as DeliveryBlackListUI;
            // The flag makes sure only one Destroyed handler is attached per blacklist window,
            // even if the list changes several times.
            if (blackListUI != null && !blackListChanged)
            {
                blackListChanged = true;
                blackListUI.Destroyed += (a, args) =>
                {
                    // When the blacklist window closes, the grid is rebuilt so the forbidden
                    // markers match the updated list.
                    blackListChanged = false;
                    this.RefreshTables();
                };
            }
        }
    }
}
