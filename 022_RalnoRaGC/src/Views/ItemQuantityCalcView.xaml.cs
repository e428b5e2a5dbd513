using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Asks a sales line's quantity from its item's weights (an item whose quantity is worked out by kerb weight or by
    /// a fixed weight per volume), as the document's line calculator does: OK answers the request (Handled, the total
    /// quantity and the volume count), Cancel leaves it unanswered.
    /// </summary>
    public partial class ItemQuantityCalcView : DXWindow, INotifyPropertyChanged
    {
        private readonly ItemTotalQuantityEventArgs _e;
        private readonly ItemQuantityCalcMode _quantityCalcMode;
        private decimal _totalWeight;
        private decimal _kerbWeight;
        private decimal _fixedWeight;
        private decimal _volumeCount;

        public ItemQuantityCalcView(ItemTotalQuantityEventArgs e)
        {
            _e = e;
            DocumentDetail detail = e.Detail;
            _quantityCalcMode = detail.Item.QuantityCalcMode;
            _kerbWeight = detail.Item.KerbWeight;
            _fixedWeight = detail.Item.FixedWeight;
            _volumeCount = detail.VolumeCount;
            _totalWeight = detail.Quantity;

            // An edited quantity works the gross weight back from it; otherwise the quantity comes from the weights.
            if (_e.ChangedField == ItemTotalQuantityEventArgs.ChangedFields.QuantityField && _quantityCalcMode == ItemQuantityCalcMode.KerbWeight)
            {
                _e.TotalQuantity = detail.Quantity;
                _totalWeight = _e.TotalQuantity + _kerbWeight * _volumeCount + _fixedWeight;
                _e.VolumeCount = _volumeCount;
            }
            else
            {
                CalcTotalQuantity();
            }

            InitializeComponent();
            Title = detail.Item.Description;
            // The gross weight and the kerb weight only count in kerb weight mode.
            if (_quantityCalcMode != ItemQuantityCalcMode.KerbWeight)
            {
                uiTotalWeight.Visibility = uiTotalWeightLabel.Visibility = uiKerbWeight.Visibility = uiKerbWeightLabel.Visibility = Visibility.Collapsed;
            }
            DataContext = this;
        }

        public decimal TotalWeight { get { return _totalWeight; } set { _totalWeight = value; CalcTotalQuantity(); } }

        public decimal KerbWeight { get { return _kerbWeight; } set { _kerbWeight = value; CalcTotalQuantity(); } }

        public decimal FixedWeight { get { return _fixedWeight; } set { _fixedWeight = value; CalcTotalQuantity(); } }

        public decimal VolumeCount { get { return _volumeCount; } set { _volumeCount = value; CalcTotalQuantity(); } }

        public decimal TotalQuantity { get { return _e.TotalQuantity; } }

        private void CalcTotalQuantity()
        {
            if (_quantityCalcMode == ItemQuantityCalcMode.KerbWeight)
            {
                _e.TotalQuantity = _totalWeight - _kerbWeight * _volumeCount - _fixedWeight;
            }
            else if (_quantityCalcMode == ItemQuantityCalcMode.FixedWeightByVolume)
            {
                _e.TotalQuantity = _fixedWeight * _volumeCount;
            }
            _e.VolumeCount = _volumeCount;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TotalQuantity)));
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // A quantity that is not positive is refused, as in the line's calculator.
            if (TotalQuantity <= 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(36837));
                return;
            }
            _e.Handled = true;
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            _e.Handled = false;
            DialogResult = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
