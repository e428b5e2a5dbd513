/*
 * Generator that builds a multiline text view inside a scrolled window and binds its text both
 * ways: control updates replace the buffer, and buffer edits are propagated back under the same
 * data member.
 */
using Gtk;
using System;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    public class TextBoxGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is TextBoxSettings textBoxSettings))
            {
                throw new ArgumentNullException(nameof(settings));
            }

            var textView = new TextView();
            var scrolledWindow = new ScrolledWindow();

            // The default height of 60 applies only when the settings give no Height.
            PositioningHelper.SetHeight(BindingControl, settings, scrolledWindow, 60);

            scrolledWindow.AddWithViewport(textView);

            void updateUi(TextView textview, string text)
            {
                textview.Buffer.Text = text;
            }

            BindingControl.BindWidgetWithAction(textView, textBoxSettings.BindTextTo, (Action<TextView, string>)updateUi);

            // Setting Buffer.Text in updateUi also raises Changed, so values pushed in from the
            // control are propagated back as well.
            textView.Buffer.Changed += (_, _) =>
            {
                BindingControl.PropagateUiChange(textBoxSettings.BindTextTo, textView.Buffer.Text);
            };

            return scrolledWindow;
        }
    }
}
