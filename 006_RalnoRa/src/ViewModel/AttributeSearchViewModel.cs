using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The attribute search of the stock reports (ribbon "AttributeSearch", 022 AttributeSearchView
    /// in a dialog): attribute values picked one at a time (AddNewFilter) make the filter that
    /// MainWindow hands back as the search's attributes, grouped by attribute; a value picked twice
    /// counts once.
    /// </summary>
    public class AttributeSearchViewModel : BindableBase
    {
        private ItemAttribute _selectedItemAttribute;
        private ItemAttributeValue _selectedItemAttributeValue;

        /// <summary>An attribute of the filter with the values picked of it.</summary>
        public class SelectedAttribute
        {
            public int AttributeId { get; set; }
            public List<ItemAttributeValue> Values { get; } = new List<ItemAttributeValue>();
        }

        public List<ItemAttribute> ItemAttributes { get; } = GlobalVars.GlobalDicItemAttribute.Values.ToList();

        public ItemAttribute SelectedItemAttribute
        {
            get { return _selectedItemAttribute; }
            set { SetProperty(ref _selectedItemAttribute, value, "SelectedItemAttribute"); }
        }

        public ItemAttributeValue SelectedItemAttributeValue
        {
            get { return _selectedItemAttributeValue; }
            set { SetProperty(ref _selectedItemAttributeValue, value, "SelectedItemAttributeValue"); }
        }

        public string SelectedItemKeyId { get; set; }

        public List<SelectedAttribute> SelectedItemAttributes { get; } = new List<SelectedAttribute>();

        /// <summary>The values picked, as the dialog lists them.</summary>
        public ObservableCollection<ItemAttributeValue> Filters { get; } = new ObservableCollection<ItemAttributeValue>();

        public void AddNewFilter()
        {
            var value = _selectedItemAttributeValue;
            if (value == null || Filters.Contains(value))
                return;
            var attribute = SelectedItemAttributes.FirstOrDefault(x => x.AttributeId == value.ItemAttributeId);
            if (attribute == null)
                SelectedItemAttributes.Add(attribute = new SelectedAttribute { AttributeId = value.ItemAttributeId });
            attribute.Values.Add(value);
            Filters.Add(value);
        }

        public void RemoveFilter(ItemAttributeValue value)
        {
            if (value == null || !Filters.Remove(value))
                return;
            var attribute = SelectedItemAttributes.First(x => x.AttributeId == value.ItemAttributeId);
            attribute.Values.Remove(value);
            if (attribute.Values.Count == 0)
                SelectedItemAttributes.Remove(attribute);
        }
    }
}
