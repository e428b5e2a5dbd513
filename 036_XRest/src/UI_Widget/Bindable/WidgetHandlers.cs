/*
 * Remembers which widget events were wired for each binding control, so one call can clear those
 * handlers and dispose those widgets together.
 */
using Gtk;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
namespace XRest.UI_Widget.Bindable
{
    public static class WidgetHandlers
    {
        private static readonly List<(Widget widget, string eventName, IBindingControl binding)> RegisteredHandlers = new();
        public static void Register(Widget widget, string eventName, IBindingControl bindingControl)
        {
            RegisteredHandlers.Add((widget, eventName, bindingControl));
        }
        public static void RemoveAllHandlers(IBindingControl bindingControl)
        {
            // For every record owned by this control, the named event's handlers are cleared and
            // the widget disposed.
            foreach ((Widget widget, string eventName, _) in RegisteredHandlers.Where(x => x.binding == bindingControl))
            {
                widget.ClearEventHandlers(eventName);
                widget.Dispose();
            }
            // The records are dropped only after the loop, so the Where enumeration isn't changed
            // while running.
            RegisteredHandlers.RemoveAll(x => x.binding == bindingControl);
        }
    }
}
