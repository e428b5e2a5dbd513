/*
 * Holds process-wide state as static fields: cached reference lists and lookup dictionaries,
 * values for the document, board and employee being worked on, option switches, per-purpose
 * printer lists and permission maps. The fields have no synchronization of their own, so a write
 * from any thread is seen everywhere and a value set during one sale stays until something
 * overwrites it. Collections that start as null must be assigned before use; those built at type
 * initialization are never null unless replaced. TypeToTableNameMapping matches exact runtime
 * types to table names, and four document types share "documentsheaders", so the map cannot be
 * inverted.
 */
using System;
using System.Net.Sockets;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Entities;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Entities.Brazil;
using RalnoRa.Data;
using RalnoRa.Business;
using System.Collections.Concurrent;


namespace RalnoRa.Utils
{
    public static partial class GlobalVars
    {
        /// <summary>
        /// A static event holds its subscribers for the life of the process unless they
        /// unsubscribe. It is null when nobody has subscribed, so code that raises it must check
        /// for null first.
        /// </summary>
        public static event EventHandler<RalnoRa.Data.IncrementSplashArgs> IncrementedSplash;
        /// <summary>
        /// Follows the same rules as IncrementedSplash: subscribers must detach themselves to be
        /// released, and raising it needs a null check.
        /// </summary>
        public static event EventHandler<RalnoRa.Data.SetSplashCounterArgs> SetSplashCounter;
        
        /// <summary>
        /// Being private, this flag can only be read or written by code inside GlobalVars,
        /// including its other partial parts. It starts false.
        /// </summary>
        private static bool _consultationMode = false;
        /// <summary>
        /// Both mask formats start as empty strings rather than null, so string calls on them do
        /// not throw before a real format is assigned.
        /// </summary>
        private static string _currencyMaskFormat = string.Empty;
        private static string _currencyPriceMaskFormat = string.Empty;
        /// <summary>
        /// Stays null until something assigns a currency, so readers must not dereference it before
        /// then.
        /// </summary>
        private static DocumentCurrencyBE _globalCurrency = null;
        /// <summary>
        /// Built when the type initializes, so it is never null unless something assigns null to
        /// it.
        /// </summary>
        private static GDPRSettings _GDPR = new GDPRSettings();
        /* Kitchen Weight */
        public static bool KitchenWeightReceiveNotifications = false;
        /// <summary>
        /// Null until loaded, unlike the flag above it, which already has a value.
        /// </summary>
        public static List<KitchenWeightBE> GlobalListKitchenWeight = null;

        public static bool LongPressing = false;

        /// <summary>
        /// These foreground and mode flags are plain statics: nothing resets them automatically, so
        /// whoever sets one must clear it as well.
        /// </summary>
        public static bool PosInForeground = false;
        public static bool POSModeActive = false; //The POS Form is active if this is true

        public static bool ShowingOfflineMessage = false;
        /// <summary>
        /// Both cash machine strings start empty rather than null, so they can be compared or
        /// concatenated safely before the first sale.
        /// </summary>
        public static string GlobalCashMachineSaleIdentification = "";
        public static string GlobalCashMachineError = "";

        public static bool XDSpa = false;

        public static bool IsLocationController = false; //one Controller to assist the rentals.

        /// <summary>
        /// Created eagerly, so callers can read its properties without checking for null.
        /// </summary>
        public static ResourceManagerConfig GlobalResourceManagerConfiguration = new ResourceManagerConfig();

        /// <summary>
        /// Null until loaded; it must be checked or assigned before any lookup.
        /// </summary>
        public static List<ItemUnitBE> GlobalListItemUnit = null;
        public static bool GlobalGuiasTrasporteWSTestMode = false;
        /// <summary>
        /// The four re-edit identifiers below all start at zero. Because they are static, values
        /// from one re-edited document stay in place until they are overwritten, so they carry over
        /// to later work unless reset.
        /// </summary>
        public static int GlobalReEditDocumentNumber = 0;
        public static int GlobalReEditDocumentTypeId = 0;
        public static int GlobalReEditDocumentSerieId = 0;
        public static int GlobalReEditSaleZoneAreaObjectId = 0;
        public static int GlobalBoardNumber = 0;
        public static int GlobalBar = 0;
        public static string GlobalDocRef = string.Empty;
        public static string BusinessDataGlobal = "";
        /// <summary>
        /// Convert.ToDecimal on the literals "0" and "1" gives 0m and 1m. Plain digits parse the
        /// same under every culture, so these defaults do not depend on the machine's locale.
        /// </summary>
        public static decimal GlobalServiceTaxValue = Convert.ToDecimal("0");
        public static decimal GlobalServiceTax = 0;
        public static decimal GlobalServiceTaxPrice = Convert.ToDecimal("0");
        /// <summary>
        /// Starts at 1, not 0 like the service tax values around it.
        /// </summary>
        public static decimal GlobalServiceTaxesId = Convert.ToDecimal("1");
        public static string GlobalReEditCustomerKeyId = "";
        /// <summary>
        /// Starts at 1900-01-01 rather than DateTime.MinValue. A test for MinValue, which suits the
        /// other date fields here, will not treat this one as unset.
        /// </summary>
        public static DateTime GlobalReEditCloseDate = new DateTime(1900, 1, 1);
        public static decimal GlobalReEditTotal = Convert.ToDecimal("0");
        /// <summary>
        /// Both config objects are created when the type initializes, so they are never null by
        /// default.
        /// </summary>
        public static PaymentConfigBE GlobalPaymentConfigBE = new PaymentConfigBE();
        public static InboxConfigBE GlobalInboxConfigBE = new InboxConfigBE();

        public static List<EntityContactsBE> GlobalListAllEntityContacts = null;
        public static List<EntityAddress> GlobalListAllEntityAddresses = null;

        /// <summary>
        /// The collections from here down to GlobalListMenuComposition start as null. Any of them
        /// read before loading throws a NullReferenceException on first use.
        /// </summary>
        public static List<SaleZoneAreaObjectBE> GlobalListBoardsBD = null;
        public static List<SaleZoneAreaObjectConfigBE> GlobalListBoardsConfig = null;
        public static List<PaymentTypeBE> GlobalListPaymentType = null;
        public static List<PaymentModeBE> GlobalListPaymentMode = null;
        public static List<ItemBE> GlobalListItemBE = null;
        public static List<MenuCompositionBE> GlobalListMenuComposition = null;
        /// <summary>
        /// A private backing field, so only GlobalVars code can assign the delivery configuration.
        /// </summary>
        private static DeliveryConfigBE _globalDeliveryConfig = null;

        /// <summary>
        /// These string-keyed dictionaries are null until something builds them. The comparer they
        /// use is whatever their creator passes in.
        /// </summary>
        public static Dictionary<string, ItemBE> GlobalDictionaryItems = null;
        public static Dictionary<string, Entity> GlobalDictionaryEntities = null;
        public static Dictionary<string, string> GlobalDictionaryEntitiesId = null;
        public static Dictionary<string, string> GlobalSearchForEntities = null;
        public static Dictionary<string, ItemBarcodeBE> GlobalDictionaryItemBarcodes = null;
        public static Dictionary<string, ExternalConnectionConfig> GlobalDictionaryExtConn = null;
        /// <summary>
        /// Built here without a comparer, so the outer keys match ordinally and are case-sensitive.
        /// An inner dictionary must be added for an outer key before anything goes into it:
        /// indexing a missing outer key throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, Dictionary<string, ExtraFieldsTable>> GlobalDictionaryExtraTablesByType = new Dictionary<string, Dictionary<string, ExtraFieldsTable>>();
        /// <summary>
        /// Works like the dictionary above. Fetch an inner dictionary with TryGetValue, or create
        /// it, before adding extra fields to it.
        /// </summary>
        public static Dictionary<string, Dictionary<string, EntityExtraField>> GlobalDictionaryExtraFieldsByTable = new Dictionary<string, Dictionary<string, EntityExtraField>>();
        public static List<ItemComplementBE> GlobalListItemsComplements = null;
        public static List<ItemGroupComplementBE> GlobalListItemsGroupsComplements = null;
        public static List<ItemBarcodeBE> GlobalListItemBarcodeBE = null;
        public static List<ItemBarcodeTypeBE> GlobalListItemBarcodeTypeBE = null;
        public static List<ItemTypeBE> GlobalListItemTypeBE = null;
        public static List<ItemGroupBE> GlobalListItemGroups = null;
        /// <summary>
        /// Each key maps to a whole list, so adding one composition means getting or creating that
        /// key's list first.
        /// </summary>
        public static Dictionary<string, List<ItemCompositionBE>> GlobalDictionaryItemCompositions = null;

        public static List<XConfigCountryBE> GlobalListCountries = null;
        public static List<XConfigRegionBE> GlobalListRegions = null;

        

        public static List<SaleZoneAreaObjectBE> GlobalListEmployeeBoards = null;
        public static List<UserBE> GlobalListEmployee = null;
        public static List<UserGroupBE> GlobalListEmployeeGroup = null;
        public static List<LoadUnloadPlaceBE> GlobalListLoadUnloadPlace = null;

        /// <summary>
        /// A BindingList, unlike the List fields around it. It raises ListChanged on add, remove
        /// and reset, so controls bound to it refresh without extra code.
        /// </summary>
        public static BindingList<SchedulerResourceBE> GlobalListSchedulerResources = null;

        public static List<ReasonsCancellationBE> GlobalListReasonsCancellation = null;

        /// <summary>
        /// Starts at 1000000, while GlobalBoardNumber starts at 0.
        /// </summary>
        public static int GlobalDeliveryBoard = 1000000;

        public static decimal GlobalPAYMANYService = Convert.ToDecimal("0");
        public static bool GlobalDeliveryServiceTax = false;

        public static List<XmlComboBoxBE> GlobalListFunctions = null;
        public static bool GlobalIsDelivery = false;

        /// <summary>
        /// The five tax lists below are loaded separately and start as null. Nothing here keeps
        /// them in step with each other.
        /// </summary>
        public static List<XConfigTaxTypeBE> GlobalListTaxesTypes = null;
        public static List<XConfigTaxCodeBE> GlobalListTaxesCodes = null;
        public static List<XConfigTaxExemptionBE> GlobalListTaxesExemptions = null;
        public static List<XConfigTaxGroupBE> GlobalListTaxesGroups = null;
        public static List<XConfigTaxesBE> GlobalListTaxes = null;

        /// <summary>
        /// The series, counter and type lists start as null and are independent of
        /// DocumentsCountersControl further down, which is created eagerly.
        /// </summary>
        public static List<XConfigDocumentsSeriesBE> GlobalListXConfigDocumentsSeries = null;
        public static List<XConfigDocumentsCountersBE> GlobalListXConfigDocumentsCounters = null;
        public static List<XConfigDocumentsTypesBE> GlobalListXConfigDocumentsTypes = null;

        public static List<TerminalIdentification> GlobalListTerminals = null;
        public static List<DocumentType> GlobalListDocumentTypes2 = null;

        /// <summary>
        /// Holds key strings only, with null as the default.
        /// </summary>
        public static List<string> GlobalListReservedItemsKeyId = null;

        public static List<XConfigOfferSystemBE> GlobalListOfferBE = null;
        public static List<HappyHourBE> GlobalListHappyHour = null;
        public static List<SalesPromoBE> GlobalListCampaign = null;

        public static List<BusinessAccount> GlobalListBusinessAccount = null;
        public static List<AccountHeadingBE> GlobalListAccountHeading = null;
        public static List<AccountCategoriesBE> GlobalListAccountCategories = null;
        public static List<AccountTypeBE> GlobalListAccountType = null;
        public static List<BalanceType> GlobalListBalanceType = null;
        public static List<FixedExpensesAndRevenues> GlobalListFixedExpensesAndRevenues = null;

        public static List<BoardZoneBE> GlobalListBoardZone = null;

        public static List<AppointmentBE> GlobalListAppointments = null;
        public static List<SalesZone> GlobalListSalesZones = null;
        public static List<WarehouseBE> GlobalListWarehouses = null;

        /// <summary>
        /// Holds Type objects rather than instances, so callers have to create instances from them
        /// themselves.
        /// </summary>
        public static List<Type> GlobalListAdvancedDiscountTemplates = null;



        /// <summary>
        /// Both printer lists hold ints and stay null until assigned.
        /// </summary>
        public static List<int> KitchenPrintersOSDependable = null;
        public static List<int> KitchenPrintersDirectDependable = null;
        
        /// <summary>
        /// Arrays have a fixed length, so changing the set of drivers means assigning a new array
        /// rather than adding to the old one.
        /// </summary>
        public static string[] DrawerDriversList = null;
        public static string[] TradeBalanceDriversList = null;
        public static string[] DisplayDriversList = null;
        public static string[] KitchenPrintersDriversList = null;

        /// <summary>
        /// Maps a string key to a DateTime and is null until created.
        /// </summary>
        public static Dictionary<string, DateTime> KitchenPrintersNoPortControl = null;

        /// <summary>
        /// The current discount pair and the Old pair below all start at zero. Nothing here links
        /// the two pairs, so any copying between them is done by callers.
        /// </summary>
        public static decimal GlobalDiscountPercentage = Convert.ToDecimal("0");
        public static decimal GlobalDiscountValue = Convert.ToDecimal("0");

        public static decimal GlobalDiscountPercentageOld = Convert.ToDecimal("0");
        public static decimal GlobalDiscountValueOld = Convert.ToDecimal("0");


        /// <summary>
        /// Created empty at type initialization, so callers can add to it without a null check.
        /// </summary>
        public static List<int> TerminalsForLicence = new List<int>();
        public static bool GlobalCustomerLineDiscount = false;

        public static List<Entity> GlobalListEntity = null;

        /*
         * SalesDocuments
         */
        public static XConfigBE GlobalXConfigBE = null;
        /// <summary>
        /// DateTime.MinValue stands for "no date yet". Comparing with it is how a reader can tell
        /// the field was never set.
        /// </summary>
        public static DateTime GlobalCurrentDocumentDate = DateTime.MinValue;

        /// <summary>
        /// A private backing field, so only GlobalVars code can change the employee number.
        /// </summary>
        private static int _globalEmployeeNumber = 0;

        public static bool RunProfiler = false;

        /// <summary>
        /// Null until assigned, separate from the private _globalCurrency above. Assigning one does
        /// not change the other.
        /// </summary>
        public static DocumentCurrencyBE GlobalActualCurrency = null;
        public static List<DocumentCurrencyBE> GlobalCurrencyList = null;
        public static List<CrmPriority> GlobalCrmPriorityList = null;
        public static List<CRM_TaskBE> GlobalCrmCategoryList = null;
        public static List<CrmQuery> GlobalCrmQueryList = null;
        public static List<CrmState> GlobalCrmStateList = null;
        public static List<SchedulerCrmStatusesBE> GlobalSchedulerStateList = null;
        public static List<SchedulerCrmCategoriesBE> GlobalSchedulerCategoryList = null;
        /// <summary>
        /// Typed by an interface, so any implementation can be assigned. It is null until then.
        /// </summary>
        public static IShortcutKeyManager DictionaryShortcutKeys = null;

        /// <summary>
        /// This dictionary is keyed by int and the next by string, so the two are looked up with
        /// different key types.
        /// </summary>
        public static Dictionary<int, ItemGroupDisplaySettings> GlobalItemGroupDisplaySettings = null;
        public static Dictionary<string, ItemDisplaySettings> GlobalItemDisplaySettings = null;

        public static FavoriteItemsConfig GlobalFavoriteItems = null;
        
        public static BackupSchedule GlobalBackupSchedule = null;

        public static int GlobalPageNumber = 1; // Página a entrar no sistema, definida no pedido de autorização
        public static int GlobalInitialPageNumber = 1; // Página Inicial ( 1 )
        /// <summary>
        /// Starts at 1000, while the page numbers above start at 1.
        /// </summary>
        public static int GlobalConfigurationPageNumber = 1000; // Página apenas permitida na configuração 
        public static decimal GlobalPrice = 0m; // Preço da ficha
        public static int GlobalFixedBoardNumber = 0; // Fixar ou não o número de ficha
        /// <summary>
        /// Created eagerly, so it is never null before a login assigns a real user.
        /// </summary>
        public static UserBE GlobalCurrentEmployee = new UserBE(); // Objecto UserBE com o utilizador que está actualmente a ser utilizado
        /// <summary>
        /// This page number is a string, while the other page numbers here are ints. Comparing them
        /// needs a conversion.
        /// </summary>
        public static string GlobalEmployeePageNumber = "1001"; // Página de entrada após login do empregado do utilizador que está actualmente

        /// <summary>
        /// A double, while prices here are decimal. Arithmetic that mixes them needs an explicit
        /// cast in C#.
        /// </summary>
        public static double GlobalQuantity = 1; // Quantidade do artigo
        public static int GlobalMaxBoardNumber = 200; // Máximo número de fichas disponiveis
        public static decimal GlobalSumCards = 0m; // Soma das contas que estão na caixa
        public static int GlobalPriceRange = 0; // Preço fixo, representa a falta de preço de venda na tabela do artigo (quando *=0.00 usa o preço fixo)
        public static bool GlobalPriceRangeFixed = false; // Indica se existe algum artigo com preço fixo na conta
        public static int GlobalFPreco = 0; // Opção do preço escolhido na ficha de registo do artigo
        public static bool GlobalUpdatePrice = false; // Indicador de alteração do preço de um artigo (Entrar na página da alteração de preço, operador ?)
        public static bool GlobalItemOffer = false; // Indicador de associação de oferta a um artigo (Entrar na página da associação de oferta!)
        public static bool GlobalCouponOffer = false; // Indicador de associação de oferta to cartão (página de procura das entidades)
        public static bool GlobalStartRequest = false; // Só para controlar o pedido de autorização, permite que o pedido de autorização funcione 100% 
        public static bool GlobalFixedEmployee = false; // Indicador do empregado fixo para a hora feliz
        public static string GlobalPaymanyObsString = "";

        public static int FamixPlus_PageNumber = 1008;

        /// <summary>
        /// The three dictionaries below are keyed by string and start as null.
        /// </summary>
        public static Dictionary<string, string> GlobalDicFunctionPasswords = null;
        public static Dictionary<string, ReportBE> GlobalDicReportsBE = null;
        public static Dictionary<string, UserVarsBE> GlobalDicUserVars = null;
        public static XConfigPrinterBrBE GlobalXConfigPrinterBrBE = null;

        public static int _globalSelectedSerieId = 0;
        public static int GlobalSelectedDocumentTypeId = 0;
        /// <summary>
        /// Created when the type initializes, so it can be used without a null check.
        /// </summary>
        public static DocumentCounterProvider DocumentsCountersControl = new DocumentCounterProvider();
 
#region ERP_BR_VARIABLES
                
        public static bool GlobalIsBrazil = false; // Opção que indica se a operação do POS para o Brasil está activa
        public static bool GlobalFiscalPrinterBR = false; // Opção que indica se é utilizada impressora fiscal BR
        /// <summary>
        /// Both strings start empty rather than null.
        /// </summary>
        public static string GlobalDigit = "";
        public static string GlobalBuffer = "";


        public static int GlobalTmpMinimumPrice = 0; //Preço mínimo de venda
        public static int GlobalTmpServiceTaxes = 0; //Taxa de serviço activa ?
        /// <summary>
        /// DateTime.MinValue marks the due date as unset.
        /// </summary>
        public static DateTime DueDateInvoice = DateTime.MinValue;

        /// <summary>
        /// Starts as null, not empty like most strings here, so string calls on it need a null
        /// check.
        /// </summary>
        public static string GlobalTmpBrazilVat = null;

        //Load/Unload Place
        public static DateTime LoadPlaceDate = DateTime.MinValue;
        /// <summary>
        /// MinValue marks the unload date as unset, the same way as the load date above.
        /// </summary>
        public static DateTime UnloadPlaceDate = DateTime.MinValue;
        /// <summary>
        /// The carrier and place descriptions start empty, so they can be concatenated before being
        /// filled.
        /// </summary>
        public static string CarrierDescription = "";
        public static string LoadPlaceDescription = string.Empty;
        public static string UnloadPlaceDescription = string.Empty;

        /* Option switchs */
        public static bool GlobalTransactionHistory = false; //gerar histórico de transação caso o documento não esteja em default.
        public static bool GlobalPaymany = false; //opção do paymany entre em funcionamento.
        public static bool GlobalAutoUpdateTables = false; //opção que indica o sincronismo automático de tabelas
        public static bool GlobalGetManualPaymentBR = false; //indica quando se recebe os pagamentos de documentos manuais
        public static bool GlobalSendToCheckingAccount = false;
        public static bool GlobalCancelFiscalCoupon = false;

        /// <summary>
        /// Zero after converting the literal "0".
        /// </summary>
        public static decimal GlobalFiscalRound = Convert.ToDecimal("0");

#endregion
        /// <summary>
        /// Null until an array of hour strings is assigned.
        /// </summary>
        public static string[] GlobalHourList = null;

        public static int TmpOrderEmployeeToClose = 0;
        
        public static List<CustomerAddressBE> GlobalListCustomerAddressBE = null;

        public static List<NcmBE> GlobalListNcmBE = null;
        public static List<CestBE> GlobalListCestBE = null;

        /// <summary>
        /// These two lists start as null and are separate from GlobalListPaymentType and
        /// GlobalListTaxes.
        /// </summary>
        public static List<PaymentTypeBE> ListPaymentECF = null;
        public static List<XConfigTaxesBE> ListTaxesECF = null;
        /// <summary>
        /// All, open and free boards are three separate lists. Nothing here keeps them consistent,
        /// so moving a board between them is up to callers.
        /// </summary>
        public static List<SaleZoneAreaObjectBE> GlobalListAllBoards = null;
        public static List<SaleZoneAreaObjectBE> GlobalListOpenBoards = null;
        public static List<SaleZoneAreaObjectBE> GlobalListFreeBoards = null;

        /// <summary>
        /// Null until a list of document headers is assigned.
        /// </summary>
        public static List<DocumentHeaderBE> GlobalListDocRelations = null;


#region EXT_TRACEABILITY

        //por ficha originar factura, amarrração dos objectos;
        public static Dictionary<Guid, DocumentReferenceBE> GlobalDictionaryDocumentReferences = null;

        //por artigo
        public static Dictionary<Guid, List<ItemSerialNumber>> GlobalDictionaryItemSerialNumbers = new Dictionary<Guid, List<ItemSerialNumber>>();

        //por artigo
        public static Dictionary<Guid, ItemBatch> GlobalDictionaryItemBatchs = new Dictionary<Guid, ItemBatch>();

#endregion


        public static string FiscalData = "";

        /// <summary>
        /// Both prefixes start as empty strings.
        /// </summary>
        public static string GlobalCardPrefix = "";
        public static string GlobalItemPrefix = "";
        public static bool GlobalCardSystem = false;
        public static bool GlobalCardSystemIgnore = false;

        public static bool GlobalCXBlindPending = false;
        /// <summary>
        /// Starts at 0, separately from GlobalBoardNumber.
        /// </summary>
        public static int GlobalTemporaryBoardNumber = 0;

        public static bool GlobalSerieCardsOnly = false; //SerieCards

        public static bool SalesManLine = false;

        /// <summary>
        /// Starts at zero.
        /// </summary>
        public static decimal GlobalItemTotalPrice = Convert.ToDecimal("0"); //quando o artigo tem categoria complementar o seu preço define para todos os complementares.

        public static decimal DivContaCorrection = Convert.ToDecimal("0");
        /// <summary>
        /// Created eagerly, so it is never null by default.
        /// </summary>
        public static TranslateConfigLangBE GlobalTranslateConfigLangBE = new TranslateConfigLangBE();

        public static bool GlobalHideShutdownConfirmation = false;

        public static AirMenuConfig GlobalAirMenuConfig = null;
        
        /// <summary>
        /// Keyed by string and null until built. Note the different naming of the two dictionaries.
        /// </summary>
        public static Dictionary<string, EquipmentBrand> GlobalDictionaryEquipmentBrand = null;
        public static Dictionary<string, EquipmentModel> GlobalDicEquipmentModel = null;

        /// <summary>
        /// These shown-message flags start false. Once set they stay set for the rest of the
        /// process unless code clears them.
        /// </summary>
        public static bool GlobalShownCountersMessage = false;
        
        public static bool GlobalShownMySqlVersionCheck = false;
        public static bool GlobalShownMySqlUserCheck = false;

        public static bool IsBetaTester = false;
        
        public static bool UsingMonoVersion4 = false;

        /// <summary>
        /// Fully qualified to the Brazil entities namespace, and null until configured.
        /// </summary>
        public static Entities.Brazil.NFCeConfigBE GlobalNfceConfig = null;

        /// <summary>
        /// There is one list per printing purpose, each null until loaded. A purpose whose list was
        /// never loaded gives null, not an empty list.
        /// </summary>
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersENVIA = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersSCONTA = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersFCONTA = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersFDIA = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersCDIA = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersMABERTAS = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersCAIXA = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersCAIXAFECHO = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersCONTABILIDADE = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersITEMS = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersREPORTS = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersRECIBO = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersEXTRATO = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersSERIESDISCOUNT = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersPROFIT = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersSERVTAX = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersITEMSBARCODES = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersRECEIPT = null;
        public static List<XConfigDocumentsPrintersBE> GlobalListPrintersUSERCHECK = null;
        /// <summary>
        /// Null until loaded, like the per-purpose printer lists above.
        /// </summary>
        public static List<PrinterVars> GlobalListPrinterVars = null;

        /// <summary>
        /// A string-to-string map that starts as null.
        /// </summary>
        public static Dictionary<string, string> GlobalDictDok = null;


        public static bool PrintQueueToFiles = false;



        /// <summary>
        /// Created empty, so tasks can be added without a null check.
        /// </summary>
        public static List<UpdateItemsTaxesTask> GlobalListItemTaxesTasks = new List<UpdateItemsTaxesTask>();


#region PERMISSIONS

        /// <summary>
        /// The three view-settings dictionaries are created here without a comparer, so their
        /// string keys are ordinal and case-sensitive.
        /// </summary>
        public static Dictionary<string, DefaultViewConfig> GlobalDefaultViewSettings = new Dictionary<string, DefaultViewConfig>();
        public static Dictionary<string, InitialViewConfig> GlobalInitialViewSettings = new Dictionary<string, InitialViewConfig>();
        public static Dictionary<string, FilterAndViewSettings> GlobalFilterAndViewsSettings = new Dictionary<string, FilterAndViewSettings>();

        /// <summary>
        /// Combines three flags with bitwise OR. To test one, mask it: (DefaultUserTaskPermission
        /// &amp; UserTaskPermission.View) != 0 is true for this default.
        /// </summary>
        public static UserTaskPermission DefaultUserTaskPermission = UserTaskPermission.EditTasks | UserTaskPermission.View | UserTaskPermission.EditProjects;

        /// <summary>
        /// Keyed by int and created empty. Indexing a key that is not present throws
        /// KeyNotFoundException, so use TryGetValue for lookups.
        /// </summary>
        public static Dictionary<int, UserTaskPermission> GlobalCurrentUserTaskPermissions = new Dictionary<int, UserTaskPermission>();
        /// <summary>
        /// A nested map with int keys at both levels. The inner dictionary for an outer key must
        /// exist before anything is stored in it.
        /// </summary>
        public static Dictionary<int, Dictionary<int, UserTaskPermission>> GlobalUserTaskPermissions = new Dictionary<int, Dictionary<int, UserTaskPermission>>();
#endregion

        /// <summary>
        /// These attribute, batch type, serial type and production order dictionaries are all
        /// created empty at type initialization.
        /// </summary>
        public static Dictionary<int, ItemAttribute> GlobalDicItemAttribute = new Dictionary<int, ItemAttribute>();

        public static Dictionary<int, BatchType> GlobalBatchTypes  = new Dictionary<int, BatchType>();
        public static Dictionary<int, SerialNumberType> GlobalSerialNumberTypes = new Dictionary<int, SerialNumberType>();
        public static Dictionary<Guid, ProductionOrder> GlobalProductionOrder = new Dictionary<Guid, ProductionOrder>();

        public static bool GlobalUsingCustomerBarDiscount = false;

        /// <summary>
        /// Both price table lists are created empty and are separate objects, so adding to one does
        /// not change the other.
        /// </summary>
        public static List<PriceTable> GlobalListPriceTablesHeaders = new List<PriceTable>();
        public static List<PriceTable> GlobalListActivePriceTables = new List<PriceTable>();

        /// <summary>
        /// Created eagerly, so it is never null by default.
        /// </summary>
        public static ItemAttributeBarcodeMasks ItemAttributeMaskManager = new ItemAttributeBarcodeMasks();

        /// <summary>
        /// A private flag that only GlobalVars code can change. It starts false.
        /// </summary>
        private static bool _isOffline = false;

        /// <summary>
        /// Created eagerly, so callers can read it without a null check.
        /// </summary>
        public static EntityConsentmentQuestion EntityConsentmentQuestions = new EntityConsentmentQuestion();

        /// <summary>
        /// A plain int. A ++ on it from several threads is not atomic, so concurrent updates need a
        /// lock or Interlocked.
        /// </summary>
        private static int _initialLoadCount = 0;
        /// <summary>
        /// Being private, no outside code can lock on this object. Being readonly, every lock
        /// statement that uses it always locks the same instance.
        /// </summary>
        private static readonly object counterLock = new object();

        /// <summary>
        /// Dictionary to ease the lookup process.
        /// </summary>
        public static Dictionary<Type, string> TypeToTableNameMapping = new Dictionary<Type, string>()
{
    { typeof(RalnoRa.Entities.Entity), "entities" },
    { typeof(RalnoRa.Entities.UserBE), "users" },
    { typeof(RalnoRa.Entities.ItemBE), "items" },
    { typeof(RalnoRa.Entities.UserGroupBE), "usersgroups" },
    { typeof(RalnoRa.Entities.SalesZone), "saleszone" },
    { typeof(RalnoRa.Entities.SalesPromoBE), "promo" },
    { typeof(RalnoRa.Entities.WarehouseBE), "xconfigwarehouses" },
    { typeof(RalnoRa.Entities.DocumentCurrencyBE), "xconfigcurrency" },
    { typeof(RalnoRa.Entities.PaymentTypeBE), "xconfigpaymenttypes" },
    { typeof(RalnoRa.Entities.PaymentModeBE), "xconfigpaymentmode" },
    { typeof(RalnoRa.Entities.LoadUnloadPlaceBE), "loadunloadplace" },
    { typeof(RalnoRa.Entities.XDfree01), "XDfree01" },
    { typeof(RalnoRa.Entities.XDfree02), "XDfree02" },
    { typeof(RalnoRa.Entities.XDfree03), "XDfree03" },
    { typeof(RalnoRa.Entities.BusinessAccount), "businessaccounts" },
    { typeof(RalnoRa.Entities.AccountHeadingBE), "accountheadings" },
    { typeof(RalnoRa.Entities.AccountTypeBE), "accounttype" },
    { typeof(RalnoRa.Entities.FixedExpensesAndRevenues), "fixedexpensesandrevenues" },
    { typeof(RalnoRa.Entities.TerminalBE), "xconfigterminals" },
    { typeof(RalnoRa.Entities.SalesDocument), "documentsheaders" },
    { typeof(RalnoRa.Entities.StockDocument), "documentsheaders" },
    { typeof(RalnoRa.Entities.PurchaseDocument), "documentsheaders" },
    { typeof(RalnoRa.Entities.SalesDocumentDetail), "documentsbodys" },
    { typeof(RalnoRa.Entities.XConfigDocumentsSeriesBE), "xconfigdocumentsseries" },
    { typeof(RalnoRa.Entities.XConfigDocumentsCountersBE), "xconfigdocumentscounters" },
    { typeof(RalnoRa.Entities.XConfigCountryBE), "xconfigcountries" },
    { typeof(RalnoRa.Entities.XConfigRegionBE), "xconfigregions" },
    { typeof(RalnoRa.Entities.XConfigTaxCodeBE), "xconfigtaxescodes" },
    { typeof(RalnoRa.Entities.XConfigTaxesBE), "xconfigtaxes" },
    { typeof(RalnoRa.Entities.XConfigTaxGroupBE), "xconfigtaxesgroups" },
    { typeof(RalnoRa.Entities.CRM_HistoryBE), "crm_history" },
    { typeof(RalnoRa.Entities.RMA), "rma" },
    { typeof(RalnoRa.Entities.Equipment), "equipments" },
    { typeof(RalnoRa.Entities.ServiceOrder), "serviceorder" },
    { typeof(RalnoRa.Entities.EntityContactsBE), "CustomersContacts" },
    { typeof(RalnoRa.Entities.ManualCheckingAccount), "documentsheaders" },
    { typeof(RalnoRa.Entities.CompanyInfo), "config" },
    { typeof(RalnoRa.Entities.EntityContract), "entitycontract" },
    { typeof(RalnoRa.Entities.ItemBatch), "ItemBatch" },
    { typeof(RalnoRa.Entities.ItemSerialNumber), "ItemSerialNumber" },
    { typeof(RalnoRa.Entities.Intervention), "Intervention" },
    { typeof(RalnoRa.Entities.CovenantsAgreement), "CustomerCovenantAgreements" },
};

    }
}
