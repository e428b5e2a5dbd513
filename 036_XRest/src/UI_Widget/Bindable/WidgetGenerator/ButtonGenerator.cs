/*
 * Builds a labelled XDctrButtonWT from ButtonSettings and routes its Clicked event to the data
 * context member named in BindClickedTo. BindingControl must already be set through BoundTo.
 */
using System;
using Gtk;
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    class ButtonGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is ButtonSettings buttonBindDefinition))
            {
                throw new ArgumentNullException("settings");
            }

            // A translation id wins over custom text. Custom text is used only when it is
            // non-empty. With neither, the button gets only its type, which is the result of the
            // constructor defaults (null id and "").
            var button = buttonBindDefinition.TranslationId != null
                    ? new XDctrButtonWT(buttonBindDefinition.Type, Language.Translate(buttonBindDefinition.TranslationId.Value))
                    : !string.IsNullOrEmpty(buttonBindDefinition.CustomLabelText)
                        ? new XDctrButtonWT(buttonBindDefinition.Type, buttonBindDefinition.CustomLabelText)
                        : new XDctrButtonWT(buttonBindDefinition.Type);

            // Links the click to the named member before the handler is registered with
            // WidgetHandlers.
            BindingControl.BindWidgetEvent(button, "Clicked", buttonBindDefinition.BindClickedTo);
            WidgetHandlers.Register(button, "Clicked", BindingControl);
            return button;
        }
    }
}
