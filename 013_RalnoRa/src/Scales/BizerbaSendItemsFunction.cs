/*
 * Sends every item that has a PLU to a Bizerba scale's item file, with current promotions applied
 * to the price. Execute follows the same steps as the other send functions: it returns at the
 * first failed settings lookup or service check, then hands the built list to a BizerbaManager for
 * the item file. When the send succeeds and at least one item got a promotional price,
 * ResponseData carries a translated message typed as string.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
    public class BizerbaSendItemsFunction : IListableScaleFunction
    {
        public string Id => nameof(BizerbaSendItemsFunction);
        public string Name => Language.Translate(45625);
        public string Description => Language.Translate(45626);
        public string ExtraData { get; set; }

        public FunctionResponse<ScaleResponse> Execute(Guid scaleGuid)
        {
            var result = new FunctionResponse<ScaleResponse>(true);

            result.Merge(BizerbaUtils.GetBizerbaSettings(scaleGuid, out var scale));
            if (!result.Success)
            {
                return result;
            }

            result.Merge(BizerbaUtils.VerifyService(scale.InstallationPath));
            if (!result.Success)
            {
                return result;
            }

            // GetListItems sets this through ref; it stays false when no item has a qualifying
            // promotion.
            var useOfferPrice = false;
            var listItems = GetListItems(ref useOfferPrice);
            var bizerbaManager = new BizerbaManager<BizerbaItem>(scale.InstallationPath, BizerbaScale.ItemFileName);
            result.Merge(bizerbaManager.SendData(listItems));
            if (result.Success & useOfferPrice)
            {
                var response = new ScaleResponse
                {
                    Data = Language.Translate(41197),
                    DataType = typeof(string)
                };
                result.ResponseData = response;
            }

            return result;
        }

        /// <summary>
        /// Builds one record per item with a PLU above 0 and skips the rest. Promotions are checked
        /// against a clone of the current database object.
        /// </summary>
        private List<BizerbaItem> GetListItems(ref bool useOfferPrice)
        {
            var listItems = new List<BizerbaItem>();

            var dbPromotion = RalnoRa.Data.Db.CurrentDatabase.Clone();

            foreach (var itemBe in GlobalVars.GlobalListItemBE)
            {
                if (itemBe.PLU > 0)
                {
                    var item = new BizerbaItem
                    {
                        Status = BizerbaStatus.CreateChange,
                        ProdutNumber = itemBe.PLU,
                        ItemNumber = itemBe.PLU,
                        Department = 1,
                        ItemGroup = itemBe.GroupId,
                        EAN = string.Empty
                    };

                    var promotionPercent = GenericScalesUtils.VerifyItemPromo(dbPromotion, itemBe, out _);
                    var itemPrice = Math.Round(itemBe.RetailPrice1, 2);
                    // Only a percentage above 0 and up to 100 changes the price. It also sets
                    // useOfferPrice, which never returns to false afterwards. With a retail price
                    // of 10.00 and 15 percent, the discount of 1.50 is rounded to two places away
                    // from zero, giving a price of 8.50.
                    if (promotionPercent > 0 && promotionPercent <= 100)
                    {
                        useOfferPrice = true;
                        itemPrice = Convert.ToDecimal(itemBe.RetailPrice1 - Math.Round(itemBe.RetailPrice1 * promotionPercent / 100, 2, MidpointRounding.AwayFromZero));
                    }
                    // The price is sent in hundredths, and the cast truncates, so 8.50 becomes
                    // 850.
                    item.Price = (int)(itemPrice * 100);

                    item.Tare = 0;
                    item.Validity = 0;
                    item.AdicionalText1 = 0;
                    item.AdicionalText2 = 0;
                    item.AdicionalText3 = 0;
                    item.AdicionalText4 = 0;
                    // Apart from type and description, the remaining fields are fixed: no tare,
                    // validity or extra texts, base price change allowed, normal price type, label
                    // parameter "01" and code type "FIXO".
                    item.ChangeBasePrice = BizerbaYesNo.Yes;
                    if (itemBe.ItemType == (int)ItemType.Weight)
                    {
                        item.ItemType = BizerbaItemType.Weight;
                    }
                    else
                    {
                        item.ItemType = BizerbaItemType.Unit;
                    }
                    item.FixedWeight = 0;
                    item.Logo = string.Empty;
                    item.ItemDescription = Utils.Utils.RemoveDiacritics(itemBe.Description);
                    item.TextField1 = 0;
                    item.TextField2 = 0;
                    item.TextField3 = 0;
                    item.TextField4 = 0;
                    item.TextField5 = 0;
                    item.TextField6 = 0;
                    item.TextField7 = 0;
                    item.TextField8 = 0;
                    item.TextField9 = 0;
                    item.TextField10 = 0;
                    item.CodeContent = 0;
                    item.CodeStructure = 0;
                    item.PriceType = BizerbaPriceType.Normal;
                    item.ExtraPrice = 0;
                    item.LabelParameter = "01";
                    item.CodeType = "FIXO";
                    listItems.Add(item);
                }
            }

            return listItems;
        }
    }
}
