using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// The document lines' use of the control (SalesViewHelper.HandleItemAttributes): a quantity
    /// and a price for each attribute combination of the item; the combinations given a quantity
    /// become the lines (Result), each priced at the variant's price line, or the supplier's price
    /// of the combination in purchase documents.
    /// </summary>
    public partial class ItemAttributesQuantityAndPrice
    {
        private readonly ItemBE _item;
        private readonly List<SaleRow> _saleRows;
        private Button _okButton;

        public ItemAttributesQuantityAndPrice(ItemBE item, bool taxIncluded, int priceLine, SalesDocumentDetailManager detailManager, bool showFractionGroup, EDocumentType docType, List<ItemSupplier> itemSupplierData)
        {
            _item = item;
            _saleRows = new List<SaleRow>();
            foreach (List<ItemAttributeElement> combination in item.AttributeInfo.GenerateAllCombinations(false))
            {
                var variant = new ItemDocAttributeInfo { Attributes = combination };
                variant.PriceLines = item.AttributeInfo.AttributePriceInfo.GetPriceLines(variant.GetElements(item.AttributeInfo.GetPriceAttributes()));
                CommonStructures.Price price = variant.GetPrice(priceLine);
                decimal unitPrice = taxIncluded ? price.TaxIncludedPrice : price.NetPrice;
                if (docType == EDocumentType.Purchase)
                {
                    string key = ItemAttributeElement.GetKey(combination);
                    ItemSupplier supplier = itemSupplierData?.FirstOrDefault(x => x.AttributeKey == key);
                    if (supplier != null)
                        unitPrice = supplier.NetPrice;
                }
                _saleRows.Add(new SaleRow { Attributes = combination, Price = unitPrice });
            }

            var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, ItemsSource = _saleRows };
            grid.Columns.Add(new DataGridTextColumn { Header = Language.Translate(32359), Binding = new Binding("Description") { Mode = BindingMode.OneWay }, IsReadOnly = true });
            grid.Columns.Add(new DataGridTextColumn { Header = Language.Translate(32362), Binding = new Binding("Quantity") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } });
            grid.Columns.Add(new DataGridTextColumn { Header = Language.Translate("Preço"), Binding = new Binding("Price") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } });
            Content = grid;
        }

        /// <summary>The document lines the quantities give (filled by CalcResult).</summary>
        public List<SalesDocumentDetail> Result { get; private set; } = new List<SalesDocumentDetail>();

        /// <summary>One line per combination with a quantity.</summary>
        public void CalcResult()
        {
            Result = _saleRows.Where(x => x.Quantity != 0m).Select(x => new SalesDocumentDetail
            {
                Item = _item,
                AttributesInfo = new ItemDocAttributeInfo { Attributes = x.Attributes },
                Quantity = x.Quantity,
                UnitPrice = x.Price
            }).ToList();
        }

        /// <summary>At least one combination needs a quantity.</summary>
        public bool ValidateResult()
        {
            if (Result.Count > 0)
                return true;
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(63), Language.Translate("Indique a quantidade de pelo menos uma combinação."));
            return false;
        }

        /// <summary>The dialog's OK button answers the Enter key.</summary>
        public void SetOkButton(object okButton)
        {
            _okButton = okButton as Button;
            if (_okButton != null)
                _okButton.IsDefault = true;
        }

        private class SaleRow
        {
            public List<ItemAttributeElement> Attributes { get; set; }
            public string Description => Attributes.GetDescription(true);
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
        }
    }
}
