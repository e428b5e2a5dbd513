/*
 * Flattens one cell of the three-level grid into a single record. It carries the third, second and
 * first attribute ids, value ids and names together with that cell's one-dimension entry.
 */
using System;

namespace RalnoRa.GC.Views.CustomControls
{
    public class ResultMatrixQuantityAndPrice
    {
        public int Attribute3Id { get; set; }
        public int Attribute3ValueId { get; set; }
        public string Attribute3ValueName { get; set; }
        public int Attribute2Id { get; set; }
        public int Attribute2ValueId { get; set; }
        public string Attribute2ValueName { get; set; }
        public int Attribute1Id { get; set; }
		public ItemAttributeQuantityAndPrice1Dimension Attribute1ValueIdAndQuantityAndPrice { get; set; }
	}
}
