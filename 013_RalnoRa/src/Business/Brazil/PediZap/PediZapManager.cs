using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Timers;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.Brazil.PediZap
{
    /// <summary>
    /// The PediZap delivery platform (a delivery extender of the POS): new orders are polled from
    /// the store's PediZap site; a delivery order accepted becomes a delivery ticket (customer,
    /// address, lines), a table order (QR code) goes onto its table; the order's state is sent
    /// back to the site. The POS's menu can be uploaded to the site.
    /// </summary>
    public class PediZapManager : IDeliveryExtender
    {
        private const string ManagerId = "PediZap";
        private const string SoundKey = "PEDIZAP_SOUND";

        private PediZapConfig _config;
        private PediZapAPI _api;
        private Timer _pollTimer;
        private DateTime _lastUpdate = DateTime.Today;

        public PediZapManager()
        {
            RestartManager();
        }

        public string Title => ManagerId;

        public bool SupportInPlaceOrders => true;

        /// <summary>The site accepted the store's address and key.</summary>
        public bool IsAuthenticated => _api != null && _api.Authenticated;

        /// <summary>
        /// This terminal's PediZap settings; true when they are active and name a site and key.
        /// </summary>
        public static bool GetConfig(out PediZapConfig config)
        {
            config = new PediZapConfig { SecondaryId = IniFile.Terminal.ToString() };
            try
            {
                new ConfigProvider(DbContexts.NetworkSync ?? Db.CurrentDatabase).Get(config);
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
            return config.Active && !string.IsNullOrWhiteSpace(config.Url) && !string.IsNullOrWhiteSpace(config.Authorization);
        }

        /// <summary>Whether the site answers with this address and key.</summary>
        public static bool TestConnection(string protocol, string domain, string authorization)
        {
            if (string.IsNullOrWhiteSpace(domain) || string.IsNullOrWhiteSpace(authorization))
                return false;
            return PediZapAPI.TestConnection((string.IsNullOrWhiteSpace(protocol) ? "https" : protocol) + "://" + domain, authorization);
        }

        /// <summary>
        /// Reads the settings again; when active, signs in to the site and polls it.
        /// </summary>
        public void RestartManager()
        {
            StopService();
            if (!GetConfig(out _config))
            {
                _api = null;
                return;
            }

            _api = new PediZapAPI();
            if (_api.Authenticate(_config.Url, _config.Authorization))
                StartPooling();
        }

        public void PlayAlert()
        {
            if (_config == null || !_config.BeepOnNewOrder)
                return;
            if (_config.CustomSoundInfo == null)
            {
                Console.Beep();
                SystemSounds.Beep.Play();
            }
            else
            {
                AlertSystem.Play(SoundKey);
            }
        }

        public void StopAlert()
        {
            AlertSystem.Stop(SoundKey);
        }

        public void StartPooling()
        {
            if (!DeliveryExtenderManager.UIExtenders.ContainsKey(ManagerId) || !IsAuthenticated || _pollTimer != null)
                return;

            Pooling();
            _pollTimer = new Timer { AutoReset = false, Interval = 30 * 1000 };
            _pollTimer.Elapsed += (sender, _1) =>
            {
                try { Pooling(); }
                finally { if (sender == _pollTimer) ((Timer)sender).Start(); }
            };
            _pollTimer.Enabled = true;
        }

        public void StopService()
        {
            _pollTimer?.Stop();
            _pollTimer?.Dispose();
            _pollTimer = null;
        }

        private void Pooling()
        {
            try
            {
                IList<PediZapOrder> orders = _api.GetOrders(_lastUpdate);
                if (orders == null)
                    return;

                foreach (PediZapOrder order in orders)
                {
                    var known = DeliveryExtenderManager.GetOrder(ManagerId, order.Id, out _, out _) as PediZapOrder;
                    if (known == null)
                    {
                        if (order.Status != PediZapOrderStatus.Wait)
                            continue;
                        order.Detail = _api.GetOrderDetail(order.Id);
                        if (order.Detail == null)
                            continue;

                        DeliveryExtenderManager.NewOrderArrived(order);
                        PlayAlert();
                        if (_config.AutoAccept && (!order.IsLocalOrder || !_config.RequireConfirmationForQrCodeOrders))
                            AutoAccept(order);
                    }
                    else if (known.Status != order.Status)
                    {
                        known.Status = order.Status;
                        DeliveryExtenderManager.OrderUpdated(known);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        public void GetNewOrders()
        {
            if (IsAuthenticated)
                Pooling();
        }

        /// <summary>
        /// Accepts the order: a delivery order becomes a delivery ticket with its customer, address
        /// and lines; a table order's lines go onto its table (with the order's discount); then the
        /// site is told it is confirmed. False (with a message) when any step fails; the local writes
        /// are then undone.
        /// </summary>
        public bool Confirmation(string orderId, bool autoAccept = false)
        {
            var order = DeliveryExtenderManager.GetOrder(ManagerId, orderId) as PediZapOrder;
            if (order == null || order.Detail == null)
                return false;

            DbUniversal db = Db.CurrentDatabase.Clone();
            try
            {
                db.StartTransaction();
                if (order.IsLocalOrder)
                    ConfirmOnTable(db, order);
                else
                    ConfirmAsDelivery(db, order, autoAccept);
                db.CommitTransaction();
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                Log.Write(e);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, ManagerId,
                    autoAccept ? Language.Translate(45862, Title) : Language.Translate(40888) + "\"" + order.Id + "\" \n" + e.Message);
                return false;
            }

            if (SetStatus(order.Id, PediZapOrderStatus.Accepted))
            {
                order.Status = PediZapOrderStatus.Accepted;
                DeliveryExtenderManager.RemoveOrder(order);
                DeliveryExtenderManager.OnOrderConfirmed(new OrderConfirmedEventArgs(autoAccept));
            }
            return true;
        }

        private void ConfirmAsDelivery(DbUniversal db, PediZapOrder order, bool autoAccept)
        {
            UserBE employee = GlobalVars.GlobalListEmployee?.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
            var deliveries = new DeliveryProvider(db);
            int deliveryNumber = deliveries.GetDeliveryNumber();
            int ticketId = DbUtil.GetNextAutoIncrementId(db, "deliverystatus");
            int boardNumber = IniFile.Terminal * GlobalVars.GlobalDeliveryBoard + ticketId;

            (Entity customer, EntityAddress address) = PediZapHelper.CreateOrRetrieveCustomer(db, order);
            List<DocumentBodyBE> bodies = PediZapHelper.GetDocumentBodies(db, order.Detail.ItemsList, boardNumber, false);
            DeliveryStatusBE status = PediZapHelper.GetDeliveryStatus(order, customer, address, employee, boardNumber, deliveryNumber, _config);
            List<DeliveryItemBE> items = new DeliveryItemManager().GetDeliveryItems(bodies, deliveryNumber, ticketId);

            deliveries.Insert(status);
            var itemProvider = new DeliveryItemProvider(db);
            foreach (DeliveryItemBE item in items)
                itemProvider.Insert(item);

            var documents = new SalesDocumentProvider(db);
            foreach (DocumentBodyBE body in bodies)
            {
                body.DocumentGuid = status.HeaderGuid;
                documents.DocumentBodyInsert(body, "TmpDocumentsBodys" + IniFile.Terminal);
            }

            DeliveryExtenderManager.OnOrderSubmissionRequest(new OrderSubmissionRequesEventArgs(boardNumber, GlobalVars.GlobalEmployeeNumber, status, autoAccept));
        }

        private static void ConfirmOnTable(DbUniversal db, PediZapOrder order)
        {
            int table = order.QrCodeId;
            PediZapHelper.CreateOrRetrieveCustomer(db, order);
            List<DocumentBodyBE> bodies = PediZapHelper.GetDocumentBodies(db, order.Detail.ItemsList, table, false);

            var documents = new SalesDocumentProvider(db);
            foreach (DocumentBodyBE body in bodies)
                documents.DocumentBodyInsert(body, "TmpDocumentsBodys" + IniFile.Terminal);

            if (order.Detail.Discount > 0m && order.Detail.Subtotal > 0m)
                PediZapHelper.ApplyDiscountOnTable(db, table, order.Detail.Discount, order.Detail.Subtotal);
        }

        private bool SetStatus(string orderId, PediZapOrderStatus status, string observation = null)
        {
            if (!IsAuthenticated)
                return false;
            return _api.UpdateOrder(orderId, new PediZapUpdateOrder { Status = (int)status, Observation = observation });
        }

        public bool ReadyToDeliver(string orderId)
        {
            return SetStatus(orderId, PediZapOrderStatus.Pendente);
        }

        public bool Dispatch(string orderId)
        {
            return SetStatus(orderId, PediZapOrderStatus.Postado);
        }

        public bool DeliveryConfirmed(string orderId)
        {
            return SetStatus(orderId, PediZapOrderStatus.Delivered);
        }

        /// <summary>Cancels the order at the site, with the reason's text.</summary>
        public bool RequestCancellation(string orderId, Reason reason)
        {
            bool cancelled = SetStatus(orderId, PediZapOrderStatus.Cancel, reason?.Description);
            if (cancelled && DeliveryExtenderManager.GetOrder(ManagerId, orderId) is PediZapOrder order)
                order.Status = PediZapOrderStatus.Cancel;
            return cancelled;
        }

        /// <summary>A table (QR code) order opens its table; a delivery order goes to the printer.</summary>
        public DeliveryOrderRedirect RedirectTo(string orderId)
        {
            var order = DeliveryExtenderManager.GetOrder(ManagerId, orderId) as PediZapOrder;
            return order != null && order.IsLocalOrder ? DeliveryOrderRedirect.Table : DeliveryOrderRedirect.Printer;
        }

        /// <summary>A table order as the POS confirms it (table, items); null for a delivery order.</summary>
        public OnlineOrderConfirmationInfo GetAsConfirmationInfo(IDeliveryOrder deliveryOrder)
        {
            if (!(deliveryOrder is PediZapOrder order) || !order.IsLocalOrder || order.Detail?.ItemsList == null)
                return null;

            return new OnlineOrderConfirmationInfo
            {
                Id = order.Id,
                DeliveryExtenderId = ManagerId,
                BoardId = order.QrCodeId,
                OrderDate = order.OrderDate,
                Details = order.Detail.ItemsList.Select(x => new OnlineOrderConfirmationInfoDetail { ItemKeyId = x.ItemKeyId, Quantity = x.Quantity }).ToList()
            };
        }

        public string GetOrderJSon(IDeliveryOrder order)
        {
            try
            {
                return order is PediZapOrder pediZapOrder ? JsonConvert.SerializeObject(pediZapOrder) : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public IDeliveryOrder GetOrderFromJSon(string jsonOrder)
        {
            try
            {
                return JsonConvert.DeserializeObject<PediZapOrder>(jsonOrder);
            }
            catch
            {
                return null;
            }
        }

        public void AutoAccept(PediZapOrder order)
        {
            if (order.Status != PediZapOrderStatus.Wait)
                return;
            if (DeliveryExtenderManager.VerifyBlackList(order))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, ManagerId, Language.Translate(45862, Title));
                return;
            }
            DeliveryExtenderManager.AcceptOrder(order, true);
        }

        /// <summary>Uploads the items (and their families) to the site as its menu, in the background.</summary>
        public void UploadMenu(List<ItemBE> items)
        {
            if (!IsAuthenticated || items == null || items.Count == 0)
                return;
            PediZapMenu.Upload(_config, _api, items);
        }
    }
}
