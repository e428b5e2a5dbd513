using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Loyalty_Processor;
using RalnoRa.Scales;
using RalnoRa.Business;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The 2025 globals: fiscal configurations of Brazil and Angola, service-tax overrides,
    /// reference-payment services and the list loaders the start-up sequence calls.
    /// </summary>
    public static partial class GlobalVars
    {
        public static BrazilFiscalConfigBE GlobalBrazilFiscalConfig = null;
        public static NFeConfigBE GlobalNfeConfig = null;
        public static NFSeConfigBE GlobalNfseConfig = null;
        public static AgtGeneralSettings GlobalAGTSettings = null;
        public static RalnoRa.Entities.Brazil.Pix.PixConfig GlobalPixConfig = null;
        public static RalnoRa.Entities.Brazil.PediZap.PediZapConfig GlobalPediZapConfig = null;

        /// <summary>
        /// Test and beta switches of this run (the programs set them from their configuration).
        /// </summary>
        public static SpecialSettings SpecialSettings = new SpecialSettings();

        /// <summary>
        /// Service tax forced for the current table: a percentage or an amount; -1 is none.
        /// </summary>
        public static decimal ForcedServiceTax = -1;
        public static decimal ForcedServiceTaxValue = -1;

        public static bool GlobalCalculateServiceTax = false;

        /// <summary>
        /// Writes the TEF (card terminal) exchanges to the log.
        /// </summary>
        public static bool LogTEF = false;

        public static List<DocumentNature> GlobalListDocumentNatures = new List<DocumentNature>();

        public static List<IMBReferenceService> GlobalListMBReferenceService = new List<IMBReferenceService>();

        public static event EventHandler<RubyMaximaConfigEventArgs> RubyMaximaConfigRequest;
        public static event EventHandler<TaxFreeSummaryEventArgs> TaxFreeSummaryRequest;

        /// <summary>
        /// Angolan electronic invoicing needs the AGT settings with both keys.
        /// </summary>
        public static bool IsElectronicInvoiceAOConfigured
        {
            get { return GlobalAGTSettings != null && !string.IsNullOrWhiteSpace(GlobalAGTSettings.PrivateKey) && !string.IsNullOrWhiteSpace(GlobalAGTSettings.PublicKey); }
        }

        public static bool IsLoyaltySystemActive
        {
            get { return LoyaltyProcessor.Current != null && LoyaltyProcessor.Current.Active; }
        }

        /// <summary>
        /// The first reference-payment service that is valid; null without one.
        /// </summary>
        public static IMBReferenceService MBReferenceService
        {
            get { return GlobalListMBReferenceService.FirstOrDefault(x => x != null && x.IsValid); }
        }

        public static void OnRubyMaximaConfigRequest(object sender, RubyMaximaConfigEventArgs e)
        {
            RubyMaximaConfigRequest?.Invoke(sender, e);
        }

        public static void ShowTaxFreeSummary(object sender, TaxFreeSummaryEventArgs e)
        {
            TaxFreeSummaryRequest?.Invoke(sender, e);
        }

        /// <summary>
        /// Adds a customer read or created elsewhere to the in-memory lists, replacing the one with
        /// the same KeyId.
        /// </summary>
        public static void AddEntityToMemory(Entity entity)
        {
            if (entity == null) return;
            if (GlobalListEntity == null) GlobalListEntity = new List<Entity>();
            int index = GlobalListEntity.FindIndex(x => x.KeyId == entity.KeyId);
            if (index >= 0) GlobalListEntity[index] = entity;
            else GlobalListEntity.Add(entity);
            if (GlobalDictionaryEntities == null) GlobalDictionaryEntities = new Dictionary<string, Entity>();
            GlobalDictionaryEntities[entity.KeyId] = entity;
        }

        public static void LoadCurrency()
        {
            LoadCurrency(null);
        }

        /// <summary>
        /// Loads the currencies; the company's default currency (the first one without it) becomes
        /// the current one.
        /// </summary>
        public static void LoadCurrency(DbUniversal context)
        {
            GlobalCurrencyList = (context == null ? new CurrencyProvider() : new CurrencyProvider(context)).GetAll();
            DocumentCurrencyBE currency = GlobalCurrencyList.FirstOrDefault(x => GlobalXConfigBE != null && x.Id == GlobalXConfigBE.DefaultCurrency) ?? GlobalCurrencyList.FirstOrDefault();
            GlobalCurrency = currency;
            GlobalActualCurrency = currency;
        }

        public static void LoadListPaymentTypes()
        {
            LoadListPaymentTypes(null);
        }

        public static void LoadListPaymentTypes(DbUniversal context)
        {
            GlobalListPaymentType = (context == null ? new PaymentTypeProvider() : new PaymentTypeProvider(context)).GetAll();
        }

        public static void LoadListPromos()
        {
            GlobalListCampaign = new CampaignProvider().GetAll(DateTime.Now, true);
        }

        public static void LoadListXConfigDocumentsCounters()
        {
            GlobalListXConfigDocumentsCounters = new DocumentCounterProvider().GetAll();
        }

        public static void LoadListCountries()
        {
            GlobalListCountries = new TaxCountryProvider().GetAll();
        }

        public static void LoadListRegions()
        {
            GlobalListRegions = new TaxRegionProvider().GetAll();
        }

        public static void LoadSaleZones()
        {
            GlobalListSalesZones = new SalesZoneProvider().GetAll();
        }

        public static void LoadListItemsUnits()
        {
            GlobalListItemUnit = new ItemUnitProvider().GetAll();
        }

        public static void LoadListSeriesDiscounts()
        {
            GlobalListSeriesDiscount = new SeriesDiscountProvider().GetAll();
        }

        public static void LoadListBusinessAccount()
        {
            GlobalListBusinessAccount = new BusinessAccountProvider().GetAll();
        }

        public static void LoadListAccountHeading()
        {
            GlobalListAccountHeading = new AccountHeadingProvider().GetAll();
        }

        public static void LoadListAccountCategories()
        {
            GlobalListAccountCategories = new AccountCategoryProvider().GetAll();
        }

        public static void LoadListAccountType()
        {
            GlobalListAccountType = new AccountTypeProvider().GetAll();
        }

        public static void LoadListBalanceType()
        {
            GlobalListBalanceType = new BalanceTypeProvider().GetAll();
        }

        public static void LoadListEmployeeGroup()
        {
            GlobalListEmployeeGroup = new UserGroupProvider().GetAll();
        }

        public static void LoadListXConfigDocumentsSeries()
        {
            GlobalListXConfigDocumentsSeries = new DocumentSeriesProvider().GetAll();
        }

        public static void LoadSchedulerResources()
        {
            GlobalListSchedulerResources = new System.ComponentModel.BindingList<SchedulerResourceBE>(new SchedulerResourceProvider().GetAll());
        }

        public static void LoadListCustomerAddresses()
        {
            GlobalListAllEntityAddresses = new EntityAddressProvider().GetAll();
        }

        public static void LoadUpdateItemTaxesTasks()
        {
            GlobalListItemTaxesTasks = new AppTaskProvider().GetUpdateItemsTaxesTasks();
        }

        /// <summary>
        /// The customers by KeyId.
        /// </summary>
        public static void BuildEntitiesDictionary()
        {
            GlobalDictionaryEntities = new Dictionary<string, Entity>();
            foreach (Entity entity in GlobalListEntity ?? new List<Entity>())
            {
                if (entity != null && entity.KeyId != null) GlobalDictionaryEntities[entity.KeyId] = entity;
            }
        }
    }
}
