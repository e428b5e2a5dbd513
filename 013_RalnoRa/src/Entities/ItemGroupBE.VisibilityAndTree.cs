using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Online and digital-menu visibility, tax-free classification and the place of the group in
    /// the group tree.
    /// </summary>
    public partial class ItemGroupBE
    {
        /// <summary>
        /// Items of the group are offered in the online shop.
        /// </summary>
        public bool AvailableOnline { get; set; }

        /// <summary>
        /// Items of the group are shown on the digital menu.
        /// </summary>
        public bool OnDigitalMenu { get; set; }

        public bool Inactive { get; set; }

        /// <summary>
        /// The group's key as menu lines name it (FAMI_KeyId): its Id as text.
        /// </summary>
        public string KeyId => Id.ToString();

        /// <summary>
        /// Whether sales of the group's items may be refunded to tourists (tax free).
        /// </summary>
        public TaxFreeClassification TaxFreeClassification { get; set; }

        /// <summary>
        /// Whether the group is shown where the given kind of list is built (the item navigation
        /// when none is given). Inactive groups are never shown. With checkParents, a group under
        /// a hidden parent counts as hidden too (it cannot be reached through the tree).
        /// </summary>
        public bool IsVisibleOnCurrentTerminal(ItemGroupVisibilityType visibilityType = ItemGroupVisibilityType.FAMIX, bool checkParents = false)
        {
            if (Inactive)
                return false;

            if (checkParents && IdParent != 0 && IdParent != Id)
            {
                ItemGroupBE parent = ParentGroup ?? FindGroup(IdParent);
                if (parent != null && !parent.IsVisibleOnCurrentTerminal(visibilityType, true))
                    return false;
            }

            switch (visibilityType)
            {
                case ItemGroupVisibilityType.FAMIX:
                    return VisibleOnFAMIX;
                case ItemGroupVisibilityType.AUTOPLU:
                    return VisibleOnAUTOPLU;
                case ItemGroupVisibilityType.DELIVERY:
                    return VisibleOnDELIVERY;
                case ItemGroupVisibilityType.DIGITAL_MENU:
                    return OnDigitalMenu;
                case ItemGroupVisibilityType.ONLINE_PLATFORM:
                    return AvailableOnline;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The top group of the tree this group belongs to (the group itself when it has no
        /// parent).
        /// </summary>
        public ItemGroupBE BaseGroup()
        {
            var visited = new HashSet<int>();
            ItemGroupBE group = this;
            while (group.IdParent != 0 && visited.Add(group.Id))
            {
                ItemGroupBE parent = group.ParentGroup ?? FindGroup(group.IdParent);
                if (parent == null)
                    break;
                group = parent;
            }
            return group;
        }

        /// <summary>
        /// True when ancestorId is a parent, grandparent, ... of groupId.
        /// </summary>
        public static bool IsDescendent(int groupId, int ancestorId)
        {
            var visited = new HashSet<int>();
            ItemGroupBE group = FindGroup(groupId);
            while (group != null && group.IdParent != 0 && visited.Add(group.Id))
            {
                if (group.IdParent == ancestorId)
                    return true;
                group = FindGroup(group.IdParent);
            }
            return false;
        }

        private static ItemGroupBE FindGroup(int id)
        {
            return GlobalVars.GlobalListItemGroups?.FirstOrDefault(x => x.Id == id);
        }
    }
}
