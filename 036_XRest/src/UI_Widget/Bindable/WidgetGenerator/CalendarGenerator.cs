/*
 * Builds a date calendar bound two ways to the data context member named in BindValueTo.
 * BindWidgetProperty pushes the model value into the widget's Value. The ValueChanged handler
 * sends user picks back through PropagateUiChange.
 */
using System;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    class CalendarGenerator : BaseWidgetGenerator
    {
        public override Gtk.Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is CalendarSettings calendarSettings))
            {
                throw new ArgumentNullException("settings");
            }

            var dateCalendarBlock = new XDctrDateCalendarWT();

            BindingControl.BindWidgetProperty(dateCalendarBlock, "Value", calendarSettings.BindValueTo);

            // The lambda captures the settings object, so the member name it propagates to is the
            // one that applied when Generate ran.
            dateCalendarBlock.ValueChanged += (sender, date) => {
                BindingControl.PropagateUiChange(calendarSettings.BindValueTo, date);
            };
            WidgetHandlers.Register(dateCalendarBlock, "ValueChanged", BindingControl);
            return dateCalendarBlock;
        }
    }
}
