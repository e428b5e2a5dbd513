namespace RalnoRa.Entities
{
    public partial class ItemSupplier
    {
        /// <summary>
        /// Attribute combination the supplier reference is for; empty for the item as a whole.
        /// </summary>
        public string AttributeKey { get; set; }

        /// <summary>
        /// The attribute combination as the mobile terminals receive it.
        /// </summary>
        public string ItemAttributes => AttributeKey;

        public bool HasAttributes()
        {
            return !string.IsNullOrEmpty(AttributeKey);
        }
    }
}
