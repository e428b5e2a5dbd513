using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the item units (the units screen), kept in GlobalVars.GlobalListItemUnit.</summary>
    public class ItemUnitsPresenter : GlobalListPresenter<ItemUnitBE>
    {
        private readonly ItemUnitProvider _provider = new ItemUnitProvider();

        protected override List<ItemUnitBE> List => GlobalVars.GlobalListItemUnit;

        protected override bool Same(ItemUnitBE a, ItemUnitBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(ItemUnitBE value, bool isNew) => _provider.Save(value, isNew);

        protected override bool DeleteFromDatabase(ItemUnitBE value) => _provider.Delete(value);

        public int GetNextFreeItemUnitId() => _provider.GetNextFreeItemUnitId();
    }
}
