/*
 * Generator for tab controls that creates a NotebookXD coloured with the loaded skin's button
 * label background for the mouse-out state.
 */
using Gtk;
using System;
using RalnoRa.Utils;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class TabControlGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            // Only the settings type is checked; nothing else in TabControlSettings is read here.
            if (!(settings is TabControlSettings))
            {
                throw new ArgumentNullException(nameof(settings));
            }

            Widget widget = new NotebookXD()
            {
                BackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut
            };

            return widget;
        }
    }
}
