/*
 * Groups the entries for the first attribute's values under one value of a second attribute,
 * giving one row of a two-attribute quantity and price grid.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.GC.Views.CustomControls
{
    public class ItemAttributeQuantityAndPrice2Dimension
    {
        public int Attribute2Id { get; set; }
        public int Attribute2ValueId { get; set; }
        public string Attribute2ValueName { get; set; }
        public int Attribute1Id { get; set; }
		public List<ItemAttributeQuantityAndPrice1Dimension> Attribute1ValueIdAndQuantityAndPrice { get; set; }
    }
}
