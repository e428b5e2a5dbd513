/*
 * Builds the GTK widgets for orders of type PediZapOrder and carries out their accept, reject and
 * discard actions inside the shared delivery-extender framework. The constructor reads the
 * configuration. Only if that succeeds does it attach three handlers to DeliveryExtenderManager
 * events, and those handlers filter and forward order submissions and local stock checks.
 * GetWidget draws a compact tile for an order. GetInfoWidget draws a detail panel and also stores
 * the order and its item grid in fields that the row double-click handler reads later.
 * FillDataTable flattens nested items into rows with colon-separated path ids, and
 * GetOrderItemFromList walks such an id back to the item. Accepting and rejecting go through
 * _manager, and afterwards DeliveryExtenderManager is asked to clear the info widget.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.PediZap;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using ViewUtils = RalnoRa.Utils.ViewUtils;

namespace XRest
{
    /// <summary>
    /// One PediZapManager serves the whole lifetime of an instance. The grid and current-order
    /// fields are replaced on every GetInfoWidget call, so they always describe the last order
    /// opened in detail.
    /// </summary>
    public class PediZapDeliveryExtenderUI : DeliveryExtenderUIBase, IDeliveryExtenderUI
    {
        /// <summary>
        /// Exposed through Extender. It is the object that performs confirmation, redirect lookup
        /// and cancellation requests for this class.
        /// </summary>
        private readonly PediZapManager _manager = new PediZapManager();
        /// <summary>
        /// Stays null until the first GetInfoWidget call, which creates a fresh grid each time. Row
        /// double-clicks are wired only on that fresh grid.
        /// </summary>
        private XDctrGridViewReport _pediZapItemGrid;
        /// <summary>
        /// OnRowDoubleClicked resolves the clicked row's path id against this order's
        /// Detail.ItemsList. This field and the grid must therefore come from the same
        /// GetInfoWidget call, or the ids point into the wrong list.
        /// </summary>
        private PediZapOrder _currentOrder;

        public PediZapDeliveryExtenderUI()
        {
            // When the configuration cannot be read, the constructor returns early. No sound is
            // scheduled and none of the three handlers is attached, so the instance ignores
            // submission and process-check requests.
            if (!PediZapManager.GetConfig(out PediZapConfig config))
            {
                return;
            }

            if (config.BeepOnNewOrder)
            {
                // Called once, at construction, with the configured sound info, and only when
                // BeepOnNewOrder is set.
                AlertSystem.SchedulePlay(config.CustomSoundInfo);
            }

            // These events are reached through the type name, so the handlers stay attached as
            // long as the events exist. No code in this class detaches them.
            DeliveryExtenderManager.OrderSubmissionRequest += DeliveryExtenderOrderSubmissionRequest;
            DeliveryExtenderManager.LocalOrderSubmissionRequest += LocalExtenderOrderSubmissionRequest;
            DeliveryExtenderManager.VerifyProcessRunning += VerifyProcessRunningRequest;
        }

        #region IDeliveryExtenderUI methods

        /// <summary>
        /// Compared with e.DeliveryStatus.ExtenderType to filter submission requests, and passed to
        /// HasNewOrders and GetOrderAccepted as the key for this extender's orders. It also appears
        /// in the relink confirmation text.
        /// </summary>
        public string ExtenderId => "PediZap";

        public IDeliveryExtender Extender => _manager;

        public bool AllowDiscardOrders => true;

        /// <summary>
        /// The order argument is not used; every order gets the same animated icon from the
        /// image-controls folder.
        /// </summary>
        public string AnimationIcon(IDeliveryOrder order)
        {
            return Constant.PathImageControls + "pedizap.gif";
        }

        /// <summary>
        /// Returns null both for orders that are not PediZapOrder and after any exception, which is
        /// logged. Callers must therefore expect null instead of a widget.
        /// </summary>
        public object GetWidget(IDeliveryOrder order)
        {
            try
            {
                if (order is not PediZapOrder pediZapOrder)
                {
                    return null;
                }

                // The tile is named with the order Id, so a tile can be matched back to its order
                // by name.
                var eventBox = new EventBox
                {
                    Name = pediZapOrder.Id,
                    WidthRequest = ViewUtils.scale(120),
                    HeightRequest = ViewUtils.scaleHeight(120),
                    BorderWidth = 0
                };

                var vbox = new VBox();
                // All six labels are created up front. Only some are packed below, depending on
                // IsLocalOrder.
                var lbl_DeliveryType = CreateNewLabel(width: 120, bold: true, fontSize: SkinUtilsUI.Font.FontSize.H3,
                    text: pediZapOrder.DeliveryType);
                var lbl_QrCodeDescription = CreateNewLabel(width: 120, bold: true,
                    fontSize: SkinUtilsUI.Font.FontSize.H3, text: pediZapOrder.QrCodeDescription);
                var lbl_OrderNo = CreateNewLabel(width: 120, bold: true, fontSize: SkinUtilsUI.Font.FontSize.Paragraph2,
                    text: pediZapOrder.Id);
                var lbl_OrderDate = CreateNewLabel(width: 120, bold: true, fontSize: SkinUtilsUI.Font.FontSize.H4,
                    text: pediZapOrder.OrderDate.ToString("HH:mm:ss"));
                var lbl_DeliveryDate =
                    CreateNewLabel(width: 120, bold: true, fontSize: SkinUtilsUI.Font.FontSize.Paragraph1,
                        text: pediZapOrder.Detail?.DeliveryTypeDescriptionHolder);
                // RegisterName is used only when ClientName is null. An empty ClientName is shown
                // as an empty label.
                var lbl_ClientName = CreateNewLabel(width: 120, bold: true,
                    fontSize: SkinUtilsUI.Font.FontSize.Paragraph3,
                    text: pediZapOrder.ClientName ?? pediZapOrder.RegisterName);

                vbox.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                vbox.PackStart(lbl_DeliveryType, true, true, 6); // DeliveryType
                // Local orders show the QR description right after the delivery type, while other
                // orders show the delivery-date description after the time instead. For example, a
                // local order stacks type, QR description, number and time, with the client at the
                // bottom.
                if (pediZapOrder.IsLocalOrder)
                {
                    vbox.PackStart(lbl_QrCodeDescription, true, true, 4); // QrCodeDescription
                }

                vbox.PackStart(lbl_OrderNo, true, true, 4); // No
                vbox.PackStart(lbl_OrderDate, true, true, 4); // Date
                if (!pediZapOrder.IsLocalOrder)
                {
                    vbox.PackStart(lbl_DeliveryDate, true, true, 4); // Delivery date
                }

                // PackEnd places the client name at the bottom edge of the box, separate from the
                // labels packed from the top.
                vbox.PackEnd(lbl_ClientName, true, true, 4); // Client

                var fixedBackground = new Fixed();

                // Accepted and Delivered use the default background at 120 by 120 scaled units.
                // Cancel uses pure red and CancelFromError a darker red. Every other status,
                // pending included, gets blue. These three coloured cases use a 500 by 130 area.
                switch (pediZapOrder.Status)
                {
                    case PediZapOrderStatus.Accepted:
                    case PediZapOrderStatus.Delivered:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground,
                            ViewUtils.scale(120), ViewUtils.scaleHeight(120));
                        break;
                    case PediZapOrderStatus.Cancel:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground,
                            ViewUtils.scale(500), ViewUtils.scaleHeight(130),
                            new Gdk.Color(255, 0, 0));
                        break;
                    case PediZapOrderStatus.CancelFromError:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground,
                            ViewUtils.scale(500), ViewUtils.scaleHeight(130),
                            new Gdk.Color(150, 0, 0));
                        break;
                    default:
                        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground,
                            ViewUtils.scale(500), ViewUtils.scaleHeight(130),
                            new Gdk.Color(0, 0, 255)); // Pending blue
                        break;
                }

                // The label box is put at the origin of the Fixed so it lies on top of the painted
                // background.
                fixedBackground.Put(vbox, 0, 0);
                eventBox.Add(fixedBackground);

                return eventBox;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Width is given in unscaled units and run through ViewUtils.scale. xAlign follows GTK: 0
        /// aligns left, 0.5 centres and 1 aligns right. Font weight and size come from SkinUtilsUI.
        /// </summary>
        private Label CreateNewLabel(
            int width,
            bool bold,
            SkinUtilsUI.Font.FontSize fontSize,
            string text = "",
            float xAlign = 0.5f,
            bool wrap = false)
        {
            var label = new Label(text) { WidthRequest = ViewUtils.scale(width) };
            label.Xalign = xAlign;
            label.Wrap = wrap;

            SkinUtilsUI.Font.SetLabelFont(label, bold, fontSize);
            return label;
        }

        /// <summary>
        /// Rebuilds the whole panel on every call and returns null for orders that are not
        /// PediZapOrder or after a logged exception. The item grid and the number, name, date and
        /// total values are filled only when Detail is non-null.
        /// </summary>
        public object GetInfoWidget(IDeliveryOrder order)
        {
            try
            {
                if (order is not PediZapOrder pediZapOrder)
                {
                    return null;
                }

                // Stored before any layout work, so even a panel that fails part way leaves
                // _currentOrder pointing at this order.
                _currentOrder = pediZapOrder;

                var vboxOrderDetail = new VBox();

                var lbl_InfoOrderNo = CreateNewLabel(width: 80, bold: false,
                    fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: "Pedido: ", xAlign: 0);
                // Value labels start empty and receive their text near the end of the method,
                // inside the Detail check.
                var lbl_InfoOrderNoValue =
                    CreateNewLabel(width: 200, bold: false, fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, xAlign: 0);
                var hbox = new HBox();
                hbox.PackStart(lbl_InfoOrderNo, false, false, 2);
                hbox.PackStart(lbl_InfoOrderNoValue, false, true, 2);
                vboxOrderDetail.PackStart(hbox, false, false, 2);

                // Only the caption depends on IsLocalOrder. The value filled in later is
                // CreatedDate under either caption.
                var strLblInfoDate = !pediZapOrder.IsLocalOrder ? "Data prevista de entrega: " : "Data do pedido: ";

                var lbl_InfoOrderDate = CreateNewLabel(width: 80, bold: false,
                    fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: strLblInfoDate, wrap: true, xAlign: 0);
                var lbl_InfoOrderDateValue =
                    CreateNewLabel(width: 200, bold: false, fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, xAlign: 0);
                hbox = new HBox();
                hbox.PackStart(lbl_InfoOrderDate, false, false, 2);
                hbox.PackStart(lbl_InfoOrderDateValue, false, true, 2);
                vboxOrderDetail.PackStart(hbox, false, false, 2);

                var lbl_ClientName = CreateNewLabel(width: 80, bold: false,
                    fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: "Nome: ", xAlign: 0);
                var lbl_ClientNameValue =
                    CreateNewLabel(width: 200, bold: false, fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, xAlign: 0);
                hbox = new HBox();
                hbox.PackStart(lbl_ClientName, false, false, 2);
                hbox.PackStart(lbl_ClientNameValue, false, true, 2);
                vboxOrderDetail.PackStart(hbox, false, false, 2);

                // From here on, each block adds a caption and value row only when its source has
                // data, so the panel height varies from order to order.
                if (!string.IsNullOrEmpty(pediZapOrder.QrCodeRef))
                {
                    var lblQrCodeRef = CreateNewLabel(width: 80, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: "Número da Mesa: ", xAlign: 0);
                    var lblQrCodeRefValue = CreateNewLabel(width: 200, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, pediZapOrder.QrCodeRef, xAlign: 0);
                    hbox = new HBox();
                    hbox.PackStart(lblQrCodeRef, false, false, 2);
                    hbox.PackStart(lblQrCodeRefValue, false, true, 2);
                    vboxOrderDetail.PackStart(hbox, false, false, 2);
                }

                // QrCodeIsTravel is nullable. The row appears only when it holds Yes, and then
                // shows a fixed text instead of the stored value.
                if (pediZapOrder.QrCodeIsTravel != null
                    && pediZapOrder.QrCodeIsTravel.Value == PediZapTravelStatus.Yes)
                {
                    var lblIsTravel = CreateNewLabel(width: 80, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: "Observação: ", xAlign: 0);
                    var lblIsTravelValue = CreateNewLabel(width: 200, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, text: "Pedido para viagem", xAlign: 0);
                    hbox = new HBox();
                    hbox.PackStart(lblIsTravel, false, false, 2);
                    hbox.PackStart(lblIsTravelValue, false, true, 2);
                    vboxOrderDetail.PackStart(hbox, false, false, 2);
                }

                if (!string.IsNullOrEmpty(pediZapOrder.Detail?.Customer?.CpfCnpj))
                {
                    var lblCpfCnpj = CreateNewLabel(width: 80, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: "Contribuente: ", xAlign: 0);
                    var lblCpfCnpjValue = CreateNewLabel(width: 200, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, pediZapOrder.Detail.Customer.CpfCnpj,
                        xAlign: 0);
                    hbox = new HBox();
                    hbox.PackStart(lblCpfCnpj, false, false, 2);
                    hbox.PackStart(lblCpfCnpjValue, false, true, 2);
                    vboxOrderDetail.PackStart(hbox, false, false, 2);
                }

                // The row appears when either source is non-empty, but the value takes
                // Detail.Customer.Email whenever it is non-null. For example, Customer.Email ""
                // with RegisterEmail "a@b" shows the row with an empty value.
                if (!string.IsNullOrEmpty(pediZapOrder.Detail?.Customer?.Email) ||
                    !string.IsNullOrEmpty(pediZapOrder.RegisterEmail))
                {
                    var lblCustomerEmail = CreateNewLabel(width: 80, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: "Email: ", xAlign: 0);
                    var lblCustomerEmailValue = CreateNewLabel(width: 200, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph1,
                        pediZapOrder.Detail?.Customer?.Email ?? pediZapOrder.RegisterEmail, xAlign: 0);
                    hbox = new HBox();
                    hbox.PackStart(lblCustomerEmail, false, false, 2);
                    hbox.PackStart(lblCustomerEmailValue, false, true, 2);
                    vboxOrderDetail.PackStart(hbox, false, false, 2);
                }

                // Same rule as the email row. Customer.Celular wins whenever it is non-null, and
                // RegisterPhone is used only on null.
                if (!string.IsNullOrEmpty(pediZapOrder.Detail?.Customer?.Celular) ||
                    !string.IsNullOrEmpty(pediZapOrder.RegisterPhone))
                {
                    var lblCustomerCelular = CreateNewLabel(width: 80, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: "Contacto: ", xAlign: 0);
                    var lblCustomerCelularValue = CreateNewLabel(width: 200, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph1,
                        pediZapOrder.Detail?.Customer?.Celular ?? pediZapOrder.RegisterPhone, xAlign: 0);
                    hbox = new HBox();
                    hbox.PackStart(lblCustomerCelular, false, false, 2);
                    hbox.PackStart(lblCustomerCelularValue, false, true, 2);
                    vboxOrderDetail.PackStart(hbox, false, false, 2);
                }

                if (!string.IsNullOrEmpty(pediZapOrder.Detail?.Address))
                {
                    var lblAddress = CreateNewLabel(width: 80, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: "Morada: ", xAlign: 0);
                    // The positional 0 is xAlign, so the address is left-aligned and wraps inside
                    // the 200-unit width.
                    var lblAddressValue = CreateNewLabel(width: 200, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, pediZapOrder.Detail.Address, 0, wrap: true);
                    hbox = new HBox();
                    hbox.PackStart(lblAddress, false, false, 2);
                    hbox.PackStart(lblAddressValue, false, true, 2);
                    vboxOrderDetail.PackStart(hbox, false, false, 2);
                }

                if (!string.IsNullOrEmpty(pediZapOrder.PaymentMethod))
                {
                    var lblPaymentMethod = CreateNewLabel(width: 80, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph3, text: "Pagamento: ", xAlign: 0);
                    var lblPaymentMethodValue = CreateNewLabel(width: 200, bold: false,
                        fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, pediZapOrder.PaymentMethod, xAlign: 0);
                    hbox = new HBox();
                    hbox.PackStart(lblPaymentMethod, false, false, 2);
                    hbox.PackStart(lblPaymentMethodValue, false, true, 2);
                    vboxOrderDetail.PackStart(hbox, false, false, 2);
                }

                // Column order must match the argument order of dt.Rows.Add in FillDataTable. Id
                // and ParentId carry the tree links and have no display settings below.
                // ExternalCode receives ItemKeyId, and TotalPrice receives item.Price.
                var dt = new System.Data.DataTable();

                dt.Columns.Add(new DataColumn("Id", typeof(string)) { });
                dt.Columns.Add(new DataColumn("ParentId", typeof(string)) { });
                dt.Columns.Add(new DataColumn("ExternalCode", typeof(string)) { Caption = "Artigo" });
                dt.Columns.Add(new DataColumn("Name", typeof(string)) { Caption = "Descrição" });
                dt.Columns.Add(new DataColumn("Quantity", typeof(decimal)) { Caption = "Qnt" });
                dt.Columns.Add(new DataColumn("TotalPrice", typeof(decimal)) { Caption = "Total" });

                // Only columns listed here are shown. Quantity and TotalPrice display two decimals
                // with digit grouping.
                var dtSettings = new List<XDctrGridViewColumn.Settings>();

                dtSettings.Add(new XDctrGridViewColumn.Settings("ExternalCode", null, null)
                { Caption = "Artigo" });
                dtSettings.Add(new XDctrGridViewColumn.Settings("Name", null, null)
                { Caption = "Descrição" });
                dtSettings.Add(new XDctrGridViewColumn.Settings("Quantity", null, null)
                { Caption = "Qnt", Format = "#,###,###,###,###,###,##0.00" });
                dtSettings.Add(new XDctrGridViewColumn.Settings("TotalPrice", null, null)
                { Caption = "Total", Format = "#,###,###,###,###,###,##0.00" });

                // The first SetSource passes no data and only sets up the columns plus the
                // Id/ParentId parent-child relation. The filled table is bound later with
                // SetSource(dt).
                _pediZapItemGrid = new XDctrGridViewReport(null);
                _pediZapItemGrid.SetSource(null, null, dtSettings, new Tuple<string, string>("Id", "ParentId"));

                _pediZapItemGrid.WidthRequest = ViewUtils.scale(330);
                _pediZapItemGrid.HeightRequest = ViewUtils.scaleHeight(300);
                _pediZapItemGrid.VisibleDataChanged += (a, b) => { _pediZapItemGrid.ShowAll(); };
                // Handled by OnRowDoubleClicked, which depends on _currentOrder having been set
                // above.
                _pediZapItemGrid.RowDoubleClicked += OnRowDoubleClicked;

                vboxOrderDetail.PackStart(_pediZapItemGrid, true, true, 2);

                var lbl_InfoSubTotalTxt = CreateNewLabel(width: 110,
                    bold: true, fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, text: "Subtotal: ", xAlign: 0);

                // Value labels are packed to expand and are right-aligned, so amounts line up at
                // the right edge of each row.
                var lbl_InfoSubTotalTxtValue = CreateNewLabel(width: 0, bold: true,
                    fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, xAlign: 1);
                hbox = new HBox();
                hbox.PackStart(lbl_InfoSubTotalTxt, false, false, 2);
                hbox.PackStart(lbl_InfoSubTotalTxtValue, true, true, 2);
                vboxOrderDetail.PackStart(hbox, false, false, 2);

                var lbl_InfoTaxTxt = CreateNewLabel(width: 110, bold: true,
                    fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, text: "Taxa de Entrega: ", xAlign: 0);
                var lbl_InfoTaxTxtValue = CreateNewLabel(width: 0, bold: true,
                    fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, xAlign: 1);
                hbox = new HBox();
                hbox.PackStart(lbl_InfoTaxTxt, false, false, 2);
                hbox.PackStart(lbl_InfoTaxTxtValue, true, true, 2);
                vboxOrderDetail.PackStart(hbox, false, false, 2);

                var lbl_InfoTotalTxt = CreateNewLabel(width: 110, bold: true,
                    fontSize: SkinUtilsUI.Font.FontSize.Paragraph1, text: "Total: ", xAlign: 0);
                var lbl_InfoTotalTxtValue = CreateNewLabel(width: 0, bold: true,
                    fontSize: SkinUtilsUI.Font.FontSize.H1, xAlign: 1);
                hbox = new HBox();
                hbox.PackStart(lbl_InfoTotalTxt, false, false, 2);
                hbox.PackStart(lbl_InfoTotalTxtValue, true, true, 2);
                vboxOrderDetail.PackStart(hbox, false, false, 2);

                if (pediZapOrder.Detail != null)
                {
                    lbl_InfoOrderNoValue.Text = pediZapOrder.Id ?? string.Empty;
                    lbl_InfoOrderDateValue.Text = pediZapOrder.CreatedDate.ToString("yyyy-MM-dd HH:mm");
                    lbl_ClientNameValue.Text = pediZapOrder.ClientName ?? pediZapOrder.RegisterName;

                    // FillDataTable assigns path ids such as "1" and "1:2", and ExpandAll opens
                    // every nesting level so sub-items are visible at once.
                    dt.Clear();
                    if (pediZapOrder.Detail != null)
                    {
                        FillDataTable(pediZapOrder.Detail.ItemsList, dt);
                    }

                    _pediZapItemGrid.SetSource(dt);
                    _pediZapItemGrid.ExpandAll();
                    // Each amount is formatted with two decimals; for example, 3.5 becomes 3.50
                    // using the current culture's separator.
                    lbl_InfoTaxTxtValue.Text = pediZapOrder.Detail.DeliveryFee.ToString("0.00") ?? string.Empty;
                    lbl_InfoSubTotalTxtValue.Text = pediZapOrder.Detail.Subtotal.ToString("0.00") ?? string.Empty;
                    lbl_InfoTotalTxtValue.Text = pediZapOrder.Detail.Total.ToString("0.00") ?? string.Empty;
                }

                // Packed at the end, so the separator sits at the bottom edge of the panel.
                vboxOrderDetail.PackEnd(new HSeparator());

                return vboxOrderDetail;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Walks a path id produced by FillDataTable, where each colon-separated segment is a
        /// 1-based index at one nesting level. For "2:1", segment 0 selects list[1]. That item has
        /// SubItems and a segment remains, so the method recurses with index 1 and returns
        /// SubItems[0]. Recursion stops early when an item has no sub-items. A non-numeric or
        /// out-of-range segment throws.
        /// </summary>
        private PediZapOrderItem GetOrderItemFromList(List<PediZapOrderItem> list, string idString,
            int currentIndex = 0)
        {
            var ids = idString.Split(':');
            var i = int.Parse(ids[currentIndex]) - 1;
            var item = list[i];
            if (item.SubItems?.Count > 0 && currentIndex + 1 < ids.Length)
            {
                currentIndex++;
                item = GetOrderItemFromList(item.SubItems, idString, currentIndex);
            }

            return item;
        }

        private void OnRowDoubleClicked(object sender, EventArgs e)
        {
            // The first column of the row is the Id path, matching the first column added to the
            // DataTable.
            var idString = _pediZapItemGrid.SelectedItem.ItemArray[0].ToString();
            var item = GetOrderItemFromList(_currentOrder.Detail?.ItemsList, idString);
            // An item may be relinked when it has no key, when its key is missing from
            // GlobalDictionaryItems, or when it was already marked. Once true the flag stays true.
            // For example, key "123" present in the dictionary with the flag false leaves the flag
            // false, and the handler returns.
            item.CanBeFixed = string.IsNullOrEmpty(item.ItemKeyId) ||
                              !GlobalVars.GlobalDictionaryItems.ContainsKey(item.ItemKeyId) || item.CanBeFixed;

            if (!item.CanBeFixed)
            {
                return;
            }

            // The user picks a local item in a search dialog. An empty id means nothing was
            // picked.
            var sel = new ItemSearchUI(WidgetUtil.GetActiveWindow());
            string itemId = sel.SelectItem(out var itemName);
            if (string.IsNullOrEmpty(itemId))
            {
                return;
            }

            // The user must confirm the temporary link before it is made, and answering No leaves
            // the item unchanged.
            if (MessageDispatcher.Show(
                    $@"O item ""{item.ItemDescription}"" será temporariamente vinculado ao item ""{itemName}"" existente no sistema. Para corrigir permanentemente acesse a plataforma {ExtenderId} e atribua o ID externo." +
                    "\n\nDeseja prosseguir com a operação?", "Ajuste", MessageButton.YesNo)
                == MessageResult.No)
            {
                return;
            }

            // Sets the key on the item object inside _currentOrder.Detail, then raises
            // OnOrderChanged so listeners react to the change.
            item.ItemKeyId = itemId;
            DeliveryExtenderManager.OnOrderChanged();
        }

        /// <summary>
        /// Loadable exactly when the configuration can be read, the same test the constructor uses
        /// before attaching its handlers.
        /// </summary>
        public bool CanBeLoaded() => PediZapManager.GetConfig(out _);

        /// <summary>
        /// Other order types get an empty message, an empty Id gets its own message, and otherwise
        /// only the Wait status passes. The waiting-status message is set even when the method
        /// returns true.
        /// </summary>
        public bool CanAcceptOrder(IDeliveryOrder order, out string message)
        {
            if (!(order is PediZapOrder pediZapOrder))
            {
                message = string.Empty;
                return false;
            }

            if (string.IsNullOrEmpty(pediZapOrder.Id))
            {
                message = @"Código de encomenda vazio.";
                return false;
            }

            message = @"Não é possível aceitar um pedido que não está em espera";
            return pediZapOrder.Status.Equals(PediZapOrderStatus.Wait);
        }

        /// <summary>
        /// Accepts only a waiting PediZapOrder that has a Detail with an Id, and only while
        /// DeliveryExtenderManager reports new orders for this extender. Otherwise it returns false
        /// without contacting _manager.
        /// </summary>
        public bool OnAcceptOrder(IDeliveryOrder order, bool autoAccept)
        {
            if (!(order is PediZapOrder pediZapOrder))
            {
                return false;
            }

            // Acceptance needs at least one pending order for this extender and a Detail with an
            // Id. A null Detail returns false.
            if (_manager == null || !DeliveryExtenderManager.HasNewOrders(ExtenderId) ||
                string.IsNullOrEmpty(pediZapOrder.Detail?.Id))
            {
                return false;
            }

            if (pediZapOrder is not { Status: PediZapOrderStatus.Wait })
            {
                return false;
            }

            // The delivery UI is shown, before confirming, only when all four conditions hold.
            // There must be exactly one order in the list, _manager must redirect it to the
            // printer, the acceptance must be manual, and the order must not be local.
            if (DeliveryExtenderManager.Orders.Count == 1 &&
                _manager.RedirectTo(pediZapOrder.Id) == DeliveryOrderRedirect.Printer &&
                !autoAccept && !pediZapOrder.IsLocalOrder)
            {
                DeliveryExtenderManager.OnShowDeliveryUI();
            }

            // The info widget is cleared whether or not confirmation succeeded.
            // OnShowOrderRequestUI(false) is called only once the order list is empty.
            bool success = _manager.Confirmation(pediZapOrder.Id, autoAccept);
            DeliveryExtenderManager.OnClearUpInfoWidget();
            if (DeliveryExtenderManager.Orders.Count == 0)
            {
                DeliveryExtenderManager.OnShowOrderRequestUI(false);
            }

            return success;
        }

        /// <summary>
        /// Discarding is allowed only in the four end states listed. The refusal message, which
        /// names the current status, is set in every case.
        /// </summary>
        public bool CanDiscardOrder(IDeliveryOrder order, out string message)
        {
            if (!(order is PediZapOrder pediZapOrder))
            {
                message = string.Empty;
                return false;
            }

            message = $@"Não é possível descartar um pedido que esteja no estado {pediZapOrder.Status}";

            return pediZapOrder.Status is PediZapOrderStatus.CancelFromError or PediZapOrderStatus.Cancel
                or PediZapOrderStatus.Rejected or PediZapOrderStatus.Delivered;
        }

        public bool OnDiscardOrder(IDeliveryOrder order)
        {
            if (!(order is PediZapOrder pediZapOrder))
            {
                return false;
            }

            try
            {
                // A Cancel order already recorded as accepted triggers a warning to cancel it
                // manually, and the order is still removed afterwards. Any exception is logged and
                // reported as false.
                if (pediZapOrder.Status.Equals(PediZapOrderStatus.Cancel) &&
                    DeliveryExtenderManager.GetOrderAccepted(ExtenderId, pediZapOrder.Id) != null)
                {
                    MessageDispatcher.Show(
                        $"O pedido {pediZapOrder.Detail.DeliveryTypeHolder} com o nº {pediZapOrder.Id} já tinha sido aceite.\nTerá de o cancelar manualmente no Delivery.",
                        "PediZap", MessageButton.OK, MessageImage.Warning);
                }

                DeliveryExtenderManager.RemoveOrder(pediZapOrder);
                DeliveryExtenderManager.OnClearUpInfoWidget();

                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);

                return false;
            }
        }

        /// <summary>
        /// Checks only the Wait status. The private overload used by OnRejectOrder also requires a
        /// non-null _manager and Detail.
        /// </summary>
        public bool CanRejectOrder(IDeliveryOrder order, out string message)
        {
            if (!(order is PediZapOrder pediZapOrder))
            {
                message = string.Empty;
                return false;
            }

            message = @"Não é possível rejeitar um pedido que não está em espera.";
            return pediZapOrder.Status.Equals(PediZapOrderStatus.Wait);
        }

        /// <summary>
        /// When fromExternalDevice is true, every dialog is skipped and the cancellation is sent
        /// with an empty Reason. Exceptions still show an error dialog in that case.
        /// </summary>
        public bool OnRejectOrder(IDeliveryOrder order, bool fromExternalDevice)
        {
            if (!CanRejectOrder(order))
            {
                return false;
            }

            var pediZapOrder = (PediZapOrder)order;

            try
            {
                // Description is filled only on the manual path for non-local orders. Local orders
                // and requests from an external device send the Reason without it.
                var reason = new Reason();

                if (!fromExternalDevice)
                {
                    // Local orders need a yes/no confirmation, while other orders need a reason
                    // typed in ReasonUI. Cancelling either dialog returns false before any request
                    // is sent.
                    if (pediZapOrder.IsLocalOrder)
                    {
                        var caption = Language.Translate(63);
                        var msg = string.Format(Language.Translate(42486), pediZapOrder.Id);
                        if (MessageDG.ShowQuestionYesNo(ItemsSelectionWT.GetInstance().mainWindow, caption, msg) !=
                            MessageDG.MessageResponse.Yes)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        var reasonForm = new ReasonUI(Language.Translate(12286), WidgetUtil.GetActiveWindow());
                        if (reasonForm.Run() == (int)ResponseType.Cancel)
                        {
                            return false;
                        }

                        reason.Description = reasonForm.ReasonText;
                    }
                }

                // Success and failure messages appear only for manual rejections. The info widget
                // is cleared in both cases before the result is returned.
                bool success = _manager.RequestCancellation(pediZapOrder.Id, reason);

                if (success)
                {
                    if (!fromExternalDevice)
                    {
                        MessageDG.ShowSuccess(WidgetUtil.GetActiveWindow(), "PediZap",
                            "Pedido de cancelamento enviado.");
                    }
                }
                else
                {
                    if (!fromExternalDevice)
                    {
                        MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "PediZap",
                            $@"Falha ao cancelar o pedido ""{pediZapOrder.Id}"".");
                    }
                }

                DeliveryExtenderManager.OnClearUpInfoWidget();

                return success;
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "PediZap", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Used by OnRejectOrder as its entry check. It also fails when the order is not a
        /// PediZapOrder, since the pattern match comes first.
        /// </summary>
        private bool CanRejectOrder(IDeliveryOrder iDeliveryOrder)
        {
            return iDeliveryOrder is PediZapOrder pediZapOrder
                   && _manager != null
                   && pediZapOrder.Detail != null
                   && pediZapOrder.Status == PediZapOrderStatus.Wait;
        }

        /// <summary>
        /// Reads only Detail.Customer.Celular. Unlike the info panel, it does not fall back to
        /// RegisterPhone and returns null when any link in that chain is missing.
        /// </summary>
        public string GetClientOrderPhone(IDeliveryOrder order)
        {
            if (order is PediZapOrder pediZapOrder)
            {
                return pediZapOrder.Detail?.Customer?.Celular;
            }

            return null;
        }

        #endregion IDeliveryExtenderUI methods

        #region Auxiliar Methods

        /// <summary>
        /// Walks items depth-first and adds each parent row before its children. Top-level rows get
        /// ids "1", "2" and so on with ParentId "0", and children of "2" get "2:1", "2:2" with
        /// ParentId "2". Returns at once on a null or empty list.
        /// </summary>
        private void FillDataTable(IList<PediZapOrderItem> list, System.Data.DataTable dt, string parentId = null)
        {
            if (list == null || list.Count <= 0)
            {
                return;
            }

            var parentPrefix = string.IsNullOrEmpty(parentId) ? "" : parentId + ":";
            parentId = string.IsNullOrEmpty(parentId) ? "0" : parentId;
            foreach (var item in list)
            {
                // IndexOf returns the first equal entry, so an item repeated in the same list gets
                // the id of its first occurrence.
                var id = parentPrefix + (list.IndexOf(item) + 1);
                dt.Rows.Add(id, parentId, item.ItemKeyId, item.ItemDescription, item.Quantity, item.Price);
                FillDataTable(item.SubItems, dt, id);
            }
        }

        #endregion AuxiliarMethods

        #region Events

        /// <summary>
        /// Reads the configuration before the extender check, so this runs for every extender's
        /// request. Only requests whose ExtenderType matches ExtenderId reach the base handler,
        /// which receives the PrintScontaInAutoAccept setting.
        /// </summary>
        private void DeliveryExtenderOrderSubmissionRequest(object sender, OrderSubmissionRequesEventArgs e)
        {
            PediZapManager.GetConfig(out PediZapConfig config);

            if (ExtenderId != e.DeliveryStatus.ExtenderType)
            {
                return;
            }

            base.DeliveryExtenderOrderSubmissionRequest(e, config.PrintScontaInAutoAccept);
        }

        /// <summary>
        /// Blocks the calling thread and polls every 200 milliseconds until all three MainWindow
        /// flags are false. There is no time limit, so it returns only when they clear.
        /// </summary>
        private void VerifyProcessRunningRequest(object sender, System.EventArgs args)
        {
            while (MainWindow.FCONTA_FLAG || MainWindow.SCONTA_FLAG || MainWindow.ENVIA_FLAG)
            {
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Stock is checked first, then ENVIA submits the table. A low-stock result only shows a
        /// message, so the submission still goes ahead.
        /// </summary>
        private void LocalExtenderOrderSubmissionRequest(object sender, LocalOrderSubmissionRequestEventArgs e)
        {
            ValidateStock(e.DbContext, e.DocumentBodies);
            ItemsSelectionWT.GetInstance().ENVIA(e.DbContext, e.TableNumber, e.UserId,
                false, true, IniFile.Terminal);
        }

        /// <summary>
        /// Does nothing unless online stock is enabled. A LowStockException is caught per body, so
        /// the remaining bodies are still checked, while other exceptions leave ForEach and reach
        /// the caller.
        /// </summary>
        private void ValidateStock(RalnoRa.Data.DbUniversal dbContext, List<DocumentBodyBE> documentBodies)
        {
            if (!GlobalVars.GlobalXConfigBE.OnlineStock)
            {
                return;
            }

            documentBodies.ForEach(body =>
            {
                try
                {
                    // Bodies whose item key is not in the global dictionary are skipped without a
                    // stock check. A body with a null ItemKeyId is skipped as well.
                    if (GlobalVars.GlobalDictionaryItems != null && body.ItemKeyId != null &&
                        GlobalVars.GlobalDictionaryItems.TryGetValue(body.ItemKeyId, out ItemBE itemDetail))
                    {
                        ItemsSelectionWT.GetInstance().VerifyStock(itemDetail, body, body.Quantity, true, dbContext);
                    }
                }
                catch (LowStockException e)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Constant.ApplicationName, e.Message);
                    Log.Write(e);
                }
            });
        }

        #endregion Events
    }
}
