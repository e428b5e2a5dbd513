/*
 * Describes a discount on a whole document that applies once the document total reaches a
 * threshold. The user picks an index into CalcOffersTypes, which selects between granting the
 * value once or once per multiple of the threshold. The user also sets the change type, the
 * discount value and voucher validity days. ApplyDiscount compares the document total with Amount
 * and yields at most one AdvancedDiscountSettings aimed at the document itself.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    [ClassTranslation(40552)]
    public class DiscountInDocumentTotalTemplate : BindableBase, IDiscountObjectTemplate
    {
        private int _selectedCalcType;
        private decimal _amount;
        private decimal _discount;
        private int _activeAfterNumberOfDays;
        private int _expiresAfterNumberOfDays;
        /// <summary>
        /// Keyed by the index stored in SelectedCalcType, each entry carries its translated label
        /// and the change types listed for it; index 1 lists only the two amount types.
        /// </summary>
        private Dictionary<int, KeyValuePair<string, Dictionary<AdvancedDiscountSettings.ChangeType, string>>> _calcOffersTypes = new Dictionary<int, KeyValuePair<string, Dictionary<AdvancedDiscountSettings.ChangeType, string>>>
        {
            {0, new KeyValuePair<string, Dictionary<AdvancedDiscountSettings.ChangeType, string>>(
                    Language.Translate(44821),
                    new Dictionary<AdvancedDiscountSettings.ChangeType, string>
                    {
                        { AdvancedDiscountSettings.ChangeType.DiscountAmount, Language.Translate(44817) },
                        { AdvancedDiscountSettings.ChangeType.DiscountPercentage, Language.Translate(44818) },
                        { AdvancedDiscountSettings.ChangeType.VoucherAmount, Language.Translate(44819) },
                        { AdvancedDiscountSettings.ChangeType.VoucherPercentage, Language.Translate(44820) }
                    }
                ) },
            {1, new KeyValuePair<string, Dictionary<AdvancedDiscountSettings.ChangeType, string>>(
                    Language.Translate(44822),
                    new Dictionary<AdvancedDiscountSettings.ChangeType, string>
                    {
                        { AdvancedDiscountSettings.ChangeType.DiscountAmount, Language.Translate(44817) },
                        { AdvancedDiscountSettings.ChangeType.VoucherAmount, Language.Translate(44819) }
                    }
                ) },
        };

        [JsonIgnore]
        public Dictionary<int, KeyValuePair<string, Dictionary<AdvancedDiscountSettings.ChangeType, string>>> CalcOffersTypes => _calcOffersTypes;

        /// <summary>
        /// Index into CalcOffersTypes: with 0, ApplyDiscount grants Discount once; with 1, it
        /// grants Discount per whole multiple of Amount.
        /// </summary>
        public int SelectedCalcType
        {
            get => _selectedCalcType;
            set
            {
                _selectedCalcType = value;
                RaisePropertyChanged(nameof(SelectedCalcType));
            }
        }

        /// <summary>
        /// Threshold the document total must reach; with index 1 it is also the size of each
        /// multiple.
        /// </summary>
        public decimal Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                RaisePropertyChanged(nameof(Amount));
            }
        }

        /// <summary>
        /// Change type copied into the setting; it starts as DiscountAmount.
        /// </summary>
        private AdvancedDiscountSettings.ChangeType _offerType = AdvancedDiscountSettings.ChangeType.DiscountAmount;

        public AdvancedDiscountSettings.ChangeType OfferType
        {
            get => _offerType;
            set
            {
                _offerType = value;
                RaisePropertyChanged(nameof(OfferType));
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

        public AdvancedDiscountMatchingGroup CanBeMatchedOn => AdvancedDiscountMatchingGroup.Document;

        public List<AdvancedDiscountSettings> ApplyDiscount(DocumentHeaderBE document, List<DocumentBodyBE> lines)
        {
            var settings = new List<AdvancedDiscountSettings>();

            // The threshold test is inclusive, so a total equal to Amount qualifies; a smaller
            // total yields an empty list.
            if (document.Total >= _amount)
            {
                var setting = new AdvancedDiscountSettings();
                setting.Id = Guid.NewGuid();
                setting.AffectedObjectId = document.Guid;
                setting.AffectedObjectType = AdvancedDiscountSettings.AffectedType.Document;
                // Any index other than 0 or 1 leaves Amount unassigned on the setting.
                if (_selectedCalcType == 0)
                {
                    setting.Amount = _discount;
                }
                else if (_selectedCalcType == 1)
                {
                    // Example: a total of 250, Amount 100 and Discount 5 gives Floor(2.5) = 2
                    // multiples, so the setting's Amount is 10.
                    setting.Amount = _discount * Math.Floor(document.Total / _amount);
                }
                // The value is not converted here, so how Amount is read follows whichever change
                // type OfferType holds.
                setting.Changes = _offerType;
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
