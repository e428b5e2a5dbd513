/*
 * Describes a quantity offer of the "buy N, get M" kind. Lines are grouped by item key, and a
 * group whose item or family is selected and whose quantity reaches TriggerAmount earns
 * OfferAmount units per block. Free units come from the matched item itself or, when
 * SelectedOfferItemKeyId is set, from lines of that other item, and become QuantityOffer settings
 * on those lines. GetAvailableOfferQuantity sizes each group's grant, and CalculateQuantityToOffer
 * keeps a line from being offered beyond its own quantity across groups. When
 * OfferItemMayNotBePresent is set, any shortfall becomes a QuantityOfferNewItem setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    [ClassTranslation(40551, 40551)]
    public class OffersTemplate : BindableBase, IDiscountObjectTemplate
    {
        public enum EligibleType
        {
            [EnumDisplayName(39403)]
            Item,

            [EnumDisplayName(39398)]
            Family
        }

        public class EligibleItem
        {
            public string Id { get; set; }
            public string Description { get; set; }
            public string Dummy { get; set; }
        }

        private List<string> _eligibleIdList;
        private EligibleType _eligibility;

        /// <summary>
        /// Changing the type discards the current selection through the EligibleIdList setter, so
        /// the views refresh; assigning the same value keeps the selection.
        /// </summary>
        public EligibleType Eligibility { get => _eligibility;
            set { if (value != _eligibility) { _eligibility = value; EligibleIdList = new List<string>(); } }
        }
        /// <summary>
        /// Replacing the list re-notifies both computed views; changes made in place do not.
        /// </summary>
        public List<string> EligibleIdList { get => _eligibleIdList;
            set
            {
                _eligibleIdList = value;
                RaisePropertyChanged(nameof(SelectedEntitiesHolder));
                RaisePropertyChanged(nameof(EligibilityItemList));
            }
        }

        /// <summary>
        /// Quantity that earns one block of the offer.
        /// </summary>
        public decimal TriggerAmount { get; set; }
        /// <summary>
        /// Number of units granted per block.
        /// </summary>
        public decimal OfferAmount { get; set; }

        /// <summary>
        /// Key of a different item to give away; a blank value means each matched item offers
        /// itself.
        /// </summary>
        public string SelectedOfferItemKeyId { get; set; }

        [JsonIgnore]
        public string SelectedEntitiesHolder =>
            (EligibleIdList != null ? EligibleIdList.Count + " " + Eligibility.GetEnumDisplayName() + "(s)" : "");

        /// <summary>
        /// Rebuilt on every read from the global items or groups; ids not found there are left out.
        /// </summary>
        [JsonIgnore]
        public List<EligibleItem> EligibilityItemList
        {
            get
            {
                var returnList = new List<EligibleItem>();

                if (EligibleIdList != null)
                {
                    if (Eligibility == EligibleType.Item)
                    {
                        foreach (var itemId in EligibleIdList)
                        {
                            if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemId))
                            {
                                returnList.Add(
                                    new EligibleItem
                                    {
                                        Id = itemId,
                                        Description = GlobalVars.GlobalDictionaryItems[itemId].Description
                                    }
                                );
                            }
                        }
                    }
                    else
                    {
                        foreach (var itemGroupId in EligibleIdList)
                        {
                            if (GlobalVars.GlobalListItemGroups.Any(x => x.Id.ToString() == itemGroupId))
                            {
                                var itemGroup =
                                    GlobalVars.GlobalListItemGroups.FirstOrDefault(x =>
                                        x.Id.ToString() == itemGroupId);

                                if (itemGroup != null)
                                {
                                    returnList.Add(
                                        new EligibleItem
                                        {
                                            Id = itemGroupId,
                                            Description = itemGroup.Description
                                        }
                                    );
                                }
                            }
                        }
                    }
                }

                return returnList;
            }
            set
            {
                // Null is ignored; only the Id of each entry is kept.
                if (value != null)
                {
                    EligibleIdList = value.Select(x => x.Id).ToList();
                }
            }
        }

        /// <summary>
        /// When set, trigger units alone earn the offer, and units that cannot be taken from the
        /// document are granted as a new item. When clear, the free units must come out of the
        /// matched quantity itself.
        /// </summary>
        public bool OfferItemMayNotBePresent { get; set; }

        public DiscountTemplateOfferType Type => DiscountTemplateOfferType.Discount;

        public AdvancedDiscountMatchingGroup CanBeMatchedOn => AdvancedDiscountMatchingGroup.Document;

        public List<AdvancedDiscountSettings> ApplyDiscount(DocumentHeaderBE header, List<DocumentBodyBE> lines)
        {
            var settings = new List<AdvancedDiscountSettings>();
            var isSameOfferItem = string.IsNullOrWhiteSpace(SelectedOfferItemKeyId);
            decimal totalAvailableOfferQuantity = 0;
            IEnumerable<DocumentBodyBE> availableOfferLines = null;

            // Without a trigger quantity the offer grants nothing (the steps below divide by it).
            if (TriggerAmount == 0)
            {
                return settings;
            }

            if (!isSameOfferItem)
            {
                // An offer key unknown to the global item dictionary yields no offers.
                if (!GlobalVars.GlobalDictionaryItems.ContainsKey(SelectedOfferItemKeyId))
                {
                    return settings;
                }
                // Offer lines are matched by exact key. The sequence is lazy, so every loop reads
                // the lines again.
                availableOfferLines = lines.Where(x => x.ItemKeyId == SelectedOfferItemKeyId);
                totalAvailableOfferQuantity = availableOfferLines.Sum(x => x.Quantity);
            }

            // Ordering false before true puts lines of the offer item last, so groups of other
            // items use up the offer stock first; GroupBy keeps that first-seen order.
            var groupedLines = lines
                .OrderBy(x => x.ItemKeyId == SelectedOfferItemKeyId)
                .GroupBy(x => x.ItemKeyId)
                .Where(GroupIsEligible);


            foreach (var grp in groupedLines)
            {
                var offerQuantity = (decimal)0;
                var totalMatchQuantity = grp.Sum(x => x.Quantity);
                // offerQuantity is what the group earned, and eligibleOfferQuantity is that amount
                // capped by the offer stock still available; both shrink as lines are granted.
                var eligibleOfferQuantity = GetAvailableOfferQuantity(isSameOfferItem, totalAvailableOfferQuantity, grp, ref offerQuantity, totalMatchQuantity);
                // Free units land on the group's own lines, or on the other item's lines, which
                // all groups share.
                var currentItemOfferLines = isSameOfferItem ? grp : availableOfferLines;

                foreach (var line in currentItemOfferLines)
                {
                    // A line gives at most its own quantity and at most what the group may still
                    // grant.
                    var minQuantityToOffer = Math.Min(line.Quantity, eligibleOfferQuantity);
                    var quantityToOffer = (decimal)0;

                    //Remaining quantity to offer bigger than zero
                    if (offerQuantity > 0)
                    {
                        quantityToOffer = CalculateQuantityToOffer(settings, line, ref minQuantityToOffer);

                        if (quantityToOffer == 0)
                        {
                            continue;
                        }

                        // CalculateQuantityToOffer lowered minQuantityToOffer by reference to the
                        // line's remaining quantity, so both counters drop by exactly the units
                        // granted.
                        offerQuantity -= minQuantityToOffer;
                        eligibleOfferQuantity -= minQuantityToOffer;
                        //Add offer correctly with minQuantityToOffer and or quantityToOffer
                        var setting = new AdvancedDiscountSettings
                        {
                            Id = Guid.NewGuid(),
                            AffectedObjectId = line.Guid,
                            AffectedObjectType = AdvancedDiscountSettings.AffectedType.Line,
                            Amount = quantityToOffer,
                            Changes = AdvancedDiscountSettings.ChangeType.QuantityOffer,
                            OfferedItemKeyId = !isSameOfferItem ? SelectedOfferItemKeyId : line.ItemKeyId
                        };

                        if (!isSameOfferItem)
                        {
                            // Shared stock is reduced here so later groups see less, because
                            // GetAvailableOfferQuantity receives it by value.
                            totalAvailableOfferQuantity -= quantityToOffer;
                        }
                        settings.Add(setting);
                    }

                    if (eligibleOfferQuantity <= 0)
                    {
                        break;
                    }
                }


                // Example: trigger 2, offer 1, group A of quantity 5 and offer item B present with
                // quantity 1, with the flag set. A earns 2, one unit is granted on B's line, and
                // the remaining 1 becomes a new-item offer attached to A's first line.
                if (offerQuantity > 0 && OfferItemMayNotBePresent)
                {
                    var setting = new AdvancedDiscountSettings
                    {
                        Id = Guid.NewGuid(),
                        AffectedObjectId = grp.First().Guid,
                        AffectedObjectType = AdvancedDiscountSettings.AffectedType.Line,
                        Amount = offerQuantity,
                        Changes = AdvancedDiscountSettings.ChangeType.QuantityOfferNewItem,
                        OfferedItemKeyId = !isSameOfferItem ? SelectedOfferItemKeyId : grp.Key
                    };
                    settings.Add(setting);
                }

            }

            return settings;
        }

        /// <summary>
        /// Sums what earlier settings already granted on this line and returns 0 if the whole line
        /// is given away. Otherwise it caps minQuantityToOffer at the remaining quantity and
        /// returns it; for example, quantity 3 with 2 already granted and 2 requested gives 1.
        /// </summary>
        private decimal CalculateQuantityToOffer(List<AdvancedDiscountSettings> settings, DocumentBodyBE body, ref decimal minQuantityToOffer)
        {
            var quantityToOffer = settings.Where(s => s.AffectedObjectId == body.Guid).Sum(s => s.Amount);

            if (quantityToOffer > 0)
            {
                if (quantityToOffer == body.Quantity)
                {
                    //No quantity left to offer
                    return 0;
                }

                var remainingQuantity = body.Quantity - quantityToOffer;
                minQuantityToOffer = remainingQuantity >= minQuantityToOffer ? minQuantityToOffer : remainingQuantity;
            }

            return minQuantityToOffer;
        }

        /// <summary>
        /// Sets offerQuantity to the units the group earns and returns how many of them can be
        /// taken from lines on the document.
        /// </summary>
        private decimal GetAvailableOfferQuantity(bool isSameOfferItem, decimal totalAvailableOfferQuantity, IGrouping<string, DocumentBodyBE> groupedLine, ref decimal offerQuantity, decimal totalMatchQuantity)
        {
            decimal eligibleOfferQuantity;
            if (isSameOfferItem)
            {
                // With the flag set, every TriggerAmount units earn a block: 5 units, trigger 2,
                // offer 1 earn 2. Without it, the free units come out of the matched quantity, so
                // a block needs TriggerAmount plus OfferAmount and 5 units earn Floor(5/3) = 1.
                if (OfferItemMayNotBePresent)
                {
                    //Example 3x2
                    offerQuantity = Math.Floor(totalMatchQuantity / TriggerAmount) * OfferAmount;
                }
                else
                {
                    //Example 2x1
                    offerQuantity = Math.Floor(totalMatchQuantity / (TriggerAmount + OfferAmount)) * OfferAmount;
                }

                // Same-item grants draw only on the group's own lines, so no stock cap applies.
                eligibleOfferQuantity = offerQuantity;
            }
            else
            {
                // The offer item's own group, matched ignoring case, earns from the remaining
                // shared stock using the same two formulas.
                if (groupedLine.Key.Equals(SelectedOfferItemKeyId, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (OfferItemMayNotBePresent)
                    {
                        //Example 3x2
                        offerQuantity = Math.Floor(totalAvailableOfferQuantity / TriggerAmount) * OfferAmount;
                    }
                    else
                    {
                        //Example 2x1
                        offerQuantity = Math.Floor(totalAvailableOfferQuantity / (TriggerAmount + OfferAmount)) * OfferAmount;
                    }
                }
                else
                {
                    // Other groups earn one block per TriggerAmount of their own quantity, whether
                    // or not the flag is set.
                    offerQuantity = Math.Floor(totalMatchQuantity / TriggerAmount) * OfferAmount;
                }

                // The deliverable part is capped by the remaining offer stock; the excess stays in
                // offerQuantity for a possible new-item offer.
                eligibleOfferQuantity = offerQuantity <= totalAvailableOfferQuantity ? offerQuantity : totalAvailableOfferQuantity;
            }

            return eligibleOfferQuantity;
        }

        /// <summary>
        /// A group qualifies when its key is a known item, that item or its family is selected, and
        /// the group's total quantity reaches TriggerAmount. A null or empty selection qualifies
        /// nothing.
        /// </summary>
        private bool GroupIsEligible(IGrouping<string, DocumentBodyBE> group)
        {
            if (EligibleIdList == null || !GlobalVars.GlobalDictionaryItems.TryGetValue(group.Key, out var item))
            {
                return false;
            }

            if (Eligibility == EligibleType.Family)
            {
                // A family id matches the item's group directly, or through
                // ItemGroupBE.IsDescendent when the id parses as an integer.
                if (!EligibleIdList.Any(x => x == item.GroupId.ToString() ||
                                             (int.TryParse(x, out var itemGroupId) && ItemGroupBE.IsDescendent(item.GroupId, itemGroupId))))
                {
                    return false;
                }
            }
            else
            {
                // Item keys are compared ignoring case under the invariant culture.
                if (!EligibleIdList.Any(x => x.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return false;
                }
            }

            // Quantities of all lines with the key are summed, so several lines of one item can
            // reach the trigger together.
            if (group.Sum(x => x.Quantity) < TriggerAmount)
            {
                return false;
            }

            return true;
        }
    }
}
