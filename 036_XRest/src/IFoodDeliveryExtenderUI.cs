/*
 * Connects iFood delivery orders to the GTK delivery screen: it builds each order's tile and
 * detail panel, decides which actions each order state allows, and passes accept and cancellation
 * requests to IFoodManager. The constructor loads this terminal's config and, only when that
 * config is found and active, schedules the new-order sound and subscribes to order submission
 * requests. GetInfoWidget stores the shown order and fills the item grid with hierarchical row ids
 * built by FillDataTable. GetOrderItemFromList parses those ids back when a row is double-clicked,
 * so an item's external code can be remapped. The order's FullCode drives the tile colour and
 * every Can* check, and OnRejectOrder changes it locally after a cancellation request succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static XRest.XDctrGridViewColumn;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.IFood;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.IFood;
using RalnoRa.Entities.IFood;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Settings = XRest.XDctrGridViewColumn.Settings;

namespace XRest
{
    /// <summary>
    /// Delivery extender plugin that shows and handles IFOOD orders
    /// </summary>
    public class IFoodDeliveryExtenderUI : DeliveryExtenderUIBase, IDeliveryExtenderUI
    {
        /// <summary>
        /// Created in the constructor before the config check, so it is set even when the extender
        /// is inactive; Extender exposes it and every accept or reject call goes through it.
        /// </summary>
        private readonly IFoodManager _manager;
        /// <summary>
        /// Replaced on each GetInfoWidget call; OnRowDoubleClicked reads its selected row, so it
        /// always refers to the grid of the most recently built detail panel.
        /// </summary>
        private XDctrGridViewReport _ifoodItemGrid;
        /// <summary>
        /// Set by GetInfoWidget and read by OnRowDoubleClicked to resolve grid row ids back into
        /// this order's item tree; both must refer to the same order for the lookup to match.
        /// </summary>
        private IFoodOrder _currentOrder;
        /// <summary>
        /// SecondaryId is set to the terminal value before any ConfigProvider.Get call fills this
        /// instance, and DeliveryExtenderOrderSubmissionRequest reloads into the same object later.
        /// </summary>
        private IFoodConfig iFoodConfig = new IFoodConfig { SecondaryId = IniFile.Terminal.ToString() };

        /// <summary>
        /// Compared with the extender type on submission events and shown to the user in messages,
        /// so it must match the id the delivery manager uses for iFood orders.
        /// </summary>
        public string ExtenderId => "IFood";

        public IDeliveryExtender Extender => _manager;
        /// <summary>
        /// Returns the same animated image for every order; the order argument is not consulted.
        /// </summary>
        public string AnimationIcon(IDeliveryOrder order)
        {
            return Constant.PathImageControls + "ifood.gif";
        }

        /// <summary>
        /// Lets the host offer discard at all; whether a given order can be discarded is still
        /// decided by CanDiscardOrder.
        /// </summary>
        public bool AllowDiscardOrders => true;

        /// <summary>
        /// The manager is built unconditionally; the early return below skips only the sound and
        /// the event subscription when the config is missing or inactive.
        /// </summary>
        public IFoodDeliveryExtenderUI()
        {
            _manager = new IFoodManager();

            var configProvider = new ConfigProvider();
            if (!configProvider.Get(iFoodConfig) || !iFoodConfig.Active)
                return;

            //Toca som quando chega notificação de pedido novo.
            if (iFoodConfig.BeepOnNewOrder)
                AlertSystem.SchedulePlay(iFoodConfig.CustomSoundInfo);

            // Subscribed once per instance and never removed here; the handler filters by
            // ExtenderId because the event is shared by all extenders.
            DeliveryExtenderManager.OrderSubmissionRequest += DeliveryExtenderOrderSubmissionRequest;
        }

        /// <summary>
        /// Builds the small 120-unit order tile; returns null for non-iFood orders or on any
        /// exception, which is logged.
        /// </summary>
        public object GetWidget(IDeliveryOrder iDeliveryOrder)
        {
            try
            {
                // A failed cast gives null instead of throwing, so orders from other extenders
                // simply produce no tile.
                var order = iDeliveryOrder as IFoodOrder;

                if (order == null)
                    return null;

                // The widget name is the order id, which lets a tile be matched back to its order.
                var eventBox = new EventBox { Name = order.Id };
                eventBox.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));

                eventBox.BorderWidth = 0;

                var lbDeliveryType = new Label { WidthRequest = ViewUtils.scale(120) };
                SkinUtilsUI.Font.SetLabelFont(lbDeliveryType, true, SkinUtilsUI.Font.FontSize.H3);

                var lbTime = new Label { WidthRequest = ViewUtils.scale(120) };
                SkinUtilsUI.Font.SetLabelFont(lbTime, true, SkinUtilsUI.Font.FontSize.H4);

                var lbReference = new Label { WidthRequest = ViewUtils.scale(120) };
                SkinUtilsUI.Font.SetLabelFont(lbReference, true, SkinUtilsUI.Font.FontSize.Paragraph2);

                var lbCustomer = new Label { WidthRequest = ViewUtils.scale(120) };
                SkinUtilsUI.Font.SetLabelFont(lbCustomer, true, SkinUtilsUI.Font.FontSize.Paragraph4);

                var lbLocation = new Label { WidthRequest = ViewUtils.scale(120) };
                SkinUtilsUI.Font.SetLabelFont(lbLocation, true, SkinUtilsUI.Font.FontSize.Paragraph1);

                var vbox = new VBox();
                vbox.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                // Packing order sets the top-to-bottom layout: type, reference, time, location,
                // with the customer name packed from the bottom.
                vbox.PackStart(lbDeliveryType, true, true, 6);
                vbox.PackStart(lbReference, true, true, 4);
                vbox.PackStart(lbTime, true, true, 4);
                vbox.PackStart(lbLocation, true, true, 4);
                vbox.PackEnd(lbCustomer, true, true, 4);

                var fixedContainer = new Fixed();
                // Background colour shows the order state: PLACED uses the skin default,
                // CANCELLATION_REQUESTED is bright red (255,0,0), CANCELLATION_ACCEPTING darker
                // red (150,0,0), and every other state blue.
                switch (order.FullCode)
                {
                    case IFoodOrderFullCode.PLACED:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedContainer, ViewUtils.scale(120), ViewUtils.scaleHeight(120), false);
                        break;
                    case IFoodOrderFullCode.CANCELLATION_REQUESTED:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedContainer, ViewUtils.scale(120), ViewUtils.scaleHeight(120), new Gdk.Color(255, 0, 0), false);
                        break;
                    case IFoodOrderFullCode.CANCELLATION_ACCEPTING:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedContainer, ViewUtils.scale(120), ViewUtils.scaleHeight(120), new Gdk.Color(150, 0, 0), false);
                        break;
                    default:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedContainer, ViewUtils.scale(120), ViewUtils.scaleHeight(120), new Gdk.Color(0, 0, 255), false);
                        break;
                }

                fixedContainer.Put(vbox, 0, 0);

                eventBox.Add(fixedContainer);

                // Texts are set after the widgets are packed; missing Detail fields leave the
                // label empty through the null-conditional reads.
                lbDeliveryType.Text = $@"{order.DeliveryType}";
                lbReference.Text = $@"{order.Detail?.Reference}";
                // Shows only the time of day; orders from different days are not distinguished on
                // the tile.
                lbTime.Text = order.CreatedAt.ToString("HH:mm:ss");
                if (order.Detail?.Type != null)
                    lbLocation.Text = order.Detail.Type;
                if (order.Detail?.Customer != null)
                    lbCustomer.Text = order.Detail.Customer.Name;

                return eventBox;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the detail panel with label rows, the item grid and the totals, and records the
        /// order in _currentOrder for the double-click handler; returns null for non-iFood orders
        /// or after a logged exception.
        /// </summary>
        public object GetInfoWidget(IDeliveryOrder deliveryOrder)
        {
            try
            {
                var order = deliveryOrder as IFoodOrder;

                if (order == null)
                    return null;

                // Stored before any widget is built, so even if building fails later the handler
                // still points at this order.
                _currentOrder = order;

                var vbox = new VBox();
                var hbox = new HBox();

                // Each row is a fixed 80-unit caption and a 200-unit value label in its own HBox;
                // the hbox variable is reused and reassigned for every row.
                var lbReference1 = new Label("Pedido:");
                lbReference1.Xalign = 0;
                lbReference1.WidthRequest = ViewUtils.scale(80);
                var lbReference2 = new Label();
                lbReference2.Xalign = 0;
                lbReference2.WidthRequest = ViewUtils.scale(200);
                hbox.PackStart(lbReference1, false, false, 2);
                hbox.PackStart(lbReference2, false, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                var lbDate1 = new Label("Data prevista de entrega:");
                lbDate1.Xalign = 0;
                lbDate1.WidthRequest = ViewUtils.scale(80);
                lbDate1.Wrap = true;
                var lbDate2 = new Label();
                lbDate2.Xalign = 0;
                lbDate2.WidthRequest = ViewUtils.scale(200);
                hbox = new HBox();
                hbox.PackStart(lbDate1, false, false, 2);
                hbox.PackStart(lbDate2, false, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                var lbMerchant1 = new Label("Restaurante:");
                lbMerchant1.Xalign = 0;
                lbMerchant1.WidthRequest = ViewUtils.scale(80);
                var lbMerchant2 = new Label();
                lbMerchant2.Xalign = 0;
                lbMerchant2.WidthRequest = ViewUtils.scale(200);
                hbox = new HBox();
                hbox.PackStart(lbMerchant1, false, false, 2);
                hbox.PackStart(lbMerchant2, false, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                var lbNome1 = new Label("Nome:");
                lbNome1.Xalign = 0;
                lbNome1.WidthRequest = ViewUtils.scale(80);
                var lbNome2 = new Label();
                lbNome2.Xalign = 0;
                lbNome2.WidthRequest = ViewUtils.scale(200);
                hbox = new HBox();
                hbox.PackStart(lbNome1, false, false, 2);
                hbox.PackStart(lbNome2, false, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                // Taxpayer, email and address-reference rows are added only when the value is
                // non-blank, so the panel height varies from order to order.
                if (!string.IsNullOrWhiteSpace(order.Detail?.Customer?.TaxPayerIdentificationNumber))
                {
                    var lbTaxpayer1 = new Label("Contribuinte:");
                    lbTaxpayer1.Xalign = 0;
                    lbTaxpayer1.WidthRequest = ViewUtils.scale(80);
                    var lbTaxpayer2 = new Label();
                    lbTaxpayer2.Xalign = 0;
                    lbTaxpayer2.WidthRequest = ViewUtils.scale(200);
                    hbox = new HBox();
                    hbox.PackStart(lbTaxpayer1, false, false, 2);
                    hbox.PackStart(lbTaxpayer2, false, true, 2);

                    vbox.PackStart(hbox, false, false, 2);

                    SkinUtilsUI.Font.SetLabelFont(lbTaxpayer1, false, SkinUtilsUI.Font.FontSize.Paragraph3);
                    SkinUtilsUI.Font.SetLabelFont(lbTaxpayer2, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                    lbTaxpayer2.Text = order.Detail.Customer.TaxPayerIdentificationNumber;
                }

                if (!string.IsNullOrWhiteSpace(order.Detail?.Customer?.Email))
                {
                    var lbEmail1 = new Label("Email:");
                    lbEmail1.Xalign = 0;
                    lbEmail1.WidthRequest = ViewUtils.scale(80);
                    var lbEmail2 = new Label();
                    lbEmail2.Xalign = 0;
                    lbEmail2.WidthRequest = ViewUtils.scale(200);
                    hbox = new HBox();
                    hbox.PackStart(lbEmail1, false, false, 2);
                    hbox.PackStart(lbEmail2, false, true, 2);

                    vbox.PackStart(hbox, false, false, 2);

                    SkinUtilsUI.Font.SetLabelFont(lbEmail1, false, SkinUtilsUI.Font.FontSize.Paragraph3);
                    SkinUtilsUI.Font.SetLabelFont(lbEmail2, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                    lbEmail2.Text = order.Detail.Customer.Email;
                }

                var lbPhone1 = new Label("Contacto:");
                lbPhone1.Xalign = 0;
                lbPhone1.WidthRequest = ViewUtils.scale(80);
                var lbPhone2 = new Label();
                lbPhone2.Xalign = 0;
                lbPhone2.WidthRequest = ViewUtils.scale(200);
                hbox = new HBox();
                hbox.PackStart(lbPhone1, false, false, 2);
                hbox.PackStart(lbPhone2, false, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                var lbadress1 = new Label("Morada:");
                lbadress1.Xalign = 0;
                lbadress1.WidthRequest = ViewUtils.scale(80);
                var lbadress2 = new Label();
                lbadress2.Xalign = 0;
                lbadress2.Wrap = true;
                lbadress2.WidthRequest = ViewUtils.scale(200);
                hbox = new HBox();
                hbox.PackStart(lbadress1, false, false, 2);
                hbox.PackStart(lbadress2, false, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                var lbPayment1 = new Label("Pagamento:");
                lbPayment1.Xalign = 0;
                lbPayment1.WidthRequest = ViewUtils.scale(80);
                var lbPayment2 = new Label();
                lbPayment2.Xalign = 0;
                lbPayment2.WidthRequest = ViewUtils.scale(200);
                hbox = new HBox();
                hbox.PackStart(lbPayment1, false, false, 2);
                hbox.PackStart(lbPayment2, false, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                if (!string.IsNullOrWhiteSpace(order.Detail?.DeliveryAddress?.Reference))
                {
                    var lbRefAddress1 = new Label("Ponto Referência:");
                    lbRefAddress1.Xalign = 0;
                    lbRefAddress1.WidthRequest = ViewUtils.scale(80);
                    var lbRefAddress2 = new Label();
                    lbRefAddress2.Xalign = 0;
                    lbRefAddress2.Wrap = true;
                    lbRefAddress2.WidthRequest = ViewUtils.scale(200);
                    hbox = new HBox();
                    hbox.PackStart(lbRefAddress1, false, false, 2);
                    hbox.PackStart(lbRefAddress2, false, true, 2);

                    vbox.PackStart(hbox, false, false, 2);

                    SkinUtilsUI.Font.SetLabelFont(lbRefAddress1, false, SkinUtilsUI.Font.FontSize.Paragraph3);
                    SkinUtilsUI.Font.SetLabelFont(lbRefAddress2, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                    lbRefAddress2.Text = order.Detail.DeliveryAddress.Reference;
                }

                // Fonts for the always-present rows are applied in one batch here; the optional
                // rows set theirs inside their own blocks.
                SkinUtilsUI.Font.SetLabelsFont(new[] { lbReference1, lbDate1, lbMerchant1, lbNome1, lbPhone1, lbadress1, lbPayment1
                }, false, SkinUtilsUI.Font.FontSize.Paragraph3);
                SkinUtilsUI.Font.SetLabelsFont(new[] { lbReference2, lbDate2, lbMerchant2, lbNome2, lbPhone2, lbadress2, lbPayment2
                }, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                // Id and ParentId hold the hierarchical keys from FillDataTable; they have no
                // Settings entry below, so only the four captioned columns are formatted for
                // display.
                var dt = new DataTable();

                dt.Columns.Add(new DataColumn("Id", typeof(string)));
                dt.Columns.Add(new DataColumn("ParentId", typeof(string)));
                dt.Columns.Add(new DataColumn("ExternalCode", typeof(string)) { Caption = "Artigo" });
                dt.Columns.Add(new DataColumn("Name", typeof(string)) { Caption = "Descrição" });
                dt.Columns.Add(new DataColumn("Quantity", typeof(decimal)) { Caption = "Qnt" });
                dt.Columns.Add(new DataColumn("TotalPrice", typeof(decimal)) { Caption = "Total" });

                var list = new List<Settings>();
                list.Add(new Settings("ExternalCode") { Caption = "Artigo" });
                list.Add(new Settings("Name") { Caption = "Descrição" });
                // Formats quantity with thousands grouping and two decimals, e.g. 1234.5 shows as
                // 1,234.50.
                list.Add(new Settings("Quantity") { Caption = "Qnt", Format = "#,###,###,###,###,###,##0.00" });
                list.Add(new Settings("TotalPrice") { Caption = "Total", Format = "#,###,###,###,###,###,##0.00" });

                _ifoodItemGrid = new XDctrGridViewReport(null);
                // Set up with no data first; the Id/ParentId tuple tells the grid how rows relate,
                // and the real table is supplied by the later SetSource(dt) call.
                _ifoodItemGrid.SetSource(null, null, list, new Tuple<string, string>("Id", "ParentId"));

                _ifoodItemGrid.WidthRequest = ViewUtils.scale(330);
                _ifoodItemGrid.HeightRequest = ViewUtils.scaleHeight(300);

                // Calls ShowAll whenever the visible data changes, so newly shown rows get
                // displayed.
                _ifoodItemGrid.VisibleDataChanged += (a, b) =>
                {
                    _ifoodItemGrid.ShowAll();
                };
                // Double-clicking an item row opens the item remapping flow in OnRowDoubleClicked.
                _ifoodItemGrid.RowDoubleClicked += OnRowDoubleClicked;

                vbox.PackStart(_ifoodItemGrid, true, true, 2);

                var lbSubTotal = new Label("Subtotal:");
                lbSubTotal.Xalign = 0;
                lbSubTotal.WidthRequest = ViewUtils.scale(110);
                SkinUtilsUI.Font.SetLabelFont(lbSubTotal, true, SkinUtilsUI.Font.FontSize.Paragraph1);

                var lbSubTotal2 = new Label
                {
                    Xalign = 1
                };
                SkinUtilsUI.Font.SetLabelFont(lbSubTotal2, true, SkinUtilsUI.Font.FontSize.Paragraph1);

                hbox = new HBox();
                hbox.PackStart(lbSubTotal, false, false, 2);
                hbox.PackStart(lbSubTotal2, true, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                var lbCusto = new Label("Taxa de Entrega:");
                lbCusto.Xalign = 0;
                lbCusto.WidthRequest = ViewUtils.scale(110);
                SkinUtilsUI.Font.SetLabelFont(lbCusto, true, SkinUtilsUI.Font.FontSize.Paragraph1);

                var lbCusto2 = new Label
                {
                    Xalign = 1
                };
                SkinUtilsUI.Font.SetLabelFont(lbCusto2, true, SkinUtilsUI.Font.FontSize.Paragraph1);

                hbox = new HBox();
                hbox.PackStart(lbCusto, false, false, 2);
                hbox.PackStart(lbCusto2, true, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                var lbTotal = new Label("Total:");
                lbTotal.Xalign = 0;
                lbTotal.WidthRequest = ViewUtils.scale(110);
                SkinUtilsUI.Font.SetLabelFont(lbTotal, true, SkinUtilsUI.Font.FontSize.Paragraph1);

                var lbTotalPrice = new Label
                {
                    Xalign = 1
                };
                SkinUtilsUI.Font.SetLabelFont(lbTotalPrice, true, SkinUtilsUI.Font.FontSize.H1);

                hbox = new HBox();
                hbox.PackStart(lbTotal, false, false, 2);
                hbox.PackStart(lbTotalPrice, true, true, 2);

                vbox.PackStart(hbox, false, false, 2);

                // Without Detail every value label stays empty and the grid keeps no rows.
                if (order.Detail != null)
                {
                    lbReference2.Text = order.Detail.Reference.ToString();
                    lbDate2.Text = order.Detail.DeliveryDateTime.ToString("yyyy-MM-dd HH:mm");
                    // Merchant and Customer are read without null checks here; if either is null
                    // the exception goes to the catch below, which logs it and returns null for
                    // the whole panel.
                    lbMerchant2.Text = order.Detail.Merchant.Name;
                    lbNome2.Text = order.Detail.Customer.Name ?? string.Empty;
                    lbPhone2.Text = order.Detail.Customer.Phone ?? string.Empty;
                    lbadress2.Text = order.Detail.DeliveryAddress?.FormattedAddress ?? string.Empty;
                    // Delivery cost combines both fees, e.g. DeliveryFee 5.00 plus AdditionalFee
                    // 1.50 shows as 6.50.
                    var taxa = order.Detail.DeliveryFee + order.Detail.AdditionalFee;
                    // Stays null when there are no payments, so the label falls back to an empty
                    // string.
                    string payments = null;
                    if (order.Detail.Payments != null)
                        foreach (var payment in order.Detail.Payments)
                            payments += payment.ExternalCode + " " + payment.Type + " " + payment.Issuer;
                    lbPayment2.Text = payments ?? string.Empty;

                    // Cleared before filling so the table holds only this order's items.
                    dt.Clear();
                    if (order.Detail != null)
                        FillDataTable(order.Detail.Items, dt);

                    _ifoodItemGrid.SetSource(dt);
                    // Expands every level so sub-items are visible without user action.
                    _ifoodItemGrid.ExpandAll();

                    lbCusto2.Text = taxa.ToString("0.00") ?? string.Empty;
                    lbSubTotal2.Text = order.Detail.SubTotal.ToString("0.00") ?? string.Empty;
                    lbTotalPrice.Text = order.Detail.TotalPrice.ToString("0.00") ?? string.Empty;
                }

                // Packed at the end, so the separator sits below all rows regardless of which
                // optional rows were added.
                vbox.PackEnd(new HSeparator());

                return vbox;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Resolves a grid row id such as "2:1" into the item it came from: each colon-separated
        /// part is a 1-based position, so "2:1" takes list[1] and then the first entry of its
        /// SubItems. Recursion stops when an item has no sub-items or no parts remain; a part that
        /// is not a number or is out of range throws.
        /// </summary>
        private IFoodOrderItem GetOrderItemFromList(List<IFoodOrderItem> list, string idString, int currentIndex = 0)
        {
            var ids = idString.Split(':');
            // Ids are 1-based because FillDataTable adds 1 to each index, so 1 is subtracted here.
            var currentId = int.Parse(ids[currentIndex]) - 1;

            var item = list[currentId];

            if (item.SubItems?.Count > 0 && currentIndex + 1 < ids.Length)
            {
                currentIndex++;
                item = GetOrderItemFromList(item.SubItems, idString, currentIndex);
            }

            return item;
        }

        /// <summary>
        /// Lets the user link an order item to a local item for this order only, by replacing its
        /// ExternalCode in memory.
        /// </summary>
        private void OnRowDoubleClicked(object sender, EventArgs e)
        {
            // Column 0 of the row is the Id column holding the hierarchical key built by
            // FillDataTable.
            var idString = _ifoodItemGrid.SelectedItem.ItemArray[0].ToString();
            var currentItem = GetOrderItemFromList(_currentOrder.Detail.Items, idString);

            // An item becomes fixable when it has no external code or the code is not in
            // GlobalDictionaryItems; once true it stays true, so an item already remapped to a
            // known code can be remapped again.
            currentItem.CanBeFixed = string.IsNullOrEmpty(currentItem.ExternalCode)
                || !GlobalVars.GlobalDictionaryItems.ContainsKey(currentItem.ExternalCode)
                || currentItem.CanBeFixed;

            if (!currentItem.CanBeFixed)
                return;

            // Opens the item search dialog; an empty returned code means the user chose nothing
            // and the handler stops.
            var itemSearch = new ItemSearchUI(WidgetUtil.GetActiveWindow(), string.Empty, false, false);
            var newItemCode = itemSearch.SelectItem(out var itemDescription);

            if (string.IsNullOrEmpty(newItemCode))
                return;

            // Asks for confirmation; answering No leaves the item unchanged.
            if (MessageDispatcher.Show(
                $"O item \"{currentItem.Name}\" será temporariamente vinculado ao item \"{itemDescription}\" existente no sistema. " +
                $"Para corrigir permanentemente acesse a plataforma {ExtenderId} e atribua o ID externo.\n\n" +
                $"Deseja prosseguir com a operação?", "Ajuste", MessageButton.YesNo) == MessageResult.No)
                return;

            currentItem.ExternalCode = newItemCode;

            // Notifies the delivery manager that the order changed after the external code was
            // replaced.
            DeliveryExtenderManager.OnOrderChanged();
        }

        /// <summary>
        /// Check if plugin can be loaded, depending on certain conditions
        /// </summary>
        public bool CanBeLoaded()
        {
            //Apenas funcionará no Brasil
            IFoodConfig iFoodConfig = new IFoodConfig { SecondaryId = IniFile.Terminal.ToString() };
            // Uses a fresh config instance rather than the field, so this check does not depend on
            // how the constructor went.
            ConfigProvider configProvider = new ConfigProvider();
            configProvider.Get(iFoodConfig);
            if (!iFoodConfig.Active)
                return false;

            // Even an active config is not enough; the client country code must also be 55.
            return SolroMex.ClientCountryCode == 55;
        }

        /// <summary>
        /// The message is set before the state test, so it is returned even when acceptance is
        /// allowed; callers should read it only when the result is false.
        /// </summary>
        public bool CanAcceptOrder(IDeliveryOrder order, out string message)
        {
            if (!(order is IFoodOrder iFOODOrder))
            {
                message = string.Empty;
                return false;
            }

            // Orders with no code are refused before the state check, with their own message.
            if (string.IsNullOrEmpty(iFOODOrder.Code))
            {
                message = "Código de encomenda vazio.";
                return false;
            }

            message = "Não é possível aceitar um pedido que não está em espera";
            // Only orders waiting in PLACED or ORDER_TO_BE_POSTPONED can be accepted.
            return iFOODOrder.FullCode.Equals(IFoodOrderFullCode.PLACED)
                || iFOODOrder.FullCode.Equals(IFoodOrderFullCode.ORDER_TO_BE_POSTPONED);
        }

        /// <summary>
        /// Confirms an order through the manager and then tidies the delivery UI; returns false
        /// without calling the manager when any precondition fails.
        /// </summary>
        public bool OnAcceptOrder(IDeliveryOrder order, bool autoAccept)
        {
            var iFOODOrder = order as IFoodOrder;
            if (iFOODOrder == null)
                return false;

            // Refuses when no iFood orders are pending in the delivery manager or when the order
            // has no reference.
            if (_manager == null ||
                !DeliveryExtenderManager.HasNewOrders("IFood") ||
                string.IsNullOrEmpty(iFOODOrder.Detail?.Reference))
                return false;

            if (iFOODOrder == null || (!iFOODOrder.FullCode.Equals(IFoodOrderFullCode.PLACED) && !iFOODOrder.FullCode.Equals(IFoodOrderFullCode.ORDER_TO_BE_POSTPONED)))
                return false;

            // When this is the only pending order, the manager's redirect rule for it is
            // EVERY_ORDER, and the accept was manual, the delivery screen is opened first.
            if (DeliveryExtenderManager.Orders.Count == 1 && _manager.RedirectTo(iFOODOrder.Id) == DeliveryOrderRedirect.EVERY_ORDER && autoAccept==false)
                DeliveryExtenderManager.OnShowDeliveryUI();

            // The confirmation is keyed by CorrelationId, not by Id; the autoAccept flag is passed
            // on to the manager.
            var accepted = _manager.Confirmation(iFOODOrder.CorrelationId, autoAccept);

            // The info panel is cleared whether or not the confirmation succeeded.
            DeliveryExtenderManager.OnClearUpInfoWidget();
            // Orders is read again after confirmation; when it is empty the order request view is
            // told to hide with false.
            if (DeliveryExtenderManager.Orders.Count == 0)
            {
                DeliveryExtenderManager.OnShowOrderRequestUI(false);
            }
            return accepted;
        }

        /// <summary>
        /// Discard is allowed in four states: cancellation requested, to be postponed, rejected or
        /// delivered.
        /// </summary>
        public bool CanDiscardOrder(IDeliveryOrder order, out string message)
        {
            if (!(order is IFoodOrder iFoodOrder))
            {
                message = string.Empty;
                return false;
            }

            // The message includes the current state, e.g. "...no estado PLACED".
            message = "Não é possível descartar um pedido que esteja no estado " + iFoodOrder.FullCode;

            return iFoodOrder.FullCode.Equals(IFoodOrderFullCode.CANCELLATION_REQUESTED)
                || iFoodOrder.FullCode.Equals(IFoodOrderFullCode.ORDER_TO_BE_POSTPONED)
                || iFoodOrder.FullCode.Equals(IFoodOrderFullCode.ORDER_REJECTED)
                || iFoodOrder.FullCode.Equals(IFoodOrderFullCode.ORDER_DELIVERED);
        }

        /// <summary>
        /// Removes an order from the local list without calling the manager; returns false when the
        /// order may not be discarded or an exception occurs.
        /// </summary>
        public bool OnDiscardOrder(IDeliveryOrder order)
        {
            var iFoodOrder = order as IFoodOrder;
            if (iFoodOrder == null)
                return false;

            try
            {
                // A cancellation-requested order is always discardable here; any other order needs
                // a Detail with a reference and must not be PLACED, i.e. it must already have been
                // accepted.
                if (!iFoodOrder.FullCode.Equals(IFoodOrderFullCode.CANCELLATION_REQUESTED)
                    && (iFoodOrder.Detail == null || string.IsNullOrEmpty(iFoodOrder.Detail.Reference)
                    || iFoodOrder.FullCode.Equals(IFoodOrderFullCode.PLACED))) //Só pode descartar se estiver aceite
                    return false;

                //Conflitos
                if (iFoodOrder.FullCode.Equals(IFoodOrderFullCode.CANCELLATION_REQUESTED)
                    && DeliveryExtenderManager.GetOrderAccepted(ExtenderId, iFoodOrder.Id) != null)
                    MessageDispatcher.Show(
                        $"O pedido {iFoodOrder.Detail.OrderType} com o nº {iFoodOrder.Detail.Reference} já tinha sido aceite.\nTerá de o cancelar manualmente no \"Delivery\".",
                        ExtenderId,
                        MessageButton.OK, MessageImage.Notice);

                // Removal happens before the info panel is cleared, so the cleared panel no longer
                // refers to this order.
                DeliveryExtenderManager.RemoveOrder(iFoodOrder);
                DeliveryExtenderManager.OnClearUpInfoWidget();

                return true;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }


        /// <summary>
        /// Rejection is allowed only while the order waits in PLACED.
        /// </summary>
        public bool CanRejectOrder(IDeliveryOrder order, out string message)
        {
            if (!(order is IFoodOrder iFoodOrder))
            {
                message = string.Empty;
                return false;
            }

            message = "Não é possível rejeitar um pedido que não está em espera.";

            return iFoodOrder.FullCode.Equals(IFoodOrderFullCode.PLACED);
        }

        /// <summary>
        /// Asks the user for a cancellation reason, sends a cancellation request to the manager and
        /// reports the outcome; fromExternalDevice is not used here.
        /// </summary>
        public bool OnRejectOrder(IDeliveryOrder order, bool fromExternalDevice)
        {
            var iFoodOrder = order as IFoodOrder;
            if (iFoodOrder == null)
                return false;

            try
            {
                if (_manager == null || iFoodOrder.Detail == null
                    || string.IsNullOrEmpty(iFoodOrder.Detail.Reference)
                    || !iFoodOrder.FullCode.Equals(IFoodOrderFullCode.PLACED)) //Só pode rejeitar se estiver à espera
                    return false;

                // The dialog lists the iFood cancellation codes, each needing a description, and
                // returns the user's choice through the out parameter.
                new ReasonSelectionUI(WidgetUtil.GetActiveWindow(), Language.Translate(12286),
                    IFoodCancellation.GetCancellationCodes().Select(x => new Reason()
                    {
                        Id = x.Key,
                        Motive = x.Value,
                        MandatoryDescription = true
                    }).ToList(), out Reason reason, 600, 500);

                // A null reason means the dialog closed without a choice, so nothing is sent.
                if (reason == null)
                    return false;

                bool result = false;
                // On success the order is marked CANCELLATION_REQUESTED locally, which turns its
                // tile red and makes CanDiscardOrder allow removing it.
                if (_manager.RequestCancellation(iFoodOrder.CorrelationId, reason))
                {
                    iFoodOrder.Code = "CRQ";
                    iFoodOrder.FullCode = IFoodOrderFullCode.CANCELLATION_REQUESTED;
                    result = true;
                    MessageDG.ShowSuccess(WidgetUtil.GetActiveWindow(), "IFOOD", "Pedido de cancelamento enviado.");
                }
                else
                {
                    MessageDG.ShowError(
                        WidgetUtil.GetActiveWindow(),
                        "IFOOD",
                        $"Falha ao cancelar o pedido \"{iFoodOrder.Detail.Reference}\"."
                    );
                }

                // The info panel is cleared after both success and failure.
                DeliveryExtenderManager.OnClearUpInfoWidget();

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are both logged and shown to the user, and the method reports
                // failure.
                Log.Write(ex);

                MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "IFOOD", ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Returns null for non-iFood orders or when Detail or Customer is missing.
        /// </summary>
        public string GetClientOrderPhone(IDeliveryOrder order)
        {
            if (order is IFoodOrder iFOODOrder)
                return iFOODOrder.Detail?.Customer?.Phone;

            return null;
        }


        /// <summary>
        /// Appends the item tree to the table depth-first, giving each row an id of its ancestors'
        /// positions joined by colons. Top-level rows get ids "1", "2", ... with parent "0"; the
        /// first sub-item of item 2 gets id "2:1" with parent "2". A null or empty list adds
        /// nothing and ends the recursion.
        /// </summary>
        private void FillDataTable(IList<IFoodOrderItem> list, DataTable dt, string parentId = null)
        {
            if (list == null || list.Count <= 0)
                return;

            string incrementalIdentifier;
            if (string.IsNullOrEmpty(parentId))
            {
                incrementalIdentifier = string.Empty;
                // "0" marks top-level rows as having no parent row.
                parentId = "0";
            }
            else
                incrementalIdentifier = parentId + ":";

            foreach (var item in list)
            {
                // Positions are taken from IndexOf and made 1-based; GetOrderItemFromList undoes
                // this when parsing.
                var id = incrementalIdentifier + (list.IndexOf(item) + 1);
                dt.Rows.Add(
                    id,
                    parentId,
                    item.ExternalCode,
                    item.Name,
                    item.Quantity,
                    item.TotalPrice); ;

                // Recurses with this row's id as parent, so sub-items follow their parent row
                // directly in the table.
                FillDataTable(item.SubItems, dt, id);
            }
        }


        /// <summary>
        /// Keeps reopening the reason dialog until a non-empty text is accepted; cancelling the
        /// dialog just shows it again.
        /// </summary>
        private string CancelOrder(IFoodOrder order)
        {
            string reason;
            do
            {
                reason = string.Empty;
                var occurrence = new ReasonUI(Language.Translate(12286), WidgetUtil.GetActiveWindow());
                if (occurrence.Run() == (int)ResponseType.Accept)
                {
                    reason = occurrence.ReasonText;
                }

            } while (string.IsNullOrEmpty(reason));

            return reason;
        }

        #region DeliveryExtenderManager

        /// <summary>
        /// Reloads config on every event so the current PrintScontaInAutoAccept value is passed on,
        /// and only handles submissions whose extender type is this extender's id.
        /// </summary>
        private void DeliveryExtenderOrderSubmissionRequest(object sender, OrderSubmissionRequesEventArgs e)
        {
            ConfigProvider configProvider = new ConfigProvider();
            configProvider.Get(iFoodConfig);
            if (ExtenderId == e.DeliveryStatus.ExtenderType)
                base.DeliveryExtenderOrderSubmissionRequest(e, iFoodConfig.PrintScontaInAutoAccept);
        }

        #endregion DeliveryExtenderManager

        /// <summary>
        /// Shows the same cancellation-code selection as OnRejectOrder and returns the chosen
        /// reason, or null when nothing was chosen.
        /// </summary>
        public override Reason GetReasonCancellation(DeliveryStatusBE dstatus)
        {
            var reasons = IFoodCancellation.GetCancellationCodes().Select(x => new Reason()
            {
                Id = x.Key,
                Motive = x.Value,
                MandatoryDescription = true
            }).ToList();

            new ReasonSelectionUI(WidgetUtil.GetActiveWindow(), Language.Translate(12286), reasons , out Reason reason, 600, 500);

            return reason;
        }

    }
}
