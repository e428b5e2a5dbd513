/*
 * Generator that turns rule settings into a GTK separator line.
 */
using Gtk;
using System;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class RuleGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            // Any settings that are not RuleSettings, including null, throw ArgumentNullException.
            if (!(settings is RuleSettings spaceSettings))
            {
                throw new ArgumentNullException(nameof(settings));
            }

            Widget widget;

            // Horizontal gives an HSeparator, and every other orientation gives a VSeparator.
            if (spaceSettings.Orientation == ContentOrientation.Horizontal)
            {
                widget = new HSeparator();
            }
            else
            {
                widget = new VSeparator();
            }

            return widget;
        }
    }
}
