/*
 * Describes a separator line with an orientation. The parameterless constructor chooses
 * Horizontal, and UseAvailableSpace defaults to false.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class RuleSettings: BaseWidgetSettings
    {
        public ContentOrientation Orientation { get; set;}
        public override bool UseAvailableSpace { get; set; }

        /// <summary>A horizontal line.</summary>
        public RuleSettings() : this(ContentOrientation.Horizontal)
        {
        }

        public RuleSettings(ContentOrientation orientation)
        {
            Orientation = orientation;
        }
    }
}
