/*
 * Builds a frame titled with the translation of the settings' TranslationId, then styles its first
 * child, taken as a Label, with the non-bold Paragraph1 font; other settings types throw
 * ArgumentNullException.
 */
using XRest.UI_Widget.Bindable.WidgetSettings;
using System;
using Gtk;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Widget.Bindable.WidgetGenerator;

public class FrameGenerator : BaseWidgetGenerator
{
    public override Gtk.Widget Generate(BaseWidgetSettings settings)
    {
        if (settings is not FrameSettings frameSettings)
            throw new ArgumentNullException(nameof(settings));

        var frame = new Frame((Language.Translate(frameSettings.TranslationId)));

        SkinUtilsUI.Font.SetLabelFont(((frame.Children[0]) as Label)!, false, SkinUtilsUI.Font.FontSize.Paragraph1);

        return frame;
    }
}
