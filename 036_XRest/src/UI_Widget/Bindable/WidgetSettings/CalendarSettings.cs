/*
 * Names the data context member that a calendar's date value is bound to two ways.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class CalendarSettings: BaseWidgetSettings
    {
        public string BindValueTo { get; set; }

        public CalendarSettings(string bindValueTo)
        {
            BindValueTo = bindValueTo;
        }
    }
}
