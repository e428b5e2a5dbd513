/*
 * Turns a local item catalog into the parts of an OpenDelivery menu: menu items, option groups,
 * item offers, categories and one root menu, and then checks that every ID they point at exists.
 * The public methods are meant to run in order. OrganizeLocalData splits the input into plain
 * items, configured pizzas and families. BuildItems assigns menu item IDs and returns the
 * key-to-ID map that the option group and offer steps look up; categories need the offers, the
 * menu needs the categories, and ValidateReferences takes all of them. Option groups with
 * identical content are merged through a cache field that lives as long as the instance, and every
 * loop returns what it has built so far once cancellation is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using OpenDeliveryMenu = RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// Lógica central de construção do menu OpenDelivery.
    /// Não tem acesso a rede; não grava nada.
    /// </summary>
    public sealed class MenuUploadCommon
    {
        // Cache in-memory de OptionGroups por signature durante a construção do menu
        private readonly Dictionary<string, OpenDeliveryMenu.OpenDeliveryOptionGroup> _optionGroupCache = new Dictionary<string, OpenDeliveryMenu.OpenDeliveryOptionGroup>();

        // =====================================================================
        // ETAPA 1: Organizar dados locais
        // =====================================================================

        /// <summary>
        /// Carrega dados do contexto e organiza em dicionários por ID.
        /// Ignora itens repetidos e itens sem família.
        /// </summary>
        public void OrganizeLocalData(
            DbUniversal dbContext,
            List<ItemBE> itemsList,
            ProcessEventArgs e,
            out Dictionary<string, ItemBE> items,
            out Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies,
            out Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas)
        {
            // The out dictionaries are assigned before any loop runs, so the caller always gets
            // usable, possibly partial, dictionaries even when cancellation stops the loop at
            // once.
            items = new Dictionary<string, ItemBE>();
            pizzas = new Dictionary<string, Tuple<ItemBE, PizzaConfigBE>>();
            itemsFamilies = new Dictionary<string, Tuple<ItemGroupBE, List<string>>>();
            // One provider is created per call and reused for every pizza configuration lookup
            // below.
            var pizzaConfigProvider = new PizzaConfigProvider(dbContext);

            foreach (var item in itemsList)
            {
                // On cancellation the method simply returns; the only sign that the dictionaries
                // are partial is the flag itself.
                if (e.CancellationPending)
                {
                    return;
                }

                // The first entry with a given KeyId wins; later entries with the same key are
                // ignored, whether the first one went to items or to pizzas.
                if (items.ContainsKey(item.KeyId) || pizzas.ContainsKey(item.KeyId))
                {
                    continue;
                }

                // The global family list is scanned linearly for each item, and an item whose
                // GroupId matches no family is dropped and never reaches the menu.
                var family = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == item.GroupId);
                if (family == null)
                {
                    continue;
                }

                var familyId = family.Id.ToString();
                // The family entry is created before the pizza check, so a family whose only items
                // are pizzas without a configuration still ends up with an empty key list.
                if (!itemsFamilies.ContainsKey(familyId))
                {
                    itemsFamilies.Add(familyId, new Tuple<ItemGroupBE, List<string>>(family, new List<string>()));
                }

                // Pizzas are kept apart because their options come from the pizza configuration
                // rather than from complements or menu composition.
                if (item.ItemType == (int)ItemType.Pizza)
                {
                    // A pizza with no stored configuration is dropped silently: it goes neither
                    // into pizzas nor into its family's key list.
                    var pizzaConfig = pizzaConfigProvider.DbSelect(item.KeyId, false);
                    if (pizzaConfig != null)
                    {
                        pizzas.Add(item.KeyId, new Tuple<ItemBE, PizzaConfigBE>(item, pizzaConfig));
                        // Family key lists keep the order in which items appear in itemsList, and
                        // BuildCategories later maps them to offers in that order.
                        itemsFamilies[familyId].Item2.Add(item.KeyId);
                    }
                }
                else
                {
                    // Every non-pizza item type lands here, including items that only act as menus
                    // through menu composition lines.
                    items.Add(item.KeyId, item);
                    itemsFamilies[familyId].Item2.Add(item.KeyId);
                }
            }
        }

        // =====================================================================
        // ETAPA 2: Construir itens do menu
        // =====================================================================

        /// <summary>
        /// Regista o itemId no mapeamento e adiciona o OpenDeliveryMenuItem correspondente.
        /// </summary>
        private static void AddItem(
            List<OpenDeliveryMenu.OpenDeliveryMenuItem> builtItems,
            Dictionary<string, string> itemIdMap,
            string keyId,
            ItemBE source,
            Func<string, string> createItemId,
            Func<ItemBE, string> getImageUrlOrNull,
            string nameOverride = null)
        {
            // ID creation is left to the caller; the map keeps the last ID produced for a key, so
            // a key passed here twice maps to the second one.
            var itemId = createItemId(keyId);
            itemIdMap[keyId] = itemId;

            // Name falls back from the override to the item description, while Description prefers
            // ExtraDescription, then the override, then the description. For example, with no
            // ExtraDescription and an override "Calabresa", both Name and Description are
            // "Calabresa".
            var menuItem = new OpenDeliveryMenu.OpenDeliveryMenuItem
            {
                Id = itemId,
                Name = nameOverride ?? source.Description,
                Description = source.ExtraDescription ?? nameOverride ?? source.Description,
                ExternalCode = keyId,
                Status = source.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                Unit = "UN"
            };

            // The image callback is optional; a null callback, or a result that is null or empty,
            // leaves Image unset.
            var imageUrl = getImageUrlOrNull?.Invoke(source);
            if (!string.IsNullOrEmpty(imageUrl))
            {
                menuItem.Image = new OpenDeliveryMenu.OpenDeliveryImage
                {
                    Url = imageUrl
                };
            }

            builtItems.Add(menuItem);
        }

        /// <summary>
        /// Constrói o array de itens do menu a partir de itens simples e pizzas,
        /// incluindo complementos, elementos de pizza e itens de menu composto.
        /// </summary>
        public Dictionary<string, string> BuildItems(
            Dictionary<string, ItemBE> items,
            Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas,
            ProcessEventArgs e,
            Func<string, string> createItemId,
            Func<ItemBE, string> getImageUrlOrNull,
            out List<OpenDeliveryMenu.OpenDeliveryMenuItem> builtItems,
            bool ignoreMenuHeaders = true)
        {
            // builtItems and the returned map grow together, and each map value is the Id of a
            // menu item added to builtItems.
            builtItems = new List<OpenDeliveryMenu.OpenDeliveryMenuItem>();
            var itemIdMap = new Dictionary<string, string>();
            // Tracks only secondary items (complements, pizza config elements, composition items),
            // so an item shared by several parents is built once; main items and pizza bases are
            // not recorded here.
            var builtKeyIds = new HashSet<string>();

            // The five passes run in a fixed order that is also the order of builtItems: plain
            // items, pizza bases, complements, pizza config elements, then menu composition items.
            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                {
                    // A partial map on cancellation matters downstream: BuildItemOffers reads the
                    // map by indexer and throws KeyNotFoundException for an item that got no
                    // entry.
                    return itemIdMap;
                }
                AddItem(builtItems, itemIdMap, item.KeyId, item, createItemId, getImageUrlOrNull);
            }

            foreach (var pizza in pizzas.Values)
            {
                if (e.CancellationPending)
                {
                    return itemIdMap;
                }

                var pizzaBase = pizza.Item1;
                // Only the pizza's base item is built here; its flavors, borders and extras come
                // in the config pass below.
                AddItem(builtItems, itemIdMap, pizzaBase.KeyId, pizzaBase, createItemId, getImageUrlOrNull);
            }

            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                {
                    return itemIdMap;
                }

                // Complement lines are found by scanning the global complement list for each plain
                // item, and ToList snapshots the matches before AddItem runs.
                foreach (var compl in GlobalVars.GlobalListItemsComplements.Where(x => x.ItemKeyId == item.KeyId).ToList())
                {
                    if (builtKeyIds.Contains(compl.ComplementKeyId))
                    {
                        continue;
                    }
                    // A complement key absent from GlobalDictionaryItems gets no menu item, and
                    // BuildComplementOptionGroups later leaves out the matching option for the
                    // same reason.
                    if (!GlobalVars.GlobalDictionaryItems.ContainsKey(compl.ComplementKeyId))
                    {
                        continue;
                    }

                    builtKeyIds.Add(compl.ComplementKeyId);
                    var complementItem = GlobalVars.GlobalDictionaryItems[compl.ComplementKeyId];
                    AddItem(builtItems, itemIdMap, compl.ComplementKeyId, complementItem, createItemId, getImageUrlOrNull);
                }
            }

            foreach (var pizza in pizzas.Values)
            {
                if (e.CancellationPending)
                {
                    return itemIdMap;
                }

                // Config elements are named with the configuration's own ItemDescription rather
                // than the catalog description.
                foreach (var configItem in pizza.Item2.ListConfigItems)
                {
                    if (builtKeyIds.Contains(configItem.ItemKeyId))
                    {
                        continue;
                    }
                    if (!GlobalVars.GlobalDictionaryItems.ContainsKey(configItem.ItemKeyId))
                    {
                        continue;
                    }

                    // The key is marked before building, so the same element used by another
                    // pizza's configuration is skipped later.
                    builtKeyIds.Add(configItem.ItemKeyId);
                    var configElement = GlobalVars.GlobalDictionaryItems[configItem.ItemKeyId];
                    AddItem(builtItems, itemIdMap, configItem.ItemKeyId, configElement, createItemId, getImageUrlOrNull, configItem.ItemDescription);
                }
            }

            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                {
                    return itemIdMap;
                }

                // With ignoreMenuHeaders true (the default), header lines are excluded;
                // BuildOptionGroups applies the same filter, and it only creates an option for a
                // composition line whose item was built here.
                foreach (var menu in GlobalVars.GlobalListMenuComposition.Where(x => x.MenuId == item.KeyId && (!ignoreMenuHeaders || !x.IsMenuHeader)).ToList())
                {
                    if (builtKeyIds.Contains(menu.ItemId))
                    {
                        continue;
                    }
                    if (!GlobalVars.GlobalDictionaryItems.ContainsKey(menu.ItemId))
                    {
                        continue;
                    }

                    builtKeyIds.Add(menu.ItemId);
                    var menuItem = GlobalVars.GlobalDictionaryItems[menu.ItemId];
                    // As with pizza elements, the composition line's ItemDescription becomes the
                    // item's name.
                    AddItem(builtItems, itemIdMap, menu.ItemId, menuItem, createItemId, getImageUrlOrNull, menu.ItemDescription);
                }
            }

            return itemIdMap;
        }

        // =====================================================================
        // ETAPA 3: Construir OptionGroups (com cache)
        // =====================================================================

        /// <summary>
        /// Constrói todos os OptionGroups do menu (complementos, associados, menu composto, pizzas).
        /// Usa cache para reutilizar grupos com mesma signature.
        /// </summary>
        public List<OpenDeliveryMenu.OpenDeliveryOptionGroup> BuildOptionGroups(
            Dictionary<string, ItemBE> items,
            Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas,
            Dictionary<string, string> itemIdMap,
            int priceLine,
            ProcessEventArgs e,
            bool ignoreMenuHeaders = true)
        {
            // Groups are appended with plain items first, then pizzas; a group reused from the
            // cache stays at the position where it was first added.
            var allOptionGroups = new List<OpenDeliveryMenu.OpenDeliveryOptionGroup>();

            // Opções de itens comuns
            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                {
                    return allOptionGroups;
                }

                // Complementos
                var complements = GlobalVars.GlobalListItemsComplements.Where(x => x.ItemKeyId == item.KeyId).ToList();
                // Only items with at least one complement line get complement groups.
                if (complements.Any())
                {
                    // allOptionGroups.Count becomes the starting Index of the new groups, which
                    // are built before the cache check. A group merged into a cached one is
                    // discarded together with its Index.
                    var complGroups = BuildComplementOptionGroups(item, complements, itemIdMap, allOptionGroups.Count, priceLine);
                    foreach (var group in complGroups)
                    {
                        // Each group goes through the cache, so two items with identical
                        // complement sets share one group whose RelatedItemKeys lists both items.
                        AddGroupWithCache(allOptionGroups, group, item.KeyId);
                    }
                }

                // Composição de menu
                var menuComposition = GlobalVars.GlobalListMenuComposition.Where(x => x.MenuId == item.KeyId && (!ignoreMenuHeaders || !x.IsMenuHeader)).ToList();
                if (menuComposition.Any())
                {
                    // Composition groups are built from the same filtered lines that BuildItems
                    // used, so their options resolve through itemIdMap.
                    var menuGroups = BuildMenuOptionGroups(item, menuComposition, itemIdMap, allOptionGroups.Count);
                    foreach (var group in menuGroups)
                    {
                        AddGroupWithCache(allOptionGroups, group, item.KeyId);
                    }
                }
            }

            // Opções de pizzas
            foreach (var pizzaKey in pizzas.Keys)
            {
                if (e.CancellationPending)
                {
                    return allOptionGroups;
                }

                var pizza = pizzas[pizzaKey];
                var pizzaItem = pizza.Item1;
                var pizzaConfig = pizza.Item2;

                // Pizzas get only groups built from their configuration, never complement or
                // composition groups.
                var pizzaGroups = BuildPizzaOptionGroups(pizzaItem, pizzaConfig, itemIdMap, allOptionGroups.Count);
                foreach (var group in pizzaGroups)
                {
                    AddGroupWithCache(allOptionGroups, group, pizzaItem.KeyId);
                }
            }

            return allOptionGroups;
        }

        // =====================================================================
        // ETAPA 4: Construir ItemOffers
        // =====================================================================

        /// <summary>
        /// Cria uma oferta por item (simples ou pizza config).
        /// Cada ItemOffer contém o preço específico e as opções disponíveis.
        /// Usa priceLine para escolher o preço (RetailPrice1..5).
        /// </summary>
        public List<OpenDeliveryMenu.OpenDeliveryItemOffer> BuildItemOffers(
            Dictionary<string, ItemBE> items,
            Dictionary<string, Tuple<ItemBE, PizzaConfigBE>> pizzas,
            Dictionary<string, string> itemIdMap,
            List<OpenDeliveryMenu.OpenDeliveryOptionGroup> allOptionGroups,
            int priceLine,
            ProcessEventArgs e,
            Func<string, string> createOfferId)
        {
            var itemOffers = new List<OpenDeliveryMenu.OpenDeliveryItemOffer>();
            // globalIndex runs across both loops: with 3 plain items and 2 pizzas, the items get
            // indexes 0 to 2 and the pizzas 3 and 4.
            var globalIndex = 0;

            // Cache O(1) para mapear OptionGroups por itemKeyId
            var itemOptionGroupMap = new Dictionary<string, List<string>>();
            // Inverts each group's RelatedItemKeys into an item-key-to-group-Id lookup, so each
            // offer finds its groups without scanning them all. A shared group appears in the list
            // of every item it serves.
            foreach (var group in allOptionGroups)
            {
                // Groups with no related item key are attached to no offer.
                if (group.RelatedItemKeys == null || group.RelatedItemKeys.Count == 0)
                {
                    continue;
                }
                foreach (var itemKey in group.RelatedItemKeys)
                {
                    if (!itemOptionGroupMap.ContainsKey(itemKey))
                    {
                        itemOptionGroupMap[itemKey] = new List<string>();
                    }
                    // Keeps each group Id once per item, even if the same key appears more than
                    // once in a group's RelatedItemKeys.
                    if (!itemOptionGroupMap[itemKey].Contains(group.Id))
                    {
                        itemOptionGroupMap[itemKey].Add(group.Id);
                    }
                }
            }

            // Função auxiliar para criar offer de um item
            void AddOffer(ItemBE item)
            {
                // Offer IDs come from the caller's callback, keyed by the same KeyId that was used
                // for the menu item ID.
                var offerId = createOfferId(item.KeyId);
                // This indexer throws KeyNotFoundException if BuildItems did not map this key, for
                // example after it was cancelled.
                var itemId = itemIdMap[item.KeyId];

                // The same price goes into both Value and OriginalValue, so no discount is
                // expressed.
                var price = GetItemPrice(item, priceLine);

                itemOffers.Add(new OpenDeliveryMenu.OpenDeliveryItemOffer
                {
                    Id = offerId,
                    ItemId = itemId,
                    Index = globalIndex++,
                    Status = item.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                    Price = new OpenDeliveryMenu.OpenDeliveryItemPrice
                    {
                        Value = price,
                        OriginalValue = price,
                        Currency = "BRL"
                    },
                    OptionGroupsId = itemOptionGroupMap.ContainsKey(item.KeyId) ? itemOptionGroupMap[item.KeyId] : new List<string>()
                });
            }

            // Offers are created only for plain items and pizza bases; complements, pizza elements
            // and composition items have menu items but no offers of their own.
            foreach (var item in items.Values)
            {
                if (e.CancellationPending)
                {
                    return itemOffers;
                }
                AddOffer(item);
            }

            foreach (var pizzaKey in pizzas.Keys)
            {
                if (e.CancellationPending)
                {
                    return itemOffers;
                }
                AddOffer(pizzas[pizzaKey].Item1);
            }

            return itemOffers;
        }

        // =====================================================================
        // ETAPA 5: Construir Categorias
        // =====================================================================

        /// <summary>
        /// Constrói categorias do menu a partir dos departamentos (grupos de itens).
        /// Ordem: 0, 1, 2, ... (sem pular)
        /// </summary>
        public List<OpenDeliveryMenu.OpenDeliveryMenuCategory> BuildCategories(
            Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies,
            Dictionary<string, string> itemIdMap,
            List<OpenDeliveryMenu.OpenDeliveryItemOffer> itemOffers,
            ProcessEventArgs e,
            Func<string, string> createCategoryId)
        {
            var categories = new List<OpenDeliveryMenu.OpenDeliveryMenuCategory>();
            // The index counts only categories actually added, so it runs 0, 1, 2 with no gaps.
            var categoryIndex = 0;

            // One category per family, in the enumeration order of itemsFamilies; a family with no
            // mapped items still becomes a category with an empty offer list.
            foreach (var family in itemsFamilies)
            {
                if (e.CancellationPending)
                {
                    return categories;
                }

                // The category ID comes from the caller's callback, and the family key is also
                // kept as ExternalCode.
                var categoryId = createCategoryId(family.Key);
                var itemIds = new List<string>();

                // Coleta os itemIds reais para este grupo
                foreach (var itemKeyId in family.Value.Item2)
                {
                    // Keys without a menu item ID, such as after BuildItems stopped early, are
                    // skipped instead of failing.
                    if (itemIdMap.TryGetValue(itemKeyId, out var actualItemId))
                    {
                        itemIds.Add(actualItemId);
                    }
                }

                // Busca os itemOfferIds correspondentes aos itemIds deste grupo
                var categoryItemOfferIds = new List<string>();
                foreach (var itemId in itemIds)
                {
                    // Each item's offer is found by a linear scan of all offers, taking the first
                    // one whose ItemId matches, so the cost grows with items times offers.
                    categoryItemOfferIds.Add(itemOffers.FirstOrDefault(io => io.ItemId == itemId)?.Id);
                }

                // Index sequencial: 0, 1, 2, ... (sem pular)
                categories.Add(new OpenDeliveryMenu.OpenDeliveryMenuCategory
                {
                    Id = categoryId,
                    Index = categoryIndex++,
                    Name = family.Value.Item1.Description,
                    Description = family.Value.Item1.Description ?? "",
                    ExternalCode = family.Key,
                    Status = OpenDeliveryEntityStatus.AVAILABLE,
                    ItemOfferId = categoryItemOfferIds
                });
            }

            return categories;
        }

        // =====================================================================
        // ETAPA 6: Construir Menus
        // =====================================================================

        /// <summary>
        /// Constrói menu raiz que aglutina todas as categorias.
        /// </summary>
        public List<OpenDeliveryMenu.OpenDeliveryMenu> BuildMenus(
            List<OpenDeliveryMenu.OpenDeliveryMenuCategory> categories,
            ProcessEventArgs e,
            Func<string> createMenuId)
        {
            var menus = new List<OpenDeliveryMenu.OpenDeliveryMenu>();

            // The method checks cancellation once, since it builds a single menu.
            if (e.CancellationPending)
            {
                return menus;
            }

            // Exactly one root menu holds every category ID, in the order of categories, with a
            // fixed name, description and external code.
            menus.Add(new OpenDeliveryMenu.OpenDeliveryMenu
            {
                Id = createMenuId(),
                Name = "Cardápio Principal",
                Description = "Menu completo",
                ExternalCode = "MENU_PRINCIPAL",
                CategoryId = categories.Select(c => c.Id).ToList()
            });

            return menus;
        }

        // =====================================================================
        // ETAPA 7: Validação de integridade referencial
        // =====================================================================

        /// <summary>
        /// Valida que todas as referências cruzadas entre categorias, offers, items e option groups existem.
        /// Loga cada referência inexistente encontrada.
        /// </summary>
        public bool ValidateReferences(
            IEnumerable<OpenDeliveryMenu.OpenDeliveryMenu> menus,
            IEnumerable<OpenDeliveryMenu.OpenDeliveryMenuCategory> categories,
            IEnumerable<OpenDeliveryMenu.OpenDeliveryMenuItem> items,
            IEnumerable<OpenDeliveryMenu.OpenDeliveryItemOffer> offers,
            IEnumerable<OpenDeliveryMenu.OpenDeliveryOptionGroup> optionGroups,
            Action<string> log)
        {
            // allOk only ever goes from true to false, so every check runs and every broken
            // reference is logged rather than stopping at the first one.
            var allOk = true;

            // Construir sets para busca O(1)
            var categoryIds = new HashSet<string>(categories.Select(c => c.Id));
            // The sets only test whether an ID exists; duplicate IDs collapse into one entry and
            // are not reported by any check.
            var offerIds = new HashSet<string>(offers.Select(o => o.Id));
            var itemIds = new HashSet<string>(items.Select(i => i.Id));
            var optionGroupIds = new HashSet<string>(optionGroups.Select(og => og.Id));

            // (1) Validar menus -> categorias
            foreach (var menu in menus)
            {
                // Each category ID listed on a menu must match a built category.
                foreach (var catId in menu.CategoryId)
                {
                    if (!categoryIds.Contains(catId))
                    {
                        log($"ERRO: Menu '{menu.Name}' referencia categoria inexistente: {catId}");
                        allOk = false;
                    }
                }
            }

            // (2) Validar categorias -> offers
            foreach (var cat in categories)
            {
                // Category offer lists come from BuildCategories, and each entry must be the Id of
                // a built offer.
                foreach (var offerIdRef in cat.ItemOfferId)
                {
                    if (!offerIds.Contains(offerIdRef))
                    {
                        log($"ERRO: Categoria '{cat.Name}' referencia oferta inexistente: {offerIdRef}");
                        allOk = false;
                    }
                }
            }

            // (3) Validar offers -> items
            foreach (var offer in offers)
            {
                // Each offer's ItemId must match a menu item Id from BuildItems.
                if (!itemIds.Contains(offer.ItemId))
                {
                    log($"ERRO: ItemOffer '{offer.Id}' referencia item inexistente: {offer.ItemId}");
                    allOk = false;
                }
            }

            // (4) Validar offers -> option groups
            foreach (var offer in offers)
            {
                // Offer group references come from RelatedItemKeys, so a group dropped after being
                // linked to an item would show up here.
                foreach (var ogRef in offer.OptionGroupsId)
                {
                    if (!optionGroupIds.Contains(ogRef))
                    {
                        log($"ERRO: ItemOffer '{offer.Id}' referencia OptionGroup inexistente: {ogRef}");
                        allOk = false;
                    }
                }
            }

            // (5) Validar option groups -> options -> items
            foreach (var og in optionGroups)
            {
                // Options are checked against menu item IDs, so every secondary item used by an
                // option group has to be built by BuildItems.
                foreach (var opt in og.Options)
                {
                    if (!itemIds.Contains(opt.ItemId))
                    {
                        log($"ERRO: Option '{opt.Id}' referencia item inexistente: {opt.ItemId}");
                        allOk = false;
                    }
                }
            }

            // Empty inputs pass: with no menus, categories, offers or groups, the result is true.
            return allOk;
        }

        // =====================================================================
        // Métodos auxiliares
        // =====================================================================

        public static decimal GetItemPrice(ItemBE item, int priceLine)
        {
            // priceLine selects one of the five retail prices; any other value, such as 0 or 6,
            // falls back to RetailPrice1.
            switch (priceLine)
            {
                case 1:
                    return item.RetailPrice1;
                case 2:
                    return item.RetailPrice2;
                case 3:
                    return item.RetailPrice3;
                case 4:
                    return item.RetailPrice4;
                case 5:
                    return item.RetailPrice5;
                default:
                    return item.RetailPrice1;
            }
        }

        /// <summary>
        /// Adiciona OptionGroup com deduplicação via cache.
        /// Se um grupo com a mesma signature já existe, adiciona o item ao grupo existente.
        /// </summary>
        private void AddGroupWithCache(
            List<OpenDeliveryMenu.OpenDeliveryOptionGroup> all,
            OpenDeliveryMenu.OpenDeliveryOptionGroup group,
            string relatedItemKeyId)
        {
            // The cached group, not necessarily the one passed in, is what goes into the list; the
            // Contains check keeps a reused group from being listed twice when a later item
            // matches it.
            var cachedGroup = GetOrAddOptionGroup(group, relatedItemKeyId);
            if (!all.Contains(cachedGroup))
            {
                all.Add(cachedGroup);
            }
        }

        /// <summary>
        /// Obtém ou adiciona um OptionGroup ao cache.
        /// Se um grupo com a mesma signature já existe, adiciona o item ao grupo existente.
        /// </summary>
        private OpenDeliveryMenu.OpenDeliveryOptionGroup GetOrAddOptionGroup(
            OpenDeliveryMenu.OpenDeliveryOptionGroup newGroup,
            string relatedItemKeyId)
        {
            // Two groups match only if name, min, max, price method and the sorted option ItemIds
            // with their prices are all equal. Id, Index, ExternalCode and Description are not in
            // the key.
            var signature = BuildOptionGroupSignature(newGroup);
            // On a hit, the newly built group is discarded, including its Id and Index, and only
            // the item key is added to the existing group.
            if (_optionGroupCache.TryGetValue(signature, out var existing))
            {
                if (!existing.RelatedItemKeys.Contains(relatedItemKeyId))
                {
                    existing.RelatedItemKeys.Add(relatedItemKeyId);
                }
                return existing;
            }

            // On a miss, the new group itself becomes the cache entry, and later matches attach
            // their item keys to this object.
            newGroup.RelatedItemKeys.Add(relatedItemKeyId);
            // The cache is an instance field that no method here clears, so one instance matches
            // groups against everything it has built before.
            _optionGroupCache[signature] = newGroup;
            return newGroup;
        }

        /// <summary>
        /// Constrói a signature única de um OptionGroup baseado no conteúdo.
        /// Signature = name + minPermitted + maxPermitted + priceMethod + sorted(optionItemIds + prices).
        /// </summary>
        private static string BuildOptionGroupSignature(OpenDeliveryMenu.OpenDeliveryOptionGroup group)
        {
            // Sorting makes the key independent of option order. For example, options [B, A] and
            // [A, B] give the same key.
            var sortedOptionIds = group.Options.Select(o => $"{o.ItemId}={o.Price?.Value}/{o.Price?.OriginalValue}").OrderBy(id => id, StringComparer.Ordinal);
            // Each option becomes "ItemId=Value/OriginalValue", for example "a=5/5" and "b=0/0",
            // joined with "|" after sorting. A group named "Complementos" with min 0, max 2 and
            // SUM then gives "Complementos:0:2:SUM:a=5/5|b=0/0".
            var optionIdsJoined = string.Join("|", sortedOptionIds);
            return $"{group.Name ?? ""}:{group.MinPermitted}:{group.MaxPermitted}:{group.PriceMethod}:{optionIdsJoined}";
        }

        /// <summary>
        /// Constrói OptionGroups para complementos de itens (complementos livres + associados).
        /// </summary>
        private static List<OpenDeliveryMenu.OpenDeliveryOptionGroup> BuildComplementOptionGroups(
            ItemBE item,
            List<ItemComplementBE> complements,
            Dictionary<string, string> itemIdMap,
            int startIndex,
            int priceLine)
        {
            var groups = new List<OpenDeliveryMenu.OpenDeliveryOptionGroup>();
            // Complement lines are split by type; only Normal and Ration produce a group, and any
            // other type is ignored.
            var groupedByType = complements.GroupBy(x => x.ComplementType);
            // groupIndex starts at the caller's running count, so indexes continue after the
            // groups built before.
            var groupIndex = startIndex;

            foreach (var typeGroup in groupedByType)
            {
                if (typeGroup.Key == ComplementType.Normal || typeGroup.Key == ComplementType.Ration)
                {
                    // Normal gives "Complementos" at no charge and Ration gives "Associados"
                    // priced at the chosen price line. Both allow from 0 up to the number of
                    // complement lines of that type, and ExternalCode is the item key plus the
                    // numeric type.
                    var optionGroup = new OpenDeliveryMenu.OpenDeliveryOptionGroup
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
                        Options = new List<OpenDeliveryMenu.OpenDeliveryOption>()
                    };

                    // The parent item key lets BuildItemOffers attach this group to the parent's
                    // offer.
                    optionGroup.RelatedItemKeys.Add(item.KeyId);

                    var optionIndex = 0;
                    foreach (var complement in typeGroup)
                    {
                        // An option needs both a built menu item and a catalog entry; a complement
                        // missing either one is left out.
                        if (itemIdMap.ContainsKey(complement.ComplementKeyId) && GlobalVars.GlobalDictionaryItems.ContainsKey(complement.ComplementKeyId))
                        {
                            var complementItem = GlobalVars.GlobalDictionaryItems[complement.ComplementKeyId];
                            // Normal complements cost 0; for Ration with priceLine 2, the option
                            // takes the complement item's RetailPrice2.
                            var price = typeGroup.Key == ComplementType.Normal ? 0m : GetItemPrice(complementItem, priceLine);

                            var option = new OpenDeliveryMenu.OpenDeliveryOption
                            {
                                Id = Guid.NewGuid().ToString(),
                                ItemId = itemIdMap[complement.ComplementKeyId],
                                Index = optionIndex++,
                                Status = complementItem.Discontinued ? OpenDeliveryEntityStatus.UNAVAILABLE : OpenDeliveryEntityStatus.AVAILABLE,
                                Price = new OpenDeliveryMenu.OpenDeliveryItemPrice
                                {
                                    OriginalValue = price,
                                    Value = price,
                                    Currency = "BRL"
                                },
                                MaxPermitted = typeGroup.Count()
                            };
                            optionGroup.Options.Add(option);
                        }
                    }

                    // A group whose complements were all skipped is not returned, so no empty
                    // group reaches the menu.
                    if (optionGroup.Options.Count > 0)
                    {
                        groups.Add(optionGroup);
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Constrói OptionGroups para sabores, bordas e extras de pizza.
        /// </summary>
        private static List<OpenDeliveryMenu.OpenDeliveryOptionGroup> BuildPizzaOptionGroups(
            ItemBE item,
            PizzaConfigBE pizzaConfig,
            Dictionary<string, string> itemIdMap,
            int startIndex)
        {
            var groups = new List<OpenDeliveryMenu.OpenDeliveryOptionGroup>();
            var groupIndex = startIndex;

            // Grupo de Sabores (tipo 1)
            var savoryItems = pizzaConfig.ListConfigItems.Where(x => x.Type == 1).ToList();
            // Config lines of type 1 become the flavor group.
            if (savoryItems.Any())
            {
                // Min and Max are both NumberItems, so with NumberItems 2 exactly two flavors must
                // be chosen.
                var savoryGroup = new OpenDeliveryMenu.OpenDeliveryOptionGroup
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
                    Options = new List<OpenDeliveryMenu.OpenDeliveryOption>()
                };

                savoryGroup.RelatedItemKeys.Add(item.KeyId);

                var optionIndex = 0;
                foreach (var flavor in savoryItems)
                {
                    if (itemIdMap.ContainsKey(flavor.ItemKeyId))
                    {
                        // Each flavor costs its share of the configured price. A 45.00 flavor with
                        // NumberItems 2 costs 22.50, and 10.00 with NumberItems 3 becomes 3.33
                        // after rounding to two places with midpoints away from zero. A
                        // NumberItems of 0 makes this decimal division throw
                        // DivideByZeroException.
                        var flavorPrice = Math.Round(flavor.Price / pizzaConfig.NumberItems, 2, MidpointRounding.AwayFromZero);
                        var option = new OpenDeliveryMenu.OpenDeliveryOption
                        {
                            Id = Guid.NewGuid().ToString(),
                            ItemId = itemIdMap[flavor.ItemKeyId],
                            Index = optionIndex++,
                            Status = OpenDeliveryEntityStatus.AVAILABLE,
                            Price = new OpenDeliveryMenu.OpenDeliveryItemPrice
                            {
                                OriginalValue = flavorPrice,
                                Value = flavorPrice,
                                Currency = "BRL"
                            },
                            MaxPermitted = pizzaConfig.NumberItems
                        };
                        savoryGroup.Options.Add(option);
                    }
                }

                if (savoryGroup.Options.Count > 0)
                {
                    groups.Add(savoryGroup);
                }
            }

            // Grupo de Bordas (tipo 2)
            var burderItems = pizzaConfig.ListConfigItems.Where(x => x.Type == 2).ToList();
            // Config lines of type 2 become an optional border group with at most one choice, each
            // border at its configured price.
            if (burderItems.Any())
            {
                var burderGroup = new OpenDeliveryMenu.OpenDeliveryOptionGroup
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
                    Options = new List<OpenDeliveryMenu.OpenDeliveryOption>()
                };

                burderGroup.RelatedItemKeys.Add(item.KeyId);

                var optionIndex = 0;
                foreach (var burder in burderItems)
                {
                    // Only config lines whose element was built in BuildItems become options here,
                    // and the same holds for flavors and extras.
                    if (itemIdMap.ContainsKey(burder.ItemKeyId))
                    {
                        var option = new OpenDeliveryMenu.OpenDeliveryOption
                        {
                            Id = Guid.NewGuid().ToString(),
                            ItemId = itemIdMap[burder.ItemKeyId],
                            Index = optionIndex++,
                            Status = OpenDeliveryEntityStatus.AVAILABLE,
                            Price = new OpenDeliveryMenu.OpenDeliveryItemPrice
                            {
                                OriginalValue = burder.Price,
                                Value = burder.Price,
                                Currency = "BRL"
                            },
                            MaxPermitted = 1
                        };
                        burderGroup.Options.Add(option);
                    }
                }

                if (burderGroup.Options.Count > 0)
                {
                    groups.Add(burderGroup);
                }
            }

            // Grupo de Extras (tipo 3)
            var extraItems = pizzaConfig.ListConfigItems.Where(x => x.Type == 3).ToList();
            // Config lines of type 3 become the extras group. Max is the count of type 3 lines,
            // counted before any line without a menu item is skipped.
            if (extraItems.Any())
            {
                var extraGroup = new OpenDeliveryMenu.OpenDeliveryOptionGroup
                {
                    Id = Guid.NewGuid().ToString(),
                    Index = groupIndex++,
                    Name = "Extras",
                    Description = "Escolha os extras (opcional)",
                    ExternalCode = $"{item.KeyId}-extras",
                    Status = OpenDeliveryEntityStatus.AVAILABLE,
                    MinPermitted = 0,
                    MaxPermitted = extraItems.Count,
                    PriceMethod = OpenDeliveryPriceMethod.SUM,
                    Options = new List<OpenDeliveryMenu.OpenDeliveryOption>()
                };

                extraGroup.RelatedItemKeys.Add(item.KeyId);

                var optionIndex = 0;
                foreach (var extra in extraItems)
                {
                    if (itemIdMap.ContainsKey(extra.ItemKeyId))
                    {
                        var option = new OpenDeliveryMenu.OpenDeliveryOption
                        {
                            Id = Guid.NewGuid().ToString(),
                            ItemId = itemIdMap[extra.ItemKeyId],
                            Index = optionIndex++,
                            Status = OpenDeliveryEntityStatus.AVAILABLE,
                            Price = new OpenDeliveryMenu.OpenDeliveryItemPrice
                            {
                                OriginalValue = extra.Price,
                                Value = extra.Price,
                                Currency = "BRL"
                            },
                            MaxPermitted = extraItems.Count
                        };
                        extraGroup.Options.Add(option);
                    }
                }

                if (extraGroup.Options.Count > 0)
                {
                    groups.Add(extraGroup);
                }
            }

            return groups;
        }

        /// <summary>
        /// Constrói OptionGroups para itens compostos de menu.
        /// </summary>
        private static List<OpenDeliveryMenu.OpenDeliveryOptionGroup> BuildMenuOptionGroups(
            ItemBE item,
            List<MenuCompositionBE> menuComposition,
            Dictionary<string, string> itemIdMap,
            int startIndex)
        {
            var groups = new List<OpenDeliveryMenu.OpenDeliveryOptionGroup>();
            var groupIndex = startIndex;
            // One group per LineLevel; the first line of each level supplies the header, limits
            // and required flag for the whole level.
            var groupedByLevel = menuComposition.GroupBy(x => x.LineLevel);

            foreach (var levelGroup in groupedByLevel)
            {
                var firstItem = levelGroup.FirstOrDefault();
                if (firstItem == null)
                {
                    continue;
                }

                // The name is LineHeader, or "Opções" plus the level when the header is blank.
                // MinPermitted reads as (ItemRequired ?? false) ? 1 : 0 because ?? binds tighter
                // than ?:, so a required level needs at least one pick; Max is LineItems with 1 as
                // the fallback.
                var menuGroup = new OpenDeliveryMenu.OpenDeliveryOptionGroup
                {
                    Id = Guid.NewGuid().ToString(),
                    Index = groupIndex++,
                    Name = string.IsNullOrWhiteSpace(firstItem.LineHeader) ? $"Opções {firstItem.LineLevel}" : firstItem.LineHeader,
                    Description = $"Escolha até {firstItem?.LineItems ?? 1} item(ns)",
                    ExternalCode = $"{item.KeyId}-{levelGroup.Key}",
                    Status = OpenDeliveryEntityStatus.AVAILABLE,
                    MinPermitted = firstItem?.ItemRequired ?? false ? 1 : 0,
                    MaxPermitted = firstItem?.LineItems ?? 1,
                    PriceMethod = OpenDeliveryPriceMethod.SUM,
                    Options = new List<OpenDeliveryMenu.OpenDeliveryOption>()
                };

                menuGroup.RelatedItemKeys.Add(item.KeyId);

                var optionIndex = 0;
                foreach (var menuItem in levelGroup)
                {
                    // Options use the composition line's ItemPrice, not the item's retail price,
                    // and a line whose item has no menu item ID is left out.
                    if (itemIdMap.ContainsKey(menuItem.ItemId))
                    {
                        var option = new OpenDeliveryMenu.OpenDeliveryOption
                        {
                            Id = Guid.NewGuid().ToString(),
                            ItemId = itemIdMap[menuItem.ItemId],
                            Index = optionIndex++,
                            Status = OpenDeliveryEntityStatus.AVAILABLE,
                            Price = new OpenDeliveryMenu.OpenDeliveryItemPrice
                            {
                                OriginalValue = menuItem.ItemPrice,
                                Value = menuItem.ItemPrice,
                                Currency = "BRL"
                            },
                            MaxPermitted = firstItem?.LineItems ?? 1
                        };
                        menuGroup.Options.Add(option);
                    }
                }

                // As in the other builders, a level whose lines were all skipped yields no group.
                if (menuGroup.Options.Count > 0)
                {
                    groups.Add(menuGroup);
                }
            }

            return groups;
        }
    }
}
