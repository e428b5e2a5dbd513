using System;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A line of an item contract: an item or item category (ComponentKeyId) the contract covers, up
    /// to a quantity or value.
    /// </summary>
    public class ItemContractDetail
    {
        public string ItemKeyId { get; set; }
        public ItemContractDetailType DetailType { get; set; }
        public string ComponentKeyId { get; set; }

        /// <summary>The variant (attribute values) of the component item, when it has attributes.</summary>
        public string AttributeCode { get; set; }
        public decimal MaxQuantity { get; set; }
        public decimal MaxValue { get; set; }

        /// <summary>
        /// Identifies the line while it is edited (links it to its row in the contract screen); not
        /// stored.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();

        /// <summary>
        /// "key - description" of the component: the item, or the family by its id, from the loaded
        /// lists; the key alone when it is not loaded.
        /// </summary>
        public string ComponentStringHolder
        {
            get
            {
                string description = null;
                if (DetailType == ItemContractDetailType.Item)
                {
                    if (GlobalVars.GlobalDictionaryItems != null && ComponentKeyId != null && GlobalVars.GlobalDictionaryItems.TryGetValue(ComponentKeyId, out ItemBE item))
                        description = item?.Description;
                }
                else if (DetailType == ItemContractDetailType.ItemGroup && int.TryParse(ComponentKeyId, out int groupId))
                {
                    description = GlobalVars.GlobalListItemGroups?.FirstOrDefault(x => x.Id == groupId)?.Description;
                }
                return string.IsNullOrEmpty(description) ? (ComponentKeyId ?? string.Empty) : ComponentKeyId + " - " + description;
            }
        }
    }
}
