/*
 * A modal, undecorated dialog for editing the two CashDro folder paths, requests and responses,
 * held in the shared GlobalVars.GlobalCashDroConfig object. The constructor builds the layout,
 * loads that object through ConfigProvider.Get and copies its two folder values into the entries.
 * The Browse buttons fill an entry from a folder chooser. Save copies both entry texts back into
 * the global object, persists it with ConfigProvider.Save and closes; Cancel closes without
 * writing anything back. Focus events record which text widget is the target of the on-screen
 * keyboard button, and OpenKeyboard later acts on that target.
 */
using System;
using Gtk;
using Gdk;
using RalnoRa.PosDevices;

namespace XRest
{
	public class CashDroConfigUI : Gtk.Window
	{

		/**
		* 
		* GUI properties
		*
		*/
		object currentFocusedObject = null;
		/// <summary>
		/// Parent passed to the constructor; it is also set as TransientFor so the dialog stays
		/// above it.
		/// </summary>
		public Gtk.Window _parent;
		VBox mainVbox;
		EntryXD entryRequests;
		EntryXD entryResponses;
		XDctrButtonWT buttonKeyboard, buttonSave, buttonBrowseRequests, buttonBrowseResponses, buttonCancel;
		/// <summary>
		/// Per-dialog provider: the constructor calls Get on it and Save uses the same instance.
		/// </summary>
		RalnoRa.Data.ConfigProvider ConfigProvider = new RalnoRa.Data.ConfigProvider ();

		/**
		* 
		* Set up GUI
		*
		*/
		#region general inicialization
		public CashDroConfigUI (Gtk.Window parentWindow) : base(Gtk.WindowType.Toplevel)
		{

			_parent = parentWindow;
			TransientFor = parentWindow;
			Modal = true;
			TypeHint = WindowTypeHint.Dialog;
			this.Name = "CashDroConfigUI";
			this.Title = "CashDro";
			TypeHint = 	WindowTypeHint.Dialog;
			WindowPosition = WindowPosition.CenterOnParent;
			BorderWidth = 3; 
			// Without decorations there is no title-bar close button, so the Save and Cancel
			// buttons are the dialog's own ways to close.
			Decorated = false;
			WidthRequest = RalnoRa.Utils.ViewUtils.scale (500);
			HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (250); 
			AllowGrow = false;

			//Setting Background
			Fixed fixed1 = new Fixed ();
			// The background Fixed is sized to the same scaled 500 by 250 as the window, so the
			// colour fills the whole dialog.
			SkinUtilsUI.Background.SetFixedBackgroundColor (fixed1, RalnoRa.Utils.ViewUtils.scale (500), RalnoRa.Utils.ViewUtils.scaleHeight (250));
			Add (fixed1);

			//Setting mainVbox
			mainVbox = new VBox ();
			mainVbox.WidthRequest = RalnoRa.Utils.ViewUtils.scale (500);
			mainVbox.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (250);
			// The vbox matches the window size, so this border is the inner margin around all
			// rows.
			mainVbox.BorderWidth = 20;            
			fixed1.Put (mainVbox, 0, 0);

			Label mainLbl = new Label();
			mainLbl.LabelProp = "CashDro";
			mainLbl.Xalign = 0f;
			mainLbl.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + RalnoRa.Utils.ViewUtils.scale (14)));
			SkinUtilsUI.Font.SetLabelFontColor (mainLbl);
			mainVbox.PackStart (mainLbl, false, true, 0);


			HBox hbox1 = new HBox ();

			Label requestsLbl = new Label (RalnoRa.Utils.Localization.Language.Translate(20548) + ": ");
			requestsLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale (150);
			requestsLbl.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			requestsLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (requestsLbl);
			SkinUtilsUI.Font.SetLabelFontColor (requestsLbl);
            hbox1.PackStart(requestsLbl, false, false, 5);

			entryRequests = new EntryXD ();
			entryRequests.MaxLength = 120;
			entryRequests.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			// Focusing this entry runs ActivateKeyboard, which makes the entry the keyboard
			// button's target.
			entryRequests.FocusInEvent += ActivateKeyboard;
            hbox1.PackStart (entryRequests, false, false, 5);

			buttonBrowseRequests = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Blue);
			buttonBrowseRequests.WidthRequest = RalnoRa.Utils.ViewUtils.scale (120);
			buttonBrowseRequests.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			buttonBrowseRequests.Text = "Browse";
			buttonBrowseRequests.Clicked += ButtonBrowseRequests_Clicked;
			hbox1.PackStart(buttonBrowseRequests, false, false, 5);

			mainVbox.PackStart (hbox1, false, true, 5);

			HBox responsesHbox = new HBox ();

			Label responsesLbl = new Label (RalnoRa.Utils.Localization.Language.Translate(20549) + ": ");
			responsesLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale (150);
			responsesLbl.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			responsesLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (responsesLbl);
			SkinUtilsUI.Font.SetLabelFontColor (responsesLbl);
			responsesHbox.PackStart(responsesLbl, false, false, 5);

			entryResponses = new EntryXD ();
			entryResponses.MaxLength = 120;
			entryResponses.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30); 
			entryResponses.FocusInEvent += ActivateKeyboard; 
			responsesHbox.PackStart (entryResponses, false, false, 5);

			buttonBrowseResponses = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Blue);
			buttonBrowseResponses.WidthRequest = RalnoRa.Utils.ViewUtils.scale (120);
			buttonBrowseResponses.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			buttonBrowseResponses.Text = "Browse";
			buttonBrowseResponses.Clicked += ButtonBrowseResponses_Clicked;
			responsesHbox.PackStart(buttonBrowseResponses, false, false, 5);

			mainVbox.PackStart (responsesHbox, false, true, 5);

			HBox hbox2 = new HBox ();

			buttonKeyboard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
			buttonKeyboard.HeightRequest = 45; 

			buttonKeyboard.Clicked += OpenKeyboard;
			hbox2.PackStart (buttonKeyboard, false, false, 5);

			buttonSave = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Save);
			buttonSave.HeightRequest =  RalnoRa.Utils.ViewUtils.scaleHeight (50);
			buttonSave.ButtonClicked += ButtonOk_ButtonClicked;
			// With PackEnd the first widget packed sits at the far right, so Save ends up
			// rightmost and Cancel, packed next, sits to its left.
			hbox2.PackEnd (buttonSave, false, false, 0);

			buttonCancel = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Cancel);
			buttonCancel.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (50);
			buttonCancel.ButtonClicked += ButtonCancel_ButtonClicked;
			hbox2.PackEnd (buttonCancel, false, false, 5);

			// PackEnd places the button row at the bottom of the vbox, under the two path rows.
			mainVbox.PackEnd (hbox2, false, false, 5);

			// Get must run before the next two lines, because the entries are filled from the
			// global object it loads into.
			ConfigProvider.Get (RalnoRa.Utils.GlobalVars.GlobalCashDroConfig);
			entryRequests.Text = RalnoRa.Utils.GlobalVars.GlobalCashDroConfig.CashDroRequestsFolder;
			entryResponses.Text = RalnoRa.Utils.GlobalVars.GlobalCashDroConfig.CashDroResponsesFolder;
			ShowAll();
		}
		#endregion

		/// <summary>
		/// Run blocks until the chooser returns a response. Only Accept copies the chosen folder
		/// path into the entry. Cancel or closing the chooser leaves the entry unchanged, and the
		/// chooser is destroyed on both paths.
		/// </summary>
		void ButtonBrowseRequests_Clicked (XDctrButtonWT button)
		{
			FileChooserDialog chooser = new FileChooserDialog ("Requests", this, FileChooserAction.SelectFolder,
				RalnoRa.Utils.Localization.Language.Translate(21), ResponseType.Cancel, RalnoRa.Utils.Localization.Language.Translate(35), ResponseType.Accept);
			if (chooser.Run () == (int)ResponseType.Accept) {
				entryRequests.Text = chooser.Filename;
				chooser.Destroy ();
				return;
			}
			chooser.Destroy ();
		}
		
		void ButtonBrowseResponses_Clicked (XDctrButtonWT button)
		{
			FileChooserDialog chooser = new FileChooserDialog ("Responses", this, FileChooserAction.SelectFolder,
				RalnoRa.Utils.Localization.Language.Translate(21), ResponseType.Cancel, RalnoRa.Utils.Localization.Language.Translate(35), ResponseType.Accept);
			if (chooser.Run () == (int)ResponseType.Accept) {
				entryResponses.Text = chooser.Filename;
				chooser.Destroy ();
				return;
			}
			chooser.Destroy ();
		}

		/// <summary>
		/// Entry texts are stored as typed, including empty strings. The global object is updated
		/// before Save, so the rest of the program sees the new folders even though this window is
		/// then destroyed.
		/// </summary>
		void ButtonOk_ButtonClicked (object sender, EventArgs args) {
			RalnoRa.Utils.GlobalVars.GlobalCashDroConfig.CashDroRequestsFolder = this.entryRequests.Text;
			RalnoRa.Utils.GlobalVars.GlobalCashDroConfig.CashDroResponsesFolder = this.entryResponses.Text;
			ConfigProvider.Save (RalnoRa.Utils.GlobalVars.GlobalCashDroConfig);

			this.Destroy ();
		}

		void ButtonCancel_ButtonClicked (object sender, EventArgs args) {
			this.Destroy ();
		}

		 
		/**
		* 
		* Methods
		*
		*/

		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			// The button is disabled first and re-enabled only when the sender is exactly EntryXD,
			// TextView or FormatedEntryWT and holds focus. GetType equality means subclasses do
			// not match. When nothing matches, currentFocusedObject keeps the previous widget.
			buttonKeyboard.Sensitive = false;
			if ((sender.GetType() == typeof(EntryXD)) && ((sender as EntryXD).IsFocus))
			{
				currentFocusedObject = sender;
				buttonKeyboard.Sensitive = true;
			}
			if ((sender.GetType() == typeof(TextView)) && ((sender as TextView).IsFocus))
			{
				currentFocusedObject = sender;
				buttonKeyboard.Sensitive = true; 

			}
			if ((sender.GetType() == typeof(FormatedEntryWT)) && ((sender as FormatedEntryWT).IsFocus))
			{
				currentFocusedObject = sender;
				buttonKeyboard.Sensitive = true;

			}
		}

		/// <summary>
		/// Nothing happens until some widget has been recorded by ActivateKeyboard. A text-format
		/// EntryXD gets the full keyboard bound to it by ref. Any other EntryXD format gets the
		/// numeric keyboard. A TextView gets the full keyboard with an extra flag and is made
		/// modal. Only EntryXD and TextView targets are handled here.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(EntryXD))
				{

					EntryXD inputFocused = currentFocusedObject as EntryXD;
					if (inputFocused.Format == EntryXD.FormatType.Text)
					{
						EntryXD inputTextFocused = currentFocusedObject as EntryXD;
						KeyboardWT keybord = new KeyboardWT(this, ref inputTextFocused, false);
						ShowAll();
					}
					else
					{
						XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(this, "");
						decimal value;
						// The numeric keyboard result is cast to decimal and written back as text
						// with the current culture's ToString, e.g. 12.5 becomes "12.5" or "12,5"
						// depending on locale.
						value = (decimal)keyboard.Run();
						inputFocused.Text = value.ToString();
					}
				}
				else 
				if (currentFocusedObject.GetType() == typeof(TextView))
				{
					TextView inputFocused = currentFocusedObject as TextView;
					KeyboardWT keybord = new KeyboardWT(this, ref inputFocused, false, true);
					keybord.Modal = true;
				}
			}
		}
	}
}
