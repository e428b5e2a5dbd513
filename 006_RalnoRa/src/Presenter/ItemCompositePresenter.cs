/*
 * Builds item lists by filtering the cached global item list, without going to a provider. It
 * leaves out eco-tax items and discontinued items. When the presenter was built with true, it also
 * leaves out items that do not have stock control.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.Presenter
{
    public class ItemCompositePresenter : ItemPresenter
    {
        private bool _onlyStockControllingItems;

        public ItemCompositePresenter(bool onlyStockControllingItems) : base(true)
        {
            this._onlyStockControllingItems = onlyStockControllingItems;
        }

        public override List<RalnoRa.Entities.ItemBE> GetEntityList(bool LoadFullData = false)
        {
            // The stock-control filter adds to the two common conditions and does not replace
            // them.
            if(this._onlyStockControllingItems)
                return GlobalVars.GlobalListItemBE.FindAll(x => (x.ItemType != (int)ItemType.EcoTax) && x.Discontinued == false && x.StockControl == true);

            return GlobalVars.GlobalListItemBE.FindAll(x => (x.ItemType != (int)ItemType.EcoTax) && x.Discontinued == false); 
        }
    }
}
