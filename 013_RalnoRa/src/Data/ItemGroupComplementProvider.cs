using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The complements of an item group (table ItemsGroupsComplements): those the group has, those it
    /// could take, adding, removing and copying them from another group.
    /// </summary>
    public class ItemGroupComplementProvider
    {
        private readonly DbUniversal _currentDb;

        public ItemGroupComplementProvider()
            : this(Db.CurrentDatabase)
        {
        }

        public ItemGroupComplementProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public int Insert(ItemGroupComplementBE complement)
        {
            return _currentDb.ItemGroupComplementInsert(complement);
        }

        public int Delete(ItemGroupComplementBE complement)
        {
            return _currentDb.ItemGroupComplementDelete(complement);
        }

        /// <summary>
        /// The complement items of the group.
        /// </summary>
        public List<ItemBE> GetAllForGroupId(int groupId)
        {
            return _currentDb.GetAllItemGroupComplement(groupId);
        }

        /// <summary>
        /// The complement items the group does not have yet.
        /// </summary>
        public List<ItemBE> GetAvailableItemGroupComplements(ItemGroupBE group)
        {
            return _currentDb.GetAvaiableItemGroupComplement(group);
        }

        /// <summary>
        /// The complement items of another group, offered to add all at once.
        /// </summary>
        public List<ItemBE> GetAvailableComplementsInItemGroup(ItemGroupBE group)
        {
            return _currentDb.GetAvaiableComplementInItemGroup(group);
        }

        /// <summary>
        /// The complements configured on other groups, that a copy could bring to this one.
        /// </summary>
        public List<ItemBE> GetAvailableConfiguredItemGroupComplements(ItemGroupBE group)
        {
            return _currentDb.GetAvaiableConfiguredItemsGroupComplements(group);
        }

        public bool ItemGroupComplementCopy(int fromItemGroupId, int toItemGroupId)
        {
            return _currentDb.ItemGroupComplementCopy(fromItemGroupId, toItemGroupId);
        }
    }
}
