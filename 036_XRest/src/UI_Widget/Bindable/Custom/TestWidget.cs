/*
 * Sample bindable widget that shows a fixed caption and two labels, and exposes the two labels'
 * text through Text1 and Text2 so bindings can set it.
 */
using Gtk;
using XRest.UI_Widget.Bindable.Types;
using RalnoRa.Utils;

namespace XRest.UI_Widget.Bindable.Custom
{
    internal class TestWidget : BindableWidget
    {
        private readonly Label _label1;
        private readonly Label _label2;

        /// <summary>
        /// The base constructor runs every binding before this body executes, so both label fields
        /// are still null at that point.
        /// </summary>
        public TestWidget(IBindingControl control, BindableData[] bindings) : base(control, bindings)
        {
            var vBox = new VBox
            {
                Spacing = 5
            };

            var firstLabel = new Label("This includes some magic if you press \"Bem-vindo!\"");
            SkinUtilsUI.Font.SetLabelFont(firstLabel);
            _label1 = new Label();
            SkinUtilsUI.Font.SetLabelFont(_label1);
            _label2 = new Label();
            SkinUtilsUI.Font.SetLabelFont(_label2);

            vBox.PackStart(firstLabel);
            vBox.PackStart(_label1);
            vBox.PackStart(_label2);

            Add(vBox);

            ShowAll();
        }

        public string Text1
        {
            get => _label1.Text;
            set
            {
                // Values that arrive before the label exists, such as from a binding applied
                // during the base constructor, are dropped; Text2 guards the same way.
                if (_label1 != null)
                {
                    _label1.Text = value;
                }
            }
        }

        public string Text2
        {
            get => _label2.Text;
            set
            {
                if (_label2 != null)
                {
                    _label2.Text = value;
                }
            }
        }
    }
}
