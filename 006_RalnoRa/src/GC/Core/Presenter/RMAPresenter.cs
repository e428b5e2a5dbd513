using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The RMAs (RMAProvider) and the return types and reasons they are filed under (through their
    /// presenters).
    /// </summary>
    public class RMAPresenter : PresenterBase<RMA>
    {
        private readonly RMAProvider _provider = new RMAProvider();
        private readonly ReturnTypePresenter _returnTypePresenter = new ReturnTypePresenter();
        private readonly ReturnReasonPresenter _returnReasonPresenter = new ReturnReasonPresenter();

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
            return _returnTypePresenter.GetEntityList();
        }

        public List<ReturnReason> GetAllReturnReasons()
        {
            return _returnReasonPresenter.GetEntityList();
        }

        public bool SaveReturnType(ReturnType returnType, bool isNew)
        {
            return _returnTypePresenter.Save(returnType, isNew);
        }

        public bool SaveReturnReason(ReturnReason returnReason, bool isNew)
        {
            return _returnReasonPresenter.Save(returnReason, isNew);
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
