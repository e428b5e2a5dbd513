/*
 * Generator that builds a Tab from tab settings, using the translated text for the settings'
 * translation id, plus the icon and content.
 */
using Gtk;
using System;
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class TabGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            // Input that is not TabSettings, including null, throws ArgumentNullException.
            if (!(settings is TabSettings tabSettings))
            {
                throw new ArgumentNullException(nameof(settings));
            }

            Widget widget = new Tab(Language.Translate(tabSettings.TranslationId), tabSettings.Icon, tabSettings.Content);

            return widget;
        }
    }
}
