using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Scales;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The generic scales screen of the company settings (as the POS's ConfigGenericScalesUI): the
    /// scales configured, in the order the program asks them; a scale is added with one of the
    /// drivers available, edited or removed (each through GenericScaleManager's own dialogs), moved
    /// up or down; SaveScaleOrder stores the order (GenericScalesOrderConfig) and hands it to the manager.
    /// </summary>
    public class ConfigGenericScalesViewModel : BindableBase
    {
        private readonly GenericScaleManager _manager = new GenericScaleManager();
        private ScaleDriverConfig _selectedScale;

        public ConfigGenericScalesViewModel()
        {
            RefreshScales();
        }

        public ObservableCollection<ScaleDriverConfig> Scales { get; } = new ObservableCollection<ScaleDriverConfig>();

        public ScaleDriverConfig SelectedScale
        {
            get { return _selectedScale; }
            set { SetProperty(ref _selectedScale, value, "SelectedScale"); }
        }

        /// <summary>The names of the scale drivers a scale can be added with.</summary>
        public List<string> DriverNames => (GenericScaleManager.AvailableDrivers ?? Enumerable.Empty<System.Lazy<IScaleDriver, Dictionary<string, object>>>())
            .Select(x => x.Metadata["DriverName"].ToString()).ToList();

        /// <summary>The scales again, as the manager has them (the moves not stored are dropped).</summary>
        public void RefreshScales()
        {
            Scales.Clear();
            foreach (ScaleDriverConfig scale in GenericScaleManager.Scales)
                Scales.Add(scale);
        }

        /// <summary>Adds a scale with the driver of that name (its configuration dialog asks its settings).</summary>
        public void NewScale(string driverName)
        {
            var driver = GenericScaleManager.AvailableDrivers?.FirstOrDefault(x => x.Metadata["DriverName"].ToString() == driverName);
            if (driver != null && _manager.ShowNewConfiguration(driver).Success)
                RefreshScales();
        }

        public void EditScale()
        {
            if (_selectedScale != null && _manager.ShowScaleDriver(_selectedScale).Success)
                RefreshScales();
        }

        public void DeleteScale()
        {
            if (_selectedScale == null)
                return;
            _manager.DeleteScale(_selectedScale);
            RefreshScales();
        }

        public void MoveUp()
        {
            int index = Scales.IndexOf(_selectedScale);
            if (index > 0)
                Scales.Move(index, index - 1);
        }

        public void MoveDown()
        {
            int index = Scales.IndexOf(_selectedScale);
            if (index >= 0 && index < Scales.Count - 1)
                Scales.Move(index, index + 1);
        }

        /// <summary>Stores the order shown and hands it to the manager.</summary>
        public void SaveScaleOrder()
        {
            var order = new GenericScalesOrderConfig { Scales = Scales.ToList() };
            new ConfigProvider().Save(order);
            _manager.SetScales(order.Scales);
        }
    }
}
