/*
 * Describes a label by translation id or by literal text; each constructor sets only one of the
 * two, leaving the other null. The font size defaults to Paragraph1, while bold, markup and
 * UseAvailableSpace default to false.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class LabelSettings : AlignableWidgetSettings
    {
        public override bool UseAvailableSpace { get; set; }
        public int? TranslationId { get; set; }
        public string Text { get; set; }

        public SkinUtilsUI.Font.FontSize FontSize { get; set; } = SkinUtilsUI.Font.FontSize.Paragraph1;

        /// <param name="translationId">Id of translation</param>
        public LabelSettings(int translationId)
        {
            TranslationId = translationId;
        }

        /// <param name="text">Replaced text</param>
        public LabelSettings(string text)
        {
            Text = text;
        }
        public bool Bold { get; set; }
        public bool UseMarkup { get; set; } = false;
    }
}
