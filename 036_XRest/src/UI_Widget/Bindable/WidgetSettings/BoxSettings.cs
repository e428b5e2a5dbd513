/*
 * Holds a box's orientation and spacing, which defaults to 5. The override gives UseAvailableSpace
 * its own false default.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class BoxSettings : BaseWidgetSettings
    {
        public ContentOrientation Orientation { get; set; }
        public int Spacing { get; set; }
        public bool Homogeneous { get; set; }
        public override bool UseAvailableSpace { get; set; }

        public BoxSettings(ContentOrientation orientation)
        {
            Orientation = orientation;
            Spacing = 5;
        }
    }
}
