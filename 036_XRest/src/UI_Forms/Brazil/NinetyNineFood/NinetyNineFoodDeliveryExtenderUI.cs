/*
 * Connects the 99Food delivery platform to the point-of-sale delivery screen. It builds order
 * cards and detail widgets, decides which orders may be accepted, discarded or rejected, and
 * forwards those actions to an OpenDeliveryManager bound to the NinetyNineFood platform. The
 * constructor subscribes to static DeliveryExtenderManager events only when the platform config
 * exists and is active; those handlers then serve order submission, local submission with stock
 * checks, and waits for running processes. GetInfoWidget stores the shown order and item grid in
 * fields that the row double-click handler reads later.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Box = Gtk.Box;
using static XRest.UI_Forms.Brazil.OpenDelivery.OpenDeliveryUiHelper;

namespace XRest.UI_Forms.Brazil.NinetyNineFood;

public class NinetyNineFoodDeliveryExtenderUI : DeliveryExtenderUIBase, IDeliveryExtenderUI
{
    /// <summary>
    /// Read once in the constructor and may be null. Every later check depends on it, and the
    /// submission handler reads PrintScontaInAutoAccept from it.
    /// </summary>
    private readonly OpenDeliveryConfig _config;
    private XDctrGridViewReport _ninetyNineFoodItemGrid;
    /// <summary>
    /// Set by GetInfoWidget so that OnRowDoubleClicked binds external ids against the order whose
    /// details are currently shown.
    /// </summary>
    private OpenDeliveryOrder _currentOrder;
    private readonly OpenDeliveryManager _manager = new(OpenDeliveryPlatform.NinetyNineFood);

    public NinetyNineFoodDeliveryExtenderUI()
    {
        _config = _manager.GetConfig();

        // Returning here leaves the extender without event subscriptions, so an inactive or
        // missing config never receives submission or process-check requests.
        if (_config == null || !_config.Active)
            return;

        if (_config.BeepOnNewOrder)
            AlertSystem.SchedulePlay(_config.CustomSoundInfo);

        // These are static events shared by every extender, so each handler must filter or act
        // only on what belongs to this one.
        DeliveryExtenderManager.OrderSubmissionRequest += DeliveryExtenderOrderSubmissionRequest;
        DeliveryExtenderManager.LocalOrderSubmissionRequest += LocalExtenderOrderSubmissionRequest;
        DeliveryExtenderManager.VerifyProcessRunning += VerifyProcessRunningRequest;
    }

    public string ExtenderId => "99Food";

    public IDeliveryExtender Extender => _manager;

    public bool AllowDiscardOrders => true;

    public string AnimationIcon(IDeliveryOrder order)
    {
        return Constant.PathImageControls + "ninety_nine_food.gif";
    }

    public object GetWidget(IDeliveryOrder order)
    {
        try
        {
            // Orders from other platforms yield no widget; any exception is logged and also yields
            // null rather than breaking the order list.
            if (order is not OpenDeliveryOrder openDeliveryOrder) return null;

            return BuildOrderCard(openDeliveryOrder);
        }
        catch (Exception e)
        {
            Log.Write(e);
            return null;
        }
    }

    public object GetInfoWidget(IDeliveryOrder order)
    {
        try
        {
            if (order is not OpenDeliveryOrder openDeliveryOrder) return null;
            _currentOrder = openDeliveryOrder;

            var vbox = new VBox();

            AddCustomerInfoRows(vbox, openDeliveryOrder);

            // The grid is bound to itemsTable only after the table has been cleared and filled, so
            // the grid shows the rows of this order alone.
            var (itemsTable, itemColumns) = CreateItemsTableAndColumns();
            _ninetyNineFoodItemGrid = CreateItemsGrid(itemColumns, 240, OnRowDoubleClicked);
            vbox.PackStart(_ninetyNineFoodItemGrid, true, true, 2);

            // The totals use the items price and fall back to 0 when Total or ItemsPrice is
            // missing.
            AddTotalsSummary(vbox, openDeliveryOrder, o => o.Total?.ItemsPrice?.Value ?? 0);

            itemsTable.Clear();
            if (openDeliveryOrder.Items != null)
                FillDataTable(
                    openDeliveryOrder.Items,
                    itemsTable,
                    item => item.UnitPrice.Value
                );
            _ninetyNineFoodItemGrid.SetSource(itemsTable);
            _ninetyNineFoodItemGrid.ExpandAll();

            vbox.PackEnd(new HSeparator());

            return vbox;
        }
        catch (Exception e)
        {
            Log.Write(e);
            return null;
        }
    }

    private void OnRowDoubleClicked(object sender, EventArgs e)
    {
        HandleRowDoubleClickBindExternalId(_ninetyNineFoodItemGrid, _currentOrder, ExtenderId);
    }

    /// <summary>
    /// Returns false for a missing config. Active is checked only after ConfigProvider.Get has been
    /// given the config object. Loading also requires SolroMex.ClientCountryCode to equal 55.
    /// </summary>
    public bool CanBeLoaded()
    {
        if (_config == null) return false;
        var data = new ConfigProvider();
        data.Get(_config);
        if (!_config.Active) return false;

        return SolroMex.ClientCountryCode == 55;
    }

    public bool CanAcceptOrder(IDeliveryOrder order, out string message)
    {
        if (order is not OpenDeliveryOrder openDeliveryOrder)
        {
            message = string.Empty;
            return false;
        }

        if (string.IsNullOrEmpty(openDeliveryOrder.Id))
        {
            message = "Código de encomenda vazio.";
            return false;
        }

        // The message is assigned before the state test so the caller has a reason whenever the
        // result is false. Only PLACED or CONFIRMED orders can be accepted.
        message = "Não é possível aceitar um pedido que não está em espera";
        var state = openDeliveryOrder.LastEvent == OpenDeliveryOrderEvents.PLACED || openDeliveryOrder.LastEvent == OpenDeliveryOrderEvents.CONFIRMED;

        return state;
    }

    public bool OnAcceptOrder(IDeliveryOrder order, bool autoAccept)
    {
        if (order is not OpenDeliveryOrder openDeliveryOrder)
            return false;

        // Acceptance stops unless the delivery manager reports new orders for this extender.
        if (_manager == null || !DeliveryExtenderManager.HasNewOrders("99Food"))
            return false;

        if (string.IsNullOrEmpty(openDeliveryOrder.Id))
            return false;

        if (openDeliveryOrder == null || (openDeliveryOrder.LastEvent != OpenDeliveryOrderEvents.PLACED &&
                                          openDeliveryOrder.LastEvent != OpenDeliveryOrderEvents.CONFIRMED))
            return false;

        // When this is the only pending order, it is redirected to the POS, and acceptance is
        // manual, the delivery UI is opened before confirming.
        if (DeliveryExtenderManager.Orders.Count == 1 &&
            _manager.RedirectTo(openDeliveryOrder.Id) ==
            DeliveryOrderRedirect.POS &&
            !autoAccept)
        {
            DeliveryExtenderManager.OnShowDeliveryUI();
        }

        var result = _manager.Confirmation(openDeliveryOrder.Id, autoAccept);
        // After confirmation the info panel is cleared. Once no orders remain, the order request
        // UI is hidden.
        DeliveryExtenderManager.OnClearUpInfoWidget();
        if (DeliveryExtenderManager.Orders.Count == 0)
            DeliveryExtenderManager.OnShowOrderRequestUI(false);

        return result;
    }

    public bool CanDiscardOrder(IDeliveryOrder order, out string message)
    {
        if (order is not OpenDeliveryOrder openDeliveryOrder)
        {
            message = string.Empty;
            return false;
        }

        // Discarding is allowed only in the TAKEN, CANCELLATION_REQUESTED, CANCELLED, CONCLUDED
        // and PROBABLE_DUPLICATE states. For example, a PLACED order returns false with this
        // message naming PLACED.
        message = $"Não é possível descartar um pedido que esteja no estado {openDeliveryOrder.LastEvent}";

        var response = order != null && (
            openDeliveryOrder.LastEvent == OpenDeliveryOrderEvents.TAKEN ||
            openDeliveryOrder.LastEvent == OpenDeliveryOrderEvents.CANCELLATION_REQUESTED ||
            openDeliveryOrder.LastEvent == OpenDeliveryOrderEvents.CANCELLED ||
            openDeliveryOrder.LastEvent == OpenDeliveryOrderEvents.CONCLUDED ||
            openDeliveryOrder.LastEvent == OpenDeliveryOrderEvents.PROBABLE_DUPLICATE);
        return response;
    }

    public bool OnDiscardOrder(IDeliveryOrder order)
    {
        if (order is not OpenDeliveryOrder openDeliveryOrder)
            return false;

        try
        {
            // A cancelled order that was already accepted locally triggers a warning to cancel it
            // by hand. The order is still removed from the list afterwards.
            if (openDeliveryOrder.LastEvent.Equals(OpenDeliveryOrderEvents.CANCELLED) &&
                DeliveryExtenderManager.GetOrderAccepted(ExtenderId, openDeliveryOrder.Id) != null)
                MessageDispatcher.Show($"O pedido {openDeliveryOrder.Type} com o nº {openDeliveryOrder.Id} já tinha sido aceite.\nTerá de o cancelar manualmente no Delivery.", "99Food", MessageButton.OK, MessageImage.WARNING);

            DeliveryExtenderManager.RemoveOrder(openDeliveryOrder);
            DeliveryExtenderManager.OnClearUpInfoWidget();
            return true;
        }
        catch (Exception e)
        {
            Log.Write(e);
            return false;
        }
    }

    public bool CanRejectOrder(IDeliveryOrder order, out string message)
    {
        if (order is not OpenDeliveryOrder openDeliveryOrder)
        {
            message = string.Empty;
            return false;
        }

        message = "Não é possível rejeitar um pedido que não está em espera.";
        return openDeliveryOrder.LastEvent == OpenDeliveryOrderEvents.PLACED;
    }

    public bool OnRejectOrder(IDeliveryOrder order, bool fromExternalDevice)
    {
        // Uses the private overload, which also requires a non-null item list and manager on top
        // of the PLACED state.
        if (!CanRejectOrder(order))
            return false;

        var openDeliveryOrder = (OpenDeliveryOrder)order;
        try
        {
            // Requests from an external device skip the dialog and send this default Reason as is.
            Reason reason = new();
            if (!fromExternalDevice)
            {
                var reasons = OpenDeliveryCancellation.GetDisplayReasons();
                var _ = new ReasonSelectionUI(WidgetUtil.GetActiveWindow(), Language.Translate(12286), reasons, out reason, 600, 500);

                // A null reason means the user closed the selection dialog, so nothing is sent to
                // the platform.
                if (reason == null)
                    return false;

                // The dialog works with display ids. The platform expects its own ids, so the
                // selected id is translated before sending.
                reason.Id = OpenDeliveryCancellation.MapFriendlyIdToApiId(reason.Id);
            }

            var response = _manager.RequestCancellation(openDeliveryOrder.Id, reason);
            // Success and failure dialogs appear only for local requests. An exception, however,
            // shows an error dialog in every case.
            if (response)
            {
                if (!fromExternalDevice)
                    MessageDG.ShowSuccess(WidgetUtil.GetActiveWindow(), "99Food", "Pedido de cancelamento enviado.");
            }
            else
            {
                if (!fromExternalDevice)
                    MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "99Food", $"Falha ao cancelar o pedido \"{openDeliveryOrder.Id}\".");
            }

            DeliveryExtenderManager.OnClearUpInfoWidget();
            return response;
        }
        catch (Exception e)
        {
            Log.Write(e);
            MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "99Food", e.Message);
            return false;
        }
    }

    private bool CanRejectOrder(IDeliveryOrder iDeliveryOrder)
    {
        if (iDeliveryOrder is not OpenDeliveryOrder openDeliveryOrder)
            return false;

        return openDeliveryOrder != null
               && _manager != null
               && openDeliveryOrder.Items != null
               && openDeliveryOrder.LastEvent == OpenDeliveryOrderEvents.PLACED;
    }

    public string GetClientOrderPhone(IDeliveryOrder order)
    {
        if (order is not OpenDeliveryOrder openDeliveryOrder)
            return null;

        return openDeliveryOrder?.Customer?.Phone?.Number;
    }

    /// <summary>
    /// Every subscribed extender receives this event, so only requests whose ExtenderType matches
    /// this extender's id are handled.
    /// </summary>
    private void DeliveryExtenderOrderSubmissionRequest(object sender, OrderSubmissionRequesEventArgs e)
    {
        if (ExtenderId != e.DeliveryStatus.ExtenderType)
            return;
        base.DeliveryExtenderOrderSubmissionRequest(e, _config.PrintScontaInAutoAccept);
    }

    /// <summary>
    /// Blocks the calling thread, polling every 200 ms, until none of the three MainWindow flags is
    /// set.
    /// </summary>
    private void VerifyProcessRunningRequest(object sender, EventArgs args)
    {
        while (MainWindow.FCONTA_FLAG || MainWindow.SCONTA_FLAG || MainWindow.ENVIA_FLAG)
            System.Threading.Thread.Sleep(200);
    }

    private void LocalExtenderOrderSubmissionRequest(object sender, LocalOrderSubmissionRequestEventArgs e)
    {
        // Stock is checked before the order is sent through ENVIA. Low stock only informs the user
        // and does not stop the submission.
        ValidateStock(e.DbContext, e.DocumentBodies);
        ItemsSelectionWT.GetInstance().ENVIA(e.DbContext, e.TableNumber, e.UserId, false, true, IniFile.Terminal, null);
    }

    private void ValidateStock(DbUniversal dbContext, List<DocumentBodyBE> documentBodies)
    {
        // Runs only when online stock is enabled. Bodies whose ItemKeyId is not in the global item
        // dictionary are skipped.
        if (!GlobalVars.GlobalXConfigBE.OnlineStock) return;
        documentBodies.ForEach(body =>
        {
            try
            {
                if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.TryGetValue(body.ItemKeyId, out var item))
                    ItemsSelectionWT.GetInstance().VerifyStock(item, body, body.Quantity, true, dbContext);
            }
            catch (LowStockException ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.INFO, Constant.ApplicationName, ex.Message);
                Log.Write(ex);
            }
        });
    }

    /// <summary>
    /// Shows the same reason dialog as a local rejection. It returns null when the user cancels,
    /// otherwise the reason with its id mapped to the platform's id.
    /// </summary>
    public override Reason GetReasonCancellation(DeliveryStatusBE dstatus)
    {
        var reasons = OpenDeliveryCancellation.GetDisplayReasons();
        var _ = new ReasonSelectionUI(WidgetUtil.GetActiveWindow(), Language.Translate(12286), reasons, out var reason, 600, 500);

        if (reason == null)
            return null;

        reason.Id = OpenDeliveryCancellation.MapFriendlyIdToApiId(reason.Id);
        return reason;
    }
}
