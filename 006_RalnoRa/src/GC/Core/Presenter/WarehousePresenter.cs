using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>Presenter of the warehouses (the warehouses screen), kept in GlobalVars.GlobalListWarehouses.</summary>
    public class WarehousePresenter : GlobalListPresenter<WarehouseBE>
    {
        private readonly WarehouseBO _warehouses = new WarehouseBO();

        protected override List<WarehouseBE> List => GlobalVars.GlobalListWarehouses;

        protected override bool Same(WarehouseBE a, WarehouseBE b) => a.Id == b.Id;

        protected override bool SaveToDatabase(WarehouseBE value, bool isNew) => (isNew ? _warehouses.DbInsert(value) : _warehouses.DbUpdate(value)) == 0;

        protected override bool DeleteFromDatabase(WarehouseBE value) => _warehouses.DbDelete(value) == 0;

        public WarehouseBE GetWarehouse(int id) => List.Find(x => x.Id == id);

        public int LastWarehouseIndex => LastIndex;

        public WarehouseBE GetWarehouseFromGlobalVars(int index) => At(index);

        public int GetWarehouseIndex(WarehouseBE warehouse) => IndexOf(warehouse);

        public int GetNextSugestedIdWarehouse() => _warehouses.GetNextSugestedId();
    }
}
