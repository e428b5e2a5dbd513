/*
 * Wraps the item-composition Db calls. Each method forwards its arguments to one Db method and
 * returns that result unchanged, so return codes, nulls and exceptions all come from the data
 * layer. GetInstance builds one shared instance on its first call. The ItemComposition property
 * can be set through the one-argument constructor or its setter, but no method here reads it.
 */
using System.Collections.Generic;

using RalnoRa.Entities;
using RalnoRa.Interfaces;
using RalnoRa.Utils;
using RalnoRa.Data;


namespace RalnoRa.Business
{        
    public class ItemCompositionBO
    {
        // Singleton
        private static ItemCompositionBO _instance;
        private ItemCompositionBE _itemComposition;

        public static ItemCompositionBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ItemCompositionBO();
            }
            return _instance;
        }

        public ItemCompositionBE ItemComposition
        {
            get { return _itemComposition; }
            set { _itemComposition = value; }
        }

       
        // Construtor
        public ItemCompositionBO()
        {
        }

        public ItemCompositionBO(ItemCompositionBE itemComposition)
        {
            _itemComposition = itemComposition;
        }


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

        public ItemCompositionBE DbSelect(ItemCompositionBE itemComposition)
        {
            // Only the two keys of the argument are used, and the lookup needs both ItemKeyId and
            // CompositionKeyId to match.
            return Db.ItemCompositionSelect(itemComposition.ItemKeyId, itemComposition.CompositionKeyId);
        }

        /// <summary>
        /// This overload restricts the selection to one item key. The overload without arguments
        /// takes every row.
        /// </summary>
        public List<ItemCompositionBE> DbSelectAll(string itemKeyId)
        {
            return Db.ItemCompositionSelectAll(itemKeyId);
        }

        public List<ItemCompositionBE> DbSelectAll()
        {
            return Db.ItemCompositionSelectAll();
        }

        public int DeleteAll(string itemKeyId)
        {
            return Db.DeleteAll(itemKeyId);
        }
    }
}
