/*
 * Holds where a spacer is placed, given as a SpaceLocation value.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class SpaceSettings: BaseWidgetSettings
    {
        public SpaceLocation Location { get; set; }

        public SpaceSettings(SpaceLocation location)
        {
            Location = location;
        }
    }
    
}
