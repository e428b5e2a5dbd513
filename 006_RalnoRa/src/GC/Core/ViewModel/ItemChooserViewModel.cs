using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// What an attribute value chooser shows (the view model of a screen that hosts one): the item
    /// and its attributes, whose chosen values are the ones of AttributeCode.
    /// </summary>
    public class ItemChooserViewModel : BindableBase
    {
        private string _attributeCode;

        public string ItemKeyId { get; protected set; }

        public string ItemDescription { get; protected set; }

        public List<ItemAttribute> ItemAttributes { get; protected set; } = new List<ItemAttribute>();

        /// <summary>The chosen values as a key (the chooser selects them).</summary>
        public string AttributeCode
        {
            get { return _attributeCode; }
            set { _attributeCode = value; RaisePropertyChanged("AttributeCode"); }
        }

        /// <summary>The values chosen in the attributes (the ones with no value left out).</summary>
        public List<ItemAttributeElement> GetChosenAttributes()
        {
            var chosen = new List<ItemAttributeElement>();
            foreach (ItemAttribute attribute in ItemAttributes)
            {
                if (attribute.SelectedValueId != 0)
                    chosen.Add(new ItemAttributeElement(attribute.Id, attribute.SelectedValueId));
            }
            return chosen;
        }
    }
}
