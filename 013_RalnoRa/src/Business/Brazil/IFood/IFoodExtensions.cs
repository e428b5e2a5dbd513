/*
 * Maps local item entities onto the IFood catalog types. The two Update methods copy fields onto
 * an existing product or category. New, NewPizza and NewMenu each build an IFoodCompleteItem: an
 * item with a price, one all-week shift and per-context price modifiers, plus flat lists of
 * products, option groups and options. These objects refer to each other only through GUID ids
 * generated on every call. Each builder also replaces the base product's OptionGroups with trimmed
 * copies. Base64Image finds and encodes an item's picture, and GetHash fingerprints a pizza
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.IFood;
using RalnoRa.Entities.IFood;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.IFood
{
    public static class IFoodExtensions
    {
        /// <summary>
        /// Overwrites the product's code, name, description and barcode from the item and clears
        /// Image and ImagePath. It returns the same instance so the call can be chained.
        /// </summary>
        public static IFoodProduct Update(this IFoodProduct product, ItemBE item)
        {
            product.ExternalCode = item.KeyId;
            product.Name = item.Description;
            product.Description = item.ExtraDescription;
            product.Ean = item.Barcode;
            product.Image = null;
            product.ImagePath = null;

            return product;
        }
        public static IFoodItemCategory Update(this IFoodItemCategory category, ItemGroupBE group)
        {
            // A null group is rejected before any field of the category is touched.
            if (group == null)
                throw new Exception("The group (ItemGroupBE) is required to update category (IFoodCategory)");
            
            // The category's external code is the group's numeric Id as text, for example Id 17
            // becomes "17".
            category.ExternalCode = group.Id.ToString();
            category.Name = group.Description;

            return category;
        }      
        /// <summary>
        /// Builds one modifier per catalog context, in the order of contexts. Every modifier
        /// carries the item's KeyId and the same retail price for priceLine, so an empty contexts
        /// list yields an empty list.
        /// </summary>
        public static List<IFoodContextModifier> NewListContext(this ItemBE itemBE, List<string> contexts, int priceLine) 
        {
            List<IFoodContextModifier> ret = new List<IFoodContextModifier>();

            foreach (string context in contexts)
            {
                IFoodContextModifier modifier = new IFoodContextModifier();
                modifier.CatalogContext = context;             
                // Value and OriginalValue are both the retail price, so the two are always equal
                // here.
                modifier.Price = new IFoodPrice() { Value = (double)itemBE.RetailPrice(priceLine), OriginalValue = (double)itemBE.RetailPrice(priceLine) };
                modifier.ExternalCode = itemBE.KeyId;
                ret.Add(modifier);
            }

            return ret;
        }

        /// <summary>
        /// Builds a regular item whose complements arrive already grouped by ComplementType. Each
        /// group becomes one option group, and each complement becomes its own product plus an
        /// option pointing at it.
        /// </summary>
        public static IFoodCompleteItem New(this ItemBE item, IFoodProduct product, int priceLine, string categoryId, List<string> contexts, List<IGrouping<ComplementType, ItemComplementBE>> options, Dictionary<string, Tuple<string, string>> images)
        {
            IFoodCompleteItem ret = new IFoodCompleteItem();
            ret.Item = new IFoodItem();
            ret.Item.ExternalCode = item.KeyId;
            ret.Item.ProductId = product.Id;
            ret.Item.CategoryId = categoryId;
            ret.Item.Type = "DEFAULT";
            ret.Item.Price = new IFoodPrice() { Value = (double)item.RetailPrice(priceLine), OriginalValue = (double)item.RetailPrice(priceLine) };           
            ret.Item.Index = 0;
            // A single shift from 00:00 to 23:59 with every weekday set makes the item available
            // all day, every day.
            ret.Item.Shifts = new List<IFoodShift>() { new IFoodShift() { StartTime = "00:00", EndTime = "23:59", Monday = true, Tuesday = true, Wednesday = true, Thursday = true, Friday = true, Saturday = true, Sunday = true } };
            
            ret.Item.ContextModifiers = NewListContext(item, contexts, priceLine);

            // With no option groups, only Item is filled in. In that case Products, OptionGroups
            // and Options keep their defaults and product.OptionGroups is left unchanged.
            if (options == null || !options.Any())
                return ret;

            // Products, OptionGroups, Options
            List<IFoodProduct> products = new List<IFoodProduct>() { product };
            // The base product is put first in the products list, so it heads ret.Products ahead
            // of one product per complement.
            List<IFoodOptionGroup> optionGroups = new List<IFoodOptionGroup>();
            List<IFoodOption> listOptions = new List<IFoodOption>();

            foreach (IGrouping<ComplementType, ItemComplementBE> group in options)  // each option group
            {
                IFoodOptionGroup optionGroup = new IFoodOptionGroup();
                optionGroup.Id = Guid.NewGuid().ToString();
                // A Normal key gives "Complementos"; any other ComplementType value gives
                // "Extras".
                optionGroup.Name = group.Key == ComplementType.Normal ? "Complementos" : "Extras";
                optionGroup.ExternalCode = "0";
                optionGroup.Index = 0;
                optionGroup.Min = 0;
                // Min 0 and Max equal to the group size let the customer pick any subset. For
                // example, a group of 3 complements allows 0 to 3 picks.
                optionGroup.Max = group.ToList().Count;
                optionGroup.OptionGroupType = "DEFAULT";
                optionGroup.OptionIds = new List<string>();

                List<IFoodOption> itemOptions = new List<IFoodOption>();

                foreach (var item_complement in group)  // each option (Complements or Extras)
                {
                    // Product
                    IFoodProduct option = new IFoodProduct();
                    // Fresh GUIDs are generated on every call, so the same complement gets
                    // different ids each time the item is built.
                    option.Id = Guid.NewGuid().ToString();
                    
                    option.ExternalCode = item_complement.ComplementKeyId; 
                    // The complement's name, description and barcode come from
                    // GlobalVars.GlobalDictionaryItems. Its ComplementKeyId must therefore be a
                    // key there and also in images, or the indexers throw.
                    option.Name = GlobalVars.GlobalDictionaryItems[item_complement.ComplementKeyId].Description;
                    option.Description = GlobalVars.GlobalDictionaryItems[item_complement.ComplementKeyId].ExtraDescription;
                    option.Ean = GlobalVars.GlobalDictionaryItems[item_complement.ComplementKeyId].Barcode;
                    // Each images entry holds the image in Item1 and its path in Item2.
                    option.Image = images[item_complement.ComplementKeyId].Item1;
                    option.ImagePath = images[item_complement.ComplementKeyId].Item2;
                    
                    products.Add(option);

                    // Option
                    IFoodOption optionOption = new IFoodOption();
                    optionOption.Id = Guid.NewGuid().ToString();
                    optionOption.Index = 0;
                    // The option is tied to the complement product only through ProductId =
                    // option.Id.
                    optionOption.ProductId = option.Id;
                    // Complements are priced at their own retail price on the same price line as
                    // the main item.
                    optionOption.Price = new IFoodPrice() { Value = (double)GlobalVars.GlobalDictionaryItems[item_complement.ComplementKeyId].RetailPrice(priceLine), OriginalValue = (double)GlobalVars.GlobalDictionaryItems[item_complement.ComplementKeyId].RetailPrice(priceLine) };
                    optionOption.ExternalCode = item_complement.ComplementKeyId; 

                    itemOptions.Add(optionOption);
                }

                listOptions.AddRange(itemOptions);

                // The group lists its option ids in the same order the complements were
                // enumerated.
                optionGroup.OptionIds.AddRange(itemOptions.Select(x => x.Id));
                optionGroups.Add(optionGroup);                
            }

            List<IFoodOptionGroup> optionGroupsMin = new List<IFoodOptionGroup>();
            // The base product receives copies that hold only Id, Min and Max. The full option
            // groups, with names and option ids, go into ret.OptionGroups. The product passed in
            // is modified, so the caller sees this change.
            optionGroups.ForEach(x => optionGroupsMin.Add(new IFoodOptionGroup { Id = x.Id, Min = x.Min, Max = x.Max }));
            product.OptionGroups = new List<IFoodOptionGroup>(optionGroupsMin);

            // The result gets new list instances, which hold the same element objects as the local
            // lists.
            ret.Products = new List<IFoodProduct>(products);
            ret.OptionGroups = new List<IFoodOptionGroup>(optionGroups);
            ret.Options = new List<IFoodOption>(listOptions);
            return ret;
        }

        /// <summary>
        /// Builds a pizza item from its configuration. It always creates three option groups
        /// (flavours, borders, extras), even when a type has no entries, and it has no early
        /// return.
        /// </summary>
        public static IFoodCompleteItem NewPizza(this ItemBE item, PizzaConfigBE pizzaConfig, IFoodProduct product, int priceline, string categoryId, List<string> contexts)
        {
            IFoodCompleteItem ret = new IFoodCompleteItem();
            ret.Item = new IFoodItem();
            ret.Item.ProductId = product.Id;
            ret.Item.ExternalCode = item.KeyId;
            ret.Item.CategoryId = categoryId;
            ret.Item.Type = "DEFAULT";
            ret.Item.Price = new IFoodPrice() { Value = (double)item.RetailPrice(priceline), OriginalValue = (double)item.RetailPrice(priceline) };            
            ret.Item.Shifts = new List<IFoodShift>() { new IFoodShift() { StartTime = "00:00", EndTime = "23:59", Monday = true, Tuesday = true, Wednesday = true, Thursday = true, Friday = true, Saturday = true, Sunday = true } };
                        
            ret.Item.ContextModifiers = NewListContext(item, contexts, priceline);
            
            // Products, OptionGroups, Options
            List<IFoodProduct> products = new List<IFoodProduct>() { product };
            List<IFoodOptionGroup> optionGroups = new List<IFoodOptionGroup>();
            List<IFoodOption> listOptions = new List<IFoodOption>();

            // Product 1, 
            IFoodOptionGroup optionGroupFlavor = new IFoodOptionGroup();
            optionGroupFlavor.Id = Guid.NewGuid().ToString();
            optionGroupFlavor.Name = "Sabores";
            optionGroupFlavor.Index = 0;
            // Min and Max both equal NumberItems, so exactly that many flavours must be chosen.
            optionGroupFlavor.Min = pizzaConfig.NumberItems;
            optionGroupFlavor.Max = pizzaConfig.NumberItems;
            optionGroupFlavor.OptionGroupType = "DEFAULT";
            optionGroupFlavor.OptionIds = new List<string>();
            
            // Config items with Type 1 are flavours, Type 2 are borders and Type 3 are extras.
            foreach (PizzaConfigItemBE flavor in pizzaConfig.ListConfigItems.Where(x => x.Type == 1))
            {
                IFoodProduct optionProduct = new IFoodProduct();
                optionProduct.Id = Guid.NewGuid().ToString();
                optionProduct.ExternalCode = flavor.ItemKeyId;
                optionProduct.Name = flavor.ItemDescription;
                // The ?. gives a null Ean when the dictionary entry itself is null. The key must
                // still exist in the dictionary.
                optionProduct.Ean = GlobalVars.GlobalDictionaryItems[flavor.ItemKeyId]?.Barcode;
                products.Add(optionProduct);

                IFoodOption optionOption = new IFoodOption();
                optionOption.Id = Guid.NewGuid().ToString();
                optionOption.Index = 0;
                optionOption.ProductId = optionProduct.Id;
                // Each flavour is priced at its full price divided by the number of flavours. For
                // example, Price 60 with NumberItems 2 gives 30 per flavour, so two 60-priced
                // flavours add up to 60.
                optionOption.Price = new IFoodPrice() { Value = (double)flavor.Price / pizzaConfig.NumberItems, OriginalValue = (double)flavor.Price / pizzaConfig.NumberItems};
                optionOption.ExternalCode = flavor.ItemKeyId;

                optionGroupFlavor.OptionIds.Add(optionOption.Id);
                listOptions.Add(optionOption);
            }           
            optionGroups.Add(optionGroupFlavor);


            // Product 2
            IFoodOptionGroup optionGroupBorder = new IFoodOptionGroup();
            optionGroupBorder.Id = Guid.NewGuid().ToString();
            optionGroupBorder.Name = "Bordas";
            optionGroupBorder.Index = 0;
            optionGroupBorder.Min = 0;
            // Borders are optional with at most one choice, and each is charged at its full price.
            optionGroupBorder.Max = 1;
            optionGroupBorder.OptionGroupType = "DEFAULT";
            optionGroupBorder.OptionIds = new List<string>();
            
            foreach (PizzaConfigItemBE border in pizzaConfig.ListConfigItems.Where(x => x.Type == 2))
            {
                IFoodProduct optionProduct = new IFoodProduct();
                optionProduct.Id = Guid.NewGuid().ToString();
                optionProduct.ExternalCode = border.ItemKeyId;
                optionProduct.Name = border.ItemDescription;
                optionProduct.Ean = GlobalVars.GlobalDictionaryItems[border.ItemKeyId]?.Barcode;
                products.Add(optionProduct);

                IFoodOption optionOption = new IFoodOption();
                optionOption.Id = Guid.NewGuid().ToString();
                optionOption.Index = 0;
                optionOption.ProductId = optionProduct.Id;
                optionOption.Price = new IFoodPrice() { Value = (double)border.Price, OriginalValue = (double)border.Price };
                optionOption.ExternalCode = border.ItemKeyId;

                optionGroupBorder.OptionIds.Add(optionOption.Id);
                listOptions.Add(optionOption);
            }                
            optionGroups.Add(optionGroupBorder);


            // Product 3
            IFoodOptionGroup optionGroupExtras = new IFoodOptionGroup();
            optionGroupExtras.Id = Guid.NewGuid().ToString();
            optionGroupExtras.Name = "Extras";
            // The extras group has Index 4, while the other two groups have Index 0.
            optionGroupExtras.Index = 4;
            optionGroupExtras.Min = 0;
            // Max is the count of Type 3 items, so any number of extras from none to all can be
            // chosen.
            optionGroupExtras.Max = pizzaConfig.ListConfigItems.Where(x => x.Type == 3).Count();
            optionGroupExtras.OptionGroupType = "DEFAULT";
            optionGroupExtras.OptionIds = new List<string>();
            
            foreach (PizzaConfigItemBE extra in pizzaConfig.ListConfigItems.Where(x => x.Type == 3))
            {
                IFoodProduct optionProduct = new IFoodProduct();
                optionProduct.Id = Guid.NewGuid().ToString();
                optionProduct.ExternalCode = extra.ItemKeyId;
                optionProduct.Name = extra.ItemDescription;
                optionProduct.Ean = GlobalVars.GlobalDictionaryItems[extra.ItemKeyId]?.Barcode;
                products.Add(optionProduct);

                IFoodOption optionOption = new IFoodOption();
                optionOption.Id = Guid.NewGuid().ToString();
                optionOption.Index = 0;
                optionOption.ProductId = optionProduct.Id;
                optionOption.Price = new IFoodPrice() { Value = (double)extra.Price, OriginalValue = (double)extra.Price };
                optionOption.ExternalCode = extra.ItemKeyId;

                optionGroupExtras.OptionIds.Add(optionOption.Id);
                listOptions.Add(optionOption);
            }                
            optionGroups.Add(optionGroupExtras);


            List<IFoodOptionGroup> minOptionGroup = new List<IFoodOptionGroup>();
            optionGroups.ForEach(x => minOptionGroup.Add(new IFoodOptionGroup { Id = x.Id, Min = x.Min, Max = x.Max }));
            // Trimmed Id/Min/Max copies of all three groups are assigned to the base product, as
            // in New.
            product.OptionGroups = minOptionGroup;

            ret.Products = new List<IFoodProduct>(products);
            ret.OptionGroups = new List<IFoodOptionGroup>(optionGroups);
            ret.Options = new List<IFoodOption>(listOptions);
            return ret;
        }

        /// <summary>
        /// Builds a combo item from menu composition rows grouped by a string key, which becomes
        /// each option group's name. It needs an entry in both GlobalDictionaryItems and images for
        /// every row's ItemId.
        /// </summary>
        public static IFoodCompleteItem NewMenu(this ItemBE item, IFoodProduct product, int priceiine, string categoryId, List<string> contexts, List<IGrouping<string, MenuCompositionBE>> itemsMenuComposition, Dictionary<string, Tuple<string, string>> images)
        {
            IFoodCompleteItem ret = new IFoodCompleteItem();
            ret.Item = new IFoodItem();
            ret.Item.ExternalCode = item.KeyId;
            ret.Item.ProductId = product.Id;
            ret.Item.CategoryId = categoryId;
            ret.Item.Type = "DEFAULT";            
            ret.Item.Price = new IFoodPrice() { Value = (double)item.RetailPrice(priceiine), OriginalValue = (double)item.RetailPrice(priceiine) };
            ret.Item.Index = 0;
            ret.Item.Shifts = new List<IFoodShift>() { new IFoodShift() { StartTime = "00:00", EndTime = "23:59", Monday = true, Tuesday = true, Wednesday = true, Thursday = true, Friday = true, Saturday = true, Sunday = true } };

            ret.Item.ContextModifiers = NewListContext(item, contexts, priceiine);


            // With no composition groups, only Item is filled in and product.OptionGroups is left
            // unchanged.
            if (itemsMenuComposition == null || !itemsMenuComposition.Any())
                return ret;
            
            // Products, OptionGroups, Options
            List<IFoodProduct> products = new List<IFoodProduct>() { product };
            List<IFoodOptionGroup> optionGroups = new List<IFoodOptionGroup>();
            List<IFoodOption> listOptions = new List<IFoodOption>();

            foreach (IGrouping<string, MenuCompositionBE> group in itemsMenuComposition)  // each option group
            {
                // The first row of each group supplies the group's selection limit.
                MenuCompositionBE groupMenuComposition = group.FirstOrDefault();

                IFoodOptionGroup optionGroup = new IFoodOptionGroup();
                optionGroup.Id = Guid.NewGuid().ToString();
                optionGroup.Name = group.Key;
                optionGroup.ExternalCode = "0";
                optionGroup.Index = 0;
                optionGroup.Min = 0;
                // Max is that row's LineItems, falling back to 1 when the lookup yields null. Min
                // is 0, so every group is optional.
                optionGroup.Max = groupMenuComposition?.LineItems ?? 1;
                optionGroup.OptionGroupType = "DEFAULT";
                optionGroup.OptionIds = new List<string>();

                List<IFoodOption> itemOptions = new List<IFoodOption>();

                foreach (var item_menu in group)  // each option 
                {
                    // Product
                    IFoodProduct option = new IFoodProduct();
                    option.Id = Guid.NewGuid().ToString();
                    option.ExternalCode = item_menu.ItemId;
                    // The name comes from the composition row, while the description and barcode
                    // come from the global item dictionary.
                    option.Name = item_menu.ItemDescription;
                    option.Description = GlobalVars.GlobalDictionaryItems[item_menu.ItemId].ExtraDescription;
                    option.Ean = GlobalVars.GlobalDictionaryItems[item_menu.ItemId].Barcode;
                    option.Image = images[item_menu.ItemId].Item1;
                    option.ImagePath = images[item_menu.ItemId].Item2;
                    products.Add(option);

                    // Option
                    IFoodOption optionOption = new IFoodOption();
                    optionOption.Id = Guid.NewGuid().ToString();
                    optionOption.Index = 0;
                    optionOption.ProductId = option.Id;
                    // Components are priced with the row's ItemPrice rather than a retail price
                    // line.
                    optionOption.Price = new IFoodPrice() { Value = (double)item_menu.ItemPrice, OriginalValue = (double)item_menu.ItemPrice };                    
                    optionOption.ExternalCode = item_menu.ItemId;

                    itemOptions.Add(optionOption);
                }

                listOptions.AddRange(itemOptions);

                optionGroup.OptionIds.AddRange(itemOptions.Select(x => x.Id));
                optionGroups.Add(optionGroup);
            }

            List<IFoodOptionGroup> optionGroupsMin = new List<IFoodOptionGroup>();
            optionGroups.ForEach(x => optionGroupsMin.Add(new IFoodOptionGroup { Id = x.Id, Min = x.Min, Max = x.Max }));
            product.OptionGroups = optionGroupsMin;

            ret.Products = new List<IFoodProduct>(products);
            ret.OptionGroups = new List<IFoodOptionGroup>(optionGroups);
            ret.Options = new List<IFoodOption>(listOptions);
            return ret;
        }


        /// <summary>
        /// Returns the item's picture as Base64, or an empty string for a null item or when no
        /// image is found. It tries three sources in order: the picture resource when ThumbId is
        /// set, then the Image path, then the display settings for the item's KeyId.
        /// </summary>
        public static string Base64Image(this ItemBE item)
        {
            string ret = string.Empty;

            if (item != null)
            {                    
                if (item.ThumbId != Guid.Empty)
                {
                    // The bytes come from the stream that PictureResourceManager returns for
                    // PictureId. A null stream leaves the result empty.
                    var picMS = new PictureResourceManager().GetImageStream(item.PictureId);
                    if (picMS != null)
                        ret = Convert.ToBase64String(picMS.ToArray());
                }
                else if (!string.IsNullOrEmpty(item.Image))
                {
                    // Only the file name of item.Image is used first, looked up under
                    // Constant.PathUserItems. The full stored path is the fallback, used only when
                    // that file exists and the user-items copy does not.
                    string pathItemImage = System.IO.Path.Combine(Constant.PathUserItems, System.IO.Path.GetFileName(item.Image));

                    if (!System.IO.File.Exists(pathItemImage) && System.IO.File.Exists(item.Image))
                        pathItemImage = item.Image;

                    if (System.IO.File.Exists(pathItemImage))
                        ret = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(pathItemImage));
                }
                else if (GlobalVars.GlobalItemDisplaySettings.ContainsKey(item.KeyId))
                {
                    DisplaySettings settings = GlobalVars.GlobalItemDisplaySettings[item.KeyId];

                    // The placeholder "[ Select ]" means no image was chosen. Otherwise the
                    // setting is a base name that gets ".png" appended.
                    if (settings.ImagePath != "[ Select ]")
                    {
                        string pathItemImage = System.IO.Path.Combine(Constant.PathUserItems, settings.ImagePath + ".png");
                        // If the image is not under the user items folder, the style icon folder
                        // is tried next. When neither has it, the result stays empty.
                        if (!System.IO.File.Exists(pathItemImage))
                            pathItemImage = System.IO.Path.Combine(Constant.PathStyleImageIcon, settings.ImagePath + ".png");

                        if (System.IO.File.Exists(pathItemImage))
                            ret = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(pathItemImage));
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Joins ItemKeyId and Price for each config item, sorted by ItemKeyId, then hashes the
        /// text with MD5. The order of ListConfigItems therefore does not change the result. For
        /// example, items (B, 5) and (A, 10) both produce the text "A10,B5".
        /// </summary>
        public static string GetHash(this PizzaConfigBE item)
        {
            return Utils.Hash.GetHash(string.Join(",", item.ListConfigItems.OrderBy(x => x.ItemKeyId).Select(y => y.ItemKeyId + y.Price)), Utils.Hash.HashType.MD5);
        }

    }
}
