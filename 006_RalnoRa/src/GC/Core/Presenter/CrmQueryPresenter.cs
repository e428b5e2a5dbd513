using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The saved CRM filters (CrmQuery), kept in the shared GlobalVars.GlobalCrmQueryList: the
    /// database is written first and the list follows only when that succeeds.
    /// </summary>
    public class CrmQueryPresenter : PresenterBase<CrmQuery>
    {
        private readonly CrmQueryProvider _provider = new CrmQueryProvider();

        public override List<CrmQuery> GetEntityList(bool LoadFullData = false)
        {
            if (GlobalVars.GlobalCrmQueryList == null)
                GlobalVars.LoadCrmQueries();
            return GlobalVars.GlobalCrmQueryList;
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(CrmQuery value, bool isNew)
        {
            if (!_provider.Save(value, isNew))
                return false;
            List<CrmQuery> list = GetEntityList();
            int place = list.FindIndex(x => x.Id == value.Id);
            if (place < 0)
                list.Add(value);
            else
                list[place] = value;
            return true;
        }

        public override bool Delete(CrmQuery value)
        {
            if (!_provider.Delete(value))
                return false;
            GetEntityList().RemoveAll(x => x.Id == value.Id);
            return true;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((CrmQuery)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((CrmQuery)value);
        }

        public int GetNextFreeCRMQueryId()
        {
            return _provider.GetNextFreeId();
        }
    }
}
