/*
 * Holds a frame's orientation and title translation id. The overridden UseAvailableSpace defaults
 * to false.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class FrameSettings : BaseWidgetSettings
    {
        public int TranslationId { get; set; }
        public ContentOrientation Orientation { get; set; }
        public override bool UseAvailableSpace { get; set; }

        public FrameSettings(ContentOrientation orientation, int translationId)
        {
            TranslationId = translationId;
            Orientation = orientation;
        }
    }
}
