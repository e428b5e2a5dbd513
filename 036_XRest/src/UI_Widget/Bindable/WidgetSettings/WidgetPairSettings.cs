/*
 * Describes a paired widget layout, horizontal by default. WidgetAlignment and Padding keep their
 * zero defaults until set, and UseAvailableSpace defaults to false.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class WidgetPairSettings : BaseWidgetSettings
    {
        public ContentOrientation Orientation { get; set; }
        public WidgetAlignment WidgetAlignment { get; set; }
        public uint Padding { get; set; }
        public override bool UseAvailableSpace { get; set; }

        public WidgetPairSettings(ContentOrientation orientation = ContentOrientation.Horizontal)
        {
            Orientation = orientation;
        }
    }
}
