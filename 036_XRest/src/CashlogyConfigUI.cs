/*
 * A modal, undecorated dialog for editing the Cashlogy settings held in
 * GlobalVars.GlobalCashlogyConfig: connector path, IP, port and two flags. The constructor builds
 * the layout, loads the global object through ConfigProvider.Get and copies its values into the
 * widgets. Save writes the widgets back, also stores the geometry of monitor index 1 as
 * second-screen coordinates, persists with ConfigProvider.Save and closes; Cancel closes without
 * writing. The BackOffice button subscribes to the current Cashlogy machine's operation event only
 * for the duration of RequestBackOffice, so operations reported in that window are printed. Focus
 * tracking and OpenKeyboard route entries to a text or numeric on-screen keyboard.
 */
using System;
using Gtk;
using Gdk;
using RalnoRa.PosDevices;

namespace XRest
{
	public class CashlogyConfigUI : Gtk.Window
	{

		/**
		 * 
		 * GUI properties
		 *
		 */
		object currentFocusedObject = null;
		public Gtk.Window _parent;
		VBox mainVbox;
		/// <summary>
		/// Two flags loaded from and saved back to ShowSecondScreen and
		/// ActivateCashlogyOnBackOffice.
		/// </summary>
		CheckButton checkBoxShowSecondScreen, checkBoxActivateCashlogyOnBackOffice;
		EntryXD entryConnector;
		XDctrButtonWT buttonBrowse;
		EntryXD entryIP;
		EntryXD entryPort;
		XDctrButtonWT buttonKeyboard, buttonPermissions, buttonBackOffice, buttonSave, buttonCancel;
		/// <summary>
		/// Per-dialog provider: the constructor calls Get on it and Save uses the same instance.
		/// </summary>
		RalnoRa.Data.ConfigProvider ConfigProvider = new RalnoRa.Data.ConfigProvider();

		/**
		 * 
		 * Set up GUI
		 *
		 */
		#region general inicialization
		public CashlogyConfigUI (Gtk.Window parentWindow) : base(Gtk.WindowType.Toplevel)
		{

			_parent = parentWindow;
			TransientFor = parentWindow;
			Modal = true;
			TypeHint = WindowTypeHint.Dialog;
			this.Name = "CashlogyConfigUI";
			this.Title = "Cashlogy";
			TypeHint = 	WindowTypeHint.Dialog;
			WindowPosition = WindowPosition.CenterOnParent;
			BorderWidth = 3; 
			Decorated = false;
			WidthRequest = RalnoRa.Utils.ViewUtils.scale (500);
			HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (350); 
			AllowGrow = false;

			//Setting Background
			Fixed fixed1 = new Fixed ();
			// The background is sized to the same scaled 500 by 350 as the window, so the colour
			// fills the whole dialog.
			SkinUtilsUI.Background.SetFixedBackgroundColor (fixed1, RalnoRa.Utils.ViewUtils.scale (500), RalnoRa.Utils.ViewUtils.scaleHeight (350));
			Add (fixed1);

			//Setting mainVbox
			mainVbox = new VBox ();
			mainVbox.WidthRequest = RalnoRa.Utils.ViewUtils.scale (500);
			mainVbox.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (350);
			mainVbox.BorderWidth = 20;            
			fixed1.Put (mainVbox, 0, 0);

			Label mainLbl = new Label();
			mainLbl.LabelProp = "Cashlogy";
			mainLbl.Xalign = 0f;
			mainLbl.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + RalnoRa.Utils.ViewUtils.scale (14)));
			SkinUtilsUI.Font.SetLabelFontColor (mainLbl);
			mainVbox.PackStart (mainLbl, false, true, 0);


			HBox hbox1 = new HBox ();

			Label connectorLbl = new Label ("Cashlogy Connector: ");
			connectorLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale (150);
			connectorLbl.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			connectorLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (connectorLbl);
			SkinUtilsUI.Font.SetLabelFontColor (connectorLbl);
            hbox1.PackStart(connectorLbl, false, false, 5);

			entryConnector = new EntryXD ();
			entryConnector.MaxLength = 120;
			entryConnector.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			// Focusing this entry makes it the keyboard button's target through ActivateKeyboard.
			entryConnector.FocusInEvent += ActivateKeyboard;
            hbox1.PackStart(entryConnector, false, false, 5);

			buttonBrowse = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Blue);
			buttonBrowse.Text = "Browse";
			buttonBrowse.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			buttonBrowse.Clicked += this.BrowseButton_Clicked;
			hbox1.PackStart (buttonBrowse, false, false, 5);

			mainVbox.PackStart (hbox1, false, true, 5);

			HBox hbox2 = new HBox ();

			Label ipLbl = new Label (RalnoRa.Utils.Localization.Language.Translate(35937) + ": ");
			ipLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale (150);
			ipLbl.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			ipLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (ipLbl);
			SkinUtilsUI.Font.SetLabelFontColor (ipLbl);
			hbox2.PackStart(ipLbl, false, false, 5);

			entryIP = new EntryXD ();
			entryIP.MaxLength = 120;
			entryIP.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30); 
			entryIP.FocusInEvent += ActivateKeyboard; 
			hbox2.PackStart (entryIP, false, false, 5);

			mainVbox.PackStart (hbox2, false, true, 5);

			HBox hbox3 = new HBox ();

			Label portLbl = new Label (RalnoRa.Utils.Localization.Language.Translate(35954) + ": ");
			portLbl.WidthRequest = RalnoRa.Utils.ViewUtils.scale (150);
			portLbl.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30);
			portLbl.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont (portLbl);
			SkinUtilsUI.Font.SetLabelFontColor (portLbl);
			hbox3.PackStart(portLbl, false, false, 5);

			entryPort = new EntryXD ();
			entryPort.MaxLength = 120;
			// Integer format makes OpenKeyboard send this entry to the numeric keyboard instead of
			// the text keyboard, and Save reads it back with GetInteger.
			entryPort.Format = EntryXD.FormatType.Integer;
			entryPort.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (30); 
			entryPort.FocusInEvent += ActivateKeyboard; 
			hbox3.PackStart (entryPort, false, false, 5);

			mainVbox.PackStart (hbox3, false, true, 5);

			checkBoxShowSecondScreen = new CheckButton (RalnoRa.Utils.Localization.Language.Translate(38792));
			// A CheckButton created with a label string holds a Label as its first child; the cast
			// reaches that Label so the skin font and colour apply to the check text.
			SkinUtilsUI.Font.SetLabelFont ((Label)checkBoxShowSecondScreen.Children[0]);
			SkinUtilsUI.Font.SetLabelFontColor ((Label)checkBoxShowSecondScreen.Children[0]);
			mainVbox.PackStart (checkBoxShowSecondScreen, false, false, 5);

			checkBoxActivateCashlogyOnBackOffice = new CheckButton (RalnoRa.Utils.Localization.Language.Translate(39847));
			SkinUtilsUI.Font.SetLabelFont ((Label)checkBoxActivateCashlogyOnBackOffice.Children[0]);
			SkinUtilsUI.Font.SetLabelFontColor ((Label)checkBoxActivateCashlogyOnBackOffice.Children[0]);
			mainVbox.PackStart (checkBoxActivateCashlogyOnBackOffice, false, false, 5);

			HBox hbox4 = new HBox ();

			buttonKeyboard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
			buttonKeyboard.HeightRequest = 45; 

			buttonKeyboard.Clicked += OpenKeyboard;
			hbox4.PackStart (buttonKeyboard, false, false, 5);

			// Created without a ButtonType, unlike Save, Cancel and Keyboard.
			buttonBackOffice = new XDctrButtonWT ();
			buttonBackOffice.Text = "BackOffice";			
			buttonBackOffice.HeightRequest = 45;

			buttonBackOffice.Clicked += OpenBackOffice;
			hbox4.PackStart (buttonBackOffice, false, false, 5);

			buttonPermissions = new XDctrButtonWT ();
			buttonPermissions.Text = RalnoRa.Utils.Localization.Language.Translate(4322);			
			buttonPermissions.HeightRequest = 45;

			buttonPermissions.Clicked += OpenPermissions;
			hbox4.PackStart (buttonPermissions, false, false, 5);

			buttonSave = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Save);
			buttonSave.HeightRequest =  RalnoRa.Utils.ViewUtils.scaleHeight (50);
			buttonSave.ButtonClicked += ButtonOk_ButtonClicked;
			// PackEnd stacks from the right: Save is rightmost, and Cancel, packed next, sits to
			// its left.
			hbox4.PackEnd (buttonSave, false, false, 0);

			buttonCancel = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Cancel);
			buttonCancel.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight (50);
			buttonCancel.ButtonClicked += ButtonCancel_ButtonClicked;
			hbox4.PackEnd (buttonCancel, false, false, 5);

			mainVbox.PackEnd (hbox4, false, false, 5);

			// Get must precede the reads below, which all come from the object it loads into.
			ConfigProvider.Get (RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig);
			checkBoxShowSecondScreen.Active = RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.ShowSecondScreen;
			checkBoxActivateCashlogyOnBackOffice.Active = RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.ActivateCashlogyOnBackOffice;
			entryIP.Text = RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.IP;
			// The integer port is shown as text, e.g. 5000 becomes "5000", and is parsed back on
			// Save.
			entryPort.Text = RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.Port.ToString();
			entryConnector.Text = RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.ConnectorPath;
			ShowAll();
		}
		#endregion

		/// <summary>
		/// Opens CashlogyUserPreferencesUI with this dialog as parent; the instance is not kept
		/// here.
		/// </summary>
		void OpenPermissions (XDctrButtonWT button) {
			new XRest.CashlogyUserPreferencesUI (this);
		}

		void BrowseButton_Clicked (XDctrButtonWT button)
		{
			// Open mode picks a single file, the connector, and its full path goes into
			// entryConnector on Accept. Cancel or closing the chooser leaves the entry unchanged,
			// and the chooser is destroyed on both paths.
			FileChooserDialog chooser = new FileChooserDialog (RalnoRa.Utils.Localization.Language.Translate(10102), this, FileChooserAction.Open,
				RalnoRa.Utils.Localization.Language.Translate(21), ResponseType.Cancel, RalnoRa.Utils.Localization.Language.Translate(35), ResponseType.Accept);
			if (chooser.Run () == (int)ResponseType.Accept) {
				entryConnector.Text = chooser.Filename;
				chooser.Destroy ();
				return;
			}
			chooser.Destroy ();
		}

		void ButtonOk_ButtonClicked (object sender, EventArgs args) {
			// Monitor index 1 is the second monitor, since indices start at 0. Its origin is
			// stored minus one. For a monitor at x 1920, y 0, sized 1280 by 1024, this gives
			// StartX 1919, StartY -1, Width 1280 and Height 1024. These fields are written on
			// every Save, whether or not ShowSecondScreen is checked.
			Rectangle area = Gdk.Screen.Default.GetMonitorGeometry(1);
			RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.SecondScreenStartX = area.Left - 1;
			RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.SecondScreenWidth = area.Width;

			RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.SecondScreenStartY = area.Top - 1;
			RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.SecondScreenHeight = area.Height;

			RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.IP = this.entryIP.Text;
			// GetInteger turns the port entry's text into the int stored in the config.
			RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.Port = this.entryPort.GetInteger ();

			RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.ShowSecondScreen = this.checkBoxShowSecondScreen.Active;
			RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.ActivateCashlogyOnBackOffice = this.checkBoxActivateCashlogyOnBackOffice.Active;

			RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig.ConnectorPath = this.entryConnector.Text;
			// Every field is set on the global object before Save, so other code reading it sees
			// the new values at once.
			ConfigProvider.Save (RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig);

			this.Destroy ();
		}

		void OpenBackOffice(XDctrButtonWT sender)
		{
			// Silently does nothing unless the current cash machine is a Cashlogy instance.
			if (!(RalnoRa.Business.CashMachine.Current is RalnoRa.PosDevices.Cashlogy))
				return;
			
			// The handler is held in one variable so the same delegate instance can be attached
			// and later removed.
			EventHandler<CROperationArgs> evtOperationArgs = null;

			Cashlogy cashlogy = (Cashlogy)RalnoRa.Business.CashMachine.Current;

			// Only operation events carrying a non-null Operation are printed.
			evtOperationArgs = (object cashSender, CROperationArgs e) =>  {
				if (e.Operation != null) {
					XRest.XCPrintSystem.PrintFunctionCAIXA (e.Operation);
				}
			};

			// Attach, request, then detach: operations raised while RequestBackOffice runs are
			// printed, and ones raised after it returns are not.
			cashlogy.CashRegisterOperationReceived += evtOperationArgs;
			cashlogy.RequestBackOffice ();
			cashlogy.CashRegisterOperationReceived -= evtOperationArgs;
		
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
			// TextView or FormatedEntryWT and holds focus. GetType equality excludes subclasses.
			// When nothing matches, the previously recorded widget stays as the target.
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
		/// Does nothing until ActivateKeyboard has recorded a target. Text-format EntryXD opens the
		/// full keyboard bound by ref. Other formats, such as the Integer port entry, open the
		/// numeric keyboard. A TextView opens the full keyboard with an extra flag and is made
		/// modal.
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
						// The numeric result is cast to decimal and written as text, e.g. 5000
						// becomes "5000", which Save later reads back with GetInteger.
						value = (decimal)keyboard.Run();
						inputFocused.Text = value.ToString();
					}
				}
				else 
				if (currentFocusedObject.GetType() == typeof(TextView))
				{
					TextView inputFocused = currentFocusedObject as TextView;
					KeyboardWT keybord = new KeyboardWT(this, ref inputFocused, false,true);
					keybord.Modal= true;
				}
			}
		}
	}
}
