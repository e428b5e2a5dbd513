/*
 * Builds a full OpenDelivery merchant model from local products and sends it to the platform as
 * one background job. Upload registers a single background process under a static id and hands it
 * a tuple of config, API client and items. UploadMenu runs on that process. It organizes local
 * data, then builds items, option groups, offers, categories, menus and services in that order,
 * each step feeding ids or lists to the next. References between these parts are validated before
 * any network call, and only then is the merchant sent and its status set to AVAILABLE. Image URLs
 * are resolved per item through a file uploader that is created on first use.
 */
using MessagingToolkit.QRCode.Codec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.MarketPlace;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMerchant;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu;
using RalnoRa.Entities.Brazil.Keeta;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using RalnoRa.Data;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using System.Web;
using RalnoRa.Business.Brazil.OpenDelivery;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
    public class OpenDeliveryMenuService
    {
        private readonly OpenDeliveryConfig _config;
        /// <summary>
        /// Static, so every instance shares this process id; the Exists check in Upload therefore
        /// blocks a second upload while one is registered, whichever instance started it.
        /// </summary>
        private static readonly Guid _uploadProcessId = Guid.NewGuid();

        public static Guid UploadProcessId => _uploadProcessId;

        /// <summary>
        /// Null until the first item with an image file is processed; InitializeTmpFilesApi creates
        /// it then, and it is reused for every later image of this instance.
        /// </summary>
        private TmpFilesAPI? _tmpFilesApi;

        // Common logic shared with Keeta
        private readonly MenuUploadCommon _menuUtils = new MenuUploadCommon();

        public OpenDeliveryMenuService(OpenDeliveryConfig config)
        {
            // A null config fails here rather than later, when Upload passes _config to the worker
            // and BuildBasicInfo reads it.
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        private void InitializeTmpFilesApi()
        {
            if (_tmpFilesApi == null)
            {
                _tmpFilesApi = new TmpFilesAPI();
            }
        }

        /// <summary>
        /// Inicia o processo de upload do menu
        /// </summary>
        public void Upload(OpenDeliveryAPI api, List<ItemBE> items)
        {
            // A call made while an upload is registered returns silently and does not queue its
            // items; the id is released only in RunWorkerCompleted.
            if (BackgroundProcessManager.Exists(_uploadProcessId))
            {
                return;
            }

            // DoWork points at UploadMenu, which reads its inputs from the argument given to Start
            // below.
            var process = new BackgroundProcess(_uploadProcessId)
            {
                Name = "Cadastrar Produtos - OpenDelivery",
                Description = "Atualização de menus, categorias, itens e ofertas na plataforma OpenDelivery (uploads separados)",
                MaxProgress = 1,
                AllowCancelation = true,
                AllowLog = true,
                DoWork = UploadMenu
            };

            process.RunWorkerCompleted = (sender, e) =>
            {
                var p = sender as BackgroundProcess;
                if (p != null)
                {
                    // Writes every detail log message to a file under Constant.PathLog, named
                    // opendelivery_update_ plus the process start time in yyyy-MM-dd_HH-mm-ss form
                    // and .log.
                    Log.WriteToFile("\n" + string.Join("\n", p.DetailLogList.Select(x => x.Message)), Constant.PathLog + "opendelivery_update_" + p.StartDateTime.ToString("yyyy-MM-dd_HH-mm-ss") + ".log");
                }
                // Removing the process frees the static id so the next Upload call can register
                // again; this runs after both completion and cancellation.
                BackgroundProcessManager.Remove(BackgroundProcessManager.GetProcessItem(_uploadProcessId));
                MessageDispatcher.Notify("Cadastrar Produtos - OpenDelivery", "Processo de cadastrar produtos " + (e.Cancelled ? "cancelado" : "terminado") + ".", MessageImage.Information, NotificationTarget.Terminal);
            };

            BackgroundProcessManager.Register(process);
            // The tuple order and element types must match the ValueTuple pattern in UploadMenu
            // exactly, or the worker exits without doing anything.
            process.Start((_config, api, items));
        }

        /// <summary>
        /// Executa o upload do menu para OpenDelivery
        /// Processo: Organizar dados → Construir estrutura → Validar → Enviar merchant completo
        /// </summary>
        private void UploadMenu(object sender, ProcessEventArgs e)
        {
            // ID generation functions for OpenDelivery (uses KeyId directly as OpenDelivery ID)
            string CreateItemId(string keyId) => keyId;
            // Items and offers both reuse the product KeyId, so an item and its offer carry the
            // same id string; categories use the family key as their id.
            string CreateOfferId(string keyId) => keyId;
            string CreateCategoryId(string familyKey) => familyKey;
            // Menus get a new random id on every call, so each upload produces new menu ids;
            // BuildServices picks these up through merchant.Menus.
            string CreateMenuId() => System.Guid.NewGuid().ToString();

            var process = sender as BackgroundProcess;
            if (process == null)
            {
                return;
            }

            // Extrair dados do argumento
            OpenDeliveryConfig config;
            OpenDeliveryAPI api;
            List<RalnoRa.Entities.ItemBE> items;

            // Any argument other than the exact tuple passed by Upload, including null, ends the
            // worker silently with no log entry.
            if (e.Argument is ValueTuple<OpenDeliveryConfig, OpenDeliveryAPI, List<RalnoRa.Entities.ItemBE>> data)
            {
                (config, api, items) = data;
            }
            else
            {
                return;
            }

            // Covers both a null list and an empty one.
            if (!(items?.Count > 0))
            {
                process.AddLog("Nenhum item para processar");
                MessageDispatcher.Show("Não existem produtos para cadastrar", "Cadastrar Produtos - OpenDelivery");
                return;
            }

            process.AddLog("========================================");
            process.AddLog("INICIANDO UPLOAD DE MENU - OPENDELIVERY");
            process.AddLog("(Com uploads separados por entidade)");
            process.AddLog("========================================");
            process.AddLog($"Total de items recebidos: {items.Count}");
            process.AddLog($"MerchantId: {config.MerchantId}");
            process.AddLog(string.Empty);

            try
            {
                var database = Db.CurrentDatabase.Clone();

                // ETAPA 1: Organizar dados locais (via common helper)
                process.AddLog("ETAPA 1: Organizando dados locais...");

                Dictionary<string, ItemBE> itemMap;
                Dictionary<string, Tuple<ItemGroupBE, List<string>>> groupedItems;
                Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzaConfigs;

                // Fills the three dictionaries the later steps consume: itemMap and pizzaConfigs
                // feed items, option groups and offers, and groupedItems feeds categories.
                _menuUtils.OrganizeLocalData(database, items, e, out itemMap, out groupedItems, out pizzaConfigs);

                // Every cancellation check before step 4 returns before any request is made, so a
                // run cancelled there sends nothing to the platform.
                if (e.CancellationPending) return;

                // ETAPA 2: Construir estrutura completa do Merchant conforme OpenAPI
                process.AddLog("ETAPA 2: Construindo estrutura completa do Merchant (via common helper)...");

                var merchant = new OpenDeliveryMerchantModel
                {
                    Id = config.MerchantId,
                    Status = OpenDeliveryMerchantStatus.AVAILABLE,
                    BasicInfo = BuildBasicInfo(config)
                };

                // Construir Items
                process.AddLog("Construindo Items...");

                Dictionary<string, string> itemKeyIdToIdMap;
                List<OpenDeliveryMenuItem> itemsData;
                // The returned map from local KeyId to OpenDelivery item id is how the later steps
                // refer to items; GetItemImageUrl is called for items and may upload files.
                itemKeyIdToIdMap = _menuUtils.BuildItems(
                    itemMap,
                    pizzaConfigs,
                    e,
                    CreateItemId,
                    GetItemImageUrl,
                    out itemsData);
                merchant.Items = itemsData;

                if (e.CancellationPending) return;

                // Construir OptionGroups
                process.AddLog("Construindo OptionGroups...");

                merchant.OptionGroups = _menuUtils.BuildOptionGroups(
                    itemMap,
                    pizzaConfigs,
                    itemKeyIdToIdMap,
                    config.PriceLine,
                    e);

                if (e.CancellationPending) return;

                // Construir ItemOffers
                process.AddLog("Construindo ItemOffers...");

                // Offers are built after option groups because they receive merchant.OptionGroups.
                merchant.ItemOffers = _menuUtils.BuildItemOffers(
                    itemMap,
                    pizzaConfigs,
                    itemKeyIdToIdMap,
                    merchant.OptionGroups,
                    config.PriceLine,
                    e,
                    CreateOfferId);

                if (e.CancellationPending) return;

                // Construir Categories
                process.AddLog("Construindo Categories...");

                // Categories need the built offers, and menus in turn need the categories, so
                // these steps cannot be reordered.
                merchant.Categories = _menuUtils.BuildCategories(
                    groupedItems,
                    itemKeyIdToIdMap,
                    merchant.ItemOffers,
                    e,
                    CreateCategoryId);

                if (e.CancellationPending) return;

                // Construir Menus - usando a função wrapper
                process.AddLog("Construindo Menus...");

                // Constrói Menus usando o helper comum
                merchant.Menus = _menuUtils.BuildMenus(
                    merchant.Categories,
                    e,
                    CreateMenuId);

                // Construir Services - usando a função wrapper
                process.AddLog("Construindo Services...");

                // Services come last because a service without its own menu id takes the id of the
                // first menu built above.
                merchant.Services = BuildServices(config, merchant.Menus, e);

                if (e.CancellationPending) return;

                process.AddLog($"✓ Menus criados: {merchant.Menus.Count}");
                process.AddLog($"✓ Categorias criadas: {merchant.Categories.Count}");
                process.AddLog($"✓ Items criados: {merchant.Items.Count}");
                process.AddLog($"✓ ItemOffers criados: {merchant.ItemOffers.Count}");
                process.AddLog($"✓ OptionGroups criados: {merchant.OptionGroups.Count}");
                process.AddLog(string.Empty);

                // ETAPA 3: Validar referências (via common helper)
                process.AddLog("ETAPA 3: Validando referências entre entidades...");

                // Runs on the fully built model and writes its findings through process.AddLog; a
                // false result stops the run before any request to the API.
                bool validationResult = _menuUtils.ValidateReferences(
                    merchant.Menus,
                    merchant.Categories,
                    merchant.Items,
                    merchant.ItemOffers,
                    merchant.OptionGroups,
                    process.AddLog);

                if (!validationResult)
                {
                    process.AddLog("ERRO: Validação falhou. Upload cancelado.");
                    return;
                }

                process.AddLog("Validação concluída com sucesso!");
                process.AddLog(string.Empty);

                if (e.CancellationPending) return;

                // ETAPA 4: Enviar merchant completo
                process.AddLog("ETAPA 4: Enviando atualizações separadas para API OpenDelivery...");
                // The returned flag only chooses the status line in LogSummary; a failed send
                // still logs the entity counts.
                var success = SendMerchantUpdateComplete(api, config.MerchantId, merchant, process);

                // By this point the merchant may already have been sent, so cancelling here only
                // skips the summary.
                if (e.CancellationPending) return;

                // Log de resumo
                LogSummary(process, merchant, success);
            }
            catch (Exception ex)
            {
                process.AddLog(string.Empty);
                process.AddLog("========================================");
                process.AddLog("ERRO CRÍTICO");
                process.AddLog("========================================");
                process.AddLog($"Exceção: {ex.Message}");
                process.AddLog($"StackTrace: {ex.StackTrace}");
                process.AddLog("========================================");
                // Any exception from the build, validation or send steps ends the run here; it is
                // written both to the process log and to the general log.
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Constrói informações básicas do merchant
        /// </summary>
        private OpenDeliveryBasicInfo BuildBasicInfo(OpenDeliveryConfig config)
        {
            // Fills in fallbacks: CorporateName uses Name when null, MinOrderValue defaults to
            // zero in BRL, and MerchantCategories are upper-cased or become an empty list when
            // null.
            var basicInfo = new OpenDeliveryBasicInfo
            {
                Name = config.Name,
                Document = config.DocumentIdentifier,
                CorporateName = config.CorporateName ?? config.Name,
                Description = config.Description,
                AveragePreparationTime = Convert.ToInt32(config.AveragePreparationTime),
                MinOrderValue = config.MinOrderValue ?? new OpenDeliveryPrice
                {
                    Value = 0,
                    Currency = "BRL"
                },
                MerchantType = "RESTAURANT",
                MerchantCategories = config.MerchantCategories?.Select(c => c.ToUpper()).ToList() ?? new List<string>()
            };


            // Endereço
            double latitude;
            double longitude;
            // State joins the config country with the last slash-separated part of config.State,
            // so Country "BR" and State "Sao Paulo/SP" give "BR-SP"; missing or unparsable
            // coordinates become 0.0.
            basicInfo.Address = new OpenDeliveryAddress
            {
                Country = config.Country ?? "BR",
                State = config.Country + "-" + config.State.Split('/').LastOrDefault(),
                City = config.City,
                District = config.District,
                Street = config.Street,
                Number = config.AddressNumber,
                PostalCode = config.PostalCode,
                Complement = config.Complement,
                Latitude = TryParseCoordinate(config.Latitude, out latitude) ? latitude : 0.0,
                Longitude = TryParseCoordinate(config.Longitude, out longitude) ? longitude : 0.0
            };

            // Contatos
            basicInfo.ContactEmails = new List<string>
                {
                    config.ContactEmail ?? SolroMex.ClientEmail ?? "",
                };

            // The email list above always holds exactly one entry: the config email, then
            // SolroMex.ClientEmail, then an empty string. The phone likewise falls back to
            // SolroMex.ClientPhoneNumber.
            basicInfo.ContactPhones = new OpenDeliveryContactPhones
            {
                CommercialNumber = config.ContactPhone ?? SolroMex.ClientPhoneNumber,
            };

            basicInfo.LogoImage = new OpenDeliveryImage
            {
                Url = config.LogoImageUrl,
            };

            return basicInfo;
        }

        /// <summary>
        /// Accepts a comma or a dot as the decimal separator and parses with the invariant culture,
        /// so " -23,5505 " becomes -23.5505. Null or empty returns false with result 0.0. A value
        /// with both separators, such as "1,234.5", turns into "1.234.5" and fails to parse.
        /// </summary>
        private static bool TryParseCoordinate(string? value, out double result)
        {
            result = 0.0;
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return double.TryParse(value.Trim().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// Constrói serviços (delivery) com horários
        /// </summary>
        private List<OpenDeliveryService> BuildServices(
            OpenDeliveryConfig config,
            List<OpenDeliveryMenu> menus,
            ProcessEventArgs e)
        {
            // Only active service configs produce entries; on cancellation the services built so
            // far are returned.
            var services = new List<OpenDeliveryService>();

            foreach (var serviceConfig in config.Services)
            {
                if (e.CancellationPending) return services;

                if (serviceConfig.IsActive)
                {
                    // An explicit MenuId wins. Otherwise the first built menu is used, and with no
                    // menus at all a new random id is generated that matches no menu.
                    var menuId = string.IsNullOrEmpty(serviceConfig.MenuId) 
                        ? menus.FirstOrDefault()?.Id ?? Guid.NewGuid().ToString()
                        : serviceConfig.MenuId;
                    
                    // Each service gets a new random id on every upload.
                    var service = new OpenDeliveryService
                    {
                        Id = Guid.NewGuid().ToString(),
                        Status = OpenDeliveryMerchantStatus.AVAILABLE.ToString(),
                        ServiceType = serviceConfig.ServiceType.ToString(),
                        MenuId = menuId
                    };

                    // Without schedules, ServiceHours stays unset on the service.
                    if (serviceConfig.Schedules != null && serviceConfig.Schedules.Count > 0)
                    {
                        service.ServiceHours = BuildServiceHours(serviceConfig.Schedules);
                    }

                    services.Add(service);
                }
            }

            return services;
        }

        /// <summary>
        /// Constrói horários de serviço
        /// </summary>
        private OpenDeliveryServiceHours BuildServiceHours(List<OpenDeliveryScheduleInterval> schedules)
        {
            var serviceHours = new OpenDeliveryServiceHours
            {
                Id = Guid.NewGuid().ToString(),
                WeekHours = new List<OpenDeliveryWeekHour>()
            };

            // Agrupar intervalos por dias da semana
            var daysGrouped = schedules
                .GroupBy(s => s.DaysOfWeek)
                .OrderBy(g => g.Key);

            // Intervals are grouped by their exact combination of day flags and ordered by its
            // numeric value, so Monday alone and Monday plus Tuesday form separate groups.
            foreach (var dayGroup in daysGrouped)
            {
                var dayOfWeek = ConvertDaysOfWeekToStringArray(dayGroup.Key);

                // Every interval becomes its own week hour carrying the group's full day list. For
                // example, two Monday and Tuesday intervals, 11:00-14:00 and 18:00-23:00, give two
                // entries that each list MONDAY and TUESDAY.
                foreach (var interval in dayGroup)
                {
                    var timePeriods = new OpenDeliveryTimePeriod();

                    var startTime = ConvertMinutesToIsoTimeString(interval.StartMinutes);
                    // The end is start plus duration, and it wraps past midnight in the
                    // conversion: start 1320 (22:00) with 180 minutes gives 1500, which becomes
                    // 60, or 01:00 local.
                    var endTime = ConvertMinutesToIsoTimeString(interval.StartMinutes + interval.DurationMinutes);
                    
                    // Each interval in the group gets its own week hour, so every opening
                    // window for those days is sent.
                    timePeriods.StartTime = startTime;
                    timePeriods.EndTime = endTime;

                    var weekHour = new OpenDeliveryWeekHour
                    {
                        DayOfWeek = dayOfWeek,
                        TimePeriods = timePeriods
                    };

                    serviceHours.WeekHours.Add(weekHour);
                }
            }

            return serviceHours;
        }

        private string ConvertMinutesToIsoTimeString(int minutes)
        {
            // Folds minutes into a single day: 1500 becomes 60, and -30 stays -30 after the modulo
            // and is then raised to 1410, which is 23:30.
            int normalized = minutes % 1440;
            if (normalized < 0)
            {
                normalized += 1440;
            }

            int hour = normalized / 60;
            int minute = normalized % 60;
            // Only hour and minute matter here; this wall-clock time is read in the zone below and
            // converted to UTC, so the result is a UTC time of day.
            DateTime localTime = new DateTime(2025, 01, 01, hour, minute, 0, DateTimeKind.Unspecified);
            // FindSystemTimeZoneById throws when the host has no zone with this id; that exception
            // reaches the catch in UploadMenu and ends the run.
            TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById("E. South America Standard Time");
            DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(localTime, tz);
            // The .000 and Z are literal text, giving strings such as 12:30:00.000Z.
            return utcTime.ToString("HH:mm:ss.000'Z'");
        }

        /// <summary>
        /// Converte dias da semana de enum para array de strings em maiúsculas
        /// </summary>
        private List<string> ConvertDaysOfWeekToStringArray(
            AirMenuSchedule daysOfWeek)
        {
            // Output always follows Sunday-to-Saturday order, however the flags were combined; a
            // value with none of these flags yields an empty list.
            var days = new List<string>();

            if ((daysOfWeek & AirMenuSchedule.Sunday) != 0)
                days.Add("SUNDAY");
            if ((daysOfWeek & AirMenuSchedule.Monday) != 0)
                days.Add("MONDAY");
            if ((daysOfWeek & AirMenuSchedule.Tuesady) != 0)
                days.Add("TUESDAY");
            if ((daysOfWeek & AirMenuSchedule.Wednesday) != 0)
                days.Add("WEDNESDAY");
            if ((daysOfWeek & AirMenuSchedule.Thursday) != 0)
                days.Add("THURSDAY");
            if ((daysOfWeek & AirMenuSchedule.Friday) != 0)
                days.Add("FRIDAY");
            if ((daysOfWeek & AirMenuSchedule.Saturday) != 0)
                days.Add("SATURDAY");

            return days;
        }

        /// <summary>
        /// Obtém o caminho do arquivo de imagem do item (PictureResource, AppData ou GlobalItemDisplaySettings)
        /// </summary>
        private string? GetItemImageFilePath(ItemBE item)
        {
            try
            {
                // 1) PictureResource (via PictureResourceManager)
                if (item.ThumbId != Guid.Empty)
                {
                    // First source: when ThumbId is set, the stream for PictureId is written to a
                    // temporary .jpg whose name holds the KeyId and a new Guid, so repeated calls
                    // write separate files.
                    var pictureStream = new PictureResourceManager().GetImageStream(item.PictureId);
                    if (pictureStream != null)
                    {
                        var tempFilePath = Path.Combine(Path.GetTempPath(), $"item_{item.KeyId}_{Guid.NewGuid()}.jpg");
                        File.WriteAllBytes(tempFilePath, pictureStream.ToArray());
                        return tempFilePath;
                    }
                }

                // 2) AppData user items (arquivo salvo localmente)
                if (!string.IsNullOrEmpty(item.Image))
                {
                    // Second source: the file name from item.Image is looked up under
                    // PathUserItems. item.Image is used as a full path only when that lookup fails
                    // and the path itself exists.
                    var resolvedPath = Path.Combine(Constant.PathUserItems, Path.GetFileName(item.Image));
                    if (!File.Exists(resolvedPath) && File.Exists(item.Image))
                    {
                        resolvedPath = item.Image;
                    }

                    if (File.Exists(resolvedPath))
                    {
                        return resolvedPath;
                    }
                }

                // 3) GlobalItemDisplaySettings
                if (GlobalVars.GlobalItemDisplaySettings.ContainsKey(item.KeyId))
                {
                    // Third source: unless the display settings image name is the placeholder "[
                    // Select ]", it is tried as a .png under PathUserItems and then under
                    // PathStyleImageIcon.
                    var displaySettings = GlobalVars.GlobalItemDisplaySettings[item.KeyId];
                    if (displaySettings.ImagePath != "[ Select ]")
                    {
                        var itemImagePath = Path.Combine(Constant.PathUserItems, displaySettings.ImagePath + ".png");
                        if (!File.Exists(itemImagePath))
                        {
                            itemImagePath = Path.Combine(Constant.PathStyleImageIcon, displaySettings.ImagePath + ".png");
                        }

                        if (File.Exists(itemImagePath))
                        {
                            return itemImagePath;
                        }
                    }
                }

                // No source matched, so the item gets no image.
                return null;
            }
            catch (Exception ex)
            {
                // Any failure while reading or writing files is logged and treated as having no
                // image, so the upload goes on.
                Log.Write($"[OpenDeliveryMenuService.GetItemImageFilePath] Erro ao obter caminho da imagem do item {item.KeyId}: {ex.Message}");
                return null;
            }
        }

        private string? GetItemImageUrl(ItemBE item)
        {
            try
            {
                // Passed to BuildItems as the image resolver. It returns a URL from TmpFilesAPI
                // for the local file, or null when there is no file or a call throws.
                var filePath = GetItemImageFilePath(item);
                if (string.IsNullOrEmpty(filePath))
                {
                    return null;
                }

                InitializeTmpFilesApi();
                return _tmpFilesApi!.GetUrl(filePath);
            }
            catch (Exception ex)
            {
                Log.Write($"[OpenDeliveryMenuService.GetItemImageUrl] Erro ao fazer upload de imagem do item {item.KeyId}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Envia o merchant completo e atualiza o status para AVAILABLE
        /// </summary>
        private bool SendMerchantUpdateComplete(
            OpenDeliveryAPI api,
            string merchantId,
            OpenDeliveryMerchantModel merchant,
            BackgroundProcess process)
        {
            try
            {
                process.AddLog(string.Empty);
                process.AddLog("→ Enviando Merchant completo...");
                // A false from UpdateMerchant returns before the status change, so the status is
                // changed only after the full model was accepted.
                if (!api.UpdateMerchant(merchantId, merchant))
                {
                    process.AddLog("Falha ao enviar Merchant completo");
                    return false;
                }

                process.AddLog("Merchant completo enviado com sucesso!");
                process.AddLog(string.Empty);
                process.AddLog("Atualizando status do merchant para AVAILABLE...");
                // The result of the status update is not checked; true is returned once the
                // merchant itself was sent.
                api.UpdateMerchantStatus(merchantId, OpenDeliveryMerchantStatus.AVAILABLE);

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from either call are logged and reported as false instead of reaching
                // UploadMenu.
                process.AddLog("ERRO: Exceção ao enviar merchant completo: " + ex.Message);
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Registra resumo do upload
        /// </summary>
        private void LogSummary(BackgroundProcess process, OpenDeliveryMerchantModel merchant, bool success)
        {
            // The counts come from the built model, so they are the same whether or not the send
            // succeeded.
            process.AddLog(string.Empty);
            process.AddLog("========================================");
            process.AddLog("RESUMO DO UPLOAD - OPENDELIVERY");
            process.AddLog("(Uploads Separados por Entidade)");
            process.AddLog("========================================");
            process.AddLog($"Status: {(success ? "✓ SUCESSO" : "✗ FALHA")}");
            process.AddLog(string.Empty);
            process.AddLog($"Menus criados: {merchant.Menus.Count}");
            process.AddLog($"Categories criadas: {merchant.Categories.Count}");
            process.AddLog($"Items criados: {merchant.Items.Count}");
            process.AddLog($"ItemOffers criados: {merchant.ItemOffers.Count}");
            process.AddLog($"OptionGroups criados: {merchant.OptionGroups.Count}");
            process.AddLog("========================================");
            process.AddLog(string.Empty);
        }
    }
}
