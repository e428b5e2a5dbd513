/*
 * Loads stored settings and lookup data into the shared static fields of GlobalVars. The data
 * covers fiscal, SMS, FTP and payment configs, eco-tax and equipment dictionaries, display
 * settings, favorites, grid filters and views, user task permissions, scale settings and barcode
 * masks. Each loader assigns fresh instances to its fields before filling them, so calling it
 * again discards the earlier contents. Several loaders catch provider errors and log or ignore
 * them, which can leave a field empty or partly filled. Callers must set
 * SolroMex.ClientCountryCode and SystemSettings.CurrentUser first, and must run LoadFavoriteItems
 * before RefreshFavoriteItemsGroup.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;

namespace RalnoRa.Utils
{
       public static partial class GlobalVars
    {
        /// <summary>
        /// GlobalAuttarConfig always gets a new instance, so it is never null afterwards. It is
        /// filled from storage only when the protection check passes and the country code is 55;
        /// otherwise it keeps its default values.
        /// </summary>
        private static void LoadAuttarCTF()
        {
            GlobalAuttarConfig = new AuttarConfig();
            if (FunctionValidation.ValidateFunctionActiveProtection())
            {
                if (SolroMex.ClientCountryCode == 55)
                {
                    try
                    {
                        ConfigProvider configProvider = new ConfigProvider();
                        // The return value is ignored, so when no config is stored the defaults of
                        // the new instance remain in use.
                        configProvider.Get(GlobalAuttarConfig);
                    }
                    catch (Exception error)
                    {
                        // Only the exception message is logged, and loading goes on with the
                        // default config.
                        Log.Write(error.Message.ToString());
                    }
                }
            }
        }

        public static void LoadXD360()
        {
            // The manager is built outside the try, so an exception from its constructor reaches
            // the caller; only failures from Start are logged and swallowed.
            RalnoRa.Business.XD360.XD360Manager manager = new RalnoRa.Business.XD360.XD360Manager();

            try
            {
                manager.Start();
            }
            catch (Exception exp)
            {
                Log.Write(exp);
            }
        }

        /// <summary>
        /// Returns whether consultation mode stays active. With validateCode false the result is
        /// always true. With true, the result is false only when the code verification succeeds,
        /// which lifts the restriction.
        /// </summary>
        public static bool ActivateConsultationMode(bool validateCode)
        {
            // Consultation mode is set before verification, so a failed or skipped check leaves
            // the restricted mode on.
            _consultationMode = true;
            if (validateCode)
            {
                CodeVerificationManager manager = new CodeVerificationManager();
                if (manager.Verify(-9999, null))
                {
                    //Se liberado o usurio consegue usar todo o ralnora;
                    _consultationMode = false;

                    //Se o cara quer usar a parte de consultas ento se estiver no modelo "Pague Por Uso" libero a parte de consultas por 1 ms;
                    if (SolroMex.BusinessModel == XDBusinessModels.PagueUse)
                    {
                        // The end date is the last day of the current month: in February of a leap
                        // year DaysInMonth returns 29, so the date becomes the 29th of that
                        // February.
                        int year = DateTime.Now.Year;
                        int month = DateTime.Now.Month;
                        SolroMex.SetCalculateAPFromSMSCode(new DateTime(year, month, DateTime.DaysInMonth(year, month)));
                    }
                }
            }

            return _consultationMode;
        }

        /// <summary>
        /// carrega a lista de de impostos de produto;
        /// </summary>
        public static void LoadListItemEcoTax()
        {
            // The list is reset before the try, so after a failure it is empty rather than null.
            // The dictionary is only replaced inside the try and may keep an older value.
            GlobalListItemEcoTax = new List<ItemEcoTax>();
            try
            {
                ItemProvider provider = new ItemProvider();
                GlobalListItemEcoTax = provider.GetAllEcoTax();
                // Keys ignore case, so two KeyIds that differ only in letter case collide. Add
                // then throws, the empty catch swallows it, and the dictionary stays partly filled
                // while the list is complete.
                GlobalDictionaryItemEcoTax = new Dictionary<string, ItemEcoTax>(StringComparer.InvariantCultureIgnoreCase);

                for (int i = 0; i < GlobalListItemEcoTax.Count; i++)
                {
                    GlobalDictionaryItemEcoTax.Add(GlobalListItemEcoTax[i].KeyId, GlobalListItemEcoTax[i]);
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Keys use the default case-sensitive comparer, and a repeated KeyId keeps the first brand
        /// read. A failure is logged and leaves the dictionary empty or partial.
        /// </summary>
        private static void BuildEquipmentBrandDictionary()
        {
            //monto o dicionrio de marca de equipamentos; 
            GlobalDictionaryEquipmentBrand = new Dictionary<string, EquipmentBrand>();
            try
            {
                RalnoRa.Data.SimpleObjectProvider<EquipmentBrand> provider = new RalnoRa.Data.SimpleObjectProvider<EquipmentBrand>();
                List<EquipmentBrand> list = provider.GetAll();
                foreach (var item in list)
                {
                    if (!GlobalDictionaryEquipmentBrand.ContainsKey(item.KeyId))
                    { GlobalDictionaryEquipmentBrand.Add(item.KeyId, item); }
                }
            }
            catch (System.Exception exp)
            {
                Log.Write(exp);
            }
        }

        /// <summary>
        /// Builds the same kind of dictionary as the brand loader, for models: the first model wins
        /// for each KeyId, and errors are logged.
        /// </summary>
        private static void BuildEquipmentModelDictionary()
        {
            //monto o dicionrio de modelos de equipamentos; 
            GlobalDicEquipmentModel = new Dictionary<string, EquipmentModel>();
            try
            {
                RalnoRa.Data.SimpleObjectProvider<EquipmentModel> provider = new RalnoRa.Data.SimpleObjectProvider<EquipmentModel>();
                List<EquipmentModel> list = provider.GetAll();
                foreach (var item in list)
                {
                    if (!GlobalDicEquipmentModel.ContainsKey(item.KeyId))
                    {
                        GlobalDicEquipmentModel.Add(item.KeyId, item);
                    }
                }
            }
            catch (System.Exception exp)
            {
                Log.Write(exp);
            }
        }

        /// <summary>
        /// metodo para carregar alguns configs do ralnora;
        /// SmsConfig - Config utilizado pela ferramenta de envio de sms;
        /// FTPRepositoryConfig - Config utilizado para fazer o upload de anexos de produto;
        /// </summary>
        private static void LoadOtherConfigs()
        {
            // There is no try here, so a provider exception reaches the caller. The SMS, FTP and
            // e-invoicing configs are always new instances whose defaults remain when nothing is
            // stored, because Get's result is ignored.
            GlobalSMSConfig = new SmsConfig();
            RalnoRa.Data.ConfigProvider provider = new RalnoRa.Data.ConfigProvider();
            provider.Get(GlobalSMSConfig);

            // The Brazilian fiscal configs are loaded only for country code 55, and the Angolan
            // electronic invoicing settings only for 244; for other countries they stay unset.
            if (SolroMex.ClientCountryCode == 55)
            {
                GlobalNfceConfig = new Entities.Brazil.NFCeConfigBE();
                provider.Get(GlobalNfceConfig);
                GlobalNfeConfig = new Entities.Brazil.NFeConfigBE();
                provider.Get(GlobalNfeConfig);
                GlobalNfseConfig = new Entities.Brazil.NFSeConfigBE();
                provider.Get(GlobalNfseConfig);
                GlobalBrazilFiscalConfig = new Entities.Brazil.BrazilFiscalConfigBE();
                provider.Get(GlobalBrazilFiscalConfig);
                // Stays null while no Pix configuration is stored.
                var pixConfig = new Entities.Brazil.Pix.PixConfig();
                // Get's boolean result decides between keeping the filled object and null.
                GlobalPixConfig = provider.Get(pixConfig) ? pixConfig : null;
            }
            if (SolroMex.ClientCountryCode == 244)
            {
                GlobalAGTSettings = new AgtGeneralSettings();
                provider.Get(GlobalAGTSettings);
            }


            // Loaded for every country, after the country-specific blocks.
            GlobalFTPRepositoryConfig = new FTPRepositoryConfig();
            provider.Get(GlobalFTPRepositoryConfig);

            GlobalEInvoicingConfig = new EInvoicingConfig();
            provider.Get(GlobalEInvoicingConfig);
        }

        public static void LoadItemGroupDisplaySettings()
        {
            //Carrega as configuraes de exibio de grupo de produtos;
            try
            {
                ConfigProvider provider = new ConfigProvider();
                List<ItemGroupDisplaySettings> list = provider.GetAll<ItemGroupDisplaySettings>("ItemGroupDisplaySettings");
                // Keys are group ids. A repeated id makes Add throw, and the catch then skips the
                // item display block, so GlobalItemDisplaySettings keeps whatever value it had
                // before.
                GlobalItemGroupDisplaySettings = new Dictionary<int, ItemGroupDisplaySettings>();
                for (int i = 0; i < list.Count; i++)
                {
                    GlobalItemGroupDisplaySettings.Add(list[i].ItemGroupId, list[i]);
                }
                List<ItemDisplaySettings> itemDisplayList = provider.GetAll<ItemDisplaySettings>("ItemDisplaySettings");
                GlobalItemDisplaySettings = new Dictionary<string, ItemDisplaySettings>();
                for (int i = 0; i < itemDisplayList.Count; i++)
                {
                    // A repeated ItemKeyId throws here as well and is logged, which leaves this
                    // dictionary partly filled.
                    GlobalItemDisplaySettings.Add(itemDisplayList[i].ItemKeyId, itemDisplayList[i]);
                }
            }
            catch (Exception exp)
            {
                Log.Write(exp);
            }
        }

        /// <summary>
        /// metodo para carregar os produtos "preferidos"
        /// </summary>
        public static void LoadFavoriteItems()
        {
            try
            {
                // When Get reports no stored favorites, the object is replaced with a fresh one to
                // drop anything partly filled. Any exception leads to the same result, so
                // GlobalFavoriteItems is never null after this method.
                GlobalFavoriteItems = new FavoriteItemsConfig();
                ConfigProvider provider = new ConfigProvider();
                if (!provider.Get(GlobalFavoriteItems))
                {
                    GlobalFavoriteItems = new FavoriteItemsConfig();
                }
            }
            catch
            {
                GlobalFavoriteItems = new FavoriteItemsConfig();
            }
        }

        /// <summary>
        /// metodo para adicionar o grupo de "Produtos preferidos" caso exista algum favorito;
        /// </summary>
        public static void RefreshFavoriteItemsGroup()
        {
            // A group with Id int.MaxValue stands for the favorites group. It is added at position
            // 0 so it is listed first, and only while favorites exist. The existence checks keep
            // repeated calls from adding or removing it twice. FavoriteItemList and
            // GlobalListItemGroups must already be non-null.
            if (GlobalFavoriteItems != null)
            {
                if(GlobalFavoriteItems.FavoriteItemList.Count > 0)
                {
                    if(!GlobalListItemGroups.Exists(x=>x.Id == int.MaxValue))
                    {
                        // The label is translated text, converted to upper case.
                        GlobalListItemGroups.Insert(0, new ItemGroupBE() { Id = int.MaxValue, Description = Language.Translate(38066).ToUpper() });
                    }
                } 
                if (GlobalFavoriteItems.FavoriteItemList.Count == 0)
                {
                    if(GlobalListItemGroups.Exists(x=>x.Id == int.MaxValue))
                    {
                        // Removes the single entry that carries the reserved Id.
                        GlobalListItemGroups.Remove(GlobalListItemGroups.FirstOrDefault(x => x.Id == int.MaxValue));
                    }               
                }                
            }
        }

        /// <summary>
        /// carrega todos os filtros e configuraes das grids;
        /// </summary>
        public static void LoadFilterAndViewsSettings()
        {
            // All three dictionaries are reset up front, so after any failure below they are empty
            // or partial, never stale.
            GlobalDefaultViewSettings = new Dictionary<string, DefaultViewConfig>();
            GlobalInitialViewSettings = new Dictionary<string, InitialViewConfig>();
            GlobalFilterAndViewsSettings = new Dictionary<string, FilterAndViewSettings>();

            FilterAndViewSettingsProvider provider = new FilterAndViewSettingsProvider();
            // This lookup sits outside the try and needs CurrentUser to be set, so an error here
            // reaches the caller. Filters and views are fetched for both the user's id and group
            // id.
            List<FilterAndViewSettings> list = provider.GetAllFiltersAndViews(SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId);

            for (int i = 0; i < list.Count; i++)
            {
                var filterView = list[i];
                // When two entries share a Guid, the first one read is kept.
                if (!GlobalFilterAndViewsSettings.ContainsKey(filterView.Guid))
                {
                    GlobalFilterAndViewsSettings.Add(filterView.Guid, filterView);
                }
            }

            // A repeated view Id makes Add throw. The empty catch then stops loading, so later
            // default or initial views are missing without any log entry.
            try
            {
            ConfigProvider configProvider = new ConfigProvider();
            //wiew Default
            List<DefaultViewConfig> listDefaultViews = configProvider.GetDefaultViews(SystemSettings.CurrentUser.Id);
            //view Initial
            List<InitialViewConfig> listInitialViews = configProvider.GetInitialViews(SystemSettings.CurrentUser.Id);

            //Carregando as views default;
            for (int i = 0; i < listDefaultViews.Count; i++)
            {
                var defaultViewConfig = listDefaultViews[i];
                GlobalDefaultViewSettings.Add(defaultViewConfig.Id, defaultViewConfig);
            }

            //Carregando as views InitialViews;
            for (int i = 0; i < listInitialViews.Count; i++)
            {
                var initialViewConfig = listInitialViews[i];
                GlobalInitialViewSettings.Add(initialViewConfig.Id, initialViewConfig);
            }
            }catch(Exception)
            {                
            }
        }

        /// <summary>
        /// metodo para carregar as permisses dos usurios;
        /// </summary>
        public static void LoadUserTasksPermissions()
        {
            try
            {
                // Builds two maps: the current user's permissions keyed by task resource id, and
                // every user's permissions keyed first by user id.
                GlobalCurrentUserTaskPermissions = new Dictionary<int, UserTaskPermission>();
                GlobalUserTaskPermissions = new Dictionary<int, Dictionary<int, UserTaskPermission>>();

                var provider = new RalnoRa.Data.Providers.UserTaskPermissionConfigProvider();
                var list = provider.GetAll();
                //criando o dicionrio de acesso;
                foreach (var config in list)
                {
                    // For the current user the first permission read for a task wins.
                    if (config.UserId == SystemSettings.CurrentUser.Id && !GlobalCurrentUserTaskPermissions.ContainsKey(config.TaskResourceId))
                        GlobalCurrentUserTaskPermissions.Add(config.TaskResourceId, config.Permission);

                    // Unlike the line above, this Add has no duplicate check. A repeated task for
                    // the same user throws, and the catch logs it and ends the loop, so the
                    // remaining entries are not loaded.
                    if (GlobalUserTaskPermissions.ContainsKey(config.UserId))
                        GlobalUserTaskPermissions[config.UserId].Add(config.TaskResourceId, config.Permission);
                    else
                        GlobalUserTaskPermissions.Add(config.UserId, new Dictionary<int, UserTaskPermission>() { { config.TaskResourceId, config.Permission } });
                }

            }
            catch (Exception exp)
            {
                Log.Write(exp);
            }
        }

        private static void LoadScaleConfiguration()
        {
            GlobalScaleConfiguration = new ScaleConfiguration();
            var configProvider = new ConfigProvider();
            if (!configProvider.Get(GlobalScaleConfiguration))
            {
                // Null signals that no scale is configured, so readers of GlobalScaleConfiguration
                // must check for null.
                GlobalScaleConfiguration = null;
            }
        }

        private static void LoadItemAttributeBarcodeMasks()
        {
            ItemAttributeMaskManager = new ItemAttributeBarcodeMasks();
            var configProvider = new ConfigProvider();
            // Get's result is ignored, so when nothing is stored the new, default instance is
            // used.
            configProvider.Get(ItemAttributeMaskManager);
            if (ItemAttributeMaskManager != null && ItemAttributeMaskManager.ListBarcodeMasks != null)
            {
                foreach (var mask in ItemAttributeMaskManager.ListBarcodeMasks)
                {
                    // Each mask prepares its own attribute list from the loaded settings before
                    // the masks are used.
                    mask.FillListAttributes();
                }
            }
        }
    }
}
