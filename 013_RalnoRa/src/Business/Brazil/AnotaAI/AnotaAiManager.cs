/*
 * Connects AnotaAi orders to the delivery system through IDeliveryExtender. RestartManager loads
 * the configuration, builds the API client and, if the connection test passes, starts a timer that
 * polls the orders still in analysis. Each poll merges these orders with the ones
 * DeliveryExtenderManager already tracks: new orders are announced, and tracked orders that are no
 * longer in analysis are marked cancelled. Confirmation turns an order into local delivery records
 * inside one database transaction, converting item observations into generated items, and then
 * accepts the order remotely. RestartManager must run before the order actions, because
 * _apiService stays null until then.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Timers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.AnotaAi;
using RalnoRa.Entities.Brazil.IFood;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.Brazil.AnotaAi
{
    public class AnotaAiManager : IDeliveryExtender
    {
        /// <summary>
        /// Used both as Title and as the key under which DeliveryExtenderManager stores and looks
        /// up this extender's orders and UI.
        /// </summary>
        private const string _managerId = "AnotaAi";
        private AnotaAiConfig _config;
        private AnotaAiAPI _apiService;
        private Timer _pollTimer;
        /// <summary>
        /// Held by timer ticks so that a slow poll is never overlapped by the next tick.
        /// </summary>
        private readonly object _pollLock = new object();

        public string Title => _managerId;

        public bool SupportInPlaceOrders => false;

        public AnotaAiManager()
        {
            // The configuration is keyed by terminal number, so each terminal keeps its own
            // AnotaAi settings.
            _config = new AnotaAiConfig() { SecondaryId = IniFile.Terminal.ToString() };
            RestartManager();
        }

        /// <summary>
        /// Reloads the settings from the NetworkSync context each time. An active configuration
        /// with no token throws unless test mode is on. Any running timer is stopped before the
        /// connection test, so at most one timer exists, and a failed test leaves polling off.
        /// </summary>
        public void RestartManager()
        {
            new Data.ConfigProvider(Data.DbContexts.NetworkSync).Get(_config);

            if (_config.Active)
            {
                if (string.IsNullOrWhiteSpace(_config.Token) && !GlobalVars.SpecialSettings.AnotaAiTest)
                {
                    throw new ArgumentNullException("AnotaAi Token is not defined!");
                }

                _apiService = new AnotaAiAPI(_config);

                StopService();

                if (_apiService.TestConection())
                {
                    StartPooling();
                }
            }
            else
            {
                StopService();
            }
        }

        /// <summary>
        /// With no custom sound configured, both a console beep and the system beep play; otherwise
        /// the named alert plays, and StopAlert stops that same alert.
        /// </summary>
        public void PlayAlert()
        {
            if (_config.BeepOnNewOrder)
            {
                if (_config.CustomSoundInfo == null)
                {
                    Console.Beep();
                    SystemSounds.Beep.Play();
                }
                else
                {
                    AlertSystem.Play("ANOTAAI_SOUND");
                }
            }
        }

        public void StopAlert()
        {
            AlertSystem.Stop("ANOTAAI_SOUND");
        }

        /// <summary>
        /// Does nothing unless a UI extender is registered under this manager's id, and creates a
        /// timer only when none exists, so repeated calls never stack timers.
        /// </summary>
        public void StartPooling()
        {
            if (!DeliveryExtenderManager.UIExtenders.ContainsKey(_managerId))
            {
                return;
            }

            if (_config != null
                && _config.Active
                && _pollTimer == null)
            {
                // The first poll runs at once on the calling thread, outside _pollLock, before the
                // timer is created.
                Pooling();
                _pollTimer = new Timer { AutoReset = true };
                _pollTimer.Elapsed += (_, _1) =>
                {
                    // A tick that finds the lock taken is skipped rather than queued, so at most
                    // one timer-driven poll runs at a time.
                    if (!System.Threading.Monitor.TryEnter(_pollLock))
                    {
                        return;
                    }

                    try
                    {
                        Pooling();
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(_pollLock);
                    }
                };
                // The interval is in milliseconds, so a poll runs every 25 seconds after the first
                // one.
                _pollTimer.Interval = 25 * 1000;
                _pollTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Asks the API only for orders in analysis, then adds tracked orders that have dropped out
        /// of that list, marked cancelled. Each entry is then announced as new, re-announced or
        /// updated.
        /// </summary>
        private void Pooling()
        {
            var orders = _apiService.GetOrders(new HashSet<AnotaAiOrdersParameter>() { AnotaAiOrdersParameter.inAnalysis });
            var existentOrders = DeliveryExtenderManager.GetOrders(_managerId).ToList();
            // After this call, tracked orders missing from the API list appear in orders as the
            // same tracked objects, so looking them up below finds the order itself.
            CancelExpiredOrders(ref orders, existentOrders);

            foreach (var o in orders)
            {
                var existentOrder = (AnotaAiOrder)DeliveryExtenderManager.GetOrder(_managerId, o.Id, out _, out _);
                if (existentOrder == null)
                {
                    // An unknown order is announced only after its details load. If loading fails,
                    // the order stays untracked and is tried again on the next poll.
                    var details = _apiService.GetOrderDetails(o.Id);

                    if (details != null)
                    {
                        o.Detail = details;
                        DeliveryExtenderManager.NewOrderArrived(o);

                        PlayAlert();

                        if (_config.AutoAccept)
                        {
                            AutoAccept(o);
                        }
                    }
                }
                else
                {
                    // Carries already-loaded details onto the API copy, so that the copy made by
                    // UpdateExistentOrder below does not blank them.
                    if (o.Detail == null && existentOrder.Detail != null)
                    {
                        o.Detail = existentOrder.Detail;
                    }
                    // A cancelled order that is not in DeliveryExtenderManager.Orders and was not
                    // asked to cancel is passed to NewOrderArrived; every other known order goes
                    // through update and OrderUpdated.
                    if (o.Status == AnotaAiOrderStatus.CANCELLED && !DeliveryExtenderManager.Orders.Contains(existentOrder) && existentOrder.Status != AnotaAiOrderStatus.REQUESTTOCANCELORDER)
                    {
                        DeliveryExtenderManager.NewOrderArrived(o);
                    }
                    else
                    {
                        UpdateExistentOrder(existentOrder, o);
                        DeliveryExtenderManager.OrderUpdated(o);
                    }
                }
            }
        }

        /// <summary>
        /// Assumes every tracked order under this id is an AnotaAiOrder, since the foreach casts
        /// each one. Example: the API returns A in analysis and the tracked set is A and B; B's
        /// status becomes CANCELLED on the tracked object itself and B is appended, giving A and B.
        /// </summary>
        private void CancelExpiredOrders(ref List<AnotaAiOrder> orders, List<IDeliveryOrder> existentOrders)
        {
            foreach (AnotaAiOrder order in existentOrders)
            {
                if (!orders.Where(x => x.Id == order.Id && x.Status.Equals(AnotaAiOrderStatus.INANALYSIS)).ToList().Any())
                {
                    order.Status = AnotaAiOrderStatus.CANCELLED;
                    orders.Add(order);
                }
            }
        }

        /// <summary>
        /// Copies only Detail and Status, and Detail is copied even when the API copy has none.
        /// </summary>
        private void UpdateExistentOrder(AnotaAiOrder order, AnotaAiOrder apiOrder)
        {
            order.Detail = apiOrder.Detail;
            order.Status = apiOrder.Status;
        }

        /// <summary>
        /// The null-conditional calls make this a no-op when no timer exists; clearing the field
        /// lets StartPooling create a new timer later.
        /// </summary>
        public void StopService()
        {
            _pollTimer?.Stop();
            _pollTimer?.Dispose();
            _pollTimer = null;
        }

        /// <summary>
        /// Fetches every order without filters and loads details for each, one request per order.
        /// Duplicate ids keep the entry with the later OrderDate, and tracked orders are then
        /// refreshed from the merged set. Example: two entries for X dated 10:00 and 10:05 leave
        /// the 10:05 one; with equal dates the first one seen stays.
        /// </summary>
        public void GetNewOrders()
        {
            if (_apiService == null)
            {
                return;
            }

            var existentOrders = DeliveryExtenderManager.GetOrders(_managerId);
            if (existentOrders == null) { return; }
            // Drops null entries and casts the rest, so a tracked order of another type would
            // throw here when enumerated.
            var iFoodOrders = existentOrders.Where(x => x != null).Select(x => (AnotaAiOrder)x);
            var apiOrders = _apiService.GetOrders();
            apiOrders.ForEach(x => x.Detail = _apiService.GetOrderDetails(x.Id));
            var duplicatedOrders = new List<AnotaAiOrder>();
            var mergedOrders = new Dictionary<string, AnotaAiOrder>();

            foreach (var apiOrder in apiOrders)
            {
                if (mergedOrders.ContainsKey(apiOrder.Id))
                {
                    if (apiOrder.OrderDate > mergedOrders[apiOrder.Id].OrderDate)
                    {
                        duplicatedOrders.Add(mergedOrders[apiOrder.Id]);
                        mergedOrders[apiOrder.Id] = apiOrder;
                    }
                    else { duplicatedOrders.Add(apiOrder); }
                }
                else { mergedOrders.Add(apiOrder.Id, apiOrder); }
            }

            foreach (var existentOrder in iFoodOrders)
            {
                if (mergedOrders.ContainsKey(existentOrder.Id))
                {
                    UpdateExistentOrder(existentOrder, mergedOrders[existentOrder.Id]);
                    duplicatedOrders.Add(mergedOrders[existentOrder.Id]);
                }

                // Tracked orders still lacking details get another fetch, whether or not the API
                // list contained them.
                if (existentOrder.Detail == null)
                {
                    var details = _apiService.GetOrderDetails(existentOrder.Id);
                    if (details != null)
                    {
                        existentOrder.Detail = details;
                    }
                }
            }
        }

        /// <summary>
        /// The details lookup acts as an existence check; an unknown order returns false without
        /// sending the cancel.
        /// </summary>
        public bool RequestCancellation(string orderId, Reason reason)
        {
            if (_apiService.GetOrderDetails(orderId) == null)
            {
                return false;
            }

            return _apiService.CancelOrder(orderId, reason.Description);
        }

        /// <summary>
        /// Same request as ReadyToDeliver: both mark the order ready after checking that it exists.
        /// </summary>
        public bool Dispatch(string orderId)
        {
            if (_apiService.GetOrderDetails(orderId) == null)
            {
                return false;
            }

            return _apiService.OrderReady(orderId);
        }

        /// <summary>
        /// Requires the order to be tracked with loaded details. The cast and CleanObservations run
        /// before the try block, so a missing order or missing details throws to the caller instead
        /// of being rolled back and reported.
        /// </summary>
        public bool Confirmation(string orderId, bool autoAccept)
        {
            var order = DeliveryExtenderManager.GetOrder(_managerId, orderId) as AnotaAiOrder;

            // Removes sub-items generated on this terminal by an earlier attempt, so a retried
            // confirmation does not add each observation item twice.
            CleanObservations(order.Detail.Items);
            // Records each observation before it is cleared, so the catch block can put it back if
            // confirmation fails.
            var originalObservations = new List<(AnotaAiOrderItem, string)>();
            var db = Data.Db.CurrentDatabase.Clone();

            try
            {
                RalnoRa.Entities.UserBE emp = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                DeliveryProvider deliveryProv = new(db);
                int deliveryNumber = deliveryProv.GetDeliveryNumber();
                int ticketId = Data.DbUtil.GetNextAutoIncrementId(db, "deliverystatus");
                // Example: terminal 2, a delivery board value of 1000 and ticketId 15 give
                // deliveryId 2015. These numbers, the customer and the address are all worked out
                // before the transaction starts.
                int deliveryId = (IniFile.Terminal * GlobalVars.GlobalDeliveryBoard) + ticketId;
                Entity customer = AnotaAI.AnotaAiHelper.GetCustomerWithAdress(order);
                EntityAddress newOrChangedAddress = AnotaAI.AnotaAiHelper.GetAddress(db, order);
                (Entity, EntityAddress) tuple = DeliveryExtenderManager.ManageCustomerAndAddress(db, customer, newOrChangedAddress);
                customer = tuple.Item1;
                newOrChangedAddress = tuple.Item2;
                var taxCodeProv = new Data.TaxCodeProvider(db);

                var itemProv = new Data.ItemProvider(db);
                db.StartTransaction();

                // Each non-empty observation becomes a new item: emoji removed, description cut to
                // 200 characters and short name to 20, all five taxes set to the region's first
                // tax code. The item is attached as a sub-item through its KeyId, and the text is
                // cleared so it is not also kept as a plain observation.
                foreach (var obs in order.Detail.Items)
                {
                    if (!string.IsNullOrEmpty(obs.Observation))
                    {
                        var obsDescription = StringUtils.RemoveAllEmoji(obs.Observation);
                        originalObservations.Add((obs, obs.Observation));
                        obs.Observation = string.Empty;
                        // First throws when the region has no tax code, which sends control to the
                        // rollback in the catch block.
                        var taxId = taxCodeProv.GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId).First().Id;
                        var newItemObs = new ItemBE()
                        {
                            Description = obsDescription.Length > 200 ? obsDescription.Substring(0, 200) : obsDescription,
                            Tax1 = taxId,
                            Tax2 = taxId,
                            Tax3 = taxId,
                            Tax4 = taxId,
                            Tax5 = taxId,
                            ShortName1 = obsDescription.Length > 20 ? obsDescription.Substring(0, 20) : obsDescription,
                            ItemType = 8,
                            GroupOnKitchen = true,
                            UnitOfSale = 1,
                            FollowItem = true,
                            StockControl = false,
                            KeyId = "_" + IniFile.Terminal + "_" + StringUtils.GetUniqueId()
                        };

                        System.Threading.Thread.Sleep(1);

                        var productObs = new AnotaAiOrderItem()
                        {
                            Quantity = 1,
                            Price = 0,
                            Name = obsDescription,
                            ExternalId = newItemObs.KeyId,
                            IdParent = obs.ID
                        };
                        obs.SubItems ??= new List<AnotaAiOrderItem>();
                        obs.SubItems.Add(productObs);

                        itemProv.Save(newItemObs, true);

                        // Create object in Global List
                        if (!GlobalVars.GlobalDictionaryItems.ContainsKey(newItemObs.KeyId))
                        {
                            // Registers the item in the global dictionary and list only once per
                            // KeyId, so lookups by key, such as the stock check below, can find
                            // it.
                            DataOperationsManager.OnCreate(newItemObs);
                            GlobalVars.GlobalDictionaryItems.Add(newItemObs.KeyId, newItemObs);
                            GlobalVars.GlobalListItemBE.Add(newItemObs);
                        }
                    }
                }

                List<RalnoRa.Entities.DocumentBodyBE> deliveryBody =
                    AnotaAI.AnotaAiHelper.GetDeliveryBodys(db, order.Detail.Items, deliveryId, false);

                DeliveryStatusBE deliveryStatus =
                        AnotaAI.AnotaAiHelper.GetDeliveryStatus(order, _config, customer, newOrChangedAddress, emp, deliveryId, deliveryNumber);

                List<RalnoRa.Entities.DeliveryItemBE> deliveryItems = new DeliveryItemManager().GetDeliveryItems(deliveryBody, deliveryNumber, ticketId);

                deliveryProv.Insert(deliveryStatus);

                Data.Providers.DeliveryItemProvider deliveryItemProv = new(db);
                foreach (RalnoRa.Entities.DeliveryItemBE deliveryItem in deliveryItems) { deliveryItemProv.Insert(deliveryItem); }

                Data.SalesDocumentProvider docProvider = new(db);

                foreach (var documentBodys in deliveryBody)
                {
                    // Links each body line to the delivery header, which is inserted first.
                    documentBodys.DocumentGuid = deliveryStatus.HeaderGuid;

                    // With online stock enabled, only items found in the global dictionary are
                    // checked, and a LowStockException is swallowed so that low stock never aborts
                    // the confirmation.
                    if (GlobalVars.GlobalXConfigBE.OnlineStock)
                    {
                        try
                        {
                            ItemBE itemInfo;
                            // try retrieve from dic list
                            if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.TryGetValue(documentBodys.ItemKeyId, out itemInfo))
                            {
                                DeliveryExtenderManager.OnVerifyStock(new VerifyStockEventArgs(itemInfo, documentBodys));
                            }
                        }
                        catch (Exceptions.LowStockException)
                        { }
                    }

                    // Body lines go to a temporary table named per terminal.
                    docProvider.DocumentBodyInsert(documentBodys, "TmpDocumentsBodys" + IniFile.Terminal);
                }

                // The local records are committed before the order is submitted and accepted
                // remotely. If OrderAccept fails, the records stay, the order remains tracked and
                // the method still returns true.
                db.CommitTransaction();

                DeliveryExtenderManager.OnOrderSubmissionRequest(new OrderSubmissionRequesEventArgs(deliveryId, GlobalVars.GlobalEmployeeNumber, deliveryStatus, autoAccept));

                if (_apiService.OrderAccept(order.Id))
                {
                    DeliveryExtenderManager.RemoveOrder(order);
                    DeliveryExtenderManager.OnOrderConfirmed(new OrderConfirmedEventArgs(autoAccept));
                }

                return true;
            }
            catch (Exception e)
            {
                // Rolls back, logs the error and restores the cleared observations; a manual
                // confirmation shows the order id and the error message, while an automatic one
                // shows a general warning.
                db.RollbackTransaction();
                Log.Write(e);
                foreach (var (item, observation) in originalObservations)
                {
                    item.Observation = observation;
                }

                if (!autoAccept)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "AnotaAi", Language.Translate(40888) + "\"" + order.Id + "\" \n" + e.Message);
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, _managerId, Language.Translate(45862, this.Title));
                }
                return false;
            }
        }

        /// <summary>
        /// Recurses through nested sub-items, making sure each level has a non-null SubItems list
        /// before filtering it.
        /// </summary>
        private void CleanObservations(List<AnotaAiOrderItem> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                item.SubItems ??= new List<AnotaAiOrderItem>();
                //Remove Terminal items created by observations
                item.SubItems.RemoveAll(x => x.ExternalId.StartsWith("_" + IniFile.Terminal.ToString() + "_"));

                CleanObservations(item.SubItems);
            }
        }

        public bool ReadyToDeliver(string orderId)
        {
            if (_apiService.GetOrderDetails(orderId) == null)
            {
                return false;
            }

            return _apiService.OrderReady(orderId);
        }

        public bool DeliveryConfirmed(string orderId)
        {
            if (_apiService.GetOrderDetails(orderId) == null)
            {
                return false;
            }

            return _apiService.FinalizeOrder(orderId);
        }

        /// <summary>
        /// Every order opens in the delivery UI, whatever its id.
        /// </summary>
        public DeliveryOrderRedirect RedirectTo(string orderId)
        {
            return DeliveryOrderRedirect.DeliveryUI;
        }

        /// <summary>
        /// Returns no confirmation info for any order.
        /// </summary>
        public OnlineOrderConfirmationInfo GetAsConfirmationInfo(IDeliveryOrder order)
        {
            return null;
        }

        /// <summary>
        /// Orders of any other type, or a serialization error, yield an empty string instead of an
        /// exception.
        /// </summary>
        public string GetOrderJSon(IDeliveryOrder order)
        {
            try
            {
                if (order is AnotaAiOrder anotaOrder)
                {
                    return JsonConvert.SerializeObject(anotaOrder);
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Malformed or incompatible JSON gives null instead of throwing.
        /// </summary>
        public IDeliveryOrder GetOrderFromJSon(string jsonOrder)
        {
            try
            {
                return JsonConvert.DeserializeObject<AnotaAiOrder>(jsonOrder);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Only orders in analysis are considered. A blacklisted order shows the warning and is not
        /// accepted; any other is accepted with the automatic flag set.
        /// </summary>
        public void AutoAccept(AnotaAiOrder order)
        {
            if (order.Status != AnotaAiOrderStatus.INANALYSIS)
            {
                return;
            }

            if (DeliveryExtenderManager.VerifyBlackList(order))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, _managerId, Language.Translate(45862, this.Title));
                return;
            }

            DeliveryExtenderManager.AcceptOrder(order, true);
        }

        /// <summary>
        /// Builds a one-off client from a configuration that sets only Active and Token; an empty
        /// token returns false without sending any request.
        /// </summary>
        public static bool TestConnection(string accessToken)
        {
            if (!string.IsNullOrEmpty(accessToken))
            {
                AnotaAiAPI api = new(new AnotaAiConfig() { Active = true, Token = accessToken });
                return api.TestConection();
            }

            return false;
        }
    }
}
