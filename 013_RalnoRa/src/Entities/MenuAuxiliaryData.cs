using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The price a menu line had before the menu repriced it, kept per line (by the line's Guid and
    /// the table it was ordered at) so the menu can be recalculated or undone later.
    /// </summary>
    public class MenuAuxiliaryData
    {
        /// <summary>Guid of the document line.</summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// The line's original price (tax included is the one used). A field, so that callers can
        /// set a part of the price in place.
        /// </summary>
        public CommonStructures.Price Price;

        /// <summary>Sale-zone object (table) the line belongs to.</summary>
        public int TableId { get; set; }

        public MenuAuxiliaryData Clone()
        {
            return (MenuAuxiliaryData)MemberwiseClone();
        }
    }
}
