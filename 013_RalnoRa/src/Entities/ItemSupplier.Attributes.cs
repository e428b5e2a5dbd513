using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public partial class ItemSupplier
    {
        /// <summary>
        /// Attribute combination the supplier reference is for; empty for the item as a whole.
        /// </summary>
        public string AttributeKey { get; set; }

        /// <summary>
        /// The attribute values of AttributeKey (the item screen sets them from the attribute
        /// chooser; null clears them).
        /// </summary>
        public List<ItemAttributeElement> ItemAttributes
        {
            get { return ItemAttributeElement.FromKey(AttributeKey); }
            set { AttributeKey = ItemAttributeElement.GetKey(value); }
        }

        public bool HasAttributes()
        {
            return !string.IsNullOrEmpty(AttributeKey);
        }
    }
}
