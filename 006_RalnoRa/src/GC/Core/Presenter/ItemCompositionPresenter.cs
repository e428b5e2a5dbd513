/*
 * Passes item composition records straight to ItemProvider for listing, saving and deleting, with
 * no caching or validation; the object overloads cast and forward to the typed ones.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    public class ItemCompositionPresenter : PresenterBase<Entities.ItemCompositionBE>
    {
        /// <summary>
        /// One provider per presenter instance, created with it and reused by every call.
        /// </summary>
        ItemProvider _provider = new ItemProvider();

        #region [public] {methods} Generic Functions

        public override List<Entities.ItemCompositionBE> GetEntityList(bool LoadFullData = false)
        {
            return _provider.SelectAllItemComposition();
        }

        #endregion [public] {methods} Generic Functions

        #region IPresenter<ItemCompositionBE> Members

        public override IList GetAll(bool LoadFullData = false)
        {
            // LoadFullData is forwarded, but GetEntityList does not use it.
            return GetEntityList(LoadFullData);
        }

        public override bool Save(Entities.ItemCompositionBE value, bool isNew)
        {
            return _provider.SaveItemComposition(value, isNew);
        }

        public override bool Delete(Entities.ItemCompositionBE value)
        {
            return _provider.DeleteItemComposition(value);
        }

        public override bool Save(object value, bool isNew)
        {
            // A value of another type makes the cast throw InvalidCastException.
            return Save((Entities.ItemCompositionBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((Entities.ItemCompositionBE)value);
        }

        #endregion
    }
}
