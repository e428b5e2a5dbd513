/*
 * Keeps an item's attributes in two synchronized forms: the encoded AttributeCode string and the
 * list of ItemAttributeElement, plus a cached description. Setting either property rebuilds the
 * other through ItemAttributeElement.FromKey or GetKey, recomputes the description from the list,
 * and then rewrites the attribute entries in the inherited CustomValues store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public abstract class ItemAttributesHolder : ExtendableObject
    {
        private string _attributeCode;
        private List<ItemAttributeElement> _attributes;
        private string _attributesDescription = string.Empty;

        protected ItemAttributesHolder()
        {
        }

        [System.ComponentModel.Browsable(false)]
        public string AttributeCode
        {
            get
            {
                return _attributeCode;
            }
            set
            {
                _attributeCode = value;
                // The list must be rebuilt first, because both the description and
                // updateCustomValues read _attributes.
                _attributes = ItemAttributeElement.FromKey(value);
                _attributesDescription = _attributes.GetDescription(false);
                updateCustomValues();
            }
        }

        public List<ItemAttributeElement> Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                // Only assigning this property resyncs the code, description and custom values;
                // changing the list in place afterwards does not.
                _attributes = value;
                _attributeCode = ItemAttributeElement.GetKey(value);
                _attributesDescription = _attributes.GetDescription(false);
                updateCustomValues();
            }
        }

        [DisplayNameLocalized(39484)]
        public string AttributesDescription
        {
            get
            {
                return _attributesDescription;
            }
        }

        public bool HasAttributes()
        {
			// Looks only at the code string, so a null, empty or whitespace-only code counts as
			// having no attributes.
			return !string.IsNullOrWhiteSpace(_attributeCode);
        }

        private void updateCustomValues()
        {
            // Keys are copied into a new list first so the removals below don't modify the
            // collection being enumerated.
            IEnumerable<string> coll = new List<string>(CustomValues.Keys.Where(x => x.StartsWith(ATTRIBUTE_PREFIX)));
            foreach (string key in coll)
            {
                CustomValues.Remove(key);
            }

            // With a null list, the attribute entries are only cleared and none are added.
            if (_attributes != null)
            {
                for (int i = 0; i < _attributes.Count; i++)
                {
                    // Each entry is keyed by ATTRIBUTE_PREFIX plus the attribute Id, so attribute
                    // 12 is stored under the prefix followed by 12.
                    this[ATTRIBUTE_PREFIX + _attributes[i].ItemAttributeId] = _attributes[i].AttributeValue;
                }
            }
        }
    }

}
