using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The points discount tiers of the points system (PointSystemSettings.ConfigDiscountList): a
    /// number of points and the discount it is worth. A tier is keyed by its points: saving the
    /// points of a stored tier changes its value. The tiers stay sorted by points and their values
    /// must rise with the points, as the POS tier screen (PointsConfigDiscountUI) requires.
    /// </summary>
    public class PointsConfigDiscountViewModel : BindableBase
    {
        private readonly ConfigProvider _configProvider = new ConfigProvider();
        private readonly PointSystemSettings _settings = new PointSystemSettings();
        private PointsConfigDiscount _selectedRowConfigDiscount;
        private decimal _points;
        private decimal _value;

        public PointsConfigDiscountViewModel()
        {
            Load();
        }

        public List<PointsConfigDiscount> ConfigDiscountList
        {
            get { return _settings.ConfigDiscountList; }
        }

        public PointsConfigDiscount SelectedRowConfigDiscount
        {
            get { return _selectedRowConfigDiscount; }
            set { _selectedRowConfigDiscount = value; RaisePropertyChanged("SelectedRowConfigDiscount"); }
        }

        public decimal Points
        {
            get { return _points; }
            set { _points = value; RaisePropertyChanged("Points"); }
        }

        public decimal Value
        {
            get { return _value; }
            set { _value = value; RaisePropertyChanged("Value"); }
        }

        public bool SaveConfigDiscount()
        {
            if (_points <= 0 || _value <= 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Constant.ApplicationName, Language.Translate(44252));
                return false;
            }
            List<PointsConfigDiscount> tiers = ConfigDiscountList.Where(x => x.Points != _points).ToList();
            tiers.Add(new PointsConfigDiscount() { Points = _points, Value = _value });
            tiers = tiers.OrderBy(x => x.Points).ToList();
            int index = tiers.FindIndex(x => x.Points == _points);
            if ((index > 0 && tiers[index - 1].Value >= _value) || (index < tiers.Count - 1 && tiers[index + 1].Value <= _value))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Constant.ApplicationName, Language.Translate(44253));
                return false;
            }
            _settings.ConfigDiscountList = tiers;
            Save();
            Points = 0;
            Value = 0;
            return true;
        }

        public void Delete()
        {
            if (_selectedRowConfigDiscount == null)
                return;
            _settings.ConfigDiscountList.Remove(_selectedRowConfigDiscount);
            Save();
        }

        private void Save()
        {
            _configProvider.Save(_settings);
            Load();
        }

        private void Load()
        {
            _configProvider.Get(_settings);
            if (_settings.ConfigDiscountList == null)
                _settings.ConfigDiscountList = new List<PointsConfigDiscount>();
            RaisePropertyChanged("ConfigDiscountList");
            SelectedRowConfigDiscount = null;
        }
    }
}
