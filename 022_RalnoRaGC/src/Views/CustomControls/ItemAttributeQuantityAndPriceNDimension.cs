/*
 * Pairs a list of item attributes, each with a selected value, with a quantity and price. It
 * builds string keys from those selections through ItemAttributeElement.GetKey.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.CustomControls
{
    public class ItemAttributeQuantityAndPriceNDimension
    {
        public List<ItemAttribute> Attributes { get; set; }

        public decimal Quantity { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// Attributes must be set first, because LINQ Select on a null list throws.
        /// </summary>
        public string GetAttributesKeys()
        {
	        return ItemAttributeElement.GetKey(Attributes.Select(x => new ItemAttributeElement(x.Id, x.SelectedValueId)).ToList());
        }

        /// <summary>
        /// Only attributes with AskPrice set are included, so GetKey gets an empty list when none
        /// have it.
        /// </summary>
        public string GetAskPriceAttributesKeys()
        {
	        return ItemAttributeElement.GetKey(Attributes.Where(x => x.AskPrice).Select(x => new ItemAttributeElement(x.Id, x.SelectedValueId)).ToList());
		}
    }
}
