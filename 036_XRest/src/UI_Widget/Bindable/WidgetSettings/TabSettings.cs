/*
 * Describes one tab: its orientation and title translation id, set by the constructor, plus an
 * optional content box and icon that are null until assigned.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class TabSettings : BaseWidgetSettings
    {
        public Gtk.Box Content { get; set; }
        public ContentOrientation Orientation { get; set; }
        public Gdk.Pixbuf Icon { get; set; }
        public int TranslationId { get; set; }

        public TabSettings(ContentOrientation orientation, int translationId)
        {
            Orientation = orientation;
            TranslationId = translationId;
        }
    }
}
