/*
 * Lets the user set which printer driver, port, report layout and copy count are used to print one
 * document type, in a modal, undecorated GTK window. The constructor loads the terminal list,
 * builds the widgets, and then calls CleanUp. CleanUp resets the form and calls LoadList, which
 * picks a print function name from the document type's invoice type and fills the grid from the
 * provider. Activating a grid row copies it into the edit fields and makes it the current row; New
 * clears the form and Delete removes the current row. Save checks the form, deletes the stored
 * configuration for the function, document type and printer code, and then writes every listed
 * row, plus the edited one, back through repeated Insert calls. Closing calls
 * MainWindow.InitializePrintSystem(null) before destroying the window.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;
using System.IO.Ports;
using System.Drawing.Printing;

namespace XRest {
    /// <summary>
    /// Edit window for the printer configuration of a single XConfigDocumentsTypesBE, passed in at
    /// construction and fixed for the window's lifetime.
    /// </summary>
    public class DocumentsPrintersUI : Window {

        private readonly DocumentsPrintersProvider _printerControl;
        private DataGridList<XConfigDocumentsPrintersBE> _datagridPrinters;
        /// <summary>
        /// Rows shown in the grid; LoadList replaces this list object on every reload, and Save
        /// reads it back to rewrite storage.
        /// </summary>
        private List<XConfigDocumentsPrintersBE> _listPrinters;
        /// <summary>
        /// Order matches the items of cmbTerminals, so a combo index can be used directly as an
        /// index into this list.
        /// </summary>
        private List<TerminalBE> _listTerminals;
        private XConfigDocumentsTypesBE _docType;
        /// <summary>
        /// The row last activated in the grid; null means the form describes a new entry.
        /// </summary>
        private XConfigDocumentsPrintersBE _currentPrinterBE;
        /// <summary>
        /// Set by LoadList to "RECEIPT", "SCONTA" or "FCONTA_N" and used by Save as the function
        /// name of every row written.
        /// </summary>
        private String _currentFunction = "";
        private TerminalProvider terminalProvider;
        private Window _parentForm;
        private Fixed fix;
        private VBox mainVBox;
        private XDctrButtonWT buttonNewPrinter;
        private XDctrButtonWT buttonDeletePrinter;
        private XDctrButtonWT buttonSavePrinter;
        private EntryXD txtPrinterTerminal;
        private ComboBox cmbDriver;
        private ComboBoxEntry cmbPort;
        private EntryXD txtDok;
        private EntryXD txtCopies;
        private ComboBox cmbTerminals;
        private CheckBoxXD chkSaveDocuments;

        /// <summary>
        /// The order is required: terminals must be loaded before MyBuild fills the terminal combo
        /// from them, and MyBuild must create the widgets and grid before CleanUp writes to them.
        /// </summary>
        public DocumentsPrintersUI(Window parent, XConfigDocumentsTypesBE docType) : base(WindowType.Toplevel) {
            this._parentForm = parent;
            this._printerControl = new DocumentsPrintersProvider();
            this._docType = docType;
            this._listPrinters = new List<XConfigDocumentsPrintersBE>();
            this.terminalProvider = new TerminalProvider();
            this._listTerminals = this.terminalProvider.GetAll();

            this.MyBuild();

            this.CleanUp();
        }
        
        public void MyBuild() {
            int _formWidth = ViewUtils.scale(600);
            int _forHeight = ViewUtils.scaleHeight(550);

            this.Name = "XRest.DocumentsPrintersUI";
            this.Title = string.Format("Impressoras por Documentos");
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.Modal = true;
            this.Decorated = false;
            this.BorderWidth = 3;
            this.Resizable = false;
            this.AllowGrow = false;
            this.TransientFor = this._parentForm;

            this.WidthRequest = _formWidth;
            this.HeightRequest = _forHeight;

            this.DeleteEvent += new DeleteEventHandler(this.OnDeleteEvent);

            this.fix = new Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, _formWidth, _forHeight);

            this.Add(fix);

            this.mainVBox = new VBox();
            mainVBox.Spacing = 6;
            mainVBox.BorderWidth = (uint)ViewUtils.scale(10);
            mainVBox.WidthRequest = _formWidth;
            mainVBox.HeightRequest = _forHeight;
            this.fix.Put(mainVBox, 0, 0);

            HBox topHbox = new HBox();
            Label _lblDocTypeName = new Label();
            SkinUtilsUI.Font.SetLabelFont(_lblDocTypeName);
            SkinUtilsUI.Font.SetLabelFontColor(_lblDocTypeName);
            // Header shows a translated caption followed by the document type's KeyId and
            // Description, e.g. "<caption> 3 - Invoice".
            _lblDocTypeName.Text = Language.Translate(15046) + " " + this._docType.KeyId + " - " + this._docType.Description;
            topHbox.PackStart(_lblDocTypeName);
            this.mainVBox.PackStart(topHbox, false, true, 6);

            HBox terminalHbox = new HBox();
            Label streminal = new Label(Language.Translate(20038) + " : ");
            SkinUtilsUI.Font.SetLabelFont(streminal);
            SkinUtilsUI.Font.SetLabelFontColor(streminal);
            terminalHbox.PackStart(streminal, false, false, 6);

            // Stays -1 when no terminal's Id equals IniFile.Terminal, which leaves the combo with
            // no active item; Save then treats the terminal as 0 and refuses.
            int _selectTerminal = -1;
            this.cmbTerminals = Gtk.ComboBox.NewText();
            // Items are appended in list order, e.g. "[2] Bar" for Id 2, which keeps combo indexes
            // aligned with _listTerminals.
            for (int i = 0; i < this._listTerminals.Count; i++) {
                TerminalBE terminalBE = this._listTerminals[i];
                this.cmbTerminals.AppendText("[" + terminalBE.Id.ToString() + "] " + terminalBE.Description);
                if(terminalBE.Id == IniFile.Terminal) {
                    _selectTerminal = i;
                }
            }
            this.cmbTerminals.Active = _selectTerminal;
            this.cmbTerminals.WidthRequest = ViewUtils.scale(200);
            terminalHbox.PackStart(this.cmbTerminals, false, false, 6);

            // A windowless Fixed that expands to take the leftover width, keeping the label and
            // combo at their natural size on the left.
            Fixed fixPaddingWindow = new Fixed();
            fixPaddingWindow.HasWindow = false;
            terminalHbox.PackStart(fixPaddingWindow, true, true, 6);

            this.mainVBox.PackStart(terminalHbox, false, true, 6);

            HBox centerHboxNotebook = new HBox();
            NotebookXD notebookControl = new NotebookXD();
            notebookControl.BackgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;

            VBox tabVBox = new VBox();
            tabVBox.Spacing = 6;

            // Label widths (50, 125, 125, 125, 80) match the widths of the value widgets packed
            // below, so each caption sits above its field.
            HBox hboxLabels = new HBox();

            Label _lblLabels1 = new Label(Language.Translate(20038));
            _lblLabels1.WidthRequest = ViewUtils.scale(50);
            hboxLabels.PackStart(_lblLabels1, false, false, 6);
            Label _lblLabels2 = new Label(Language.Translate(4084));
            _lblLabels2.WidthRequest = ViewUtils.scale(125);
            hboxLabels.PackStart(_lblLabels2, false, false, 6);
            Label _lblLabels3 = new Label(Language.Translate(4085));
            _lblLabels3.WidthRequest = ViewUtils.scale(125);
            hboxLabels.PackStart(_lblLabels3, false, false, 6);
            Label _lblLabels4 = new Label(Language.Translate(4086));
            _lblLabels4.WidthRequest = ViewUtils.scale(125);
            hboxLabels.PackStart(_lblLabels4, false, false, 6);
            Label _lblLabels5 = new Label(Language.Translate(4087));
            _lblLabels5.WidthRequest = ViewUtils.scale(80);
            hboxLabels.PackStart(_lblLabels5, false, false, 6);

            HBox hboxValues = new HBox();
            this.txtPrinterTerminal = new EntryXD();
            this.txtPrinterTerminal.Format = EntryXD.FormatType.Integer;
            this.txtPrinterTerminal.AcceptsNegativeSignal = false;
            this.txtPrinterTerminal.WidthRequest = ViewUtils.scale(50);
            hboxValues.PackStart(this.txtPrinterTerminal, false, false, 6);

            // Drivers are appended in list order, so the combo index doubles as PrinterDriverId
            // both when a row is loaded and when one is saved.
            this.cmbDriver = Gtk.ComboBox.NewText();
            this.cmbDriver.WidthRequest = ViewUtils.scale(125);
            for (int i = 0; i < GlobalVars.KitchenPrintersDriversList.Length; i++)  {
                this.cmbDriver.AppendText(GlobalVars.KitchenPrintersDriversList[i]);
            }
            hboxValues.PackStart(this.cmbDriver, false, false, 6);

            // An editable combo, so a port that is not listed can still be typed. It offers
            // installed printer names, then serial port names, then device names that depend on
            // the platform.
            this.cmbPort = Gtk.ComboBoxEntry.NewText();
            this.cmbPort.WidthRequest = ViewUtils.scale(125);
            for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; i++) {
                this.cmbPort.AppendText(PrinterSettings.InstalledPrinters[i]);
            }
            String[] allSerialPorts = SerialPort.GetPortNames();
            for (int j = 0; j < allSerialPorts.Length; j++) {
                this.cmbPort.AppendText(allSerialPorts[j]);
            }

            // On Windows platforms this adds LPT1 to LPT5 and USB001 to USB005 (i = 0 gives "LPT1"
            // and "USB001"). Elsewhere it adds /dev/usb/lp0 to 4, /dev/usb0 to 4 and /dev/lp0 to
            // 4, numbered from 0.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Win32S || Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.WinCE) {
                for (int i = 0; i < 5; i++) {
                    this.cmbPort.AppendText("LPT" + (i + 1).ToString());
                }

                for (int i = 0; i < 5; i++) {
                    this.cmbPort.AppendText("USB00"+ (i + 1).ToString());
                }
            } else {
                for (int h = 0; h < 5; h++) {
                    this.cmbPort.AppendText("/dev/usb/lp" + h.ToString());
                }

                for (int k = 0; k < 5; k++) {
                    this.cmbPort.AppendText("/dev/usb" + k.ToString());
                }

                for (int l = 0; l < 5; l++) {
                    this.cmbPort.AppendText("/dev/lp" + l.ToString());
                }
            }
            hboxValues.PackStart(this.cmbPort, false, false, 6);

            this.txtDok = new EntryXD();
            this.txtDok.Format = EntryXD.FormatType.Text;
            this.txtDok.MaxLength = 255;
            this.txtDok.WidthRequest = ViewUtils.scale(125);
            hboxValues.PackStart(this.txtDok, false, false, 6);

            // Integer-only with no minus sign; CleanUp sets it to "1", and Save rejects values of
            // 0 or less.
            this.txtCopies = new EntryXD();
            this.txtCopies.Format = EntryXD.FormatType.Integer;
            this.txtCopies.AcceptsNegativeSignal = false;
            this.txtCopies.WidthRequest = ViewUtils.scale(80);
            hboxValues.PackStart(this.txtCopies, false, false, 6);

            Label lblSaveDocuments = new Label(Language.Translate(14067));
            HBox checkboxHbox = new HBox();
            this.chkSaveDocuments = new CheckBoxXD();
            checkboxHbox.PackStart(this.chkSaveDocuments, false, false, 6);
            checkboxHbox.PackStart(lblSaveDocuments, false, false, 4);

            HBox hbuttonscontrol = new HBox();

            // PackEnd places the first packed widget rightmost, so on screen the buttons read New,
            // Delete, Save from left to right.
            this.buttonSavePrinter = new XDctrButtonWT(ButtonType.Confirm);
            this.buttonSavePrinter.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonSavePrinterClicked);
            hbuttonscontrol.PackEnd(this.buttonSavePrinter, false, false, 6);

            this.buttonDeletePrinter = new XDctrButtonWT(ButtonType.Delete);
            this.buttonDeletePrinter.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonDeletePrinterClicked);
            hbuttonscontrol.PackEnd(this.buttonDeletePrinter, false, false, 6);

            this.buttonNewPrinter = new XDctrButtonWT(ButtonType.New);
            this.buttonNewPrinter.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonNewPrinterClicked);
            hbuttonscontrol.PackEnd(this.buttonNewPrinter, false, false, 6);

            tabVBox.PackStart(hboxLabels, false, false, 6);
            tabVBox.PackStart(hboxValues, false, false, 6);
            tabVBox.PackStart(checkboxHbox, false, false, 6);
            tabVBox.PackStart(hbuttonscontrol, false, false, 6);
            notebookControl.AddNewTab("Configurar Impressora", null, tabVBox);

            centerHboxNotebook.PackStart(notebookControl, true, true, 6);
            this.mainVBox.PackStart(centerHboxNotebook, false, true, 6);

            HBox hboxGrid = new HBox();
            // Each column string gives a header, a property of XConfigDocumentsPrintersBE, an
            // alignment and a width, separated by commas. The grid starts on the still-empty list
            // and receives real rows later, when LoadList calls ModifyList.
            this._datagridPrinters = new DataGridList<XConfigDocumentsPrintersBE>(this._listPrinters, new String[]{
                Language.Translate(4083) + ",TerminalId,right,50",
                Language.Translate(4084) + ",PrinterDriverDescriptionHolder,left,125",
                Language.Translate(4085) + ",PrinterPort,left,125",
                Language.Translate(4086) + ",Report,left,125",
                Language.Translate(4087) + ",NumberCopiesHolder,right,80"
            });
            this._datagridPrinters.SetSortableAndReordenable(true, true);
            this._datagridPrinters.RowActivated += OnDatagridRowActivated;
            this._datagridPrinters.ShowAll();
            hboxGrid.PackStart(this._datagridPrinters, true, true, 6);

            this.mainVBox.PackStart(hboxGrid, true, true, 10);

            // Bottom Box
            HBox hboxBottom = new HBox();
            hboxBottom.HeightRequest = ViewUtils.scaleHeight(45);

            //Close Button
            XDctrButtonWT buttonExit = new XDctrButtonWT(ButtonType.Exit);
            buttonExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnButtonExitClicked);
            buttonExit.HeightRequest = ViewUtils.scaleHeight(45);
            hboxBottom.PackEnd(buttonExit, false, false, 6);

            this.mainVBox.PackStart(hboxBottom, false, false, 10);

            // Each section is shown explicitly; the grid itself was already shown when it was
            // created.
            hboxLabels.ShowAll();
            hboxValues.ShowAll();
            checkboxHbox.ShowAll();
            hbuttonscontrol.ShowAll();
            hboxGrid.ShowAll();

            hboxBottom.ShowAll();
            this.mainVBox.ShowAll();
        }
        
        /// <summary>
        /// Puts the form back in new-entry state: no current row, empty fields, one copy and the
        /// checkbox off. It then reloads the grid from storage, so the grid reflects any insert or
        /// delete just made. Focus is requested only when the terminal entry can take it.
        /// </summary>
        private void CleanUp() {
            this._currentPrinterBE = null;
            this.txtPrinterTerminal.Text = "";
            this.cmbDriver.Active = -1;
            this.cmbPort.Entry.Text = "";
            this.txtDok.Text = "";
            this.txtCopies.Text = "1";
            if(this.txtPrinterTerminal.CanFocus) {
                this.txtPrinterTerminal.GrabFocus();
            }
            chkSaveDocuments.Value = false;

            this.LoadList();
        }

        /// <summary>
        /// Maps the invoice type to a function name: "RE" gives "RECEIPT", "CM" gives "SCONTA", and
        /// any other value, null included, gives "FCONTA_N". Rows are fetched for that name, the
        /// document type Id as a string, and IniFile.Terminal rather than the terminal picked in
        /// cmbTerminals.
        /// </summary>
        private void LoadList() {
            if (this._docType.InvoiceType == "RE") {
                this._listPrinters = this._printerControl.GetDocumentsPrinters("RECEIPT", this._docType.Id.ToString(), IniFile.Terminal);
                _currentFunction = "RECEIPT";
            } else if (this._docType.InvoiceType == "CM") {
                this._listPrinters = this._printerControl.GetDocumentsPrinters("SCONTA", this._docType.Id.ToString(), IniFile.Terminal);
                _currentFunction = "SCONTA";
            } else {
                this._listPrinters = this._printerControl.GetDocumentsPrinters("FCONTA_N", this._docType.Id.ToString(), IniFile.Terminal);
                _currentFunction = "FCONTA_N";
            }
            // The list object was replaced, so the grid must be handed the new list before it
            // reconnects its data.
            this._datagridPrinters.ModifyList(this._listPrinters);
            this._datagridPrinters.ReConnectData();
        }

        /// <summary>
        /// args can be null because the exit button calls this handler directly; the method never
        /// reads it.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args) {
            MainWindow.InitializePrintSystem(null);
            this.Destroy();
        }

        /// <summary>
        /// Does nothing when no row is selected. Otherwise it fills the form from the row and uses
        /// the stored PrinterDriverId as the driver combo index.
        /// </summary>
        protected void OnDatagridRowActivated(object o, RowActivatedArgs args) {
            this._currentPrinterBE = this._datagridPrinters.GetSelectedDocument();
            if (this._currentPrinterBE != null) {
                this.txtPrinterTerminal.Text = this._currentPrinterBE.TerminalId.ToString();
                this.cmbDriver.Active = this._currentPrinterBE.PrinterDriverId;
                this.cmbPort.Entry.Text = this._currentPrinterBE.PrinterPort;
                this.txtDok.Text = this._currentPrinterBE.Report;
                this.txtCopies.Text = this._currentPrinterBE.NumberCopiesHolder.ToString();
                this.chkSaveDocuments.Value = this._currentPrinterBE.SaveDocuments;
            }
        }

        protected void OnButtonExitClicked(XDctrButtonWT button) {
            OnDeleteEvent(this, null);
        }

        protected void OnButtonNewPrinterClicked(XDctrButtonWT button) {
            this.CleanUp();
        }

        /// <summary>
        /// A row must have been activated first. After the delete, CleanUp clears the selection and
        /// reloads the grid.
        /// </summary>
        protected void OnButtonDeletePrinterClicked(XDctrButtonWT button) {
            if (this._currentPrinterBE == null) {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "Selecione o registo a eliminar.");
                return;
            }

            this._printerControl.DeletePrinterConfig(this._currentPrinterBE);

            this.CleanUp();
        }

        protected void OnButtonSavePrinterClicked(XDctrButtonWT button) {
            // The combo index selects from _listTerminals because both share the same order. With
            // nothing selected, terminal becomes 0 and the check below stops the save.
            int terminal = cmbTerminals.Active >= 0 ? _listTerminals[cmbTerminals.Active].Id : 0;
            // The printer code depends on the chosen terminal and the current function. It is
            // looked up before any validation and used both for the delete below and for matching
            // rows.
            Int32 printerID = RalnoRa.Business.PrinterFixedBO.GetInstance().GetPrinterCode(terminal, _currentFunction);

            if (terminal <= 0) {
                MessageDG.ShowError(this, Constant.ApplicationName, "O Terminal atual e invalido!");
                return;
            }

            if (this.txtPrinterTerminal.GetInteger() <= 0) {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "O Terminal Responsável pela Impressora é Inválido!");
                this.txtPrinterTerminal.GrabFocus();
                return;
            }
            
            // Both -1 (no selection) and index 0 are rejected, so the first entry of
            // KitchenPrintersDriversList can never be saved.
            if (this.cmbDriver.Active <= 0) {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "O Driver da Impressora é Inválido!");
                return;
            }

            // Only blank or whitespace-only text is rejected; the value is stored trimmed and in
            // upper case.
            if (this.txtDok.Text.Trim() == "") {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "O Mapa de Impressão é Inválido!");
                this.txtDok.GrabFocus();
                return;
            }

            if (this.txtCopies.GetInteger() <= 0) {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "O Numero de Cópias é Inválido!");
                this.txtCopies.GrabFocus();
                return;
            }
            // Clears the stored rows for this function, document type and printer code. The loop
            // below then inserts every listed row again, with the edited one changed.
            this._printerControl.DeleteDocumentPrinterConfig(this._currentFunction, this._docType.Id, printerID);

            XConfigDocumentsPrintersBE _tmp = new XConfigDocumentsPrintersBE();
            // This names the same list object as _listPrinters, not a copy.
            List<XConfigDocumentsPrintersBE> _cloneList = this._listPrinters;
            bool _printerDescriptionExist = false;
            // The driver string is looked up from the combo index and compared against each row's
            // PrinterDriver.
            string printerDriver = RalnoRa.Business.PrinterFixedBO.GetInstance().GetPrinterDriverString(this.cmbDriver.Active);

            for (int i = 0; i < _cloneList.Count; i++) {
                // A row counts as the edited one when it equals the current row, or when every
                // field matches the form. In that comparison the report is trimmed and
                // upper-cased, and the port is the combo's typed or chosen text. Copy counts are
                // not compared.
                if (_cloneList[i].Equals(this._currentPrinterBE) ||
                   (_cloneList[i].FunctionName == this._currentFunction &&
                   _cloneList[i].FunctionParameter == this._docType.Id.ToString() &&
                   _cloneList[i].PrinterId == printerID &&
                   _cloneList[i].TerminalId == this.txtPrinterTerminal.GetInteger() &&
                   _cloneList[i].PrinterDriver == printerDriver &&
                   _cloneList[i].PrinterPort == this.cmbPort.ActiveText &&
                   _cloneList[i].Report == this.txtDok.Text.Trim().ToUpper() &&
                   _cloneList[i].SaveDocuments == this.chkSaveDocuments.Value)) {

                    // Once set, this stops the separate new-entry insert after the loop; more than
                    // one matching row is each written with the form values.
                    _printerDescriptionExist = true;

                    _tmp.Id = 0;
                    _tmp.FunctionName = this._currentFunction;
                    _tmp.PrinterId = printerID;
                    _tmp.TerminalId = this.txtPrinterTerminal.GetInteger();
                    _tmp.Report = this.txtDok.Text.Trim().ToUpper();
                    _tmp.FunctionParameter = this._docType.Id.ToString();
                    // When editing the selected row, the form's count replaces the old one.
                    // Otherwise the counts add up: an identical row with 2 copies plus 3 entered
                    // in the form gives 5.
                    if (_cloneList[i].Equals(this._currentPrinterBE)) {
                        _tmp.NumberCopiesHolder = this.txtCopies.GetInteger();
                    } else {
                        _tmp.NumberCopiesHolder = _cloneList[i].NumberCopiesHolder + this.txtCopies.GetInteger();
                    }
                    _tmp.PrinterDriver = printerDriver;
                    _tmp.PrinterPort = this.cmbPort.ActiveText;
                    _tmp.PrinterDriverId = this.cmbDriver.Active;
                    _tmp.SaveDocuments = this.chkSaveDocuments.Value;

                    // Insert is called once per copy with the same _tmp object and Id 0, so a
                    // count of 5 means five Insert calls.
                    for (int j = 0; j < _tmp.NumberCopiesHolder; j++) {
                        this._printerControl.Insert(_tmp);
                    }
                } else {
                    // Entries that do not match are written back unchanged.
                    _tmp.Id = 0;
                    // The single _tmp instance is overwritten field by field for each list entry
                    // before it is inserted.
                    _tmp.FunctionName = _cloneList[i].FunctionName;
                    _tmp.PrinterId = _cloneList[i].PrinterId;
                    _tmp.TerminalId = _cloneList[i].TerminalId;
                    _tmp.Report = _cloneList[i].Report;
                    _tmp.FunctionParameter = _cloneList[i].FunctionParameter;
                    _tmp.NumberCopiesHolder = _cloneList[i].NumberCopiesHolder;
                    _tmp.PrinterDriver = _cloneList[i].PrinterDriver;
                    _tmp.PrinterPort = _cloneList[i].PrinterPort;
                    _tmp.PrinterDriverId = _cloneList[i].PrinterDriverId;
                    _tmp.SaveDocuments = _cloneList[i].SaveDocuments;

                    // As above, a kept row with NumberCopiesHolder 2 results in two Insert calls.
                    for (int j = 0; j < _tmp.NumberCopiesHolder; j++) {
                        this._printerControl.Insert(_tmp);
                    }
                }
            }

            // Runs only when no listed row matched. The form values are inserted once per copy,
            // e.g. 3 copies give 3 Insert calls.
            if (!_printerDescriptionExist) {
                _tmp.Id = 0;
                _tmp.FunctionName = this._currentFunction;
                _tmp.PrinterId = printerID;
                _tmp.TerminalId = this.txtPrinterTerminal.GetInteger();
                _tmp.Report = this.txtDok.Text.Trim().ToUpper();
                _tmp.FunctionParameter = this._docType.Id.ToString();
                _tmp.NumberCopiesHolder = this.txtCopies.GetInteger();
                // The same lookup as printerDriver above, repeated with the same combo index.
                _tmp.PrinterDriver = RalnoRa.Business.PrinterFixedBO.GetInstance().GetPrinterDriverString(this.cmbDriver.Active);
                _tmp.PrinterPort = this.cmbPort.ActiveText;
                _tmp.PrinterDriverId = this.cmbDriver.Active;
                _tmp.SaveDocuments = this.chkSaveDocuments.Value;

                for (int j = 0; j < _tmp.NumberCopiesHolder; j++) {
                    this._printerControl.Insert(_tmp);
                }
            }

            // Reloads the grid from storage so it shows the rewritten rows, and clears the form
            // for the next entry.
            this.CleanUp();
        }
    }
}
