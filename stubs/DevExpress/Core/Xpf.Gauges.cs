// DevExpress WPF stand-in: DevExpress.Xpf.Gauges (circular gauge, arc scales, needles, labels), plain WPF types with
// the members the back office's code and XAML use.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Gauges
{
    public class CircularGaugeControl : Control
    {
        public ObservableCollection<ArcScale> Scales { get; } = new ObservableCollection<ArcScale>();
    }

    public class ArcScale : FrameworkElement
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public int MajorIntervalCount { get; set; }
        public int MinorIntervalCount { get; set; }
        public ArcScaleLabelOptions LabelOptions { get; set; } = new ArcScaleLabelOptions();
        public ObservableCollection<ArcScaleNeedle> Needles { get; } = new ObservableCollection<ArcScaleNeedle>();
        public ObservableCollection<ArcScaleLayer> Layers { get; } = new ObservableCollection<ArcScaleLayer>();
        public ObservableCollection<ScaleCustomLabel> CustomLabels { get; } = new ObservableCollection<ScaleCustomLabel>();
    }

    public class ArcScaleLabelOptions : DependencyObject
    {
        public double Offset { get; set; }
    }

    public class ArcScaleNeedle : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty = Dp.Of<ArcScaleNeedle, double>(nameof(Value));
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public bool IsInteractive { get; set; }
    }

    public class ArcScaleLayer : FrameworkElement
    {
    }

    public class ScaleCustomLabel : ContentControl
    {
        public double Value { get; set; }
        public double Offset { get; set; }
    }
}
