/*
 * Creates a label from literal text or, when TranslationId is set, from its translation. It then
 * applies markup, font, width and alignment from LabelSettings.
 */
using System;
using Gtk;
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator;

internal class LabelGenerator : BaseWidgetGenerator
{
    public override Widget Generate(BaseWidgetSettings settings)
    {
        if (settings is not LabelSettings labelSettings)
            throw new ArgumentNullException(nameof(settings));

        // TranslationId is nullable, and the cast to int is reached only after the null check.
        var label = new Label(labelSettings.TranslationId == null
            ? labelSettings.Text
            : Language.Translate((int)labelSettings.TranslationId))
        {
            UseMarkup = labelSettings.UseMarkup
        };

        SkinUtilsUI.Font.SetLabelFont(label, labelSettings.Bold, labelSettings.FontSize);
        PositioningHelper.SetWidth(BindingControl, labelSettings, label, label.WidthRequest);
        PositioningHelper.SetHorizontalAlignment(labelSettings, label, 0);
        PositioningHelper.SetVerticalAlignment(labelSettings, label);

        return label;
    }
}
