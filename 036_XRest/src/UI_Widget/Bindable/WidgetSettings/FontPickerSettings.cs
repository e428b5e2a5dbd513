/*
 * Holds one member name for a font description. Without an argument, the constructor stores "Sans
 * 12".
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class FontPickerSettings : BaseWidgetSettings
    {
        public string BindFontDescriptionTo { get; set; }

        public FontPickerSettings(string bindFontDescriptionTo = "Sans 12")
        {
            BindFontDescriptionTo = bindFontDescriptionTo;
        }
    }
}
