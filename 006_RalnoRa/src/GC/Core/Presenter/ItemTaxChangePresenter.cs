using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The items whose tax is changed at once (the tax change screen): read and written as the item
    /// screen does, the new prices stored through the item manager.
    /// </summary>
    public class ItemTaxChangePresenter : PresenterBase<ItemBE>
    {
        private readonly ItemPresenter _items = new ItemPresenter();

        public override List<ItemBE> GetEntityList(bool LoadFullData = false)
        {
            return _items.GetEntityList(LoadFullData);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(ItemBE value, bool isNew)
        {
            return _items.Save(value, isNew);
        }

        public override bool Delete(ItemBE value)
        {
            return false;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((ItemBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return false;
        }

        /// <summary>Writes the items with their new tax and prices, reporting progress to the worker.</summary>
        public void UpdateItems(List<ItemBE> items, BackgroundWorker worker)
        {
            _items.UpdateItemsPrices(items, worker);
        }
    }
}
