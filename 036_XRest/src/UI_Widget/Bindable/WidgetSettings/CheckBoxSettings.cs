/*
 * Holds the member bound to the check state and the translation id used for the label text.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class CheckBoxSettings: AlignableWidgetSettings
    {
        public string BindActiveTo { get; set; }
        public int TranslationId { get; set; }

        public CheckBoxSettings(string bindActiveTo, int translationId)
        {
            BindActiveTo = bindActiveTo;
            TranslationId = translationId;
        }
    }
}
