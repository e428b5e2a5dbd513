/*
 * Modal, undecorated dialog for editing one terminal's global business data text and choosing
 * which stored licence that terminal uses. The constructor builds the widgets, loads the stored
 * configuration into the editor and fills the licence combo from the licence manager. Each edit
 * redraws a read-only style preview with licence info substituted. Saving validates the text,
 * writes it to the stored configuration and to a global variable, assigns or clears the terminal's
 * licence, then closes. A .lic file can also be imported, stored and assigned, and when the edited
 * terminal is this machine's own, it is installed and the application shuts down.
 */
using System;
using System.Collections.Generic;

using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.License;
using XRest;


namespace XRest {
    /// <summary>
    /// Works on the terminal passed to the constructor, not necessarily the one the program runs
    /// on, which is why several steps compare its Id with IniFile.Terminal.
    /// </summary>
    public class LicenseUI : Gtk.Window {
        Gtk.Window _parentWindow;
        /// <summary>
        /// Fixed size shared by the window request, the background painter and the main VBox, so
        /// all three stay the same size.
        /// </summary>
        private int _formHeight = 470;
        private int _formWidth = 670;

        #region --- components declaration
        private Gtk.Fixed fix;

        private Gtk.VBox mainVBox;
        private Gtk.Label labelTitle;
        private Gtk.Label labelLicenseInUse;
        private NotebookXD notebook1;
        private Gtk.ComboBox comboLicense;
        private XDctrButtonWT buttonLicense;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TextView txtConfig;
        private NotebookXD notebook2;
        private Gtk.ScrolledWindow GtkScrolledWindow1;
        private Gtk.TextView txtPreview;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonValidate;
        private XDctrButtonWT buttonClose;
        private XDctrButtonWT buttonSave;
        /// <summary>
        /// Last text control that gained focus through ActivateKeyboard; OpenKeyboard reads it to
        /// know which control the on-screen keyboard should edit.
        /// </summary>
        private object currentFocusedObject = null;
        private XConfigBE xconf;
        private LicenceManager _licenseManager;
        /// <summary>
        /// Mirrors the combo rows: index 0 is the translated "none" entry and the rest are licence
        /// identifiers, so a combo index can be used directly as a list index.
        /// </summary>
        private List<string> _licenseList;
        private TerminalBE _terminal;
        #endregion --- component declaration

        /// <summary>
        /// The terminal must be stored before MyBuild runs, because the title label is built from
        /// its Description or Id.
        /// </summary>
        public LicenseUI(Gtk.Window parent, TerminalBE terminal) : base(Gtk.WindowType.Toplevel) {
            _parentWindow = parent;
            _terminal = terminal;
            this.MyBuild();
            // Reads the configuration with IniFile.ConfigID and copies its BusinessDataGlobal text
            // into the editor, which also fires the buffer's Changed handler.
            XConfigMemoryHelper dal = new XConfigMemoryHelper();
            xconf = dal.Get(IniFile.ConfigID);
            txtConfig.Buffer.Text = xconf.BusinessDataGlobal;
            this.UpdatePreview();

            // The manager has to exist before UpdateLicensesList, which reads the repository and
            // the current assignment through it.
            _licenseManager = new LicenceManager();
            this.UpdateLicensesList();

            if(null == _terminal) {
                OnDeleteEvent(this, null);
            }
        }

        /// <summary>
        /// Builds the whole widget tree on a Gtk.Fixed, wires every handler and shows the window;
        /// txtConfig and comboLicense must exist here because the constructor fills them
        /// afterwards.
        /// </summary>
        private void MyBuild() {
            this.Name = "XRest.LicenseUI";
            this.Title = Language.Translate(1077);
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;
            this.Decorated = false;
            this.BorderWidth = 3;
            this.Resizable = false;
            this.AllowGrow = false;
            this.TransientFor = _parentWindow;
            this.WidthRequest = _formWidth;
            this.HeightRequest = _formHeight;
            this.fix = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fix, _formWidth, _formHeight);
            this.Add(this.fix);

            //components
            mainVBox = new Gtk.VBox();
            mainVBox.Spacing = 6;
            // Only the border is scaled with ViewUtils; the fixed pixel sizes of the text areas
            // and combo are not.
            mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            mainVBox.HeightRequest = _formHeight;
            mainVBox.WidthRequest = _formWidth;
 
            #region --- Title ---
            Gtk.HBox hBox00 = new Gtk.HBox();
            // Falls back to the numeric Id when the description is null or empty, e.g. an Id of 3
            // with no description gives "<title> - 3".
            labelTitle = new Gtk.Label(Language.Translate(1077) + " - " + (string.IsNullOrEmpty(_terminal.Description) ? _terminal.Id.ToString() : _terminal.Description));
            labelTitle.Xalign = 0f;
            SkinUtilsUI.Font.SetLabelFontColor(labelTitle, "");
            SkinUtilsUI.Font.SetLabelFont(this.labelTitle, false, SkinUtilsUI.Font.FontSize.H2);
            hBox00.PackStart(labelTitle, false, false, 6);

            mainVBox.PackStart(hBox00, false, false, 6);
            #endregion --- Title ---

            #region --- selection ---
            Gtk.VBox licenseSelection = new Gtk.VBox();

            // header : label
            Gtk.HBox licenseSelectHeaderLabelHBox = new Gtk.HBox();

            labelLicenseInUse = new Gtk.Label(Language.Translate(40338));
            labelLicenseInUse.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFontColor(labelLicenseInUse, "");
            SkinUtilsUI.Font.SetLabelFont(labelLicenseInUse, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            licenseSelectHeaderLabelHBox.PackStart(labelLicenseInUse, false, false, 6);

            licenseSelection.PackStart(licenseSelectHeaderLabelHBox, false, false, 6);

            // selection combobox
            Gtk.HBox licenseSelectionBox = new Gtk.HBox();

            // A text combo whose rows are replaced wholesale by UpdateLicensesList.
            comboLicense = Gtk.ComboBox.NewText();
            
            comboLicense.WidthRequest = 250;
            licenseSelectionBox.PackStart(comboLicense, false, false, 6);

            licenseSelection.PackStart(licenseSelectionBox, false, false, 6);

            mainVBox.PackStart(licenseSelection, false, false, 6);

            #endregion --- selection ---

            #region --- preview ---
            Gtk.HBox hBox = new Gtk.HBox();

            this.notebook1 = new NotebookXD();

            notebook1.CanFocus = true;

            this.GtkScrolledWindow = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow.WidthRequest = 300;
            this.GtkScrolledWindow.HeightRequest = 200;
            this.txtConfig = new Gtk.TextView();
            this.txtConfig.CanFocus = true;
            // Only the config editor is hooked to ActivateKeyboard, so focusing it is what enables
            // the keyboard button.
            this.txtConfig.FocusInEvent += ActivateKeyboard;
            this.txtConfig.Buffer.Changed += OnTxtConfigChanged;
            this.GtkScrolledWindow.Add(txtConfig);

            this.notebook1.AddNewTab(Language.Translate(4114),null,this.GtkScrolledWindow);

            hBox.PackStart(notebook1, false, false, 6);
          
            this.notebook2 = new NotebookXD();

            notebook2.CanFocus = true;

            this.GtkScrolledWindow1 = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow1.WidthRequest = 300;
            this.GtkScrolledWindow1.HeightRequest = 200;
            this.txtPreview = new Gtk.TextView();
            this.txtPreview.CanFocus = true;

            this.GtkScrolledWindow1.Add(txtPreview);

            this.notebook2.AddNewTab(Language.Translate(4115), null, this.GtkScrolledWindow1);

            hBox.PackStart(notebook2, false, false, 6);

            mainVBox.PackStart(hBox, false, true, 6);
            #endregion --- preview ---

            #region --- botoes ---
            Gtk.HBox hBox5 = new Gtk.HBox();
            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboardButton.Clicked += OpenKeyboard;
            hBox5.PackStart(keyboardButton, false, false, 6);

            // An empty expanding Fixed takes the free space, leaving the keyboard button on the
            // left and pushing the other buttons to the right.
            hBox5.PackStart(new Gtk.Fixed(), true, true, 6);

            buttonLicense = new XDctrButtonWT(ButtonType.Selected);
            buttonLicense.Text = Language.Translate(38277);
            buttonLicense.Clicked += OnButtonNewLicenseClicked;
            hBox5.PackStart(buttonLicense, false, false, 6);

            buttonValidate = new XDctrButtonWT(ButtonType.Accept);
            buttonValidate.Text = Language.Translate(4116);
            buttonValidate.Clicked += OnButtonValidateClicked;
            hBox5.PackStart(buttonValidate, false, false, 6);

            buttonClose = new XDctrButtonWT(ButtonType.Cancel);
            buttonClose.Clicked += OnButtonCloseClicked;
            hBox5.PackStart(buttonClose, false, false, 6);

            buttonSave = new XDctrButtonWT(ButtonType.Save);
            buttonSave.Clicked += OnButtonSaveClicked;
            hBox5.PackStart(buttonSave, false, false, 6);

            mainVBox.PackStart(hBox5, false, false, 6);
            #endregion --- botoes ---

            
            this.fix.Put(this.mainVBox, 0, 0);
            
            // The window-manager close goes through the same handler as the close and save
            // buttons.
            this.DeleteEvent += new Gtk.DeleteEventHandler(OnDeleteEvent);
            this.ShowAll();
        }
      
        /// <summary>
        /// Keeps the preview in step with every change to the config buffer, including the
        /// programmatic set in the constructor.
        /// </summary>
        protected void OnTxtConfigChanged(object sender, EventArgs e) {
            this.UpdatePreview();
        }
      
        /// <summary>
        /// Also called directly with null args; the args are never read, so that is fine. The
        /// parent is reshown only when its Name is "XRest.TerminalUI", then this window is
        /// destroyed.
        /// </summary>
        protected void OnDeleteEvent(object o, Gtk.DeleteEventArgs args) {
            Gtk.Window tempWin = this._parentWindow;
            if (tempWin != null &&tempWin.Name == "XRest.TerminalUI") {
                tempWin.ShowAll();
            }

            this.Destroy();
        }

        protected void OnButtonCloseClicked(XDctrButtonWT o) {
            OnDeleteEvent(this, null);
        }

        /// <summary>
        /// Validates first and returns without saving or closing if the text is rejected, so
        /// neither the configuration nor the licence assignment changes.
        /// </summary>
        protected void OnButtonSaveClicked(XDctrButtonWT o) {
            XConfigMemoryHelper dal = new XConfigMemoryHelper();
             
            if(!FunctionValidation.ValidateBusinessDataGlobal(txtConfig.Buffer.Text)) {
                // The help text gets three extra placeholder lines only for client country codes
                // 238, 244 and 258.
                string message = Language.Translate(13000) + "\n" + Language.Translate(13001) + "\n" + Language.Translate(13002) + "\n" + Language.Translate(13003)
                    + "\n" + (SolroMex.ClientCountryCode == 238 || SolroMex.ClientCountryCode == 244 || SolroMex.ClientCountryCode == 258 ? "[$LIC_ADDRESS]\n[$LIC_POSTALCODE]\n[$LIC_CITY]\n" : string.Empty)
                    + Language.Translate(13004);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, message);
                return;
            }

            // Reloads the stored configuration rather than reusing the constructor's copy, so only
            // BusinessDataGlobal is overwritten on the freshly read object before saving.
            this.xconf = dal.Get(IniFile.ConfigID);
          
            xconf.BusinessDataGlobal = txtConfig.Buffer.Text;
            dal.Save(xconf,false);
            // Updates the in-memory global as well, so code reading GlobalVars sees the new text
            // without reloading the configuration.
            RalnoRa.Utils.GlobalVars.BusinessDataGlobal = txtConfig.Buffer.Text;

            // Active 0 is the "none" row and -1 means no row is selected; both clear the
            // assignment. Any higher index maps to the same position in _licenseList, e.g. row 2
            // is the second licence from the repository.
            if (comboLicense.Active > 0) {
                _licenseManager.AssignTerminal(_licenseList[comboLicense.Active], _terminal.Id);
            } else {
                _licenseManager.ClearAssignment(_terminal.Id);
            }

            OnDeleteEvent(this, null);
        }

        /// <summary>
        /// Runs the text through ReplaceLicenseInfo, splits on '\n' and keeps every line not
        /// starting with "&lt;&lt;", each ending in a newline; a result of "A\n&lt;&lt;x\nB" shows
        /// as "A\nB\n".
        /// </summary>
        public void UpdatePreview() {
            string header = RalnoRa.Utils.SolroMex.ReplaceLicenseInfo(txtConfig.Buffer.Text);
            string[] lines = header.Split('\n');
            string preview = "";
            for(int i=0;i<lines.Length;i++) {
                if (!lines[i].StartsWith("<<")) {
                    preview += lines[i] + "\n";
                }
            }

            this.txtPreview.Buffer.Text = preview;
        }


        /// <summary>
        /// Rebuilds the combo from the licence repository and selects the terminal's assigned
        /// licence if it is in the list.
        /// </summary>
        public void UpdateLicensesList() {
            _licenseList = _licenseManager.GetAllLicenceRepository();
            // Inserting the placeholder first keeps combo indices and list indices aligned, which
            // OnButtonSaveClicked relies on.
            _licenseList.Insert(0, Language.Translate(38270));

            comboLicense.Clear();

            // prevents the "A null store was passed in, but no column types were given." error
            Gtk.CellRendererText cell = new Gtk.CellRendererText();
            // Clear removes the cell renderers, so a new text renderer and an empty one-column
            // string store are attached before rows are appended.
            comboLicense.PackStart(cell, false);
            comboLicense.AddAttribute(cell, "text", 0);
            Gtk.ListStore store = new Gtk.ListStore(typeof(string));
            comboLicense.Model = store;

            for (int i = 0; i < _licenseList.Count; i++) {
                comboLicense.AppendText(_licenseList[i]);
            }

            // If nothing is assigned or the id is not in the list, no row is made active and a
            // later save clears the assignment.
            string assignedLicenseId = _licenseManager.GetForTerminal(_terminal.Id);
            if(!string.IsNullOrEmpty(assignedLicenseId)) {
                for(int i=0;i<_licenseList.Count; i++) {
                    if(_licenseList[i]==assignedLicenseId) {
                        comboLicense.Active = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Imports a licence file chosen by the user; the dialog is destroyed whatever the
        /// response.
        /// </summary>
        public void AddNewLicense() {
            Gtk.FileChooserDialog filechooser = new Gtk.FileChooserDialog("Licence", this, Gtk.FileChooserAction.Open);
            filechooser.Modal = true;
            filechooser.TransientFor = this;
            filechooser.TypeHint = Gdk.WindowTypeHint.Utility;
            filechooser.AddButton(Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);
            filechooser.AddButton(Gtk.Stock.Open, Gtk.ResponseType.Ok);
            filechooser.Filter = new Gtk.FileFilter();
            // Only files matching *.lic are offered, and only one can be picked.
            filechooser.Filter.AddPattern("*.lic");
            filechooser.SelectMultiple = false;

            if (filechooser.Run() == (int)Gtk.ResponseType.Ok) {
                LicenceData licenseData = RalnoRa.Utils.SolroMex.LoadToPreview(filechooser.Filename);
                // Rejects a file that cannot be loaded or whose Program is XDProg.ProgramD with
                // the same message used for failures below.
                if (null != licenseData && licenseData.Program != XDProg.ProgramD) {
                    try {
                        // Installs the licence locally only when the edited terminal is the one
                        // this program runs on; other terminals just get the database record and
                        // assignment.
                        if(IniFile.Terminal == _terminal.Id) {
                            Function.InstallNewLicence(filechooser.Filename);
                        }

                        _licenseManager.SaveLicenceToDatabase(filechooser.Filename);
                        _licenseManager.AssignTerminal(licenseData.Number, _terminal.Id);

                        // For the local terminal the user is told and the application shuts down
                        // instead of refreshing the list; for others the combo is rebuilt to show
                        // the new licence.
                        if (IniFile.Terminal == _terminal.Id) {
                            MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(13007));
                            Shutdown.Now(false);
                        } else {
                            this.UpdateLicensesList();
                        }
                    } catch(Exception) {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14480));
                    }
                } else {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14480));
                }
            }

            filechooser.Destroy();
        }

        /// <summary>
        /// Checks the text only and saves nothing; unlike the save path, its message leaves out the
        /// country-specific placeholder lines.
        /// </summary>
        protected void OnButtonValidateClicked(XDctrButtonWT o) {
            if (FunctionValidation.ValidateBusinessDataGlobal(txtConfig.Buffer.Text)) {
                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(13006));
            } else {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13000) + "\n" + Language.Translate(13001) + "\n" + Language.Translate(13002) + "\n" + Language.Translate(13003));
            }
        }

        /// <summary>
        /// Catches what the inner handler does not, such as errors from the file chooser or from
        /// loading the preview, logs them and shows a generic message.
        /// </summary>
        protected void OnButtonNewLicenseClicked(XDctrButtonWT o) {
            try {
                this.AddNewLicense();
            } catch (Exception e) {
                Log.Write(e);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13008));
            }
        }

        /// <summary>
        /// Disables the keyboard button, then re-enables it and remembers the sender only when it
        /// is exactly an Entry, TextView or FormatedEntryWT and has focus; the exact type test does
        /// not match subclasses.
        /// </summary>
        protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args) {
            keyboardButton.Sensitive = false;
            if (sender.GetType() == typeof(Gtk.Entry) && ((sender as Gtk.Entry)).IsFocus) {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
            if (sender.GetType() == typeof(Gtk.TextView) && ((sender as Gtk.TextView)).IsFocus) {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
            if (sender.GetType() == typeof(FormatedEntryWT) && ((sender as FormatedEntryWT)).IsFocus) {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }

        /// <summary>
        /// Opens the on-screen keyboard for the remembered control when it is exactly an Entry or a
        /// TextView; any other remembered type, or none, does nothing.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT o) {
            if (currentFocusedObject != null) {
                if (currentFocusedObject.GetType() == typeof(Gtk.Entry)) {
                    Gtk.Entry tempEntry = currentFocusedObject as Gtk.Entry;
                    // The keyboard window receives the control by ref so it can edit that
                    // control's text.
                    KeyboardWT win = new KeyboardWT(this, ref tempEntry, false, true);
                    this.ShowAll();
                } else if (currentFocusedObject.GetType() == typeof(Gtk.TextView)) {
                    Gtk.TextView tempTxt = currentFocusedObject as Gtk.TextView;
                    KeyboardWT win = new KeyboardWT(this, ref tempTxt, false, true);
                    win.Modal = true;
                }
            }
        }
    }
}
