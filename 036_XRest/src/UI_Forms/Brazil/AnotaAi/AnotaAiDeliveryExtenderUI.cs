/*
 * Adds the AnotaAi ordering platform to the delivery extender screens, wrapping an AnotaAiManager
 * and an AnotaAiConfig read per terminal. The delivery framework asks it whether each order can be
 * accepted, rejected or discarded and gets back a small tile for the order list and a detail panel
 * with an item tree. GetInfoWidget stores the shown order and rebuilds the item grid, and the
 * double-click handler reads both to relink an order item to a local article. Accept, reject and
 * discard pass the order to the manager or to DeliveryExtenderManager, then clear the info panel
 * so the next selection rebuilds it.
 */
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NLog;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.AnotaAi;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.AnotaAi;
using RalnoRa.Framework;
using RalnoRa.GC.Widgets;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms.Brazil.AnotaAi
{
    /// <summary>
    /// One instance serves every AnotaAi order; the order and grid fields below track only the
    /// order most recently opened in GetInfoWidget.
    /// </summary>
    public class AnotaAiDeliveryExtenderUI : DeliveryExtenderUIBase, IDeliveryExtenderUI
    {
        /// <summary>
        /// Assigned inside the constructor's try block, so it stays null if the AnotaAiManager
        /// constructor throws; OnAcceptOrder and OnRejectOrder test for that.
        /// </summary>
        private readonly AnotaAiManager _manager;
                /// <summary>
                /// Set by GetInfoWidget and read by OnRowDoubleClicked, so a double-click always
                /// acts on the order whose panel was built last.
                /// </summary>
                private AnotaAiOrder _currentOrder;
        /// <summary>
        /// Replaced with a new grid on each GetInfoWidget call; the double-click handler reads the
        /// selection from whichever grid is current.
        /// </summary>
        private XDctrGridViewReport _anotaAiItemGrid;
        /// <summary>
        /// Shared between the constructor and the submission handler, which reloads it before each
        /// use so setting changes are picked up.
        /// </summary>
        private AnotaAiConfig _anotaAiConfig;
		
        #region Delivery interface properties

        /// <summary>
        /// Compared against DeliveryStatus.ExtenderType in the submission handler and passed to
        /// DeliveryExtenderManager lookups, so it must match the value the manager side reports.
        /// </summary>
        public string ExtenderId
        {
            get { return "AnotaAi"; }
        }

        /// <summary>
        /// Returns the manager even when the configuration is inactive, because the constructor
        /// assigns it before checking Active.
        /// </summary>
        public IDeliveryExtender Extender
        {
            get { return _manager; }
        }
		
		public bool AllowDiscardOrders
        {
            get
            {
                return true;
            }
        }

        #endregion
		
		  #region Constructor

        /// <summary>
        /// When the stored configuration cannot be read or is inactive, the constructor returns
        /// early, so no alert sound is scheduled and submission requests are not handled for this
        /// extender.
        /// </summary>
        public AnotaAiDeliveryExtenderUI()
        {
            try
            {
                // Created before the configuration check so Extender never returns null after a
                // normal construction.
                _manager = new AnotaAiManager();
                // SecondaryId is set to the terminal number before the provider fills the rest, so
                // each terminal reads its own settings.
                _anotaAiConfig = new AnotaAiConfig
                {
                    SecondaryId = IniFile.Terminal.ToString()
                };

                ConfigProvider provider = new ConfigProvider();

                // Get returning false and Active being false are treated the same: the extender
                // stays loaded but passive.
                if (!provider.Get(_anotaAiConfig) || !_anotaAiConfig.Active)
                    return;

                // The sound is scheduled only when the configuration asks for a beep on new
                // orders.
                if (_anotaAiConfig.BeepOnNewOrder)
                    AlertSystem.SchedulePlay(_anotaAiConfig.CustomSoundInfo);

                // The subscription happens only for an active configuration; without it, submitted
                // AnotaAi orders would not reach the base class handling.
                DeliveryExtenderManager.OrderSubmissionRequest += DeliveryExtenderOrderSubmissionRequest;
            }
            catch (Exception e)
            {
                // Any failure while loading is shown to the user instead of being thrown, leaving
                // the object half initialised.
                MessageDG.ShowError("AnotaAí", e.Message);
            }
        }
        
        #endregion
        
        #region Delivery interface methods

        /// <summary>
        /// The same animated image is used for every order; the order argument is not read.
        /// </summary>
        public string AnimationIcon(IDeliveryOrder order)
        {
            return Constant.PathImageControls + "anotaai.gif";
        }

        /// <summary>
        /// Non-AnotaAi orders are refused with an empty message; an empty Id is refused with its
        /// own message.
        /// </summary>
        public bool CanAcceptOrder(IDeliveryOrder order, out string message)
        {
            var anotaAiOrder = order as AnotaAiOrder;
            if (anotaAiOrder == null)
            {
                message = string.Empty;
                return false;
            }

            if (string.IsNullOrEmpty(anotaAiOrder.Id))
            {
                message = "Código de encomenda vazio.";
                return false;
            }

            // The message is set before the status test, so the caller receives it even when the
            // result is true and should read it only on false.
            message = "Não é possível aceitar um pedido que não está em espera";
            return anotaAiOrder.Status.Equals(AnotaAiOrderStatus.WaitingConfirmation);
        }

        /// <summary>
        /// Reads a fresh configuration for this terminal rather than the constructor's copy, and
        /// ignores whether Get succeeded, relying on Active alone.
        /// </summary>
        public bool CanBeLoaded()
        {
            var config = new AnotaAiConfig
            {
                SecondaryId = IniFile.Terminal.ToString()
            };

            var provider = new ConfigProvider();

            // The return value of Get is not checked; an unread configuration is judged by
            // whatever Active holds after the call.
            provider.Get(config);

            if (!config.Active)
                return false;

            return SolroMex.ClientCountryCode == 55;
        }

        /// <summary>
        /// Only Canceled and Timeout orders pass; any other status yields false with a message
        /// naming that status.
        /// </summary>
        public bool CanDiscardOrder(IDeliveryOrder order, out string message)
        {
            var anotaAiOrder = order as AnotaAiOrder;
            if (anotaAiOrder == null)
            {
                message = string.Empty;
                return false;
            }

            message = string.Format("Não é possível descartar um pedido que esteja no estado {0}", anotaAiOrder.Status);
            return (anotaAiOrder.Status.Equals(AnotaAiOrderStatus.Canceled)
                        || anotaAiOrder.Status.Equals(AnotaAiOrderStatus.Timeout));
        }

        /// <summary>
        /// Rejection follows the same rule as acceptance: only orders still in WaitingConfirmation
        /// pass.
        /// </summary>
        public bool CanRejectOrder(IDeliveryOrder order, out string message)
        {
            var anotaAiOrder = order as AnotaAiOrder;
            if (anotaAiOrder == null)
            {
                message = string.Empty;
                return false;
            }

            message = "Não é possível rejeitar um pedido que não está em espera.";
            return anotaAiOrder.Status.Equals(AnotaAiOrderStatus.WaitingConfirmation);
        }

        /// <summary>
        /// Null-conditional access yields null for non-AnotaAi orders and for orders missing
        /// detail, customer or phone.
        /// </summary>
        public string GetClientOrderPhone(IDeliveryOrder order)
        {
            var anotaAiOrder = order as AnotaAiOrder;
            return anotaAiOrder?.Detail?.Customer?.Phone;
        }

        /// <summary>
        /// Builds the detail panel as label rows, an item tree and totals, filling values only when
        /// Detail exists; errors are shown and null is returned.
        /// </summary>
        public object GetInfoWidget(IDeliveryOrder deliveryOrder)
        {
            try
            {
                AnotaAiOrder anotaAiOrder = deliveryOrder as AnotaAiOrder;
                if (anotaAiOrder == null)
                    return null;

                // Stored before any widget is built so the double-click handler can resolve rows
                // of this order's item list.
                _currentOrder = anotaAiOrder;

                VBox mainVBox = new VBox();
                
                HBox hbox = new HBox();
                Label lbl = new Label("Pedido:");
                lbl.Xalign = 0;
                lbl.WidthRequest = ViewUtils.scale(80);
                Label value = new Label();
                value.Xalign = 0;
                value.WidthRequest = ViewUtils.scale(200);
                hbox.PackStart(lbl, false, false, 2);
                hbox.PackStart(value, false, true, 2);
                mainVBox.PackStart(hbox, false, false, 2);
                
                HBox hboxScheduledOrderDate = new HBox();
                Label lblScheduledOrderDate = new Label("Data prevista de entrega:");
                lblScheduledOrderDate.Xalign = 0;
                lblScheduledOrderDate.WidthRequest = ViewUtils.scale(80);
                lblScheduledOrderDate.Wrap = true;
                Label valueScheduledOrderDate = new Label();
                valueScheduledOrderDate.Xalign = 0;
                valueScheduledOrderDate.WidthRequest = ViewUtils.scale(200);
                hboxScheduledOrderDate.PackStart(lblScheduledOrderDate, false, false, 2);
                hboxScheduledOrderDate.PackStart(valueScheduledOrderDate, false, true, 2);
                mainVBox.PackStart(hboxScheduledOrderDate, false, false, 2);
                
                hbox = new HBox();
                Label lblMerchant = new Label("Restaurante:");
                lblMerchant.Xalign = 0;
                lblMerchant.WidthRequest = ViewUtils.scale(80);
                Label valueMerchant = new Label();
                valueMerchant.Xalign = 0;
                valueMerchant.WidthRequest = ViewUtils.scale(200);
                hbox.PackStart(lblMerchant, false, false, 2);
                hbox.PackStart(valueMerchant, false, true, 2);
                mainVBox.PackStart(hbox, false, false, 2);
                
                hbox = new HBox();
                Label lblName = new Label("Nome:");
                lblName.Xalign = 0;
                lblName.WidthRequest = ViewUtils.scale(80);
                Label valueName = new Label();
                valueName.Xalign = 0;
                valueName.WidthRequest = ViewUtils.scale(200);
                hbox.PackStart(lblName, false, false, 2);
                hbox.PackStart(valueName, false, true, 2);
                mainVBox.PackStart(hbox, false, false, 2);
                
                hbox = new HBox();
                Label lblContact = new Label("Contacto:");
                lblContact.Xalign = 0;
                lblContact.WidthRequest = ViewUtils.scale(80);
                Label valueContact = new Label();
                valueContact.Xalign = 0;
                valueContact.WidthRequest = ViewUtils.scale(200);
                hbox.PackStart(lblContact, false, false, 2);
                hbox.PackStart(valueContact, false, true, 2);
                mainVBox.PackStart(hbox, false, false, 2);
                
                // The address row exists only when a non-blank formatted address is present; it
                // wraps because addresses can be long.
                if (!string.IsNullOrWhiteSpace(anotaAiOrder.Detail?.DeliveryAddress?.FormattedAddress))
                {
                    Label lblAddress = new Label("Morada:");
                    lblAddress.Xalign = 0;
                    lblAddress.WidthRequest = ViewUtils.scale(80);
                    Label valueAddress = new Label();
                    valueAddress.Xalign = 0;
                    valueAddress.Wrap = true;
                    valueAddress.WidthRequest = ViewUtils.scale(200);
                    hbox = new HBox();
                    hbox.PackStart(lblAddress, false, false, 2);
                    hbox.PackStart(valueAddress, false, true, 2);
                    mainVBox.PackStart(hbox, false, false, 2);

                    SkinUtilsUI.Font.SetLabelFont(lblAddress, false, SkinUtilsUI.Font.FontSize.Paragraph3);
                    SkinUtilsUI.Font.SetLabelFont(valueAddress, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                    valueAddress.Text = anotaAiOrder.Detail.DeliveryAddress.FormattedAddress;
                }
                hbox = new HBox();
                Label lblPayment = new Label("Pagamento:");
                lblPayment.Xalign = 0;
                lblPayment.WidthRequest = ViewUtils.scale(80);
                Label valuePayment = new Label();
                valuePayment.Xalign = 0;
                valuePayment.WidthRequest = ViewUtils.scale(200);
                hbox.PackStart(lblPayment, false, false, 2);
                hbox.PackStart(valuePayment, false, true, 2);
                mainVBox.PackStart(hbox, false, false, 2);

                // The address labels are left out of these arrays because they are styled
                // separately and may not exist.
                SkinUtilsUI.Font.SetLabelsFont(new[] { lbl, lblScheduledOrderDate, lblMerchant, lblName, lblContact, lblPayment }, false, SkinUtilsUI.Font.FontSize.Paragraph3, false);
                SkinUtilsUI.Font.SetLabelsFont(new[] { value, valueScheduledOrderDate, valueMerchant, valueName, valueContact, valuePayment }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);

                // Id and ParentId hold the hierarchy keys written by FillDataTable; they get no
                // captions because no grid column shows them.
                DataTable itemsTable = new DataTable();
                itemsTable.Columns.Add(new DataColumn("Id", typeof(string)));
                itemsTable.Columns.Add(new DataColumn("ParentId", typeof(string)));
                itemsTable.Columns.Add(new DataColumn("ExternalCode", typeof(string)) { Caption = "Artigo" });
                itemsTable.Columns.Add(new DataColumn("Name", typeof(string)) { Caption = "Descrição" });
                itemsTable.Columns.Add(new DataColumn("Quantity", typeof(decimal)) { Caption = "Qnt" });
                itemsTable.Columns.Add(new DataColumn("TotalPrice", typeof(decimal)) { Caption = "Total" });

                // Both numeric columns use a grouped format with two decimals, so a quantity of 2
                // shows as 2.00.
                List<XDctrGridViewColumn.Settings> cols = new List<XDctrGridViewColumn.Settings>();
                cols.Add(new XDctrGridViewColumn.Settings("ExternalCode", null, null, true, false) { Caption = "Artigo" });
                cols.Add(new XDctrGridViewColumn.Settings("Name", null, null, true, false) { Caption = "Descrição" });
                cols.Add(new XDctrGridViewColumn.Settings("Quantity", null, null, true, false) { Caption = "Qnt", Format = "#,###,###,###,###,###,##0.00" });
                cols.Add(new XDctrGridViewColumn.Settings("TotalPrice", null, null, true, false) { Caption = "Total", Format = "#,###,###,###,###,###,##0.00" });
                // The grid is first given only columns and the Id/ParentId key pair; the data
                // table is attached later, once filled.
                _anotaAiItemGrid = new XDctrGridViewReport(null);
                _anotaAiItemGrid.SetSource(null, null, cols, new Tuple<string, string>("Id", "ParentId"));
                _anotaAiItemGrid.WidthRequest = ViewUtils.scale(330);
                _anotaAiItemGrid.HeightRequest = ViewUtils.scaleHeight(300);
                // ShowAll is rerun whenever visible data changes so newly attached rows are drawn.
                _anotaAiItemGrid.VisibleDataChanged += (_, __) => _anotaAiItemGrid.ShowAll();
                // The handler is attached to this grid only; earlier grids keep their own
                // subscriptions.
                _anotaAiItemGrid.RowDoubleClicked += OnRowDoubleClicked;
                mainVBox.PackStart(_anotaAiItemGrid, true, true, 2);

                Label subTotalLbl = new Label("Subtotal:");
                subTotalLbl.Xalign = 0;
                subTotalLbl.WidthRequest = ViewUtils.scale(110);
                SkinUtilsUI.Font.SetLabelFont(subTotalLbl, true, SkinUtilsUI.Font.FontSize.Paragraph1);
                Label subTotalValue = new Label();
                subTotalValue.Xalign = 1;
                SkinUtilsUI.Font.SetLabelFont(subTotalValue, true, SkinUtilsUI.Font.FontSize.Paragraph1);
                hbox = new HBox();
                hbox.PackStart(subTotalLbl, false, false, 2);
                hbox.PackStart(subTotalValue, true, true, 2);
                mainVBox.PackStart(hbox, false, false, 2);

                Label deliveryFeeLbl = new Label("Taxa de Entrega:");
                deliveryFeeLbl.Xalign = 0;
                deliveryFeeLbl.WidthRequest = ViewUtils.scale(110);
                SkinUtilsUI.Font.SetLabelFont(deliveryFeeLbl, true, SkinUtilsUI.Font.FontSize.Paragraph1);
                Label deliveryFeeValue = new Label();
                deliveryFeeValue.Xalign = 1;
                SkinUtilsUI.Font.SetLabelFont(deliveryFeeValue, true, SkinUtilsUI.Font.FontSize.Paragraph1);
                hbox = new HBox();
                hbox.PackStart(deliveryFeeLbl, false, false, 2);
                hbox.PackStart(deliveryFeeValue, true, true, 2);
                mainVBox.PackStart(hbox, false, false, 2);

                Label totalLbl = new Label("Total:");
                totalLbl.Xalign = 0;
                totalLbl.WidthRequest = ViewUtils.scale(110);
                SkinUtilsUI.Font.SetLabelFont(totalLbl, true, SkinUtilsUI.Font.FontSize.Paragraph1);
                Label totalValue = new Label();
                totalValue.Xalign = 1;
                SkinUtilsUI.Font.SetLabelFont(totalValue, true, SkinUtilsUI.Font.FontSize.H1);
                hbox = new HBox();
                hbox.PackStart(totalLbl, false, false, 2);
                hbox.PackStart(totalValue, true, true, 2);
                mainVBox.PackStart(hbox, false, false, 2);

                // Without Detail all value labels and the grid stay empty while the totals rows
                // still appear.
                if (anotaAiOrder.Detail != null)
                {
                    value.Text = anotaAiOrder.Detail.ShortReference ?? string.Empty;
                    // A scheduled order shows its preformatted delivery date; otherwise
                    // DeliveryDate is shown as year-month-day hours:minutes.
                    if(anotaAiOrder.ScheduleOrder != null)
                    {
                        valueScheduledOrderDate.Text = anotaAiOrder.ScheduleOrder.FormatedDateTimeDelivery;
                    }
                    else
                    {
                        valueScheduledOrderDate.Text = anotaAiOrder.DeliveryDate.ToString("yyyy-MM-dd HH:mm");
                    }
                    valueName.Text = anotaAiOrder.Detail.Customer?.Name ?? string.Empty;
                    valueMerchant.Text = anotaAiOrder.Detail.Merchant?.Name ?? string.Empty;
                    // Only the first payment's type is shown; with no payments the label is empty.
                    string type = anotaAiOrder.Detail.Payments?.FirstOrDefault()?.Type ?? string.Empty;
                    valuePayment.Text =type;
                    if (anotaAiOrder.Detail.Customer != null)
                        valueContact.Text = anotaAiOrder.Detail.Customer.Phone ?? string.Empty;
                                           
                    // FillDataTable numbers rows from 1 under a synthetic root "0", giving the ids
                    // that GetOrderItemFromList parses back.
                    itemsTable.Clear();
                    if (anotaAiOrder.Detail != null)
                        FillDataTable(anotaAiOrder.Detail.Items, itemsTable);
                    
                    // ExpandAll runs after the source is attached so sub-items are visible without
                    // clicking.
                    _anotaAiItemGrid.SetSource(itemsTable);
					_anotaAiItemGrid.ExpandAll();

                    // Amounts use two decimals without grouping, so 1234.5 shows as 1234.50.
                    deliveryFeeValue.Text = anotaAiOrder.Detail.DeliveryFee.ToString("0.00") ?? string.Empty;
                    subTotalValue.Text = anotaAiOrder.Detail.SubTotal.ToString("0.00") ?? string.Empty;
                    totalValue.Text = anotaAiOrder.Detail.Total.ToString("0.00") ?? string.Empty;
                }

                return mainVBox;
            }
            catch (Exception e)
            {
                MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "AnotaAi", e.Message);
                return null;
            }
			
        }
		
		        /// <summary>
		        /// Walks a colon-separated 1-based path such as "2:1" to the matching item: part
		        /// "2" picks list[1], then part "1" picks that item's SubItems[0]. It stops at the
		        /// current item when sub-items are null or empty, or the path ends, and a part
		        /// outside the list throws.
		        /// </summary>
		        private AnotaAiOrderItem GetOrderItemFromList(List<AnotaAiOrderItem> list, string idString, int currentIndex = 0)
        {
            // The path format is the one FillDataTable writes into the Id column.
            string[] idArray = idString.Split(':');
            // Path parts are 1-based, so one is subtracted before indexing.
            int index = int.Parse(idArray[currentIndex]) - 1;
            AnotaAiOrderItem item = list[index];
            // Descends only while sub-items exist and path parts remain; with "3:2" and no
            // sub-items under item 3, item 3 itself is returned.
            if (item.SubItems?.Count > 0 && currentIndex + 1 < idArray.Length)
            {
                currentIndex++;
                item = GetOrderItemFromList(item.SubItems, idString, currentIndex);
            }
            return item;
        }
        
        /// <summary>
        /// Lets the user link an order item to an existing local article when its external id is
        /// empty or unknown, then signals that the order changed.
        /// </summary>
        private void OnRowDoubleClicked(object sender, EventArgs e)
        {
            // Field 0 of the selected row is the Id column, the first one added to the table,
            // holding the hierarchy path.
            string idString = _anotaAiItemGrid.SelectedItem.ItemArray[0].ToString();

            // Get selected orderItem in list
            var orderItem = GetOrderItemFromList(_currentOrder.Detail.Items, idString);

            // The flag becomes true when ExternalId is empty or missing from the global item
            // dictionary, and once true it stays true, so an item can be relinked again after an
            // earlier link.
            orderItem.CanBeFixed = (string.IsNullOrEmpty(orderItem.ExternalId) || !GlobalVars.GlobalDictionaryItems.ContainsKey(orderItem.ExternalId)) || orderItem.CanBeFixed;
            if (!orderItem.CanBeFixed)
                return;

            // The user picks a local article; an empty returned id means the search was cancelled
            // and nothing changes.
            ItemSearchUI ui = new ItemSearchUI(WidgetUtil.GetActiveWindow(), "", false, false);
            string itemExternalId, itemDescription;
            itemExternalId = ui.SelectItem(out itemDescription);
            if (string.IsNullOrEmpty(itemExternalId))
                return;

            // The link is only confirmed after a Yes/No prompt; answering No leaves the item
            // untouched.
            if (MessageDispatcher.Show("O item \"" + orderItem.Name + "\" será temporariamente vinculado ao item \"" + itemDescription + "\" existente no sistema. Para corrigir permanentemente acesse a plataforma " + ExtenderId + " e atribua o ID externo.\n\nDeseja prosseguir com a operação?", "Ajuste",
                MessageButton.YesNo) == MessageResult.No)
                return;

            // Only the in-memory order item changes; OnOrderChanged lets the framework react to
            // the new id.
            orderItem.ExternalId = itemExternalId;
            DeliveryExtenderManager.OnOrderChanged();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Recursively writes each item and its sub-items as rows whose Id is the 1-based path and
        /// whose ParentId is the parent's path. For two items where the second has one sub-item,
        /// rows come out as "1"/"0", "2"/"0", "2:1"/"2".
        /// </summary>
        private void FillDataTable(List<AnotaAiOrderItem> items, DataTable dt, string parentId = null)
        {
            if (items == null || items.Count <= 0)
                return;

            string strParentHierarchy;
            // Top-level items get no prefix and parent "0", which serves as the tree root for the
            // grid.
            if (string.IsNullOrEmpty(parentId))
            {
                strParentHierarchy = "";
                parentId = "0";
            }
            else
            {
                strParentHierarchy = parentId + ":";
            }

            foreach (var orderItem in items)
            {
                // IndexOf gives the item's position in its own list, so numbering restarts at 1
                // under each parent.
                string strDataHierarchy = strParentHierarchy + (items.IndexOf(orderItem) + 1).ToString();
                dt.Rows.Add(strDataHierarchy, parentId, orderItem.ExternalId, orderItem.Name, orderItem.Quantity, orderItem.Total);
                // Recursion happens right after the parent row, so children follow their parent in
                // the table; null or empty sub-item lists end it.
                FillDataTable(orderItem.SubItems, dt, strDataHierarchy);
            }
        }
		

        /// <summary>
        /// Builds the 120-by-120 tile shown for an order in the list, colored by status; errors are
        /// shown and null is returned.
        /// </summary>
        public object GetWidget(IDeliveryOrder iDeliveryOrder)
        {
            try
            {
                AnotaAiOrder anotaAiOrder = iDeliveryOrder as AnotaAiOrder;
                if (anotaAiOrder == null)
                    return null;

                EventBox eventBox = new EventBox();
                // The tile is named after the order id, which ties the widget to its order.
                eventBox.Name = anotaAiOrder.Id;
                eventBox.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                eventBox.BorderWidth = 0;

                Label lblOrderType = new Label();
                lblOrderType.WidthRequest = ViewUtils.scale(120);
                SkinUtilsUI.Font.SetLabelFont(lblOrderType, true, SkinUtilsUI.Font.FontSize.H3);

                Label lblOrderTime = new Label();
                lblOrderTime.WidthRequest = ViewUtils.scale(120);
                SkinUtilsUI.Font.SetLabelFont(lblOrderTime, true, SkinUtilsUI.Font.FontSize.H4);

                Label lblOrderCode = new Label();
                lblOrderCode.WidthRequest = ViewUtils.scale(120);
                SkinUtilsUI.Font.SetLabelFont(lblOrderCode, true, SkinUtilsUI.Font.FontSize.Paragraph2);

                Label lblPayment = new Label();
                lblPayment.WidthRequest = ViewUtils.scale(120);
                SkinUtilsUI.Font.SetLabelFont(lblPayment, true, SkinUtilsUI.Font.FontSize.Paragraph4);

                Label lblDeliveryMode = new Label();
                lblDeliveryMode.WidthRequest = ViewUtils.scale(120);
                SkinUtilsUI.Font.SetLabelFont(lblDeliveryMode, true, SkinUtilsUI.Font.FontSize.Paragraph1);

                VBox vboxLabels = new VBox();
                vboxLabels.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                vboxLabels.PackStart(lblOrderType, true, true, 6);
                vboxLabels.PackStart(lblOrderCode, true, true, 4);
                vboxLabels.PackStart(lblOrderTime, true, true, 4);
                vboxLabels.PackStart(lblDeliveryMode, true, true, 4);
                vboxLabels.PackEnd(lblPayment, true, true, 4);

                Fixed fixedWidget = new Fixed();

                // Timeout uses the overload without a color; Canceled is bright red,
                // CancellationRequested a darker red, and every other status blue.
                switch (anotaAiOrder.Status)
                {
                    case AnotaAiOrderStatus.Timeout:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedWidget, ViewUtils.scale(120), ViewUtils.scaleHeight(120), false);
                        break;

                    case AnotaAiOrderStatus.Canceled:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedWidget, ViewUtils.scale(120), ViewUtils.scaleHeight(120), new Gdk.Color(255, 000, 000), false);
                        break;

                    case AnotaAiOrderStatus.CancellationRequested:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedWidget, ViewUtils.scale(120), ViewUtils.scaleHeight(120), new Gdk.Color(150, 000, 000), false);
                        break;

                    default:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedWidget, ViewUtils.scale(120), ViewUtils.scaleHeight(120), new Gdk.Color(000, 000, 255), false);
                        break;
                }

                fixedWidget.Put(vboxLabels, 0, 0);
                eventBox.Add(fixedWidget);

                lblOrderType.Text = anotaAiOrder.DeliveryType;
                lblOrderCode.Text = anotaAiOrder.Detail?.ShortReference ?? string.Empty;
                // A scheduled time is converted with ToLocalTime before formatting, while
                // OrderDate is formatted as stored.
                if(anotaAiOrder.ScheduleOrder != null)
                {
                    lblOrderTime.Text = anotaAiOrder.ScheduleOrder.Date.ToLocalTime().ToString("HH:mm:ss");
                }
                else
                {
                    lblOrderTime.Text = anotaAiOrder.OrderDate.ToString("HH:mm:ss");
                }

                // The delivery mode label is filled only when Detail and its Type are present.
                if (anotaAiOrder.Detail?.Type != null)
                    lblDeliveryMode.Text = anotaAiOrder.Detail.Type.ToString();

                // The label named lblPayment shows the customer name, not a payment.
                if (anotaAiOrder.Detail?.Customer != null)
                    lblPayment.Text = anotaAiOrder.Detail.Customer.Name;

                return eventBox;
            }
            catch (Exception e)
            {
                MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "AnotaAi", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Accepts an order still waiting for confirmation, provided the manager exists, the
        /// extender has new orders and the order detail carries an Id.
        /// </summary>
        public bool OnAcceptOrder(IDeliveryOrder order, bool autoAccept)
        {
            AnotaAiOrder anotaAiOrder = order as AnotaAiOrder;

            if (anotaAiOrder == null)
                return false;

            // Detail.Id is checked separately from the order Id, which is what Confirmation
            // receives below.
            if (_manager == null || DeliveryExtenderManager.HasNewOrders(ExtenderId) == false || string.IsNullOrEmpty(anotaAiOrder.Detail?.Id))
                return false;

            if (anotaAiOrder == null || anotaAiOrder.Status.Equals(AnotaAiOrderStatus.WaitingConfirmation) == false)
                return false;

            // The delivery screen is opened only for a manual accept of the single pending order
            // whose redirect target is RalnoRa. This check runs before Confirmation, while the
            // order still counts in Orders.
            if (DeliveryExtenderManager.Orders.Count == 1 && _manager.RedirectTo(anotaAiOrder.Id) == DeliveryOrderRedirect.RalnoRa && !autoAccept)
                DeliveryExtenderManager.OnShowDeliveryUI();

            // The result of Confirmation is returned even when it is false, after the UI cleanup
            // below has run.
            var ok = _manager.Confirmation(anotaAiOrder.Id, autoAccept);

            // The info panel is cleared whatever the confirmation result; when no orders remain,
            // the order request UI is hidden with false.
            DeliveryExtenderManager.OnClearUpInfoWidget();
            if (DeliveryExtenderManager.Orders.Count == 0)
                DeliveryExtenderManager.OnShowOrderRequestUI(false);

            return ok;
        }

        /// <summary>
        /// Removes a canceled order from the orders on hold, warning when it had already been
        /// accepted; all other statuses return false.
        /// </summary>
        public bool OnDiscardOrder(IDeliveryOrder order)
        {
            AnotaAiOrder anotaAiOrder = order as AnotaAiOrder;

            if (anotaAiOrder == null)
                return false;

            try
            {
                // Only Canceled passes here, so a Timeout order that CanDiscardOrder allows still
                // returns false.
                if (!anotaAiOrder.Status.Equals(AnotaAiOrderStatus.Canceled))
                    return false;

                if (anotaAiOrder.Status.Equals(AnotaAiOrderStatus.Canceled))
                {
                    // An accepted order must also be canceled by hand in the delivery screen, so
                    // the user is warned before the order is removed.
                    if (DeliveryExtenderManager.GetOrderAccepted(ExtenderId, anotaAiOrder.Id) != null)
                        MessageDispatcher.Show(
                            string.Format("O pedido {0} com o nº {1} já tinha sido aceito.",
                                anotaAiOrder.Detail.Type, anotaAiOrder.Id) + "\nCancele-o manualmente no \"Delivery\".",
                            ExtenderId, MessageButton.OK, MessageImage.Warning);
                }

                // Remove order from orders on hold
                DeliveryExtenderManager.RemoveOrder(anotaAiOrder);
                // Cleared after removal so the panel does not keep showing a discarded order.
                DeliveryExtenderManager.OnClearUpInfoWidget();

                return true;
            }
            catch (Exception e)
            {
                MessageDG.ShowExclamation(WidgetUtil.GetActiveWindow(), "AnotaAi", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks for a reason and sends a cancellation request for a waiting order;
        /// fromExternalDevice is not read.
        /// </summary>
        public bool OnRejectOrder(IDeliveryOrder order, bool fromExternalDevice)
        {
            AnotaAiOrder anotaAiOrder = order as AnotaAiOrder;

            if (anotaAiOrder == null)
                return false;

            try
            {
                // A missing manager, a missing Detail or any status other than WaitingConfirmation
                // ends the call with false before any dialog opens.
                if (_manager == null || anotaAiOrder.Detail == null || anotaAiOrder.Status.Equals(AnotaAiOrderStatus.WaitingConfirmation) == false)
                    return false;

                // Anything other than Accept on the reason dialog aborts without contacting the
                // manager.
                ReasonUI ui = new ReasonUI(Language.Translate(12286),
                    WidgetUtil.GetActiveWindow());
                if (ui.Run() != (int)ResponseType.Accept)
                    return false;

                bool result = false;

                // The reason text typed by the user becomes the Description of the request sent
                // with the order id.
                if (_manager.RequestCancellation(anotaAiOrder.Id, new Reason { Description = ui.ReasonText }))
                {
                    // Marking the order Canceled locally lets CanDiscardOrder and OnDiscardOrder
                    // accept it and turns its tile red.
                    anotaAiOrder.Status = AnotaAiOrderStatus.Canceled;
                    result = true;

                    MessageDG.ShowSuccess(WidgetUtil.GetActiveWindow(), "AnotaAi", "Pedido de cancelamento enviado.");
                }
                else
                {
                    MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "AnotaAi", "Falha ao cancelar o pedido \"" + anotaAiOrder.Id + "\".");
                }

                // The info panel is cleared after both success and failure.
                DeliveryExtenderManager.OnClearUpInfoWidget();

                return result;
            }
            catch (Exception e)
            {
                MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "AnotaAi", e.Message);
                return false;
            }
        }
        #endregion
		
		#region "Events handler"

        /// <summary>
        /// Handles submission requests raised by DeliveryExtenderManager for any extender and
        /// passes only its own orders to the base class.
        /// </summary>
        private void DeliveryExtenderOrderSubmissionRequest(object sender, OrderSubmissionRequesEventArgs e)
        {
			ConfigProvider provider = new ConfigProvider();

            // Reloaded on every request so the current print option reaches the base handler.
            provider.Get(_anotaAiConfig);
		
            // Requests whose ExtenderType differs from ExtenderId are ignored, although the
            // configuration was still reloaded.
            if (ExtenderId == e.DeliveryStatus.ExtenderType)			
				base.DeliveryExtenderOrderSubmissionRequest(e, _anotaAiConfig.PrintScontaInAutoAccept);
        }
		
		#endregion
    }
}
