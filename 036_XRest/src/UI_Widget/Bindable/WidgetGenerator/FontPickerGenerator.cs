/*
 * Creates a font button whose FontName is bound to the model property named by
 * BindFontDescriptionTo, and sends the chosen name back to that property when the user sets a
 * font; other settings types raise ArgumentException.
 */
using System;
using Gtk;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class FontPickerGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is FontPickerSettings fontSettings))
                throw new ArgumentException(nameof(settings));

            var fontButton = new FontButton();

            BindingControl.BindWidgetProperty(fontButton, "FontName", fontSettings.BindFontDescriptionTo);

            fontButton.FontSet += (sender, args) =>
            {
                BindingControl.PropagateUiChange(fontSettings.BindFontDescriptionTo, fontButton.FontName);
            };

            WidgetHandlers.Register(fontButton, "FontSet", BindingControl);

            return fontButton;
        }
    }
}
