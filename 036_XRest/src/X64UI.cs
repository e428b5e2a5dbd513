/*
 * Shows an undecorated modal dialog for an X64 radio base, with four notebook tabs: one switches
 * the base on and off, one edits and saves its connection settings, one starts PLU downloads or
 * uploads, and one sends a text message to a terminal. MyBuild builds the widget tree first. The
 * constructor then places the action buttons inside each tab's Fixed, sets the translated texts
 * and wires the click handlers. Last, it calls SetButtonControl, which loads the current state
 * from the terminal configuration and baseconf.xml. The handlers share
 * IniFile.TerminalConfiguration.HasX64Device, the static X64.errorFlag and the RadioON instance,
 * and SaveX64Flag persists the flag to the ini file and the database. Closing the dialog, by its
 * close button or the delete event, destroys it and reopens a TerminalUI on the parent window.
 */
using System;
using Gtk;
using Gdk;

using System.Runtime.InteropServices;
using RalnoRa.Utils;
using NLog;
using NLog.Targets;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Widgets;
using RalnoRa.Data;


namespace XRest
{ 
	public class X64UI : Gtk.Window
	{
		/// <summary>
		/// Root container of the window; it holds the notebook at (10,10) and the close button at
		/// (470,280).
		/// </summary>
		private Fixed fix;
		NotebookXD notebook1;   
		Gtk.VBox vbox3;
		Fixed fixed1;
		Gtk.Image imageBack1;
		Gtk.Image TerminalImage;
		Label labelTitle1;
		Label labelTab1;
		VBox vbox2;
		Fixed fixed2;
		Entry licenceEntry;
		Entry TCPIPEntry;
		Gtk.Image imageBack2;
		Label LicenceLabel;
		Label BaundRateLabel;
		RadioButton radioComPort;
		RadioButton radioTCPIP;
		Label labelBaseSaveStatus;
		Label labelTitle2;
		Gtk.ComboBox comboBaundRate;
		Gtk.SpinButton spinbutton1;
		Label labelTab2;
		VBox vbox7;
		Fixed fixed3;
		Gtk.Image imageBack3;
		Label labelTitle3;
		Label terminalLabel1;
		Entry TerminalEntryPLU;
		Label labelTab3;
		VBox vbox8;
		Fixed fixed4;
		Gtk.Image imageBack4;
		Label labelTitle4;
		Label terminalLabel2;
		Entry terminalEntrySendMessage;
		Label messageBodyLabel;
		Gtk.ScrolledWindow GtkScrolledWindow1;
		Gtk.TextView MessageBodyTextView;
		Label labelTab4;

		/// <summary>
		/// Shows the UsePayment value that SetButtonControl reads from the base configuration.
		/// </summary>
		Gtk.CheckButton _cbUsePayment;

		/// <summary>
		/// X64 instance used by the action handlers. It stays null until the On button or an action
		/// handler creates one; while it is null, and the base flag is off, the action handlers
		/// throw "Active o radio!".
		/// </summary>
		X64 RadioON;

        XDctrButtonWT btOnOff;
        XDctrButtonWT btSaveBaseSettings;
        XDctrButtonWT btAutoDownloadPLU;
        XDctrButtonWT btAutoDownloadCleanPLU;
        XDctrButtonWT btCreateUploadPLU;
        XDctrButtonWT btSendMessage;
        XDctrButtonWT btSendBigMessage;

        /// <summary>
        /// Window this dialog is transient for. It also owns every error and info dialog raised
        /// here, is passed to each new X64, and becomes the parent of the TerminalUI reopened on
        /// close.
        /// </summary>
        private Gtk.Window parentWindow;



		/// <summary>
		/// MyBuild must run first because it creates the Fixed containers and labels that the rest
		/// of the constructor fills. MyBuild leaves the window hidden, and the ShowAll at the end
		/// of the constructor displays it.
		/// </summary>
		public X64UI(Gtk.Window parent): base (Gtk.WindowType.Toplevel)
		{		
			this.MyBuild();

            this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterOnParent;
			this.Modal = true;

            this.parentWindow = parent;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

			DeleteEvent += new DeleteEventHandler(OnDeleteEvent);

            // Buttons are placed at fixed pixel offsets inside each tab's Fixed. Tab 1 holds the
            // On/Off button, tab 2 the save button, tab 3 the three PLU buttons and tab 4 the two
            // send buttons.
            this.btOnOff = new XDctrButtonWT();
            this.btOnOff.SetSizeRequest(120, 45);
            this.fixed1.Put(this.btOnOff, 150, 230);

            this.btSaveBaseSettings = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Save);
            this.btSaveBaseSettings.SetSizeRequest(120, 45);
            this.fixed2.Put(this.btSaveBaseSettings, 150, 230);

            this.btAutoDownloadPLU = new XDctrButtonWT();
            this.btAutoDownloadPLU.SetSizeRequest(170, 45);            
            this.btAutoDownloadCleanPLU = new XDctrButtonWT();
            this.btAutoDownloadCleanPLU.SetSizeRequest(170, 45);
            this.btCreateUploadPLU = new XDctrButtonWT();
            this.btCreateUploadPLU.SetSizeRequest(170, 45);
            this.fixed3.Put(this.btAutoDownloadPLU, 25, 120);
            this.fixed3.Put(this.btAutoDownloadCleanPLU, 210, 120);            
            this.fixed3.Put(this.btCreateUploadPLU, 140, 230);            

            this.btSendMessage = new XDctrButtonWT();
            this.btSendMessage.SetSizeRequest(160, 45);
            this.btSendBigMessage = new XDctrButtonWT();
            this.btSendBigMessage.SetSizeRequest(160, 45);
            this.fixed4.Put(this.btSendMessage, 25, 230);
            this.fixed4.Put(this.btSendBigMessage, 210, 230);
            

            // Each tab caption and the title inside that tab use the same translation key, 8500 to
            // 8503 in tab order.
            this.labelTab1.Text = Language.Translate(8500); // Terminal Radio On/Off
            this.labelTab1.ModifyFont(Pango.FontDescription.FromString("Calibre 16"));

            this.labelTab2.Text = Language.Translate(8501); // Configurations
            this.labelTab2.ModifyFont(Pango.FontDescription.FromString("Calibre 16"));

            this.labelTab3.Text = Language.Translate(8502); // Download PLUs
            this.labelTab3.ModifyFont(Pango.FontDescription.FromString("Calibre 16"));

            this.labelTab4.Text = Language.Translate(8503); // Send Message
            this.labelTab4.ModifyFont(Pango.FontDescription.FromString("Calibre 16"));


            this.labelTitle1.Text = Language.Translate(8500); // Terminal Radio On/Off
            this.labelTitle1.ModifyFont(Pango.FontDescription.FromString("Calibre 16"));

            this.labelTitle2.Text = Language.Translate(8501); // Configurations
            this.labelTitle2.ModifyFont(Pango.FontDescription.FromString("Calibre 16"));

            this.labelTitle3.Text = Language.Translate(8502); // Download PLUs
            this.labelTitle3.ModifyFont(Pango.FontDescription.FromString("Calibre 16"));

            this.labelTitle4.Text = Language.Translate(8503); // Send Message
            this.labelTitle4.ModifyFont(Pango.FontDescription.FromString("Calibre 16"));


            this.LicenceLabel.Text = Language.Translate(8506); // Licence
            this.BaundRateLabel.Text = Language.Translate(8507); // Baund Rate

            this.radioComPort.Label = Language.Translate(8508); // COM Port
            this.radioTCPIP.Label = "TCPIP";

            this.btSaveBaseSettings.Text = Language.Translate(8509); // Save Radio Base Settings

            this.terminalLabel1.Text = Language.Translate(8510); // Terminal
            this.terminalLabel2.Text = Language.Translate(8510); // Terminal

            this.btAutoDownloadPLU.Text = Language.Translate(8511); // Download API Plus
            this.btAutoDownloadCleanPLU.Text = Language.Translate(8512); // Clean Download API Plus
            this.btCreateUploadPLU.Text = Language.Translate(8513); // Upload PLUs to Radio

            this.messageBodyLabel.Text = Language.Translate(8514); // Message Body
            this.btSendMessage.Text = Language.Translate(8515); // Send Message Common Menu
            this.btSendBigMessage.Text = Language.Translate(8516); // Send Message Big Menu
            


            // All seven action buttons route through XDctrButtonWT.Clicked, so each handler
            // receives only the sender and no event args.
            this.btOnOff.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnBtOnOffClicked);
            this.btSaveBaseSettings.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnBtSaveBaseSettingsClicked);
            this.btAutoDownloadPLU.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnBtAutoDownloadPLUClicked);
            this.btAutoDownloadCleanPLU.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnBtAutoDownloadCleanPLUClicked);
            this.btCreateUploadPLU.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnBtCreateUploadPLUClicked);            
            this.btSendMessage.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnSendMessageClicked);
            this.btSendBigMessage.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnSendBigMessageClicked);


            // Any tab switch clears the save status label on the Configurations tab, so "Save OK"
            // disappears as soon as the user leaves that tab.
            this.notebook1.SwitchPage += delegate(object o, int p_)
            {
                this.labelBaseSaveStatus.Text = "";
            };

            

            // Runs after the buttons exist because it sets btOnOff's text and reads and writes the
            // configuration widgets created in MyBuild.
            this.SetButtonControl();

            this.ShowAll();
		}

        /// <summary>
        /// Replaces this dialog with a new modal TerminalUI on the same parent. It destroys this
        /// window before showing the TerminalUI. args is never read, so the close button can pass
        /// null.
        /// </summary>
        public void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            TerminalUI terminalUI = new TerminalUI(this.parentWindow);
            this.Destroy();

            terminalUI.Modal = true;
            terminalUI.ShowAll();
            
        }

        /// <summary>
        /// Syncs the terminal image and the On/Off caption with HasX64Device, then copies
        /// baseconf.xml into the Configurations tab. Any exception, such as a missing image or
        /// config file, stops the remaining steps; widgets not yet set keep their MyBuild defaults,
        /// and the error is logged and shown.
        /// </summary>
        private void SetButtonControl()
        {
            try
            {
                if (IniFile.TerminalConfiguration.HasX64Device)
                {
                    // Both images come from Constant.PathImageControls, and the caption uses
                    // translation 8504 for on and 8505 for off.
                    string file = Constant.PathImageControls + "x64terminal_on.png";
                    this.TerminalImage.Pixbuf = new Gdk.Pixbuf(file);
                    this.btOnOff.Text = Language.Translate(8504);
                }
                else
                {
                    string file = Constant.PathImageControls + "x64terminal_off.png";
                    this.TerminalImage.Pixbuf = new Gdk.Pixbuf(file);
                    this.btOnOff.Text = Language.Translate(8505);
                }

                X64BaseConf x64BaseConf = X64.GetConfigBase(Constant.PathXml + "baseconf.xml");
                this.licenceEntry.Text = x64BaseConf.Licence.ToString();

                // The combo's items were appended in MyBuild as 19200 then 38400. A stored 19200
                // selects index 0, and any other value, for example 38400 or 9600, selects index
                // 1, which shows 38400.
                if (x64BaseConf.Baudrate == 19200)
                {
                    this.comboBaundRate.Active = 0;
                }
                else
                {
                    this.comboBaundRate.Active = 1;
                }

                // The spin button's range is 1 to 100, set in MyBuild, so the stored COM port is
                // shown within that range.
                this.spinbutton1.Value = x64BaseConf.ComPort;
                this.TCPIPEntry.Text = x64BaseConf.TCPIP;

                // The two radio buttons share one group, so activating either one deactivates the
                // other.
                if (x64BaseConf.UseCom)
                {
                    this.radioComPort.Active = true;
                }
                else
                {
                    this.radioTCPIP.Active = true;
                }

                this._cbUsePayment.Active = x64BaseConf.UsePayment;

                // A set X64.errorFlag overrides the branch above. The display is forced to off,
                // and the off state is persisted through SaveX64Flag, even when the configuration
                // said the device was on.
                if (X64.errorFlag)
                {
                    string file = Constant.PathImageControls + "x64terminal_off.png";
                    this.TerminalImage.Pixbuf = new Gdk.Pixbuf(file);
                    this.btOnOff.Text = "Radio Base is OFF";
                    SaveX64Flag(false);
                }

            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(parentWindow, Constant.ApplicationName, exc.Message);
            }
        }

        /// <summary>
        /// Toggles the radio base, but only when the OS platform is one of the four Windows
        /// variants; on any other platform it throws the translated 8009 message, which the catch
        /// shows in an error dialog. The captions set here are literal English, unlike the
        /// translated ones in SetButtonControl.
        /// </summary>
        protected void OnBtOnOffClicked(object sender)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT || 
                    Environment.OSVersion.Platform == PlatformID.Win32S || 
                    Environment.OSVersion.Platform == PlatformID.Win32Windows ||
                    Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    if (IniFile.TerminalConfiguration.HasX64Device)
                    {
                        // Turning off closes the radio through Module1, clears the static error
                        // flag and persists the off state. RadioON keeps whatever instance it
                        // already held.
                        Module1.radio_close();
                        X64.errorFlag = false;
                        string file = Constant.PathImageControls + "x64terminal_off.png";
                        this.TerminalImage.Pixbuf = new Gdk.Pixbuf(file);
                        this.btOnOff.Text = "Radio Base is OFF";
                        SaveX64Flag(false);
                    }
                    else
                    {
                        // Turning on constructs a new X64 with the parent window and marks the
                        // device present before persisting. If X64.errorFlag is set after this
                        // branch, the check below immediately reverts the display and the
                        // persisted flag to off.
                        RadioON = new X64(parentWindow);
                        IniFile.TerminalConfiguration.HasX64Device = true;
                        string file = Constant.PathImageControls + "x64terminal_on.png";
                        this.TerminalImage.Pixbuf = new Gdk.Pixbuf(file);
                        this.btOnOff.Text = "Radio Base is ON";
                        SaveX64Flag(true);
                    }

                    if (X64.errorFlag)
                    {
                        string file = Constant.PathImageControls + "x64terminal_off.png";
                        this.TerminalImage.Pixbuf = new Gdk.Pixbuf(file);
                        this.btOnOff.Text = "Radio Base is OFF";
                        SaveX64Flag(false);
                    }
                }
                else
                {
                    throw new Exception(Language.Translate(8009)); // Only available for WINDOWS
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(parentWindow, Constant.ApplicationName, exc.Message);
            }
        }

        /// <summary>
        /// Saves the base settings, but only while the base is off. If the flag is set, an info
        /// message asks the user to turn the base off first, and nothing is written.
        /// </summary>
        protected void OnBtSaveBaseSettingsClicked(object sender)
        {
            try
            {
                if (IniFile.TerminalConfiguration.HasX64Device)
                {
                    MessageDG.ShowInfo(parentWindow, Constant.ApplicationName, "Desligue a Base antes de mudar as configurações.");
                    return;
                }
                this.labelBaseSaveStatus.Text = "";
                // useCom is true when the COM Port radio is active and false when the TCPIP radio
                // is active.
                bool useCom;

                if (this.radioComPort.Active)
                {
                    useCom = true;
                }
                else
                {
                    useCom = false;
                }

                // Convert.ToInt32 on empty or non-numeric licence text throws FormatException,
                // which the catch shows; the status label then stays empty because it was cleared
                // above. The baud rate comes from the combo's text, so "38400" becomes 38400.
                // UsePayment is not among the arguments.
                X64.SaveConfigBase(Convert.ToInt32(licenceEntry.Text), Convert.ToInt32(spinbutton1.Value), TCPIPEntry.Text, useCom, Convert.ToInt32(comboBaundRate.ActiveText));

                // Set only after SaveConfigBase returns without throwing.
                this.labelBaseSaveStatus.Text = Language.Translate(8517); // Save OK!
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(parentWindow, Constant.ApplicationName, exc.Message);
            }
        }

        /// <summary>
        /// Starts a PLU download for the terminal number typed in tab 3. When the base flag is on,
        /// the radio is closed and a fresh X64 replaces RadioON before each call; when it is off,
        /// any RadioON created earlier in this dialog is reused.
        /// </summary>
        protected void OnBtAutoDownloadPLUClicked(object sender)
        {
            try
            {
                if (IniFile.TerminalConfiguration.HasX64Device)
                {
                    Module1.radio_close();
                    RadioON = new X64(parentWindow);
                }
                if (RadioON == null)
                {
                    throw new Exception("Active o radio!");
                }
                // An empty entry gets the translated 8008 message before parsing is tried.
                if (TerminalEntryPLU.Text == "")
                {
                    throw new Exception(Language.Translate(8008));
                }

                Int32 terminalPLU = 0;
                // TryParse accepts "12" as 12. It rejects "12a" and values beyond Int32 range such
                // as "99999999999", which leads to the Portuguese error below instead of an
                // exception from the parser.
                if (Int32.TryParse(TerminalEntryPLU.Text, out terminalPLU))
                {
                    RadioON.AutoDownloadPLUs(terminalPLU);
                }
                else
                {
                    throw new Exception("O número do terminal tem não é um número inteiro!");
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(parentWindow, Constant.ApplicationName, exc.Message);
            }
        }

        /// <summary>
        /// Same flow as the plain PLU download, with the same radio reset, empty-entry and integer
        /// checks, but it calls AutoDownloadClearPLUs.
        /// </summary>
        protected void OnBtAutoDownloadCleanPLUClicked(object sender)
        {
            try
            {
                if (IniFile.TerminalConfiguration.HasX64Device)
                {
                    Module1.radio_close();
                    RadioON = new X64(parentWindow);
                }
                if (RadioON == null)
                {
                    throw new Exception("Active o radio!");
                }
                if (TerminalEntryPLU.Text == "")
                {
                    throw new Exception(Language.Translate(8008));
                }

                Int32 terminalPLU = 0;
                if (Int32.TryParse(TerminalEntryPLU.Text, out terminalPLU))
                {
                    RadioON.AutoDownloadClearPLUs(terminalPLU);
                }
                else
                {
                    throw new Exception("O número do terminal tem não é um número inteiro!");
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(parentWindow, Constant.ApplicationName, exc.Message);
            }
        }

        /// <summary>
        /// Needs no terminal number. After the same radio reset and null check, it calls
        /// RadioON.DownloadPLUs.
        /// </summary>
        protected void OnBtCreateUploadPLUClicked(object sender)
        {
            try
            {
                if (IniFile.TerminalConfiguration.HasX64Device)
                {
                    Module1.radio_close();
                    RadioON = new X64(parentWindow);
                }
                if (RadioON == null)
                {
                    throw new Exception("Active o radio!");
                }

                this.RadioON.DownloadPLUs();
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(parentWindow, Constant.ApplicationName, exc.Message);
            }
        }

        /// <summary>
        /// Sends the whole text of the message view to the terminal typed in tab 4, after the same
        /// radio reset and null check used by the PLU handlers.
        /// </summary>
        protected void OnSendMessageClicked(object sender)
        {
            try
            {
                if (IniFile.TerminalConfiguration.HasX64Device)
                {
                    Module1.radio_close();
                    RadioON = new X64(parentWindow);
                }
                if (RadioON == null)
                {
                    throw new Exception("Active o radio!");
                }

                // The buffer text is sent as is; an empty body is not rejected here.
                TextBuffer tb = this.MessageBodyTextView.Buffer;

                if (terminalEntrySendMessage.Text == "")
                {
                    throw new Exception(Language.Translate(8008));
                }
                // Unlike the PLU handlers, Convert.ToInt32 is used. "abc" raises FormatException
                // and "99999999999" raises OverflowException, and either message is shown by the
                // catch.
                Int32 terminal = Convert.ToInt32(terminalEntrySendMessage.Text);

                this.RadioON.SendMessage(terminal, tb.Text);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(parentWindow, Constant.ApplicationName, exc.Message);
            }
        }

        /// <summary>
        /// Identical to OnSendMessageClicked except that it calls SendBigMessage.
        /// </summary>
        protected void OnSendBigMessageClicked(object sender)
        {
            try
            {
                if (IniFile.TerminalConfiguration.HasX64Device)
                {
                    Module1.radio_close();
                    RadioON = new X64(parentWindow);
                }
                if (RadioON == null)
                {
                    throw new Exception("Active o radio!");
                }

                TextBuffer tb = this.MessageBodyTextView.Buffer;

                if (terminalEntrySendMessage.Text == "")
                {
                    throw new Exception(Language.Translate(8008));
                }
                Int32 terminal = Convert.ToInt32(terminalEntrySendMessage.Text);

                this.RadioON.SendBigMessage(terminal, tb.Text);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(parentWindow, Constant.ApplicationName, exc.Message);
            }
        }

        /// <summary>
        /// Writes the device flag into the terminal configuration, saves the ini file, then saves
        /// the same configuration through a TerminalProvider. Failures are only logged, with no
        /// dialog, so the on-screen state can differ from what was persisted.
        /// </summary>
        private void SaveX64Flag(Boolean ON)
        {
            try
            {
                // Both branches assign the same value, so the flag always ends up equal to ON.
                if (ON)
                {
                    IniFile.TerminalConfiguration.HasX64Device = ON;
                }
                else
                {
                    IniFile.TerminalConfiguration.HasX64Device = ON;
                }
                
                IniFile.Save();

                // The provider works on a clone of the current database.
                TerminalProvider terminalProvider = new TerminalProvider(RalnoRa.Data.Db.CurrentDatabase.Clone());
                terminalProvider.Save(IniFile.TerminalConfiguration, false);
            }
            catch (Exception exc)
            {
                Log.Write(exc.ToString());
            }
        }

		/// <summary>
		/// Builds the 600x350 window. A root Fixed with the skin background holds a NotebookXD
		/// whose four pages are each a VBox wrapping a Fixed, plus a close button. The window is
		/// left hidden for the constructor to show.
		/// </summary>
		protected void MyBuild()
		{          
            this.SetSizeRequest(600, 350);

            this.fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fix, 600, 350);


            this.Name = "XRest.x64Config";

            notebook1 = new NotebookXD();
            this.notebook1.CanFocus = true;
            this.notebook1.Name = "notebook1";

            vbox3 = new Gtk.VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            // Container child vbox3.Gtk.Box+BoxChild
                        
            this.fixed1 = new Gtk.Fixed();
            // HasWindow = false lets the Fixed draw directly on its parent instead of in its own
            // GDK window.
            this.fixed1.Name = "fixed1";
            this.fixed1.HasWindow = false;
            this.imageBack1 = new Gtk.Image();
            this.imageBack1.Name = "imageBack1";
            // Added without a position, so the background image sits at the Fixed's origin. The
            // children below are moved through their FixedChild X and Y after Add.
            this.fixed1.Add(this.imageBack1);

            this.TerminalImage = new Gtk.Image();
            this.TerminalImage.Name = "TerminalImage";
            this.fixed1.Add(this.TerminalImage);
            Gtk.Fixed.FixedChild f_termImg = ((Gtk.Fixed.FixedChild)(this.fixed1[this.TerminalImage]));
            f_termImg.X = 140;
            f_termImg.Y = 45;

            this.labelTitle1 = new Gtk.Label();
            this.labelTitle1.Name = "labelTitle1";
            this.fixed1.Add(this.labelTitle1);
            Gtk.Fixed.FixedChild f_lTitle1 = ((Gtk.Fixed.FixedChild)(this.fixed1[this.labelTitle1]));
            f_lTitle1.X = 140;
            f_lTitle1.Y = 10;

            // Position 0 with Expand and Fill off keeps the Fixed at its requested size at the top
            // of the page.
            this.vbox3.Add(this.fixed1);
            Gtk.Box.BoxChild bFix1 = ((Gtk.Box.BoxChild)(this.vbox3[this.fixed1]));
            bFix1.Position = 0;
            bFix1.Expand = false;
            bFix1.Fill = false;



            this.labelTab1 = new Gtk.Label();
            this.labelTab1.Name = "labelTab1";
            this.labelTab1.LabelProp = "Radio On/Off";
            // The tab is created from the label's current text and the VBox as page content, with
            // a null second argument.
            this.notebook1.AddNewTab(this.labelTab1.Text, null, this.vbox3);
            this.labelTab1.ShowAll();


            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            
            this.fixed2 = new Gtk.Fixed();
            this.fixed2.Name = "fixed2";
            this.fixed2.HasWindow = false;

            this.licenceEntry = new Entry();
            this.licenceEntry.CanFocus = true;
            this.licenceEntry.Name = "licenceEntry";
            this.licenceEntry.IsEditable = true;
            this.licenceEntry.InvisibleChar = '●';
            this.fixed2.Add(this.licenceEntry);
            Gtk.Fixed.FixedChild fLicenceEntry = ((Gtk.Fixed.FixedChild)(this.fixed2[this.licenceEntry]));
            fLicenceEntry.X = 190;
            fLicenceEntry.Y = 50;

            this.TCPIPEntry = new Entry();
            this.TCPIPEntry.CanFocus = true;
            this.TCPIPEntry.Name = "TCPIPEntry";
            // Default address shown until SetButtonControl loads the stored TCPIP value.
            this.TCPIPEntry.Text = "127.0.0.1";
            this.TCPIPEntry.IsEditable = true;
            this.TCPIPEntry.InvisibleChar = '●';
            this.fixed2.Add(this.TCPIPEntry);
            Gtk.Fixed.FixedChild fTCPIPEntry = ((Gtk.Fixed.FixedChild)(this.fixed2[this.TCPIPEntry]));
            fTCPIPEntry.X = 190;
            fTCPIPEntry.Y = 140;

            this.imageBack2 = new Gtk.Image();
            this.imageBack2.Name = "imageBack2";
            this.fixed2.Add(this.imageBack2);

            this.LicenceLabel = new Gtk.Label();
            this.LicenceLabel.Name = "LicenceLabel";
            // Placeholder label texts such as this one are replaced by translations in the
            // constructor.
            this.LicenceLabel.LabelProp = "label9";
            this.fixed2.Add(this.LicenceLabel);
            Gtk.Fixed.FixedChild f_LicenceLabel = ((Gtk.Fixed.FixedChild)(this.fixed2[this.LicenceLabel]));
            f_LicenceLabel.X = 25;
            f_LicenceLabel.Y = 50;

            this.BaundRateLabel = new Gtk.Label();
            this.BaundRateLabel.Name = "BaundRateLabel";
            this.BaundRateLabel.LabelProp = "label10";
            this.fixed2.Add(this.BaundRateLabel);
            Gtk.Fixed.FixedChild f_BaundRateLabel = ((Gtk.Fixed.FixedChild)(this.fixed2[this.BaundRateLabel]));
            f_BaundRateLabel.X = 25;
            f_BaundRateLabel.Y = 80;

            // Placeholder caption; the constructor sets the translated COM Port label.
            this.radioComPort = new Gtk.RadioButton("radiobutton3");
            this.radioComPort.CanFocus = true;
            this.radioComPort.Name = "radioComPort";
            this.radioComPort.Active = true;
            this.radioComPort.DrawIndicator = true;
            this.radioComPort.UseUnderline = true;
            // Starts a new radio group from an empty list. radioTCPIP joins this group below, so
            // only one of the two can be active, and COM Port is active by default.
            this.radioComPort.Group = new GLib.SList(new System.IntPtr(0));
            this.fixed2.Add(this.radioComPort);
            Gtk.Fixed.FixedChild f_radioComPort = ((Gtk.Fixed.FixedChild)(this.fixed2[this.radioComPort]));
            f_radioComPort.X = 25;
            f_radioComPort.Y = 110;           


            this.radioTCPIP = new Gtk.RadioButton("radiobutton4");
            this.radioTCPIP.CanFocus = true;
            this.radioTCPIP.Name = "radioTCPIP";
            this.radioTCPIP.DrawIndicator = true;
            this.radioTCPIP.UseUnderline = true;
            this.radioTCPIP.Group = this.radioComPort.Group;
            this.fixed2.Add(this.radioTCPIP);
            Gtk.Fixed.FixedChild f_radioTCPIP = ((Gtk.Fixed.FixedChild)(this.fixed2[this.radioTCPIP]));
            f_radioTCPIP.X = 25;
            f_radioTCPIP.Y = 140;

            this.labelBaseSaveStatus = new Gtk.Label();
            this.labelBaseSaveStatus.Name = "labelBaseSaveStatus";
            this.fixed2.Add(this.labelBaseSaveStatus);
            Gtk.Fixed.FixedChild f_labelBaseSaveStatus = ((Gtk.Fixed.FixedChild)(this.fixed2[this.labelBaseSaveStatus]));
            f_labelBaseSaveStatus.X = 190;
            f_labelBaseSaveStatus.Y = 200;

            this.labelTitle2 = new Gtk.Label();
            this.labelTitle2.WidthRequest = 350;
            this.labelTitle2.Name = "labelTitle2";
            this.labelTitle2.LabelProp = "label12";
            this.fixed2.Add(this.labelTitle2);
            Gtk.Fixed.FixedChild f_labelTitle2 = ((Gtk.Fixed.FixedChild)(this.fixed2[this.labelTitle2]));
            f_labelTitle2.X = 25;
            f_labelTitle2.Y = 10;

            // The item order is relied on elsewhere: SetButtonControl maps index 0 to 19200 and
            // index 1 to 38400, and the save handler parses ActiveText.
            this.comboBaundRate = Gtk.ComboBox.NewText();
            this.comboBaundRate.AppendText("19200");
            this.comboBaundRate.AppendText("38400");
            this.comboBaundRate.WidthRequest = 160;
            this.comboBaundRate.Name = "comboBaundRate";
            this.fixed2.Add(this.comboBaundRate);
            Gtk.Fixed.FixedChild f_comboBaundRate = ((Gtk.Fixed.FixedChild)(this.fixed2[this.comboBaundRate]));
            f_comboBaundRate.X = 190;
            f_comboBaundRate.Y = 80;

            // COM port selector with a range of 1 to 100 and a step of 1; Numeric blocks non-digit
            // input.
            this.spinbutton1  = new Gtk.SpinButton(1, 100, 1);
            this.spinbutton1.HeightRequest = 26;
            this.spinbutton1.CanFocus = true;
            this.spinbutton1.Name = "spinbutton1";
            this.spinbutton1.Adjustment.PageIncrement = 1;
            this.spinbutton1.ClimbRate = 1;
            this.spinbutton1.Numeric = true;
            this.spinbutton1.Value = 1;
            this.fixed2.Add(this.spinbutton1);
            Gtk.Fixed.FixedChild f_spinbutton1 = ((Gtk.Fixed.FixedChild)(this.fixed2[this.spinbutton1]));
            f_spinbutton1.X = 190;
            f_spinbutton1.Y = 110;

            // Caption from translation 38623, placed directly at (25,170) with Put instead of Add
            // plus a FixedChild.
            this._cbUsePayment = new Gtk.CheckButton(Language.Translate(38623));
            this.fixed2.Put(this._cbUsePayment, 25, 170);
            
            // Packed like tab 1, at position 0 without expand or fill.
            this.vbox2.Add(this.fixed2);
            Gtk.Box.BoxChild f_fixed2 = ((Gtk.Box.BoxChild)(this.vbox2[this.fixed2]));
            f_fixed2.Position = 0;
            f_fixed2.Expand = false;
            f_fixed2.Fill = false;


            this.labelTab2 = new Gtk.Label();
            this.labelTab2.Name = "labelTab2";
            this.labelTab2.LabelProp = "Configurations";
            this.notebook1.AddNewTab(this.labelTab2.Text, null, this.vbox2);
            this.labelTab2.ShowAll();

           
            this.vbox7 = new Gtk.VBox();
            this.vbox7.Name = "vbox7";
            this.vbox7.Spacing = 6;
            // Container child vbox7.Gtk.Box+BoxChild
            
            this.fixed3 = new Gtk.Fixed();
            this.fixed3.Name = "fixed3";
            this.fixed3.HasWindow = false;

            this.imageBack3 = new Gtk.Image();
            this.imageBack3.Name = "imageBack3";
            this.fixed3.Add(this.imageBack3);

            this.labelTitle3 = new Gtk.Label();
            this.labelTitle3.WidthRequest = 350;
            this.labelTitle3.Name = "labelTitle3";
            this.labelTitle3.LabelProp = "label13";
            this.fixed3.Add(this.labelTitle3);
            Gtk.Fixed.FixedChild f_labelTitle3 = ((Gtk.Fixed.FixedChild)(this.fixed3[this.labelTitle3]));
            f_labelTitle3.X = 25;
            f_labelTitle3.Y = 10;

            this.terminalLabel1 = new Gtk.Label();
            this.terminalLabel1.Name = "terminalLabel1";
            this.terminalLabel1.LabelProp = "label14";
            this.fixed3.Add(this.terminalLabel1);
            Gtk.Fixed.FixedChild f_terminalLabel1 = ((Gtk.Fixed.FixedChild)(this.fixed3[this.terminalLabel1]));
            f_terminalLabel1.X = 25;
            f_terminalLabel1.Y = 52;
                        
            this.TerminalEntryPLU = new Entry();
            this.TerminalEntryPLU.CanFocus = true;
            this.TerminalEntryPLU.Name = "TerminalEntryPLU";
            this.TerminalEntryPLU.IsEditable = true;
            this.TerminalEntryPLU.InvisibleChar = '●';
            this.fixed3.Add(this.TerminalEntryPLU);
            Gtk.Fixed.FixedChild f_TerminalEntryPLU = ((Gtk.Fixed.FixedChild)(this.fixed3[this.TerminalEntryPLU]));
            f_TerminalEntryPLU.X = 120;
            f_TerminalEntryPLU.Y = 50;

            this.vbox7.Add(this.fixed3);
            Gtk.Box.BoxChild bFix3 = ((Gtk.Box.BoxChild)(this.vbox7[this.fixed3]));
            bFix3.Position = 0;
            bFix3.Expand = false;
            bFix3.Fill = false;

            this.labelTab3 = new Gtk.Label();
            this.labelTab3.Name = "labelTab3";
            this.labelTab3.LabelProp = "Download PLUS";
            this.notebook1.AddNewTab(this.labelTab3.Text, null, this.vbox7);
            this.labelTab3.ShowAll();

           
            this.vbox8 = new Gtk.VBox();
            this.vbox8.Name = "vbox8";
            this.vbox8.Spacing = 6;

            this.fixed4 = new Gtk.Fixed();
            this.fixed4.Name = "fixed4";
            this.fixed4.HasWindow = false;
            
            this.imageBack4 = new Gtk.Image();
            this.imageBack4.Name = "imageBack4";
            this.fixed4.Add(this.imageBack4);
            
            this.labelTitle4 = new Gtk.Label();
            this.labelTitle4.WidthRequest = 350;
            this.labelTitle4.Name = "labelTitle4";
            this.labelTitle4.LabelProp = "label15";
            this.fixed4.Add(this.labelTitle4);
            Gtk.Fixed.FixedChild f_labelTitle4 = ((Gtk.Fixed.FixedChild)(this.fixed4[this.labelTitle4]));
            f_labelTitle4.X = 25;
            f_labelTitle4.Y = 10;
            
            this.terminalLabel2 = new Gtk.Label();
            this.terminalLabel2.Name = "terminalLabel2";
            this.terminalLabel2.LabelProp = "label16";
            this.fixed4.Add(this.terminalLabel2);
            Gtk.Fixed.FixedChild f_terminalLabel2 = ((Gtk.Fixed.FixedChild)(this.fixed4[this.terminalLabel2]));
            f_terminalLabel2.X = 25;
            f_terminalLabel2.Y = 50;            
            
            this.terminalEntrySendMessage = new Entry();
            this.terminalEntrySendMessage.CanFocus = true;
            this.terminalEntrySendMessage.Name = "terminalEntrySendMessage";
            this.terminalEntrySendMessage.IsEditable = true;
            this.terminalEntrySendMessage.InvisibleChar = '●';
            this.fixed4.Add(this.terminalEntrySendMessage);
            Gtk.Fixed.FixedChild f_terminalEntrySendMessage = ((Gtk.Fixed.FixedChild)(this.fixed4[this.terminalEntrySendMessage]));
            f_terminalEntrySendMessage.X = 120;
            f_terminalEntrySendMessage.Y = 50;
            
            this.messageBodyLabel = new Gtk.Label();
            this.messageBodyLabel.WidthRequest = 350;
            this.messageBodyLabel.Name = "messageBodyLabel";
            this.messageBodyLabel.LabelProp = "label17";
            this.fixed4.Add(this.messageBodyLabel);
            Gtk.Fixed.FixedChild f_messageBodyLabel = ((Gtk.Fixed.FixedChild)(this.fixed4[this.messageBodyLabel]));
            f_messageBodyLabel.X = 25;
            f_messageBodyLabel.Y = 90;
            
            // The text view sits in a 350x100 scrolled window so long message bodies scroll
            // instead of growing the dialog.
            this.GtkScrolledWindow1 = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow1.WidthRequest = 350;
            this.GtkScrolledWindow1.HeightRequest = 100;
            this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
            this.GtkScrolledWindow1.ShadowType = Gtk.ShadowType.In;
            this.MessageBodyTextView = new Gtk.TextView();
            this.MessageBodyTextView.CanFocus = true;
            this.MessageBodyTextView.Name = "MessageBodyTextView";
            this.GtkScrolledWindow1.Add(this.MessageBodyTextView);
            this.fixed4.Add(this.GtkScrolledWindow1);
            Gtk.Fixed.FixedChild w = ((Gtk.Fixed.FixedChild)(this.fixed4[this.GtkScrolledWindow1]));
            w.X = 25;
            w.Y = 110;


            // Only Position is set for this page, so Expand and Fill keep their packing defaults,
            // unlike the other three pages.
            this.vbox8.Add(this.fixed4);
            Gtk.Box.BoxChild bFix4 = ((Gtk.Box.BoxChild)(this.vbox8[this.fixed4]));
            bFix4.Position = 0;


            this.labelTab4 = new Gtk.Label();
            this.labelTab4.Name = "labelTab4";
            this.labelTab4.LabelProp = "Send Message";
            this.notebook1.AddNewTab(this.labelTab4.Text, null, this.vbox8);
            this.labelTab4.ShowAll();

            this.fix.Put(this.notebook1, 10, 10);


            // The close button reuses OnDeleteEvent with null args, so closing by button or by
            // window manager leads to the same TerminalUI handoff.
            XDctrButtonWT closeBt = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
            closeBt.SetSizeRequest(100, 45);
            this.fix.Put(closeBt, 470, 280);

            closeBt.Clicked += delegate(XDctrButtonWT bt)
            {
                OnDeleteEvent(closeBt, null);
            };


            this.Add(this.fix);
            // Shows the widget tree but hides the window itself; the constructor's final ShowAll
            // makes the dialog visible once setup is complete.
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            this.Hide();            
		}
	}
}
