using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Plugins;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The online shop screen (the POS's OnlineShopUI, the back office's OnlineShopView) on the shop in
    /// use (OnlineShop.Current): its orders of a date range come in as deliveries of this terminal,
    /// each acknowledged to the shop with the Guid of the document the delivery is billed into, and
    /// the items go out to the shop with the integration settings (OnlineShopIntegrationSettings).
    /// </summary>
    public class OnlineShopViewModel : BindableBase
    {
        private DateTime _startDate = DateTime.Today;
        private DateTime _endDate = DateTime.Today;
        private string _currentOperation = string.Empty;

        public OnlineShopViewModel()
            : this(OnlineShop.Current)
        {
        }

        public OnlineShopViewModel(IOnlineShopClient shopClient)
        {
            ShopClient = shopClient;
        }

        public IOnlineShopClient ShopClient { get; }

        public string Description => ShopClient?.Description ?? string.Empty;

        public DateTime StartDate
        {
            get => _startDate;
            set => SetProperty(ref _startDate, value, nameof(StartDate));
        }

        public DateTime EndDate
        {
            get => _endDate;
            set => SetProperty(ref _endDate, value, nameof(EndDate));
        }

        public string CurrentOperation
        {
            get => _currentOperation;
            set => SetProperty(ref _currentOperation, value, nameof(CurrentOperation));
        }

        public bool CanSyncItems => ShopClient != null && ShopClient.CanSyncItems;

        /// <summary>Administrators and supervisors may change the settings.</summary>
        public bool UserCanConfigure
        {
            get
            {
                UserBE user = GlobalVars.GlobalListEmployee?.Find(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                return user != null && (user.IsAdmin || user.Supervisor);
            }
        }

        public bool NeedsSpecificConfiguration => ShopClient != null && ShopClient.NeedsConfiguration;

        /// <summary>Shows the shop and the dates from the last synchronisation to today.</summary>
        public void RefreshInitialClientInfo()
        {
            RaisePropertyChanged(nameof(Description));
            OnlineShopIntegrationSettings settings = LoadSettings();
            StartDate = (settings.SyncStamp ?? DateTime.Today).Date;
            EndDate = DateTime.Today;
            CurrentOperation = string.Empty;
        }

        /// <summary>
        /// Brings the shop's orders in as deliveries; an order whose delivery can't be made is left
        /// unacknowledged at the shop (it comes again next time) and the others go on.
        /// </summary>
        public void ImportOrders()
        {
            List<OnlineShopOrder> orders = ShopClient.CanSyncByDate
                ? ShopClient.GetOrders(StartDate.Date, EndDate.Date.AddDays(1).AddTicks(-1))
                : ShopClient.GetOrders();
            int imported = 0;
            foreach (OnlineShopOrder order in orders ?? new List<OnlineShopOrder>())
            {
                CurrentOperation = order.OrderId;
                try
                {
                    ShopClient.AcknowledgeOrder(order, ImportOrder(order));
                    imported++;
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            CurrentOperation = imported + " / " + (orders?.Count ?? 0);
        }

        /// <summary>Sends the items for sale to the shop and keeps the time of the synchronisation.</summary>
        public void SyncItems()
        {
            OnlineShopIntegrationSettings settings = LoadSettings();
            List<ItemBE> items = (GlobalVars.GlobalListItemBE ?? new List<ItemBE>()).Where(x => !x.Discontinued).ToList();
            ShopClient.SyncItems(items, settings);
            settings.SyncStamp = DateTime.Now;
            new ConfigProvider().Save(settings);
        }

        /// <summary>Asks for the integration settings (price line, warehouse) and keeps them.</summary>
        public void OpenGlobalSettings()
        {
            OnlineShopIntegrationSettings settings = LoadSettings();
            var priceLine = new RequestItem<int>(Language.Translate(30467), settings.PriceLine);
            var warehouse = new RequestItem<int>(Language.Translate(15083), settings.DefaultWarehouse);
            var sharedWarehouse = new RequestItem<bool>("Armazém partilhado com a loja", settings.SharedWarehouse);
            var sendImage = new RequestItem<bool>("Enviar a imagem principal do artigo", settings.SendItemMainImage);
            if (!MessageDispatcher.RequestData(Description, priceLine, warehouse, sharedWarehouse, sendImage))
                return;

            settings.PriceLine = priceLine.Value;
            settings.DefaultWarehouse = warehouse.Value;
            settings.SharedWarehouse = sharedWarehouse.Value;
            settings.SendItemMainImage = sendImage.Value;
            new ConfigProvider().Save(settings);
        }

        public void OpenSpecificSettings(object parent)
        {
            ShopClient?.ShowConfiguration(parent);
        }

        private static OnlineShopIntegrationSettings LoadSettings()
        {
            var settings = new OnlineShopIntegrationSettings();
            new ConfigProvider().Get(settings);
            return settings;
        }

        /// <summary>The order as a delivery of this terminal; the Guid its document will carry.</summary>
        private static Guid ImportOrder(OnlineShopOrder order)
        {
            DbUniversal db = Db.CurrentDatabase.Clone();
            db.StartTransaction();
            try
            {
                var customer = new Entity
                {
                    Name = order.CustomerName,
                    Vat = order.CustomerVat,
                    Email1 = order.CustomerEmail,
                    MobilePhone1 = order.CustomerPhone,
                    Address = order.CustomerAddress,
                    PostalCode = order.CustomerPostalCode,
                    City = order.CustomerCity
                };
                var address = new EntityAddress(customer);
                (Entity stored, EntityAddress storedAddress) = DeliveryExtenderManager.ManageCustomerAndAddress(db, customer, address);

                var deliveries = new DeliveryProvider(db);
                int deliveryNumber = deliveries.GetDeliveryNumber();
                int ticketId = DbUtil.GetNextAutoIncrementId(db, "deliverystatus");
                int boardNumber = IniFile.Terminal * GlobalVars.GlobalDeliveryBoard + ticketId;

                var bodyBO = new DocumentBodyBO(db);
                List<DocumentBodyBE> bodies = order.Lines.Select(line => bodyBO.GetDocumentBody(boardNumber,
                    GlobalVars.GlobalDictionaryItems[line.ItemKeyId], line.Quantity, line.UnitPrice,
                    GlobalVars.GlobalEmployeeNumber)).ToList();

                PaymentTypeBE payment = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.PaymentMechanism == PaymentMechanism.OU.ToString())
                    ?? throw new ArgumentException("No payment type of mechanism OU for online orders.");
                UserBE employee = GlobalVars.GlobalListEmployee.First(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                var status = new DeliveryStatusBE("OnlineShop", "OnlineShop")
                {
                    TerminalId = IniFile.Terminal,
                    BoardNumber = boardNumber,
                    DocOrderNumber = deliveryNumber,
                    HeaderGuid = Guid.NewGuid(),
                    CustomerKeyId = stored.KeyId,
                    CustomerName = stored.Name,
                    CustomerVat = stored.Vat,
                    CustomerPhone = stored.MobilePhone1 ?? string.Empty,
                    CustomerAddressId = storedAddress?.Id ?? 0,
                    CustomerAddress = storedAddress?.Address ?? string.Empty,
                    PaymentObs = order.Notes ?? string.Empty,
                    PaymentTypeId = payment.Id.ToString(),
                    SubtotalValue = bodies.Sum(x => x.TotalHoldingTaxes),
                    TotalValue = bodies.Sum(x => x.TotalAmount),
                    EmployeeId = employee.Id,
                    EmployeeName = employee.Name,
                    DeliveryStatus = (int)DeliveryOrderStatus.OnProduction,
                    SessionDate = GlobalVars.SessionDate,
                    OrderDate = order.OrderDate,
                    ExternalOrderDisplayId = order.OrderId,
                    ExternalOrderCorrelationId = order.OrderId
                };
                status.PaymentTypeValue = status.TotalValue.ToString();

                deliveries.Insert(status);
                var itemProvider = new DeliveryItemProvider(db);
                foreach (DeliveryItemBE item in new DeliveryItemManager().GetDeliveryItems(bodies, deliveryNumber, ticketId))
                    itemProvider.Insert(item);

                var documents = new SalesDocumentProvider(db);
                foreach (DocumentBodyBE body in bodies)
                {
                    body.DocumentGuid = status.HeaderGuid;
                    documents.DocumentBodyInsert(body, "TmpDocumentsBodys" + IniFile.Terminal);
                }

                db.CommitTransaction();
                DataOperationsManager.OnCreate(status);
                return status.HeaderGuid;
            }
            catch
            {
                db.RollbackTransaction();
                throw;
            }
        }
    }
}
