/*
 * Builds a translated, styled CheckButton whose Active state is bound two ways to BindActiveTo.
 * The label gets the Paragraph1 font and the alignment from the settings. The Toggled handler
 * returns the new state through PropagateUiChange.
 */
using System;
using Gtk;
using static XRest.SkinUtilsUI;
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    class CheckBoxGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is CheckBoxSettings checkSettings))
            {
                throw new System.ArgumentNullException("settings");
            }

            var check = new CheckButton(Language.Translate(checkSettings.TranslationId));

            // The text label is taken as the button's first child. The font is applied only when
            // that child really is a Label.
            var checkLabel = check.Children[0] as Label;
            if(checkLabel != null)
            {
                Font.SetLabelFont(checkLabel,false,Font.FontSize.Paragraph1);
            }

            BindingControl.BindWidgetProperty(check, "Active", checkSettings.BindActiveTo);
            
            // The settings supply the optional alignments. The label, not the button, receives
            // them.
            PositioningHelper.SetHorizontalAlignment(checkSettings, checkLabel, 0f);
            PositioningHelper.SetVerticalAlignment(checkSettings, checkLabel);
            // Toggled also fires when the binding sets Active, so a model change is propagated
            // back once.
            check.Toggled += delegate {
                BindingControl.PropagateUiChange(checkSettings.BindActiveTo, check.Active);
            };
            WidgetHandlers.Register(check, "Toggled", BindingControl);
            return check;
        }
    }
}
