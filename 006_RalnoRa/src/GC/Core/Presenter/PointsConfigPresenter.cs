using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The points plans of the points system (PointSystemSettings.ConfigList, stored as one
    /// configuration), in their order of priority; after a change the program's settings
    /// (GlobalVars.LoadPointConfigs) are read again.
    /// </summary>
    public class PointsConfigPresenter : PresenterBase<PointsConfig>
    {
        private readonly ConfigProvider _provider = new ConfigProvider();

        private PointSystemSettings Load()
        {
            var settings = new PointSystemSettings();
            _provider.Get(settings);
            if (settings.ConfigList == null)
                settings.ConfigList = new List<PointsConfig>();
            return settings;
        }

        public override List<PointsConfig> GetEntityList(bool LoadFullData = false)
        {
            return Load().ConfigList.OrderBy(x => x.Order).ToList();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>
        /// The plan takes the place of its Order among the other plans (the last without one) and
        /// all are numbered again from 1, as the POS's plan window does: with A 1, B 2, C 3, a plan
        /// X saved with 2 gives A 1, X 2, B 3, C 4.
        /// </summary>
        public override bool Save(PointsConfig value, bool isNew)
        {
            PointSystemSettings settings = Load();
            List<PointsConfig> plans = settings.ConfigList.Where(x => x.Id != value.Id).OrderBy(x => x.Order).ToList();
            plans.Insert(value.Order <= 0 ? plans.Count : System.Math.Min(value.Order - 1, plans.Count), value);
            return Store(settings, plans);
        }

        public override bool Delete(PointsConfig value)
        {
            PointSystemSettings settings = Load();
            return Store(settings, settings.ConfigList.Where(x => x.Id != value.Id).OrderBy(x => x.Order).ToList());
        }

        private bool Store(PointSystemSettings settings, List<PointsConfig> plans)
        {
            for (int i = 0; i < plans.Count; i++)
                plans[i].Order = i + 1;
            settings.ConfigList = plans;
            bool saved = _provider.Save(settings);
            GlobalVars.LoadPointConfigs();
            return saved;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((PointsConfig)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((PointsConfig)value);
        }
    }
}
