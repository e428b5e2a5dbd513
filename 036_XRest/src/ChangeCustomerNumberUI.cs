/*
 * Shows a borderless modal dialog that asks for a customer number, typed directly or through an
 * on-screen keypad. Ok stores the trimmed text in Number and answers Accept, while Cancel answers
 * Cancel. Both paths destroy the dialog, so a caller that runs it reads Number once the response
 * arrives.
 */
using System;
using Gtk;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class ChangeCustomerNumberUI : Dialog
	{
		private Entry entryNumber;


		public string Number { get; set; }

		public ChangeCustomerNumberUI (Window parent) : base("", parent, DialogFlags.Modal)
		{
			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.SetSizeRequest (300, 175);
			this.AllowGrow = false;
			this.Modal = true;
			this.Parent = parent;
			this.TransientFor = parent;

			HBox hBox = new HBox ();

			VBox vBox = new VBox ();
			vBox.SetSizeRequest (300, 175);

			Fixed fixedBackground = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (fixedBackground, 300, 175);

			var labelMessage = new Label(Language.Translate(14064));
			SkinUtilsUI.Font.SetLabelFont (labelMessage, false, SkinUtilsUI.Font.FontSize.H1);
			vBox.PackStart (labelMessage, false, false, 5);

			entryNumber = new Entry ();


			var btnPad = new XDctrButtonWT (ButtonType.Keypad);
			btnPad.SetSizeRequest (40, 35);

			hBox.PackStart (entryNumber, false, false, 20);
			hBox.PackStart (btnPad, false, false, 20);

			vBox.PackStart (hBox, false, false, 5);

			hBox = new HBox ();
			
			var btnCancel = new XDctrButtonWT (ButtonType.Cancel);
			btnCancel.HeightRequest = 45;
			var btnOk = new XDctrButtonWT (ButtonType.Ok);
			btnOk.HeightRequest = 45;
			hBox.PackStart (btnCancel,false,false,20);
			hBox.PackStart (btnOk, false,false,20);
			
			vBox.PackStart (hBox, false, false, 5);
			fixedBackground.Put(vBox,0,0);

			VBox.Add (fixedBackground);
			ShowAll ();
			// The entry is passed by reference so the keypad window can write its input straight
			// into entryNumber.
			btnPad.Clicked += delegate(XDctrButtonWT sender) {
			
				new KeyboardWT (this,ref entryNumber,false,true);
			};
			btnCancel.Clicked += HandlerCancelBtClicked;
			btnOk.Clicked += HandlerOkBtClicked;
			

		}
		protected void HandlerOkBtClicked(XDctrButtonWT sender){


			try{

				string number = string.Empty;
				// The empty check runs before trimming, so "  42 " gives "42", but "   " passes
				// the check and gives an empty Number.
				if (!string.IsNullOrEmpty (entryNumber.Text)) {
					number = entryNumber.Text.Trim ();
				} else {
					MessageDG.ShowExclamation(this,"",Language.Translate(14066));
					return;

				}
				// Number is assigned before Respond so that code handling the Accept response
				// already sees the value.
				Number = number;
				Respond (ResponseType.Accept);
				this.Destroy ();
				this.Dispose ();


			}
			catch(Exception x){
				// Any failure is logged and reported as Cancel, so the caller takes it as no
				// number entered.
				Log.Write (x);
				Respond (ResponseType.Cancel);
				this.Destroy ();
				this.Dispose ();
			}

		}
		
		protected void HandlerCancelBtClicked(XDctrButtonWT sender){
			Respond (ResponseType.Cancel);
			this.Destroy ();
			this.Dispose ();
		}

	}
}
