// DevExpress WPF stand-in: DevExpress.Xpf.Editors.Settings (the editor settings of grid columns and bar items, and the
// style settings of list editors), plain WPF elements with the members the back office's code and XAML use.
using System.Globalization;
using System.Windows;

namespace DevExpress.Xpf.Editors.Settings
{
    public class BaseEditSettings : FrameworkContentElement
    {
        public static readonly DependencyProperty DisplayFormatProperty = Dp.Of<BaseEditSettings, string>(nameof(DisplayFormat));
        public string DisplayFormat { get => (string)GetValue(DisplayFormatProperty); set => SetValue(DisplayFormatProperty, value); }
        public EditSettingsHorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
        public bool AllowNullInput { get; set; }
        /// <summary>The text shown for an empty value.</summary>
        public string NullText { get; set; }
        public System.Windows.Data.IValueConverter DisplayTextConverter { get; set; }

        /// <summary>An editor of the kind these settings describe.</summary>
        public IBaseEdit CreateEditor(EditorOptimizationMode optimizationMode) => new TextEdit();
    }

    public class TextEditSettings : BaseEditSettings
    {
        public string Mask { get; set; }
        public MaskType MaskType { get; set; }
        public bool MaskUseAsDisplayFormat { get; set; }
        public CultureInfo MaskCulture { get; set; }
    }

    public class ButtonEditSettings : TextEditSettings
    {
        public ButtonInfoCollection Buttons { get; } = new ButtonInfoCollection();
        public bool IsTextEditable { get; set; }
        public bool AllowDefaultButton { get; set; }
        public bool AcceptsReturn { get; set; }
        public int MaxLength { get; set; }
        public event RoutedEventHandler DefaultButtonClick;
    }

    public class PopupBaseEditSettings : ButtonEditSettings
    {
    }

    public class LookUpEditSettingsBase : PopupBaseEditSettings
    {
        public static readonly DependencyProperty ItemsSourceProperty = Dp.Of<LookUpEditSettingsBase, object>(nameof(ItemsSource));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
    }

    public class ComboBoxEditSettings : LookUpEditSettingsBase
    {
    }

    public class FontEditSettings : ComboBoxEditSettings
    {
    }

    public class CheckEditSettings : BaseEditSettings
    {
    }

    public class SpinEditSettings : ButtonEditSettings
    {
    }

    public class DateEditSettings : PopupBaseEditSettings
    {
    }

    public class CalcEditSettings : PopupBaseEditSettings
    {
    }

    public class ImageEditSettings : BaseEditSettings
    {
        public System.Windows.Media.Stretch Stretch { get; set; }
    }

    public class ProgressBarEditSettings : BaseEditSettings
    {
    }

    public class TrackBarEditSettings : BaseEditSettings
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double SmallStep { get; set; }
        public double LargeStep { get; set; }
    }

    public enum EditSettingsHorizontalAlignment { Default, Left, Right, Center, Stretch }
}

namespace DevExpress.Xpf.Editors
{
    public class BaseEditStyleSettings : FrameworkContentElement
    {
    }

    public class CheckedComboBoxStyleSettings : BaseEditStyleSettings
    {
    }

    public class CheckedListBoxEditStyleSettings : BaseEditStyleSettings
    {
    }

    public class RadioListBoxEditStyleSettings : BaseEditStyleSettings
    {
    }

    public class DateEditCalendarStyleSettings : BaseEditStyleSettings
    {
    }
}
