/*
 * Tab control settings; UseAvailableSpace is overridden to default to false.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class TabControlSettings : BaseWidgetSettings
    {
        public override bool UseAvailableSpace { get; set; }
    }
}
