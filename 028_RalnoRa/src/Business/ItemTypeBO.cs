/*
 * Pass-through business object for item types. Insert, update, delete and select by id each
 * forward to the matching static Db call and return its result unchanged. GetInstance lazily
 * creates one shared instance, but the public constructors still allow separate ones. The ItemType
 * property only stores an entity, and no method here reads it.
 */
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class ItemTypeBO
    {
        #region "Members"

        private ItemTypeBE _itemType;
        private static ItemTypeBO _instance;

        #endregion

        #region "Constructors"

        public ItemTypeBO()
        {

        }

        public ItemTypeBO(ItemTypeBE itemType)
        {
            _itemType = itemType;
        }

		public static ItemTypeBO GetInstance()
		{
			if (ItemTypeBO._instance == null)
			{
				ItemTypeBO._instance = new ItemTypeBO();
			}
			return ItemTypeBO._instance;
		}

        #endregion
        #region "Properties"

        public ItemTypeBE ItemType
        {
            get
            {
                return _itemType;
            }
            set
            {
                _itemType = value;
            }
        }

        public int DbInsert(ItemTypeBE itemType)
        {
            return Db.ItemTypeInsert(itemType);
        }

        public int DbUpdate(ItemTypeBE itemType)
        {
            return Db.ItemTypeUpdate(itemType);
        }

        public int DbDelete(ItemTypeBE itemType)
        {
            return Db.ItemTypeDelete(itemType);
        }

        public ItemTypeBE DbSelect(int itemTypeId)
        {
            return Db.ItemTypeSelect(itemTypeId);
        }

        #endregion
    }
}
