/*
 * Reads and writes item barcodes through one ItemBarcodeProvider created with the presenter. Saves
 * and deletes go through DataOperationsManager together with that provider. List reads go straight
 * to the provider. Get(key) looks in the global barcode dictionary and does not call the provider.
 */
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Presenter
{
    public class ItemBarcodePresenter : PresenterBase<ItemBarcodeBE>
    {
        private readonly ItemBarcodeProvider _provider;

        public ItemBarcodePresenter() : base()
        {
            _provider = new ItemBarcodeProvider();
        }

        public override List<ItemBarcodeBE> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override bool Save(ItemBarcodeBE value, bool isNew)
        {
            return DataOperationsManager.Save(_provider, value, isNew);
        }

        /// <summary>
        /// The cast throws InvalidCastException for anything that is not an ItemBarcodeBE, before
        /// any provider work happens.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return this.Save((ItemBarcodeBE)value, isNew);
        }

        public override bool Delete(ItemBarcodeBE value)
        {

            return DataOperationsManager.Delete(_provider, value);
        }

        public override bool Delete(object value)
        {
            return this.Delete((ItemBarcodeBE)value);
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        /// <summary>
        /// Unlike the parameterless overloads, this passes the item key to the provider, so only
        /// that item's barcodes come back.
        /// </summary>
        public List<ItemBarcodeBE> GetAll(string itemkeyId)
        {
            return _provider.GetAll(itemkeyId);
        }

        public ItemBarcodeBE Get(string ItemBarcodeKey)
        {
            // Starts as null so a key that is not in the global dictionary returns null.
            ItemBarcodeBE itemBarcodeBE = null;
            RalnoRa.Utils.GlobalVars.GlobalDictionaryItemBarcodes.TryGetValue(ItemBarcodeKey, out itemBarcodeBE);

            return itemBarcodeBE;
        }

        public bool DeleteByItemKeyId(string ItemKeyId)
        {
            return this._provider.DeleteByItemKeyId(ItemKeyId);
        }
    }
}
