/*
 * Shows a small modal dialog with the current card total from GlobalVars.GlobalSumCards. The same
 * amount goes to the customer display and, when a video port is configured, to the video overlay.
 * Construction builds and shows the widgets, and the Exit button destroys the dialog.
 */
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
	public class SumCardsUI : Dialog
	{
        public SumCardsUI(Gtk.Window parent, string title)
		{
            MyBuild(parent, title);
            // Amounts use the "0.00" format, so a total of 12.5 is sent as "12.50". The customer
            // display also gets the currency KeyId appended, while the video overlay gets only the
            // number.
            RalnoRa.PosDevices.Display.SetMessage("", "", "", GlobalVars.GlobalSumCards.ToString("0.00") + GlobalVars.GlobalActualCurrency.KeyId, true);

            // Video output is skipped when no video port is set in the terminal configuration.
            if (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.VideoPort))
            {
                VideoOverlayBO _videoOverlayBO = new VideoOverlayBO();
                _videoOverlayBO.ConfigurePort(IniFile.TerminalConfiguration.VideoPort);
                _videoOverlayBO.EmulateDisplay("", "", "", GlobalVars.GlobalSumCards.ToString("0.00"), true);
            }
        }

        private void MyBuild(Gtk.Window parent, string title)
        {
            Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;                   
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WidthRequest =  ViewUtils.scale(250);
            this.HeightRequest = ViewUtils.scaleHeight(170);

            VBox vBox = new VBox();
            vBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);             
            vBox.WidthRequest = ViewUtils.scale(250);
            vBox.HeightRequest = ViewUtils.scaleHeight(170);
            
            Gtk.Fixed fixedNoMaxButtonsForm = new Gtk.Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedNoMaxButtonsForm, ViewUtils.scale(250), ViewUtils.scaleHeight(170));
            Label lblTitle = new Label(title);
            SkinUtilsUI.Font.SetLabelFont(lblTitle, true, SkinUtilsUI.Font.FontSize.H1);
            Label lbValue = new Label();
            SkinUtilsUI.Font.SetLabelFont(lbValue, true, SkinUtilsUI.Font.FontSize.H1);
            // A SymbolPosition of 1 puts the symbol after the amount, and any other value puts it
            // before. The position comes from GlobalCurrency, but the symbol comes from
            // GlobalActualCurrency. The text starts with translated text 10752.
            if (GlobalVars.GlobalCurrency.SymbolPosition == 1)
                lbValue.Text = Language.Translate(10752) + " " + GlobalVars.GlobalSumCards.ToString("0.00") + GlobalVars.GlobalActualCurrency.Symbol;
            else
                lbValue.Text = Language.Translate(10752) + " " + GlobalVars.GlobalActualCurrency.Symbol + GlobalVars.GlobalSumCards.ToString("0.00");

            XDctrButtonWT btnExit = new XDctrButtonWT(ButtonType.Exit);
            btnExit.HeightRequest = ViewUtils.scaleHeight(45);
            btnExit.Clicked += this.OnExitButtonClicked;

            HBox hBoxButtons = new HBox();
            hBoxButtons.PackEnd(btnExit, false, false, 5);

            vBox.PackStart(lblTitle, false, true, 5);
            vBox.PackStart(lbValue, true, true, 5);
            vBox.PackStart(hBoxButtons, false, true, 5);
            // The VBox has the same scaled 250x170 size as the Fixed and sits at its origin, so it
            // fills the background area.
            fixedNoMaxButtonsForm.Put(vBox, 0, 0);

             this.VBox.Add(fixedNoMaxButtonsForm);
            this.ShowAll();
        }
        
        protected void OnExitButtonClicked(XDctrButtonWT sender)
        {
            this.Destroy();
        }

        protected void OnDeleteEvent(XDctrButtonWT sender)
        {
            this.Destroy();
        }

    }
}
