using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Walks the item family tree held in memory.
    /// </summary>
    public static class ItemGroupManager
    {
        /// <summary>
        /// Every family below the given one, at any depth (the family itself is not included).
        /// </summary>
        public static List<ItemGroupBE> FindAllSubFamiliesOf(int groupId)
        {
            var groups = GlobalVars.GlobalListItemGroups ?? new List<ItemGroupBE>();
            var result = new List<ItemGroupBE>();
            var pending = new Queue<int>();
            pending.Enqueue(groupId);

            while (pending.Count > 0)
            {
                int parentId = pending.Dequeue();
                foreach (var child in groups.Where(g => g.IdParent == parentId && g.Id != parentId))
                {
                    if (result.Any(g => g.Id == child.Id) || child.Id == groupId)
                        continue;
                    result.Add(child);
                    pending.Enqueue(child.Id);
                }
            }

            return result;
        }
    }
}
