using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public static class ItemAttributeElementExtensions
    {
        /// <summary>
        /// The values as text, e.g. "Red / XL"; with names, "Colour: Red / Size: XL".
        /// </summary>
        public static string GetDescription(this List<ItemAttributeElement> elements, bool withAttributeNames)
        {
            if (elements == null || elements.Count == 0) {
                return string.Empty;
            }
            return string.Join(" / ", elements.Select(x => {
                if (!withAttributeNames || GlobalVars.GlobalDicItemAttribute == null || !GlobalVars.GlobalDicItemAttribute.ContainsKey(x.ItemAttributeId)) {
                    return x.AttributeValue;
                }
                return GlobalVars.GlobalDicItemAttribute[x.ItemAttributeId].Name + ": " + x.AttributeValue;
            }));
        }
    }
}
