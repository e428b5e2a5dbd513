/*
 * Business-layer access to item group complements, the items linked to an item group. Insert,
 * delete and the key-id select go straight to static Db calls. GetAllComplements takes a group's
 * list of complement key ids and turns it into full ItemBE objects from the in-memory
 * GlobalVars.GlobalListItemBE, so it makes no further item queries. No method reads the entity
 * stored in the ItemGroupComplement property; each takes its input as an argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class ItemGroupComplementBO
    {
        #region "Members"

        private ItemGroupComplementBE _itemGroupComplement;

        #endregion
        #region "Constructors"

        public ItemGroupComplementBO()
        {
        }

        public ItemGroupComplementBO(ItemGroupComplementBE itemGroupComplement)
        {
            _itemGroupComplement = itemGroupComplement;
        }

        #endregion
        #region "Properties"

        public ItemGroupComplementBE ItemGroupComplement
        {
            get
            {
                return _itemGroupComplement;
            }
            set
            {
                _itemGroupComplement = value;
            }
        }

        public int DbInsert(ItemGroupComplementBE itemGroupComplement)
        {
            return Db.ItemGroupComplementInsert(itemGroupComplement);
        }

        public int DbDelete(ItemGroupComplementBE itemGroupComplement)
        {
            return Db.ItemGroupComplementDelete(itemGroupComplement);
        }

        /// <summary>
        /// Returns only the complement key ids as strings; GetAllComplements resolves them to
        /// items.
        /// </summary>
        public List<string> DbSelect(int itemGroupComplementGroupId)
        {
            return Db.ItemGroupComplementSelect(itemGroupComplementGroupId);
        }

        public List<ItemBE> GetAllComplements(ItemBE item)
        {
            // A null item gives an empty list instead of an exception.
            if (item == null) return new List<ItemBE>();
            return GetAllComplements(item.GroupId);
        }

        public List<ItemBE> GetAllComplements(int groupId)
        {
            List<ItemBE> lg = new List<ItemBE>();
            // This query runs before the try block, so an exception from it reaches the caller
            // instead of being logged. It also goes through Db.CurrentDatabase, not the static
            // call DbSelect uses.
            List<string> complementList = Db.CurrentDatabase.ItemGroupComplementSelect(groupId);
            try
            {
                // Keeps each global item whose KeyId appears in the id list, so results follow the
                // global list's order and ids with no loaded item drop out. For example, ids
                // ["C","A"] against global items A, B, C give [A, C].
                lg = GlobalVars.GlobalListItemBE.Where(l => complementList.Contains(l.KeyId)).ToList();

            }
            catch (Exception ex)
            {
                // Any failure, including a null id list or global list, is logged and gives an
                // empty list, so this method never returns null.
                lg = new List<ItemBE>();
                Log.Write(ex);

            }
            return lg;
        }

        #endregion
    }
}
