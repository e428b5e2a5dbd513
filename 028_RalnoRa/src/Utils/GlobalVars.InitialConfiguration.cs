/*
 * Loads the application's shared startup state and exposes it through static members of
 * GlobalVars. LoadInitialConfigurations gets an ordered list of InitialConfigAction steps from
 * BuildInitialActions, announces the step count through ResetSplashCounter, and then runs each
 * step either on the calling thread or on its own BackgroundWorker. Every step writes its results
 * into static fields of the partial class. A counter guarded by counterLock drops by one per
 * finished step, and IsLoadingInitialConfiguration reads it. The file also holds event-raising
 * helpers, lazily built lists, and format strings derived from the loaded currency and
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.License;

namespace RalnoRa.Utils
{
    public static partial class GlobalVars
    {
        /// <summary>
        /// UI and business code subscribe to these static events. Each has a matching public raise
        /// method below.
        /// </summary>
        public static event EventHandler<SetSplashCounterArgs> ResetSplashCounter;
        public static event EventHandler<CustomerDirectDebitRequestEventArgs> CustomerDirectDebitRequest;
        public static event EventHandler<RalnoRa.Business.KitchenWeightNotification> KitchenWeightNotificationEvent;

        public static event EventHandler<SelectItemAttributeEventArgs> RequestItemAttributesEvent;
        #region Events

        /// <summary>
        /// Each raise helper checks for subscribers and then invokes the event synchronously on the
        /// caller's thread, passing sender and args through unchanged. With no subscribers it does
        /// nothing.
        /// </summary>
        public static void OnSetSplashCounter(object sender, SetSplashCounterArgs args)
        {
            if (SetSplashCounter != null)
            {
                SetSplashCounter(sender, args);
            }
        }

        public static void OnResetSplashCounter(object sender, SetSplashCounterArgs args)
        {
            if (ResetSplashCounter != null)
            {
                ResetSplashCounter(sender, args);
            }
        }

        public static void OnIncrementedSplash(object sender, IncrementSplashArgs args)
        {
            if (IncrementedSplash != null)
            {
                IncrementedSplash(sender, args);
            }
        }

        public static void OnCustomerDirectDebitRequest(object sender, CustomerDirectDebitRequestEventArgs e)
        {
            if (CustomerDirectDebitRequest != null)
            {
                CustomerDirectDebitRequest(sender, e);
            }
        }

        /// <summary>
        /// Reports whether equipment has already been loaded, and does so without triggering the
        /// lazy load that the GlobalListEquipment getter performs.
        /// </summary>
        public static bool HasEquipments { get { return _globalListEquipment != null; } }
        /// <summary>
        /// The first read loads every equipment record from EquipmentProvider on the caller's
        /// thread and caches it. Later reads return the same collection until the field is reset.
        /// </summary>
        public static ObservableCollection<Equipment> GlobalListEquipment
        {
            get
            {
                if (_globalListEquipment == null)
                {
                    // Was thread, was causing some exceptions if directly pumping xml detailed prints. Calls from a no-ui thread cannot be ignored.
                    // I'm not sure how critical is it to have everything loaded, and is not on this class I can confirm this.
                    // For now, switching to a sort of lazy loading model
                    _globalListEquipment = new ObservableCollection<Equipment>(new EquipmentProvider().GetAll());
                }
                return _globalListEquipment;
            }
        }

        public static void KitchenWeightNotify(object sender, KitchenWeightNotification e)
        {
            if (KitchenWeightNotificationEvent != null)
            {
                KitchenWeightNotificationEvent(sender, e);
            }
        }

        public static DocumentCurrencyBE GlobalCurrency
        {
            get { return _globalCurrency; }
            // A non-null currency recomputes both cached mask strings: the plain amount mask uses
            // MaskCurrency(false, true) and the price mask uses MaskCurrency(true, true). Setting
            // null keeps the previously computed masks.
            set 
            {
                _globalCurrency = value;

                if (_globalCurrency != null)
                {
                    _currencyMaskFormat = _globalCurrency.MaskCurrency(false, true);
                    _currencyPriceMaskFormat = _globalCurrency.MaskCurrency(true, true);
                }
            }
        }
        public static string CurrencyMaskFormat
        {
            get { return _currencyMaskFormat; }
        }

        public static string CurrencyPriceMaskFormat
        {
            get { return _currencyPriceMaskFormat; }
        }

        /// <summary>
        /// The mask is computed on every read from the loaded configuration. With
        /// QuantityDecimalsType 1 and 3 decimal places it returns "N3". With type 1 and 0 places it
        /// returns a grouped integer pattern. In every other case, including missing configuration,
        /// it returns "N", whose decimal count comes from the current culture.
        /// </summary>
        public static string QuantityMaskFormat
        {
            get
            {
                if (GlobalXConfigBE != null && GlobalXConfigBE.OtherConfigurations != null && GlobalXConfigBE.OtherConfigurations.QuantityDecimalsType == 1)
                {
                    if (GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces == 0)
                    {
                        return "###,###,###,###,###,###,##0";
                    }
                    return "N" + GlobalXConfigBE.OtherConfigurations.QuantityDecimalsPlaces;
                }

                return "N";
            }
        }
        /// <summary>
        /// While offline, reads return the terminal's OfflineSerieId and writes are discarded. The
        /// online value therefore stays untouched and comes back once IsOffline turns false.
        /// </summary>
        public static int GlobalSelectedSerieId
        {
            get { return IsOffline ? IniFile.TerminalConfiguration.OfflineSerieId : _globalSelectedSerieId; }
            set { if (!IsOffline) _globalSelectedSerieId = value; }
        }

        /// <summary>
        /// Compares against XDProgram, the currently loaded licence program, so the result can
        /// change after LoadTerminalConfig loads a different licence.
        /// </summary>
        public static bool XDRetailCertificationMode { get { return SolroMex.XDProgram == XDProg.XDRETAIL_CERTIFICATION; } }
        #endregion

        public static void RequestItemAttributes(object sender, SelectItemAttributeEventArgs e)
        {
            if (RequestItemAttributesEvent != null)
                RequestItemAttributesEvent(sender, e);
        }

        /// <summary>
        /// Each read creates an empty list if none is set, then re-sorts by Order into a new list
        /// that replaces the field. OrderBy is stable, so entries with equal Order keep their
        /// relative order. A reference held from an earlier read is no longer the stored list after
        /// the next read.
        /// </summary>
        public static List<AdvancedDiscount> GlobalListAdvancedDiscounts
        {
            get
            {
                if (_globalListAdvancedDiscounts == null)
                {
                    _globalListAdvancedDiscounts = new List<AdvancedDiscount>();
                }
                _globalListAdvancedDiscounts = _globalListAdvancedDiscounts.OrderBy(x => x.Order).ToList();
                return _globalListAdvancedDiscounts;
            }
            set { _globalListAdvancedDiscounts = value; }
        }



        /// <summary>
        /// GlobalSelectedSerieId reads this flag to choose between the online and offline series.
        /// </summary>
        public static bool IsOffline { get { return _isOffline; } set { _isOffline = value; } }

        /// <summary>
        /// Builds the startup steps in execution order. In a synchronous load they run exactly in
        /// this order. Conditions are evaluated once, at build time: SQL Server adds the
        /// extra-tables step, and DefaultXDProg decides which retail-specific steps are included.
        /// The resulting count is also the splash total. Passing false as the third argument marks
        /// a step that must run on the calling thread even during an async load.
        /// </summary>
        private static List<InitialConfigAction> BuildInitialActions()
        {
            List<InitialConfigAction> list = new List<InitialConfigAction>();

            list.Add(new InitialConfigAction(Localization.Language.Translate(39240), LoadXDPosUserActions));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32797), LoadListReservedItems)); //Carregar items reservados                        
            if (Db.CurrentDatabase.DbType == DbTypes.SqlServer)
            {
                list.Add(new InitialConfigAction(Localization.Language.Translate(32797), LoadExtraTablesDictionary)); //Carregar dicionario de extra tables                        
            }
            // Runs before the terminal and item steps because it reloads licence modules. Later
            // steps check IsModuleActive.
            list.Add(new InitialConfigAction(Localization.Language.Translate(32799), LoadXConfig,false)); //Carregar Configuração da empresa 
            list.Add(new InitialConfigAction(Localization.Language.Translate(32798), LoadListDrivers));
            // This is kept synchronous because it may load a different licence through
            // SolroMex.Load, and later loaders branch on XDProgram and the active modules.
            list.Add(new InitialConfigAction(Localization.Language.Translate(32800), LoadTerminalConfig,false));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32801), LoadPaymentConfig));
            if (SolroMex.DefaultXDProg != XDProg.XDRETAIL_ADVANCED)
            {
                list.Add(new InitialConfigAction(Localization.Language.Translate(32802), LoadInBoxConfig));
            }
            list.Add(new InitialConfigAction(Localization.Language.Translate(32803), LoadListCountries));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32804), LoadListRegions));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32805), LoadTaxes));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32806), LoadSaleZones));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32807), LoadWarehouses));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32808), LoadListPaymentTypes));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32809), LoadListPaymentModes));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32810), LoadCurrency,false));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32811), LoadListItemsUnits));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32812), LoadListItemGroups));
            // Runs after LoadTerminalConfig and LoadXConfig so that its module checks see the
            // final licence.
            list.Add(new InitialConfigAction(Localization.Language.Translate(32813), LoadListItemBE));
            list.Add(new InitialConfigAction(Localization.Language.Translate(39646), LoadAdvancedDiscountTemplatesList));
            if (SolroMex.DefaultXDProg != XDProg.XDRETAIL_ADVANCED)
            {
                list.Add(new InitialConfigAction(Localization.Language.Translate(12107), LoadListMenuComposition));
                list.Add(new InitialConfigAction(Localization.Language.Translate(32815), LoadListHappyHour));
                list.Add(new InitialConfigAction(Localization.Language.Translate(32827), LoadListOfferSystem));
                list.Add(new InitialConfigAction(Localization.Language.Translate(32835), LoadListSeriesDiscounts));
                list.Add(new InitialConfigAction(Localization.Language.Translate(39898), LoadListKitchenWeight));
            }
            list.Add(new InitialConfigAction(Localization.Language.Translate(32817), LoadListBusinessAccount));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32818), LoadListAccountHeading));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32823), LoadListAccountCategories));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32824), LoadListAccountType));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32825), LoadListBalanceType));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32826), LoadListFixedExpensesAndRevenues));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32828), LoadListEmployees,false));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32829), LoadListEmployeeGroup));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32830), LoadListLoadUnloadPlace));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32831), LoadListEntities));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32836), LoadListXConfigDocumentsSeries));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32837), LoadListXConfigDocumentsCounters));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32838), LoadListXConfigDocumentsTypes));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32839), LoadListTerminals));
            list.Add(new InitialConfigAction(Localization.Language.Translate(37323), LoadListItemEcoTax));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32842), LoadCrmCategories));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32843), LoadCrmPriorities));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32844), LoadCrmQueries));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32845), LoadCrmStates));
            list.Add(new InitialConfigAction(Localization.Language.Translate(32846), LoadSchedulerResources));
            list.Add(new InitialConfigAction(Localization.Language.Translate(2510), LoadEmailConfigurations));

            // The remaining steps are appended unconditionally except for the equipment
            // dictionaries, which only the XDRETAIL_ADVANCED default program builds.
            list.Add(new InitialConfigAction(Localization.Language.Translate(32847), ConvertBitmapsToJpgStreams));
            list.Add(new InitialConfigAction(Localization.Language.Translate(39241), LoadPointConfigs));
            if (SolroMex.DefaultXDProg == XDProg.XDRETAIL_ADVANCED)
            {
                list.Add(new InitialConfigAction(Localization.Language.Translate(39242), BuildEquipmentBrandDictionary));
                list.Add(new InitialConfigAction(Localization.Language.Translate(39243), BuildEquipmentModelDictionary));
                list.Add(new InitialConfigAction(Localization.Language.Translate(39245), BuildExtConnDictionary));
            }

            list.Add(new InitialConfigAction(Localization.Language.Translate(39244), LoadUpdateItemTaxesTasks));
            list.Add(new InitialConfigAction(Localization.Language.Translate(39246), LoadAditionalSettings));
            list.Add(new InitialConfigAction(Localization.Language.Translate(39647), LoadAdvancedDiscounts));
            // This is the last step in the list, so in a synchronous load the price tables load
            // after entities and advanced discounts.
            list.Add(new InitialConfigAction(Localization.Language.Translate(39647), LoadListPriceTables));

            return list;
        }

        /// <summary>
        /// Loads discounts only when the advanced-discount module is licensed and the database is
        /// SQL Server. Otherwise the list keeps its previous value, and the getter supplies an
        /// empty list if none was ever set.
        /// </summary>
        private static void LoadAdvancedDiscounts()
        {
            if (SolroMex.IsModuleActive(LicenseModules.EVAL_DESCONTOS_AVANCADOS) && IniFile.DbType == DbTypes.SqlServer)
            {
                GlobalListAdvancedDiscounts = new AdvancedDiscountProvider().GetAll();
            }
        }
        /// <summary>
        /// Runs four loaders as one step. If one throws, the exception reaches the loop's handler
        /// and the loaders after it are skipped for this load.
        /// </summary>
        private static void LoadAditionalSettings()
        {
            LoadCashDroConfig();
            LoadAuttarCTF();
            LoadOtherConfigs();
            LoadScaleConfiguration();
        }

        /// <summary>
        /// Only scheduled for SQL Server databases. It builds the table dictionary before the field
        /// dictionary.
        /// </summary>
        public static void LoadExtraTablesDictionary()
        {
            BuildExtraTablesDictionary();
            BuildExtraFieldsDictionary();
        }

        /// <summary>
        /// True while at least one step has not finished, including steps still running on
        /// background workers. The read is locked so it sees decrements made from worker threads.
        /// </summary>
        public static bool IsLoadingInitialConfiguration
        {
            get
            {
                lock(counterLock)
                {
                    return _initialLoadCount > 0;
                }
            }
        }

        /// <summary>
        /// Each step decrements _initialLoadCount exactly once in its finally block, whether it
        /// succeeds or throws. The counter therefore reaches zero only after every step has
        /// finished. Exceptions are logged, and later steps still run.
        /// </summary>
        public static void LoadInitialConfigurations(bool isAsync = false)
        {
            List<InitialConfigAction> configActionList = BuildInitialActions();
            int count = configActionList.Count;
            IncrementSplashArgs args = new IncrementSplashArgs();

            SetSplashCounterArgs setSplashCounter = new SetSplashCounterArgs();
            setSplashCounter.Count = count;
            // Subscribers receive the step count before any step starts, so progress can be
            // measured against this total.
            OnResetSplashCounter(null, setSplashCounter);

            // The counter is set to the full count before any worker starts. Otherwise a fast
            // worker could decrement first and IsLoadingInitialConfiguration would briefly report
            // false.
            lock (counterLock)
            {
                // Used for knowing if initial configuration was loaded, in async load
                _initialLoadCount = count;
            }
            
            // The action is declared inside the loop body, so each lambda captures its own step.
            // Hoisting it out of the loop would let workers run whichever action was assigned
            // last.
            for (int i = 0; i < count; i++)
            {
                // To split loading in several background worker threads
                InitialConfigAction initialAction = configActionList[i];

                // BuildItemsDictionary now also loads attributes and barcodes masks. Must stay synchronous
                if (isAsync && initialAction.AllowBackground)
                {
                    // Each background-eligible step gets its own BackgroundWorker, so these steps
                    // can run concurrently and finish in any order relative to the list.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (a, b) =>
                                    {
                                        try
                                        {                                            
                                            initialAction.Action();
                                        }
                                        catch (Exception loadActionError)
                                        {
                                            Log.Write("Erro a carregar initial action: " + loadActionError);
                                        }
                                        finally
                                        {
                                            lock (counterLock)
                                            {
                                                _initialLoadCount--;
                                            }
                                        }
                                    };
                    bw.RunWorkerAsync();
                }
                else
                {
                    // Steps not allowed in the background run here in list order, interleaved with
                    // any workers started earlier.
                    try
                    {                        
                        initialAction.Action();
                    }
                    catch (Exception loadActionError)
                    {
                        Log.Write("Erro a carregar initial action: " + loadActionError);
                    }
                    finally
                    {
                        lock (counterLock)
                        {
                            _initialLoadCount--;
                        }
                    }
                }
            }

            // These run right after the loop without waiting for background workers. In an async
            // load they can start while IsLoadingInitialConfiguration is still true.
            if (SolroMex.DefaultXDProg != XDProg.XDRETAIL_ADVANCED)
                LoadXDSync();

            LoadXD360();
        }

        /// <summary>
        /// provider.Get fills the new settings object in place. Null lists are then replaced with
        /// empty ones so consumers can iterate them without null checks.
        /// </summary>
        public static void LoadPointConfigs()
        {
            GlobalPointSystemSettings = new PointSystemSettings();
            ConfigProvider provider = new ConfigProvider();
            provider.Get(GlobalPointSystemSettings);

            if (GlobalPointSystemSettings.ConfigList == null)
            {
                GlobalPointSystemSettings.ConfigList = new List<PointsConfig>();
            }

            if (GlobalPointSystemSettings.ConfigDiscountList == null)
            {
                GlobalPointSystemSettings.ConfigDiscountList = new List<PointsConfigDiscount>();
            }
        }

        //Método para carregar as categorias de CRM
        public static void LoadCrmCategories()
        {
            // Any load failure replaces the category list with an empty one instead of keeping
            // earlier data. The other CRM loaders below follow the same pattern.
            CrmUtilitiesProvider tp = new CrmUtilitiesProvider();

            try
            {
                GlobalCrmCategoryList = tp.GetAllTasks();
            }
            catch
            {
                GlobalCrmCategoryList = new List<CRM_TaskBE>();
            }
        }
        //Método para carregar as prioridades do CRM
        public static void LoadCrmPriorities()
        {
            CrmUtilitiesProvider cup = new CrmUtilitiesProvider();

            try
            {
                GlobalCrmPriorityList = cup.GetAllPriorities();
            }
            catch
            {
                GlobalCrmPriorityList = new List<CrmPriority>();
            }
        }
        //Método para carregar os tipos de pergunta guiada
        public static void LoadCrmQueries()
        {
            CrmQueryProvider cqp = new CrmQueryProvider();

            try
            {
                GlobalCrmQueryList = cqp.GetAll();
            }
            catch
            {
                GlobalCrmQueryList = new List<CrmQuery>();
            }
        }
        //Método para carregar os estados do CRM
        public static void LoadCrmStates()
        {
            CrmUtilitiesProvider cup = new CrmUtilitiesProvider();

            try
            {
                GlobalCrmStateList = cup.GetAllStates();
            }
            catch
            {
                GlobalCrmStateList = new List<CrmState>();
            }
        }

        /// <summary>
        /// On success, the business data falls back to an empty string when no configuration is
        /// returned, and licence modules are reloaded from it. Any exception, including one thrown
        /// by ReloadLicenceModules, replaces GlobalXConfigBE with a default XConfigBE and skips the
        /// reload.
        /// </summary>
        public static void LoadXConfig()
        {
            XConfigProvider configProvider = new XConfigProvider();

            try
            {
                GlobalXConfigBE = configProvider.Get(IniFile.ConfigID);
                // The receipt header that the licence screen stores, which every invoice prints.
                BusinessDataGlobal = GlobalXConfigBE?.BusinessDataGlobal ?? "";
                SolroMex.ReloadLicenceModules();
            }
            catch
            {
                GlobalXConfigBE = new XConfigBE();
            }
        }

        /// <summary>
        /// Copies the reserved key list, so later changes to GlobalListReservedItemsKeyId do not
        /// alter ItemBE.Reserved.ReservedItems.
        /// </summary>
        public static void LoadListReservedItems()
        {
            GlobalListReservedItemsKeyId = new List<string>(ItemBE.Reserved.ReservedItems);
        }

        public static void LoadTerminalConfig()
        {
            TerminalProvider provider = new TerminalProvider();
            string terminalNumberFromLicense = null;

            try
            {
                // A null result is turned into an exception so that a missing terminal and a
                // failed query both take the default-creation path below.
                IniFile.TerminalConfiguration = provider.Get(IniFile.Terminal) ?? throw new KeyNotFoundException();
            }
            catch
            {
                // Builds a default terminal record with the current terminal id, a translated
                // description, first page 1, a 2000 print timer tick, shift 0 and series 1, and
                // saves it so later loads find a real record.
                IniFile.TerminalConfiguration = new TerminalBE();
                IniFile.TerminalConfiguration.Id = IniFile.Terminal;
                IniFile.TerminalConfiguration.Description = Localization.Language.Translate(30892) + " " + IniFile.Terminal;
                IniFile.TerminalConfiguration.HasX64Device = false;
                IniFile.TerminalConfiguration.InitialPage = 1;
                IniFile.TerminalConfiguration.PrintSystemTimerTick = 2000;
                IniFile.TerminalConfiguration.Shift = 0;
                IniFile.TerminalConfiguration.DefaultSerieId = 1;
                provider.Save(IniFile.TerminalConfiguration, true);
            }

            // Resolves the licence number assigned to this terminal. In fallback cases it equals
            // SolroMex.Number, so the licence switch below is skipped.
            terminalNumberFromLicense = GetAssignedTerminal();

            // Load correct license from database
            try
            {
                bool haseLicenseFilePresent = Constant.LicFile == "xd.lic";
                // The licence is switched only when the licence file constant matches, a number
                // was resolved, and that number differs from the loaded one. The descriptor's JSON
                // is then parsed and loaded only if valid, keeping DefaultXDProg as the program.
                if (haseLicenseFilePresent && terminalNumberFromLicense != null && SolroMex.Number != terminalNumberFromLicense)
                {
                    LicenceDescriptorProvider licProvider = new LicenceDescriptorProvider();
                    LicenceProvider lprovider = new LicenceProvider();

                    LicenceDescriptor licDescriptor = licProvider.Get(terminalNumberFromLicense);
                    LicenceData licData = lprovider.GetFromJson(licDescriptor.Data);

                    if (licData.ValidLicense)
                    {
                        SolroMex.Load(licData, SolroMex.DefaultXDProg);
                    }
                }
            }
            catch
            {
                // EMPTY CATCH
            }
        }

        /// <summary>
        /// Demo mode and SQLite databases keep the current licence number. Other setups ask
        /// LicenceManager for this terminal's number. An error is logged and falls back to the
        /// current number, so the caller sees no difference.
        /// </summary>
        private static string GetAssignedTerminal()
        {
            string licNumber;
            try
            {
                if (SolroMex.IsDemo || IniFile.DbType == DbTypes.Sqlite)
                {
                    licNumber = SolroMex.Number;
                }
                else
                {
                    LicenceManager licMgr = new LicenceManager();
                    licNumber = licMgr.GetForTerminal(IniFile.Terminal);
                }
            }
            catch (Exception e)
            {
                Log.Write("Unable to get assigned terminal");
                Log.Write(e);
                licNumber = SolroMex.Number;
            }
            return licNumber;
        }

        #region Item
        /// <summary>
        /// Batch and serial-number types load first, when licensed, before the item list. The item
        /// list must be filled before the dictionary builders below, which read GlobalListItemBE.
        /// </summary>
        public static void LoadListItemBE()
        {

            if (SolroMex.IsModuleActive(LicenseModules.LOTES))
            {
                LoadBatchTypes();
            }
            if (SolroMex.IsModuleActive(LicenseModules.NUMEROS_DE_SERIE))
            {
                LoadSerialNumberTypes();
            }

            ItemProvider provider = new ItemProvider();
            ItemBarcodeProvider itemProviderBarcode = new ItemBarcodeProvider();
            GlobalListItemBE = provider.GetAll();
            // DefaultXDProg chooses between GetAllBarcodes and GetAll for the barcode list.
            if (SolroMex.DefaultXDProg != XDProg.XDRETAIL_ADVANCED)
            {
                GlobalListItemBarcodeBE = itemProviderBarcode.GetAllBarcodes();
            }
            else
            {
                GlobalListItemBarcodeBE = itemProviderBarcode.GetAll();
            }
            BuildItemsDictionary();         // Attributes loaded as part of it, must be synchronous
            BuildItemBarcodesDictionary();  // Masks loaded as part of it, must be synchronous
            BuildItemsCompositions();
            BuildItemsComplements();
            LoadListItemTypes();
            LoadListItemBarcodeTypes();
            LoadListPromos();

            // Attribute data, namely definitions, values, prices and barcode masks, loads only
            // when the attributes module is licensed.
            if (SolroMex.IsModuleActive(LicenseModules.ATRIBUTOS))
            {
                LoadItemAttributes();
                LoadItemAttributeValues();
                LoadItemAttributePrices();
                LoadItemAttributeBarcodeMasks();
            }

            // Production orders need both a SQL Server database and the production-order module.
            if (IniFile.DbType == DbTypes.SqlServer && SolroMex.IsModuleActive(LicenseModules.EVAL_ODPS))
            {
                LoadProductionOrders();
            }
        }
        #endregion

        public static void LoadListMenuComposition()
        {
            GlobalListMenuComposition = MenuCompositionBO.GetInstance().SelectAll(string.Empty);
        }

        #region ItemsDictionary

        /// <summary>
        /// Keys compare case-insensitively, so "ABC" and "abc" collide. The empty catch skips any
        /// item whose Add throws, such as a duplicate key, and the first occurrence in list order
        /// is the one kept.
        /// </summary>
        public static void BuildItemsDictionary()
        {
            GlobalDictionaryItems = new Dictionary<string, ItemBE>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < GlobalListItemBE.Count; i++)
            {
                try
                {
                    var item = GlobalListItemBE[i];
                    GlobalDictionaryItems.Add(item.KeyId, item);
                }
                catch
                {
                }
            }

            // Guarantees a "=" entry typed SUPLEMENTO_DE_QUANTIDADES. It is created only when the
            // loaded data has none, and an existing one is never replaced.
            if (!GlobalDictionaryItems.ContainsKey("="))
            {
                var item = new ItemBE();
                item.ItemType = (int)ItemTypes.SUPLEMENTO_DE_QUANTIDADES;
                item.KeyId = "=";
                GlobalDictionaryItems.Add(item.KeyId, item);
            }

            // New extension system, extendable properties for items (non meta's)
            new ExtendableObjectDataProvider<ItemBE>().FillAll(GlobalDictionaryItems);
        }

        /// <summary>
        /// Groups compositions by ItemKeyId, ignoring case, and keeps the provider's order within
        /// each list. For example, rows for "A", "b" and "a" produce "A" with two entries and "b"
        /// with one.
        /// </summary>
        public static void BuildItemsCompositions()
        {
            ItemProvider provider = new ItemProvider();
            List<ItemCompositionBE> itemCompositions = provider.SelectAllItemComposition();
            List<ItemCompositionBE> tempComposition = null;
            GlobalDictionaryItemCompositions = new Dictionary<string, List<ItemCompositionBE>>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < itemCompositions.Count; i++)
            {
                if (!GlobalDictionaryItemCompositions.ContainsKey(itemCompositions[i].ItemKeyId))
                {
                    tempComposition = new List<ItemCompositionBE>();
                    GlobalDictionaryItemCompositions.Add(itemCompositions[i].ItemKeyId, tempComposition);
                }

                GlobalDictionaryItemCompositions[itemCompositions[i].ItemKeyId].Add(itemCompositions[i]);
            }
        }

        public static void BuildItemsComplements()
        {
            ItemComplementProvider provider = new ItemComplementProvider();
            GlobalListItemsComplements = provider.GetAll();
            GlobalListItemsGroupsComplements = provider.GetAllItemGroupComplement();
        }
        #endregion

        /// <summary>
        /// A failed entity load leaves an empty list so the dependent loaders below still run. They
        /// use the entity list, so they must follow it.
        /// </summary>
        public static void LoadListEntities()
        {
            EntityProvider provider = new EntityProvider();
            try
            {
                GlobalListEntity = provider.GetAll();
            }
            catch
            {
                GlobalListEntity = new List<Entity>();
            }
            BuildEntitiesDictionary();
            LoadListCustomerContacts();
            LoadListCustomerAddresses();
            LoadListBusinessAccount();

            // Checks the loaded XDProgram, not DefaultXDProg. Price tables used by other entities
            // are merged into GlobalListActivePriceTables by Id, skipping any already present, and
            // the list must be non-null here.
            if (SolroMex.XDProgram == XDProg.XDRETAIL_ADVANCED)
            {
                PriceTableManager provider2 = new PriceTableManager();
                List<PriceTable> listPriceTable = provider2.GetPriceTablesInUseByOtherEntities();

                for (int i = 0; i < listPriceTable.Count; i++)
                {
                    if (GlobalListActivePriceTables.FindIndex(o => o.Id == listPriceTable[i].Id) < 0)
                    {
                        GlobalListActivePriceTables.Add(listPriceTable[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Headers load before the active tables, and both go through one PriceTableManager
        /// instance.
        /// </summary>
        public static void LoadListPriceTables()
        {
            PriceTableManager provider = new PriceTableManager();
            provider.LoadPriceTablesHeaders();
            provider.LoadActivePriceTables();
        }
    }
}
