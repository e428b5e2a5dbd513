/*
 * Wraps a caller-supplied content object held as an untyped object.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class NativeWidgetSettings: BaseWidgetSettings
    {
        public object Content { get; set; }

        public NativeWidgetSettings(object content)
        {
            Content = content;
        }
    }
}
