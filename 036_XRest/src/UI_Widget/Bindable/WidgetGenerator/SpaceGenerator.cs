/*
 * Generator that produces an empty container used as filler space, which WidgetGenerator then
 * sizes from the settings.
 */
using Gtk;
using System;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class SpaceGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            BinContainer widget = new BinContainer();

            // The container is created before this check, but input that is not SpaceSettings
            // still throws.
            if (!(settings is SpaceSettings))
            {
                throw new ArgumentNullException(nameof(settings));
            }

            return widget;
        }
    }
}
