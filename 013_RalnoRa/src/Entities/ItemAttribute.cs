using System.Collections.ObjectModel;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// An item attribute (colour, size ...) with its values; on an item it also says whether the
    /// attribute splits the stock and whether its price is asked for.
    /// </summary>
    public class ItemAttribute
    {
        public ItemAttribute()
        {
            Values = new ObservableCollection<ItemAttributeValue>();
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public int BarcodeDigits { get; set; }

        public ObservableCollection<ItemAttributeValue> Values { get; set; }

        public bool StockControl { get; set; }

        public bool AskPrice { get; set; }

        /// <summary>
        /// The value picked for the attribute when a variant is chosen.
        /// </summary>
        public int SelectedValueId { get; set; }

        /// <summary>
        /// Whether the value may still be chosen on the attribute screens (SelectItemAttributeView clears it for an
        /// attribute whose values are stored; the composite screen suggests only editable ones).
        /// </summary>
        public bool IsEditable { get; set; } = true;

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A copy with its own list of (copied) values.
        /// </summary>
        public ItemAttribute Clone()
        {
            var clone = (ItemAttribute)MemberwiseClone();
            clone.Values = new ObservableCollection<ItemAttributeValue>(Values.Select(x => x.Clone()));
            return clone;
        }
    }
}
