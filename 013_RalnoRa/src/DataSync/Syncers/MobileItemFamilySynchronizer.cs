/*
 * Builds the item-group list sent to mobile clients from the global in-memory group and item
 * lists. GetList keeps a group when the group itself is flagged visible on mobile, or when it has
 * at least one item that is not discontinued and has VisibleOnMobile equal to 1. Save, Update,
 * Delete and ReloadList throw NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class MobileItemFamilySynchronizer : InMemoryOperationProvider
    {
        public void Save(object entity)
        {
            throw new System.NotSupportedException();
        }

        public void Update(object entity)
        {
            throw new System.NotSupportedException();
        }

        public void Delete(object entity)
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable GetList()
        {
            List<MobileItemFamily> families = new List<MobileItemFamily>();
            int visibleCount = 0;
            foreach (ItemGroupBE group in GlobalVars.GlobalListItemGroups)
            {
                // Rescans the whole global item list once per group. Example: a group not flagged
                // visible but holding two active, mobile-visible items gets a count of 2 and is
                // still included.
                visibleCount = GlobalVars.GlobalListItemBE.Where(o => o.GroupId == group.Id && o.VisibleOnMobile == 1 && !o.Discontinued).Count();
                if (group.VisibleOnMobile || visibleCount > 0)
                {
                    MobileItemFamily b = new MobileItemFamily();
                    b.Id = group.Id;
                    b.Name = group.Description;
                    b.ParentId = group.IdParent;
                    // Visible carries only the group's own flag, so a group kept only because of
                    // its items is sent with Visible false.
                    b.Visible = group.VisibleOnMobile;
                    families.Add(b);
                }
            }
            
            return families;
        }

        public void ReloadList()
        {
            throw new System.NotSupportedException();
        }
    }
}
