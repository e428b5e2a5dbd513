/*
 * Adds optional horizontal and vertical alignment to a widget's settings. Null leaves the
 * alignment unset.
 */
using XRest.UI_Widget.Bindable.Types;

namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public abstract class AlignableWidgetSettings : BaseWidgetSettings
    {
        public HorizontalAlignment? HorizontalAlignment { get; set; }
        public VerticalAlignment? VerticalAlignment { get; set; }
    }
}
