using System;
using System.IO;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.PediZap
{
    /// <summary>
    /// Auxiliary methods ...
    /// </summary>
    internal static class PediZapExtensions
    {
        #region Common...

        /// <summary>
        /// Update the product category ...
        /// </summary>
        /// <param name="category">original category</param>
        /// <param name="family">new state of a family (backoffice)</param>
        /// <returns>updated category</returns>
        public static PediZapCategory Update(this PediZapCategory category, ItemGroupBE family)
        {
            category.KeyId = family.Id.ToString();
            category.Name = family.Description;
            category.Image = GetImage(family);

            return category;
        }

        /// <summary>
        /// Update the product product ...
        /// </summary>
        /// <param name="product">original product</param>
        /// <param name="item">new state of the item (backoffice)</param>
        /// <param name="priceLine">the item price line</param>
        /// <returns>updated product</returns>
        public static PediZapProduct Update(this PediZapProduct product, ItemBE item, int priceLine)
        {
            product.KeyId = item.KeyId;
            product.Name = item.Description;
            product.Resume = item.ExtraDescription;
            product.Image = GetImage(item);
            product.Price = item.RetailPrice(priceLine);

            return product;
        }

        /// <summary>
        /// Update the product pizza ...
        /// </summary>
        /// <param name="product">original product</param>
        /// <param name="pizzaConfig">pizza config and item (backoffice)</param>
        /// <param name="priceLine">the item price line</param>
        /// <returns>updated product</returns>
        public static PediZapPizza Update(this PediZapProduct product, PediZapPizzaConfig pizzaConfig, int priceLine)
        {
            // The pizza is the object already held in pizzaConfig.Config, so the updated values
            // land on that config; the cast throws if Config holds another type.
            var pizza = (PediZapPizza)pizzaConfig.Config;
            // The Id comes from the existing product so the pizza keeps that product's identity,
            // while the other fields come from the config item.
            pizza.Id = product.Id;
            pizza.KeyId = pizzaConfig.Item.KeyId;
            pizza.Name = pizzaConfig.Item.Description;
            pizza.Resume = pizzaConfig.Item.ExtraDescription;
            pizza.Image = GetImage(pizzaConfig.Item);
            pizza.Price = pizzaConfig.Item.RetailPrice(priceLine);

            return pizza;
        }

        /// <summary>
        /// Update the product pizza ...
        /// </summary>
        /// <param name="pizza">original product</param>
        /// <param name="item">new state of a pizza (backoffice)</param>
        /// <returns>updated pizza</returns>
        public static PediZapPizza Update(this PediZapPizza pizza, PizzaConfigBE item)
        {
            // Edges and toppings are both derived from the same PizzaConfigBE through conversions.
            pizza.Edges = (PediZapPizzaEdges)item;
            pizza.Toppings = (PediZapPizzaToppings)item;

            return pizza;
        }

        /// <summary>
        /// Update the product pizza eges ...
        /// </summary>
        /// <param name="eges">original pizza eges</param>
        /// <param name="item">new state of a pizza eges (backoffice)</param>
        /// <returns>updated pizza eges</returns>
        public static PediZapPizzaEdges Update(this PediZapPizzaEdges eges, PizzaConfigBE item)
        {
            /* Documentação PediZap
             * Formatação do campo pizza_config (JSON)
             */
            eges.Max = item.NumberItems;
            // An edge is kept only when it has an item key, is of the edge type and has a
            // non-blank item description or description; other entries are dropped without notice,
            // so the list can be empty.
            eges.Items = item.ListConfigItems
                .Where(x => !string.IsNullOrWhiteSpace(x.ItemKeyId) && x.Type == (int)enumType.Edges && (!string.IsNullOrWhiteSpace(x.ItemDescription) || !string.IsNullOrWhiteSpace(x.Description))).Select(y => (PediZapProductOptionValue)y).ToList();

            // pay border or not, get auxiliary information ...
            if (!item.PayBorder) eges.Items.ForEach(edge => edge.Price = 0);

            return eges;
        }

        /// <summary>
        /// Update the product pizza toppings ...
        /// </summary>
        /// <param name="toppings">original pizza toppings</param>
        /// <param name="item">new state of a pizza toppings (backoffice)</param>
        /// <returns>updated pizza toppings</returns>
        public static PediZapPizzaToppings Update(this PediZapPizzaToppings toppings, PizzaConfigBE item)
        {
            /* Documentação PediZap
             * Formatação do campo pizza_config (JSON)
             */
            toppings.Max = item.NumberItems;
            // Same filter as the edges, with the topping type; toppings keep their configured
            // prices, since PayBorder applies to edges only.
            toppings.Items = item.ListConfigItems
                .Where(x => !string.IsNullOrWhiteSpace(x.ItemKeyId) && x.Type == (int)enumType.Topping && (!string.IsNullOrWhiteSpace(x.ItemDescription) || !string.IsNullOrWhiteSpace(x.Description))).Select(y => (PediZapProductOptionValue)y).ToList();

            return toppings;
        }

        /// <summary>
        /// Update the product pizza option value ...
        /// </summary>
        /// <param name="value">original pizza option value</param>
        /// <param name="item">new state of a pizza edge or topping (backoffice)</param>
        /// <returns>updated pizza option value</returns>
        public static PediZapProductOptionValue Update(this PediZapProductOptionValue value, PizzaConfigItemBE item)
        {
            value.Id = item.ItemKeyId;
            value.Name = item.ItemDescription;
            value.Description = item.Description;
            value.Price = (double)item.Price;

            return value;
        }
        #endregion

        #region Private methods ...

        /// <summary>
        /// Returns a valid object of the PediZapImage class ...
        /// </summary>
        /// <param name="item">item in question</param>
        /// <returns>PediZapImage object</returns>
        private static PediZapImage GetImage(this ItemBE item) => GetImage(item.Id.ToString(), new[] { item.PictureId, item.ThumbId }, item.Image, 
            (DisplaySettings)(GlobalVars.GlobalItemDisplaySettings.ContainsKey(item.KeyId) ? GlobalVars.GlobalItemDisplaySettings[item.KeyId] : null));

        /// <summary>
        /// Used to return the image in the family object (ItemGroupMobileBE) ...
        /// </summary>
        /// <param name="family">family in question</param>
        /// <returns>PediZapImage object</returns>
        private static PediZapImage GetImage(this ItemGroupBE family) => GetImage(family.Id.ToString(), null, family.Image, 
            (DisplaySettings)(GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(family.Id) ? GlobalVars.GlobalItemGroupDisplaySettings[family.Id] : null));

        /// <summary>
        /// Builds the image from the picture ids, the image file or the display settings ...
        /// </summary>
        /// <param name="defaultName">name used when no file is found</param>
        /// <param name="imageIds">picture ids to look up</param>
        /// <param name="image">image file path</param>
        /// <param name="displaySettings">display settings with the icon</param>
        /// <returns>PediZapImage object with the image in base64</returns>
        private static PediZapImage GetImage(string defaultName, Guid[] imageIds, string image, DisplaySettings displaySettings)
        {
            // Any failure, whether a file read, a stream or a cast, gives a null image instead of
            // stopping the conversion of the whole product.
            try
            {
                string base64String = null;
                string extension = "png";
                string fullPath = null;

                // first verify the imageIds ...
                if (imageIds != null && imageIds.Any(x => x != Guid.Empty))
                {
                    // Every non-empty id is looked up and a later hit overwrites an earlier one,
                    // so with both PictureId and ThumbId set, ThumbId's picture is used when it is
                    // found.
                    foreach (var imageId in imageIds)
                    {
                        if (imageId != Guid.Empty)
                        {
                            // The extension becomes jpg as soon as a non-empty id is seen, even
                            // when no stream is returned; in that case base64String stays null and
                            // the method returns null.
                            extension = "jpg";
                            var memoryStream = new PictureResourceManager().GetImageStream(imageId);
                            if (memoryStream != null)
                            {
                                base64String = Convert.ToBase64String(memoryStream.ToArray());
                            }
                        }
                    }
                }
                else
                {
                    // This branch runs only when no picture id is set, so a set id that finds
                    // nothing never falls back to the image file or the icon.
                    if (!string.IsNullOrEmpty(image))
                    {
                        // Only the file name of image is used to look inside PathUserItems; the
                        // full stored path is used only when that copy is missing and the path
                        // itself exists.
                        fullPath = Path.Combine(Constant.PathUserItems, Path.GetFileName(image));
                        if (!File.Exists(fullPath) && File.Exists(image)) fullPath = image;
                    }
                    else if (displaySettings != null && displaySettings.ImagePath != "[ Select ]")
                    {
                        // The icon is looked for first among the user items and then among the
                        // style icons, always as a png.
                        fullPath = Path.Combine(Constant.PathUserItems, displaySettings.ImagePath + ".png");
                        if (!File.Exists(fullPath)) fullPath = Path.Combine(Constant.PathStyleImageIcon, displaySettings.ImagePath + ".png");
                    }
                    // complete base64string information ...
                    if (File.Exists(fullPath))
                    {
                        base64String = Convert.ToBase64String(File.ReadAllBytes(fullPath));
                        // For example "C:\\img\\Pizza.JPG" gives the extension "JPG"; the case is
                        // kept as it is.
                        extension = Path.GetExtension(fullPath).Replace(".", "");
                    }
                }

                // the final process (to an object) ...
                string name = string.IsNullOrEmpty(fullPath) ? defaultName : Path.GetFileNameWithoutExtension(fullPath);
                // The name falls back to defaultName, the id as text, whenever no file path was
                // chosen, which includes every picture found through an id. The result is null
                // whenever no data was read.
                return !string.IsNullOrEmpty(base64String) ? new PediZapImage { Description = name, FileName = $"{name.RemoveInvalidFileNameAndPathChars()}.{extension}", Data = base64String } : null;
            }
            catch { return null; }
        }
        #endregion
    }
}
