/*
 * Names the data context member bound to a text box's text.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class TextBoxSettings : BaseWidgetSettings
    {
        public string BindTextTo { get; set; }

        public TextBoxSettings(string bindTextTo)
        {
            BindTextTo = bindTextTo;
        }
    }
}
