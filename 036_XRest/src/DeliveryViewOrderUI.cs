/*
 * Shows a modal, borderless dialog with a read-only summary of a list of delivery orders and a
 * button that reprints their kitchen orders. The constructor stores the list and calls MyBuild,
 * which lays out a 550x600 window and calls AddOrders to fill a vertically scrolling column with
 * one framed block per order. AddOrders reloads each order, looks up its address and items, and
 * builds frames for order, customer, delivery, optional platform, financial and item data. The
 * discount section branches on the order's ExtenderType: two fixed values get a breakdown read
 * from a stored JSON order log, and any other value gets a single discount line. The reprint
 * handler walks the same list in order and stops at the first order that has no document body.
 */
using Gtk;
using FontDescription = Pango.FontDescription;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using OpenDeliveryDiscountType = RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryDiscountType;

namespace XRest
{
    /// <summary>
    /// Modal dialog built entirely in code; every widget is created once during construction, and
    /// nothing refreshes the content afterwards.
    /// </summary>
    public class DeliveryViewOrderUI : Gtk.Dialog
    {
        private Fixed fixedBack;
        private VBox vboxMain;
        /// <summary>
        /// Orders to show and reprint, set once by the constructor; list order is both the display
        /// order of the blocks and the reprint order.
        /// </summary>
        private List<DeliveryStatusBE> ListDelivery;

        public DataGridList<DeliveryRegionBE> gridRegion;

        /// <summary>
        /// ListDelivery must be assigned before MyBuild runs, because MyBuild calls AddOrders,
        /// which iterates it to create the order blocks.
        /// </summary>
        public DeliveryViewOrderUI(List<DeliveryStatusBE> list, string title, Window parent, DialogFlags flags, params object[] button_data) : base(title, parent, flags, button_data)
        {
            ListDelivery = list;
            MyBuild(parent);
        }

        protected virtual void MyBuild(Gtk.Window parent)
        {
            // The 550x600 size is repeated in the background call and in vboxMain's size request
            // below; changing one without the others leaves them out of step.
            this.WidthRequest = 550;
            this.HeightRequest = 600;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.TransientFor = parent;
            // With no decorations there is no title bar close button, so the cancel button is the
            // visible way to close the dialog.
            this.Decorated = false;
            this.Modal = true;

            fixedBack = new Fixed();
            // The background is painted onto the Fixed container at the same 550x600 area the
            // dialog requests.
            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fixedBack, 550, 600);

            vboxMain = new VBox();
            vboxMain.Spacing = 6;
            // The 15-pixel border is taken from inside the 550x600 request, leaving about 520
            // pixels of width for the content.
            vboxMain.BorderWidth = 15;
            vboxMain.SetSizeRequest(550, 600);

            VBox vboxLeft = new VBox();
            VBox vboxOrders = new VBox();
            //Criar um scrolled window dentro do vboxLeft para os pedidos

            Label lblNewOrderTransfer = new Label($"Delivery {Language.Translate(35461)}");
            lblNewOrderTransfer.SetAlignment(0.5F, 0.5F);
            lblNewOrderTransfer.HeightRequest = 40;
            lblNewOrderTransfer.ModifyFont(FontDescription.FromString("Calibre bold 12"));
            lblNewOrderTransfer.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));

            // Horizontal scrolling is turned off, so the widest row sets the width. An item row
            // requests 50+50+300+72 = 472 pixels plus 3 pixels of padding on each side of its four
            // labels, 496 in all, before frame borders are added.
            ScrolledWindow scw_Orders = new ScrolledWindow();
            // A VBox cannot scroll on its own, so it is wrapped in a viewport before it goes into
            // the scrolled window.
            scw_Orders.AddWithViewport(vboxOrders);
            scw_Orders.HscrollbarPolicy = PolicyType.Never;
            scw_Orders.VscrollbarPolicy = PolicyType.Automatic;

            // Every order block is built here, inside the constructor, so all database lookups for
            // all orders run before the dialog is shown.
            AddOrders(vboxOrders);

            // This horizontal box puts reprint at the start and cancel at the end, which places
            // the two buttons at opposite sides of the row.
            HBox vboxButtons = new HBox();

            XDctrButtonWT btnReprint = new XDctrButtonWT(ButtonType.MediumVioletRed);
            btnReprint.Text = Language.Translate(47493);
            btnReprint.WidthRequest = ViewUtils.scale(160);

            btnReprint.Clicked += OnReprintButtonClicked;

            XDctrButtonWT btnCancel = new XDctrButtonWT(ButtonType.Cancel);
            btnCancel.WidthRequest = ViewUtils.scale(120);
            // Destroy closes the dialog directly rather than emitting a response.
            btnCancel.Clicked += delegate (XDctrButtonWT button) { this.Destroy(); };

            vboxButtons.PackStart(btnReprint, false, false, 3);
            vboxButtons.PackEnd(btnCancel, false, false, 3);

            vboxLeft.PackStart(lblNewOrderTransfer, false, false, 3);
            // Only the scrolled list expands and fills; the title label and the button row keep
            // their natural height, so extra height goes to the orders.
            vboxLeft.PackStart(scw_Orders, true, true, 3);
            vboxLeft.PackStart(vboxButtons, false, false, 3);

            vboxMain.PackStart(vboxLeft, true, true, 3);

            // The Fixed container places vboxMain at the origin without resizing it, so layout
            // depends on the size request set above.
            fixedBack.Put(vboxMain, 0, 0);

            this.VBox.Add(this.fixedBack);
            // Showing everything at the end of construction means callers get a visible dialog
            // without calling Show themselves.
            ShowAll();
        }

        /// <summary>
        /// Builds one framed block per order and packs it into vboxOrders. Most labels come from
        /// the passed-in list entry, while ExtenderType, PlatformExtraInfo and the stored-log
        /// discount lookup come from a copy reloaded by Id. Providers are created again for each
        /// order.
        /// </summary>
        private void AddOrders(VBox vboxOrders)
        {
            foreach (var delivery in ListDelivery)
            {
                // Null entries are skipped, so they produce no block and leave no gap.
                if (delivery == null) continue;

                DeliveryProvider deliveryProvider = new RalnoRa.DeliveryProvider();
                DeliveryItemProvider deliveryItemProvider = new DeliveryItemProvider();

                // This reloaded record is used only for the platform-info check and the discount
                // branch further down.
                DeliveryStatusBE deliveryOrder = deliveryProvider.Get(delivery.Id);

                VBox vboxInfos = new VBox();

                // If no account in GlobalListEntity has this customer's KeyId, or the account lacks
                // the address, the address is null and the address rows are skipped below.
                EntityAddress address = GlobalVars.GlobalListEntity
                    .Find(entity => entity.KeyId == delivery.CustomerKeyId)
                    ?.AllAddressList
                    .Find(addr => addr.Id == delivery.CustomerAddressId);

                // Item rows come back filtered to this order's Id and sorted by OrderNumber and
                // then GroupNumber, which fixes the order of the item list drawn below.
                var listOrderItems = deliveryItemProvider.GetAll("", $@"WHERE DeliveryStatusId = {delivery.Id} ORDER BY OrderNumber, GroupNumber ");

                HBox hboxOrder = new HBox();
                Label lblOrder = new Label($"{Language.Translate(30278)}:");
                lblOrder.ModifyFont(FontDescription.FromString("Sans bold 14"));
                hboxOrder.PackStart(lblOrder, false, false, 3);
                // The header shows the document order number followed by the status text in
                // parentheses.
                lblOrder = new Label($"{delivery.DocOrderNumber}   ({delivery.DeliveryStatusString})");
                lblOrder.ModifyFont(FontDescription.FromString("Sans bold 14"));
                hboxOrder.PackStart(lblOrder, false, false, 3);
                vboxInfos.PackStart(hboxOrder, false, false, 5);

                VBox vboxInfoOrder = new VBox();
                HBox hboxInfo = new HBox();
                Label lblInfoOrder = new Label($"{Language.Translate(31254)}:");
                lblInfoOrder.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoOrder, false, false, 3);
                lblInfoOrder = new Label($"{delivery.EmployeeName}");
                lblInfoOrder.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoOrder, false, false, 3);
                vboxInfoOrder.PackStart(hboxInfo, false, false, 3);

                TerminalProvider terminalProvider = new TerminalProvider();
                // The terminal description is shown after the id in brackets; for example, id 3
                // with description Bar gives "[3] Bar".
                string terminalName = terminalProvider.Get(delivery.TerminalId).Description;
                hboxInfo = new HBox();
                lblInfoOrder = new Label($"{Language.Translate(31616)}:");
                lblInfoOrder.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoOrder, false, false, 3);
                lblInfoOrder = new Label($"[{delivery.TerminalId}] {terminalName}");
                lblInfoOrder.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoOrder, false, false, 3);
                vboxInfoOrder.PackStart(hboxInfo, false, false, 3);

                var frameOrder = new Frame();
                frameOrder.Add(vboxInfoOrder);
                frameOrder.Label = Language.Translate(10325); ;

                vboxInfos.PackStart(frameOrder, false, false, 5);

                VBox vboxInfoCustomer = new VBox();
                hboxInfo = new HBox();
                Label lblInfoCustomer = new Label($"{Language.Translate(31675)}:");
                lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                lblInfoCustomer = new Label($"{delivery.CustomerName}");
                lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                vboxInfoCustomer.PackStart(hboxInfo, false, false, 3);
                hboxInfo = new HBox();
                lblInfoCustomer = new Label($"{Language.Translate(4264)}:");
                lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                lblInfoCustomer = new Label($"{delivery.CustomerPhone}");
                lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                vboxInfoCustomer.PackStart(hboxInfo, false, false, 3);
                // The address rows are added only when the lookup above found an address; name and
                // phone rows appear either way.
                if (address != null)
                {
                    hboxInfo = new HBox();
                    lblInfoCustomer = new Label($"{Language.Translate(4302)}:");
                    lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans bold 12"));
                    hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                    // The number is left out when empty or "0", and the complement is left out
                    // when empty. For example, Address "A", PortNumber "12" and Complement "B"
                    // give "A, 12 - B", while PortNumber "0" gives "A - B".
                    lblInfoCustomer = new Label($"{address.Address}{(!string.IsNullOrEmpty(address.PortNumber) && address.PortNumber != "0" ? ", " + address.PortNumber : "")}{(!string.IsNullOrEmpty(address.Complement) ? " - " + address.Complement : "")}");
                    lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans 9"));
                    hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                    vboxInfoCustomer.PackStart(hboxInfo, false, false, 3);
                    hboxInfo = new HBox();
                    lblInfoCustomer = new Label($"{Language.Translate(4260)}:");
                    lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans bold 12"));
                    hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                    // The city is appended after " - " only when it is non-empty, so a missing
                    // city leaves just the neighborhood.
                    lblInfoCustomer = new Label($"{address.Neighborhood}{(!string.IsNullOrEmpty(address.City) ? " - " + address.City : "")}");
                    lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans 9"));
                    hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                    vboxInfoCustomer.PackStart(hboxInfo, false, false, 3);
                    hboxInfo = new HBox();
                    lblInfoCustomer = new Label($"{Language.Translate(14181)}:");
                    lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans bold 12"));
                    hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                    lblInfoCustomer = new Label($"{address.Reference}");
                    lblInfoCustomer.ModifyFont(FontDescription.FromString("Sans 9"));
                    hboxInfo.PackStart(lblInfoCustomer, false, false, 3);
                    vboxInfoCustomer.PackStart(hboxInfo, false, false, 3);
                }
                frameOrder = new Frame();
                frameOrder.Add(vboxInfoCustomer);
                frameOrder.Label = Language.Translate(13505);
                vboxInfos.PackStart(frameOrder, false, false, 5);

                VBox vboxInfoDelivery = new VBox();
                hboxInfo = new HBox();
                Label lblInfoDelivery = new Label($"{Language.Translate(20221)}:");
                lblInfoDelivery.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoDelivery, false, false, 3);
                lblInfoDelivery = new Label($"{delivery.DeliveryEmployeeName}");
                lblInfoDelivery.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoDelivery, false, false, 3);
                vboxInfoDelivery.PackStart(hboxInfo, false, false, 3);
                hboxInfo = new HBox();
                lblInfoDelivery = new Label($"{Language.Translate(30932)}:");
                lblInfoDelivery.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoDelivery, false, false, 3);
                lblInfoDelivery = new Label($"{delivery.DeliveryEmployeePhone}");
                lblInfoDelivery.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoDelivery, false, false, 3);
                vboxInfoDelivery.PackStart(hboxInfo, false, false, 3);
                hboxInfo = new HBox();
                lblInfoDelivery = new Label($"{Language.Translate(40668)}:");
                lblInfoDelivery.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoDelivery, false, false, 3);
                // Production and delivery times are shown as stored, with " min" appended.
                lblInfoDelivery = new Label($"{delivery.ProductionTime} min");
                lblInfoDelivery.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoDelivery, false, false, 3);
                vboxInfoDelivery.PackStart(hboxInfo, false, false, 3);
                hboxInfo = new HBox();
                lblInfoDelivery = new Label($"{Language.Translate(40669)}:");
                lblInfoDelivery.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoDelivery, false, false, 3);
                lblInfoDelivery = new Label($"{delivery.DeliveryTime} min");
                lblInfoDelivery.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoDelivery, false, false, 3);
                vboxInfoDelivery.PackStart(hboxInfo, false, false, 3);
                frameOrder = new Frame();
                frameOrder.Add(vboxInfoDelivery);
                frameOrder.Label = Language.Translate(20063);
                vboxInfos.PackStart(frameOrder, false, false, 5);

                // The extra-info frame appears only when the reloaded record has both an
                // ExtenderType and PlatformExtraInfo; an empty string still produces the frame.
                // Its title is a literal rather than a translated text.
                if (deliveryOrder.ExtenderType != null && deliveryOrder.PlatformExtraInfo != null)
                {
                    VBox vboxInfoPlatform = new VBox();
                    hboxInfo = new HBox();
                    Label lblPlatformExtraInfo = new Label(deliveryOrder.PlatformExtraInfo);
                    lblPlatformExtraInfo.ModifyFont(FontDescription.FromString("Sans bold 12"));
                    hboxInfo.PackStart(lblPlatformExtraInfo, false, false, 3);
                    vboxInfoPlatform.PackStart(hboxInfo, false, false, 3);
                    frameOrder = new Frame();
                    frameOrder.Add(vboxInfoPlatform);
                    frameOrder.Label = "Informações Extras";
                    vboxInfos.PackStart(frameOrder, false, false, 5);
                }

                VBox vboxInfoFinancial = new VBox();
                hboxInfo = new HBox();
                Label lblInfoFinancial = new Label($"{Language.Translate(20332)}:");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                // Amounts are formatted with exactly two decimals, so 12.5 shows as "12.50"; the
                // decimal separator follows the current culture.
                lblInfoFinancial = new Label($"{delivery.SubtotalValue.ToString("0.00")}");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                vboxInfoFinancial.PackStart(hboxInfo, false, false, 3);
                hboxInfo = new HBox();
                lblInfoFinancial = new Label($"{Language.Translate(20063)}:");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                lblInfoFinancial = new Label($"{delivery.DeliveryTaxValue.ToString("0.00")}");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                vboxInfoFinancial.PackStart(hboxInfo, false, false, 3);

                // The breakdown path can return without adding any row, so for those orders the
                // financial frame may have no discount line at all.
                if (VerifyOrderIsOpenDelivery(deliveryOrder))
                {
                    AddOpenDeliveryDiscountDetails(vboxInfoFinancial, deliveryOrder);
                }
                else
                {
                    AddDefaultDiscountLine(vboxInfoFinancial, delivery);
                }

                hboxInfo = new HBox();
                lblInfoFinancial = new Label($"{Language.Translate(40670)}:");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                lblInfoFinancial = new Label($"{delivery.AnnulmentValue.ToString("0.00")}");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                vboxInfoFinancial.PackStart(hboxInfo, false, false, 3);
                hboxInfo = new HBox();
                lblInfoFinancial = new Label($"{Language.Translate(10202)}:");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                lblInfoFinancial = new Label($"{delivery.TotalValue.ToString("0.00")}");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                vboxInfoFinancial.PackStart(hboxInfo, false, false, 3);
                vboxInfoFinancial.PackStart(new Label(" "), false, false, 0);
                hboxInfo = new HBox();
                lblInfoFinancial = new Label($"{Language.Translate(14238)}:");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                lblInfoFinancial = new Label($"{delivery.ExchangeValue.ToString("0.00")}");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                vboxInfoFinancial.PackStart(hboxInfo, false, false, 3);
                // The extra row is shown only when the client country code equals 55.
                if (SolroMex.ClientCountryCode == 55)
                {
                    hboxInfo = new HBox();
                    lblInfoFinancial = new Label("Repique:");
                    lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans bold 12"));
                    hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                    lblInfoFinancial = new Label($"{delivery.RepiqueValue.ToString("0.00")}");
                    lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
                    hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                    vboxInfoFinancial.PackStart(hboxInfo, false, false, 3);
                }
                hboxInfo = new HBox();
                lblInfoFinancial = new Label($"{Language.Translate(30753)}:");
                lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans bold 12"));
                hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
                // PaymentType is split on '|'. With a single part, for example "Cash", the value
                // sits beside the title in a 380-pixel wrapping label. An empty string also yields
                // one part and shows an empty label.
                string[] lines = delivery.PaymentType.Split('|');
                if (lines.Length == 1)
                {
                    lblInfoFinancial = new Label(lines[0]);
                    lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
                    lblInfoFinancial.WidthRequest = 380;
                    lblInfoFinancial.Wrap = true;
                    hboxInfo.PackStart(lblInfoFinancial, false, true, 3);
                }
                // The title row is always added, even when the values go on the separate row
                // below.
                vboxInfoFinancial.PackStart(hboxInfo, false, false, 3);
                // With several parts, "Cash|Card" for example, the title stands alone and each
                // part appears on its own line in the row below.
                if (lines.Length > 1) //Multiple payments
                {
                    hboxInfo = new HBox();
                    lblInfoFinancial = new Label($"{String.Join("\n", lines)}");
                    lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
                    hboxInfo.PackStart(lblInfoFinancial, false, true, 3);
                    vboxInfoFinancial.PackStart(hboxInfo, false, false, 3);
                }
                frameOrder = new Frame();
                frameOrder.Add(vboxInfoFinancial);
                frameOrder.Label = Language.Translate(36730);
                vboxInfos.PackStart(frameOrder, false, false, 5);

                VBox vboxInfoItems = new VBox();
                foreach (var productDelivery in listOrderItems)
                {
                    string prodOrderNumber = productDelivery.ProductionOrder.ToString();
                    // Cancelled items get a minus sign in front of their quantity text, so a
                    // quantity of "2" shows as "-2".
                    string qtt = productDelivery.Status.Equals("P_CANCELADO") ? ("-" + productDelivery.Quantity) : productDelivery.Quantity;
                    string description = "";
                    // Cancelled items and items with status P_ENVIADO_NOVO get a lowercased
                    // translated tag in brackets after the description; all other statuses show
                    // the plain description.
                    if (productDelivery.Status.Equals("P_CANCELADO"))
                    {
                        description = productDelivery.Description + " [" + Language.Translate(12209).ToLower() + "]";
                    }
                    else if (productDelivery.Status.Equals("P_ENVIADO_NOVO"))
                    {
                        description = productDelivery.Description + " [" + Language.Translate(37677).ToLower() + "]";
                    }
                    else
                    {
                        description = productDelivery.Description;
                    }

                    hboxInfo = new HBox();
                    // The production order number is shown in a fixed 50-pixel column as "[P:n]".
                    lblInfoOrder = new Label("[P:" + prodOrderNumber + "]");
                    lblInfoOrder.ModifyFont(FontDescription.FromString("Sans 10"));
                    lblInfoOrder.WidthRequest = 50;
                    hboxInfo.PackStart(lblInfoOrder, false, false, 3);
                    lblInfoOrder = new Label(qtt);
                    lblInfoOrder.ModifyFont(FontDescription.FromString("Sans 10"));
                    lblInfoOrder.WidthRequest = 50;
                    hboxInfo.PackStart(lblInfoOrder, false, false, 3);
                    Label lblItemDescription = new Label(description);
                    lblItemDescription.WidthRequest = 300;
                    // WordChar wrapping lets a long word break inside the 300-pixel description
                    // column instead of widening the row.
                    lblItemDescription.LineWrap = true;
                    lblItemDescription.LineWrapMode = Pango.WrapMode.WordChar;
                    lblItemDescription.ModifyFont(FontDescription.FromString("Sans 10"));
                    hboxInfo.PackStart(lblItemDescription, false, false, 3);
                    // An empty price still adds a blank 72-pixel label, which keeps the columns
                    // aligned; prices are right-aligned in parentheses.
                    Label lblItemPrice = new Label(String.IsNullOrEmpty(productDelivery.Price) ? "" : "  (" + productDelivery.Price + ")");
                    lblItemPrice.ModifyFont(FontDescription.FromString("Sans 10"));
                    lblItemPrice.WidthRequest = 72;
                    lblItemPrice.Xalign = 1;
                    hboxInfo.PackStart(lblItemPrice, false, false, 3);
                    vboxInfoItems.PackStart(hboxInfo, false, false, 3);
                }
                frameOrder = new Frame();
                frameOrder.Add(vboxInfoItems);
                frameOrder.Label = Language.Translate(20074);
                vboxInfos.PackStart(frameOrder, false, false, 5);

                Frame frameOrders = new Frame();
                frameOrders.Add(vboxInfos);
                // Each order's block is framed and packed with 15 pixels of padding, which
                // separates consecutive orders.
                vboxOrders.PackStart(frameOrders, false, false, 15);
            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive against two fixed ExtenderType strings, so a
        /// null or differently cased value returns false and takes the default discount line.
        /// </summary>
        private bool VerifyOrderIsOpenDelivery(DeliveryStatusBE deliveryStatus)
        {
            return deliveryStatus.ExtenderType == "Keeta" || deliveryStatus.ExtenderType == "99Food";
        }

        /// <summary>
        /// Adds one row showing the order's own DiscountValue with two decimals; used for every
        /// order not routed to the breakdown.
        /// </summary>
        private void AddDefaultDiscountLine(VBox vbox, DeliveryStatusBE delivery)
        {
            HBox hboxInfo = new HBox();
            Label lblInfoFinancial = new Label($"{Language.Translate(30163)}:");
            lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans bold 12"));
            hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
            lblInfoFinancial = new Label($"{delivery.DiscountValue.ToString("0.00")}");
            lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
            hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
            vbox.PackStart(hboxInfo, false, false, 3);
        }

        /// <summary>
        /// Finds the stored order log by ExtenderType and ExternalOrderCorrelationId, deserializes
        /// its JSON into an OpenDeliveryOrder, and sums sponsorship amounts by type. It adds three
        /// rows in this order: partner-sponsored, marketing-sponsored and their sum.
        /// </summary>
        private void AddOpenDeliveryDiscountDetails(VBox vbox, DeliveryStatusBE deliveryStatus)
        {
            // The provider gets a clone of the current database object rather than the shared
            // instance.
            var db = Db.CurrentDatabase.Clone();
            var onlineOrdersLogProvider = new OnlineOrdersLogProvider(db);

            var onlineOrderLog = onlineOrdersLogProvider.Select(deliveryStatus.ExtenderType, deliveryStatus.ExternalOrderCorrelationId);

            // With no log or no stored details, the method adds no rows, so the order shows no
            // discount line at all.
            if (onlineOrderLog?.OrderDetails == null) return;

            // The stored JSON is parsed with Newtonsoft.Json; malformed text throws from this
            // call, and nothing in this method catches it.
            var order = Newtonsoft.Json.JsonConvert.DeserializeObject<OpenDeliveryOrder>(onlineOrderLog.OrderDetails);

            // A discount total of zero or less ends the method with no rows. A null order also
            // ends it. If Total or Discount is null, the lifted comparison is false and execution
            // goes on.
            if (order == null || order.Total?.Discount?.Value <= 0)
            {
                return;
            }

            var totalStore = 0M;
            var totalIntegration = 0M;
            // With Discounts null or empty, both totals stay 0 and three rows of "0.00" are still
            // added.
            if (order.Discounts?.Count > 0)
            {
                // Discounts aimed at the delivery fee are excluded. For example, an item discount
                // with Marketing 5.00 and Partner 3.00, plus a fee discount with Marketing 2.00,
                // gives totalStore 5.00 and totalIntegration 3.00; an Amount with a null value
                // counts as 0.
                totalStore = order.Discounts
                    .Where(d => d.Target != "DELIVERY_FEE")
                    .SelectMany(d => d.SponsorshipValues)
                    .Where(v => v.Name == OpenDeliveryDiscountType.Marketing)
                    .Sum(v => v.Amount?.Value ?? 0M);

                totalIntegration = order.Discounts
                    .Where(d => d.Target != "DELIVERY_FEE")
                    .SelectMany(d => d.SponsorshipValues)
                    .Where(v => v.Name == OpenDeliveryDiscountType.Partner)
                    .Sum(v => v.Amount?.Value ?? 0M);
            }

            // The total row is the sum of the two filtered sums; it is not read from
            // order.Total.Discount.
            var total = totalStore + totalIntegration;

            AddDiscountRow(vbox, "Desconto Integração:", totalIntegration);
            AddDiscountRow(vbox, "Desconto Loja:", totalStore);
            AddDiscountRow(vbox, "Desconto Total:", total);
        }

        /// <summary>
        /// Adds one label/value row, with the title used exactly as passed and the value formatted
        /// to two decimals.
        /// </summary>
        private void AddDiscountRow(VBox vbox, string title, decimal value)
        {
            HBox hboxInfo = new HBox();
            Label lblInfoFinancial = new Label(title);
            lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans bold 12"));
            hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
            lblInfoFinancial = new Label(value.ToString("0.00"));
            lblInfoFinancial.ModifyFont(FontDescription.FromString("Sans 9"));
            hboxInfo.PackStart(lblInfoFinancial, false, false, 3);
            vbox.PackStart(hboxInfo, false, false, 3);
        }

        /// <summary>
        /// Reprints the kitchen order for each delivery in list order, loading its document body
        /// from TmpDocumentsTables by BoardNumber. The first delivery with no body shows a message
        /// and ends the loop, so earlier deliveries are already reprinted and later ones are not.
        /// </summary>
        void OnReprintButtonClicked(XDctrButtonWT sender)
        {
            // A null or empty list does nothing and shows no message.
            if (ListDelivery == null || ListDelivery.Count <= 0) return;

            foreach (var delivery in ListDelivery)
            {
                var listDocumentBody = new SalesDocumentProvider().GetAllDocumentBody("TmpDocumentsTables", delivery.BoardNumber);
                if (listDocumentBody == null || listDocumentBody.Count <= 0)
                {
                    MessageDG.ShowInfo(this, Language.Translate(63), Language.Translate(47495));
                    return;
                }

                // One reprint call is made per delivery, passing all of that delivery's document
                // body rows together.
                XCPrintSystem.ReprintKitchenOrder(listDocumentBody);
            }
        }
    }
}
