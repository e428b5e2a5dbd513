namespace RalnoRa.Entities
{
    public partial class DocumentBodyBE
    {
        /// <summary>
        /// Attribute combination of the line (the key built from its attribute values).
        /// </summary>
        public string AttributesCode { get; set; }

        /// <summary>
        /// Extra cost carried by the line on top of its price.
        /// </summary>
        public decimal ExtraCost { get; set; }

        /// <summary>
        /// Retail price before campaigns or menus changed it.
        /// </summary>
        public decimal OriginalRetailPrice { get; set; }

        /// <summary>
        /// Marked prepared on the kitchen's board of the open tables (kept by the board, not
        /// stored with the line).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsPrepared { get; set; }

        /// <summary>
        /// The item description followed by the attributes of the line, when it has any.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string DescriptionHolder
        {
            get
            {
                string attributes = AttributesHolder;
                return string.IsNullOrWhiteSpace(attributes) ? ItemDescription : ItemDescription + " " + attributes.Trim();
            }
        }
    }
}
