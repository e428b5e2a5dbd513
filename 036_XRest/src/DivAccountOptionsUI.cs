/*
 * Shows a small form with two buttons for choosing how an account is divided: by value or by
 * quantity. Each button stores its choice, sets the response to Ok and destroys the form. The
 * caller reads SelectedOption, which first runs the form and then returns the stored choice.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
    public class DivAccountOptionsUI : CommonFormUI
    {
        private DivAccountOption _selectedOption;
        /// <summary>
        /// Each read calls base.Run() before returning, so reading the property twice runs the form
        /// twice. If the form closes without a button press, the field keeps its default value.
        /// </summary>
        public DivAccountOption SelectedOption
        {
            get
            {
                base.Run();
                return _selectedOption;
            }
        }

        public DivAccountOptionsUI(Window parentForm)
            : base(parentForm, 250, 150, "DivAccountOptionsUI", string.Empty)
        {
            this.Initialize(FormType.EmptyForm);
            Build();
        }

        private void Build()
        {
            XDctrButtonWT byValueButton = new XDctrButtonWT();
            byValueButton.Text = Language.Translate(33581);
            byValueButton.WidthRequest = ViewUtils.scale(100);
            byValueButton.HeightRequest = ViewUtils.scaleHeight(100);
            byValueButton.Clicked += ByValueButton_Clicked;

            XDctrButtonWT byQuantityButton = new XDctrButtonWT();
            byQuantityButton.Text = Language.Translate(10302);
            byQuantityButton.WidthRequest = ViewUtils.scale(100);
            byQuantityButton.HeightRequest = ViewUtils.scaleHeight(100);
            byQuantityButton.Clicked += ByQuantityButton_Clicked;

            HBox hBox = new HBox();
            // PackStart and PackEnd place the two buttons at opposite ends of the row.
            hBox.PackStart(byValueButton, false, false, 5);
            hBox.PackEnd(byQuantityButton, false, false, 5);

            Content.PackStart(hBox, false, false, 5);

            this.ShowAll();
        }

        private void ByValueButton_Clicked(XDctrButtonWT button)
        {
            _selectedOption = DivAccountOption.ByValue;
            // Response is set before Destroy so that it is already Ok when the form is destroyed.
            this.Response = MessageDG.MessageResponse.Ok;
            this.Destroy();
        }

        private void ByQuantityButton_Clicked(XDctrButtonWT button)
        {
            _selectedOption = DivAccountOption.ByQuantity;
            this.Response = MessageDG.MessageResponse.Ok;
            this.Destroy();
        }
    }
}
