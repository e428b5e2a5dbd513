/*
 * Manages complement links between item groups and items. Insert, delete and select forward to Db.
 * GetAllComplements turns a group's list of complement keys into full ItemBE objects taken from
 * the in-memory GlobalVars.GlobalListItemBE. The class has no GetInstance, so callers create their
 * own instances.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public class ItemGroupComplementBO
    {
        private ItemGroupComplementBE _itemGroupComplement;

        public ItemGroupComplementBO()
        {
        }

        public ItemGroupComplementBO(ItemGroupComplementBE itemGroupComplement)
        {
            this._itemGroupComplement = itemGroupComplement;
        }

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

        public List<string> DbSelect(int itemGroupComplementGroupId)
        {
            return Db.ItemGroupComplementSelect(itemGroupComplementGroupId);
        }

        /// <summary>
        /// A null item yields an empty list; otherwise the lookup uses the item's GroupId.
        /// </summary>
        public List<ItemBE> GetAllComplements(ItemBE item)
        {
            if (item == null)
                return new List<ItemBE>();
            else
                return this.GetAllComplements(item.GroupId);
        }

        public List<ItemBE> GetAllComplements(int groupId)
        {
            List<ItemBE> res = new List<ItemBE>();

            // The key query runs outside the try, so its exceptions reach the caller instead of
            // being logged here.
            List<string> complementList = Db.CurrentDatabase.ItemGroupComplementSelect(groupId);

            try
            {
                // Keeps each global item whose KeyId appears in the group's key list, in the order
                // of the global list. Keys with no loaded item are dropped. An exception during
                // filtering is logged and gives an empty list.
                res = GlobalVars.GlobalListItemBE.Where(
                    l => complementList.Contains(l.KeyId))
                                                 .ToList();
            }
            catch (Exception ex)
            {
                res = new List<ItemBE>();
                Log.Write(ex);
            }

            List<ItemBE> returnItems = res;

            return returnItems;
        }
    }
}
