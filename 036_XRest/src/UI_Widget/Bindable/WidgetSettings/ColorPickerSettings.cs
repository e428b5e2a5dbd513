/*
 * Names the data context member holding the colour as hex text. UseAvailableSpace defaults to
 * false.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class ColorPickerSettings : BaseWidgetSettings
    {
        public string BindHexColorTo { get; set; }
        public override bool UseAvailableSpace { get; set; }

        public ColorPickerSettings(string bindHexColorTo)
        {
            BindHexColorTo = bindHexColorTo;
        }
    }
}
