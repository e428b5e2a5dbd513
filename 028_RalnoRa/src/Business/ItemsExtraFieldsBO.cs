/*
 * Business object for the extra fields attached to items, keyed by the item's KeyId. Every method
 * forwards to a static Db call. The CRUD methods pass an entity through. The string overload of
 * DbDelete builds an entity itself. The read methods return either a typed list or raw DataTables
 * for the caller to interpret.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class ItemsExtraFieldsBO
    {
        #region "Members"

        private ItemsExtraFieldsBE _itemsExtraField;
        /// <summary>
        /// Unlike the entity field, this shared instance is public. Outside code can read or
        /// replace it, and GetInstance will then return whatever was stored, creating a new
        /// instance only when it is null.
        /// </summary>
        public static ItemsExtraFieldsBO _instance;
        #endregion

        #region "Constructors"

        public ItemsExtraFieldsBO()
        {

        }

        public ItemsExtraFieldsBO(ItemsExtraFieldsBE itemsExtraField)
        {
            _itemsExtraField = itemsExtraField;
        }
        #endregion

        public static ItemsExtraFieldsBO GetInstance()
		{
			if (ItemsExtraFieldsBO._instance == null)
			{
				ItemsExtraFieldsBO._instance = new ItemsExtraFieldsBO();
			}
			return ItemsExtraFieldsBO._instance;
		}
        #region "Properties"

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
        /// Builds an entity with only ItemKeyId set, so delete-by-key can reuse the entity-based Db
        /// delete. Every other property the Db layer might read keeps its default value.
        /// </summary>
        public int DbDelete(string itemKeyId)
        {
            ItemsExtraFieldsBE itemsExtraField = new ItemsExtraFieldsBE();
            itemsExtraField.ItemKeyId = itemKeyId;
            return Db.ItemsExtraFieldsDelete(itemsExtraField);
        }

        public ItemsExtraFieldsBE DbSelect(string itemKeyId)
        {
            return Db.ItemsExtraFieldsSelect(itemKeyId);
        }
        /// <summary>
        /// Returns the Db layer's typed list, while the two GetAllItemsExtraFields overloads return
        /// untyped DataTables.
        /// </summary>
        public List<RalnoRa.Entities.ItemsExtraFieldsBE> GetAllOfItem()
        {
            return Db.GetAllOfItem();
        }

        public System.Data.DataTable GetAllItemsExtraFields()
        {
            return Db.GetAllItemsExtraFields();
        }

        /// <summary>
        /// Narrows the table to the given key ids. The array is passed on without a null or empty
        /// check here.
        /// </summary>
        public System.Data.DataTable GetAllItemsExtraFields(string[] KeyIds)
        {
            return Db.GetAllItemsExtraFields(KeyIds);
        }
        #endregion
    }
}
