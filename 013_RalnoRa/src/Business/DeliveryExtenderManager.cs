using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Holds the delivery platforms' orders while they wait for the staff (Orders) and once they are
    /// accepted, keeps the platforms' screens (UIExtenders, by extender id), and tells the screens what
    /// happens through its events: the platform managers call the On... methods and the screens react.
    /// </summary>
    public static class DeliveryExtenderManager
    {
        private static readonly object _lock = new object();
        private static readonly List<IDeliveryOrder> _acceptedOrders = new List<IDeliveryOrder>();
        private static readonly List<IDeliveryOrder> _pendingConfirmations = new List<IDeliveryOrder>();

        static DeliveryExtenderManager()
        {
            Orders = new ObservableCollection<IDeliveryOrder>();
            UIExtenders = new Dictionary<string, IDeliveryExtenderUI>();
        }

        /// <summary>
        /// Orders that arrived and were not yet accepted, rejected or discarded.
        /// </summary>
        public static ObservableCollection<IDeliveryOrder> Orders { get; private set; }

        /// <summary>
        /// The screens of the platforms, by extender id.
        /// </summary>
        public static Dictionary<string, IDeliveryExtenderUI> UIExtenders { get; private set; }

        /// <summary>
        /// Set while the delivery screen is open.
        /// </summary>
        public static bool HasDeliveryWindow { get; set; }

        /// <summary>
        /// Accepted orders whose confirmation the screen still has to show.
        /// </summary>
        public static int ConfirmationCount
        {
            get
            {
                lock (_lock)
                {
                    return _pendingConfirmations.Count;
                }
            }
        }

        #region Events

        public static event EventHandler OrderCollectionChanged;

        public static event EventHandler OrderChanged;

        public static event EventHandler ClearUpInfoWidget;

        /// <summary>The delivery screen is asked for, on one of its tabs (ShowDeliveryUIEventArgs.DeliveryTabId).</summary>
        public static event EventHandler<ShowDeliveryUIEventArgs> ShowDeliveryUI;

        public static event EventHandler<ShowNotificationEventArgs> ShowNotification;

        public static event EventHandler<ShowOrderRequestEventArgs> ShowOrderRequestUI;

        public static event EventHandler<OrderConfirmedEventArgs> OrderConfirmed;

        public static event EventHandler<OrderReceivedEventArgs> OrderAcceptedCanceled;

        public static event EventHandler<VerifyStockEventArgs> VerifyStock;

        public static event EventHandler<OrderSubmissionRequesEventArgs> OrderSubmissionRequest;

        public static event EventHandler<LocalOrderSubmissionRequestEventArgs> LocalOrderSubmissionRequest;

        public static event EventHandler VerifyProcessRunning;

        public static event EventHandler ConfirmationWindowOpen;

        public static void OnClearUpInfoWidget()
        {
            ClearUpInfoWidget?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>Asks for the delivery screen on the given tab (3, the orders' tab, when not given).</summary>
        public static void OnShowDeliveryUI(int deliveryTabId = 3)
        {
            ShowDeliveryUI?.Invoke(null, new ShowDeliveryUIEventArgs(deliveryTabId));
        }

        public static void OnShowNotification(bool show, string iconPath = null)
        {
            ShowNotification?.Invoke(null, new ShowNotificationEventArgs(show, iconPath));
        }

        public static void OnShowOrderRequestUI(bool show = true)
        {
            ShowOrderRequestUI?.Invoke(null, new ShowOrderRequestEventArgs(show));
        }

        public static void OnOrderConfirmed(OrderConfirmedEventArgs args)
        {
            OrderConfirmed?.Invoke(null, args);
        }

        public static void OnVerifyStock(VerifyStockEventArgs args)
        {
            VerifyStock?.Invoke(null, args);
        }

        public static void OnOrderSubmissionRequest(OrderSubmissionRequesEventArgs args)
        {
            OrderSubmissionRequest?.Invoke(null, args);
        }

        public static void OnLocalOrderSubmissionRequest(LocalOrderSubmissionRequestEventArgs args)
        {
            LocalOrderSubmissionRequest?.Invoke(null, args);
        }

        public static void OnVerifyProcessRunning()
        {
            VerifyProcessRunning?.Invoke(null, EventArgs.Empty);
        }

        public static void OnConfirmationWindowOpen()
        {
            ConfirmationWindowOpen?.Invoke(null, EventArgs.Empty);
        }

        #endregion

        #region Platforms

        public static void AddExtender(IDeliveryExtenderUI extenderUI)
        {
            if (extenderUI == null || string.IsNullOrEmpty(extenderUI.ExtenderId))
            {
                return;
            }

            UIExtenders[extenderUI.ExtenderId] = extenderUI;
        }

        public static void StartPooling()
        {
            ForEachExtender(x => x.StartPooling());
        }

        public static void GetNewOrders()
        {
            ForEachExtender(x => x.GetNewOrders());
        }

        public static void StopAlerts()
        {
            ForEachExtender(x => x.StopAlert());
        }

        public static void StopService()
        {
            ForEachExtender(x => x.StopService());
        }

        /// <summary>
        /// Asks the platforms for the orders still waiting on them (after a start), or only warns the
        /// screens that there are orders to show.
        /// </summary>
        public static void LoadPendingOrders(bool askPlatforms)
        {
            if (askPlatforms)
            {
                GetNewOrders();
            }

            if (HasNewOrders())
            {
                OnShowNotification(true);
            }
        }

        private static void ForEachExtender(Action<IDeliveryExtender> action)
        {
            foreach (IDeliveryExtenderUI extenderUI in UIExtenders.Values.ToList())
            {
                if (extenderUI.Extender != null)
                {
                    action(extenderUI.Extender);
                }
            }
        }

        private static IDeliveryExtender GetExtender(string extenderId)
        {
            IDeliveryExtenderUI extenderUI;
            return extenderId != null && UIExtenders.TryGetValue(extenderId, out extenderUI) ? extenderUI.Extender : null;
        }

        private static IDeliveryExtenderUI GetExtenderUI(IDeliveryOrder order)
        {
            IDeliveryExtenderUI extenderUI;
            return order != null && order.DeliveryExtenderId != null && UIExtenders.TryGetValue(order.DeliveryExtenderId, out extenderUI) ? extenderUI : null;
        }

        #endregion

        #region Orders

        public static bool HasNewOrders(string extenderId = null)
        {
            lock (_lock)
            {
                return Orders.Any(x => extenderId == null || x.DeliveryExtenderId == extenderId);
            }
        }

        /// <summary>
        /// A new order of a platform: it waits in Orders for the staff, and the screens are told.
        /// </summary>
        public static void NewOrderArrived(IDeliveryOrder order, bool withUserInteraction = true)
        {
            if (order == null)
            {
                return;
            }

            lock (_lock)
            {
                RemoveFrom(Orders, order);
                Orders.Add(order);
            }

            OrderCollectionChanged?.Invoke(null, new OrderReceivedEventArgs(order));
            if (withUserInteraction)
            {
                OnShowNotification(true);
            }
        }

        /// <summary>
        /// The platform changed an order it had sent: the copy held here is replaced.
        /// </summary>
        public static void OrderUpdated(IDeliveryOrder order)
        {
            if (order == null)
            {
                return;
            }

            lock (_lock)
            {
                ReplaceIn(Orders, order);
                ReplaceIn(_acceptedOrders, order);
            }

            OrderChanged?.Invoke(null, new OrderReceivedEventArgs(order));
        }

        /// <summary>
        /// Tells the screens that an order they show was changed in place (an item linked to
        /// another local item...).
        /// </summary>
        public static void OnOrderChanged()
        {
            OrderChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void RemoveOrder(IDeliveryOrder order)
        {
            if (order == null)
            {
                return;
            }

            lock (_lock)
            {
                RemoveFrom(Orders, order);
                RemoveFrom(_acceptedOrders, order);
                RemoveFrom(_pendingConfirmations, order);
            }

            OrderCollectionChanged?.Invoke(null, new OrderReceivedEventArgs(order));
        }

        public static IDeliveryOrder GetOrder(string extenderId, string orderId)
        {
            bool isWaiting;
            bool isAccepted;
            return GetOrder(extenderId, orderId, out isWaiting, out isAccepted);
        }

        /// <summary>
        /// The order held here (waiting or accepted), and which of the two it is.
        /// </summary>
        public static IDeliveryOrder GetOrder(string extenderId, string orderId, out bool isWaiting, out bool isAccepted)
        {
            lock (_lock)
            {
                IDeliveryOrder order = Find(Orders, extenderId, orderId);
                isWaiting = order != null;
                if (order == null)
                {
                    order = Find(_acceptedOrders, extenderId, orderId);
                }

                isAccepted = !isWaiting && order != null;
                return order;
            }
        }

        public static IDeliveryOrder GetOrderAccepted(string extenderId, string orderId)
        {
            lock (_lock)
            {
                return Find(_acceptedOrders, extenderId, orderId);
            }
        }

        /// <summary>
        /// Every order of the platform held here, waiting or accepted.
        /// </summary>
        public static List<IDeliveryOrder> GetOrders(string extenderId)
        {
            lock (_lock)
            {
                return Orders.Concat(_acceptedOrders).Where(x => x.DeliveryExtenderId == extenderId).ToList();
            }
        }

        /// <summary>
        /// Accepted orders whose confirmation was not shown yet; reading them clears the list.
        /// </summary>
        public static List<IDeliveryOrder> GetPendingConfirmations()
        {
            lock (_lock)
            {
                List<IDeliveryOrder> result = _pendingConfirmations.ToList();
                _pendingConfirmations.Clear();
                return result;
            }
        }

        /// <summary>
        /// Accepts the order: the screen of its platform must allow it, then the platform is answered.
        /// The order leaves the waiting list and is kept as accepted.
        /// </summary>
        public static bool AcceptOrder(IDeliveryOrder order, bool autoAccept = false)
        {
            IDeliveryExtenderUI extenderUI = GetExtenderUI(order);
            if (extenderUI != null)
            {
                string message;
                if (!extenderUI.CanAcceptOrder(order, out message) || !extenderUI.OnAcceptOrder(order, autoAccept))
                {
                    return false;
                }
            }

            AcceptOrderUpdateLog(order);
            return true;
        }

        /// <summary>
        /// Records an order the platform had accepted already: it leaves the waiting list and is kept as
        /// accepted, waiting for its confirmation to be shown.
        /// </summary>
        public static void AcceptOrderUpdateLog(IDeliveryOrder order)
        {
            if (order == null)
            {
                return;
            }

            lock (_lock)
            {
                RemoveFrom(Orders, order);
                ReplaceIn(_acceptedOrders, order, true);
                ReplaceIn(_pendingConfirmations, order, true);
            }

            OrderCollectionChanged?.Invoke(null, new OrderReceivedEventArgs(order));
        }

        public static bool RejectOrder(IDeliveryOrder order, bool fromExternalDevice)
        {
            IDeliveryExtenderUI extenderUI = GetExtenderUI(order);
            if (extenderUI != null)
            {
                string message;
                if (!extenderUI.CanRejectOrder(order, out message) || !extenderUI.OnRejectOrder(order, fromExternalDevice))
                {
                    return false;
                }
            }

            RemoveOrder(order);
            OrderAcceptedCanceled?.Invoke(null, new OrderReceivedEventArgs(order));
            return true;
        }

        public static bool DiscardOrder(IDeliveryOrder order)
        {
            IDeliveryExtenderUI extenderUI = GetExtenderUI(order);
            if (extenderUI != null)
            {
                string message;
                if (!extenderUI.CanDiscardOrder(order, out message) || !extenderUI.OnDiscardOrder(order))
                {
                    return false;
                }
            }

            RemoveOrder(order);
            return true;
        }

        public static bool AllowDiscard(IDeliveryOrder order)
        {
            IDeliveryExtenderUI extenderUI = GetExtenderUI(order);
            return extenderUI != null && extenderUI.AllowDiscardOrders;
        }

        public static string GetClientOrderPhone(IDeliveryOrder order)
        {
            IDeliveryExtenderUI extenderUI = GetExtenderUI(order);
            return extenderUI == null ? string.Empty : extenderUI.GetClientOrderPhone(order);
        }

        public static object GetOrderWidget(IDeliveryOrder order)
        {
            IDeliveryExtenderUI extenderUI = GetExtenderUI(order);
            return extenderUI == null ? null : extenderUI.GetWidget(order);
        }

        public static object GetOrderInfoWidget(IDeliveryOrder order)
        {
            IDeliveryExtenderUI extenderUI = GetExtenderUI(order);
            return extenderUI == null ? null : extenderUI.GetInfoWidget(order);
        }

        /// <summary>
        /// True when the phone of the order's customer is on the delivery black list.
        /// </summary>
        public static bool VerifyBlackList(IDeliveryOrder order)
        {
            string phone = GetClientOrderPhone(order);
            if (string.IsNullOrWhiteSpace(phone))
            {
                return false;
            }

            List<DeliveryBlackListBE> blackList = DeliveryBlackListBO.GetInstance().DeliveryBlackListSelectAll(phone.Trim());
            return blackList != null && blackList.Count > 0;
        }

        #endregion

        #region Answers to the platforms

        public static bool ReadyToDeliver(string extenderId, string orderId)
        {
            IDeliveryExtender extender = GetExtender(extenderId);
            return extender == null || extender.ReadyToDeliver(orderId);
        }

        public static bool Dispatch(string extenderId, string orderId)
        {
            IDeliveryExtender extender = GetExtender(extenderId);
            return extender == null || extender.Dispatch(orderId);
        }

        public static bool DeliveryConfirmed(string extenderId, string orderId)
        {
            IDeliveryExtender extender = GetExtender(extenderId);
            return extender == null || extender.DeliveryConfirmed(orderId);
        }

        public static bool RequestCancellation(string extenderId, string orderId, Reason reason)
        {
            IDeliveryExtender extender = GetExtender(extenderId);
            return extender == null || extender.RequestCancellation(orderId, reason);
        }

        public static Reason GetReasonCancellation(string extenderId, DeliveryStatusBE deliveryStatus)
        {
            IDeliveryExtenderUI extenderUI;
            return extenderId != null && UIExtenders.TryGetValue(extenderId, out extenderUI) ? extenderUI.GetReasonCancellation(deliveryStatus) : null;
        }

        #endregion

        #region Customer

        /// <summary>
        /// The order's customer as stored here: found by its key or VAT number, else created (with the
        /// next free key). The address is stored for that customer unless the same one already is.
        /// </summary>
        public static (Entity, EntityAddress) ManageCustomerAndAddress(DbUniversal dbContext, Entity customer, EntityAddress address)
        {
            EntityProvider entityProvider = new EntityProvider(dbContext);
            Entity stored = null;
            if (!string.IsNullOrEmpty(customer.KeyId))
            {
                stored = entityProvider.Get(customer.KeyId);
            }

            if (stored == null && !string.IsNullOrWhiteSpace(customer.Vat))
            {
                stored = entityProvider.GetByVat(customer.Vat)?.FirstOrDefault();
            }

            if (stored == null)
            {
                if (string.IsNullOrEmpty(customer.KeyId))
                {
                    customer.KeyId = entityProvider.GetNextFreeCustomerId();
                }

                entityProvider.Save(customer, true);
                stored = customer;
            }

            if (address != null)
            {
                address.EntityKeyId = stored.KeyId;
                EntityAddressProvider addressProvider = new EntityAddressProvider(dbContext);
                int existingId = addressProvider.Exists(address);
                if (existingId > 0)
                {
                    address.Id = existingId;
                }
                else
                {
                    addressProvider.Save(address, true);
                }
            }

            return (stored, address);
        }

        #endregion

        private static IDeliveryOrder Find(IEnumerable<IDeliveryOrder> orders, string extenderId, string orderId)
        {
            return orders.FirstOrDefault(x => x.DeliveryExtenderId == extenderId && x.Id == orderId);
        }

        private static void RemoveFrom(IList<IDeliveryOrder> orders, IDeliveryOrder order)
        {
            IDeliveryOrder existing = Find(orders, order.DeliveryExtenderId, order.Id);
            if (existing != null)
            {
                orders.Remove(existing);
            }
        }

        private static void ReplaceIn(IList<IDeliveryOrder> orders, IDeliveryOrder order, bool addWhenMissing = false)
        {
            IDeliveryOrder existing = Find(orders, order.DeliveryExtenderId, order.Id);
            if (existing != null)
            {
                orders[orders.IndexOf(existing)] = order;
            }
            else if (addWhenMissing)
            {
                orders.Add(order);
            }
        }
    }
}
