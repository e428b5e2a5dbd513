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
    /// The discount tiers of the points system (PointSystemSettings.ConfigDiscountList: so many
    /// points are worth so much), stored with the points settings and keyed by their points; after
    /// a change the program's settings (GlobalVars.LoadPointConfigs) are read again.
    /// </summary>
    public class PointsConfigDiscountPresenter : PresenterBase<PointsConfigDiscount>
    {
        private readonly ConfigProvider _provider = new ConfigProvider();

        private PointSystemSettings Load()
        {
            var settings = new PointSystemSettings();
            _provider.Get(settings);
            if (settings.ConfigDiscountList == null)
                settings.ConfigDiscountList = new List<PointsConfigDiscount>();
            return settings;
        }

        /// <summary>The tiers, fewest points first.</summary>
        public override List<PointsConfigDiscount> GetEntityList(bool LoadFullData = false)
        {
            return Load().ConfigDiscountList.OrderBy(x => x.Points).ToList();
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>The tier takes the place of the one with the same points.</summary>
        public override bool Save(PointsConfigDiscount value, bool isNew)
        {
            PointSystemSettings settings = Load();
            return Store(settings, settings.ConfigDiscountList.Where(x => x.Points != value.Points).Concat(new[] { value }));
        }

        public override bool Delete(PointsConfigDiscount value)
        {
            PointSystemSettings settings = Load();
            return Store(settings, settings.ConfigDiscountList.Where(x => x.Points != value.Points));
        }

        private bool Store(PointSystemSettings settings, IEnumerable<PointsConfigDiscount> tiers)
        {
            settings.ConfigDiscountList = tiers.OrderBy(x => x.Points).ToList();
            bool saved = _provider.Save(settings);
            GlobalVars.LoadPointConfigs();
            return saved;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((PointsConfigDiscount)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((PointsConfigDiscount)value);
        }
    }
}
