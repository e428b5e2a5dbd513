/*
 * Describes a per-line discount that a user configures and that is later applied to a document's
 * lines. The user picks whether eligibility is by item key or by item family, the ids to match, a
 * change type, a value and voucher validity days. The bindable properties raise change
 * notifications, so the summary text and list views refresh. ApplyDiscount filters the given lines
 * against the selected ids, widening families to their sub-families. It yields one
 * AdvancedDiscountSettings per matching line, with the amount computed according to the selected
 * change type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Configurable template whose ApplyDiscount works on single document lines, matching the Line
    /// group that CanBeMatchedOn reports.
    /// </summary>
    [ClassTranslation(40553)]
    public class DiscountInDocumentLineTemplate : BindableBase, IDiscountObjectTemplate
    {
        /// <summary>
        /// Selects how entries of EligibleIdList are read: as item key ids, or as item group ids
        /// written as integer strings.
        /// </summary>
        public enum EligibleType
        {
            [EnumDisplayName(44815)]
            Item,

            [EnumDisplayName(44816)]
            Family
        }

        /// <summary>
        /// Pairs an eligible id with the description looked up for it, for display in the
        /// eligibility list; Dummy is not filled by this class.
        /// </summary>
        public class EligibleItem
        {
            public string Id { get; set; }
            public string Description { get; set; }
            public string Dummy { get; set; }
        }

        /// <summary>
        /// Holds item keys or group ids, depending on _eligibility; ApplyDiscount treats a null or
        /// empty list as making every line eligible.
        /// </summary>
        private List<string> _eligibleIdList;
        private EligibleType _eligibility;
        private AdvancedDiscountSettings.ChangeType _selectedCalcType;
        private decimal _discount;
        private int _activeAfterNumberOfDays;
        private int _expiresAfterNumberOfDays;

        public EligibleType Eligibility
        {
            get => _eligibility;
            set
            {
                // Only a real change of type clears the selection, since ids of one kind cannot be
                // read as the other. Assigning through the EligibleIdList setter also re-notifies
                // the dependent views.
                if (value != _eligibility)
                {
                    _eligibility = value;
                    EligibleIdList = new List<string>();
                }
            }
        }

        public List<string> EligibleIdList
        {
            get => _eligibleIdList;
            set
            {
                _eligibleIdList = value;
                // Both views are computed from this list, so they are re-notified whenever it is
                // replaced; adding to or removing from the list in place raises nothing.
                RaisePropertyChanged(nameof(SelectedEntitiesHolder));
                RaisePropertyChanged(nameof(EligibilityItemList));
            }
        }

        /// <summary>
        /// Gives summary text made of the count, a space, the eligibility display name and "(s)",
        /// for example three ids show as 3 followed by the name. It is empty when the list is null.
        /// </summary>
        [JsonIgnore]
        public string SelectedEntitiesHolder =>
            (EligibleIdList != null ? EligibleIdList.Count + " " + Eligibility.GetEnumDisplayName() + "(s)" : "");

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
                            // Ids not present in the global item dictionary are left out of the
                            // view, though they stay in EligibleIdList.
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
                            // Group ids are compared as strings against each group's
                            // Id.ToString(), so an entry matches only in that exact form.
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
                // A null assignment is ignored; otherwise only the Id of each entry is kept, and
                // descriptions are rebuilt on the next read.
                if (value != null)
                {
                    EligibleIdList = value.Select(x => x.Id).ToList();
                }
            }
        }

        /// <summary>
        /// Lists the four change types this template can apply, with translated labels resolved
        /// when the instance is built; ApplyDiscount gives nothing for a SelectedCalcType outside
        /// these keys.
        /// </summary>
        private Dictionary<AdvancedDiscountSettings.ChangeType, string> _calcTypes =
            new Dictionary<AdvancedDiscountSettings.ChangeType, string>
            {
                { AdvancedDiscountSettings.ChangeType.DiscountAmount, Language.Translate(44817) },
                { AdvancedDiscountSettings.ChangeType.DiscountPercentage, Language.Translate(44818) },
                { AdvancedDiscountSettings.ChangeType.VoucherAmount, Language.Translate(44819) },
                { AdvancedDiscountSettings.ChangeType.VoucherPercentage, Language.Translate(44820) }
            };

        [JsonIgnore]
        public Dictionary<AdvancedDiscountSettings.ChangeType, string> CalcTypes => _calcTypes;

        public AdvancedDiscountSettings.ChangeType SelectedCalcType
        {
            get => _selectedCalcType;
            set
            {
                _selectedCalcType = value;
                RaisePropertyChanged(nameof(SelectedCalcType));
            }
        }

        public decimal Discount
        {
            get => _discount;
            set
            {
                _discount = value;
                RaisePropertyChanged(nameof(Discount));
            }
        }

        public int ActiveAfterNumberOfDays
        {
            get => _activeAfterNumberOfDays;
            set
            {
                _activeAfterNumberOfDays = value;
                RaisePropertyChanged(nameof(ActiveAfterNumberOfDays));
            }
        }

        public int ExpiresAfterNumberOfDays
        {
            get => _expiresAfterNumberOfDays;
            set
            {
                _expiresAfterNumberOfDays = value;
                RaisePropertyChanged(nameof(ExpiresAfterNumberOfDays));
            }
        }

        public DiscountTemplateOfferType Type => DiscountTemplateOfferType.Discount;

        public AdvancedDiscountMatchingGroup CanBeMatchedOn => AdvancedDiscountMatchingGroup.Line;

        /// <summary>
        /// Returns an empty list when the change type is not in CalcTypes or no line matches.
        /// Otherwise it returns one setting per eligible line, each with a fresh Guid, the selected
        /// change type and the same voucher validity days.
        /// </summary>
        public List<AdvancedDiscountSettings> ApplyDiscount(DocumentHeaderBE document, List<DocumentBodyBE> lines)
        {
            var settings = new List<AdvancedDiscountSettings>();

            if (!CalcTypes.ContainsKey(SelectedCalcType))
            {
                //Can't apply discount with invalid template
                return settings;
            }

            List<DocumentBodyBE> eligibleLines;
            // A missing or empty selection makes every passed line eligible.
            if (EligibleIdList == null || EligibleIdList.Count == 0)
            {
                eligibleLines = lines;
            }
            else if (Eligibility == EligibleType.Family)
            {
                // Family ids that do not parse as integers are skipped; each valid one contributes
                // every sub-family id that ItemGroupManager reports.
                var allSubFamilies = new List<string>();
                foreach (var itemGroupId in EligibleIdList)
                {
                    if (int.TryParse(itemGroupId, out var groupId))
                    {
                        allSubFamilies.AddRange(ItemGroupManager.FindAllSubFamiliesOf(groupId).Select(group => group.Id.ToString()));
                    }
                }

                // The sub-family ids are appended to EligibleIdList itself, without duplicates and
                // without a change notification. The stored selection therefore grows after a
                // call, and later reads of EligibilityItemList include them.
                foreach (var id in allSubFamilies)
                {
                    if (!EligibleIdList.Contains(id))
                    {
                        EligibleIdList.Add(id);
                    }
                }

                // Family matching compares each line's ItemGroupId, as a string, against the
                // widened list.
                if (!lines.Exists(x => EligibleIdList.Contains(x.ItemGroupId.ToString())))
                    return settings;
                eligibleLines = lines.Where(x => EligibleIdList.Contains(x.ItemGroupId.ToString())).ToList();
            }
            else
            {
                // Item keys are matched ignoring case under the invariant culture.
                if (!lines.Exists(x => EligibleIdList.Contains(x.ItemKeyId.ToString(), StringComparer.InvariantCultureIgnoreCase)))
                    return settings;
                eligibleLines = lines.Where(x => EligibleIdList.Contains(x.ItemKeyId.ToString(), StringComparer.InvariantCultureIgnoreCase)).ToList();
            }

            foreach (var line in eligibleLines)
            {
                var setting = new AdvancedDiscountSettings
                {
                    Id = Guid.NewGuid(),
                    AffectedObjectId = line.Guid,
                    AffectedObjectType = AdvancedDiscountSettings.AffectedType.Line,
                    Changes = SelectedCalcType
                };

                // For the two amount types, the configured value passes through unchanged as the
                // setting's Amount.
                if (SelectedCalcType == AdvancedDiscountSettings.ChangeType.DiscountAmount || SelectedCalcType == AdvancedDiscountSettings.ChangeType.VoucherAmount)
                {
                    setting.Amount = _discount;
                }
                else
                {
                    // Percentage types take _discount percent of the line total: RetailPrice when
                    // the document's prices include tax, NetPrice otherwise. The total is rounded
                    // first to the currency's item decimal places, midpoint away from zero.
                    // Example: 10 percent of quantity 3 at 2.345 with 2 places rounds 7.035 to
                    // 7.04, giving 0.704; the raw 10 is also kept as DiscountPercentage.
                    if (document.HasTaxIncludedPrices)
                    {
                        setting.Amount = (_discount / 100) * Math.Round(line.Quantity * line.RetailPrice, document.OriginalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        setting.Amount = (_discount / 100) * Math.Round(line.Quantity * line.NetPrice, document.OriginalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
                    }

                    setting.DiscountPercentage = _discount;
                }

                // Voucher validity days are attached to every setting, whatever the change type.
                setting.VoucherData = new VoucherSettings
                {
                    ActiveAfterNumberOfDays = _activeAfterNumberOfDays,
                    ExpiresAfterNumberOfDays = _expiresAfterNumberOfDays,
                };

                settings.Add(setting);
            }

            return settings;
        }
    }
}
