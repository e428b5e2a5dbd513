using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Campaign as an advanced discount: each line whose item (or product family) is one of
    /// CampaignItems gets that campaign item's price change, as the campaigns of the sales screen do
    /// (a percentage discount, the price of a price line or a fixed price).
    /// </summary>
    public class CampaignTemplate : BindableBase, IDiscountObjectTemplate
    {
        public List<PromoItemBE> CampaignItems { get; set; } = new List<PromoItemBE>();

        public DiscountTemplateOfferType Type => DiscountTemplateOfferType.Campaign;

        public AdvancedDiscountMatchingGroup CanBeMatchedOn => AdvancedDiscountMatchingGroup.Line;

        public List<AdvancedDiscountSettings> ApplyDiscount(DocumentHeaderBE document, List<DocumentBodyBE> lines)
        {
            var settings = new List<AdvancedDiscountSettings>();
            foreach (var line in lines)
            {
                // An item entry wins over its family's entry.
                var campaign = CampaignItems.FirstOrDefault(c => c.Type == PromoType.Item && string.Equals(c.Id, line.ItemKeyId, StringComparison.InvariantCultureIgnoreCase))
                               ?? CampaignItems.FirstOrDefault(c => c.Type == PromoType.Family && c.Id == line.ItemGroupId.ToString());
                if (campaign == null)
                {
                    continue;
                }

                var setting = new AdvancedDiscountSettings
                {
                    Id = Guid.NewGuid(),
                    AffectedObjectId = line.Guid,
                    AffectedObjectType = AdvancedDiscountSettings.AffectedType.Line
                };
                switch (campaign.DiscountType)
                {
                    case CampaignsDiscountType.FixedPrice:
                        setting.Changes = AdvancedDiscountSettings.ChangeType.Price;
                        setting.Amount = campaign.CampaignFixedPrice;
                        break;
                    case CampaignsDiscountType.LineDiscount:
                        // Lines whose item has no positive price on the campaign's price line keep their price.
                        setting.Changes = AdvancedDiscountSettings.ChangeType.Price;
                        setting.Amount = new PriceTableManager().GetPriceAndDiscounts((int)campaign.PriceLine, line.ItemKeyId).Prices.TaxIncludedPrice;
                        if (setting.Amount <= 0m)
                        {
                            continue;
                        }
                        break;
                    default:
                        setting.Changes = AdvancedDiscountSettings.ChangeType.DiscountPercentage;
                        setting.DiscountPercentage = campaign.Percentage;
                        setting.Amount = campaign.Percentage / 100m * line.Quantity * (document.HasTaxIncludedPrices ? line.RetailPrice : line.NetPrice);
                        break;
                }

                settings.Add(setting);
            }

            return settings;
        }
    }
}
