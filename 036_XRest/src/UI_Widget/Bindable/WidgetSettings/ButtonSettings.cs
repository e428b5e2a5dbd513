/*
 * Describes a button by its type, the data context member its click is bound to, and its label
 * source. With the default null id and "" text, ButtonGenerator creates a button from its type
 * alone. The overridden UseAvailableSpace defaults to false.
 */
using System;
using RalnoRa.Utils;

namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class ButtonSettings : BaseWidgetSettings
    {
        public ButtonType Type { get; set; }
        public string BindClickedTo { get; set; }
        public int? TranslationId { get; set; }
        public override bool UseAvailableSpace { get; set; }
        public string CustomLabelText { get; set; }

        public ButtonSettings(ButtonType type, string bindClickedTo, int? translationId = null, string customLabelText = "")
        {
            Type = type;
            BindClickedTo = bindClickedTo;
            TranslationId = translationId;
            CustomLabelText = customLabelText;
        }
    }
}
