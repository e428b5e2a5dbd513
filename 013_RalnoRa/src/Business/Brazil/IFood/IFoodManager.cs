/*
 * Connects the point-of-sale terminal to the iFood delivery platform as a delivery extender. It
 * loads this terminal's configuration, authenticates, and polls the platform on a one-shot timer
 * that re-arms itself. Each poll acknowledges the fetched order events, then either fetches
 * details for unseen orders and hands them to DeliveryExtenderManager, or merges status changes
 * into known orders and raises terminal notifications for return and pickup-code states.
 * Confirming an order writes delivery and document rows in one transaction on a cloned database
 * before confirming with the platform. A background process reconciles local items with the
 * platform's products, categories and items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.IFood;
using RalnoRa.Entities.IFood;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.Brazil.IFood
{
    /// <summary>
    /// Holds the per-terminal config and the poll timer as instance state. The Elapsed handler
    /// calls Pooling on a thread-pool thread, so that state is read both there and by the public
    /// methods.
    /// </summary>
    public class IFoodManager : IDeliveryExtender
    {
        /// <summary>
        /// Replaced by a fresh object on every RestartManager call, so values set on it at runtime,
        /// such as CatalogVersion, last only until the next restart unless saved.
        /// </summary>
        private IFoodConfig _iFoodConfig;
        /// <summary>
        /// Uses the default database rather than a clone. HandleOrderStatus and ReturnCodeReceived
        /// use it outside any transaction.
        /// </summary>
        private DeliveryProvider _deliveryProvider = new DeliveryProvider();
        /// <summary>
        /// One client serves polling, confirmation and menu upload. RestartManager calls
        /// Authenticate on it before StartPooling runs.
        /// </summary>
        private IFoodAPI _ifoodAPI = new IFoodAPI();
        /// <summary>
        /// Null whenever polling is stopped. IsRunning tests it, StartPooling creates a timer only
        /// while it is null, and StopService disposes it and sets it back to null.
        /// </summary>
        private System.Timers.Timer _pollTimer;
        /// <summary>
        /// Static, so every IFoodManager instance shares one id. UploadMenu uses it to allow only
        /// one upload background process to be registered at a time.
        /// </summary>
        private static readonly Guid _uploadProcessId = Guid.NewGuid();

        public static Guid UploadProcessId => _uploadProcessId;

        public IFoodManager()
        {
            // Running the full restart here means construction can throw ArgumentNullException
            // when the stored config is active but has no MerchantId, and it can also start
            // polling.
            RestartManager();
        }

        public void RestartManager()
        {
            // The terminal number is the SecondaryId the config is looked up by. The return value
            // of Get is not used, so later checks read whatever Get leaves in this same instance.
            _iFoodConfig = new IFoodConfig { SecondaryId = IniFile.Terminal.ToString() };
            new ConfigProvider(DbContexts.NetworkSync).Get(_iFoodConfig);

            // Only an active config stops the current timer, re-authenticates and restarts
            // polling.
            if (_iFoodConfig != null && _iFoodConfig.Active)
            {
                if (string.IsNullOrEmpty(_iFoodConfig.MerchantId))
                    throw new ArgumentNullException("IFood MerchantId is not defined!");

                // The timer is stopped and cleared before authenticating because StartPooling only
                // builds a timer while _pollTimer is null. Without this step a restart would keep
                // the old timer.
                StopService();

                // If authentication fails, polling stays off, because the timer was already
                // cleared above.
                if (_ifoodAPI.Authenticate(_iFoodConfig))
                {
                    StartPooling();
                }
            }
        }      

        /// <summary>
        /// Used as the platform name inside the auto-accept warning messages.
        /// </summary>
        public string Title => "IFood";

        public bool IsActive => _iFoodConfig != null && _iFoodConfig.Active;

        /// <summary>
        /// True as soon as a timer exists; it does not reflect whether authentication succeeded.
        /// </summary>
        public bool IsRunning => IsActive && _pollTimer != null;

        /// <summary>
        /// Each read makes a live merchant-status call, and any non-null answer counts as
        /// authenticated. An inactive config returns false without calling the platform.
        /// </summary>
        public bool IsAuthenticated => IsActive ? _ifoodAPI.GetMerchantStatus() != null : false;

        /// <summary>
        /// Called from Pooling for each newly registered order. With no custom sound configured, it
        /// plays both a console beep and the system beep; otherwise it plays the "IFOOD_SOUND"
        /// alert. Any exception is only logged, so a failing sound device cannot break the poll
        /// loop.
        /// </summary>
        public void PlayAlert()
        {
            if (_iFoodConfig.BeepOnNewOrder)
                try
                {
                    if (_iFoodConfig.CustomSoundInfo == null)
                    {
                        Console.Beep();
                        System.Media.SystemSounds.Beep.Play();
                    }
                    else
                    {
                        AlertSystem.Play("IFOOD_SOUND");
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e.Message);
                }
        }

        public void StopAlert()
        {
            // Stops the named alert whichever branch of PlayAlert ran.
            AlertSystem.Stop("IFOOD_SOUND");
        }

        public bool SupportInPlaceOrders => false;

        /// <summary>
        /// Returns immediately unless a UI extender keyed "IFood" is registered, and builds nothing
        /// if the config is inactive or a timer already exists. Before the first poll, the catalog
        /// version is fetched once if unknown. It is then migrated to "v2" when it differs.
        /// Example: CatalogVersion null, GetCatalogVersion returns "v1", UpdateCatalogVersion
        /// succeeds, so "v2" is saved and the next start skips both calls.
        /// </summary>
        public void StartPooling()
        {
            if (!DeliveryExtenderManager.UIExtenders.ContainsKey("IFood"))
                return;

            if (_iFoodConfig != null && _iFoodConfig.Active && _pollTimer == null)
            {
                if (_iFoodConfig.CatalogVersion == null)
                {
                    _iFoodConfig.CatalogVersion = _ifoodAPI.GetCatalogVersion();
                }

                // When the migration call fails, nothing is saved and the old value stays, so the
                // next StartPooling tries again.
                if (_iFoodConfig.CatalogVersion != "v2")
                    if (_ifoodAPI.UpdateCatalogVersion())
                    {
                        _iFoodConfig.CatalogVersion = "v2";
                        new ConfigProvider(DbContexts.NetworkSync).Save(_iFoodConfig);
                    }

                // The first poll runs synchronously. After that, Elapsed fires on a thread-pool
                // thread 25 s after the previous Pooling call has returned.
                Pooling();
                // If the synchronous Pooling above throws, the exception leaves StartPooling
                // before this timer is created, so _pollTimer stays null and a later StartPooling
                // can retry. AutoReset false makes the timer one-shot, so two polls never overlap.
                _pollTimer = new System.Timers.Timer(25000) { AutoReset = false };
                _pollTimer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) =>
                {
                    // The restart sits in finally so a throwing poll still schedules the next one.
                    // The sender check keeps a timer that StopService has replaced or cleared from
                    // re-arming itself.
                    try { Pooling(); }
                    finally { if (sender == _pollTimer) ((System.Timers.Timer)sender).Start(); }
                };
                // Starts the first 25 s countdown.
                _pollTimer.Enabled = true;
            }
        }



        /// <summary>
        /// Handles the events that CheckNewOrders has already acknowledged. An event whose
        /// CorrelationId is unknown is fetched in full and registered as a new order. An event for
        /// a known order becomes either a re-announced cancellation or a status update. An empty or
        /// null event list does nothing.
        /// </summary>
        private void Pooling()
        {
            var newOrders = CheckNewOrders();
            if (newOrders != null && newOrders.Count > 0)
            {
                foreach(IFoodOrder order in newOrders)
                {
                    // CorrelationId is the key used both here and for GetOrderDetails, so every
                    // event of one order maps to the same stored order.
                    IFoodOrder existentOrder = (IFoodOrder)DeliveryExtenderManager.GetOrder("IFood", order.CorrelationId);
                    if (existentOrder == null)
                    {
                        //Pending order
                        IFoodOrderDetail orderDetail = _ifoodAPI.GetOrderDetails(order.CorrelationId);
                        // A null detail leaves the order unregistered, with no alert, and the loop
                        // continues with the next event.
                        if (orderDetail != null)
                        {
                            // Orders whose sales channel is "POS", compared case-insensitively,
                            // are skipped entirely, including the console trace at the end of the
                            // loop.
                            if (orderDetail.SalesChannel.Equals("POS", StringComparison.InvariantCultureIgnoreCase))
                                continue;

                            // Both timestamps are converted to local time before the order is
                            // registered, so DeliveryExtenderManager and the auto-accept path only
                            // see local times.
                            order.CreatedAt = order.CreatedAt.ToLocalTime();
                            orderDetail.DeliveryDateTime = orderDetail.DeliveryDateTime.ToLocalTime();
                            order.Detail = orderDetail;
                            DeliveryExtenderManager.NewOrderArrived(order, true);

                            PlayAlert();

                            // Auto-accept runs after the order is registered and the alert has
                            // played. AutoAccept itself ignores any order that is not PLACED.
                            if (_iFoodConfig.AutoAccept)
                                AutoAccept(order);
                        }
                    }
                    else
                    {
                        // Event objects from GetOrders can arrive without Detail.
                        // UpdateExistentOrder copies Detail from the event over the stored order,
                        // so this carry-over keeps the stored detail from being wiped.
                        if (order.Detail == null && existentOrder.Detail != null)
                            order.Detail = existentOrder.Detail;
                        // A cancellation for an order that GetOrder still knows, but that is no
                        // longer in DeliveryExtenderManager.Orders and was not in
                        // CANCELLATION_REQUESTED, is announced again as a new arrival. Example: a
                        // stored CONFIRMED order missing from Orders receives CANCELLED and goes
                        // to NewOrderArrived. A stored CANCELLATION_REQUESTED order takes the
                        // HandleOrderStatus path instead.
                        if (order.FullCode == IFoodOrderFullCode.CANCELLED && !DeliveryExtenderManager.Orders.Contains(existentOrder) && existentOrder.FullCode != IFoodOrderFullCode.CANCELLATION_REQUESTED)
                            DeliveryExtenderManager.NewOrderArrived(order, true);
                        else
                            HandleOrderStatus(existentOrder, order);
                    }
                    Console.WriteLine("Order code: " + order.Code);
                }
            }
        }

        /// <summary>
        /// Copies the event's status into the stored order and publishes the update. It then looks
        /// up the internal delivery record by the platform order Id (not the CorrelationId) for the
        /// four return and pickup-code states. Any other code gets only the update.
        /// </summary>
        private void HandleOrderStatus(IFoodOrder existentOrder, IFoodOrder order)
        {
            UpdateExistentOrder(existentOrder, order);
            DeliveryExtenderManager.OrderUpdated(order);

            // The lookup runs for every status change, including codes the switch below does not
            // handle.
            DeliveryStatusBE internalOrder = _deliveryProvider.GetByExternalOrderId(order.Id);

            switch (order.FullCode)
            {
                case IFoodOrderFullCode.DELIVERY_RETURNING_TO_ORIGIN:
                    ReturnRoute(internalOrder);
                    break;
                case IFoodOrderFullCode.DELIVERY_RETURN_CODE_REQUESTED:
                    ReturnCodeReceived(order, internalOrder);
                    break;
                case IFoodOrderFullCode.DELIVERY_RETURNED_TO_ORIGIN:
                    ReturnRouteCompleted(internalOrder);
                    break;
                case IFoodOrderFullCode.DELIVERY_PICKUP_CODE_VALIDATION_SUCCESS:
                    ReturnValidationForPickupCode(internalOrder);
                    break;
            }
        }

        public OnlineOrderConfirmationInfo GetAsConfirmationInfo(IDeliveryOrder order)
        {
            // iFood orders supply no confirmation info, so callers always receive null.
            return null;
        }

        /// <summary>
        /// Fetches pending events and acknowledges them as one batch before returning them. If
        /// acknowledgment fails, the list is cleared, so Pooling processes nothing from this round.
        /// Example: three events with a failed acknowledgment give an empty list. A null from
        /// GetOrders is passed through unchanged.
        /// </summary>
        private List<IFoodOrder> CheckNewOrders()
        {
            List<IFoodOrder> newOrders = _ifoodAPI.GetOrders();

            // The null-conditional Count comparison is false for a null list, so no acknowledgment
            // is attempted when nothing was fetched.
            if (newOrders?.Count > 0 && !_ifoodAPI.AcknowledgedOrder(newOrders))
            {
                Log.Write("IFood - Acknowledgment Failed");
                newOrders.Clear();
            }
            return newOrders;
        }

        /// <summary>
        /// Reconciles orders already held by DeliveryExtenderManager with the current event feed,
        /// without registering new orders. It keeps the newest event per CorrelationId, updates
        /// matching known orders from it, fetches missing details, and acknowledges superseded
        /// duplicates and the applied events in one batch.
        /// </summary>
        public void GetNewOrders()
        {
            if (_ifoodAPI == null)
                return;

            // Null entries are dropped, and a null result from GetOrders("IFood") ends the method
            // before the platform is called.
            var ordersToCheck = DeliveryExtenderManager.GetOrders("IFood")?.Where(x => x != null).Select(x => (IFoodOrder)x);
            if (ordersToCheck == null)
                return;

            List<IFoodOrder> newOrders = _ifoodAPI.GetOrders();
            List<IFoodOrder> ackOrders = new List<IFoodOrder>();
            Dictionary<string, IFoodOrder> distinctOrders = new Dictionary<string, IFoodOrder>();

            if (newOrders == null)
                return;

            foreach(IFoodOrder order in newOrders)
            {
                // Keeps the newest event per CorrelationId; every older one goes straight into the
                // acknowledgment list. Example: events for A at 10:00 then 10:05 keep the 10:05
                // event and acknowledge the 10:00 one. If the second event is not strictly newer
                // (equal times included), the second one is acknowledged instead.
                if (distinctOrders.ContainsKey(order.CorrelationId))
                {
                    if (order.CreatedAt > distinctOrders[order.CorrelationId].CreatedAt)
                    {
                        ackOrders.Add(distinctOrders[order.CorrelationId]);
                        distinctOrders[order.CorrelationId] = order;
                    }
                    else
                        ackOrders.Add(order);
                }
                else
                    distinctOrders.Add(order.CorrelationId, order);
            }

            // Besides superseded duplicates, only events that match a known order are acknowledged
            // here; the newest event of an unknown order is not.
            foreach (IFoodOrder order in ordersToCheck)
            {
                if (distinctOrders.ContainsKey(order.CorrelationId))
                {
                    UpdateExistentOrder(order, distinctOrders[order.CorrelationId]);
                    ackOrders.Add(distinctOrders[order.CorrelationId]);
                }

                // Known orders still lacking detail have it fetched. The detail is accepted only
                // when its merchant Id equals the configured MerchantId.
                if (order.Detail == null)
                {
                    IFoodOrderDetail orderDetail = _ifoodAPI.GetOrderDetails(order.CorrelationId);
                    if (orderDetail != null && orderDetail.Merchant.Id.Equals(_iFoodConfig.MerchantId))
                    {
                        // FillOrderDetail finds its target by the detail's own Id rather than by
                        // this order, and the local-time conversion is applied after that call.
                        FillOrderDetail(order, orderDetail);
                        orderDetail.DeliveryDateTime = orderDetail.DeliveryDateTime.ToLocalTime();
                    }
                }
            }
            // A single batch acknowledgment whose result is not checked.
            if (ackOrders.Count > 0)
                _ifoodAPI.AcknowledgedOrder(ackOrders);
        }

        /// <summary>
        /// Overwrites exactly the code, full code, creation time and detail. A null Detail on
        /// apiOrder therefore clears the stored one, which is why Pooling copies the detail across
        /// first. Identity fields such as Id and CorrelationId are left untouched.
        /// </summary>
        public void UpdateExistentOrder(IFoodOrder order, IFoodOrder apiOrder)
        {
            order.Code = apiOrder.Code;
            order.FullCode = apiOrder.FullCode;
            order.CreatedAt = apiOrder.CreatedAt;
            order.Detail = apiOrder.Detail;
        }

        /// <summary>
        /// The stored order is looked up by orderDetail.Id; the order argument only has to be
        /// non-null for the assignment to happen.
        /// </summary>
        private void FillOrderDetail(IFoodOrder order, IFoodOrderDetail orderDetail)
        {
            IFoodOrder apiOrder = (IFoodOrder)DeliveryExtenderManager.GetOrder("IFood", orderDetail.Id);
            if (order != null && apiOrder != null)
                apiOrder.Detail = orderDetail;
        }

        /// <summary>
        /// A null order is ignored.
        /// </summary>
        public void RemoveOrder(IFoodOrder order)
        {
            if (order != null)
                DeliveryExtenderManager.RemoveOrder(order);
        }

        /// <summary>
        /// Confirms one pending order. It builds the internal delivery, delivery items and document
        /// bodies in one transaction on a cloned database, raises the submission event, and only
        /// then confirms with the platform. Once the commit succeeds it returns true even if
        /// ConfirmOrder fails; in that case the order stays pending and OnOrderConfirmed is not
        /// raised. An exception inside the try rolls back, shows a warning and returns false.
        /// </summary>
        public bool Confirmation(string orderId, bool autoAccept = false)
        {
            IFoodOrder order = (IFoodOrder)DeliveryExtenderManager.GetOrder("IFood", orderId);
            // Turns note sub-items left by an earlier attempt back into observation text, so a
            // retried confirmation rebuilds one note per item instead of stacking a second one.
            CleanObservations(order.Detail.Items);
            DbUniversal dbClone = Db.CurrentDatabase.Clone();
            try
            {
                DeliveryProvider dlvProv = new DeliveryProvider(dbClone);
                TaxCodeProvider taxCodeProvider = new TaxCodeProvider(dbClone);
                ItemProvider itemProvider = new ItemProvider(dbClone);
                DeliveryItemProvider deliveryItemProvider = new DeliveryItemProvider(dbClone);
                UserBE employer = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                // The delivery number and the next deliverystatus auto-increment id are read on
                // the clone before the transaction starts.
                int deliveryNumber = dlvProv.GetDeliveryNumber();
                int nextAutoIncrementId = DbUtil.GetNextAutoIncrementId(dbClone, "deliverystatus");
                // The document id combines terminal and sequence. Example: terminal 3,
                // GlobalDeliveryBoard 1000 and next id 57 give 3057.
                int docId = IniFile.Terminal * GlobalVars.GlobalDeliveryBoard + nextAutoIncrementId;

                Entity customer = IFoodHelper.GetCustomer(order);
                EntityAddress address = IFoodHelper.GetAddress(dbClone, order);

                (customer, address) = DeliveryExtenderManager.ManageCustomerAndAddress(dbClone, customer, address);

                dbClone.StartTransaction();

                //Insert anything I cant sent inside the parameter(OrderDetail, Customer, Address)
                //For example I can't sent an item that doesn't exist in the system
                //With IFood is possible to add an "invisible"  text/observation, putting the description of 
                //the item in the observation of an another item 
                foreach (IFoodOrderItem item in order.Detail.Items)
                {
                    // Only top-level items are handled here. Each observation becomes a new saved
                    // item plus a zero-priced sub-item whose ExternalCode is that item's KeyId, so
                    // the text reaches the document bodies as its own line. The observation itself
                    // is then cleared.
                    if (!string.IsNullOrEmpty(item.Observations))
                    {
                        var observationStr = StringUtils.RemoveAllEmoji(item.Observations);
                        item.Observations = string.Empty;
                        ItemBE existentItem = new ItemBE();
                        // Emoji are stripped before the text is cut down. Example: a 250-character
                        // observation keeps its first 200 characters as the description and its
                        // first 20 as ShortName1; a 15-character one is used whole in both.
                        existentItem.Description = observationStr.Length > 200 ? observationStr.Substring(0, 200) : observationStr;
                        // All five tax slots take the first tax code of the configured region.
                        // First throws when the region has none, which lands in the catch block
                        // and rolls back.
                        existentItem.Tax1 = taxCodeProvider.GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId).First().Id;
                        existentItem.Tax2 = existentItem.Tax1;
                        existentItem.Tax3 = existentItem.Tax1;
                        existentItem.Tax4 = existentItem.Tax1;
                        existentItem.Tax5 = existentItem.Tax1;
                        existentItem.ShortName1 = observationStr.Length > 20 ? observationStr.Substring(0, 20) : observationStr;
                        existentItem.ItemType = 8;
                        existentItem.GroupOnKitchen = true;
                        existentItem.UnitOfSale = 1;
                        existentItem.FollowItem = true;
                        existentItem.StockControl = false;
                        // The "_<terminal>_" prefix is what CleanObservations matches to find and
                        // strip these note sub-items on a later attempt.
                        existentItem.KeyId = "_" + IniFile.Terminal.ToString() + "_" + StringUtils.GetUniqueId(false).ToString();
                        System.Threading.Thread.Sleep(1);

                        IFoodOrderItem desc = new IFoodOrderItem();
                        desc.Name = observationStr;
                        desc.Quantity = 1;
                        desc.Price = 0;
                        desc.TotalPrice = 0;
                        desc.Addition = 0;
                        desc.SubItemsPrice = 0;
                        desc.ExternalCode = existentItem.KeyId;
                        if (item.SubItems == null)
                            item.SubItems = new List<IFoodOrderItem>();
                        item.SubItems.Add(desc);

                        // The item is saved through the clone inside the transaction. The
                        // in-memory item caches and OnCreate are updated only for a KeyId not
                        // already in GlobalDictionaryItems.
                        itemProvider.Save(existentItem, true);
                        if (!GlobalVars.GlobalDictionaryItems.ContainsKey(existentItem.KeyId))
                        {
                            DataOperationsManager.OnCreate(existentItem);
                            GlobalVars.GlobalDictionaryItems.Add(existentItem.KeyId, existentItem);
                            GlobalVars.GlobalListItemBE.Add(existentItem);
                        }
                    }
                }

                // Built from order.Detail.Items after the note sub-items were added, so the notes
                // become document lines.
                List<DocumentBodyBE> docBodies = IFoodHelper.GetDocumentBodies(dbClone, order, order.Detail.Items, docId, false);
                DeliveryStatusBE deliveryStatus = IFoodHelper.GetDeliveryStatus(order, customer, address, employer, docId, deliveryNumber, _iFoodConfig);

                // Delivery items reuse the same delivery number and auto-increment id as the
                // delivery status and document id.
                List<DeliveryItemBE> deliveryItemList = new DeliveryItemManager().GetDeliveryItems(docBodies, deliveryNumber, nextAutoIncrementId);

                dlvProv.Insert(deliveryStatus);

                deliveryItemList.ForEach(item => deliveryItemProvider.Insert(item));

                var sp = new SalesDocumentProvider(dbClone);

                // Every body is tied to the delivery header's guid. When online stock is on,
                // bodies for known items pass through the stock check, and a LowStockException is
                // swallowed so low stock never blocks the confirmation. Each body then goes into
                // this terminal's own temporary bodies table.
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

                    sp.DocumentBodyInsert(documentBody, "TmpDocumentsBodys" + IniFile.Terminal.ToString());
                }

                // Everything is committed before the platform is contacted, so a failed
                // ConfirmOrder leaves the local delivery in place.
                dbClone.CommitTransaction();

                DeliveryExtenderManager.OnOrderSubmissionRequest(new OrderSubmissionRequesEventArgs(docId, GlobalVars.GlobalEmployeeNumber, deliveryStatus, autoAccept));

                // Only a successful platform confirmation removes the order from the pending list
                // and raises OnOrderConfirmed.
                if (_ifoodAPI.ConfirmOrder(order))
                {
                    RemoveOrder(order);
                    DeliveryExtenderManager.OnOrderConfirmed(new OrderConfirmedEventArgs(autoAccept));
                }

                return true;
            }
            catch (Exception ex)
            {
                // Manual confirmations show the order's CorrelationId with the exception text.
                // Auto-accept shows a translated warning that includes Title.
                dbClone.RollbackTransaction();

                Log.Write(ex);
                if (!autoAccept)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "IFood", Language.Translate(40888) + "\"" + order.CorrelationId + "\" \n" + ex.Message);
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "IFood", Language.Translate(45862, Title));
                return false;
            }
        }

        /// <summary>
        /// Recursively undoes what Confirmation adds. In each item it finds sub-items whose
        /// ExternalCode starts with this terminal's prefix, copies the first one's Name into an
        /// empty Observations, and removes them all. Example on terminal 3: Observations empty plus
        /// a sub-item "_3_x" named "no onions" gives Observations "no onions" and no sub-item.
        /// Notes with another terminal's prefix are kept.
        /// </summary>
        private void CleanObservations(List<IFoodOrderItem> items)
        {
            if (items == null)
                return;

            foreach (var item in items)
            {
                // Ensures every item ends up with a non-null SubItems list, which the recursion
                // below and Confirmation's note step rely on.
                item.SubItems ??= new();
                var note = item.SubItems.FirstOrDefault(x => x.ExternalCode != null && x.ExternalCode.StartsWith("_" + IniFile.Terminal.ToString() + "_"));
                if (note != null && string.IsNullOrEmpty(item.Observations))
                    item.Observations = note.Name;
                item.SubItems.RemoveAll(x => x.ExternalCode != null && x.ExternalCode.StartsWith("_" + IniFile.Terminal.ToString() + "_"));

                CleanObservations(item.SubItems);
            }
        }

        /// <summary>
        /// An unknown order id returns false without calling the platform.
        /// </summary>
        public bool ReadyToDeliver(string orderId)
        {
            IFoodOrder order = (IFoodOrder)DeliveryExtenderManager.GetOrder("IFood", orderId);
            if (order != null)
                return _ifoodAPI.ReadyToPickupOrder(order);
            return false;
        }

        /// <summary>
        /// The order id string goes straight to the platform together with the reason's description
        /// and id.
        /// </summary>
        public bool RequestCancellation(string order, Reason reason)
        {
            return _ifoodAPI.RequestCancellationOrder(order, reason.Description, reason.Id);
        }

        public bool Dispatch(string orderId)
        {
            IFoodOrder order = (IFoodOrder)DeliveryExtenderManager.GetOrder("IFood", orderId);
            if (order != null)
                return _ifoodAPI.DispatchOrder(order);
            return false;
        }

        /// <summary>
        /// Null when no API client exists; otherwise the platform's live status.
        /// </summary>
        public bool? GetMerchantStatus()
        {
            return _ifoodAPI?.GetMerchantStatus();
        }

        /// <summary>
        /// Only switches local polling. UNAVAILABLE stops the timer; any other status calls
        /// StartPooling, which does nothing while a timer already exists. The result is always
        /// true.
        /// </summary>
        public bool UpdateMerchantStatus(IFoodAvailabilityStatus status, string reason)
        {
            if (status == IFoodAvailabilityStatus.UNAVAILABLE)
            {
                StopService();
            }
            else
            {
                StartPooling();
            }
            return true;
        }

        /// <summary>
        /// Starts at most one upload at a time, keyed by the shared static process id. The private
        /// overload below does the work. On completion the process's detail log is written to
        /// "ifood_update_" plus the start time formatted yyyy-MM-dd_HH-mm-ss, the process is
        /// unregistered and the terminal is notified whether it was cancelled or finished.
        /// </summary>
        public void UploadMenu(List<ItemBE> items)
        {
            if (BackgroundProcessManager.Exists(_uploadProcessId))
                return;

            var process = new BackgroundProcess(_uploadProcessId)
            {
                Name = "Cadastrar Produtos",
                Description = "Atualização dos catalogos, categorias e artigos na plataforma IFood",
                MaxProgress = 1,
                AllowCancelation = true,
                AllowLog = true,
                DoWork = UploadMenu
            };
            process.RunWorkerCompleted = (object sender, ProcessCompletedEventArgs e) =>
            {
                var p = sender as BackgroundProcess;

                if (p != null)
                    Log.WriteToFile("\n" + string.Join("\n", p.DetailLogList.Select(x => x.Message)), Constant.PathLog + "ifood_update_" + p.StartDateTime.ToString("yyyy-MM-dd_HH-mm-ss") + ".log");

                // Unregistering here is what lets a later UploadMenu call pass the Exists check
                // and start another upload.
                BackgroundProcessManager.Remove(BackgroundProcessManager.GetProcessItem(_uploadProcessId));

                MessageDispatcher.Notify("Cadastrar Produtos", "Processo de cadastrar produtos " + (e.Cancelled ? "cancelado" : "terminado") + ".", MessageImage.Information, NotificationTarget.Terminal);
            };

            BackgroundProcessManager.Register(process);
            process.Start(items);
        }

        /// <summary>
        /// Runs the reconciliation in a fixed order: group local items, update matching products,
        /// delete every option group, then, per catalog, sync categories and re-insert the items of
        /// each family. Queued items, categories and products are deleted at the end, followed by a
        /// summary log. Every CancellationPending check before the deletion phase returns at once,
        /// skipping the deletions and the summary.
        /// </summary>
        private void UploadMenu(object sender, ProcessEventArgs e)
        {
            var process = sender as BackgroundProcess;
            if (process != null)
            {
                var items = e.Argument as List<ItemBE>;
                if (items != null)
                {
                    // An empty item list shows a message instead of running the upload.
                    if (items?.Count > 0)
                    {
                        var dbContext = Db.CurrentDatabase.Clone();
                        Dictionary<string, ItemBE> itemsList;
                        Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies;
                        Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas;
                        // Splits the input into regular items, pizzas with their config, and
                        // families keyed by group id, each listing its members' KeyIds.
                        SortItems(dbContext, items, e, out itemsList, out itemsFamilies, out pizzas);

                        if (e.CancellationPending)
                            return;

                        var productsInserted = 0;
                        var productsUpdated = 0;
                        var productsDeleted = 0;
                        var productsImagesUpdated = 0;
                        var complementsInserted = 0;
                        var complementsImagesInserted = 0;
                        var itemsInserted = 0;
                        var itemsDeleted = 0;
                        var categoriesInserted = 0;
                        var categoriesUpdated = 0;
                        var categoriesDeleted = 0;
                        var categoriesToRemove = new List<IFoodItemCategory>();
                        var itemsToRemove = new List<Tuple<IFoodItem, string>>();
                        var iFoodProductsToRemove = new Dictionary<string, IFoodProduct>();
                        var iFoodProductsToEvaluate = new Dictionary<string, IFoodProduct>();
                        var iFoodProducts = new Dictionary<string, IFoodProduct>();
                        var products = _ifoodAPI.GetProducts();

                        if (products == null)
                            process.AddLog("Fail to obtain products");
                        else
                        {
                            // A null product list skips the update step, so iFoodProducts stays
                            // empty and every family item is then inserted as a new product.
                            FilterProducts(products, itemsList, iFoodProducts, iFoodProductsToEvaluate, iFoodProductsToRemove, pizzas);
                            UpdateProducts(dbContext, iFoodProducts, e, itemsList, pizzas, process, iFoodProductsToRemove, ref productsUpdated, ref productsImagesUpdated);
                        }
                        // Every existing option group on the platform is deleted on each run,
                        // before items are rebuilt below.
                        _ifoodAPI.GetOptionGroups()?.ForEach(x => _ifoodAPI.DeleteOptionGroup(x));

                        // Platform products whose code matched no item in this upload are all
                        // queued for deletion now, after UpdateProducts has run.
                        foreach (var product in iFoodProductsToEvaluate.Values)
                            iFoodProductsToRemove[product.Id] = product;



                        var catalogs = _ifoodAPI.GetCatalogs();
                        if (catalogs == null)
                            process.AddLog("Fail to obtain catalogs");
                        else
                        {
                            // The out parameter is reassigned for each catalog, so after the loop
                            // it holds only the last catalog's categories, and those are what the
                            // family loop below searches.
                            List<IFoodItemCategory> currentCategories = new List<IFoodItemCategory>();
                            foreach (var catalog in catalogs)
                            {
                                if (e.CancellationPending)
                                    return;

                                InsertCategories(catalog, out currentCategories, itemsFamilies, process, categoriesToRemove, ref categoriesInserted, ref categoriesUpdated);
                            }

                            foreach (var family in itemsFamilies)
                            {
                                if (e.CancellationPending)
                                    return;

                                // A family whose category could neither be found nor inserted is
                                // skipped.
                                var category = currentCategories.FirstOrDefault(c => c.ExternalCode == family.Key);
                                if (category == null)
                                    continue;

                                var currentItems = new Dictionary<string, IFoodItem>();
                                // A platform item with a blank code, or a code that is neither a
                                // regular item nor a pizza in this upload, is queued for deletion
                                // from this category. The rest are indexed by ExternalCode for
                                // reuse below.
                                foreach (var item in category.Items)
                                {
                                    if (e.CancellationPending)
                                        return;

                                    if (string.IsNullOrWhiteSpace(item.ExternalCode) || (!itemsList.ContainsKey(item.ExternalCode) && !pizzas.ContainsKey(item.ExternalCode)))
                                        itemsToRemove.Add(new Tuple<IFoodItem, string>(item, category.Id));
                                    else
                                        currentItems.Add(item.ExternalCode, item);
                                }

                                // Drops any family member that is a component of a menu also in
                                // this family, so menu components are not published again as
                                // standalone items. Example: family [M, A] with a composition row
                                // (MenuId M, ItemId A) becomes [M].
                                family.Value.Item2.RemoveAll(x => GlobalVars.GlobalListMenuComposition.FirstOrDefault(m => m.ItemId == x && family.Value.Item2.Contains(m.MenuId)) != null);
                                category.Items.Where(x => !family.Value.Item2.Contains(x.ExternalCode)).ToList().ForEach(x => itemsToRemove.Add(new Tuple<IFoodItem, string>(x, category.Id)));
                                foreach (var keyId in family.Value.Item2)
                                {
                                    if (e.CancellationPending)
                                        return;

                                    // Every KeyId in a family list came from SortItems, which puts
                                    // it in exactly one of itemsList or pizzas, so one of the two
                                    // lookups always hits.
                                    var itemBE = itemsList.ContainsKey(keyId) ? itemsList[keyId] : pizzas[keyId].Item1;
                                    // A failed insert leaves the key out of iFoodProducts, so the
                                    // lookup below yields a null Value and this item is skipped.
                                    if (!iFoodProducts.ContainsKey(keyId))
                                        InsertProduct(dbContext, ref productsInserted, ref productsImagesUpdated, process, iFoodProducts, itemBE);


                                    var product = iFoodProducts.FirstOrDefault(p => p.Key == keyId);
                                    if (product.Value != null)
                                    {
                                        // Null when the category has no item for this code, which
                                        // later makes the insert use a fresh id.
                                        var iFoodItem = currentItems.FirstOrDefault(x => x.Key == keyId).Value;
                                        if (itemsList.ContainsKey(keyId))
                                            InsertItem(dbContext, ref itemsInserted, process, catalogs, category, itemsList[keyId], product, iFoodItem);
                                        else
                                            InsertPizza(ref itemsInserted, process, catalogs, category, pizzas[keyId], product, iFoodItem);
                                    }
                                }
                            }
                        }

                        // Deletes run in order: items, categories, then products. A cancellation
                        // inside these ForEach lambdas only returns from the current element, so
                        // the remaining elements each re-check it and are skipped.
                        itemsToRemove?.ForEach(x =>
                        {
                            if (e.CancellationPending)
                                return;

                            if (_ifoodAPI.DeleteItem(x.Item1, x.Item2))
                                itemsDeleted++;
                        });
                        categoriesToRemove?.ForEach(x =>
                        {
                            if (e.CancellationPending)
                                return;

                            if (_ifoodAPI.DeleteCategory(x))
                                categoriesDeleted++;
                        });

                        if (iFoodProductsToRemove != null)
                            iFoodProductsToRemove.Values.ToList().ForEach(x =>
                            {
                                if (e.CancellationPending)
                                    return;

                                if (_ifoodAPI.DeleteProduct(x))
                                    productsDeleted++;
                            });

                        // These lines go into the process log that the completion handler writes
                        // to the log file.
                        process.AddLog(string.Empty);
                        process.AddLog("Summary:");
                        process.AddLog("Products inserted: " + productsInserted.ToString());
                        process.AddLog("Products updated: " + productsUpdated.ToString());
                        process.AddLog("Products deleted: " + productsDeleted.ToString());
                        process.AddLog("Products images updated: " + productsImagesUpdated.ToString());
                        process.AddLog("Products complements uploaded: " + complementsInserted.ToString());
                        process.AddLog("Products complements image uploaded: " + complementsImagesInserted.ToString());
                        process.AddLog("Categories inserted: " + categoriesInserted.ToString());
                        process.AddLog("Categories updated: " + categoriesUpdated.ToString());
                        process.AddLog("Categories deleted: " + categoriesDeleted.ToString());
                        process.AddLog("Items inserted: " + itemsInserted.ToString());
                        process.AddLog("Items deleted: " + itemsDeleted.ToString());
                        process.AddLog(string.Empty);
                    }
                    else
                        MessageDispatcher.Show("Não existem produtos para cadastrar", "Cadatrar Produtos");
                }
            }
        }

        /// <summary>
        /// Repeated KeyIds keep their first occurrence, and items whose group is missing from
        /// GlobalListItemGroups are dropped. Pizzas load their config from the database; every
        /// other item type goes into items. Each family lists member KeyIds in input order under
        /// the group id as a string. Cancellation returns partly filled dictionaries, and the
        /// caller checks CancellationPending right after.
        /// </summary>
        private void SortItems(DbUniversal dbContext, List<ItemBE> itemsList, ProcessEventArgs e, out Dictionary<string, ItemBE> items, out Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies, out Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas)
        {
            pizzas = new Dictionary<string, Tuple<ItemBE, PizzaConfigBE>>();
            items = new Dictionary<string, ItemBE>();
            itemsFamilies = new Dictionary<string, Tuple<ItemGroupBE, List<string>>>();
            PizzaConfigProvider pizzaConfigProvider = new PizzaConfigProvider(dbContext);

            foreach (ItemBE item in itemsList)
            {
                if (e.CancellationPending)
                    return;

                if (!items.ContainsKey(item.KeyId))
                {
                    ItemGroupBE itemGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == item.GroupId);
                    if (itemGroup != null)
                    {
                        if (item.ItemType == (int)ItemType.Pizza)
                        {
                            var pizzaConfig = pizzaConfigProvider.DbSelect(item.KeyId, false);
                            pizzas.Add(item.KeyId, new Tuple<ItemBE, PizzaConfigBE>(item, pizzaConfig));
                        }
                        else
                            items.Add(item.KeyId, item);

                        var familyKey = itemGroup.Id.ToString();
                        if (!itemsFamilies.ContainsKey(familyKey))
                        {
                            itemsFamilies.Add(familyKey, new Tuple<ItemGroupBE, List<string>>(itemGroup, new List<string>()));
                        }
                        itemsFamilies[familyKey].Item2.Add(item.KeyId);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts platform products by ExternalCode. Blank codes are queued for removal. Codes
        /// present locally go into ifoodProducts, and codes absent locally go into
        /// productsToEvaluate. Within either map, a later product with the same code replaces the
        /// earlier one, which is queued for removal. Example: P1 and P2 both coded "A" with A local
        /// leave P2 in ifoodProducts and P1 queued.
        /// </summary>
        private void FilterProducts(List<IFoodProduct> products, Dictionary<string, ItemBE> items, Dictionary<string, IFoodProduct> ifoodProducts, Dictionary<string, IFoodProduct> productsToEvaluate, Dictionary<string, IFoodProduct> productsToRemove, Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas)
        {
            productsToRemove ??= new Dictionary<string, IFoodProduct>();
            productsToEvaluate ??= new Dictionary<string, IFoodProduct>();
            ifoodProducts ??= new Dictionary<string, IFoodProduct>();

            foreach (var product in products)
            {
                if (string.IsNullOrWhiteSpace(product.ExternalCode))
                    productsToRemove[product.Id] = product;
                else
                {
                    if (items.ContainsKey(product.ExternalCode) || pizzas.ContainsKey(product.ExternalCode))
                    {
                        if (ifoodProducts.ContainsKey(product.ExternalCode))
                            productsToRemove[product.Id] = ifoodProducts[product.ExternalCode];

                        ifoodProducts[product.ExternalCode] = product;
                    }
                    else
                    {
                        if (productsToEvaluate.ContainsKey(product.ExternalCode))
                            productsToRemove[product.Id] = productsToEvaluate[product.ExternalCode];

                        productsToEvaluate[product.ExternalCode] = product;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches this catalog's categories, using an empty list when the call fails. Categories
        /// without a code or without a matching family are queued once for removal. Each family's
        /// category is then inserted if missing, otherwise updated. Inserted categories are
        /// appended, so the returned list includes them. An updated category stays in the list as
        /// its pre-update object.
        /// </summary>
        private void InsertCategories(IFoodCatalog catalog, out List<IFoodItemCategory> itemsCategories, Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies, BackgroundProcess process, List<IFoodItemCategory> itemsCategoriesToRemove, ref int categoriesInserted, ref int categoriesUpdated)
        {
            _ifoodAPI.GetCategories(catalog.CatalogId, out itemsCategories);
            if (itemsCategories == null)
            {
                process.AddLog("Fail to obtain categories");
                itemsCategories = new List<IFoodItemCategory>();
            }

            foreach (var category in itemsCategories)
            {
                if (string.IsNullOrEmpty(category.ExternalCode) || !itemsFamilies.ContainsKey(category.ExternalCode))
                {
                    if (!itemsCategoriesToRemove.Contains(category))
                        itemsCategoriesToRemove.Add(category);
                }
            }

            foreach (var family in itemsFamilies)
            {
                var category = itemsCategories.FirstOrDefault(c => c.ExternalCode == family.Key);
                if (category == null)
                {
                    category = _ifoodAPI.InsertCategory<IFoodItemCategory>((IFoodItemCategory)family.Value.Item1, catalog.CatalogId);
                    if (category == null)
                        process.AddLog("Failed to insert category " + family.Value.Item1.Description);
                    else
                    {
                        itemsCategories.Add(category);
                        categoriesInserted++;
                    }
                }
                else
                {
                    category = _ifoodAPI.UpdateCategory<IFoodItemCategory>((IFoodItemCategory)family.Value.Item1, catalog.CatalogId);
                    if (category == null)
                    {
                        process.AddLog("Failed to update category " + family.Value.Item1.Description);
                    }
                    else
                        categoriesUpdated++;
                }
            }
        }

        /// <summary>
        /// For each kept product, the item is taken from this upload's items or, failing that, from
        /// GlobalDictionaryItems. A product found in neither is queued for removal. Every other
        /// product is sent to UpdateProduct with the upload's own item or pizza.
        /// </summary>
        private void UpdateProducts(DbUniversal dbContext, Dictionary<string, IFoodProduct> iFoodProducts, ProcessEventArgs e, Dictionary<string, ItemBE> items, Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas, BackgroundProcess process, Dictionary<string, IFoodProduct> productsToRemove, ref int productsUpdated, ref int productsImageUpdated)
        {
            // The loop runs over a snapshot, so UpdateProduct can remove or replace entries in
            // iFoodProducts without disturbing it.
            foreach (var product in iFoodProducts.Values.ToList())
            {
                if (e.CancellationPending)
                    return;

                ItemBE itemBE = null;
                if (items.ContainsKey(product.ExternalCode))
                    itemBE = items[product.ExternalCode];
                else if (GlobalVars.GlobalDictionaryItems.ContainsKey(product.ExternalCode))
                    itemBE = GlobalVars.GlobalDictionaryItems[product.ExternalCode];

                var item = items.ContainsKey(product.ExternalCode) ? items[product.ExternalCode] : pizzas[product.ExternalCode].Item1;
                if (itemBE == null)
                    productsToRemove[product.Id] = product;
                else
                {
                    UpdateProduct(dbContext, ref productsUpdated, ref productsImageUpdated, process, iFoodProducts, product, item);
                }
            }
        }

        /// <summary>
        /// Converts the local item into a product, then attaches its image as a data URI and the
        /// path returned by the upload. On success the returned product is stored under its
        /// ExternalCode, and the image counter rises only when an image was found. The caller only
        /// calls this for codes not yet present, so the Add cannot collide.
        /// </summary>
        private void InsertProduct(DbUniversal dbContext, ref int productsInserted, ref int productsImageUpdated, BackgroundProcess process, Dictionary<string, IFoodProduct> ifoodProducts, ItemBE itemBE)
        {
            var newProduct = (IFoodProduct)itemBE;
            newProduct.Image = GetImage(dbContext, itemBE);
            newProduct.ImagePath = _ifoodAPI.UploadImage(newProduct.Image);
            var product = _ifoodAPI.InsertProduct(newProduct);
            if (product == null)
                process.AddLog("Fail to insert product: " + itemBE.KeyId + " - " + itemBE.Description);
            else
            {
                productsInserted++;
                ifoodProducts.Add(product.ExternalCode, product);
                if (!string.IsNullOrEmpty(newProduct.Image))
                    productsImageUpdated++;
            }
        }

        /// <summary>
        /// On failure the product is removed from the dictionary, so the item step later skips that
        /// code. On success the returned product replaces the entry, and the image counter rises
        /// only when an image was found.
        /// </summary>
        private void UpdateProduct(DbUniversal dbContext, ref int productsUpdated, ref int productsImageUpdated, BackgroundProcess process, Dictionary<string, IFoodProduct> ifoodProducts, IFoodProduct product, ItemBE itemBE)
        {
            product.Update(itemBE);
            product.Image = GetImage(dbContext, itemBE);
            product.ImagePath = _ifoodAPI.UploadImage(product.Image);
            var updatedProduct = _ifoodAPI.UpdateProduct(product);
            if (updatedProduct == null)
            {
                ifoodProducts.Remove(product.ExternalCode);
                process.AddLog("Fail to update product: " + itemBE.KeyId + " - " + itemBE.Description);
            }
            else
            {
                productsUpdated++;
                ifoodProducts[product.ExternalCode] = updatedProduct;
                if (!string.IsNullOrEmpty(product.Image))
                    productsImageUpdated++;
            }
        }

        /// <summary>
        /// Combines the contexts of all catalogs without duplicates. Menus are built from their
        /// composition rows grouped by LineHeader; other items from complements whose complement
        /// exists in GlobalDictionaryItems, grouped by ComplementType. Each component or complement
        /// carries its image and uploaded path. A successful insert adds the returned item to the
        /// category's item list.
        /// </summary>
        private void InsertItem(DbUniversal dbContext, ref int itemsInserted, BackgroundProcess process, List<IFoodCatalog> catalogs, IFoodItemCategory category, ItemBE itemBE, KeyValuePair<string, IFoodProduct> product, IFoodItem iFoodItem = null)
        {
            var contexts = new List<string>();
            catalogs.ForEach(c => { c.Context.Where(s => !contexts.Contains(s)).ToList().ForEach(x => contexts.Add(x)); });

            IFoodCompleteItem completeItem;
            if (itemBE.ItemType == (int)ItemType.Menu)
            {
                var compositions = GlobalVars.GlobalListMenuComposition.Where(x => x.MenuId == itemBE.KeyId).ToList();
                var images = new Dictionary<string, Tuple<string, string>>();
                compositions.ForEach(x =>
                {
                    var image = GetImage(dbContext, GlobalVars.GlobalDictionaryItems[x.ItemId]);
                    images.Add(x.ItemId, new Tuple<string, string>(image, _ifoodAPI.UploadImage(image)));
                });
                completeItem = itemBE.NewMenu(product.Value, _iFoodConfig.PriceLine, category.Id, contexts, compositions.GroupBy(x => x.LineHeader).ToList(), images);
            }
            else
            {
                var complements = GlobalVars.GlobalListItemsComplements.Where(x => x.ItemKeyId == itemBE.KeyId && GlobalVars.GlobalDictionaryItems.ContainsKey(x.ComplementKeyId)).ToList();
                var images = new Dictionary<string, Tuple<string, string>>();
                complements.ForEach(x =>
                {
                    var image = GetImage(dbContext, GlobalVars.GlobalDictionaryItems[x.ComplementKeyId]);
                    images.Add(x.ComplementKeyId, new Tuple<string, string>(image, _ifoodAPI.UploadImage(image)));
                });
                completeItem = itemBE.New(product.Value, _iFoodConfig.PriceLine, category.Id, contexts, complements.GroupBy(x => x.ComplementType).ToList(), images);
            }

            // Keeps the Id of the platform item already in the category; a new Guid is generated
            // only when there was none.
            completeItem.Item.Id = iFoodItem == null ? Guid.NewGuid().ToString() : iFoodItem.Id;
            var item = _ifoodAPI.InsertItem(completeItem);

            if (item == null)
                process.AddLog("Fail to insert item: " + itemBE.KeyId + " - " + itemBE.Description);
            else
            {
                itemsInserted++;
                if (category.Items == null)
                    category.Items = new List<IFoodItem>();
                category.Items.Add(item.Item);
            }
        }

        /// <summary>
        /// Same flow as InsertItem, but the item is built from the pizza and its config, with no
        /// complements and no images.
        /// </summary>
        private void InsertPizza(ref int itemsInserted, BackgroundProcess process, List<IFoodCatalog> catalogs, IFoodItemCategory category, Tuple<ItemBE, PizzaConfigBE> pizza, KeyValuePair<string, IFoodProduct> product, IFoodItem iFoodItem)
        {
            var contexts = new List<string>();
            catalogs.ForEach(c => { c.Context.Where(s => !contexts.Contains(s)).ToList().ForEach(x => contexts.Add(x)); });
            var completeItem = pizza.Item1.NewPizza(pizza.Item2, product.Value, _iFoodConfig.PriceLine, category.Id, contexts);
            completeItem.Item.Id = iFoodItem == null ? Guid.NewGuid().ToString() : iFoodItem.Id;
            var item = _ifoodAPI.InsertItem(completeItem);
            if (item == null)
                process.AddLog("Fail to insert item: " + pizza.Item1.KeyId + " - " + pizza.Item1.Description);
            else
            {
                itemsInserted++;
                if (category.Items == null)
                    category.Items = new List<IFoodItem>();
                category.Items.Add(item.Item);
            }
        }

        /// <summary>
        /// Every iFood order opens in the delivery UI, whatever the id.
        /// </summary>
        public DeliveryOrderRedirect RedirectTo(string orderId)
        {
            return DeliveryOrderRedirect.DeliveryUI;
        }

        /// <summary>
        /// Anything that is not an IFoodOrder, or any serialization error, yields an empty string;
        /// errors are logged.
        /// </summary>
        public string GetOrderJSon(IDeliveryOrder order)
        {
            try
            {
                IFoodOrder iFoodOrder = order as IFoodOrder;
                if (iFoodOrder == null)
                    return string.Empty;
                return Newtonsoft.Json.JsonConvert.SerializeObject(iFoodOrder);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Any deserialization error is logged and returns null.
        /// </summary>
        public IDeliveryOrder GetOrderFromJSon(string jsonOrder)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<IFoodOrder>(jsonOrder);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// A poll already running finishes normally, but its finally block will not restart the
        /// timer, because the sender no longer equals _pollTimer.
        /// </summary>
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
        /// iFood delivery confirmation always reports success.
        /// </summary>
        public bool DeliveryConfirmed(string orderId)
        {
            return true;
        }

        /// <summary>
        /// Uses a throwaway client configured with only the MerchantId. The result of Authenticate
        /// is ignored; success means the merchant-status call returned non-null. A blank id returns
        /// false without any network call.
        /// </summary>
        public static bool TestConnection(string merchantId)
        {
            if (!string.IsNullOrWhiteSpace(merchantId))
            {
                IFoodAPI ifoodAPI = new IFoodAPI();
                ifoodAPI.Authenticate(new IFoodConfig { MerchantId = merchantId });
                return ifoodAPI.GetMerchantStatus() != null;
            }
            return false;
        }

        /// <summary>
        /// Looks for an image in order. First, when ThumbId is set, the picture stream for
        /// PictureId, labelled jpg. Otherwise the item's Image file, tried in the user items folder
        /// by file name, then at its full path. Otherwise the display-settings image name as a png,
        /// in the user items folder and then the style icon folder. Example: Image "burger.jpeg"
        /// found in the user items folder gives "data:image/jpeg;base64,...". No image, or any
        /// exception, gives an empty string.
        /// </summary>
        private string GetImage(DbUniversal dbContext, ItemBE item)
        {
            try
            {
                string image = null;
                string extension = "png";
                if (item.ThumbId != Guid.Empty)
                {
                    extension = "jpg";
                    var imageStream = new PictureResourceManager(dbContext).GetImageStream(item.PictureId);
                    if (imageStream != null)
                        image = Convert.ToBase64String(imageStream.ToArray());
                }
                else if (!string.IsNullOrEmpty(item.Image))
                {
                    var path = Path.Combine(Constant.PathUserItems, Path.GetFileName(item.Image));
                    if (!File.Exists(path) && File.Exists(item.Image))
                        path = item.Image;
                    if (File.Exists(path))
                    {
                        image = Convert.ToBase64String(File.ReadAllBytes(path));
                        extension = Path.GetExtension(path).Replace(".", "");
                    }
                }
                else if (GlobalVars.GlobalItemDisplaySettings.ContainsKey(item.KeyId))
                {
                    var displaySettings = GlobalVars.GlobalItemDisplaySettings[item.KeyId];
                    // "[ Select ]" is treated as no image having been chosen.
                    if (displaySettings.ImagePath != "[ Select ]")
                    {
                        var path = Path.Combine(Constant.PathUserItems, displaySettings.ImagePath + ".png");
                        if (!File.Exists(path))
                            path = Path.Combine(Constant.PathStyleImageIcon, displaySettings.ImagePath + ".png");
                        if (File.Exists(path))
                        {
                            image = Convert.ToBase64String(File.ReadAllBytes(path));
                            extension = Path.GetExtension(path).Replace(".", "");
                        }
                    }
                }
                return string.IsNullOrEmpty(image) ? string.Empty : "data:image/" + extension + ";base64," + image;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only orders still PLACED are accepted. A blacklisted order gets a warning instead and is
        /// left unaccepted.
        /// </summary>
        public void AutoAccept(IFoodOrder order)
        {
            if (order.FullCode != IFoodOrderFullCode.PLACED)
                return;

            if (DeliveryExtenderManager.VerifyBlackList(order))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "IFood", Language.Translate(45862, Title));
                return;
            }

            DeliveryExtenderManager.AcceptOrder(order, true);
        }

        /// <summary>
        /// Shows a terminal notification naming the order's DocOrderNumber when the order enters
        /// its return route.
        /// </summary>
        public void ReturnRoute(DeliveryStatusBE deliveryStatusOrder)
        {
            var message = $"Pedido {deliveryStatusOrder.DocOrderNumber} está em Rota de Devolução.";

            MessageDispatcher.Notify("Pedido IFood - Devolução", message, MessageImage.Information, NotificationTarget.Terminal);
        }

        /// <summary>
        /// Appends a line with the order's handshake code to the delivery record's extra info and
        /// saves it through the default-database provider. It then notifies the terminal with the
        /// same code and the order number.
        /// </summary>
        private void ReturnCodeReceived(IFoodOrder order, DeliveryStatusBE deliveryStatusOrder)
        {
            deliveryStatusOrder.PlatformExtraInfo += string.IsNullOrEmpty(order.Metadata.HandshakeCode.ToString()) ? "" : $"\nCódigo de Devolução: {order.Metadata.HandshakeCode}";
            _deliveryProvider.Update(deliveryStatusOrder);

            var message = $"Informe o Código de Devolução: {order.Metadata.HandshakeCode} ao entregador. O mesmo também pode ser visualizado ao abrir o pedido {deliveryStatusOrder.DocOrderNumber}.";

            MessageDispatcher.Notify("Pedido IFood - Devolução", message, MessageImage.Information, NotificationTarget.Terminal);
        }

        /// <summary>
        /// Notifies the terminal that the return route of this order has completed.
        /// </summary>
        private void ReturnRouteCompleted(DeliveryStatusBE deliveryStatusOrder)
        {
            var message = $"Rota de devolução do pedido {deliveryStatusOrder.DocOrderNumber} concluída. Pedido pronto para ser cancelado.";

            MessageDispatcher.Notify("Pedido IFood - Devolução", message, MessageImage.Information, NotificationTarget.Terminal);
        }

        /// <summary>
        /// Notifies the terminal that the pickup code of this order was validated.
        /// </summary>
        private void ReturnValidationForPickupCode(DeliveryStatusBE deliveryStatusOrder)
        {
            var message = $"O Código de Coleta do pedido {deliveryStatusOrder.DocOrderNumber} foi validado com sucesso. O entregador está autorizado a prosseguir com a entrega.";

            MessageDispatcher.Notify("Pedido IFood - Código de Coleta", message, MessageImage.Information, NotificationTarget.Terminal);
        }
    }
}
