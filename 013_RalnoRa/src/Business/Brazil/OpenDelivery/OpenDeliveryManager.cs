using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
    /// <summary>
    /// A platform of the Open Delivery standard: polls its order events, hands new orders to
    /// DeliveryExtenderManager, stores an accepted order as a delivery ticket and answers the platform
    /// for what is done with each order.
    /// </summary>
    public class OpenDeliveryManager : IDeliveryExtender
    {
        private readonly OpenDeliveryPlatform _platform;
        private OpenDeliveryConfig _config;
        private OpenDeliveryAPI _api;
        private System.Timers.Timer _pollTimer;

        public OpenDeliveryManager(OpenDeliveryPlatform platform)
        {
            _platform = platform;
            RestartManager();
        }

        /// <summary>
        /// The id the screens and the orders of this platform are registered under.
        /// </summary>
        public string ManagerId => _platform == OpenDeliveryPlatform.Keeta ? "Keeta" : "99Food";

        public string Title => ManagerId;

        public bool SupportInPlaceOrders => false;

        public bool IsActive => _config != null && _config.Active;

        /// <summary>
        /// Each read asks the platform whether the merchant answers.
        /// </summary>
        public bool IsAuthenticated => IsActive && _api != null && _api.IsMerchantAvailable(_config.MerchantId);

        protected OpenDeliveryConfig Config => _config;

        protected OpenDeliveryAPI Api => _api;

        public OpenDeliveryConfig GetConfig() => _config;

        /// <summary>
        /// Reloads the config; an active one gets a new client and polling starts again.
        /// </summary>
        public void RestartManager()
        {
            _config = OpenDeliveryPlatformFactory.CreateConfig(_platform);
            new ConfigProvider().Get(_config);

            StopService();
            if (_config.Active)
            {
                if (string.IsNullOrEmpty(_config.MerchantId))
                    throw new ArgumentNullException(ManagerId + " MerchantId is not defined!");

                _api = OpenDeliveryPlatformFactory.CreateAPI(_config);
                StartPooling();
            }
        }

        public void PlayAlert()
        {
            if (_config.BeepOnNewOrder)
                try
                {
                    if (_config.CustomSoundInfo == null)
                    {
                        Console.Beep();
                        System.Media.SystemSounds.Beep.Play();
                    }
                    else
                    {
                        AlertSystem.Play(ManagerId.ToUpperInvariant() + "_SOUND");
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e.Message);
                }
        }

        public void StopAlert()
        {
            AlertSystem.Stop(ManagerId.ToUpperInvariant() + "_SOUND");
        }

        public void StartPooling()
        {
            // Orders are shown through the screen of this platform, so polling needs it registered.
            if (!DeliveryExtenderManager.UIExtenders.ContainsKey(ManagerId))
                return;

            if (IsActive && _api != null && _pollTimer == null)
            {
                Pooling();
                _pollTimer = new System.Timers.Timer(25000) { AutoReset = false };
                _pollTimer.Elapsed += (sender, e) =>
                {
                    try { Pooling(); }
                    finally { if (sender == _pollTimer) ((System.Timers.Timer)sender).Start(); }
                };
                _pollTimer.Enabled = true;
            }
        }

        /// <summary>
        /// One poll: the events are acknowledged first (a batch the platform did not take is not
        /// processed), then a new order is fetched and announced, a known one gets its last event.
        /// </summary>
        public void Pooling()
        {
            var events = _api.GetEvents(_config.MerchantId);
            if (events.Count == 0)
                return;

            var acknowledgments = events.Select(x => new OpenDeliveryEventAcknowledgment { Id = x.EventId, OrderId = x.OrderId, EventType = x.EventType }).ToList();
            if (!_api.AcknowledgeEvents(acknowledgments))
            {
                Log.Write(ManagerId + " - Acknowledgment Failed");
                return;
            }

            foreach (var orderEvent in events.OrderBy(x => x.CreatedAt))
            {
                var existentOrder = DeliveryExtenderManager.GetOrder(ManagerId, orderEvent.OrderId) as OpenDeliveryOrder;
                if (existentOrder == null)
                {
                    var order = _api.GetOrderDetails(orderEvent.OrderId);
                    if (order == null)
                        continue;

                    order.DeliveryExtenderId = ManagerId;
                    order.LastEvent = orderEvent.EventType;
                    DeliveryExtenderManager.NewOrderArrived(order);
                    PlayAlert();

                    if (_config.AutoAccept)
                        AutoAccept(order);
                }
                else
                {
                    existentOrder.LastEvent = orderEvent.EventType;
                    DeliveryExtenderManager.OrderUpdated(existentOrder);
                }
            }
        }

        public void StopService()
        {
            if (_pollTimer != null)
            {
                _pollTimer.Stop();
                _pollTimer.Dispose();
                _pollTimer = null;
            }
        }

        /// <summary>
        /// The orders held here are read again from the platform, keeping their last event.
        /// </summary>
        public void GetNewOrders()
        {
            if (_api == null)
                return;

            foreach (OpenDeliveryOrder order in DeliveryExtenderManager.GetOrders(ManagerId).OfType<OpenDeliveryOrder>())
            {
                var apiOrder = _api.GetOrderDetails(order.Id);
                if (apiOrder == null)
                    continue;

                apiOrder.DeliveryExtenderId = ManagerId;
                apiOrder.LastEvent = order.LastEvent;
                DeliveryExtenderManager.OrderUpdated(apiOrder);
            }
        }

        public bool Confirmation(string orderId, bool autoAccept = false)
        {
            var order = (OpenDeliveryOrder)DeliveryExtenderManager.GetOrder(ManagerId, orderId);
            DbUniversal dbClone = Db.CurrentDatabase.Clone();
            try
            {
                DeliveryProvider deliveryProvider = new DeliveryProvider(dbClone);
                DeliveryItemProvider deliveryItemProvider = new DeliveryItemProvider(dbClone);
                UserBE employee = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                int deliveryNumber = deliveryProvider.GetDeliveryNumber();
                int nextAutoIncrementId = DbUtil.GetNextAutoIncrementId(dbClone, "deliverystatus");
                int docId = IniFile.Terminal * GlobalVars.GlobalDeliveryBoard + nextAutoIncrementId;

                Entity customer = OpenDeliveryHelper.GetCustomer(order);
                EntityAddress address = OpenDeliveryHelper.GetAddress(dbClone, order);
                (customer, address) = DeliveryExtenderManager.ManageCustomerAndAddress(dbClone, customer, address);

                dbClone.StartTransaction();

                List<DocumentBodyBE> docBodies = OpenDeliveryHelper.GetDocumentBodies(dbClone, order, order.Items, docId, false);
                DeliveryStatusBE deliveryStatus = OpenDeliveryHelper.GetDeliveryStatus(order, customer, address, employee, docId, deliveryNumber, _config);

                List<DeliveryItemBE> deliveryItemList = new DeliveryItemManager().GetDeliveryItems(docBodies, deliveryNumber, nextAutoIncrementId);
                deliveryProvider.Insert(deliveryStatus);
                deliveryItemList.ForEach(item => deliveryItemProvider.Insert(item));

                var salesDocumentProvider = new SalesDocumentProvider(dbClone);
                foreach (var documentBody in docBodies)
                {
                    documentBody.DocumentGuid = deliveryStatus.HeaderGuid;

                    if (GlobalVars.GlobalXConfigBE.OnlineStock)
                    {
                        try
                        {
                            if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.ContainsKey(documentBody.ItemKeyId))
                                DeliveryExtenderManager.OnVerifyStock(new VerifyStockEventArgs(GlobalVars.GlobalDictionaryItems[documentBody.ItemKeyId], documentBody));
                        }
                        catch (LowStockException)
                        {
                        }
                    }

                    salesDocumentProvider.DocumentBodyInsert(documentBody, "TmpDocumentsBodys" + IniFile.Terminal.ToString());
                }

                dbClone.CommitTransaction();

                DeliveryExtenderManager.OnOrderSubmissionRequest(new OrderSubmissionRequesEventArgs(docId, GlobalVars.GlobalEmployeeNumber, deliveryStatus, autoAccept));

                if (_api.ConfirmOrder(order.Id, deliveryNumber.ToString()))
                {
                    DeliveryExtenderManager.RemoveOrder(order);
                    DeliveryExtenderManager.OnOrderConfirmed(new OrderConfirmedEventArgs(autoAccept));
                }

                return true;
            }
            catch (Exception ex)
            {
                dbClone.RollbackTransaction();
                Log.Write(ex);

                if (!autoAccept)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, ManagerId, Language.Translate(40888) + "\"" + orderId + "\" \n" + ex.Message);
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, ManagerId, Language.Translate(45862, Title));
                return false;
            }
        }

        public void AutoAccept(OpenDeliveryOrder order)
        {
            if (order.LastEvent != OpenDeliveryOrderEvents.CREATED)
                return;

            if (DeliveryExtenderManager.VerifyBlackList(order))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, ManagerId, Language.Translate(45862, Title));
                return;
            }

            DeliveryExtenderManager.AcceptOrder(order, true);
        }

        public bool ReadyToDeliver(string orderId) => _api != null && _api.ReadyForPickup(orderId);

        public bool Dispatch(string orderId) => _api != null && _api.DispatchOrder(orderId);

        public bool DeliveryConfirmed(string orderId) => _api != null && _api.Delivered(orderId);

        public bool RequestCancellation(string orderId, Reason reason)
        {
            return _api != null && _api.RequestCancellation(orderId, reason?.Description ?? string.Empty, reason?.Id);
        }

        public DeliveryOrderRedirect RedirectTo(string orderId) => DeliveryOrderRedirect.DeliveryUI;

        public OnlineOrderConfirmationInfo GetAsConfirmationInfo(IDeliveryOrder order) => null;

        public string GetOrderJSon(IDeliveryOrder order)
        {
            try
            {
                return order is OpenDeliveryOrder openDeliveryOrder ? JsonConvert.SerializeObject(openDeliveryOrder) : string.Empty;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return string.Empty;
            }
        }

        public IDeliveryOrder GetOrderFromJSon(string jsonOrder)
        {
            try
            {
                return JsonConvert.DeserializeObject<OpenDeliveryOrder>(jsonOrder);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the menu built from the given items to the platform, in the background.
        /// </summary>
        public virtual void UploadMenu(List<ItemBE> items)
        {
            new OpenDeliveryMenuService(_config).Upload(_api, items);
        }

        /// <summary>
        /// Whether the platform answers for the merchant with the credentials of the config.
        /// </summary>
        public static bool TestConnection(string merchantId, OpenDeliveryConfig config)
        {
            if (string.IsNullOrWhiteSpace(merchantId) || config == null)
                return false;

            try
            {
                return OpenDeliveryPlatformFactory.CreateAPI(config).IsMerchantAvailable(merchantId.Trim());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Links the merchant to this software on the platform (onboarding).
        /// </summary>
        public static bool AssociatedMerchantIdOnPlatform(string merchantId, OpenDeliveryConfig config)
        {
            if (string.IsNullOrWhiteSpace(merchantId) || config == null)
                return false;

            try
            {
                return OpenDeliveryPlatformFactory.CreateAPI(config).PutMerchantOnboarding(merchantId.Trim());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
    }
}
