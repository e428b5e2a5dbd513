/*
 * Gives business access to the extra fields stored per item, keyed by the item's KeyId; every
 * method forwards to a static Db method. Deletion can be requested with a full record or with just
 * the key. Bulk reads come back either as an entity list or as a DataTable, and the DataTable can
 * be limited to given keys.
 */
namespace RalnoRa.Business
{
    using System.Collections.Generic;
    using System.Data;

    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public class ItemsExtraFieldsBO
    {
        /// <summary>
        /// Public shared instance, created on the first GetInstance call.
        /// </summary>
        public static ItemsExtraFieldsBO _instance;

        private ItemsExtraFieldsBE _itemsExtraField;

        public ItemsExtraFieldsBO()
        {
        }

        public ItemsExtraFieldsBO(ItemsExtraFieldsBE itemsExtraField)
        {
            this._itemsExtraField = itemsExtraField;
        }

        public static ItemsExtraFieldsBO GetInstance()
        {
            if (_instance == null)
                _instance = new ItemsExtraFieldsBO();

            return _instance;
        }

        public ItemsExtraFieldsBE ItemsExtraFields
        {
            get
            {
                return _itemsExtraField;
            }
            set
            {
                _itemsExtraField = value;
            }
        }

        public int DbInsert(ItemsExtraFieldsBE itemsExtraField)
        {
            return Db.ItemsExtraFieldsInsert(itemsExtraField);
        }

        public int DbUpdate(ItemsExtraFieldsBE itemsExtraField)
        {
            return Db.ItemsExtraFieldsUpdate(itemsExtraField);
        }

        public int DbDelete(ItemsExtraFieldsBE itemsExtraField)
        {
            return Db.ItemsExtraFieldsDelete(itemsExtraField);
        }

        /// <summary>
        /// Builds a throwaway record carrying only ItemKeyId so the record-based Db delete can be
        /// reused. Its other fields keep the entity's defaults.
        /// </summary>
        public int DbDelete(string itemKeyId)
        {
            ItemsExtraFieldsBE tempItemCountry = new ItemsExtraFieldsBE();

            tempItemCountry.ItemKeyId = itemKeyId;

            return Db.ItemsExtraFieldsDelete(tempItemCountry);
        }

        public ItemsExtraFieldsBE DbSelect(string itemKeyId)
        {
            return Db.ItemsExtraFieldsSelect(itemKeyId);
        }

        /// <summary>
        /// Returns Db's entity list as is, with no filtering here.
        /// </summary>
        public List<ItemsExtraFieldsBE> GetAllOfItem()
        {
            return Db.GetAllOfItem();
        }

        public DataTable GetAllItemsExtraFields()
        {
            return Db.GetAllItemsExtraFields();
        }

        /// <summary>
        /// The key array goes to Db unchanged, and Db builds the filtered table.
        /// </summary>
        public DataTable GetAllItemsExtraFields(string[] KeyIds)
        {
            return Db.GetAllItemsExtraFields(KeyIds);
        }
    }
}
