/*
 * Connects the point of sale to the AirMenu online ordering service: it pulls orders, routes each
 * one, turns accepted orders into local records and pushes item availability and PDFs back.
 * StartPooling checks the license modules and then runs a background worker that loads the
 * configuration, checks the blacklist and builds the API client; only if that succeeds is a
 * notification service created, and its callback drains the server. Each fetched order goes either
 * straight to the UI or into the shared pending-order list. ConfirmationInternal later turns a
 * pending order into delivery records, a table reservation or UI processing, mapping its menu tree
 * into document lines and creating any missing items and groups. The pieces share
 * GlobalVars.GlobalAirMenuConfig, the static LastItemGroup, _airMenu and _lastSyncDate, and the
 * instance methods that call _airMenu rely on the background initializer having set it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading.Tasks;

namespace RalnoRa.Business
{
    /// <summary>
    /// Acts as the delivery extender for AirMenu orders and listens for ItemBE updates. Most of the
    /// order logic is static, so the notification callback, automatic confirmation and user-driven
    /// confirmation share the same code paths. The instance only holds the UI, the API client, the
    /// notification service and the last usage-report date.
    /// </summary>
    public class AirMenuManager : IDeliveryExtender, IDataOperationListener, IDisposable
    {
        /// <summary>
        /// Assigned inside the background initializer and left null when initialization fails
        /// before that point. Confirmation, the state-changing order methods and PDF upload use it.
        /// OnUpdate reuses it only while its enterprise id still matches the configured one.
        /// </summary>
        AirMenuAPI _airMenu;
        /// <summary>
        /// Created only in the RunWorkerCompleted handler, after an initialization that was neither
        /// cancelled nor failed. StopService disposes it and sets it back to null.
        /// </summary>
        AirMenuNotificationService airMenuNotificationService;
        /// <summary>
        /// Static and shared by every order and every instance. ProcessAmFamily sets it for each
        /// family node it visits, and CreateOrUpdateItem reads it to choose the group of a newly
        /// created item. Its value is therefore whatever family was processed last, which may
        /// belong to an earlier order. It is null when that family had a reserved title.
        /// </summary>
        static ItemGroupBE LastItemGroup;
        readonly string _title = "AirMenu";
        /// <summary>
        /// Starts at DateTime.MinValue, so the first order handled after start-up always triggers a
        /// usage report. TreatOrder updates it by reference, which limits usage reporting to once
        /// per calendar day.
        /// </summary>
        DateTime _lastSyncDate;

        /// <summary>
        /// Supplies the UI-side actions: processing an order, issuing billing documents and raising
        /// ExportToPDFCompleted.
        /// </summary>
        IAirMenuOperationUI _operationUI;

        /// <summary>
        /// Registers for Update operations, which GetTypesToListen narrows to ItemBE, and
        /// subscribes to PDF export completion. Dispose removes only the PDF subscription.
        /// </summary>
        public AirMenuManager(IAirMenuOperationUI operationUI)
        {
            _operationUI = operationUI;
            DataOperationsManager.Register(this, DataOperations.Update, null);
            _operationUI.ExportToPDFCompleted += OnExportToPDFCompleted;
        }

        /// <summary>
        /// Returns the fixed "AirMenu" caption used as the title of the message boxes raised by
        /// this class.
        /// </summary>
        public string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// Public wrapper so callers outside the class can trigger the same alert that new pending
        /// orders trigger.
        /// </summary>
        public void PlayAlert()
        {
            PlayAlertInternal();
        }

        /// <summary>
        /// Static so the static routing code can call it. It does nothing unless BeepOnNewOrder is
        /// set. Any exception from the sound system is only logged, so a failed alert never
        /// interrupts order handling.
        /// </summary>
        static void PlayAlertInternal()
        {
            if (GlobalVars.GlobalAirMenuConfig.BeepOnNewOrder)
            {
                try
                {
                    // With no custom sound it beeps three times, each time through both the
                    // console and the system beep. Otherwise it plays the named sound that the
                    // initializer scheduled with SchedulePlay.
                    if (GlobalVars.GlobalAirMenuConfig.CustomSoundInfo == null)
                    {
                        for (int index = 0; index < 3; index++)
                        {
                            Console.Beep();
                            SystemSounds.Beep.Play();
                        }
                    }

                    else
                        AlertSystem.Play("DRALANO_SOUND");
                }
                catch (Exception ee)
                {
                    Log.Write(ee.Message);
                }
            }
        }

        /// <summary>
        /// Stops the named sound without checking the configuration, so it is harmless when no
        /// custom sound is in use.
        /// </summary>
        public void StopAlert()
        {
            AlertSystem.Stop("DRALANO_SOUND");
        }

        public bool SupportInPlaceOrders => true;

        /// <summary>
        /// Public entry point that starts initialization. It returns at once because the real work
        /// runs on a BackgroundWorker.
        /// </summary>
        public void StartPooling()
        {
            StartPoolingService();
        }

        /// <summary>
        /// Runs in two stages. DoWork validates and builds the state, and RunWorkerCompleted
        /// creates the notification service. Setting e.Cancel in DoWork makes the completed handler
        /// see Cancelled, so every failed check stops the second stage.
        /// </summary>
        void StartPoolingService()
        {
            // This license check runs synchronously on the caller's thread. When neither the
            // AirMenu nor the AirMenuPlusPlus module is active, no worker is created at all.
            if (!SolroMex.IsModuleActive(LicenseModules.AirMenu) &&
                !SolroMex.IsModuleActive(LicenseModules.AirMenuPlusPlus))
            {
                return;
            }

            // BackgroundWorker raises RunWorkerCompleted through the synchronization context that
            // was current when RunWorkerAsync was called. On a UI thread, the notification service
            // is therefore created on that thread.
            BackgroundWorker initializer = new BackgroundWorker();
            initializer.DoWork += (sender, e) =>
            {
                try
                {
                    // A fresh config object replaces the global one on every run, and
                    // configProvider.Get then fills it. Later readers always see the values loaded
                    // here.
                    ConfigProvider configProvider = new ConfigProvider();
                    GlobalVars.GlobalAirMenuConfig = new AirMenuConfig();
                    AirMenuDebug("AIRMENU: Config Exists? {0}",
                        configProvider.ConfigExists(GlobalVars.GlobalAirMenuConfig));

                    // Any one of these cancels start-up: no stored config, a failed load, export
                    // mode Disabled, a config that belongs to another terminal number, or an empty
                    // username. Only the terminal whose number matches the config polls the
                    // service.
                    if (!configProvider.ConfigExists(GlobalVars.GlobalAirMenuConfig) ||
                        !configProvider.Get(GlobalVars.GlobalAirMenuConfig) ||
                        GlobalVars.GlobalAirMenuConfig.ExportMode == ExportModes.Disabled ||
                        GlobalVars.GlobalAirMenuConfig.Terminal != IniFile.Terminal ||
                        string.IsNullOrEmpty(GlobalVars.GlobalAirMenuConfig.LoginData.username)
                    )
                    {
                        // These lines only write diagnostics, and only when AirMenu debugging is
                        // enabled in the ini file.
                        AirMenuDebug("AIRMENU: AirMenu is Disabled {0}",
                            GlobalVars.GlobalAirMenuConfig.ExportMode == ExportModes.Disabled);
                        AirMenuDebug("AIRMENU: AirMenu Terminal is {0}", GlobalVars.GlobalAirMenuConfig.Terminal);
                        AirMenuDebug("AIRMENU: AirMenu LoginData is {0}",
                            GlobalVars.GlobalAirMenuConfig.LoginData.username);
                        AirMenuDebug("AIRMENU: !!! NO AIRMENU FOUND !!!");
                        e.Cancel = true;
                        return;
                    }

                    // An expired protection period shows the restriction message and cancels
                    // start-up before any server call is made.
                    if (SolroMex.IsActiveProtectionExpired)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, _title,
                            SolroMex.GetActiveProtectionRestrictionMessage());
                        e.Cancel = true;
                        return;
                    }

                    // A null blacklist skips the check. A list holding any entry of type 1 throws,
                    // and the catch below turns that into a critical message carrying the
                    // exception text.
                    List<Blacklist> blackList = TorveVoServiceManager.CreateNew().GetLicenseBlacklist(SolroMex.Number);

                    if (blackList != null)
                    {
                        if (blackList.Exists(x => x.BlacklistType == 1))
                        {
                            throw new AirMenuException("License is blacklisted for this service.");
                        }
                    }

                    // The custom sound is scheduled here so that PlayAlertInternal's later Play
                    // call for the named sound has something to play.
                    if (GlobalVars.GlobalAirMenuConfig.BeepOnNewOrder)
                    {
                        AlertSystem.SchedulePlay(GlobalVars.GlobalAirMenuConfig.CustomSoundInfo);
                    }

                    // _airMenu is assigned before the enterprise id checks. It therefore stays set
                    // even when those checks later cancel start-up.
                    _airMenu = new AirMenuAPI(
                        GlobalVars.GlobalAirMenuConfig.LoginData.username,
                        GlobalVars.GlobalAirMenuConfig.LoginData.password);

                    // The enterprise id is copied from the config only when one is configured. The
                    // emptiness test that follows reads the client's own value, so an empty id in
                    // both places shows a warning and cancels.
                    if (!string.IsNullOrEmpty(GlobalVars.GlobalAirMenuConfig.EnterpriseId))
                    {
                        _airMenu.EnterpriseId = GlobalVars.GlobalAirMenuConfig.EnterpriseId;
                        AirMenuDebug("AIRMENU: EnterpriseID is {0}", _airMenu.EnterpriseId);
                    }

                    else
                        AirMenuDebug("AIRMENU: EnterpriseID is NULL");

                    if (string.IsNullOrEmpty(_airMenu.EnterpriseId))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, _title,
                            Localization.Language.Translate(40887));
                        e.Cancel = true;
                    }
                }
                catch (Exception ee)
                {
                    AirMenuDebug("Não foi possível inicializar o serviço AIRMENU!" + ee.Message);
                    Log.Write(String.Format("Não foi possível inicializar o serviço AIRMENU!: {0}", ee));
                    e.Cancel = true;
                    MessageDispatcher.ViewMessage(ViewMessageImage.Critical, _title,
                        Localization.Language.Translate(40886) + "\n" + ee.Message);
                }
            };

            // Builds its own AirMenuAPI for the notification service instead of reusing _airMenu.
            // Polling and the user-driven calls therefore go through different client objects with
            // the same credentials.
            initializer.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Cancelled || e.Error != null)
                {
                    return;
                }

                try
                {
                    AirMenuAPI airMenu = new AirMenuAPI(
                        GlobalVars.GlobalAirMenuConfig.LoginData.username,
                        GlobalVars.GlobalAirMenuConfig.LoginData.password)
                    {
                        EnterpriseId = GlobalVars.GlobalAirMenuConfig.EnterpriseId
                    };

                    // The notification service calls this delegate with its own client whenever it
                    // signals new orders. Construction errors are only logged, which leaves
                    // airMenuNotificationService null.
                    airMenuNotificationService = new AirMenuNotificationService(airMenu)
                    {
                        OnNewOrdersArrived = OnNewOrdersArrivedFromNotificationService
                    };
                }
                catch (Exception ee)
                {
                    Log.Write(ee);
                }
            };

            initializer.RunWorkerAsync();
        }

        /// <summary>
        /// Each call fetches and handles one server response, and the loop repeats while that
        /// response held at least one order. It stops on an empty response, a response with no
        /// orders, or a failed fetch.
        /// </summary>
        private void OnNewOrdersArrivedFromNotificationService(AirMenuAPI airMenu)
        {
            //Process received orders until the server has no more orders.
            while (OnNewOrdersArrived(airMenu))
            {
            }
        }

        /// <summary>
        /// Makes at most two attempts, and the second authenticates before fetching. For example, a
        /// first response with error code 104 falls through to attempt two, while any other code
        /// returns whether orders were present. An exception on the first attempt is only logged;
        /// one on the second is also shown to the user. After two unanswered attempts the method
        /// returns false.
        /// </summary>
        private bool OnNewOrdersArrived(AirMenuAPI airMenu)
        {
            for (var tentativaAtual = 0; tentativaAtual < 2; tentativaAtual++)
            {
                try
                {
                    if (tentativaAtual > 0)
                    {
                        airMenu.Authenticate();
                    }

                    string serverResponse = airMenu.GetOrders();

                    if (!string.IsNullOrWhiteSpace(serverResponse))
                    {
                        // _lastSyncDate is passed by reference so the static TreatOrder can update
                        // this instance's daily usage-report date.
                        AmOrder order = TreatOrder(serverResponse, _operationUI, airMenu, ref _lastSyncDate);

                        if (order.ErrorCode != 104)
                        {
                            return order.OrdersList.Count > 0;
                        }
                    }

                    else
                    {
                        AirMenuDebug("AirMenu: NO ORDERS");
                        return false;
                    }
                }
                catch (Exception ee)
                {
                    Log.Write(String.Format("AIRMENU:AirMenuNotificationService.NewOrdersArrived: {0}", ee));

                    if (tentativaAtual > 0)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Critical, _title, ee.Message);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes only when AirMenuDebug is set in the ini file. String.Format runs only when
        /// arguments were given, so a message with no arguments is logged as written. Any
        /// exception, such as a format mismatch, is swallowed so diagnostics never break the
        /// caller.
        /// </summary>
        internal static void AirMenuDebug(string message, params object[] arg)
        {
            try
            {
                if (IniFile.AirmenuDebug)
                {
                    if (arg?.Length > 0)
                        Log.Write(String.Format(message, arg));
                    else
                        Log.Write(message);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Parses a server response into an AmOrder header. When status is not "SUCCESS", the
        /// method reads and logs errorCode and errorName and returns without orders. On success,
        /// AirMenuOrderMapper parses the same text and each order is added through AddOrder. Any
        /// parsing exception logs the raw response and returns null, which callers treat as a
        /// failed fetch.
        /// </summary>
        static AmOrder GetAmOrder(string responseFromServer)
        {
            try
            {
                // Carriage returns and line feeds are removed once, and both the JObject parse and
                // AirMenuOrderMapper receive this stripped text.
                responseFromServer = responseFromServer.Replace("\n", string.Empty).Replace("\r", string.Empty);
                JObject data = JObject.Parse(responseFromServer);

                AmOrder order = new AmOrder
                {
                    Action = data.Value<string>("action"),
                    Status = data.Value<string>("status"),
                    StatusCode = data.Value<int>("statusCode")
                };

                if (order.Status != "SUCCESS")
                {
                    order.ErrorCode = data.Value<int>("errorCode");
                    order.ErrorName = data.Value<string>("errorName");
                    Log.Write("AIRMENU: STATUS " + order.Status);
                    Log.Write("AIRMENU: STATUSCODE " + order.StatusCode);
                    Log.Write("AIRMENU: ERRORCODE " + order.ErrorCode);
                    Log.Write("AIRMENU: ERRORNAME " + order.ErrorName);
                    return order;
                }

                AirMenuOrderMapper.GetOrders(responseFromServer).ForEach(x => order.AddOrder(x));

                return order;
            }
            catch (Exception ee)
            {
                Log.Write(responseFromServer);
                Log.Write(ee);
                return null;
            }
        }

        /// <summary>
        /// Routes every order in a successful response and returns the parsed header so the caller
        /// can read ErrorCode and the order count. It returns null when parsing failed and returns
        /// a non-success header untouched. Exceptions during routing are logged and rethrown, so
        /// OnNewOrdersArrived counts the attempt as failed.
        /// </summary>
        static AmOrder TreatOrder(string serverResponse, IAirMenuOperationUI operationUI, AirMenuAPI airMenu,
            ref DateTime lastSyncDate)
        {
            AmOrder amOrder = GetAmOrder(serverResponse);

            if (amOrder == null)
            {
                AirMenuDebug("AIRMENU: GetAmOrder returned null");
                return null;
            }

            try
            {
                if (amOrder.Status != "SUCCESS")
                {
                    return amOrder;
                }

                foreach (Order order in amOrder.OrdersList)
                {
                    bool isDralanoOrder = order.DeliveryType == AirMenuMode.Dralano.ToString();

                    // With _lastSyncDate still at MinValue, the first order reports usage and
                    // stamps the current time. Later orders on the same day skip this block. Only
                    // one module is reported per day, chosen by the type of the first order seen
                    // that day.
                    if (lastSyncDate.Date < DateTime.Now.Date)
                    {
                        if (isDralanoOrder)
                        {
                            TorveVo.UpdateUsedModulesAsync(LicenseModules.AirMenuPlusPlus);
                        }
                        else
                        {
                            TorveVo.UpdateUsedModulesAsync(LicenseModules.AirMenu);
                        }

                        lastSyncDate = DateTime.Now;
                    }

                    // Dralano orders go straight to the UI when they are on-site and customer
                    // confirmation for on-site orders is off. Otherwise they enter the pending
                    // list with user interaction. The continue keeps them out of the confirmation
                    // logic below.
                    if (isDralanoOrder)
                    {
                        if (order.OnSiteOrder && !GlobalVars.GlobalAirMenuConfig.CustomerOrderOnDigitalMenuConfirmation)
                            operationUI.ProcessOrder(order);
                        else
                            OnNewOrderArrived(order, true);
                        continue;
                    }

                    // Confirmation mode applies only when the program is not PLUS. In that mode,
                    // orders that need a billing document are confirmed automatically right after
                    // being listed; every other order is handed to the UI directly.
                    if (GlobalVars.GlobalAirMenuConfig.Confirmation && SolroMex.XDProgram != XDProg.PLUS)
                    {
                        // The order must be registered first, because ConfirmationInternal looks
                        // it up in the pending list by id and does nothing when it is absent.
                        OnNewOrderArrived(order, true);

                        if (order.ExtraInfo.IssueBillingDocument)
                        {
                            OrderConfirmationWithoutUserInteraction(order, operationUI, airMenu);
                        }
                    }
                    else
                    {
                        operationUI.ProcessOrder(order);
                    }
                }
            }

            catch (Exception ee)
            {
                Log.Write(ee);
                throw;
            }

            return amOrder;
        }

        /// <summary>
        /// Runs the normal confirmation path with autoAccept true, using the notification service's
        /// client, and then records the acceptance in the delivery log.
        /// </summary>
        static void OrderConfirmationWithoutUserInteraction(Order order, IAirMenuOperationUI operationUI,
            AirMenuAPI airMenu)
        {
            ConfirmationInternal(order.Id, true, operationUI, airMenu);
            DeliveryExtenderManager.AcceptOrderUpdateLog(order);
        }

        /// <summary>
        /// Adds the order and plays the alert only when no order with the same extender id and
        /// order id is already pending. An order fetched again is therefore neither duplicated nor
        /// announced twice.
        /// </summary>
        static void OnNewOrderArrived(IDeliveryOrder order, bool withUserInteraction = true)
        {
            if (DeliveryExtenderManager.GetOrder(order.DeliveryExtenderId, order.Id) == null)
            {
                DeliveryExtenderManager.NewOrderArrived(order, withUserInteraction);
                PlayAlertInternal();
            }
        }

        /// <summary>
        /// Writes the title, the menu relation and an optional description. The item-mapping
        /// methods call it when an item cannot be created.
        /// </summary>
        public static void LogIMenuRelation(AmRelation item, string description = "")
        {
            Log.Write($"AIRMENU: {item.Title} - {item.MenuRelation}\n{description}");
        }

        /// <summary>
        /// Removes the order from the shared pending list; ConfirmationInternal calls it after a
        /// successful acceptance.
        /// </summary>
        public static void RemoveOrder(Order order)
        {
            DeliveryExtenderManager.RemoveOrder(order);
        }

        /// <summary>
        /// Runs the confirmation with this instance's UI and _airMenu client.
        /// </summary>
        public bool Confirmation(string orderId, bool autoAccept = false)
        {
            return ConfirmationInternal(orderId, autoAccept, _operationUI, _airMenu);
        }

        /// <summary>
        /// Returns false when the order is not in the pending list under the AirMenu extender id. A
        /// locally cancelled order, or one whose fresh server copy shows cancellations, produces a
        /// warning and returns false. The server's flags are then copied and the update is
        /// broadcast. Any other order is accepted through delivery, a reservation or the UI. For
        /// example, a non-AirMenu-type order that is neither on-site nor a reservation goes to
        /// delivery only when OpenInDelivery is set.
        /// </summary>
        static bool ConfirmationInternal(string orderId, bool autoAccept, IAirMenuOperationUI operationUI,
            AirMenuAPI airMenu)
        {
            bool wasAccepted = false;
            Order order = (Order)DeliveryExtenderManager.GetOrder("AirMenu", orderId);

            if (order == null)
            {
                return wasAccepted;
            }

            AmOrder amOrder = null;

            //Ter em conta se é cancelamento por parte do cliente
            if (!order.IsCanceled())
            {
                amOrder = GetOrder(order.OrderId, airMenu);
            }

            // The server is queried only for orders that are not already cancelled locally. When
            // that query returns null, only the local cancellation state decides.
            if (order.IsCanceled() || (amOrder != null && amOrder.HasCancelations()))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, order.DeliveryProviderName,
                    Localization.Language.Translate(43937, order.OrderCounter.ToString()));

                if (amOrder != null && amOrder.HasCancelations())
                {
                    // Takes the first order of the single-order response as the authoritative copy
                    // for flags and for the update notification.
                    order.activeFlags = amOrder.OrdersList[0].activeFlags;
                    DeliveryExtenderManager.OrderUpdated(amOrder.OrdersList[0]);
                }
            }

            else
            {
                // For AirMenu-type orders, only OpenInDelivery combined with a non-on-site order
                // reaches delivery. On-site orders of every type end up in the UI.
                if (order.DeliveryType == AirMenuMode.AirMenu.ToString())
                {
                    if (GlobalVars.GlobalAirMenuConfig.OpenInDelivery && !order.OnSiteOrder)
                    {
                        wasAccepted = SendToDelivery(order, autoAccept, operationUI);
                    }
                    else
                    {
                        wasAccepted = operationUI.ProcessOrder(order);
                    }
                }
                else
                {
                    if (order.OnSiteOrder)
                    {
                        wasAccepted = operationUI.ProcessOrder(order);
                    }
                    else if (order.IsTableReservation)
                    {
                        wasAccepted = SaveReservation(order);
                    }
                    else
                    {
                        if (GlobalVars.GlobalAirMenuConfig.OpenInDelivery)
                        {
                            wasAccepted = SendToDelivery(order, autoAccept, operationUI);
                        }
                        else
                        {
                            wasAccepted = operationUI.ProcessOrder(order);
                        }
                    }
                }


                // Only an accepted order has its server state set to Preparing, the confirmed
                // event raised and its pending entry removed. A refused order stays pending so it
                // can be confirmed again.
                if (wasAccepted)
                {
                    airMenu.UpdateOrderState(order, AirMenuAPI.OrderStatus.Preparing);
                    DeliveryExtenderManager.OnOrderConfirmed(new OrderConfirmedEventArgs(autoAccept));
                    RemoveOrder(order);
                }
            }

            return wasAccepted;
        }

        /// <summary>
        /// Builds a client from the stored config when none is given, so confirmation works before
        /// initialization has set _airMenu. The parsed result is null when the response cannot be
        /// parsed.
        /// </summary>
        private static AmOrder GetOrder(int orderId, AirMenuAPI airMenu)
        {
            if (airMenu == null)
            {
                airMenu = new AirMenuAPI(GlobalVars.GlobalAirMenuConfig.LoginData.username,
                    GlobalVars.GlobalAirMenuConfig.LoginData.password) {
                    EnterpriseId = GlobalVars.GlobalAirMenuConfig.EnterpriseId
                };
            }

            string apiResponse = airMenu.GetOrder(orderId);
            return GetAmOrder(apiResponse);
        }

        /// <summary>
        /// Books a one-hour table reservation for the order's date and time on a cloned database
        /// context. It returns true only when a table number was assigned and the reservation
        /// saved. When the order maps to a known or created customer, that customer is attached
        /// first.
        /// </summary>
        private static bool SaveReservation(Order order)
        {
            DbUniversal dataContext = Db.CurrentDatabase.Clone();
            ReservationProvider provider = new ReservationProvider(dataContext);
            List<ReservationBE> listReservationBe = provider.GetAll(order.ExtraInfo.DeliveryDate.Date);

            // Start and end keep only the order's hour and minute, placed on a fixed date. The
            // one-hour window is compared with each existing reservation's StartHour and EndHour
            // for that day.
            DateTime start = new DateTime(1990, 1, 1, order.ExtraInfo.DeliveryDate.Hour,
                order.ExtraInfo.DeliveryDate.Minute, 0);

            DateTime end = start.AddHours(1);

            ReservationBE reservationBe = new ReservationBE(order.ExtraInfo.DeliveryDate.Date, start, end, 0, 0,
                order.ExtraInfo.PersonCount, order.ExtraInfo.Obs);

            // With no reservations that day, or none overlapping the window, table 1 is taken
            // without further checks.
            if (listReservationBe == null || listReservationBe.Count == 0 ||
                !listReservationBe.Any(x => DateUtils.DatesOverlap(start, end, x.StartHour, x.EndHour)))
            {
                reservationBe.TableNumber = 1;
            }
            else
            {
                // Narrows the list to overlapping reservations, so only those can block a table
                // number.
                listReservationBe =
                    listReservationBe.Where(x => DateUtils.DatesOverlap(start, end, x.StartHour, x.EndHour))
                        .ToList(); //Reservas que se sobrepõe na hora do airmenu
                // The occupied flag is reset after each blocked table so the next candidate starts
                // unmarked.
                bool ocupada = false;

                // Tries tables 1 to 9 in order and picks the first that no overlapping reservation
                // uses. For example, overlaps on tables 1 and 3 give table 2. When all nine are
                // taken, no number is assigned here.
                for (int i = 1; i < 10; i++)
                {
                    foreach (ReservationBE item in listReservationBe)
                    {
                        if (item.TableNumber == i)
                        {
                            ocupada = true;
                            break;
                        }
                    }

                    if (ocupada)
                    {
                        ocupada = false;
                        continue;
                    }

                    reservationBe.TableNumber = i;
                    break;
                }
            }

            // A reservation whose table number is still 0 is never saved, which makes the method
            // return false and leaves the order pending.
            if (reservationBe.TableNumber != 0)
            {
                Entity currentCustomer = ExtractEntity(dataContext, order, out EntityAddress currentEntityAddress);

                if (currentCustomer != null)
                {
                    reservationBe.Customer = currentCustomer.Id;
                }

                provider.Save(reservationBe, true);
            }


            return (reservationBe.TableNumber != 0);
        }

        /// <summary>
        /// Writes a delivery order in one transaction: customer, document lines, delivery status
        /// and delivery items. The board number is Terminal × GlobalDeliveryBoard + the next
        /// deliverystatus id; for example terminal 2, board 1000 and id 57 give 2057. Failures
        /// before the commit roll back, warn and return false. After the commit, notification and
        /// billing errors are only logged and the method still returns true.
        /// </summary>
        private static bool SendToDelivery(Order order, bool autoAccept, IAirMenuOperationUI operationUI)
        {
            DbUniversal dataContext = Db.CurrentDatabase.Clone();
            EntityAddress currentEntityAddress;
            DeliveryStatusBE deliveryStatus;

            try
            {
                DeliveryManagerContext deliveryManagerContext = new DeliveryManagerContext(dataContext);
                SalesDocumentProvider sdp = new SalesDocumentProvider(dataContext);
                dataContext.StartTransaction();
                // Falls back to the first employee in the global list when the logged-in employee
                // number is not found.
                var currentEmployee = GlobalVars.GlobalListEmployee.Find(x =>
                    x.Id == GlobalVars.GlobalEmployeeNumber);
                if (currentEmployee == null)
                    currentEmployee = GlobalVars.GlobalListEmployee[0];

                var deliveryProvider = new DeliveryProvider(dataContext);
                var deliveryNumber = deliveryProvider.GetDeliveryNumber();
                var nextDeliveryStatusId = DbUtil.GetNextAutoIncrementId(dataContext, "deliverystatus");
                var boardNumber = IniFile.Terminal * GlobalVars.GlobalDeliveryBoard + nextDeliveryStatusId;
                Entity currentCustomer = ExtractEntity(dataContext, order, out currentEntityAddress);
                List<DocumentBodyBE> currentList = new List<DocumentBodyBE>();

                // Every top-level relation starts at sort level 1 with sort key 0 and writes its
                // lines into currentList for this board number.
                foreach (AmRelation item in order.Table.AmFamilyList)
                {
                    ProcessIMenuRelation(deliveryManagerContext, item, currentList, boardNumber, 1, 0);
                }

                // GetDeliveryStatus throws when no payment type can be resolved. That exception
                // rolls back the whole transaction.
                deliveryStatus = GetDeliveryStatus(order, currentList, currentCustomer, currentEntityAddress,
                    currentEmployee, boardNumber, deliveryNumber, out PaymentTypeBE paymentTypeBe);

                List<DeliveryItemBE> deliveryItems = new DeliveryItemManager().GetDeliveryItems(currentList,
                    deliveryNumber, nextDeliveryStatusId);

                deliveryProvider.Insert(deliveryStatus);

                DeliveryItemProvider deliveryItemProvider = new DeliveryItemProvider(dataContext);
                foreach (DeliveryItemBE deliveryItem in deliveryItems)
                {
                    deliveryItemProvider.Insert(deliveryItem);
                }

                foreach (DocumentBodyBE documentBody in currentList)
                {
                    // With online stock enabled, known items raise a stock check. A
                    // LowStockException is ignored so low stock never blocks the order, while any
                    // other exception aborts and rolls back.
                    if (GlobalVars.GlobalXConfigBE.OnlineStock)
                    {
                        try
                        {
                            if (GlobalVars.GlobalDictionaryItems != null &&
                                GlobalVars.GlobalDictionaryItems.ContainsKey(documentBody.ItemKeyId))
                            {
                                DeliveryExtenderManager.OnVerifyStock(new VerifyStockEventArgs(
                                    GlobalVars.GlobalDictionaryItems[documentBody.ItemKeyId], documentBody));
                            }
                        }
                        catch (LowStockException)
                        {
                        }
                    }

                    // Document lines go into a temporary body table whose name ends with this
                    // terminal's number.
                    sdp.DocumentBodyInsert(documentBody, "TmpDocumentsBodys" + RalnoRa.Utils.IniFile.Terminal);
                }

                dataContext.CommitTransaction();
                try
                {
                    DataOperationsManager.OnCreate(deliveryStatus);
                    DeliveryExtenderManager.OnOrderSubmissionRequest(new OrderSubmissionRequesEventArgs(boardNumber,
                        GlobalVars.GlobalEmployeeNumber, deliveryStatus, autoAccept));
                    // The board number and employee are written back to the order before the
                    // callback, which finds the delivery status again by board number.
                    order.Table.Number = boardNumber;
                    order.EmployeeId = GlobalVars.GlobalEmployeeNumber.ToString();
                    SendToDeliveryCallback(deliveryProvider, order, currentCustomer, paymentTypeBe, operationUI);
                }
                catch (Exception callbackError)
                {
                    Log.Write(callbackError);
                }
                return true;
            }
            catch (Exception ee)
            {
                dataContext.RollbackTransaction();
                Log.Write(ee);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, order.DeliveryProviderName,
                    Localization.Language.Translate(43937, order.OrderCounter.ToString()) + "\n" + ee.Message);
                return false;
            }
        }

        /// <summary>
        /// Resolves the customer for an order. Orders without VAT and address, or without
        /// ExtraInfo, use the standard customer with key "0". Otherwise an existing customer is
        /// matched or a new one is saved. The address output is the matching stored address, the
        /// order's address, or one built from the customer. The resolved key is written back to
        /// ExtraInfo.
        /// </summary>
        private static Entity ExtractEntity(DbUniversal dataContext, Order order,
            out EntityAddress currentEntityAddress)
        {
            currentEntityAddress = null;
            Entity currentCustomer = null;

            if (order.ExtraInfo != null &&
                (!string.IsNullOrEmpty(order.ExtraInfo.Vat) || !string.IsNullOrEmpty(order.ExtraInfo.Address)))
            {
                currentCustomer = order.GetEntity();
                Entity matchingEntity = GetMatchingEntity(currentCustomer);
                EntityProvider provider = new EntityProvider(dataContext);

                // A new customer gets the next free id. Its contact email falls back to the
                // order's user name when the order supplied none.
                if (matchingEntity == null)
                {
                    currentCustomer.KeyId = provider.GetNextFreeCustomerId();
                    currentCustomer.ContactEmail = !string.IsNullOrEmpty(currentCustomer.ContactEmail)
                        ? currentCustomer.ContactEmail
                        : order.UserName;
                    DataOperationsManager.Save(provider, currentCustomer, true);
                    currentEntityAddress = new EntityAddress(currentCustomer);
                }
                else
                {
                    // For an existing customer, the order's user id becomes the customer card. The
                    // order address is compared with every stored address through Equals.
                    currentCustomer = matchingEntity;
                    EntityAddress orderAddress = order.GetAddress();
                    orderAddress.EntityKeyId = currentCustomer.KeyId;
                    currentCustomer.CustomerCard = order.UserId;
                    EntityAddress entityAddress =
                        currentCustomer.AllAddressList.Find(x => x.Equals(orderAddress));

                    // Saved here so the customer card update is stored even when the address
                    // already exists and no second save follows.
                    DataOperationsManager.Save(provider, currentCustomer, false);

                    if (entityAddress != null)
                    {
                        currentEntityAddress = entityAddress;
                    }
                    else
                    {
                        currentEntityAddress = orderAddress;

                        //Bug 25012 - Criação de um endereço no Address e AddressLine2 caso tenham esses dados vazios
                        if (string.IsNullOrEmpty(currentCustomer.Address) &&
                            string.IsNullOrEmpty(currentCustomer.AddressLine2))
                        {
                            currentCustomer.SetAddress(currentEntityAddress);
                            currentEntityAddress = new EntityAddress(currentCustomer);
                        }
                        else
                        {
                            DataOperationsManager.Save(new EntityAddressProvider(dataContext), currentEntityAddress, true);
                            currentCustomer.AddressList.Add(currentEntityAddress);
                        }

                        DataOperationsManager.Save(provider, currentCustomer, false);
                    }
                }

                order.ExtraInfo.KeyId = currentCustomer.KeyId;
            }
            else //Standard Customer
            {
                currentCustomer = GlobalVars.GlobalListEntity.Find(c => c.KeyId.Equals("0"));
                currentEntityAddress = new EntityAddress(currentCustomer);
            }

            return currentCustomer;
        }

        /// <summary>
        /// Tries VAT, then contact phone, then contact email against the global entity list and
        /// returns a Clone() of the first hit. A criterion is skipped when the order's value is
        /// blank, so two blank values never count as a match.
        /// </summary>
        static Entity GetMatchingEntity(Entity orderEntity)
        {
            return GlobalVars.GlobalListEntity.Find(
                x =>
                    !String.IsNullOrWhiteSpace(orderEntity.Vat) && String.Equals(x.Vat, orderEntity.Vat))?.Clone() ??
                   GlobalVars.GlobalListEntity.Find(
                       x => !String.IsNullOrWhiteSpace(orderEntity.ContactPhone) &&
                            x.ContactPhone == orderEntity.ContactPhone)?.Clone() ??
                   GlobalVars.GlobalListEntity.Find(
                       x => !String.IsNullOrWhiteSpace(orderEntity.ContactEmail) &&
                            x.ContactEmail == orderEntity.ContactEmail)?.Clone();
        }

        /// <summary>
        /// Builds the delivery status row. Customer fields are filled when a customer exists, with
        /// the order's mobile phone preferred over the customer's. Totals, discounts and the paid
        /// amount come from the document lines. The payment type is resolved by description or by
        /// mechanism. Change is computed from ExtraInfo.Payment. The status codes depend on whether
        /// the table name equals the Delivery enterprise type.
        /// </summary>
        static DeliveryStatusBE GetDeliveryStatus(Order order, List<DocumentBodyBE> documentsBodysList,
            Entity customer, EntityAddress address, UserBE employee, int tableNumber, int deliveryOrder,
            out PaymentTypeBE paymentTypeBE)
        {
            DeliveryStatusBE deliveryStatusBE =
                new DeliveryStatusBE(order.DeliveryExtenderId, order.DeliveryProviderName)
                {
                    TerminalId = IniFile.Terminal,
                    BoardNumber = tableNumber,
                    DocOrderNumber = deliveryOrder,
                    PlatformExtraInfo = order.ExtraInfo.AM_PROVIDER_ORDER_ID
                };

            if (customer != null)
            {
                deliveryStatusBE.CustomerKeyId = customer.KeyId;
                deliveryStatusBE.IsCustomerVat = 1;
                deliveryStatusBE.CustomerName = customer.Name;
                deliveryStatusBE.CustomerObs = customer.Obs;
                deliveryStatusBE.PaymentObs = order.ExtraInfo.Obs ?? String.Empty;
                deliveryStatusBE.CustomerAddressId = address.Id;
                deliveryStatusBE.CustomerAddress = address.ToString();
                deliveryStatusBE.CustomerVat = customer.Vat;

                if (!string.IsNullOrWhiteSpace(order?.ExtraInfo?.MobilePhone1))
                    deliveryStatusBE.CustomerPhone = order.ExtraInfo.MobilePhone1;
                else if (!string.IsNullOrWhiteSpace(customer.MobilePhone1))
                    deliveryStatusBE.CustomerPhone = customer.MobilePhone1;
                else
                    deliveryStatusBE.CustomerPhone = string.Empty;
            }

            // A blank payment method gives null at once. Otherwise it picks the first payment type
            // whose description starts with the method, case-insensitively, and then the first
            // whose description contains it.
            PaymentTypeBE paymentType = string.IsNullOrWhiteSpace(order.PaymentMethod) ? null :
                GlobalVars.GlobalListPaymentType.FirstOrDefault(
                        x => x.Description.StartsWith(order.PaymentMethod, StringComparison.CurrentCultureIgnoreCase)) ??
                GlobalVars.GlobalListPaymentType.FirstOrDefault(x =>
                    StringUtils.Contains(x.Description, order.PaymentMethod, StringComparison.CurrentCultureIgnoreCase));

            // Fallbacks when nothing matched: "mb" maps to the MB mechanism and "money" to NU.
            // Anything else, including a blank method, maps to OU.
            if (paymentType == null)
            {
                if (!string.IsNullOrWhiteSpace(order.PaymentMethod) &&
                    order.PaymentMethod.Equals("mb", StringComparison.InvariantCultureIgnoreCase))
                {
                    paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x =>
                        x.PaymentMechanism == PaymentMechanism.MB.ToString());
                }
                else if (!string.IsNullOrWhiteSpace(order.PaymentMethod) &&
                         order.PaymentMethod.Equals("money", StringComparison.InvariantCultureIgnoreCase))
                {
                    paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x =>
                        x.PaymentMechanism == PaymentMechanism.NU.ToString());
                }
                else
                    paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x =>
                        x.PaymentMechanism == PaymentMechanism.OU.ToString());
            }

            if (paymentType == null)
            {
                throw new ArgumentException($@"Payment Type ""{order.PaymentMethod}"" was no found on the database.");
            }

            deliveryStatusBE.SubtotalValue = documentsBodysList.Sum(x => x.TotalHoldingTaxes);
            deliveryStatusBE.DiscountValue = documentsBodysList.Sum(x => x.TotalDiscounts);
            deliveryStatusBE.AnnulmentValue = 0;
            deliveryStatusBE.TotalValue = documentsBodysList.Sum(x => x.TotalAmount);
            deliveryStatusBE.PaymentTypeId = paymentType.Id.ToString();
            deliveryStatusBE.PaymentTypeValue = deliveryStatusBE.TotalValue.ToString();
            deliveryStatusBE.ExchangeValue = 0;
            deliveryStatusBE.RepiqueValue = 0;

            // decimal.TryParse uses the current culture. For example, a total of 12.50 and a
            // payment of "20" give change 7.50 and a payment value of "20". A payment of "10"
            // gives -2.50, which the next check sets to 0.
            if (decimal.TryParse(order.ExtraInfo.Payment, out decimal repique))
            {
                deliveryStatusBE.ExchangeValue = repique - deliveryStatusBE.TotalValue;
                deliveryStatusBE.PaymentTypeValue = repique.ToString();
            }

            if (deliveryStatusBE.ExchangeValue < 0)
            {
                deliveryStatusBE.ExchangeValue = 0;
            }

            deliveryStatusBE.EmployeeId = employee.Id;
            deliveryStatusBE.EmployeeName = employee.Name;

            // A table named after the Delivery enterprise type gives status 1 and IsDelivery 1.
            // Any other name gives status 7 and IsDelivery 0.
            deliveryStatusBE.DeliveryStatus = order.Table.Name.Equals(AirMenuAPI.DralanoEnterpriseType.Delivery.ToString())
                ? 1
                : 7;

            deliveryStatusBE.IsDelivery =
                (order.Table.Name == AirMenuAPI.DralanoEnterpriseType.Delivery.ToString()) ? 1 : 0;

            // A delivery date set in ExtraInfo becomes the order date. SessionDate always keeps
            // the original order date.
            if (order.ExtraInfo != null && order.ExtraInfo.DeliveryDate != DateTime.MinValue)
            {
                deliveryStatusBE.OrderDate = order.ExtraInfo.DeliveryDate;
            }
            else
            {
                deliveryStatusBE.OrderDate = order.OrderDate;
            }

            deliveryStatusBE.SessionDate = order.OrderDate;
            deliveryStatusBE.DeliveryTime = 0;
            deliveryStatusBE.ExternalOrderDisplayId = order.OrderCounter.ToString();
            deliveryStatusBE.ExternalOrderCorrelationId = order.Id;
            paymentTypeBE = paymentType;
            return deliveryStatusBE;
        }

        /// <summary>
        /// Marks the pending order as Delivered on the server. Any exception, including a missing
        /// order or a null client, is logged and reported as false.
        /// </summary>
        public bool Dispatch(string orderId)
        {
            try
            {
                Order order = (Order)DeliveryExtenderManager.GetOrder("AirMenu", orderId);
                _airMenu.UpdateOrderState(order, AirMenuAPI.OrderStatus.Delivered);
                return true;
            }
            catch (Exception ee)
            {
                Log.Write(ee);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as Dispatch, setting the Customer state.
        /// </summary>
        public bool DeliveryConfirmed(string orderId)
        {
            try
            {
                Order order = (Order)DeliveryExtenderManager.GetOrder("AirMenu", orderId);
                _airMenu.UpdateOrderState(order, AirMenuAPI.OrderStatus.Customer);
                return true;
            }
            catch (Exception ee)
            {
                Log.Write(ee);
                return false;
            }
        }

        /// <summary>
        /// Has no body; new orders arrive through the notification service callback.
        /// </summary>
        public void GetNewOrders()
        {
        }

        /// <summary>
        /// Same pattern as Dispatch, setting the Ready state.
        /// </summary>
        public bool ReadyToDeliver(string orderId)
        {
            try
            {
                Order order = (Order)DeliveryExtenderManager.GetOrder("AirMenu", orderId);
                _airMenu.UpdateOrderState(order, AirMenuAPI.OrderStatus.Ready);
                return true;
            }
            catch (Exception ee)
            {
                Log.Write(ee);
                return false;
            }
        }

        /// <summary>
        /// Sends the Cancel state for the pending order and returns false on any logged exception.
        /// </summary>
        public bool RequestCancellation(string orderId, Reason reason)
        {
            try
            {
                Order order = (Order)DeliveryExtenderManager.GetOrder("AirMenu", orderId);
                _airMenu.UpdateOrderState(order, AirMenuAPI.OrderStatus.Cancel);
                return true;
            }
            catch (Exception ee)
            {
                Log.Write(ee);
                return false;
            }
        }

        /// <summary>
        /// The order id does not affect the choice; only the OpenInDelivery setting selects the
        /// delivery UI or the table.
        /// </summary>
        public DeliveryOrderRedirect RedirectTo(string orderId)
        {
            if (!GlobalVars.GlobalAirMenuConfig.OpenInDelivery)
            {
                return DeliveryOrderRedirect.Table;
            }

            return DeliveryOrderRedirect.DeliveryUI;
        }

        /// <summary>
        /// Returns an empty string for anything that is not an AirMenu Order, or when serialization
        /// fails. TypeNameHandling.Auto writes type names where a runtime type differs from the
        /// declared one, so such objects can be rebuilt on reading.
        /// </summary>
        public string GetOrderJSon(IDeliveryOrder order)
        {
            try
            {
                Order airMenuOrder = order as Order;

                if (airMenuOrder == null)
                {
                    return String.Empty;
                }

                return JsonConvert.SerializeObject(airMenuOrder, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });
            }
            catch (Exception ee)
            {
                Log.Write(ee);
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same TypeNameHandling setting as GetOrderJSon so the written type names are
        /// read back. On any failure it logs and returns null.
        /// </summary>
        public IDeliveryOrder GetOrderFromJSon(string jsonOrder)
        {
            try
            {
                return JsonConvert.DeserializeObject<Order>(jsonOrder, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });
            }
            catch (Exception ee)
            {
                Log.Write(ee);
                return null;
            }
        }

        /// <summary>
        /// Dispatches on the exact runtime type, so only AmMenu, AmItem, AmFamily and
        /// AmComplementItem are handled and any other relation is ignored. menuSortLevel and
        /// lastItemSortKey are passed by value, so a change made in a callee reaches only that
        /// callee's descendants.
        /// </summary>
        public static void ProcessIMenuRelation(DeliveryManagerContext context, AmRelation item,
            List<DocumentBodyBE> currentList, int destinationTable, int menuSortLevel, int lastItemSortKey)
        {
            if (item.GetType() == typeof(AmMenu))
            {
                ProcessAmMenu(context, item as AmMenu, currentList, destinationTable, menuSortLevel,
                    lastItemSortKey);
                return;
            }

            if (item.GetType() == typeof(AmItem))
            {
                ProcessAmItem(context, item as AmItem, currentList, destinationTable, menuSortLevel,
                    lastItemSortKey);
                return;
            }

            if (item.GetType() == typeof(AmFamily))
            {
                ProcessAmFamily(context, item as AmFamily, currentList, destinationTable, menuSortLevel,
                    lastItemSortKey);
                return;
            }

            if (item.GetType() == typeof(AmComplementItem))
            {
                ProcessAmComplementItem(context, item as AmComplementItem, currentList, destinationTable,
                    menuSortLevel, lastItemSortKey);
            }
        }

        /// <summary>
        /// Creates a header line for the menu with a new sort key and a unique sort level, then
        /// maps the children into a local list under that level and key. Only when CalculateMenu
        /// succeeds are the header and children appended to currentList. A failure drops the whole
        /// menu with a log entry, and a failed item creation skips the menu and all its children.
        /// </summary>
        private static void ProcessAmMenu(DeliveryManagerContext context, AmMenu item, List<DocumentBodyBE> currentList,
            int destinationTable, int menuSortLevel, int lastItemSortKey)
        {
            ItemBE itemBE = CreateOrUpdateItem(context, item.Plu, item.Title, ItemType.Menu, item.Price,
                item.Tax);

            if (itemBE == null)
            {
                LogIMenuRelation(item);
                return;
            }

            DocumentBodyBE documentBody = context.DocumentBodyBOField.GetDocumentBody(destinationTable, itemBE,
                item.Count, item.Price, GlobalVars.GlobalEmployeeNumber);

            documentBody.SortKey = StringUtils.GetUniqueId(false);
            documentBody.SortLevel = context.SaleZoneAreaObjectProviderField.EnsureUniqueSortLevelInTempTables();
            menuSortLevel = documentBody.SortLevel;
            lastItemSortKey = documentBody.SortKey;
            List<DocumentBodyBE> localDocumentBodysList = new List<DocumentBodyBE>();
            localDocumentBodysList.Add(documentBody);

            foreach (AmRelation amRelation in item.Childs)
            {
                ProcessIMenuRelation(context, amRelation, localDocumentBodysList, destinationTable, menuSortLevel,
                    lastItemSortKey);
            }

            try
            {
                CalculateMenu(context, localDocumentBodysList);
                currentList.AddRange(localDocumentBodysList);
            }
            catch (Exception ee)
            {
                Log.Write("AIRMENU: Erro menu " + documentBody.ItemKeyId + " - " + documentBody.ItemDescription);
                Log.Write(ee);
            }
        }

        /// <summary>
        /// An item with PLU "9019" is created as a shipment cost. Its line gets a new sort key and
        /// the incoming sort level. Children are mapped even when the item itself could not be
        /// created, and they then inherit the incoming sort key.
        /// </summary>
        private static void ProcessAmItem(DeliveryManagerContext context, AmItem item, List<DocumentBodyBE> currentList,
            int destinationTable, int menuSortLevel, int lastItemSortKey)
        {
            ItemType itemType = ItemType.Normal;

            if (!string.IsNullOrWhiteSpace(item.Plu) && item.Plu.Equals("9019"))
                itemType = ItemType.ShipmentCosts;

            ItemBE itemBE = CreateOrUpdateItem(context, item.Plu, item.Title, itemType, item.Price,
                item.Tax);

            if (itemBE == null)
            {
                LogIMenuRelation(item);
            }
            else
            {
                DocumentBodyBE documentBody = context.DocumentBodyBOField.GetDocumentBody(destinationTable, itemBE,
                    item.Count, item.Price, GlobalVars.GlobalEmployeeNumber);
                documentBody.AmAuxPriceHolder = item.AuxPrice;
                documentBody.SortKey = StringUtils.GetUniqueId(false);
                documentBody.SortLevel = menuSortLevel;
                lastItemSortKey = documentBody.SortKey;

                // OriginalRetailPrice is set for non-shipment lines whenever menuSortLevel is
                // positive. Because the callers shown start at level 1, this holds for every such
                // line.
                if (documentBody.ItemType != (int) ItemType.ShipmentCosts && menuSortLevel > 0)
                {
                    documentBody.OriginalRetailPrice = item.Price;
                }

                currentList.Add(documentBody);
            }

            if (item.Childs != null)
            {
                foreach (AmRelation amRelation in item.Childs)
                {
                    ProcessIMenuRelation(context, amRelation, currentList, destinationTable, menuSortLevel,
                        lastItemSortKey);
                }
            }
        }

        /// <summary>
        /// Produces no line of its own. It only updates the static LastItemGroup, so the items
        /// under this family that get created join its group, and then maps the children.
        /// </summary>
        private static void ProcessAmFamily(DeliveryManagerContext context, AmFamily item,
            List<DocumentBodyBE> currentList, int destinationTable, int menuSortLevel, int lastItemSortKey)
        {
            LastItemGroup = CreateOrIgnoreItemGroup(context, item); //Guardamos a última família em uso.

            if (item.Childs != null)
            {
                foreach (AmRelation amRelation in item.Childs)
                {
                    ProcessIMenuRelation(context, amRelation, currentList, destinationTable, menuSortLevel,
                        lastItemSortKey);
                }
            }
        }

        /// <summary>
        /// A complement reuses the sort key of the preceding item and the current sort level, which
        /// keeps it together with that item. A complement that cannot be created is logged and
        /// skipped.
        /// </summary>
        private static void ProcessAmComplementItem(DeliveryManagerContext context, AmComplementItem item,
            List<DocumentBodyBE> currentList, int destinationTable, int menuSortLevel, int lastItemSortKey)
        {
            ItemBE itemBE = CreateOrUpdateItem(context, item.Plu, item.Title, ItemType.Complement, item.Price,
                item.Tax);

            if (itemBE == null)
            {
                LogIMenuRelation(item);
                return;
            }

            DocumentBodyBE documentBody = context.DocumentBodyBOField.GetDocumentBody(destinationTable, itemBE,
                item.Count, item.Price, GlobalVars.GlobalEmployeeNumber);

            documentBody.SortKey = lastItemSortKey;
            documentBody.SortLevel = menuSortLevel;
            currentList.Add(documentBody);
        }

        /// <summary>
        /// Finds the item by PLU in the item dictionary, or else by parsing the PLU as a Guid. A
        /// missing item is created and saved. An existing item is updated only outside Dralano
        /// mode, according to the UsePriceItem and CreateItem settings. Any exception, such as a
        /// null PLU in the dictionary lookup, is logged and returns null, and callers then skip the
        /// line.
        /// </summary>
        private static ItemBE CreateOrUpdateItem(DeliveryManagerContext context, string plu, string title,
            ItemType itemType, decimal price, decimal tax = -1)
        {
            try
            {
                ItemBE itemBE = null;

                if (GlobalVars.GlobalDictionaryItems.ContainsKey(plu))
                {
                    itemBE = GlobalVars.GlobalDictionaryItems[plu];
                }
                else
                {
                    Guid itemGuid;

                    if (Guid.TryParse(plu, out itemGuid))
                    {
                        itemBE = GlobalVars.GlobalListItemBE.Find(x => x.Guid.Equals(itemGuid));
                    }
                }

                // Negative prices are stored as 0.
                price = price < 0 ? 0 : price;
                int decPlaces = GlobalVars.GlobalActualCurrency.DecimalItemPlaces;

                if (itemBE == null)
                {
                    itemBE = new ItemBE
                    {
                        KeyId = plu,
                        Description = title,
                        ShortName1 = title,
                        ItemType = (int) itemType
                    };

                    // Complements and shipment costs are created without tax codes or prices. For
                    // other items, a given tax rate is looked up by value, and a rate with no
                    // matching code leaves Tax1 unset. Without a rate, the configured default tax
                    // is used.
                    if (itemBE.ItemType != (int) ItemType.Complement && itemBE.ItemType != (int) ItemType.ShipmentCosts)
                    {
                        TaxCodeProvider taxCodeProvider = context.TaxCodeProviderField;

                        if (tax > -1)
                        {
                            var taxInfo = taxCodeProvider.GetTaxByValue(tax, GlobalVars.GlobalXConfigBE.RegionId);
                            if (taxInfo != null)
                            {
                                itemBE.Tax1 = taxCodeProvider.GetTaxCodeId(taxInfo.Id);
                            }
                        }
                        else
                        {
                            itemBE.Tax1 = GlobalVars.GlobalAirMenuConfig.DefaultTax;
                        }

                        itemBE.AlternativeTaxId = GlobalVars.GlobalAirMenuConfig.AlternativeTaxId;

                        decimal taxValue =
                            taxCodeProvider.GetPrimaryTaxValue(itemBE.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                        // Turns a percentage into a divisor. For example, 23 gives 1.23, so a
                        // price of 12.30 yields a net price of 10.00 at two decimal places; a rate
                        // of 0 gives 1.
                        taxValue = taxValue > 0 ? (taxValue / 100m) + 1m : 1m;
                        itemBE.AlternativeTaxId = GlobalVars.GlobalAirMenuConfig.AlternativeTaxId;
                        itemBE.RetailPrice1 = price;
                        itemBE.RetailPrice2 = price;
                        itemBE.RetailPrice3 = price;
                        itemBE.RetailPrice4 = price;
                        itemBE.RetailPrice5 = price;
                        itemBE.NetPrice1 = Math.Round(itemBE.RetailPrice1 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                        itemBE.NetPrice2 = Math.Round(itemBE.RetailPrice2 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                        itemBE.NetPrice3 = Math.Round(itemBE.RetailPrice3 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                        itemBE.NetPrice4 = Math.Round(itemBE.RetailPrice4 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                        itemBE.NetPrice5 = Math.Round(itemBE.RetailPrice5 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                    }

                    // Every created item is grouped on orders and asks for its price.
                    itemBE.GroupOnOrders = true;
                    itemBE.AskingPrice = true;

                    // A new item goes into the last family's group, or into the first group in the
                    // global list when no family has been seen or the last one was reserved.
                    if (LastItemGroup == null)
                    {
                        itemBE.GroupId = GlobalVars.GlobalListItemGroups[0].Id;
                    }
                    else
                    {
                        itemBE.GroupId = LastItemGroup.Id;
                    }

                    DataOperationsManager.Save(context.ItemProviderField, itemBE, true);
                }
                else
                {
                    if (!GlobalVars.GlobalAirMenuConfig.IsDralano) //Versão do AIRMENU
                    {
                        bool itemChanged = false;
                        // Prices are recalculated with the item's existing Tax1 rather than the
                        // tax sent in the order.
                        if (GlobalVars.GlobalAirMenuConfig.UsePriceItem)
                        {
                            decimal taxValue =
                                context.TaxCodeProviderField.GetPrimaryTaxValue(itemBE.Tax1,
                                    GlobalVars.GlobalXConfigBE.RegionId);
                            taxValue = taxValue > 0 ? (taxValue / 100m) + 1 : 1;
                            itemBE.RetailPrice1 = price;
                            itemBE.RetailPrice2 = price;
                            itemBE.RetailPrice3 = price;
                            itemBE.RetailPrice4 = price;
                            itemBE.RetailPrice5 = price;
                            itemBE.NetPrice1 = Math.Round(itemBE.RetailPrice1 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                            itemBE.NetPrice2 = Math.Round(itemBE.RetailPrice2 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                            itemBE.NetPrice3 = Math.Round(itemBE.RetailPrice3 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                            itemBE.NetPrice4 = Math.Round(itemBE.RetailPrice4 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                            itemBE.NetPrice5 = Math.Round(itemBE.RetailPrice5 / taxValue, decPlaces, MidpointRounding.AwayFromZero);
                            itemChanged = true;
                        }

                        // CreateItem overwrites the description and short name with the order's
                        // title. The group is moved to LastItemGroup only when one is set.
                        if (GlobalVars.GlobalAirMenuConfig.CreateItem)
                        {
                            itemBE.Description = title;
                            itemBE.ShortName1 = title;
                            if (LastItemGroup != null)
                            {
                                itemBE.GroupId = LastItemGroup.Id;
                            }

                            itemChanged = true;
                        }

                        if (itemChanged)
                            DataOperationsManager.Save(context.ItemProviderField, itemBE, false);
                    }
                }

                return itemBE;
            }
            catch (Exception ee)
            {
                Log.Write(ee);
                return null;
            }
        }

        /// <summary>
        /// Reserved titles produce no group. Titles longer than 30 characters are cut to 30 on the
        /// family object itself. An existing group whose description starts with the title,
        /// ignoring case, is reused; for example "Drinks" matches "Drinks &amp; Juices".
        /// </summary>
        private static ItemGroupBE CreateOrIgnoreItemGroup(DeliveryManagerContext context, AmFamily family)
        {
            if (AirMenuAPI.DralanoConstants.ReservedTitles.Contains(family.Title))
            {
                return null;
            }

            if (!string.IsNullOrEmpty(family.Title) && family.Title.Length > 30)
            {
                family.Title = family.Title.Substring(0, 30);
            }

            ItemGroupBE itemGroup =
                GlobalVars.GlobalListItemGroups.Find(ig => ig.Description.StartsWith(family.Title,
                    StringComparison.InvariantCultureIgnoreCase));

            if (itemGroup == null)
            {
                // The new group gets the provider's next suggested id and is visible on all four
                // channels. A failed save is only logged, and the unsaved group is still returned
                // and used as LastItemGroup.
                ItemGroupProvider provider = context.ItemGroupProviderField;
                //id tem que ser calculado
                itemGroup = new ItemGroupBE
                {
                    Id = provider.GetNextSugestedId(),
                    Description = family.Title,
                    VisibleOnFAMIX = true,
                    VisibleOnMobile = true,
                    VisibleOnAUTOPLU = true,
                    VisibleOnDELIVERY = true
                };

                if (itemGroup.Description != null && itemGroup.Description.Length > 30)
                {
                    itemGroup.Description = itemGroup.Description.Substring(0, 30);
                }

                if (!DataOperationsManager.Save(provider, itemGroup, true))
                {
                    Log.Write(String.Format("AIRMENU: Erro ao efetuar a gravação da família {0}-{1}", itemGroup.Id,
                        itemGroup.Description));
                }
            }

            return itemGroup;
        }

        /// <summary>
        /// The first line is the menu header. The children's totals per unit of menu quantity are
        /// subtracted from its retail price, so the menu total stays equal to the menu price. For
        /// example, a price of 10.00, quantity 2 and child totals of 6.00 leave 7.00. A zero
        /// quantity throws, which ProcessAmMenu catches.
        /// </summary>
        public static void CalculateMenu(DeliveryManagerContext context, List<DocumentBodyBE> menuList)
        {
            //Recalculo do PrecoVenda
            menuList[0].RetailPrice -= Math.Round(
                menuList.Skip(1).Sum(x => x.Total) / menuList[0].Quantity,
                GlobalVars.GlobalActualCurrency.DecimalItemPlaces,
                MidpointRounding.AwayFromZero);

            context.DocumentBodyBOField.CalculateBody(menuList[0], true);
            context.DocumentBodyBOField.ProcessMenuDocumentBodys(menuList);
        }

        /// <summary>
        /// Returns null for orders that are not on-site. Otherwise it maps the order tree onto the
        /// order's table number, using a fresh context per top-level relation, and reports each
        /// line's item key and quantity. The mapping can create items and groups as a side effect.
        /// </summary>
        public OnlineOrderConfirmationInfo GetAsConfirmationInfo(IDeliveryOrder deliveryOrder)
        {
            var order = (Order)deliveryOrder;
            if (!order.OnSiteOrder)
                return null;

            var documentBodyBEs = new List<DocumentBodyBE>();
            foreach (AmRelation item in order.Table.AmFamilyList)
            {
                ProcessIMenuRelation(new DeliveryManagerContext(Db.CurrentDatabase.Clone()), item,
                    documentBodyBEs, order.Table.Number, 1, 0);
            }

            var info = new OnlineOrderConfirmationInfo
            {
                Id = order.Id,
                ReferenceId = order.OrderCounter.ToString(),
                DeliveryExtenderId = order.DeliveryExtenderId,
                BoardId = order.Table.Number,
                OrderDate = order.OrderDate,
                Details = documentBodyBEs.Select(x =>
                    new OnlineOrderConfirmationInfoDetail
                        {ItemKeyId = x.ItemKeyId, Quantity = x.Quantity}).ToList(),
            };

            return info;
        }

        /// <summary>
        /// Stops polling by disposing the notification service; _airMenu is left in place.
        /// </summary>
        public void StopService()
        {
            if (airMenuNotificationService != null)
            {
                airMenuNotificationService.Dispose();
                airMenuNotificationService = null;
            }
        }

        #region IDataOperation

        void IDataOperationListener.OnCreate(object entity)
        {
        }

        void IDataOperationListener.OnRead(object entity)
        {
        }

        /// <summary>
        /// Pushes an item's availability to the server when MustExportItem accepts it. A
        /// temporarily unavailable item sends the whole minutes left until UnavailableUntil. An
        /// item blocked for sales sends about 11520 minutes, which is eight days. Any other item
        /// sends 0. Nothing is sent without an enterprise id.
        /// </summary>
        void IDataOperationListener.OnUpdate(object entity)
        {
            ItemBE item = (ItemBE)entity;

            if (!AirMenuAPI.MustExportItem(item))
                return;

            var config = GlobalVars.GlobalAirMenuConfig.EnterpriseId?.Trim() ?? string.Empty;
            var enterpriseId = _airMenu?.EnterpriseId?.Trim() ?? string.Empty;
            AirMenuAPI airMenu;
            // The cached client is reused only when its trimmed enterprise id equals the
            // configured one, ignoring case; otherwise a new client is built from the config.
            if (_airMenu == null || !enterpriseId.Equals(config, StringComparison.InvariantCultureIgnoreCase))
            {
                airMenu = new AirMenuAPI(GlobalVars.GlobalAirMenuConfig.LoginData.username,
                    GlobalVars.GlobalAirMenuConfig.LoginData.password);
                airMenu.EnterpriseId = GlobalVars.GlobalAirMenuConfig.EnterpriseId;
            }
            else
                airMenu = _airMenu;

            int expirationTimeIn = 0;
            if (item.IsTemporaryUnavailable())
            {
                var expirationDate = item.UnavailableUntil;
                expirationTimeIn = (int)expirationDate.Subtract(DateTime.Now).TotalMinutes;
            }
            else if (item.IsUnavailableTo(EDocumentType.Sales))
            {
                var expirationDate = DateTime.Now;
                expirationDate = expirationDate.AddDays(7 + 1);
                expirationTimeIn = (int)expirationDate.Subtract(DateTime.Now).TotalMinutes;
            }

            if (!string.IsNullOrWhiteSpace(airMenu.EnterpriseId))
            {
                airMenu.SetUnavailableItem(item.KeyId, expirationTimeIn);
            }
            else
                AirMenuDebug("AIRMENU: EnterpriseID is NULL");
        }

        void IDataOperationListener.OnDelete(object entity)
        {
        }

        void IDataOperationListener.OnCheckEdition(EntityCheckMessage message)
        {
        }

        /// <summary>
        /// Limits the update notifications to ItemBE, which is what makes the cast in OnUpdate
        /// valid.
        /// </summary>
        List<Type> IDataOperationListener.GetTypesToListen()
        {
            return new List<Type> {typeof(ItemBE)};
        }

        #endregion

        #region IDisposable

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only detaches the PDF export handler. The notification service is stopped separately
        /// through StopService.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _operationUI.ExportToPDFCompleted -= OnExportToPDFCompleted;
            }
        }

        #endregion

        /// <summary>
        /// Polls up to ten times, one second apart, for the file to become ready, then reads it
        /// whatever the outcome. The file is uploaded as Base64 to the order's NotifyPOS, or to the
        /// configured PosID when that is blank. Catching here matters because an exception leaving
        /// an async void method is raised on the synchronization context instead of reaching a
        /// caller.
        /// </summary>
        internal async void OnExportToPDFCompleted(Order order, string filepath)
        {
            try
            {
                for (int counter = 0; !Utils.Utils.IsFileReady(filepath) && counter < 10; counter++)
                    await Task.Delay(1000);

                string encodedPdf = Convert.ToBase64String(File.ReadAllBytes(filepath));
                if (!String.IsNullOrEmpty(encodedPdf))
                {
                    _airMenu.UploadPDF(order.OrderId, encodedPdf, String.IsNullOrWhiteSpace(order.ExtraInfo?.NotifyPOS) ? GlobalVars.GlobalAirMenuConfig.EnterpriseData.PosID : order.ExtraInfo?.NotifyPOS);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Acts only on AirMenu-type orders that request a billing document. When the UI issues
        /// one, the delivery status found by board number is updated with the document number,
        /// series, type and guid. A null document leaves the delivery status unchanged.
        /// </summary>
        private static void SendToDeliveryCallback(DeliveryProvider deliveryProvider, Order order,
            Entity currentEntity, PaymentTypeBE paymentTypeBE, IAirMenuOperationUI operationUI)
        {
            if (order.DeliveryType == AirMenuMode.AirMenu.ToString())
            {
                if (order.ExtraInfo.IssueBillingDocument)
                {
                    DocumentHeaderBE documentHeader =
                        operationUI.IssueBillingDocument(order, currentEntity, paymentTypeBE);

                    if (documentHeader == null)
                    {
                        return;
                    }

                    DeliveryStatusBE deliveryStatusBe =
                        deliveryProvider.GetByBoardNumber(order.Table.Number);
                    deliveryStatusBe.DocNumber = documentHeader.Number;
                    deliveryStatusBe.DocSerie = documentHeader.SerieId;
                    deliveryStatusBe.DocType = documentHeader.DocumentTypeId;
                    deliveryStatusBe.HeaderGuid = documentHeader.Guid;
                    deliveryProvider.Update(deliveryStatusBe);
                }
            }
        }
    }
}
