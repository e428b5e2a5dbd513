using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Finds an item by its attributes (colour, size...): the variants of the items that have
    /// attributes (each combination with prices of its own, or else the item, whose attributes are
    /// then picked when it is added), narrowed by a text matched against the item's code and name and
    /// the variant's attribute values; the variant chosen is added to the current table.
    /// </summary>
    public class ItemAttributeSearchUI : CommonFormUI
    {
        private readonly List<ItemAttributeVariant> _variants;
        private DataGridList<ItemAttributeVariant> _grid;
        private EntryXD _search;

        public ItemAttributeSearchUI(Window parent)
            : base(parent, ViewUtils.scale(800), ViewUtils.scaleHeight(600), "XRest.ItemAttributeSearchUI", Language.Translate(35926))
        {
            _variants = LoadVariants();
            Initialize(FormType.OkCancelForm, true);
            MyBuild();
        }

        /// <summary>
        /// The variants of the items with attributes that are not discontinued, by item and then by
        /// attribute values.
        /// </summary>
        public static List<ItemAttributeVariant> LoadVariants()
        {
            var variants = new List<ItemAttributeVariant>();
            foreach (ItemBE item in GlobalVars.GlobalListItemBE ?? new List<ItemBE>())
            {
                if (item.Discontinued || item.AttributeInfo == null || !item.AttributeInfo.HasAttributes)
                {
                    continue;
                }

                List<ItemAttributePrices> prices = item.AttributeInfo.AttributePriceInfo?.Prices;
                if (prices == null || prices.Count == 0)
                {
                    variants.Add(new ItemAttributeVariant(item.KeyId, item.Description, null, string.Empty));
                    continue;
                }

                foreach (ItemAttributePrices price in prices)
                {
                    List<ItemAttributeElement> elements = ItemAttributeElement.FromKey(price.AttributesKey) ?? new List<ItemAttributeElement>();
                    variants.Add(new ItemAttributeVariant(item.KeyId, item.Description, price.AttributesKey, elements.GetDescription(true)));
                }
            }

            return variants.OrderBy(x => x.ItemKeyId).ThenBy(x => x.AttributesDescription).ToList();
        }

        /// <summary>
        /// The variants whose item code, item name or attribute values hold every word of the text
        /// (all of them for an empty text), ignoring case.
        /// </summary>
        public static List<ItemAttributeVariant> Filter(IEnumerable<ItemAttributeVariant> variants, string text)
        {
            string[] words = (text ?? string.Empty).ToUpperInvariant().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            return variants.Where(v =>
            {
                string all = (v.ItemKeyId + " " + v.ItemDescription + " " + v.AttributesDescription).ToUpperInvariant();
                return words.All(all.Contains);
            }).ToList();
        }

        private void MyBuild()
        {
            var searchBox = new HBox(false, 5);
            searchBox.PackStart(GetNewLabel(Language.Translate(70), -1, 0f), false, false, 0);
            _search = GetNewEntryText(string.Empty, -1, 100, true);
            _search.Changed += (sender, args) => _grid.ModifyList(Filter(_variants, _search.Text));
            searchBox.PackStart(_search, true, true, 0);
            Content.PackStart(searchBox, false, false, 5);

            _grid = new DataGridList<ItemAttributeVariant>(_variants,
                Language.Translate(10312) + ",ItemKeyId,left",
                Language.Translate(70) + ",ItemDescription,left",
                Language.Translate(35926) + ",AttributesDescription,left");
            _grid.HeightRequest = ViewUtils.scaleHeight(420);
            _grid.TreeView.RowActivated += (sender, args) => FormButtonOK_Clicked(FormButtonOK);
            Content.PackStart(_grid, true, true, 5);
            ShowAll();
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            ItemAttributeVariant variant = _grid.GetSelectedDocument();
            if (variant == null)
            {
                return;
            }

            base.FormButtonExit_Clicked(button);
            ItemsSelectionWT.GetInstance().ITEM_N(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, variant.ItemKeyId,
                ItemsSelectionWT.GetInstance().mainWindow, string.Empty, null, false, variant.AttributesKey);
        }
    }

    /// <summary>
    /// An item with attributes, or one combination of its attribute values (AttributesKey, none for
    /// the item itself).
    /// </summary>
    public class ItemAttributeVariant
    {
        public ItemAttributeVariant(string itemKeyId, string itemDescription, string attributesKey, string attributesDescription)
        {
            ItemKeyId = itemKeyId;
            ItemDescription = itemDescription;
            AttributesKey = attributesKey;
            AttributesDescription = attributesDescription;
        }

        public string ItemKeyId { get; }
        public string ItemDescription { get; }
        public string AttributesKey { get; }
        public string AttributesDescription { get; }
    }
}
