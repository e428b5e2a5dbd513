using System;
using System.Collections.Generic;

using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    /// <summary>
    /// Business object that passes item composition CRUD, keyed by item and composition key, to the
    /// data layer.
    /// </summary>
    public class ItemCompositionBO
    {
        private static ItemCompositionBO _instance;
        private ItemCompositionBE _itemComposition;


        public ItemCompositionBO()
        {
        }


        public ItemCompositionBO(ItemCompositionBE itemComposition)
        {
            _itemComposition = itemComposition;
        }

        #region Singleton
        /// <summary>
        /// Returns an instance of this BO
        /// </summary>
        public static ItemCompositionBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ItemCompositionBO();
            }
            return _instance;
        }

        #endregion

        public ItemCompositionBE ItemComposition
        {
            get { return _itemComposition; }
            set { _itemComposition = value; }
        }

        #region Fucntions DB

        public int DbInsert(ItemCompositionBE itemComposition)
        {
            return Db.ItemCompositionInsert(itemComposition);
        }


        public int DbUpdate(ItemCompositionBE itemComposition)
        {
            return Db.ItemCompositionUpdate(itemComposition);
        }


        public int DbDelete(ItemCompositionBE itemComposition)
        {
            return Db.ItemCompositionDelete(itemComposition);
        }


        /// <summary>
        /// Selects a Composition Item in database
        /// </summary>
        /// <param name="itemComposition"> The composition Key Item to be selected</param>
        public ItemCompositionBE DbSelect(ItemCompositionBE itemComposition)
        {
            return Db.ItemCompositionSelect(itemComposition.ItemKeyId, itemComposition.CompositionKeyId);
        }

        /// <summary>
        /// Method that returns all composition itens of an item
        /// </summary>
        /// <param name="itemKeyId">The Key id of the item to select all compostion itens</param>
        /// <returns>List of all the Composition Items of an item, null if it doesnt have any</returns>

        public List<ItemCompositionBE> DbSelectAll(String itemKeyId)
        {
            return Db.ItemCompositionSelectAll(itemKeyId);
        }


        public List<ItemCompositionBE> DbSelectAll()
        {
            return Db.ItemCompositionSelectAll();
        }

        /// <summary>
        /// Deletes all Composition Items of an Item in database
        /// </summary>
        /// <param name="itemKeyId"> Key id of the item</param>
        public int DeleteAll(String itemKeyId)
        {
            return Db.DeleteAll(itemKeyId);
        }

        #endregion

    }
}
