using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The CRM states (CRM_State), kept in the shared GlobalVars.GlobalCrmStateList: the database
    /// is written first and the list follows only when that succeeds.
    /// </summary>
    public class CrmStatePresenter : PresenterBase<CrmState>
    {
        private readonly CrmUtilitiesProvider _provider = new CrmUtilitiesProvider();

        public override List<CrmState> GetEntityList(bool LoadFullData = false)
        {
            if (GlobalVars.GlobalCrmStateList == null)
                GlobalVars.LoadCrmStates();
            return GlobalVars.GlobalCrmStateList;
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(CrmState value, bool isNew)
        {
            if (!_provider.SaveState(value, isNew))
                return false;
            List<CrmState> list = GetEntityList();
            int place = list.FindIndex(x => x.Id == value.Id);
            if (place < 0)
            {
                list.Add(value);
                DataOperationsManager.OnCreate(value);
            }
            else
            {
                list[place] = value;
                DataOperationsManager.OnUpdate(value);
            }
            return true;
        }

        public override bool Delete(CrmState value)
        {
            if (!_provider.DeleteState(value))
                return false;
            GetEntityList().RemoveAll(x => x.Id == value.Id);
            DataOperationsManager.OnDelete(value);
            return true;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((CrmState)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((CrmState)value);
        }

        public int GetNextFreeId()
        {
            return _provider.GetNextStateFreeId();
        }
    }
}
