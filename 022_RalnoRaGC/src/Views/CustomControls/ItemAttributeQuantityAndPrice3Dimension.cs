/*
 * Adds a third level: it groups two-attribute rows under one value of a third attribute, so the
 * nesting runs 3D, then 2D, then 1D entries.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.GC.Views.CustomControls
{
    public class ItemAttributeQuantityAndPrice3Dimension
    {
        public int Attribute3Id { get; set; }
        public int Attribute3ValueId { get; set; }
        public string Attribute3ValueName { get; set; }
		public List<ItemAttributeQuantityAndPrice2Dimension> AttributeQuantityAndPrice2Dimension { get; set; }
    }
}
