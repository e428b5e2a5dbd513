using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The RMAs (RMAProvider) and the return types and reasons they are filed under (simple tables
    /// ReturnTypes and ReturnReasons).
    /// </summary>
    public class RMAPresenter : PresenterBase<RMA>
    {
        private readonly RMAProvider _provider = new RMAProvider();
        private readonly SimpleObjectProvider<ReturnType> _returnTypeProvider = new SimpleObjectProvider<ReturnType>();
        private readonly SimpleObjectProvider<ReturnReason> _returnReasonProvider = new SimpleObjectProvider<ReturnReason>();

        public RMA Get(string rmaId)
        {
            return _provider.Get(rmaId);
        }

        public string GetNextFreeId()
        {
            return _provider.GetNextFreeId();
        }

        public List<ReturnType> GetAllReturnTypes()
        {
            return _returnTypeProvider.GetAll();
        }

        public List<ReturnReason> GetAllReturnReasons()
        {
            return _returnReasonProvider.GetAll();
        }

        public bool SaveReturnType(ReturnType returnType, bool isNew)
        {
            return _returnTypeProvider.Save(returnType, isNew);
        }

        public bool SaveReturnReason(ReturnReason returnReason, bool isNew)
        {
            return _returnReasonProvider.Save(returnReason, isNew);
        }

        public override List<RMA> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override bool Save(RMA value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(RMA value)
        {
            return _provider.Delete(value);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((RMA)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((RMA)value);
        }
    }
}
