/*
 * Builds a whole merchant catalogue for the Keeta platform from local items and sends it in one
 * update, run as a background process. Upload registers that process and hands config, API and
 * items as a tuple to UploadMenu. UploadMenu then runs four stages in order: it sorts local items
 * into plain items, pizzas and families; it builds items, option groups, offers, categories, menus
 * and services, each step feeding ids to the next; it checks every cross-reference; and it sends
 * the update and sets the merchant to available. Cancellation is polled between and inside stages,
 * and an option group cache held by the instance lets identical groups be shared between items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Keeta;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using PictureResourceManager = RalnoRa.Business.PictureResourceManager;

namespace RalnoRa.Business.Brazil.Keeta
{
    /// <summary>
    /// Holds per-instance state for a build: the config from the constructor, the option group
    /// cache and the API handle that BuildItems sets. Upload is the entry point, and the private
    /// builders rely on the order in which BuildCompleteMerchant calls them.
    /// </summary>
    public class KeetaMenuService
    {
        /// <summary>
        /// Static, so it is created once and every instance shares the same process id. Upload on
        /// any instance therefore sees an upload started by another.
        /// </summary>
        private static readonly Guid _uploadProcessId = Guid.NewGuid();

        /// <summary>
        /// BuildComplementOptionGroups reads the price line from here. UploadMenu gets the same
        /// object back through the tuple that Upload passes to the process.
        /// </summary>
        private KeetaConfig _config;
        /// <summary>
        /// Maps a signature string from BuildOptionGroupSignature to the first group built with
        /// that signature. It is created in the constructor and no method here clears it, so
        /// entries last for the life of the instance, across uploads run from it.
        /// </summary>
        private readonly Dictionary<string, OpenDeliveryOptionGroup> _optionGroupCache;
        /// <summary>
        /// Assigned at the start of BuildItems and used only there, for image uploads. While it is
        /// null, items are built without images.
        /// </summary>
        private KeetaAPI _api; // Store API instance for image upload

        /// <summary>
        /// Only stores the config and creates an empty cache. Nothing is loaded or called until
        /// Upload.
        /// </summary>
        public KeetaMenuService(KeetaConfig keetaConfig)
        {
            _config = keetaConfig;
            _optionGroupCache = new Dictionary<string, OpenDeliveryOptionGroup>();
        }

        /// <summary>
        /// The shared id, the same key that Upload checks, registers and later removes through
        /// BackgroundProcessManager.
        /// </summary>
        public static Guid UploadProcessId => _uploadProcessId;

        //      ########     PUBLIC METHODS     ########

        public void Upload(KeetaAPI api, List<ItemBE> items)
        {
            // Background Process
            //  OBS: make sure this process has no child tasks
            if (BackgroundProcessManager.Exists(_uploadProcessId))
                return;
            // A second call while a process with this id is still registered returns at the check
            // above without starting anything. DoWork points at UploadMenu, which receives the
            // tuple given to Start as its argument.
            var process = new BackgroundProcess(_uploadProcessId)
            {
                Name = "Cadastrar Produtos - Keeta",
                Description = "Atualização de menus, categorias, itens e ofertas na plataforma Keeta",
                MaxProgress = 1,
                AllowCancelation = true,
                AllowLog = true,
                DoWork = UploadMenu
            };
            // The completion handler does three things in order. It dumps the process log to a
            // file named from the start time in the format yyyy-MM-dd_HH-mm-ss, so a start at
            // 14:05:09 makes the name end in _14-05-09.log. It then removes the process, which
            // lets the next Upload pass the Exists check. Finally it tells the terminal whether
            // the run was cancelled or finished, based on e.Cancelled.
            process.RunWorkerCompleted = (sender, e) =>
            {
                // The log file is written only when the sender is a BackgroundProcess. Removal and
                // the notification happen either way.
                if (sender is BackgroundProcess p)
                {
                    // Pick log from process and write to a file
                    Log.WriteToFile(
                        "\n" + string.Join("\n", p.DetailLogList.Select(x => x.Message)),
                        Constant.PathLog + "keeta_update_" + p.StartDateTime.ToString("yyyy-MM-dd_HH-mm-ss") + ".log");
                }

                // Cleanup
                BackgroundProcessManager.Remove(BackgroundProcessManager.GetProcessItem(_uploadProcessId));

                // Display feedback message            
                MessageDispatcher.Notify("Cadastrar Produtos - Keeta",
                    "Processo de cadastrar produtos " + (e.Cancelled ? "cancelado" : "terminado") + ".",
                    MessageImage.Information, NotificationTarget.Terminal);
            };
            // Registering before Start means a second Upload already finds this id while the work
            // runs.
            BackgroundProcessManager.Register(process);
            // The tuple order (config, api, items) must match the pattern in UploadMenu exactly.
            // Any other shape makes UploadMenu return without logging anything.
            process.Start((_config, api, items));
        }

        //      ########     PRIVATE METHODS     ########

        /// <summary>
        /// Método principal para realizar upload do menu para Keeta
        /// </summary>
        private void UploadMenu(object sender, ProcessEventArgs e)
        {
            // The process is both the log target and the carrier of the argument; without it the
            // method stops at once.
            if (!(sender is BackgroundProcess process))
                return;

            if (e.Argument is not ValueTuple<KeetaConfig, KeetaAPI, List<ItemBE>> argument)
                return;

            // config here is the same object as _config, because Upload built the tuple from that
            // field.
            var (config, api, itemsList) = argument;

            // The null-conditional makes a null list and an empty list both fail this test
            // (null?.Count > 0 is false), so both cases end with the log line and a message box.
            if (!(itemsList?.Count > 0))
            {
                process.AddLog("Nenhum item para processar");
                MessageDispatcher.Show("Não existem produtos para cadastrar", "Cadastrar Produtos - Keeta");
                return;
            }

            process.AddLog("========================================");
            process.AddLog("INICIANDO UPLOAD DE MENU - KEETA");
            process.AddLog("========================================");
            process.AddLog($"Total de items recebidos: {itemsList.Count}");
            process.AddLog($"MerchantId: {config.MerchantId}");
            process.AddLog(string.Empty);

            // Every stage runs inside this try. An exception anywhere, including the one
            // BuildServices throws when service hours cannot be read, skips validation and sending
            // and is logged in the catch below.
            try
            {
                // Cria instância dedicada para esta operação
                var dbContext = Db.CurrentDatabase.Clone();

                // ETAPA 1: Organiza dados locais
                process.AddLog("ETAPA 1: Organizando dados locais...");
                // The database clone is passed only to this stage, where it backs the pizza config
                // lookup.
                OrganizeLocalData(dbContext, itemsList, e, out var items, out var itemsFamilies, out var pizzas);
                if (e.CancellationPending)
                    return;

                // ETAPA 2: Constrói estrutura completa
                process.AddLog("ETAPA 2: Construindo estrutura completa do Merchant...");
                // After a cancellation the builder returns a partly filled merchant. The check
                // below drops it before anything is counted or sent.
                var merchant = BuildCompleteMerchant(config, items, itemsFamilies, pizzas, e, process, api);
                if (e.CancellationPending)
                    return;

                process.AddLog($"✓ Menus criados: {merchant.Menus.Count}");
                process.AddLog($"✓ Categorias criadas: {merchant.Categories.Count}");
                process.AddLog($"✓ Items criados: {merchant.Items.Count}");
                process.AddLog($"✓ ItemOffers criados: {merchant.ItemOffers.Count}");
                process.AddLog($"✓ OptionGroups criados: {merchant.OptionGroups.Count}");
                process.AddLog(string.Empty);

                // ETAPA 3: Valida referências
                process.AddLog("ETAPA 3: Validando referências entre entidades...");
                // All reference errors are logged first. Any single error stops the upload here,
                // before the API is called.
                if (!ValidateReferences(merchant, process))
                {
                    process.AddLog("ERRO: Validação falhou. Upload cancelado.");
                    return;
                }
                process.AddLog("Validação concluída com sucesso!");
                process.AddLog(string.Empty);

                if (e.CancellationPending)
                    return;

                // ETAPA 4: Upload para Keeta
                process.AddLog("ETAPA 4: Enviando atualização para API Keeta...");
                // A false result from the API and a caught API exception both come back as false.
                // They only change the status line of the summary, and nothing is retried.
                var success = SendMerchantUpdate(api, config.MerchantId, merchant, process);

                if (e.CancellationPending)
                    return;

                // Resumo final
                LogSummary(process, merchant, success);
                return;
            }
            catch (Exception ex)
            {
                // Only the message and the stack trace go to the process log. The exception object
                // itself is passed to Log.Write.
                process.AddLog(string.Empty);
                process.AddLog("========================================");
                process.AddLog("ERRO CRÍTICO");
                process.AddLog("========================================");
                process.AddLog("Exceção: " + ex.Message);
                process.AddLog("StackTrace: " + ex.StackTrace);
                process.AddLog("========================================");
                Log.Write(ex);
            }
        }

        /// <summary>
        /// ETAPA 1: Organiza dados locais (carregamento única vez)
        /// </summary>
        private void OrganizeLocalData(
            DbUniversal dbContext,
            List<ItemBE> itemsList,
            ProcessEventArgs e,
            out Dictionary<string, ItemBE> items,
            out Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies,
            out Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas)
        {
            // All three outputs are created before the loop, so a cancellation part way through
            // still returns usable, partly filled dictionaries.
            items = new Dictionary<string, ItemBE>();
            pizzas = new Dictionary<string, Tuple<ItemBE, PizzaConfigBE>>();
            itemsFamilies = new Dictionary<string, Tuple<ItemGroupBE, List<string>>>();

            // Looks up the pizza config for each pizza item by item key, through the cloned
            // database.
            var pizzaProvider = new PizzaConfigProvider(dbContext);

            foreach (var item in itemsList)
            {
                if (e.CancellationPending)
                    return;

                // A key repeated in the input is processed once, and its first occurrence wins.
                if (items.ContainsKey(item.KeyId) || pizzas.ContainsKey(item.KeyId))
                    continue;

                // An item whose GroupId matches no loaded group fails the check below. It is then
                // left out of items, pizzas and families alike, so it never reaches the platform.
                var itemGroup =
                    GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == item.GroupId);

                // Example: input A (group 3, plain), B (group 3, pizza with config) and C (group
                // 9, not loaded) gives items {A}, pizzas {B} and families {"3": [A, B]}; C is
                // skipped.
                if (itemGroup != null)
                {
                    var itemGroupId = itemGroup.Id.ToString();

                    // Families are keyed by the group id as text and keep item keys in input
                    // order. That order later becomes the order of offer ids in each category.
                    if (!itemsFamilies.ContainsKey(itemGroupId))
                        itemsFamilies.Add(itemGroupId, new Tuple<ItemGroupBE, List<string>>(itemGroup, new List<string>()));

                    // Verifica se é pizza
                    if (item.ItemType == (int)ItemType.Pizza)
                    {
                        // A pizza without a stored config is dropped rather than sent as a plain
                        // item, and the continue below keeps it out of items. If it was the only
                        // item in its group, the family keeps an empty list and yields a category
                        // with no offers.
                        var pizzaInfo = pizzaProvider.DbSelect(item.KeyId);
                        if (pizzaInfo != null)
                        {
                            pizzas.Add(item.KeyId, new Tuple<ItemBE, PizzaConfigBE>(item, pizzaInfo));
                            itemsFamilies[itemGroupId].Item2.Add(item.KeyId);
                        }
                        continue;
                    }

                    // Plain items go into items and into their family list; pizzas go to pizzas
                    // instead. Because of the key check above, the two dictionaries never share a
                    // key.
                    items.Add(item.KeyId, item);
                    itemsFamilies[itemGroupId].Item2.Add(item.KeyId);
                }
            }
        }

        /// <summary>
        /// ETAPA 2: Constrói estrutura completa do Merchant
        /// </summary>
        private KeetaMerchantModel BuildCompleteMerchant(
            KeetaConfig config,
            Dictionary<string, ItemBE> items,
            Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies,
            Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas,
            ProcessEventArgs e,
            BackgroundProcess process,
            KeetaAPI api = null)
        {
            // Create phone number object from SolroMex.ClientPhoneNumber
            var phoneNumber = SolroMex.ClientPhoneNumber?.Trim() ?? "";
            // Assume Brazil (55) as country code
            // Ensure at least 11 digits (DDD + 9 digits minimum) → If shorter, pad with 9s
            if (phoneNumber.Length < 11)
            {
                // PadRight only lengthens the text. A trimmed value of "1234567" becomes
                // "12345679999", a value of 11 or more characters is kept unchanged, and a null
                // ClientPhoneNumber becomes "99999999999".
                phoneNumber = phoneNumber.PadRight(11, '9');
            }

            // With the example above, the commercial number becomes "55-12345679999".
            var merchantId = "55-" + phoneNumber;

            // The merchant id in the body is UpdateObjectsId from the config, while the API calls
            // made later use config.MerchantId.
            var merchant = new KeetaMerchantModel
            {
                Id = config.UpdateObjectsId.ToString(),
                Status = OpenDeliveryMerchantStatus.AVAILABLE,
                BasicInfo = new KeetaBasicInfo
                {
                    ContactEmails = new List<string>(1) { SolroMex.ClientEmail },
                    ContactPhones = new KeetaContactPhones
                    {
                        CommercialNumber = merchantId
                    }
                },
                Services = new()
            };

            // 1. Construir Items com mapa de ID
            process.AddLog("Construindo Items...");
            // Items come first because every later stage looks up platform ids through itemIdMap,
            // which maps each local key to the GUID its menu item got in this run.
            var itemIdMap = BuildItems(items, pizzas, e, api, out var keetaItems);
            merchant.Items = keetaItems;
            if (e.CancellationPending)
                return merchant;

            // 2. Construir OptionGroups
            process.AddLog("Construindo OptionGroups...");
            // Option groups need the id map for their options. They also record which local items
            // use them in RelatedItemKeys, which the offers stage reads.
            merchant.OptionGroups = BuildOptionGroups(items, pizzas, itemIdMap, e);
            if (e.CancellationPending)
                return merchant;

            // 3. Construir ItemOffers
            process.AddLog("Construindo ItemOffers...");
            // Offers take their option group ids from the groups' RelatedItemKeys and their item
            // ids from the map, so this step must follow both earlier ones.
            merchant.ItemOffers = BuildItemOffers(items, pizzas, itemIdMap, merchant.OptionGroups, config, e);
            if (e.CancellationPending)
                return merchant;

            // 4. Construir Categories
            process.AddLog("Construindo Categories...");
            // Categories find their offers by item id, so they can only be built once offers
            // exist.
            merchant.Categories = BuildCategories(itemsFamilies, itemIdMap, merchant.ItemOffers, e);
            if (e.CancellationPending)
                return merchant;

            // 5. Construir Menus
            process.AddLog("Construindo Menus...");
            // BuildMenus and BuildServices check cancellation themselves and return empty lists,
            // so no check is made between these last two steps.
            merchant.Menus = BuildMenus(merchant.Categories, e);

            // 6. Construir Services com MenuId preenchido
            process.AddLog("Construindo Services com MenuId...");
            // Services need the menu id and the current DELIVERY hours read from the API. This
            // call throws when the hours cannot be read, which ends the whole upload in
            // UploadMenu's catch.
            merchant.Services = BuildServices(merchant.Menus, api, config.MerchantId, e);

            return merchant;
        }

        /// <summary>
        /// Obtém a imagem do item em formato Base64
        /// </summary>
        /// <param name="item">Item para obter a imagem</param>
        /// <returns>String Base64 da imagem no formato "data:image/{ext};base64,{base64data}" ou null se não houver imagem</returns>
        private string GetItemImageBase64(ItemBE item)
        {
            // The three sources form an else-if chain, tried in order: thumb, image path, display
            // settings. Only the first branch whose condition holds runs. So a set ThumbId with no
            // stream, or an Image path whose file is missing, yields null without trying the later
            // sources. Any exception is logged and also yields null.
            try
            {
                var base64String = string.Empty;
                var imageExtension = "png"; // Default extension
                
                // Tenta obter imagem a partir do ID do thumb (bitmap armazenado no SQLite)
                if (item.ThumbId != Guid.Empty)
                {
                    imageExtension = "jpg"; //bitmap agr são sempre guardados como jpg
                    // The bytes of the returned stream are Base64 encoded as they are. A null
                    // stream leaves the result empty, which ends as null.
                    var imageStream = new PictureResourceManager().GetImageStream(item.PictureId);
                    if (imageStream != null)
                    {
                        base64String = Convert.ToBase64String(imageStream.ToArray());
                    }
                }
                // Tenta obter imagem a partir do caminho da imagem
                else if (!string.IsNullOrEmpty(item.Image))
                {
                    // Only the file name part of Image is kept and looked up in the user items
                    // folder first. The full original path is used only when that copy is missing
                    // and the original file exists.
                    var imagePath = Path.Combine(Constant.PathUserItems, Path.GetFileName(item.Image));

                    // Alternativa: caso o arquivo não exista no Cache, tenta o diretório original (Caminho Direto)
                    if (!System.IO.File.Exists(imagePath) && System.IO.File.Exists(item.Image))
                    {
                        imagePath = item.Image;
                    }

                    if (System.IO.File.Exists(imagePath))
                    {
                        var pictureBytes = System.IO.File.ReadAllBytes(imagePath);
                        // The extension is lowered and narrowed to two labels: jpg or jpeg gives
                        // jpeg, and anything else gives png. So "photo.GIF" is sent labelled
                        // image/png with its bytes unchanged.
                        imageExtension = Path.GetExtension(imagePath).TrimStart('.').ToLower();

                        // Normaliza a extensão da imagem
                        if (imageExtension == "jpg" || imageExtension == "jpeg")
                        {
                            imageExtension = "jpeg";
                        }
                        else
                        {
                            imageExtension = "png";
                        }
                        
                        base64String = Convert.ToBase64String(pictureBytes);

                    }
                }

                // Tenta obter imagem a partir do DisplaySettings
                else if (GlobalVars.GlobalItemDisplaySettings.ContainsKey(item.KeyId))
                {
                    DisplaySettings ds = GlobalVars.GlobalItemDisplaySettings[item.KeyId];
                    // An ImagePath equal to this exact literal is skipped, which leaves the result
                    // null.
                    if (ds.ImagePath != "[ Select ]")
                    {
                        // The setting names a file without an extension. ".png" is appended, and
                        // the user items folder is tried before the style icon folder.
                        var displaySettingsPath = Path.Combine(Constant.PathUserItems, ds.ImagePath + ".png");
                        if (!System.IO.File.Exists(displaySettingsPath))
                        {
                            displaySettingsPath = Path.Combine(Constant.PathStyleImageIcon, ds.ImagePath + ".png");
                        }

                        if (System.IO.File.Exists(displaySettingsPath))
                        {
                            imageExtension = "png"; // DisplaySettings sempre usa PNG
                            var pictureBytes = System.IO.File.ReadAllBytes(displaySettingsPath);
                            base64String = Convert.ToBase64String(pictureBytes);
                        }
                    }
                }
                
                // Retorna null se não houver imagem
                return string.IsNullOrEmpty(base64String) ? null : $"data:image/{imageExtension};base64,{base64String}";
                
                
            }
            catch (Exception ex)
            {
                Log.Write($"[KeetaMenu.GetItemImageBase64] Erro ao obter imagem do item {item.KeyId}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Obtém ou cria um OptionGroup com base na assinatura. Se já existir, retorna o existente.
        /// </summary>
        private OpenDeliveryOptionGroup GetOrAddOptionGroup(OpenDeliveryOptionGroup newGroup, string relatedItemKeyId)
        {
            // The signature leaves out Id, Index, Description, ExternalCode and option ids, so
            // groups that differ only in these fields count as equal, and the first one built
            // keeps its Id and Index. This holds for pizza groups too, since they also pass
            // through here.
            var signature = BuildOptionGroupSignature(newGroup);

            // Groups with the same name, min/max, price method and option item IDs and prices are shared. The
            // item is added to RelatedItemKeys of the group that already exists, and the new group
            // is dropped.
            if (_optionGroupCache.TryGetValue(signature, out var existingGroup))
            {
                // Se já existe um grupo idêntico, associa este item a ele
                if (!existingGroup.RelatedItemKeys.Contains(relatedItemKeyId))
                    existingGroup.RelatedItemKeys.Add(relatedItemKeyId);

                // The caller uses the returned group's Id, so every item that shares the group
                // points at the same id in its offer.
                return existingGroup;
            }

            // Novo grupo: adiciona o item atual e registra no cache
            newGroup.RelatedItemKeys.Add(relatedItemKeyId);
            // The cache holds the group object itself. Keys that later calls add to its
            // RelatedItemKeys are therefore seen through every list that holds it, including
            // allOptionGroups in BuildOptionGroups.
            _optionGroupCache[signature] = newGroup;

            return newGroup;
        }

        /// <summary>
        /// Gera uma assinatura única para um OptionGroup (comparação de configuração e itens)
        /// </summary>
        private string BuildOptionGroupSignature(OpenDeliveryOptionGroup group)
        {
            // Ordena os IDs para garantir que a mesma lista em ordem diferente
            // ainda seja reconhecida como o mesmo grupo
            var itemIds = group.Options
                .Select(o => o.ItemId + "=" + o.Price?.Value)
                .OrderBy(id => id); 

            // Combina os dados principais e os IDs ordenados
            var itemCollectionHash = string.Join("|", itemIds);

            // Example: a group named "Complementos" with min 0, max 2, price method SUM and
            // options "b" (price 1) and "a" (price 0) gives the signature
            // "Complementos:0:2:SUM:a=0|b=1". Option prices are part of the signature, so two
            // groups with the same items but different prices are kept apart.
            return $"{group.Name ?? ""}:{group.MinPermitted}:{group.MaxPermitted}:{group.PriceMethod}:{itemCollectionHash}";
        }

        /// <summary>
        /// Constrói Items OpenDelivery e retorna mapa de ID local -> ID Keeta
        /// </summary>
        private Dictionary<string, string> BuildItems(
            Dictionary<string, ItemBE> items,
            Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas,
            ProcessEventArgs e,
            KeetaAPI api,
            out List<OpenDeliveryMenuItem> keetaItems)
        {
            // The API handle is stored on the instance here and is used only for the image uploads
            // in this method.
            _api = api;
            keetaItems = new List<OpenDeliveryMenuItem>();
            var itemIdMap = new Dictionary<string, string>();
            // Tracks keys added by the three later passes, so each complement, pizza part or combo
            // part gets one menu item even when several products use it. Keys from the first two
            // passes are not recorded here.
            var processedItemsIds = new HashSet<string>();

            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                    return itemIdMap;

                // Every menu item gets a fresh GUID on each run, and the local key travels in
                // ExternalCode.
                var osStyleId = Guid.NewGuid().ToString();
                var osId = osStyleId.ToString();

                // Later stages use this entry to turn the local key into this GUID.
                itemIdMap[item.KeyId] = osId;

                // Status comes from Discontinued. Description falls back to the item name when
                // ExtraDescription is null, but not when it is empty.
                var itemFinal = new OpenDeliveryMenuItem
                {
                    Id = osId,
                    Name = item.Description,
                    Description = item.ExtraDescription ?? item.Description,
                    ExternalCode = item.KeyId,
                    Status = item.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                    Unit = "UN"
                };

                // Adiciona imagem ao criar MenuItem
                var itemImageBase64 = GetItemImageBase64(item);
                // An image is attached only when one is found locally and the upload returns a
                // non-empty URL. A null _api or an empty URL leaves the item without an image, and
                // building goes on.
                if (!string.IsNullOrEmpty(itemImageBase64))
                {
                    // The file name always ends in .jpg, whatever label the data URI carries.
                    var uploadedImageUrl = _api?.UploadImage(itemImageBase64, $"{item.Description}.jpg");
                    if (!string.IsNullOrEmpty(uploadedImageUrl))
                    {
                        itemFinal.Image = new OpenDeliveryImage { Url = uploadedImageUrl };
                    }
                }

                keetaItems.Add(itemFinal);
            }

            // 2. Processa Pizzas que ainda não foram mapeadas
            foreach (var pizzaTuple in pizzas.Values)
            {
                if (e.CancellationPending)
                    return itemIdMap;

                // Pizzas are handled the same way as plain items. Their flavours, borders and
                // extras are added as separate menu items in the fourth pass.
                var pizzaItem = pizzaTuple.Item1;

                var osStyleId = Guid.NewGuid().ToString();
                var osId = osStyleId.ToString();

                itemIdMap[pizzaItem.KeyId] = osId;

                var itemFinal = new OpenDeliveryMenuItem
                {
                    Id = osId,
                    Name = pizzaItem.Description,
                    Description = pizzaItem.ExtraDescription ?? pizzaItem.Description,
                    ExternalCode = pizzaItem.KeyId,
                    Status = pizzaItem.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                    Unit = "UN"
                };

                // Adiciona imagem ao criar MenuItem
                var itemImageBase64 = GetItemImageBase64(pizzaItem);
                if (!string.IsNullOrEmpty(itemImageBase64))
                {
                    var uploadedImageUrl = _api?.UploadImage(itemImageBase64, $"{pizzaItem.Description}.jpg");
                    if (!string.IsNullOrEmpty(uploadedImageUrl))
                    {
                        itemFinal.Image = new OpenDeliveryImage { Url = uploadedImageUrl };
                    }
                }

                keetaItems.Add(itemFinal);
            }

            // 3. Coleta complementos de itens simples
            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                    return itemIdMap;

                // Adquire os complementos associados ao item, cria um novo OptionGroup com base em cada complemento
                var complementsList = GlobalVars.GlobalListItemsComplements
                    .Where(x=>x.ItemKeyId == item.KeyId)
                    .ToList();

                // Complements are found by scanning the global list for rows whose ItemKeyId
                // matches this item.
                foreach (var complement in complementsList)
                {
                    // A complement key missing from GlobalDictionaryItems gets no menu item and no
                    // map entry. BuildComplementOptionGroups then leaves it out of the options.
                    if (!processedItemsIds.Contains(complement.ComplementKeyId) &&
                        GlobalVars.GlobalDictionaryItems.ContainsKey(complement.ComplementKeyId))
                    {
                        var complementItem = GlobalVars.GlobalDictionaryItems[complement.ComplementKeyId];

                        var osStyleId = Guid.NewGuid().ToString();
                        var osId = osStyleId.ToString();

                        itemIdMap[complement.ComplementKeyId] = osId;
                        processedItemsIds.Add(complement.ComplementKeyId);

                        var itemFinal = new OpenDeliveryMenuItem
                        {
                            Id = osId,
                            Name = complementItem.Description,
                            Description = complementItem.ExtraDescription ?? complementItem.Description,
                            ExternalCode = complement.ComplementKeyId,
                            Status = complementItem.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                            Unit = "UN"
                        };

                        // Adiciona imagem ao criar MenuItem
                        var itemImageBase64 = GetItemImageBase64(complementItem);
                        if (!string.IsNullOrEmpty(itemImageBase64))
                        {
                            // The upload name comes from DescriptionHolder of the complement row,
                            // while Name and Description come from the complement item.
                            var uploadedImageUrl = _api?.UploadImage(itemImageBase64, $"{complement.DescriptionHolder}.jpg");
                            if (!string.IsNullOrEmpty(uploadedImageUrl))
                            {
                                itemFinal.Image = new OpenDeliveryImage { Url = uploadedImageUrl };
                            }
                        }

                        keetaItems.Add(itemFinal);
                    }
                }
            }

            // 4. Coleta complementos das pizzas
            foreach (var pizzaTuple in pizzas.Values)
            {
                if (e.CancellationPending)
                    return itemIdMap;

                var pizzaConfig = pizzaTuple.Item2;

                // Coleta items das pizzas
                foreach (var configItem in pizzaConfig.ListConfigItems)
                {
                    // Pizza parts of every type (flavour, border and extra) share this pass. Name
                    // comes from the config row's ItemDescription, while Description and Status
                    // come from the stored item.
                    if (!processedItemsIds.Contains(configItem.ItemKeyId) &&
                        GlobalVars.GlobalDictionaryItems.ContainsKey(configItem.ItemKeyId))
                    {
                        var itemRelatedToPizza = GlobalVars.GlobalDictionaryItems[configItem.ItemKeyId];

                        var osStyleId = Guid.NewGuid().ToString();
                        var osId = osStyleId.ToString();

                        itemIdMap[configItem.ItemKeyId] = osId;
                        processedItemsIds.Add(configItem.ItemKeyId);

                        var itemFinal = new OpenDeliveryMenuItem
                        {
                            Id = osId,
                            Name = configItem.ItemDescription,
                            Description = itemRelatedToPizza.ExtraDescription ?? configItem.ItemDescription,
                            ExternalCode = configItem.ItemKeyId,
                            Status = itemRelatedToPizza.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                            Unit = "UN"
                        };

                        // Adiciona imagem ao criar MenuItem
                        var itemImageBase64 = GetItemImageBase64(itemRelatedToPizza);
                        if (!string.IsNullOrEmpty(itemImageBase64))
                        {
                            var uploadedImageUrl = _api?.UploadImage(itemImageBase64, $"{configItem.Description}.jpg");
                            if (!string.IsNullOrEmpty(uploadedImageUrl))
                            {
                                itemFinal.Image = new OpenDeliveryImage { Url = uploadedImageUrl };
                            }
                        }

                        keetaItems.Add(itemFinal);
                    }
                }
            }

            // 5. Coleta complementos de combos
            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                    return itemIdMap;

                // All composition rows for the item are taken here, header rows included.
                // BuildOptionGroups filters headers out when it builds the groups.
                var combsList = GlobalVars.GlobalListMenuComposition
                    .Where(x => x.MenuId == item.KeyId).ToList();

                foreach (var combo in combsList)
                {
                    if (!processedItemsIds.Contains(combo.ItemId) &&
                        GlobalVars.GlobalDictionaryItems.ContainsKey(combo.ItemId))
                    {
                        var itemRelatedToCombo = GlobalVars.GlobalDictionaryItems[combo.ItemId];

                        var osStyleId = Guid.NewGuid().ToString();
                        var osId = osStyleId.ToString();

                        itemIdMap[combo.ItemId] = osId;
                        processedItemsIds.Add(combo.ItemId);

                        var itemFinal = new OpenDeliveryMenuItem
                        {
                            Id = osId,
                            Name = combo.ItemDescription,
                            Description = itemRelatedToCombo.ExtraDescription ?? combo.ItemDescription,
                            ExternalCode = combo.ItemId,
                            Status = itemRelatedToCombo.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                            Unit = "UN"
                        };

                        // Adiciona imagem ao criar MenuItem
                        var itemImageBase64 = GetItemImageBase64(itemRelatedToCombo);
                        if (!string.IsNullOrEmpty(itemImageBase64))
                        {
                            var uploadedImageUrl = _api?.UploadImage(itemImageBase64, $"{combo.ItemDescription}.jpg");
                            if (!string.IsNullOrEmpty(uploadedImageUrl))
                            {
                                itemFinal.Image = new OpenDeliveryImage { Url = uploadedImageUrl };
                            }
                        }

                        keetaItems.Add(itemFinal);
                    }
                }
            }

            // On cancellation each pass returns the map built so far, and keetaItems holds the
            // items added up to that point.
            return itemIdMap;
        }

        /// <summary>
        /// Constrói OpenDelivery OptionGroups a partir dos Complements, MenuComposition e PizzaConfig (APENAS itens relacionados a produtos comuns)
        /// </summary>
        private List<OpenDeliveryOptionGroup> BuildOptionGroups(
            Dictionary<string, ItemBE> items,
            Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas,
            Dictionary<string, string> itemIdMap,
            ProcessEventArgs e)
        {
            // Collects the distinct groups in the order they are first seen. A shared group
            // appears once, even when many items use it.
            var allOptionGroups = new List<OpenDeliveryOptionGroup>();
            // BuildItemOffers rebuilds the links sent to the platform from RelatedItemKeys, not
            // from this dictionary.
            var keetaItemsId = new Dictionary<string, List<string>>(); // mapa ItemKey -> List<OpenDeliveryOptionGroupId>

            // 1. Grupos de Complementos e Menus (itens simples) e compartilha grupos idênticos
            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                    return allOptionGroups;

                var itemOptionGroupIds = new List<string>();

                // Complementos
                var complements = GlobalVars.GlobalListItemsComplements.Where(x => x.ItemKeyId == item.KeyId).ToList();
                if (complements.Any())
                {
                    // Passing the current count makes new groups continue the index sequence: with
                    // 4 groups listed, the next built group gets Index 4. A group that is replaced
                    // by a cached one drops its index, so gaps can appear.
                    var complementGroups = BuildComplementOptionGroups(item, complements, itemIdMap, allOptionGroups.Count);

                    foreach (var group in complementGroups)
                    {
                        // Obtém o grupo existente ou adiciona o novo
                        var finalGroup = GetOrAddOptionGroup(group, item.KeyId);

                        // Keeps a group returned by the cache, already listed for an earlier item,
                        // from being added a second time.
                        if (!allOptionGroups.Contains(finalGroup))
                            allOptionGroups.Add(finalGroup);

                        itemOptionGroupIds.Add(finalGroup.Id);
                    }
                }

                // Composição de menus
                var menuComposition = GlobalVars.GlobalListMenuComposition.Where(x => x.MenuId == item.KeyId && !x.IsMenuHeader).ToList();
                // Header rows are excluded by the filter above, so only selectable combo
                // components become options.
                if (menuComposition.Any())
                {
                    var comboOptionGroups = BuildMenuOptionGroups(item, menuComposition, itemIdMap, allOptionGroups.Count);

                    foreach (var group in comboOptionGroups)
                    {
                        var finalGroup = GetOrAddOptionGroup(group, item.KeyId);

                        if (!allOptionGroups.Contains(finalGroup))
                            allOptionGroups.Add(finalGroup);

                        itemOptionGroupIds.Add(finalGroup.Id);
                    }
                }

                if (itemOptionGroupIds.Any())
                {
                    keetaItemsId[item.KeyId] = itemOptionGroupIds;
                }
            }

            // Grupos de PIZZAS (sempre individuais, nunca compartilhados)
            foreach (var pizzaTuple in pizzas.Values)
            {
                if (e.CancellationPending)
                    return allOptionGroups;

                var pizzaItem = pizzaTuple.Item1;
                var pizzaConfig = pizzaTuple.Item2;

                // Pizza groups go through the same cache as the others. A pizza whose flavour,
                // border or extra group matches another group's signature therefore shares that
                // group.
                var pizzaOptionGroups = BuildPizzaOptionGroups(pizzaItem, pizzaConfig, itemIdMap, allOptionGroups.Count);

                var itemOptionGroupIds = new List<string>();
                foreach (var group in pizzaOptionGroups)
                {
                    // Testa se o grupo de pizza já existe
                    var finalGroup = GetOrAddOptionGroup(group, pizzaItem.KeyId);

                    if (!allOptionGroups.Contains(finalGroup))
                        allOptionGroups.Add(finalGroup);

                    itemOptionGroupIds.Add(finalGroup.Id);
                }

                if (itemOptionGroupIds.Any())
                {
                    keetaItemsId[pizzaItem.KeyId] = itemOptionGroupIds;
                }
            }

            return allOptionGroups;
        }

        /// <summary>
        /// Constrói OptionGroups de Complementos
        /// </summary>
        private List<OpenDeliveryOptionGroup> BuildComplementOptionGroups(
            ItemBE item,
            List<ItemComplementBE> complements,
            Dictionary<string, string> itemIdMap,
            int startIndex)
        {
            var optionGroups = new List<OpenDeliveryOptionGroup>();

            // Agrupa por tipo (Complement vs Ration)
            var complementsByType = complements.GroupBy(x => x.ComplementType);

            // groupIndex starts at the caller's count and rises by one for each group built, even
            // when that group is later dropped for having no options.
            var groupIndex = startIndex;
            // Complements are split by ComplementType. Only Normal and Ration become groups, and
            // any other type is ignored.
            foreach (var typeGroup in complementsByType)
            {
                // NoExtra (Complement) ou Adicional (Ration)
                if (typeGroup.Key == ComplementType.Normal || typeGroup.Key == ComplementType.Ration)
                {
                    // MaxPermitted counts every complement of the type, including ones skipped
                    // below. For example, three Ration complements with one unknown key give
                    // MaxPermitted 3 and two options. ExternalCode joins the item key with the
                    // numeric type.
                    var optionGroup = new OpenDeliveryOptionGroup
                    {
                        Id = Guid.NewGuid().ToString(),
                        Index = groupIndex++,
                        Name = typeGroup.Key == ComplementType.Normal ? "Complementos" : "Associados",
                        Description = typeGroup.Key == ComplementType.Normal ? "Escolha os complementos (sem custo adicional)" : "Escolha os associados (com custo adicional)",
                        ExternalCode = $"{item.KeyId}-{(int)typeGroup.Key}",
                        Status = OpenDeliveryEntityStatus.AVAILABLE,
                        MinPermitted = 0,
                        MaxPermitted = typeGroup.Count(),
                        PriceMethod = OpenDeliveryPriceMethod.SUM,
                        Options = new List<OpenDeliveryOption>()
                    };
                    optionGroup.RelatedItemKeys.Add(item.KeyId);

                    var optionIndex = 0;
                    foreach (var complement in typeGroup)
                    {
                        // Complements without a map entry or a stored item are skipped, so the
                        // group may end with fewer options than MaxPermitted, or with none.
                        if (!itemIdMap.ContainsKey(complement.ComplementKeyId) ||
                            !GlobalVars.GlobalDictionaryItems.ContainsKey(complement.ComplementKeyId))
                            continue;

                        // Normal complements are priced at zero. Ration complements take the price
                        // from the configured price line through GetItemPrice, using the
                        // constructor config.
                        var complementItem = GlobalVars.GlobalDictionaryItems[complement.ComplementKeyId];

                        // Pega preço do complemento encontrado na linha de preço específica
                        decimal price = (typeGroup.Key == ComplementType.Normal)
                                       ? 0m
                                       : GetItemPrice(complementItem, _config.PriceLine);

                        // Each option's MaxPermitted is the full count of its type, the same as
                        // the group's.
                        var option = new OpenDeliveryOption
                        {
                            Id = Guid.NewGuid().ToString(),
                            ItemId = itemIdMap[complement.ComplementKeyId],
                            Index = optionIndex++,
                            Status = complementItem.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                            Price = new OpenDeliveryItemPrice
                            {
                                OriginalValue = price,
                                Value = price,
                                Currency = "BRL"
                            },
                            MaxPermitted = typeGroup.ToList().Count,
                        };

                        optionGroup.Options.Add(option);
                    }

                    // A group with no options is dropped, so an item whose complements are all
                    // unknown gets no complement group.
                    if (optionGroup.Options.Count > 0)
                        optionGroups.Add(optionGroup);
                }
            }

            return optionGroups;
        }

        /// <summary>
        /// Constrói OptionGroups para Pizzas (sabor, borda, extras)
        /// </summary>
        private List<OpenDeliveryOptionGroup> BuildPizzaOptionGroups(
            ItemBE item,
            PizzaConfigBE pizzaConfig,
            Dictionary<string, string> itemIdMap,
            int startIndex)
        {
            // Up to three groups are built: flavours, borders and extras. Each is built only when
            // the config has rows of that type and at least one of them is mapped.
            var optionGroups = new List<OpenDeliveryOptionGroup>();
            var groupIndex = startIndex;

            // PizzaFlavor
            var flavors = pizzaConfig.ListConfigItems.Where(x => x.Type == (int)PizzaConfigType.Flavor).ToList();
            if (flavors.Any())
            {
                // Min and max are both NumberItems, so exactly that many flavours must be chosen;
                // NumberItems 2 requires exactly two.
                var flavorGroup = new OpenDeliveryOptionGroup
                {
                    Id = Guid.NewGuid().ToString(),
                    Index = groupIndex++,
                    Name = "Sabores",
                    Description = $"Escolha {pizzaConfig.NumberItems} sabor(es)",
                    ExternalCode = $"{item.KeyId}-sabores",
                    Status = OpenDeliveryEntityStatus.AVAILABLE,
                    MinPermitted = pizzaConfig.NumberItems,
                    MaxPermitted = pizzaConfig.NumberItems,
                    PriceMethod = OpenDeliveryPriceMethod.SUM,
                    Options = new List<OpenDeliveryOption>()
                };
                
                flavorGroup.RelatedItemKeys.Add(item.KeyId);
                var optionIndex = 0;
                foreach (var flavor in flavors)
                {
                    // Only parts mapped in BuildItems become options. A part whose item was not in
                    // GlobalDictionaryItems is left out.
                    if (itemIdMap.ContainsKey(flavor.ItemKeyId))
                    {
                        // Each flavour carries its share of the flavour price, rounded to cents
                        // with halves going away from zero. A 50.00 flavour on a three-flavour
                        // pizza gives 16.67, so three such flavours add up to 50.01 under SUM.
                        var priceForFlavor = Math.Round(flavor.Price / pizzaConfig.NumberItems, 2, MidpointRounding.AwayFromZero);
                        var option = new OpenDeliveryOption
                        {
                            Id = Guid.NewGuid().ToString(),
                            ItemId = itemIdMap[flavor.ItemKeyId],
                            Index = optionIndex++,
                            Status = OpenDeliveryEntityStatus.AVAILABLE,
                            Price = new OpenDeliveryItemPrice
                            {
                                OriginalValue = priceForFlavor,
                                Value = priceForFlavor,
                                Currency = "BRL"
                            },
                            MaxPermitted = pizzaConfig.NumberItems
                        };
                        flavorGroup.Options.Add(option);
                    }
                }

                if (flavorGroup.Options.Count > 0)
                    optionGroups.Add(flavorGroup);
            }

            // PizzaBorder
            var borders = pizzaConfig.ListConfigItems.Where(x => x.Type == (int)PizzaConfigType.Border).ToList();
            if (borders.Any())
            {
                // Borders are optional with at most one choice, and each border keeps its full
                // price.
                var borderGroup = new OpenDeliveryOptionGroup
                {
                    Id = Guid.NewGuid().ToString(),
                    Index = groupIndex++,
                    Name = "Bordas",
                    Description = "Escolha a borda (opcional)",
                    ExternalCode = $"{item.KeyId}-bordas",
                    Status = OpenDeliveryEntityStatus.AVAILABLE,
                    MinPermitted = 0,
                    MaxPermitted = 1,
                    PriceMethod = OpenDeliveryPriceMethod.SUM,
                    Options = new List<OpenDeliveryOption>()
                };
                
                borderGroup.RelatedItemKeys.Add(item.KeyId);
                var optionIndex = 0;
                foreach (var border in borders)
                {
                    if (itemIdMap.ContainsKey(border.ItemKeyId))
                    {
                        var option = new OpenDeliveryOption
                        {
                            Id = Guid.NewGuid().ToString(),
                            ItemId = itemIdMap[border.ItemKeyId],
                            Index = optionIndex++,
                            Status = OpenDeliveryEntityStatus.AVAILABLE,
                            Price = new OpenDeliveryItemPrice
                            {
                                OriginalValue = border.Price,
                                Value = border.Price,
                                Currency = "BRL"
                            },
                            MaxPermitted = 1,
                        };
                        borderGroup.Options.Add(option);
                    }
                }

                if (borderGroup.Options.Count > 0)
                    optionGroups.Add(borderGroup);
            }

            // PizzaExtra
            var extras = pizzaConfig.ListConfigItems.Where(x => x.Type == (int)PizzaConfigType.Extra).ToList();
            if (extras.Any())
            {
                // Extras are optional and may all be chosen together, because the maximum is the
                // number of extra rows.
                var extraGroup = new OpenDeliveryOptionGroup
                {
                    Id = Guid.NewGuid().ToString(),
                    Index = groupIndex++,
                    Name = "Extras",
                    Description = "Escolha os extras (opcional)",
                    ExternalCode = $"{item.KeyId}-extras",
                    Status = OpenDeliveryEntityStatus.AVAILABLE,
                    MinPermitted = 0,
                    MaxPermitted = extras.Count,
                    PriceMethod = OpenDeliveryPriceMethod.SUM,
                    Options = new List<OpenDeliveryOption>()
                };
                extraGroup.RelatedItemKeys.Add(item.KeyId);
                var optionIndex = 0;
                foreach (var extra in extras)
                {
                    if (itemIdMap.ContainsKey(extra.ItemKeyId))
                    {
                        var option = new OpenDeliveryOption
                        {
                            Id = Guid.NewGuid().ToString(),
                            ItemId = itemIdMap[extra.ItemKeyId],
                            Index = optionIndex++,
                            Status = OpenDeliveryEntityStatus.AVAILABLE,
                            Price = new OpenDeliveryItemPrice
                            {
                                OriginalValue = extra.Price,
                                Value = extra.Price,
                                Currency = "BRL"
                            },
                            MaxPermitted = extras.Count,
                        };
                        extraGroup.Options.Add(option);
                    }
                }

                if (extraGroup.Options.Count > 0)
                    optionGroups.Add(extraGroup);
            }

            return optionGroups;
        }

        /// <summary>
        /// Constrói OptionGroups para Combos
        /// </summary>
        private static List<OpenDeliveryOptionGroup> BuildMenuOptionGroups(
            ItemBE item,
            List<MenuCompositionBE> menuComposition,
            Dictionary<string, string> itemIdMap,
            int startIndex)
        {
            var optionGroups = new List<OpenDeliveryOptionGroup>();

            // Agrupa por LineLevel (grupos de opções no combo)
            var groupsByLevel = menuComposition.GroupBy(x => x.LineLevel);

            // The index continues from the caller's count, as in the other group builders.
            var groupIndex = startIndex;
            // One group is built per LineLevel. The first row of each level sets the name, the
            // limits and every option's MaxPermitted for the whole level.
            foreach (var levelGroup in groupsByLevel)
            {
                var first = levelGroup.FirstOrDefault();
                // Example: level 2 with no header, LineItems 2 and ItemRequired true gives Name
                // "Opções 2", MinPermitted 1 and MaxPermitted 2. The ?? operator binds before ?:,
                // so MinPermitted reads as (ItemRequired ?? false) ? 1 : 0.
                var optionGroup = new OpenDeliveryOptionGroup
                {
                    Id = Guid.NewGuid().ToString(),
                    Index = groupIndex++,
                    Name = string.IsNullOrWhiteSpace(first.LineHeader) ? $"Opções {first.LineLevel}" : first.LineHeader,
                    Description = $"Escolha até {first?.LineItems ?? 1} item(ns)",
                    ExternalCode = $"{item.KeyId}-{levelGroup.Key}",
                    Status = OpenDeliveryEntityStatus.AVAILABLE,
                    MinPermitted = first?.ItemRequired ?? false ? 1 : 0,
                    MaxPermitted = first?.LineItems ?? 1,
                    PriceMethod = OpenDeliveryPriceMethod.SUM,
                    Options = new List<OpenDeliveryOption>()
                };

                optionGroup.RelatedItemKeys.Add(item.KeyId);
                var optionIndex = 0;
                foreach (var component in levelGroup)
                {
                    // Components are priced with their own ItemPrice from the composition row, not
                    // with the item's retail price.
                    if (itemIdMap.ContainsKey(component.ItemId))
                    {
                        var option = new OpenDeliveryOption
                        {
                            Id = Guid.NewGuid().ToString(),
                            ItemId = itemIdMap[component.ItemId],
                            Index = optionIndex++,
                            Status = OpenDeliveryEntityStatus.AVAILABLE,
                            Price = new OpenDeliveryItemPrice
                            {
                                OriginalValue = component.ItemPrice,
                                Value = component.ItemPrice,
                                Currency = "BRL"
                            },
                            MaxPermitted = first?.LineItems ?? 1,
                        };
                        optionGroup.Options.Add(option);
                    }
                }

                // A level whose components are all unmapped yields no group.
                if (optionGroup.Options.Count > 0)
                    optionGroups.Add(optionGroup);
            }

            return optionGroups;
        }

        /// <summary>
        /// Constrói ItemOffers para todos os Items e Pizzas
        /// </summary>
        private List<OpenDeliveryItemOffer> BuildItemOffers(
            Dictionary<string, ItemBE> items,
            Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas,
            Dictionary<string, string> itemIdMap,
            List<OpenDeliveryOptionGroup> allOptionGroups,
            KeetaConfig config,
            ProcessEventArgs e)
        {
            var itemOffers = new List<OpenDeliveryItemOffer>();
            var offerIndex = 0;

            // Cria lookup ItemId -> OptionGroupIds que referenciam este item (com uma complexidade/processamento menor para ItemOffers)
            var itemToOptionGroupIds = new Dictionary<string, List<string>>();
            // Inverts RelatedItemKeys into a map from local key to group ids, so a shared group
            // appears in the offer of every item that uses it. The Contains check keeps each group
            // id once per item, even if a key was added to a group twice.
            foreach (var group in allOptionGroups)
            {
                if (group.RelatedItemKeys == null || group.RelatedItemKeys.Count == 0)
                    continue;

                foreach (var itemKey in group.RelatedItemKeys)
                {
                    if (!itemToOptionGroupIds.ContainsKey(itemKey))
                        itemToOptionGroupIds[itemKey] = new List<string>();

                    if (!itemToOptionGroupIds[itemKey].Contains(group.Id))
                        itemToOptionGroupIds[itemKey].Add(group.Id);
                }
            }

            // ItemOffers para items simples
            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                    return itemOffers;

                // Offers are made only for plain items and pizzas. Items that appear only as
                // complements, pizza parts or combo components get no offer and are reached
                // through options.
                var keetaOSId = Guid.NewGuid().ToString();
                // The indexer relies on BuildItems having mapped every plain item and pizza. After
                // a cancellation in BuildItems this method is not reached.
                var keetaOSItemId = itemIdMap[item.KeyId];

                // Value and OriginalValue both come from the configured price line. OptionGroupsId
                // is empty for items that no group names.
                var itemOffer = new OpenDeliveryItemOffer
                {
                    Id = keetaOSId,
                    ItemId = keetaOSItemId,
                    Index = offerIndex++,
                    Status = item.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                    Price = new OpenDeliveryItemPrice
                    {
                        Value = GetItemPrice(item, config.PriceLine),
                        OriginalValue = GetItemPrice(item, config.PriceLine),
                        Currency = "BRL"
                    },
                    OptionGroupsId = itemToOptionGroupIds.ContainsKey(item.KeyId) 
                        ? itemToOptionGroupIds[item.KeyId]
                        : new List<string>()
                };

                itemOffers.Add(itemOffer);
            }

            // ItemOffers para Pizzas
            foreach (var pizzaTuple in pizzas.Values)
            {
                if (e.CancellationPending)
                    return itemOffers;

                var pizzaItem = pizzaTuple.Item1;

                var keetaOSId = Guid.NewGuid().ToString();
                var keetaOSItemId = itemIdMap[pizzaItem.KeyId];

                var itemOffer = new OpenDeliveryItemOffer
                {
                    Id = keetaOSId,
                    ItemId = keetaOSItemId,
                    Index = offerIndex++,
                    Status = pizzaItem.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                    Price = new OpenDeliveryItemPrice
                    {
                        Value = GetItemPrice(pizzaItem, config.PriceLine),
                        OriginalValue = GetItemPrice(pizzaItem, config.PriceLine),
                        Currency = "BRL"
                    },
                    OptionGroupsId = itemToOptionGroupIds.ContainsKey(pizzaItem.KeyId) 
                        ? itemToOptionGroupIds[pizzaItem.KeyId]
                        : new List<string>()
                };

                itemOffers.Add(itemOffer);
            }

            return itemOffers;
        }

        /// <summary>
        /// Constrói Categorias
        /// </summary>
        private List<OpenDeliveryMenuCategory> BuildCategories(
            Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies,
            Dictionary<string, string> itemIdMap,
            List<OpenDeliveryItemOffer> itemOffers,
            ProcessEventArgs e)
        {
            var categories = new List<OpenDeliveryMenuCategory>();
            var categoryIndex = 0;

            // Builds one category per family, with Index counting up in the dictionary's
            // enumeration order.
            foreach (var family in itemsFamilies)
            {
                if (e.CancellationPending)
                    return categories;

                var categoryId = Guid.NewGuid().ToString();

                // Obtém os IDs dos itens localmente e os converte para os IDs da Keeta correspondentes usando o mapa
                var itemIds = new List<string>();
                // Family keys are plain items and pizzas, all mapped by BuildItems, so each turns
                // into its menu item id.
                foreach (var itemKey in family.Value.Item2)
                {
                    if (itemIdMap.TryGetValue(itemKey, out var itemId))
                        itemIds.Add(itemId);
                }

                // Encontra ItemOffer para estes items
                var categoryItemOffers = new List<string>();
                foreach (var itemId in itemIds)
                {
                    // Offers are found by a linear search on ItemId, so the cost is items times
                    // offers. When no offer matches, a null id is added, which ValidateReferences
                    // reports as a missing offer.
                    var offer = itemOffers.FirstOrDefault(io => io.ItemId == itemId);
                    categoryItemOffers.Add(offer?.Id);
                }

                // ExternalCode is the local group id. Description falls back to an empty string
                // when the group description is null.
                var category = new OpenDeliveryMenuCategory
                {
                    Id = categoryId,
                    Index = categoryIndex++,
                    Name = family.Value.Item1.Description,
                    Description = family.Value.Item1.Description ?? "",
                    ExternalCode = family.Key,
                    Status = OpenDeliveryEntityStatus.AVAILABLE,
                    ItemOfferId = categoryItemOffers
                };

                categories.Add(category);
            }

            return categories;
        }

        /// <summary>
        /// Constrói Menus (tipicamente 1 menu principal)
        /// </summary>
        private List<OpenDeliveryMenu> BuildMenus(
            List<OpenDeliveryMenuCategory> categories,
            ProcessEventArgs e)
        {
            var menus = new List<OpenDeliveryMenu>();

            if (e.CancellationPending)
                return menus;

            // Cria um menu principal contendo todas as categorias
            var categoryIds = categories.Select(c => c.Id).ToList();

            // A single menu lists every category in build order. Its fixed ExternalCode is the
            // same on every upload, while its Id is new each time.
            var mainMenu = new OpenDeliveryMenu
            {
                Id = Guid.NewGuid().ToString(),
                Name = "Cardápio Principal",
                Description = "Menu completo",
                ExternalCode = "MENU_PRINCIPAL",
                CategoryId = categoryIds
            };

            menus.Add(mainMenu);

            return menus;
        }

        /// <summary>
        /// Constrói Services com o ID do Menu criado
        /// </summary>
        private List<KeetaService> BuildServices(List<OpenDeliveryMenu> menus, KeetaAPI api, string merchantId, ProcessEventArgs e)
        {
            var services = new List<KeetaService>();

            if (e.CancellationPending)
                return services;

            // With no menu there is nothing to attach, so the empty list is returned before the
            // API is called.
            var menuId = menus.FirstOrDefault()?.Id;
            if (string.IsNullOrEmpty(menuId))
                return services;

            // Obtém horários da API Keeta; se não conseguir, cancela o upload
            var keetaWeekHours = new List<KeetaWeekHours>();
            // Without an API the method throws rather than sending services with no hours.
            if (api != null)
            {
                try
                {
                    // The hours currently set for the DELIVERY service are read back and reused,
                    // so the update carries them instead of empty hours.
                    var statusResponse = api.GetMerchantStatusAndServiceHours(merchantId);
                    // Se a resposta é nula, lança exceção para cancelar o upload
                    if (statusResponse == null)
                    {
                        throw new Exception("Não foi possível obter o status do merchant. Verifique a conexão com a API Keeta.");
                    }
                    
                    // Only the first service of type DELIVERY is read, and its week hours feed
                    // both services built below.
                    var deliveryService = statusResponse?.Services?.FirstOrDefault(s => s.ServiceType == "DELIVERY");
                    
                    // Days with a null DayOfWeek list get an empty list, and TimePeriods are
                    // reused as read.
                    if (deliveryService?.ServiceHours?.WeekHours != null && deliveryService.ServiceHours.WeekHours.Count > 0)
                    {
                        foreach (var statusWeekHour in deliveryService.ServiceHours.WeekHours)
                        {
                            keetaWeekHours.Add(new KeetaWeekHours
                            {
                                DayOfWeek = statusWeekHour.DayOfWeek ?? new List<string>(),
                                TimePeriods = statusWeekHour.TimePeriods
                            });
                        }
                    }
                    else
                    {
                        // The user is warned before the throw. The catch below then catches this
                        // throw and wraps it again, so the final message carries both texts.
                        MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, "Keeta", "Não foi possível obter horários de serviço configurados na plataforma. \n" +
                            "Verifique as configurações de horário de funcionamento na plataforma");

                        throw new Exception("O upload foi cancelado para evitar sobrescrever horários existentes.");
                    }
                }
                catch (Exception ex)
                {
                    // Se não conseguir obter os horários, cancela o upload para evitar sobrescrever dados existentes
                    Log.Write("[BuildServices] Erro ao obter horários do merchant: " + ex.Message);
                    // Every failure in the try ends here and is rethrown with the original as the
                    // inner exception. UploadMenu's catch then logs it, and nothing is sent.
                    throw new Exception("Falha ao obter horários dos serviços: " + ex.Message + ". O upload foi cancelado para evitar sobrescrever horários existentes.", ex);
                }
            }
            else
            {
                // Se a API não foi inicializada, cancela o upload
                throw new Exception("API não inicializada. Não é possível obter os horários dos serviços.");
            }

            // Serviço de DELIVERY
            var deliveryService2 = new KeetaService
            {
                Id = Guid.NewGuid().ToString(),
                Status = OpenDeliveryEntityStatus.AVAILABLE,
                ServiceType = "DELIVERY",
                MenuId = menuId,
                ServiceHours = new KeetaServiceHours
                {
                    Id = Guid.NewGuid().ToString(),
                    WeekHours = keetaWeekHours
                }
            };
            // DELIVERY and TAKEOUT get the same menu id and the same week hours list object, each
            // with its own new service and hours ids.
            services.Add(deliveryService2);

            // Serviço de TAKEOUT
            var takeoutService = new KeetaService
            {
                Id = Guid.NewGuid().ToString(),
                Status = OpenDeliveryEntityStatus.AVAILABLE,
                ServiceType = "TAKEOUT",
                MenuId = menuId,
                ServiceHours = new KeetaServiceHours
                {
                     Id = Guid.NewGuid().ToString(),
                    WeekHours = keetaWeekHours
                }
            };
            services.Add(takeoutService);

            return services;
        }

        /// <summary>
        /// Valida integridade de referências
        /// </summary>
        private bool ValidateReferences(
            KeetaMerchantModel merchant,
            BackgroundProcess process)
        {
            // Checks five kinds of link: menu to category, category to offer, offer to item, offer
            // to option group and option to item. Every broken link is logged before the method
            // returns, rather than stopping at the first.
            var isValid = true;

            // Valida Categories existem
            var categoryIds = new HashSet<string>(merchant.Categories.Select(c => c.Id));
            foreach (var menu in merchant.Menus)
            {
                foreach (var catId in menu.CategoryId)
                {
                    if (!categoryIds.Contains(catId))
                    {
                        process.AddLog($"ERRO: Menu '{menu.Name}' referencia categoria inexistente: {catId}");
                        isValid = false;
                    }
                }
            }

            // Valida ItemOffers existem
            var itemOfferIds = new HashSet<string>(merchant.ItemOffers.Select(io => io.Id));
            foreach (var category in merchant.Categories)
            {
                foreach (var offerId in category.ItemOfferId)
                {
                    if (!itemOfferIds.Contains(offerId))
                    {
                        process.AddLog($"ERRO: Categoria '{category.Name}' referencia oferta inexistente: {offerId}");
                        isValid = false;
                    }
                }
            }

            // Valida Items existem
            var itemIds = new HashSet<string>(merchant.Items.Select(i => i.Id));
            foreach (var itemOffer in merchant.ItemOffers)
            {
                if (!itemIds.Contains(itemOffer.ItemId))
                {
                    process.AddLog($"ERRO: ItemOffer '{itemOffer.Id}' referencia item inexistente: {itemOffer.ItemId}");
                    isValid = false;
                }
            }

            // Valida OptionGroups existem
            var optionGroupIds = new HashSet<string>(merchant.OptionGroups.Select(og => og.Id));
            foreach (var itemOffer in merchant.ItemOffers)
            {
                foreach (var ogId in itemOffer.OptionGroupsId)
                {
                    if (!optionGroupIds.Contains(ogId))
                    {
                        process.AddLog($"ERRO: ItemOffer '{itemOffer.Id}' referencia OptionGroup inexistente: {ogId}");
                        isValid = false;
                    }
                }
            }

            // Options are checked against the same item id set as offers, so each complement,
            // pizza part or combo part needs its own menu item.
            foreach (var optionGroup in merchant.OptionGroups)
            {
                foreach (var option in optionGroup.Options)
                {
                    if (!itemIds.Contains(option.ItemId))
                    {
                        process.AddLog($"ERRO: Option '{option.Id}' referencia item inexistente: {option.ItemId}");
                        isValid = false;
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Envia atualização final para a API Keeta
        /// </summary>
        private bool SendMerchantUpdate(
            KeetaAPI api,
            string merchantId,
            KeetaMerchantModel merchant,
            BackgroundProcess process)
        {
            try
            {
                // Success depends only on UpdateMerchant's result.
                var success = api.UpdateMerchant(merchantId, merchant);
                if (success)
                {
                    process.AddLog("Atualização enviada com sucesso!");

                    // Ativa o restaurante
                    api.UpdateMerchantStatus(merchantId, OpenDeliveryMerchantStatus.AVAILABLE);

                    // The return value of the status call is not used. An exception from that call
                    // is caught below and makes the method return false, even though the update
                    // was already sent.
                    return true;
                }
                else
                {
                    process.AddLog("ERRO: Falha ao enviar atualização");
                    return false;
                }
            }
            catch (Exception ex)
            {
                process.AddLog("ERRO: Exceção ao enviar atualização: " + ex.Message);
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Registra resumo final da operação
        /// </summary>
        private void LogSummary(BackgroundProcess process, KeetaMerchantModel merchant, bool success)
        {
            process.AddLog(string.Empty);
            process.AddLog("========================================");
            process.AddLog("RESUMO DO UPLOAD - KEETA");
            process.AddLog("========================================");
            process.AddLog("Status: " + (success ? "✓ SUCESSO" : "✗ FALHA"));
            process.AddLog(string.Empty);
            process.AddLog($"Menus criados: {merchant.Menus.Count}");
            process.AddLog($"Categorias criadas: {merchant.Categories.Count}");
            process.AddLog($"Items criados: {merchant.Items.Count}");
            process.AddLog($"ItemOffers criados: {merchant.ItemOffers.Count}");
            process.AddLog($"OptionGroups criados: {merchant.OptionGroups.Count}");

            // Groups with a null Options list count as zero options.
            var totalOptions = merchant.OptionGroups.Sum(og => og.Options?.Count ?? 0);
            process.AddLog($"Options criados: {totalOptions}");

            process.AddLog("========================================");
            process.AddLog(string.Empty);
        }

        /// <summary>
        /// Obtém o preço de um item baseado na linha de preço configurada
        /// </summary>
        private decimal GetItemPrice(ItemBE item, int priceLine)
        {
            return priceLine switch
            {
                1 => item.RetailPrice1,
                2 => item.RetailPrice2,
                3 => item.RetailPrice3,
                4 => item.RetailPrice4,
                5 => item.RetailPrice5,
                _ => item.RetailPrice1
            };
        }
    }
}
