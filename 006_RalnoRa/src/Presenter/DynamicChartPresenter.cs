using System.Collections;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.Presenter
{
    /// <summary>
    /// The dynamic charts (table DynamicReport, of type DynamicChart) the current user may see,
    /// read, stored and deleted.
    /// </summary>
    public class DynamicChartPresenter : PresenterBase<DynamicChartData>
    {
        private readonly DynamicReportProvider<DynamicChartData> _provider = new DynamicReportProvider<DynamicChartData>();

        public override List<DynamicChartData> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll((int)GCReportType.DynamicChart, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId);
        }

        public DynamicChartData Get(string guid)
        {
            return _provider.Get(guid);
        }

        public override bool Save(DynamicChartData value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(DynamicChartData value)
        {
            return _provider.Delete(value);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((DynamicChartData)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((DynamicChartData)value);
        }
    }
}
