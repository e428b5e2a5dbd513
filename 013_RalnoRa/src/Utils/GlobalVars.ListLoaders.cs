using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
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
    /// The globals of fiscal configurations of Brazil and Angola, service-tax overrides,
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
        public static Entities.CashKeeperConfig GlobalCashKeeperConfig = null;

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
        /// <summary>Asks the program to show the tax free settings (the back office's window).</summary>
        public static event EventHandler<System.ComponentModel.CancelEventArgs> ShowTaxFreeSettingsRequest;

        /// <summary>
        /// Angolan electronic invoicing needs the AGT settings with both keys.
        /// </summary>
        public static bool IsElectronicInvoiceAOConfigured
        {
            get { return GlobalAGTSettings != null && !string.IsNullOrWhiteSpace(GlobalAGTSettings.PrivateKey) && !string.IsNullOrWhiteSpace(GlobalAGTSettings.PublicKey); }
        }

        /// <summary>
        /// Reads the AGT settings where nothing has read them yet: the start reads them only on an Angolan licence.
        /// </summary>
        public static void LoadAGTSettingsIfMissing()
        {
            if (GlobalAGTSettings != null)
                return;
            var settings = new AgtGeneralSettings();
            new ConfigProvider().Get(settings);
            GlobalAGTSettings = settings;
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

        /// <summary>
        /// The online listing plug-in is running (set by the plug-in when it starts).
        /// </summary>
        public static bool ListingPluginOnline { get; set; }

        /// <summary>
        /// Multibanco references may be issued: the module is licensed and a valid service is chosen.
        /// </summary>
        public static bool IsMBReferenceReadyToUse
        {
            get { return MBReferenceService != null && SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.MBReferenceService); }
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

        /// <summary>
        /// Puts a customer whose code changed back in the in-memory lists: the one held under the
        /// old code is replaced.
        /// </summary>
        public static void AddEntityToMemory(Entity entity, string oldKeyId)
        {
            if (entity == null) return;
            if (!string.IsNullOrEmpty(oldKeyId) && oldKeyId != entity.KeyId)
            {
                GlobalListEntity?.RemoveAll(x => x.KeyId == oldKeyId);
                GlobalDictionaryEntities?.Remove(oldKeyId);
            }
            AddEntityToMemory(entity);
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
        /// The names shown for the device drivers, indexed by the driver number stored in the
        /// terminal (drawer, display, scale) or the printer (kitchen printers; 0 is no driver).
        /// Displays and checkout scales are known only by number. The printers' port lists offer
        /// the system's printers to the OS printer driver and the device ports to the others.
        /// </summary>
        public static void LoadListDrivers()
        {
            DrawerDriversList = Enum.GetNames(typeof(RalnoRa.PosDevices.DrawersDrivers));
            KitchenPrintersDriversList = new[] { string.Empty }.Concat(Enum.GetNames(typeof(Constant.DriversId))).ToArray();
            KitchenPrintersOSDependable = new List<int> { (int)Constant.DriversId.OSPRINTER };
            KitchenPrintersDirectDependable = Enum.GetValues(typeof(Constant.DriversId)).Cast<int>().Where(d => d != (int)Constant.DriversId.OSPRINTER).ToList();
            DisplayDriversList = Enumerable.Range(0, 42).Select(i => i == 0 ? string.Empty : i.ToString()).ToArray();
            TradeBalanceDriversList = Enumerable.Range(0, 45).Select(i => i == 0 ? string.Empty : i.ToString()).ToArray();
        }

        public static void LoadPaymentConfig()
        {
            GlobalPaymentConfigBE = new PaymentConfigBE();
            new ConfigProvider().Get(GlobalPaymentConfigBE);
        }

        public static void LoadInBoxConfig()
        {
            GlobalInboxConfigBE = new InboxConfigBE();
            new ConfigProvider().Get(GlobalInboxConfigBE);
        }

        public static void LoadCashDroConfig()
        {
            GlobalCashDroConfig = new CashDroConfig();
            new ConfigProvider().Get(GlobalCashDroConfig);
        }

        /// <summary>
        /// The taxes, their types, codes and groups, and the countries the tax screens look up.
        /// </summary>
        public static void LoadTaxes()
        {
            LoadListCountries();
            GlobalListTaxes = new TaxProvider().GetAll();
            GlobalListTaxesTypes = new TaxTypeProvider().GetAll();
            GlobalListTaxesCodes = new TaxCodeProvider().GetAll();
            GlobalListTaxesGroups = new TaxGroupProvider().GetAll();
        }

        public static void LoadWarehouses()
        {
            GlobalListWarehouses = WarehouseBO.GetInstance().GetList(false);
        }

        public static void LoadListPaymentModes()
        {
            GlobalListPaymentMode = new PaymentModeProvider().GetAll();
        }

        /// <summary>
        /// The item groups with their display settings, and the favourites group at the head when
        /// there are favourite items.
        /// </summary>
        public static void LoadListItemGroups()
        {
            GlobalListItemGroups = new ItemGroupProvider().GetAll();
            LoadItemGroupDisplaySettings();
            LoadFavoriteItems();
            RefreshFavoriteItemsGroup();
        }

        /// <summary>The items and their groups, as a program loads them at start.</summary>
        public static void LoadListItemsAndGroups()
        {
            LoadListItemGroups();
            LoadListItemBE();
        }

        /// <summary>
        /// The discount templates: every concrete type of this library that implements
        /// IDiscountObjectTemplate.
        /// </summary>
        public static void LoadAdvancedDiscountTemplatesList()
        {
            GlobalListAdvancedDiscountTemplates = typeof(GlobalVars).Assembly.GetTypes()
                .Where(t => typeof(IDiscountObjectTemplate).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface).ToList();
        }

        public static void LoadListHappyHour()
        {
            GlobalListHappyHour = HappyHourBO.GetInstance().GetAllHappyHours();
        }

        public static void LoadListOfferSystem()
        {
            GlobalListOfferBE = XConfigOfferSystemBO.GetInstance().GetAllOfferSystem();
        }

        /// <summary>
        /// The lines of the day's open tables that go to the kitchen scale (item type 1), as the
        /// kitchen-weight manager adds them when orders are sent.
        /// </summary>
        public static void LoadListKitchenWeight()
        {
            GlobalListKitchenWeight = Db.GetKitchenWeightDocumentBody(DateTime.Now, string.Empty)
                .Where(line => line.ItemType == (int)ItemType.Weight)
                .Select(line => new KitchenWeightBE
                {
                    BoardNumber = line.SaleZoneAreaObjectId,
                    BodyGuid = line.Guid,
                    EmployeeId = line.CreationUserId,
                    ItemDescription = line.ItemDescription,
                    ItemGroupId = line.ItemGroupId,
                    Quantity = line.Quantity
                }).ToList();
        }

        public static void LoadListFixedExpensesAndRevenues()
        {
            GlobalListFixedExpensesAndRevenues = new List<FixedExpensesAndRevenues>();
            foreach (DataRow row in Db.CurrentDatabase.GetDataTable("Select * From FixedExpensesAndRevenues Order By Id;").Rows)
            {
                GlobalListFixedExpensesAndRevenues.Add(DataRowMapper.Fill<FixedExpensesAndRevenues>(row));
            }
        }

        public static void LoadListEmployees()
        {
            GlobalListEmployee = new UserProvider().GetAll();
        }

        public static void LoadListLoadUnloadPlace()
        {
            GlobalListLoadUnloadPlace = new LoadUnloadAddressProvider().GetAll();
        }

        public static void LoadListXConfigDocumentsTypes()
        {
            GlobalListXConfigDocumentsTypes = new DocumentTypeProvider().GetAll();
            LoadListDocumentTypes2();
        }

        /// <summary>
        /// The document types (one per EDocumentType from Sales on, in its order, so the list is indexed
        /// by it; the sales keyed DOC_RECAP_TYPE_SAL) and last the quotes (DOC_NATURE_ORCAMENTO), each
        /// with the natures of the configured document types of its kind.
        /// </summary>
        public static void LoadListDocumentTypes2()
        {
            var types = new List<DocumentType>();
            foreach (EDocumentType id in Enum.GetValues(typeof(EDocumentType)).Cast<EDocumentType>().Where(x => (int)x >= 0).Distinct().OrderBy(x => (int)x))
            {
                var configured = GlobalListXConfigDocumentsTypes.Where(x => x.DocumentType == (int)id);
                types.Add(new DocumentType { Id = id, KeyId = id == EDocumentType.Sales ? GlobalConsts.DOC_RECAP_TYPE_SAL : id.ToString(), Description = id.ToString(), DocumentNatures = NaturesOf(configured) });
            }
            types.Add(new DocumentType
            {
                Id = EDocumentType.Sales,
                KeyId = GlobalConsts.DOC_NATURE_ORCAMENTO,
                Description = "ORC",
                DocumentNatures = NaturesOf(GlobalListXConfigDocumentsTypes.Where(x => x.DocumentType == (int)EDocumentType.Sales && x.Group == "DocumentStageOpen"))
            });
            GlobalListDocumentTypes2 = types;
        }

        private static List<DocumentNature> NaturesOf(IEnumerable<XConfigDocumentsTypesBE> documentTypes)
        {
            return documentTypes.Where(x => !string.IsNullOrEmpty(x.InvoiceType)).GroupBy(x => x.InvoiceType).Select(x => new DocumentNature
            {
                KeyId = x.Key,
                Description = x.First().Description,
                IsInvoiceSheet = x.First().IsInvoice() && x.Key != "FR",
                RecapType = x.Key == "FR" ? DocumentRecapType.InvoiceReceipts : x.Key == "PF" ? DocumentRecapType.ProFormaIntrastat
                    : x.First().IsInvoice() ? DocumentRecapType.Invoices : DocumentRecapType.InternalDocuments
            }).ToList();
        }

        public static void LoadListTerminals()
        {
            GlobalListTerminals = new TerminalProvider().GetAll().Select(t => new TerminalIdentification(t.Id, t.Description, t.IdShop)).ToList();
        }

        public static void LoadListItemTypes()
        {
            GlobalListItemTypeBE = new List<ItemTypeBE>();
            foreach (DataRow row in Db.CurrentDatabase.GetDataTable("Select Id, Description From XConfigItemsTypes Order By Id;").Rows)
            {
                GlobalListItemTypeBE.Add(new ItemTypeBE(Convert.ToInt32(row["Id"]), row["Description"].ToString()));
            }
        }

        public static void LoadListItemBarcodeTypes()
        {
            GlobalListItemBarcodeTypeBE = Enum.GetValues(typeof(BarcodeTypeEnum)).Cast<BarcodeTypeEnum>().Distinct()
                .Select(type => new ItemBarcodeTypeBE((int)type, type.GetEnumDisplayName())).ToList();
        }

        /// <summary>
        /// The contacts of every customer (table CustomersContacts, whose CustomerKeyId is the
        /// contact's EntityKeyId).
        /// </summary>
        public static void LoadListCustomerContacts()
        {
            GlobalListAllEntityContacts = new List<EntityContactsBE>();
            foreach (DataRow row in Db.CurrentDatabase.GetDataTable("Select *, CustomerKeyId As EntityKeyId From CustomersContacts Order By Id;").Rows)
            {
                GlobalListAllEntityContacts.Add(DataRowMapper.Fill<EntityContactsBE>(row));
            }
        }

        /// <summary>
        /// The barcodes by code, in the form the barcode reader looks them up: upper case, with
        /// apostrophes, accents and underscores read as '-'. The first item wins a repeated code.
        /// </summary>
        public static void BuildItemBarcodesDictionary()
        {
            GlobalDictionaryItemBarcodes = new Dictionary<string, ItemBarcodeBE>();
            foreach (ItemBarcodeBE barcode in GlobalListItemBarcodeBE ?? new List<ItemBarcodeBE>())
            {
                if (string.IsNullOrEmpty(barcode.Barcode)) continue;
                string key = barcode.Barcode.ToUpper().Replace("'", "-").Replace("´", "-").Replace("`", "-").Replace("_", "-");
                if (!GlobalDictionaryItemBarcodes.ContainsKey(key))
                    GlobalDictionaryItemBarcodes.Add(key, barcode);
            }
        }

        /// <summary>
        /// The external database connections by their Guid.
        /// </summary>
        public static void BuildExtConnDictionary()
        {
            GlobalDictionaryExtConn = new Dictionary<string, ExternalConnectionConfig>();
            foreach (ExternalConnectionConfig connection in new ConfigProvider().GetAll<ExternalConnectionConfig>())
            {
                if (connection.Guid != null && !GlobalDictionaryExtConn.ContainsKey(connection.Guid))
                    GlobalDictionaryExtConn.Add(connection.Guid, connection);
            }
        }

        /// <summary>
        /// The extra-field tables defined for each entity type (settings of AssetsType ExtraTable),
        /// by the name of the type and then by the table's name.
        /// </summary>
        public static void BuildExtraTablesDictionary()
        {
            GlobalDictionaryExtraTablesByType = new Dictionary<string, Dictionary<string, ExtraFieldsTable>>();
            foreach (string data in ReadExtraSettings(AssetsType.ExtraTable))
            {
                ExtraFieldsTable table = JsonConvert.DeserializeObject<ExtraFieldsTable>(data);
                if (table == null || table.TypeName == null || table.Name == null) continue;
                if (!GlobalDictionaryExtraTablesByType.ContainsKey(table.TypeName))
                    GlobalDictionaryExtraTablesByType.Add(table.TypeName, new Dictionary<string, ExtraFieldsTable>());
                GlobalDictionaryExtraTablesByType[table.TypeName][table.Name] = table;
            }
        }

        /// <summary>
        /// The extra fields (settings of AssetsType ExtraField) by their table and then by name.
        /// </summary>
        public static void BuildExtraFieldsDictionary()
        {
            GlobalDictionaryExtraFieldsByTable = new Dictionary<string, Dictionary<string, EntityExtraField>>();
            foreach (string data in ReadExtraSettings(AssetsType.ExtraField))
            {
                EntityExtraField field = JsonConvert.DeserializeObject<EntityExtraField>(data);
                if (field == null || field.TableName == null || field.Name == null) continue;
                if (!GlobalDictionaryExtraFieldsByTable.ContainsKey(field.TableName))
                    GlobalDictionaryExtraFieldsByTable.Add(field.TableName, new Dictionary<string, EntityExtraField>());
                GlobalDictionaryExtraFieldsByTable[field.TableName][field.Name] = field;
            }
        }

        private static List<string> ReadExtraSettings(AssetsType type)
        {
            DataTable table = Db.CurrentDatabase.GetDataTable("Select Data From ExtraTablesAndFieldsSettings Where AssetsType = @p_type;",
                new IDbDataParameter[] { Db.CurrentDatabase.CreateParameter("@p_type", (int)type) });
            return table == null ? new List<string>() : table.Rows.Cast<DataRow>().Where(r => !r.IsNull("Data")).Select(r => r["Data"].ToString()).ToList();
        }

        /// <summary>
        /// Pictures stored by the first resource manager hold a serialized Bitmap; each is stored
        /// again as an encoded image, stamped with the current manager version. Older rows that
        /// already hold an encoded image only get the current version, so each row is looked at
        /// once.
        /// </summary>
        public static void ConvertBitmapsToJpgStreams()
        {
            int version = GlobalResourceManagerConfiguration.ResourceManagerVersion;
            DataTable table = Db.CurrentDatabase.GetDataTable("Select Id From Resources Where ManagerVersion < @p_version;",
                new IDbDataParameter[] { Db.CurrentDatabase.CreateParameter("@p_version", version) });
            if (table == null) return;
            PictureResourceManager manager = new PictureResourceManager();
            ResourceProvider<byte[]> provider = new ResourceProvider<byte[]>();
            foreach (DataRow row in table.Rows)
            {
                try
                {
                    Guid id = new Guid(row["Id"].ToString());
                    System.Drawing.Bitmap bitmap = null;
                    try
                    {
                        bitmap = DatabaseResourceManager.ByteArrayToObject(provider.Get(id)?.Content) as System.Drawing.Bitmap;
                    }
                    catch (System.Runtime.Serialization.SerializationException)
                    {
                        // An encoded image, not a serialized object.
                    }
                    if (bitmap != null)
                        manager.UpdatePicture(id, bitmap);
                    else
                        Db.CurrentDatabase.ExecuteCommand("Update Resources Set ManagerVersion = @p_version Where Id = @p_id;",
                            Db.CurrentDatabase.CreateParameter("@p_version", version), Db.CurrentDatabase.CreateParameter("@p_id", row["Id"].ToString()));
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }
        }

        /// <summary>
        /// Starts the service that exchanges changes with the other terminals. It is not registered
        /// with DataOperationsManager: its own OnCreate/OnUpdate/OnDelete notify the local
        /// listeners there before sending.
        /// </summary>
        public static void LoadXDSync()
        {
            GlobalSyncService = new XDDataSyncService();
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
