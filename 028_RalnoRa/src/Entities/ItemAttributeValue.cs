/*
 * Holds one value of an item attribute, linked through ItemAttributeId, with an order and a tag.
 * The attributes on Id and Value set their column widths and the browsable flags under which they
 * are shown.
 */
namespace RalnoRa.Entities {
    public class ItemAttributeValue {
        private int _id;
        private int _itemAttributeId;
        private string _value;
        private int _order;
        private string _tag;

        public ItemAttributeValue() {
        }

        [RalnoRa.Utils.ColumnWidth(50)]
        [RalnoRa.Utils.BrowsableFlags(RalnoRa.Utils.BrowsableFlagTypes.ItemAttributeValidValue | RalnoRa.Utils.BrowsableFlagTypes.ItemAttributeDefaultValue)]
        public int Id { get { return _id; } set { _id = value; } }
        public int ItemAttributeId { get { return _itemAttributeId; } set { _itemAttributeId = value; } }
        [RalnoRa.Utils.ColumnWidth(200)]
        [RalnoRa.Utils.BrowsableFlags(RalnoRa.Utils.BrowsableFlagTypes.ItemAttributeValidValue | RalnoRa.Utils.BrowsableFlagTypes.ItemAttributeDefaultValue)]
        public string Value { get { return _value; } set { _value = value; } }
        public int Order { get { return _order; } set { _order = value; } }
        public string Tag { get { return _tag; } set { _tag = value; } }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, and since every field is an int or a string,
        /// changing the copy's properties leaves the original unchanged.
        /// </summary>
        public ItemAttributeValue Clone() {
            return (ItemAttributeValue)this.MemberwiseClone();
        }
    }
}
