/*
 * Adapts the Keeta delivery channel, whose orders arrive as OpenDelivery orders, to the
 * point-of-sale delivery extender UI. The constructor reads the config from KeetaManager. Only
 * when that config exists and is active does it schedule the new-order sound and subscribe to
 * three DeliveryExtenderManager events: remote submission, local submission and the busy-wait
 * check. Order cards and detail views are built through OpenDeliveryUiHelper; the detail view
 * keeps the shown order and its item grid so that a row double-click can bind an external id.
 * Accept, discard and reject each check the order's last event, act through the manager or
 * DeliveryExtenderManager, and then ask for the info widget to be cleared.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.Keeta;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.UI_Forms.Brazil.OpenDelivery;

namespace XRest
{
    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// Keeta Pdv Integrator
    /// </summary>
    public class KeetaDeliveryExtenderUI : DeliveryExtenderUIBase, IDeliveryExtenderUI
    {
        #region Attributes

        /// <summary>
        /// Created at field initialization so the constructor can read the config from it and
        /// Extender can expose it.
        /// </summary>
        private readonly KeetaManager _manager = new KeetaManager();
        /// <summary>
        /// Read once in the constructor and may be null, in which case no events are subscribed and
        /// CanBeLoaded returns false.
        /// </summary>
        private readonly OpenDeliveryConfig _config;
        /// <summary>
        /// Set by GetInfoWidget and read by OnRowDoubleClicked, so it always refers to the most
        /// recently built detail view.
        /// </summary>
        private XDctrGridViewReport _keetaItemGrid;
        /// <summary>
        /// Paired with _keetaItemGrid: the order whose items the grid currently shows.
        /// </summary>
        private OpenDeliveryOrder _currentOrder;

        #endregion

        #region Constructors

        /// <summary>
        /// DeliveryExtenderUI.
        /// </summary>
        public KeetaDeliveryExtenderUI()
        {
            _config = _manager.GetConfig();

            // A missing or inactive config leaves this instance with no event handlers, so it
            // never receives submission or busy-wait requests.
            if (_config == null || !_config.Active)
                return;

            if (_config.BeepOnNewOrder)
                AlertSystem.SchedulePlay(_config.CustomSoundInfo);

            // These events are shared by all extenders; DeliveryExtenderOrderSubmissionRequest
            // filters by ExtenderId itself.
            DeliveryExtenderManager.OrderSubmissionRequest += DeliveryExtenderOrderSubmissionRequest;
            DeliveryExtenderManager.LocalOrderSubmissionRequest += LocalExtenderOrderSubmissionRequest;

            DeliveryExtenderManager.VerifyProcessRunning += VerifyProcessRunningRequest;
        }

        #endregion

        #region Properties

        /// <summary>
        /// See IDeliveryExtenderUI.ExtenderId.
        /// </summary>
        public string ExtenderId => "Keeta";

        /// <summary>
        /// See IDeliveryExtenderUI.Extender.
        /// </summary>
        public IDeliveryExtender Extender => _manager;

        /// <summary>
        /// See IDeliveryExtenderUI.AllowDiscardOrders.
        /// </summary>
        public bool AllowDiscardOrders => true;

        #endregion

        #region Methods

        /// <summary>
        /// See IDeliveryExtenderUI.AnimationIcon
        /// </summary>
        public string AnimationIcon(IDeliveryOrder order) =>
            $"{Constant.PathImageControls}keeta.gif";

        /// <summary>
        /// Get Widget for Order Requests.
        /// </summary>
        /// <param name="order">IDeliveryOrder</param>
        public object GetWidget(IDeliveryOrder order)
        {
            try
            {
                // Orders of any other type get no card, and any exception while building is logged
                // and also yields null.
                if (!(order is OpenDeliveryOrder od))
                    return null;

                return OpenDeliveryUiHelper.BuildOrderCard(od);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        public object GetInfoWidget(IDeliveryOrder order)
        {
            try
            {
                if (!(order is OpenDeliveryOrder od))
                    return null;
                
                // Remembered so that the row double-click handler binds external ids against the
                // order whose items are shown.
                _currentOrder = od;
                
                var widget = new VBox();
                OpenDeliveryUiHelper.AddCustomerInfoRows(widget, od);
                
                var (itemsTable, columns) = OpenDeliveryUiHelper.CreateItemsTableAndColumns();
                _keetaItemGrid = OpenDeliveryUiHelper.CreateItemsGrid(columns, 240, OnRowDoubleClicked);
                
                widget.PackStart(_keetaItemGrid, true, true, 2);
                
                // The displayed total is the order amount minus other fees, each missing value
                // counting as 0; for example, OrderAmount 50.00 with OtherFees 5.00 shows 45.00.
                OpenDeliveryUiHelper.AddTotalsSummary(widget, od, o => (o.Total?.OrderAmount?.Value ?? 0m) - (o.Total?.OtherFees?.Value ?? 0m));
                
                itemsTable.Clear();
                if (od.Items != null)
                    OpenDeliveryUiHelper.FillDataTable(od.Items, itemsTable, item => item.OriginalPrice.Value, null);
                
                _keetaItemGrid.SetSource(itemsTable);
                _keetaItemGrid.ExpandAll();

                // Separator at the end
                widget.PackEnd(new HSeparator());

                return widget;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Resolves a colon-separated path of 1-based positions, one level per segment, descending
        /// into Options. For "2:3" it returns the third option of the second item. If item 2 has no
        /// options, extra segments are ignored and item 2 is returned. A non-numeric or
        /// non-positive segment such as "2:0" yields null. Positions must lie within the list,
        /// because indexing is unchecked.
        /// </summary>
        private OpenDeliveryOrderItem GetOrderItemFromList(List<OpenDeliveryOrderItem> list, string idString, int currentIndex = 0)
        {
            var ids = idString.Split(':');

            if (!int.TryParse(ids[currentIndex], out var id) || id <= 0)
                return null;
            
            // Converts the 1-based position to a 0-based list index.
            id--;

            var orderItem = list[id];

            // Recurses only while the current item has options and the path still has segments
            // left.
            if((orderItem.Options?.Count ?? 0) > 0 && currentIndex + 1 < ids.Length)
            {
                currentIndex++;
                orderItem = GetOrderItemFromList(orderItem.Options, idString, currentIndex);
            }

            return orderItem;
        }
		
        private void OnRowDoubleClicked(object sender, EventArgs e)
        {
            OpenDeliveryUiHelper.HandleRowDoubleClickBindExternalId(_keetaItemGrid, _currentOrder, ExtenderId);
        }

        /// <summary>
        /// See IBusiness.CanBeLoaded.
        /// </summary>
        public bool CanBeLoaded()
        {
            if (_config == null)
                return false;

            // The existing _config instance is handed to ConfigProvider.Get before Active is
            // re-read, so this check does not rely only on the constructor's read.
            var config = new ConfigProvider();
            config.Get(_config);

            if (!_config.Active)
            {
                return false; // No aparecer mais avisos de erro indevidamente
            }

            return SolroMex.ClientCountryCode == 55; // Apenas para Brasil
        }

        /// <summary>
        /// See IDeliveryExtenderUI.CanAcceptOrder.
        /// </summary>
        public bool CanAcceptOrder(IDeliveryOrder order, out string message)
        {
            if (!(order is OpenDeliveryOrder od))
            {
                message = string.Empty;
                return false;
            }

            // For an order of another type the message is empty. Otherwise the message is set
            // before the state test, so it is meaningful only when false is returned.
            if (string.IsNullOrEmpty(od.Id))
            {
                message = "Código de encomenda vazio.";
                return false;
            }

            message = "Não é possível aceitar um pedido que não está em espera";
            // Acceptance is allowed for both PLACED and PLACED_NEW, while rejection allows only
            // PLACED.
            return od.LastEvent == OpenDeliveryOrderEvents.PLACED || od.LastEvent == OpenDeliveryOrderEvents.PLACED_NEW;
        }

        /// <summary>
        /// See IDeliveryExtenderUI.OnAcceptOrder.
        /// </summary>
        public bool OnAcceptOrder(IDeliveryOrder order, bool autoAccept)
        {
            if (!(order is OpenDeliveryOrder od))
                return false;

            // Requires a manager, pending new orders for "Keeta" (the same text as ExtenderId), a
            // non-empty id, and a last event of PLACED or PLACED_NEW.
            if (_manager == null || !DeliveryExtenderManager.HasNewOrders("Keeta") ||
                string.IsNullOrEmpty(od.Id) ||
                od == null || od.LastEvent != OpenDeliveryOrderEvents.PLACED && od.LastEvent != OpenDeliveryOrderEvents.PLACED_NEW)
                return false;

            // For a manual accept of the only queued order that the manager routes to EXTENDER_UI,
            // the delivery UI is opened before confirming.
            if (DeliveryExtenderManager.Orders.Count == 1 && _manager.RedirectTo(od.Id) == DeliveryOrderRedirect.EXTENDER_UI && !autoAccept)
            {
                DeliveryExtenderManager.OnShowDeliveryUI();
            }

            // The confirmation result is returned as is; the UI cleanup below runs whether or not
            // confirmation succeeded.
            var result = _manager.Confirmation(od.Id, autoAccept);
            // Verificar se as subscrições dos widgets já removeram, ou esperar 250ms,
            // Para forçar o método abaixo vai ter que estar em background.
            DeliveryExtenderManager.OnClearUpInfoWidget();

            // Once no orders remain queued, the order request UI is hidden.
            if (DeliveryExtenderManager.Orders.Count == 0)
            {
                DeliveryExtenderManager.OnShowOrderRequestUI(false);
            }
            return result;
        }

        /// <summary>
        /// See IDeliveryExtenderUI.CanDiscardOrder.
        /// </summary>
        public bool CanDiscardOrder(IDeliveryOrder order, out string message)
        {
            if (!(order is OpenDeliveryOrder od))
            {
                message = string.Empty;
                return false;
            }

            // Discarding is allowed only in the terminal states listed: concluded, cancelled,
            // timed out, rejected and delivered.
            message = $"Não é possível descartar um pedido que esteja no estado {od.LastEvent}";
            return od != null && (od.LastEvent == OpenDeliveryOrderEvents.CONCLUDED
                                  || od.LastEvent == OpenDeliveryOrderEvents.CANCELLED
                                  || od.LastEvent == OpenDeliveryOrderEvents.TIMEDOUT
                                  || od.LastEvent == OpenDeliveryOrderEvents.REJECTED
                                  || od.LastEvent == OpenDeliveryOrderEvents.DELIVERED);
        }

        /// <summary>
        /// See IDeliveryExtenderUI.OnDiscardOrder.
        /// </summary>
        public bool OnDiscardOrder(IDeliveryOrder order)
        {
            if (!(order is OpenDeliveryOrder od))
                return false;

            try
            {
                // A cancelled order that had already been accepted gets a warning to cancel it
                // manually in the delivery channel, but it is still removed just below.
                if (od.LastEvent == OpenDeliveryOrderEvents.CANCELLED &&
                    DeliveryExtenderManager.GetOrderAccepted(ExtenderId, od.Id) != null)
                {    
                    MessageDispatcher.Show($"O pedido {od.Type} com o nº {od.Id} já tinha sido aceite.\n" +
                                           "Terá de o cancelar manualmente no Delivery.", "Keeta", MessageButton.OK, MessageImage.Warning);
                }

                DeliveryExtenderManager.RemoveOrder(od);

                // Verificar se as subscrições dos widgets já removeram, ou esperar 250ms,
                // Para forçar o método abaixo vai ter que estar em background.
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
        /// See IDeliveryExtenderUI.CanRejectOrder.
        /// </summary>
        public bool CanRejectOrder(IDeliveryOrder order, out string message)
        {
            if (!(order is OpenDeliveryOrder od))
            {
                message = string.Empty;
                return false;
            }

            message = "Não é possível rejeitar um pedido que não está em espera.";
            // Only PLACED orders can be rejected; PLACED_NEW orders cannot.
            return od.LastEvent == OpenDeliveryOrderEvents.PLACED;
        }

        /// <summary>
        /// See IDeliveryExtenderUI.OnRejectOrder.
        /// </summary>
        public bool OnRejectOrder(IDeliveryOrder order, bool fromExternalDevice)
        {
            // The private overload also requires a manager and a non-null item list; when it
            // fails, false is returned without any message.
            if (!CanRejectOrder(order))
                return false;

            var od = (OpenDeliveryOrder)order;
            try
            {
                // Calls from an external device skip the dialog and send this new, unfilled
                // Reason.
                var selectedReason = new Reason();
                if (!fromExternalDevice)
                {
                    var lstreason = OpenDeliveryCancellation.GetDisplayReasons();
                    // The chosen reason comes back through the out parameter; null means none was
                    // chosen and no cancellation is requested.
                    _ = new ReasonSelectionUI(WidgetUtil.GetActiveWindow(),
                                                            Language.Translate(12286), lstreason,
                                                            out selectedReason, 600, 500);
                    if (selectedReason == null)
                        return false;

                    // The reason id shown to the user is converted to the id the API expects
                    // before sending.
                    selectedReason.Id = OpenDeliveryCancellation.MapFriendlyIdToApiId(selectedReason.Id);
                }

                var result = _manager.RequestCancellation(od.Id, selectedReason);
                if (result)
                {
                    if (!fromExternalDevice)
                        _ = MessageDG.ShowSuccess(WidgetUtil.GetActiveWindow(), "Keeta", "Pedido de cancelamento enviado.");
                }
                else
                {
                    if (!fromExternalDevice)
                        _ = MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "Keeta", $"Falha ao cancelar o pedido \"{od.Id}\".");
                }

                // Verificar se as subscrições dos widgets já removeram, ou esperar 250ms,
                // Para forçar o método abaixo vai ter que estar em background.
                DeliveryExtenderManager.OnClearUpInfoWidget();

                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Unlike the success and failure dialogs, this error dialog is shown even for
                // external-device calls.
                _ = MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "Keeta", ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Checks if the selected order can be rejected.
        /// </summary>
        /// <param name="iDeliveryOrder">An IDeliveryOrder object.</param>
        private bool CanRejectOrder(IDeliveryOrder iDeliveryOrder) =>
            iDeliveryOrder is OpenDeliveryOrder od && !(_manager is null) && od.Items != null && od.LastEvent == OpenDeliveryOrderEvents.PLACED;

        /// <summary>
        /// See IDeliveryExtenderUI.GetClientOrderPhone.
        /// </summary>
        public string GetClientOrderPhone(IDeliveryOrder order) => (order as OpenDeliveryOrder)?.Customer?.Phone?.Number;

        #region Requests

        /// <summary>
        /// DeliveryExtenderManager OrderSubmissionRequest Handler.
        /// </summary>
        private void DeliveryExtenderOrderSubmissionRequest(object sender, OrderSubmissionRequesEventArgs e)
        {
            // This handler runs for every extender's submissions; only statuses whose ExtenderType
            // equals "Keeta" are forwarded, together with the config's PrintScontaInAutoAccept
            // flag.
            if (ExtenderId == e.DeliveryStatus.ExtenderType)
            {
                DeliveryExtenderOrderSubmissionRequest(e, _config.PrintScontaInAutoAccept);
            }
        }

        private void VerifyProcessRunningRequest(object sender, EventArgs args)
        {
            // Blocks the calling thread, polling every 200 ms with no timeout, until all three
            // MainWindow flags are false.
            while (MainWindow.FCONTA_FLAG || MainWindow.SCONTA_FLAG || MainWindow.ENVIA_FLAG)
            {
                // Validate if some request for fiscal document is running
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// DeliveryExtenderManager LocalOrderSubmissionRequest Handler.
        /// </summary>
        private void LocalExtenderOrderSubmissionRequest(object sender, LocalOrderSubmissionRequestEventArgs e)
        {
            // Stock is checked first, but low stock is only reported and does not stop the ENVIA
            // call below.
            ValidateStock(e.DbContext, e.DocumentBodies);

            ItemsSelectionWT.GetInstance().ENVIA(e.DbContext, e.TableNumber, e.UserId, false, true, IniFile.Terminal,
                (DeliveryPrintBE)null);
        }

        private void ValidateStock(DbUniversal dbContext, List<DocumentBodyBE> documentBodies)
        {
            // The whole check is skipped when online stock is off in the global configuration.
            if (!GlobalVars.GlobalXConfigBE.OnlineStock)
                return;

            documentBodies.ForEach(body => {
                try
                {
                    // Bodies whose ItemKeyId is missing from the global item dictionary, or when
                    // that dictionary is null, are skipped without a check.
                    if (GlobalVars.GlobalDictionaryItems != null &&
                        GlobalVars.GlobalDictionaryItems.TryGetValue(body.ItemKeyId, out var item))
                    {
                        ItemsSelectionWT.GetInstance().VerifyStock(item, body, body.Quantity, true, dbContext);
                    }
                }
                catch (LowStockException exception)
                {
                    // Each LowStockException is shown and logged, and the loop moves on to the
                    // next body; other exception types propagate to the caller.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Constant.ApplicationName,
                        exception.Message);
                    Log.Write(exception);
                }
            });
        }

        public override Reason GetReasonCancellation(DeliveryStatusBE dstatus)
        {
            // Shows the same reason dialog as OnRejectOrder. It returns null when no reason is
            // chosen; otherwise it returns the reason with its id converted to the API id.
            var reasonsList = OpenDeliveryCancellation.GetDisplayReasons();
            _ = new ReasonSelectionUI(WidgetUtil.GetActiveWindow(),
                                                    Language.Translate(12286), reasonsList,
                                                    out var selectedReason, 600, 500);

            if (selectedReason == null)
                return null;

            selectedReason.Id = OpenDeliveryCancellation.MapFriendlyIdToApiId(selectedReason.Id);

            return selectedReason;
        }
        #endregion Requests

        #endregion Methods
    }
}
