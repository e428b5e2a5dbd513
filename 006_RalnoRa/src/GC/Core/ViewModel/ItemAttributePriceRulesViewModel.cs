using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The price rules of an item's attributes (the item screen's rules dialog): a rule is some
    /// values of the attributes that ask a price (others left open) with a purchase price and five
    /// sale prices with tax; Apply keeps the values chosen with the prices typed (replacing the
    /// rule of the same values), Remove takes the selected rule away.
    /// </summary>
    public class ItemAttributePriceRulesViewModel : ItemChooserViewModel
    {
        private readonly ItemBE _item;
        private readonly decimal _taxRate;
        private readonly List<ItemAttributePrices> _rules;
        private ExpandoObject _selectedPriceConfig;
        private double _textBoxWidth = 90;

        public ItemAttributePriceRulesViewModel(ItemBE item)
        {
            _item = item;
            ItemKeyId = item.KeyId;
            ItemDescription = item.Description;
            ItemAttributes = (item.AttributeInfo?.Attributes ?? new List<ItemAttribute>()).Where(x => x.AskPrice).Select(x => x.Clone()).ToList();
            foreach (ItemAttribute attribute in ItemAttributes)
                attribute.SelectedValueId = 0;
            _taxRate = new ItemPresenter().GetTax(item.Tax1, GlobalVars.GlobalXConfigBE?.RegionId ?? 0)?.Tax ?? 0m;
            _rules = item.AttributeInfo != null && item.AttributeInfo.PriceMode == ItemAttributePriceMode.PriceRules && item.AttributeInfo.AttributePriceInfo?.Prices != null
                ? item.AttributeInfo.AttributePriceInfo.Prices.ToList()
                : new List<ItemAttributePrices>();
            Prices = new decimal[5];
        }

        /// <summary>The purchase price without tax of the rule being typed.</summary>
        public decimal PurchasePrice { get; set; }

        /// <summary>The five sale prices with tax of the rule being typed.</summary>
        public decimal[] Prices { get; private set; }

        /// <summary>The width of the price boxes (narrower without the purchase price).</summary>
        public double TextBoxWidth
        {
            get { return _textBoxWidth; }
            set { _textBoxWidth = value; RaisePropertyChanged("TextBoxWidth"); }
        }

        /// <summary>The rules as grid rows: AttributesKey, Attributes (description), PurchasePrice, Price1..Price5.</summary>
        public List<ExpandoObject> PricesConfig
        {
            get
            {
                var rows = new List<ExpandoObject>();
                foreach (ItemAttributePrices rule in _rules)
                {
                    dynamic row = new ExpandoObject();
                    row.AttributesKey = rule.AttributesKey;
                    row.Attributes = ItemAttributeElement.FromKey(rule.AttributesKey).GetDescription(true);
                    row.PurchasePrice = rule.PurchasePrice.NetPrice;
                    row.Price1 = rule.Price1.TaxIncludedPrice;
                    row.Price2 = rule.Price2.TaxIncludedPrice;
                    row.Price3 = rule.Price3.TaxIncludedPrice;
                    row.Price4 = rule.Price4.TaxIncludedPrice;
                    row.Price5 = rule.Price5.TaxIncludedPrice;
                    rows.Add(row);
                }
                return rows;
            }
        }

        /// <summary>The rule of a grid row: its values and prices become the ones being typed.</summary>
        public ExpandoObject SelectedPriceConfig
        {
            get { return _selectedPriceConfig; }
            set
            {
                _selectedPriceConfig = value;
                ItemAttributePrices rule = Find(value);
                if (rule != null)
                {
                    List<ItemAttributeElement> values = ItemAttributeElement.FromKey(rule.AttributesKey);
                    foreach (ItemAttribute attribute in ItemAttributes)
                        attribute.SelectedValueId = values.FirstOrDefault(x => x.ItemAttributeId == attribute.Id)?.ItemAttributeValueId ?? 0;
                    AttributeCode = rule.AttributesKey;
                    PurchasePrice = rule.PurchasePrice.NetPrice;
                    Prices = new[] { rule.Price1.TaxIncludedPrice, rule.Price2.TaxIncludedPrice, rule.Price3.TaxIncludedPrice, rule.Price4.TaxIncludedPrice, rule.Price5.TaxIncludedPrice };
                    RaisePropertyChanged("PurchasePrice");
                    RaisePropertyChanged("Prices");
                }
                RaisePropertyChanged("SelectedPriceConfig");
            }
        }

        /// <summary>
        /// The values chosen become a rule with the prices typed (the rule of the same values is
        /// replaced); nothing happens when no value is chosen.
        /// </summary>
        public void Apply()
        {
            string key = ItemAttributeElement.GetKey(GetChosenAttributes());
            if (string.IsNullOrEmpty(key))
                return;
            _rules.RemoveAll(x => x.AttributesKey == key);
            _rules.Add(new ItemAttributePrices(key)
            {
                ItemKeyId = _item.KeyId,
                PurchasePrice = new Price { NetPrice = PurchasePrice, TaxIncludedPrice = Calculate.CalculateTaxIncludedPrice(PurchasePrice, _taxRate) },
                Price1 = SalePrice(Prices[0]),
                Price2 = SalePrice(Prices[1]),
                Price3 = SalePrice(Prices[2]),
                Price4 = SalePrice(Prices[3]),
                Price5 = SalePrice(Prices[4])
            });
            RaisePropertyChanged("PricesConfig");
            New();
        }

        /// <summary>Starts a new rule: no value chosen and no prices.</summary>
        public void New()
        {
            foreach (ItemAttribute attribute in ItemAttributes)
                attribute.SelectedValueId = 0;
            AttributeCode = null;
            PurchasePrice = 0m;
            Prices = new decimal[5];
            _selectedPriceConfig = null;
            RaisePropertyChanged("PurchasePrice");
            RaisePropertyChanged("Prices");
            RaisePropertyChanged("SelectedPriceConfig");
        }

        /// <summary>Takes the selected rule away.</summary>
        public void Remove()
        {
            ItemAttributePrices rule = Find(_selectedPriceConfig);
            if (rule != null)
            {
                _rules.Remove(rule);
                RaisePropertyChanged("PricesConfig");
            }
            New();
        }

        /// <summary>The rules, for the item's attribute prices.</summary>
        public List<ItemAttributePrices> GetItemAttributePrices()
        {
            return _rules.ToList();
        }

        private Price SalePrice(decimal taxIncludedPrice)
        {
            return new Price { TaxIncludedPrice = taxIncludedPrice, NetPrice = Calculate.CalculateNetPrice(taxIncludedPrice, _taxRate) };
        }

        private ItemAttributePrices Find(ExpandoObject row)
        {
            if (row == null)
                return null;
            object key;
            return ((IDictionary<string, object>)row).TryGetValue("AttributesKey", out key) ? _rules.FirstOrDefault(x => x.AttributesKey == (string)key) : null;
        }
    }
}
