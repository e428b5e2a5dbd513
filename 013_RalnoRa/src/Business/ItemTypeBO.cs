/*
 * Forwards insert, update, delete and select of item types to static Db methods. GetInstance
 * returns a lazily created shared instance, and an ItemType record can be attached to an instance.
 */
namespace RalnoRa.Business
{
    using RalnoRa.Data;
    using RalnoRa.Entities;

    public class ItemTypeBO
    {
        private ItemTypeBE _itemType;
        /// <summary>
        /// Shared instance, created on the first GetInstance call.
        /// </summary>
        private static ItemTypeBO _instance;

        public static ItemTypeBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ItemTypeBO();
            }
            return _instance;
        }

        public ItemTypeBO()
        {
        }

        public ItemTypeBO(ItemTypeBE itemType)
        {
            this._itemType = itemType;
        }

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

        /// <summary>
        /// Each call passes its own argument to Db, does no validation here, and returns Db's
        /// result unchanged.
        /// </summary>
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
    }
}
