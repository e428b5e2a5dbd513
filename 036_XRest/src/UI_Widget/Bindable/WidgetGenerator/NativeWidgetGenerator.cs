/*
 * Generator that returns a GTK widget already carried in native settings instead of creating a new
 * one.
 */
using Gtk;
using System;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class NativeWidgetGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            // Null or any other settings type throws ArgumentNullException, and content that is
            // not a Widget throws a plain Exception.
            if (!(settings is NativeWidgetSettings genericSettings))
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (!(genericSettings.Content is Widget widget))
            {
                throw new Exception("Content is not a native GTK# widget");
            }

            return widget;
        }
    }
}
