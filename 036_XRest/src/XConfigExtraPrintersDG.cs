/*
 * Shows a modal window for keeping the extra printer records: a grid lists every record from the
 * provider, and a one-row form above it edits one record with terminal, driver, port, function and
 * report fields. Build creates and lays out the widgets and wires their events, and then the
 * constructor loads the grid, fills the combo boxes and resets the form through CleanUp.
 * Activating a grid row copies that record into the form; Save checks the form, builds a new
 * entity from it and saves it as new or as an update, depending on the shown Id. The driver and
 * function are stored as combo indices turned into strings, and the report entry follows the
 * function combo through its Changed handler. An on-screen keyboard button is enabled only while
 * the terminal entry has focus.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gtk;

namespace XRest
{
    public class XConfigExtraPrintersDG : Window
    {
        /// <summary>
        /// Only Build creates and places these widget fields, so every constructor step after Build
        /// may use them.
        /// </summary>
        private VBox vbox2;
        private VBox vbox3;
        private Notebook notebook1;
        private Table table1;
        private Gtk.ComboBox cmbDriver;
        private Gtk.ComboBox cmbFunction;
        private Gtk.ComboBoxEntry cmbPort;
        private Gtk.ComboBoxEntry cmbReport;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label labelId;
        private Label labelNumero;
        private XDctrNumbersWT txtTerminal;
        private Label label1;
        private HBox hbox3;
        private Fixed fixed2;
        private Button buttonNew;
        private Button buttonDelete;
        private Button buttonSave;
        private Notebook notebook2;
        private HBox hbox4;
        private Label label2;
        private HBox hbox1;
        private Button keyboardButton;
        private Fixed fixed1;
        private Button buttonClose;

        /// <summary>
        /// The window that owns this one as transient parent and that is shown again when this
        /// window closes.
        /// </summary>
        private Window parentWindow;
        /// <summary>
        /// Last widget that had focus when ActivateKeyboard enabled the keyboard button;
        /// OpenKeyboard reads it to decide which keyboard to open.
        /// </summary>
        object currentFocusedObject;

        /// <summary>
        /// Grid showing _list; it must exist before CleanUp runs, because CleanUp reloads it
        /// through ReloadList.
        /// </summary>
        DataGridList<RalnoRa.Entities.XConfigExtraPrintersBE> gridExtraPrinters = null;
        /// <summary>
        /// Replaced with a fresh provider result on every ReloadList, so it always holds the last
        /// fetch rather than local edits.
        /// </summary>
        List<RalnoRa.Entities.XConfigExtraPrintersBE> _list = null;

        RalnoRa.Data.Providers.ExtraPrintersProvider _printerControl;
        /// <summary>
        /// Record last loaded from the grid; Save replaces it with a new object built from the form
        /// fields.
        /// </summary>
        RalnoRa.Entities.XConfigExtraPrintersBE _printer;

        /// <summary>
        /// Build has to run first because every later step reads the widgets it creates, and its
        /// event hookups are already live during the CleanUp below.
        /// </summary>
        public XConfigExtraPrintersDG(Window parent) : base(WindowType.Toplevel)
        {
            Build();

            parentWindow = parent;
            Modal = true;
            TransientFor = parentWindow;
            DeleteEvent += new DeleteEventHandler(this.OnDeleteEvent);

            _printerControl = new RalnoRa.Data.Providers.ExtraPrintersProvider();
            _printer = new RalnoRa.Entities.XConfigExtraPrintersBE();

            _list = _printerControl.GetAll();

            // Each entry is written as header, property name and alignment joined by commas, and
            // three of the headers are translated.
            string[] columnNames = { "Id,Id,left",
                                     "Terminal,TerminalId,left",
                                     "Driver,DriverHolder,left",
                                     RalnoRa.Utils.Localization.Language.Translate(4031) + ",Port,left",
                                     RalnoRa.Utils.Localization.Language.Translate(2109) + ",FunctionNameHolder,left",
                                     RalnoRa.Utils.Localization.Language.Translate(12000) + ",Report,left"
                                     };

            gridExtraPrinters = new DataGridList<RalnoRa.Entities.XConfigExtraPrintersBE>(_list, columnNames);

            gridExtraPrinters.RowActivated += new RowActivatedHandler(OnRowActivated);
            gridExtraPrinters.SetDataGridLines(Gtk.TreeViewGridLines.Both);
            gridExtraPrinters.HeightRequest = 200;

            gridExtraPrinters.ShowAll();

            // Runs once, before CleanUp, so that setting Active to -1 acts on filled combos; a
            // second call would append every item again.
            FillCombos();

            // Resets the form to a new blank record and reloads the grid a second time right after
            // the load above.
            CleanUp();

            hbox4.Add(gridExtraPrinters);

            // Stays disabled until ActivateKeyboard sees a focused entry.
            keyboardButton.Sensitive = false;
            if (System.IO.File.Exists(RalnoRa.Utils.Constant.PathImageControls + "keyboard.png"))
            {
                Gtk.Image keyboardImage = new Gtk.Image();
                // Scaled to 45 by 45 pixels without keeping the aspect ratio; when the file is
                // missing the button shows a text label instead.
                keyboardImage.Pixbuf = new Gdk.Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "keyboard.png", 45, 45, false);
                keyboardButton.Image = keyboardImage;
            }
            else
            {
                keyboardButton.Label = "Keyboard";
            }

            keyboardButton.Clicked += new EventHandler(OpenKeyboard);
            // Only the terminal entry's focus is watched, so it is the only field that can enable
            // the keyboard button.
            txtTerminal.CurrentEntry.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
        }

        /// <summary>
        /// Loads the activated grid row into the form; a null selection or any exception leaves a
        /// blank new record instead.
        /// </summary>
        protected void OnRowActivated(object o, RowActivatedArgs args)
        {
            try
            {
                _printer = gridExtraPrinters.GetSelectedDocument();

                if (_printer == null)
                {
                    _printer = new RalnoRa.Entities.XConfigExtraPrintersBE();
                    CleanUp();
                }
                else
                {
                    // The Id label is what Save later reads to decide between insert and update.
                    labelId.LabelProp = _printer.Id.ToString();
                    txtTerminal.Text = _printer.TerminalId.ToString();

                    // Driver and function hold combo indices saved as strings, for example "2"
                    // becomes Active = 2; a non-numeric value makes Convert throw and the catch
                    // falls back to a blank form.
                    cmbDriver.Active = Convert.ToInt32(_printer.Driver);

                    // The driver is set before the function, because the driver's Changed handler
                    // also rewrites the report entry, and the report is restored last.
                    cmbPort.Entry.Text = _printer.Port;

                    // Setting Active raises Changed, which refills the report entry from the
                    // function index. The stored report name is then put back.
                    cmbFunction.Active = Convert.ToInt32(_printer.FunctionName);
                    cmbReport.Entry.Text = _printer.Report;

                    // Enabled only here, once a stored record is loaded.
                    buttonDelete.Sensitive = true;
                }
            }
            catch (Exception)
            {
                _printer = new RalnoRa.Entities.XConfigExtraPrintersBE();
                CleanUp();
            }
        }

        /// <summary>
        /// Shows the parent again before destroying this window; args is not read, so the close
        /// button can pass null.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            parentWindow.ShowAll();
            Destroy();
        }

        protected void OnButtonCloseClicked(object sender, EventArgs e)
        {
            OnDeleteEvent(this, null);
        }

        /// <summary>
        /// Enables the keyboard button only for a focused Entry, TextView or FormatedEntryWT and
        /// remembers that widget; any other sender leaves the button disabled.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;
            // GetType() == typeof compares exact types, so subclasses of these widgets do not
            // match.
            if (sender.GetType() == typeof(Entry))
            {
                if ((sender as Entry).IsFocus)
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(TextView))
            {
                if ((sender as TextView).IsFocus)
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(FormatedEntryWT))
            {
                if ((sender as FormatedEntryWT).IsFocus)
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }
        }

        /// <summary>
        /// Opens a keyboard for the remembered widget; with nothing remembered the click does
        /// nothing.
        /// </summary>
        protected void OpenKeyboard(object sender, EventArgs args)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(Entry))
                {
                    Entry entry = currentFocusedObject as Entry;

                    decimal result;

                    // An entry named "XDctrNumbersEntry" gets the numeric keyboard; every other
                    // Entry gets the text keyboard.
                    if (entry.Name.ToString().Equals("XDctrNumbersEntry"))
                    {
                        XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(this, "", false, "");
                        // The numeric keyboard's Run result is cast to decimal and written back as
                        // the entry's text.
                        result = (decimal)keyboard.Run();
                        entry.Text = result.ToString();
                    }
                    else
                    {
                        Entry textEntry = currentFocusedObject as Entry;
                        // The entry is passed by reference to the text keyboard, and the window is
                        // shown again afterwards.
                        KeyboardWT kw = new KeyboardWT(this, ref textEntry, false, true);
                        ShowAll();
                    }
                }
                else if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView tvw = currentFocusedObject as TextView;
                    new KeyboardWT(this, ref tvw, false, true).Modal = true;
                }
            }
        }

        /// <summary>
        /// Puts the form back to a new record: empty Id, the terminal from the ini file, no driver,
        /// port or function, and a fresh grid.
        /// </summary>
        public void CleanUp()
        {
            labelId.LabelProp           = "";
            // Defaults the terminal to the one configured for this machine, so Save has a positive
            // terminal without typing.
            txtTerminal.Text            = RalnoRa.Utils.IniFile.Terminal.ToString();
            // Setting Active to -1 raises Changed when a driver was selected, which runs
            // UpdateReportFileName with the function still in place.
            cmbDriver.Active            = -1;

            cmbPort.Active              = -1;
            cmbPort.Entry.Text          = "";

            // The report entry is not set here; when a function was selected, the change to -1
            // raises Changed and UpdateReportFileName empties it.
            cmbFunction.Active          = -1;

            ReloadList();
        }

        /// <summary>
        /// Fills the driver list from the global driver names and the port list from the installed
        /// printers followed by fixed device names chosen by platform.
        /// </summary>
        public void FillCombos()
        {
            for (int i = 0; i < RalnoRa.Utils.GlobalVars.KitchenPrintersDriversList.Length; i++)
            {
                cmbDriver.AppendText(RalnoRa.Utils.GlobalVars.KitchenPrintersDriversList[i]);
            }

            // Installed printer names come first, so the fixed port names always follow them in
            // the list.
            for (int i = 0; i < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; i++)
            {
                cmbPort.AppendText(System.Drawing.Printing.PrinterSettings.InstalledPrinters[i]);
            }

            // Any Windows platform value selects Windows port names; every other platform selects
            // device paths.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT || Environment.OSVersion.Platform == PlatformID.Win32S || Environment.OSVersion.Platform == PlatformID.Win32Windows || Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                // With j from 0 to 4 this gives LPT1 to LPT5, and the next loop gives USB001 to
                // USB005.
                for (int j = 0; j < 5; j++)
                    cmbPort.AppendText("LPT" + (j + 1).ToString());

                for (int j = 0; j < 5; j++)
                    cmbPort.AppendText("USB00" + (j + 1).ToString());
            }
            else
            {
                // Three groups of five device paths, for example /dev/usb/lp0 to /dev/usb/lp4,
                // then /dev/usb0 to /dev/usb4 and /dev/lp0 to /dev/lp4.
                for (int j = 0; j < 5; j++)
                    cmbPort.AppendText("/dev/usb/lp" + j.ToString());

                for (int j = 0; j < 5; j++)
                    cmbPort.AppendText("/dev/usb" + j.ToString());

                for (int j = 0; j < 5; j++)
                    cmbPort.AppendText("/dev/lp" + j.ToString());
            }

            // The order fixes the function indices 0, 1 and 2 that UpdateReportFileName maps to
            // report names and that Save stores.
            cmbFunction.AppendText(RalnoRa.Utils.Localization.Language.Translate(10002));
            cmbFunction.AppendText(RalnoRa.Utils.Localization.Language.Translate(12362));
            cmbFunction.AppendText(RalnoRa.Utils.Localization.Language.Translate(14192));
        }

        /// <summary>
        /// Fetches every record from the provider again and hands the new list to the grid.
        /// </summary>
        public void ReloadList()
        {
            _list = new List<RalnoRa.Entities.XConfigExtraPrintersBE>();
            // The empty list made on the line above is replaced at once by the provider's result.
            _list = _printerControl.GetAll();

            gridExtraPrinters.ModifyList(_list);
        }

        /// <summary>
        /// Starting a new record only resets the form; nothing is saved.
        /// </summary>
        protected void OnButtonNewClicked(object sender, EventArgs e)
        {
            CleanUp();
        }

        /// <summary>
        /// Checks terminal, driver, port and function in that order, shows a message and stops at
        /// the first failure, and otherwise saves and resets the form.
        /// </summary>
        protected void OnButtonSaveClicked(object sender, EventArgs e)
        {
            int terminal = 0;
            // A failed parse leaves 0, so text that is not a number is rejected by the check below
            // just like zero or a negative terminal.
            int.TryParse(txtTerminal.Text, out terminal);

            if (terminal <= 0)
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(42467));
                return;
            }
            
            if (cmbDriver.Active < 0)
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(42468));
                return;
            }

            // The port may be typed by hand, so only a blank or whitespace-only entry is refused;
            // the report is not checked.
            if (cmbPort.Entry.Text.Trim() == "")
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(42469));
                return;
            }

            if (cmbFunction.Active < 0)
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(42470));
                return;
            }

            // An empty Id label fails to parse and gives 0, which marks the record as new; a
            // loaded record shows its positive Id, so Save updates it.
            int id = 0;
            int.TryParse(labelId.Text, out id);
            bool novo = id <= 0 ? true : false;

            // A new entity is built from the form alone, so no field of the record loaded earlier
            // is carried over.
            _printer                = new RalnoRa.Entities.XConfigExtraPrintersBE();
            _printer.ConfigId       = RalnoRa.Utils.IniFile.ConfigID;
            _printer.TerminalId     = terminal;
            _printer.Port           = cmbPort.ActiveText;
            // Stored as the index string, for example "1" for the second function, which
            // OnRowActivated turns back into an index.
            _printer.FunctionName   = cmbFunction.Active.ToString();
            // The printer code is looked up from the terminal and the function index, not entered
            // by hand.
            _printer.PrinterId      = RalnoRa.Business.PrinterFixedBO.GetInstance().GetPrinterCode(_printer.TerminalId, cmbFunction.Active);
            _printer.Report         = cmbReport.ActiveText;
            _printer.Driver         = cmbDriver.Active.ToString();
            _printer.Id             = id;

            // The novo flag tells the provider whether to insert or update the record with this
            // Id.
            _printerControl.Save(_printer, novo);
            
            // Clears the form and reloads the grid so the saved record shows up.
            CleanUp();
        }

        protected void OnCmbFunctionChanged(object sender, EventArgs e)
        {
            UpdateReportFileName();
        }

        protected void OnCmbDriverChanged(object sender, EventArgs e)
        {
            UpdateReportFileName();
        }

        /// <summary>
        /// Sets the report entry from the function index: -1 clears it, and 0, 1 and 2 set the
        /// subtotal, invoice and day-close report names; any other index leaves the text as it is.
        /// </summary>
        private void UpdateReportFileName()
        {
            if (cmbFunction.Active < 0)
            {
                cmbReport.Entry.Text = "";
                return;
            }

            if (cmbFunction.Active == 0)
            {
                cmbReport.Entry.Text = RalnoRa.Utils.Constant.DOKSubtotal;
                return;
            }

            if (cmbFunction.Active == 1)
            {
                cmbReport.Entry.Text = RalnoRa.Utils.Constant.DOKInvoice;
                return;
            }

            if (cmbFunction.Active == 2)
            {
                cmbReport.Entry.Text = RalnoRa.Utils.Constant.DOKDayClose;
                return;
            }
        }

        /// <summary>
        /// Creates the widget tree: a notebook holding the edit table, a row of New, Delete and
        /// Save buttons, a notebook holding the grid box, and a bottom row with the keyboard and
        /// close buttons.
        /// </summary>
        protected void Build()
        {
            this.Name = "XRest.XConfigExtraPrintersDG";
            this.Title = string.Format(RalnoRa.Utils.Localization.Language.Translate(40409));
            this.TypeHint = ((global::Gdk.WindowTypeHint)(5));
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Modal = true;
            this.BorderWidth = ((uint)(6));
            this.Resizable = false;
            this.AllowGrow = false;
            this.vbox2 = new VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            // Container child vbox2.vbox3
            this.vbox3 = new VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            // Container child vbox3.Notebook
            this.notebook1 = new Notebook();
            this.notebook1.CanFocus = true;
            this.notebook1.Name = "notebook1";
            this.notebook1.CurrentPage = 0;
            // Container child notebook1.Table
            this.table1 = new Table(((uint)(2)), ((uint)(6)), false);
            this.table1.Name = "table1";
            this.table1.RowSpacing = ((uint)(6));
            this.table1.ColumnSpacing = ((uint)(6));
            this.table1.BorderWidth = ((uint)(3));
            // Container child table1.Widget Gtk.ComboBox
            this.cmbDriver = Gtk.ComboBox.NewText();
            this.cmbDriver.WidthRequest = 130;
            this.cmbDriver.Name = "cmbDriver";
            this.table1.Add(this.cmbDriver);
            global::Gtk.Table.TableChild w1 = ((global::Gtk.Table.TableChild)(this.table1[this.cmbDriver]));
            w1.TopAttach = ((uint)(1));
            w1.BottomAttach = ((uint)(2));
            w1.LeftAttach = ((uint)(2));
            w1.RightAttach = ((uint)(3));
            // AttachOptions 4 is Fill, so each cell fills its slot without expanding the table.
            w1.XOptions = ((global::Gtk.AttachOptions)(4));
            w1.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.ComboBox
            this.cmbFunction = Gtk.ComboBox.NewText();
            this.cmbFunction.WidthRequest = 120;
            this.cmbFunction.Name = "cmbFunction";
            this.table1.Add(this.cmbFunction);
            global::Gtk.Table.TableChild w3 = ((global::Gtk.Table.TableChild)(this.table1[this.cmbFunction]));
            w3.TopAttach = ((uint)(1));
            w3.BottomAttach = ((uint)(2));
            w3.LeftAttach = ((uint)(4));
            w3.RightAttach = ((uint)(5));
            w3.XOptions = ((global::Gtk.AttachOptions)(4));
            w3.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.ComboBoxEntry
            this.cmbPort = Gtk.ComboBoxEntry.NewText();
            this.cmbPort.Name = "cmbPort";
            this.table1.Add(this.cmbPort);
            global::Gtk.Table.TableChild w5 = ((global::Gtk.Table.TableChild)(this.table1[this.cmbPort]));
            w5.TopAttach = ((uint)(1));
            w5.BottomAttach = ((uint)(2));
            w5.LeftAttach = ((uint)(3));
            w5.RightAttach = ((uint)(4));
            w5.XOptions = ((global::Gtk.AttachOptions)(4));
            w5.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.ComboBoxEntry
            this.cmbReport = Gtk.ComboBoxEntry.NewText();
            this.cmbReport.Name = "cmbReport";
            this.table1.Add(this.cmbReport);
            global::Gtk.Table.TableChild w7 = ((global::Gtk.Table.TableChild)(this.table1[this.cmbReport]));
            w7.TopAttach = ((uint)(1));
            w7.BottomAttach = ((uint)(2));
            w7.LeftAttach = ((uint)(5));
            w7.RightAttach = ((uint)(6));
            w7.XOptions = ((global::Gtk.AttachOptions)(4));
            w7.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.Label
            this.label3 = new Label();
            this.label3.Name = "label3";
            this.label3.LabelProp = string.Format("Terminal");
            this.table1.Add(this.label3);
            global::Gtk.Table.TableChild w8 = ((global::Gtk.Table.TableChild)(this.table1[this.label3]));
            w8.LeftAttach = ((uint)(1));
            w8.RightAttach = ((uint)(2));
            w8.XOptions = ((global::Gtk.AttachOptions)(4));
            w8.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.Label
            this.label4 = new Label();
            this.label4.Name = "label4";
            this.label4.LabelProp = string.Format("Driver");
            this.table1.Add(this.label4);
            global::Gtk.Table.TableChild w9 = ((global::Gtk.Table.TableChild)(this.table1[this.label4]));
            w9.LeftAttach = ((uint)(2));
            w9.RightAttach = ((uint)(3));
            w9.XOptions = ((global::Gtk.AttachOptions)(4));
            w9.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.Label
            this.label5 = new Label();
            this.label5.Name = "label5";
            this.label5.LabelProp = RalnoRa.Utils.Localization.Language.Translate(4031);
            this.table1.Add(this.label5);
            global::Gtk.Table.TableChild w10 = ((global::Gtk.Table.TableChild)(this.table1[this.label5]));
            w10.LeftAttach = ((uint)(3));
            w10.RightAttach = ((uint)(4));
            w10.XOptions = ((global::Gtk.AttachOptions)(4));
            w10.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.Label
            this.label6 = new Label();
            this.label6.Name = "label6";
            this.label6.LabelProp = RalnoRa.Utils.Localization.Language.Translate(2109);
            this.table1.Add(this.label6);
            global::Gtk.Table.TableChild w11 = ((global::Gtk.Table.TableChild)(this.table1[this.label6]));
            w11.LeftAttach = ((uint)(4));
            w11.RightAttach = ((uint)(5));
            w11.XOptions = ((global::Gtk.AttachOptions)(4));
            w11.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.Label
            this.label7 = new Label();
            this.label7.Name = "label7";
            this.label7.LabelProp = RalnoRa.Utils.Localization.Language.Translate(4086);
            this.table1.Add(this.label7);
            global::Gtk.Table.TableChild w12 = ((global::Gtk.Table.TableChild)(this.table1[this.label7]));
            w12.LeftAttach = ((uint)(5));
            w12.RightAttach = ((uint)(6));
            w12.XOptions = ((global::Gtk.AttachOptions)(4));
            w12.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.Label
            this.labelId = new Label();
            this.labelId.Name = "labelId";
            this.table1.Add(this.labelId);
            global::Gtk.Table.TableChild w13 = ((global::Gtk.Table.TableChild)(this.table1[this.labelId]));
            w13.TopAttach = ((uint)(1));
            w13.BottomAttach = ((uint)(2));
            w13.XOptions = ((global::Gtk.AttachOptions)(4));
            w13.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget Gtk.Label
            this.labelNumero = new Label();
            this.labelNumero.Name = "labelNumero";
            this.labelNumero.LabelProp = string.Format("Id");
            this.table1.Add(this.labelNumero);
            global::Gtk.Table.TableChild w14 = ((global::Gtk.Table.TableChild)(this.table1[this.labelNumero]));
            w14.XOptions = ((global::Gtk.AttachOptions)(4));
            w14.YOptions = ((global::Gtk.AttachOptions)(4));

            // Container child table1.Widget XDctrNumbersWT
            this.txtTerminal = new XDctrNumbersWT();
            this.table1.Add(this.txtTerminal);
            global::Gtk.Table.TableChild w15 = ((global::Gtk.Table.TableChild)(this.table1[this.txtTerminal]));
            w15.TopAttach = ((uint)(1));
            w15.BottomAttach = ((uint)(2));
            w15.LeftAttach = ((uint)(1));
            w15.RightAttach = ((uint)(2));
            w15.XOptions = ((global::Gtk.AttachOptions)(4));
            w15.YOptions = ((global::Gtk.AttachOptions)(4));
            this.notebook1.Add(this.table1);
            // Notebook tab
            this.label1 = new Label();
            this.label1.Name = "label1";
            this.label1.LabelProp = RalnoRa.Utils.Localization.Language.Translate(4114);
            this.notebook1.SetTabLabel(this.table1, this.label1);
            this.label1.ShowAll();
            this.vbox3.Add(this.notebook1);
            global::Gtk.Box.BoxChild w16 = ((global::Gtk.Box.BoxChild)(this.vbox3[this.notebook1]));
            w16.Position = 0;
            w16.Expand = false;
            w16.Fill = false;
            // Container child vbox3.Gtk.HBox
            this.hbox3 = new HBox();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;
            // Container child hbox3.Gtk.Fixed
            this.fixed2 = new Fixed();
            this.fixed2.Name = "fixed2";
            this.fixed2.HasWindow = false;
            // The spacer keeps the default expand of Add, so it takes the spare width and pushes
            // the three buttons to the right.
            this.hbox3.Add(this.fixed2);
            global::Gtk.Box.BoxChild w17 = ((global::Gtk.Box.BoxChild)(this.hbox3[this.fixed2]));
            w17.Position = 0;
            // Container child hbox3.Gtk.Button
            this.buttonNew = new Button();
            this.buttonNew.WidthRequest = 90;
            this.buttonNew.HeightRequest = 40;
            this.buttonNew.CanFocus = true;
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.UseUnderline = true;
            this.buttonNew.Label = RalnoRa.Utils.Localization.Language.Translate(32);
            Gtk.Image img = new Gtk.Image();
            img.Pixbuf = RenderIcon("gtk-find", Gtk.IconSize.Menu, "");
            this.buttonNew.Image = img;
            this.hbox3.Add(this.buttonNew);
            global::Gtk.Box.BoxChild w18 = ((global::Gtk.Box.BoxChild)(this.hbox3[this.buttonNew]));
            w18.Position = 1;
            w18.Expand = false;
            w18.Fill = false;
            // Container child hbox3.Gtk.Button
            this.buttonDelete = new Button();
            this.buttonDelete.WidthRequest = 90;
            this.buttonDelete.HeightRequest = 40;
            // Disabled until OnRowActivated loads a stored record.
            this.buttonDelete.Sensitive = false;
            this.buttonDelete.CanFocus = true;
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.UseUnderline = true;
            this.buttonDelete.Label = RalnoRa.Utils.Localization.Language.Translate(28);
            Gtk.Image img1 = new Gtk.Image();
            img1.Pixbuf = RenderIcon("gtk-delete", Gtk.IconSize.Menu, "");
            this.buttonDelete.Image = img1;
            this.hbox3.Add(this.buttonDelete);
            global::Gtk.Box.BoxChild w19 = ((global::Gtk.Box.BoxChild)(this.hbox3[this.buttonDelete]));
            w19.Position = 2;
            w19.Expand = false;
            w19.Fill = false;
            // Container child hbox3.Gtk.Button
            this.buttonSave = new Button();
            this.buttonSave.WidthRequest = 90;
            this.buttonSave.HeightRequest = 40;
            this.buttonSave.CanFocus = true;
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.UseUnderline = true;
            this.buttonSave.Label = RalnoRa.Utils.Localization.Language.Translate(31);
            Gtk.Image img2 = new Gtk.Image();
            img2.Pixbuf = RenderIcon("gtk-save", Gtk.IconSize.Menu, "");
            this.buttonSave.Image = img2;
            this.hbox3.Add(this.buttonSave);
            global::Gtk.Box.BoxChild w20 = ((global::Gtk.Box.BoxChild)(this.hbox3[this.buttonSave]));
            w20.Position = 3;
            w20.Expand = false;
            w20.Fill = false;
            this.vbox3.Add(this.hbox3);
            global::Gtk.Box.BoxChild w21 = ((global::Gtk.Box.BoxChild)(this.vbox3[this.hbox3]));
            w21.Position = 1;
            w21.Expand = false;
            w21.Fill = false;
            // Container child vbox3.Notebook
            this.notebook2 = new Notebook();
            this.notebook2.CanFocus = true;
            this.notebook2.Name = "notebook2";
            this.notebook2.CurrentPage = 0;
            // Container child notebook2.HBox
            this.hbox4 = new HBox();
            this.hbox4.Name = "hbox4";
            this.hbox4.Spacing = 6;
            this.notebook2.Add(this.hbox4);
            // Notebook tab
            this.label2 = new Label();
            this.label2.Name = "label2";
            this.label2.LabelProp = string.Format(RalnoRa.Utils.Localization.Language.Translate(40409));
            this.notebook2.SetTabLabel(this.hbox4, this.label2);
            this.label2.ShowAll();
            this.vbox3.Add(this.notebook2);
            global::Gtk.Box.BoxChild w22 = ((global::Gtk.Box.BoxChild)(this.vbox3[this.notebook2]));
            w22.Position = 2;
            this.vbox2.Add(this.vbox3);
            global::Gtk.Box.BoxChild w23 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.vbox3]));
            w23.Position = 0;
            // Container child vbox2.Gtk.HBox
            this.hbox1 = new HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
            // Container child hbox1.Gtk.Button
            this.keyboardButton = new Button();
            this.keyboardButton.CanFocus = true;
            this.keyboardButton.Name = "keyboardButton";
            this.keyboardButton.UseUnderline = true;
            Gtk.Image img3 = new Gtk.Image();
            this.keyboardButton.Image = img3;
            this.hbox1.Add(this.keyboardButton);
            global::Gtk.Box.BoxChild w24 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.keyboardButton]));
            w24.Position = 0;
            w24.Expand = false;
            w24.Fill = false;
            // Container child hbox1.Gtk.Fixed
            this.fixed1 = new Fixed();
            this.fixed1.Name = "fixed1";
            this.fixed1.HasWindow = false;
            // This spacer sits between the keyboard and close buttons, so they end up at opposite
            // ends of the row.
            this.hbox1.Add(this.fixed1);
            global::Gtk.Box.BoxChild w25 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.fixed1]));
            w25.Position = 1;
            // Container child hbox1.Gtk.Button
            this.buttonClose = new Button();
            this.buttonClose.HeightRequest = 40;
            this.buttonClose.CanFocus = true;
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseUnderline = true;
            this.buttonClose.Label = RalnoRa.Utils.Localization.Language.Translate(25);
            Gtk.Image img4 = new Gtk.Image();
            // The close icon comes from a resource embedded in the assembly rather than from the
            // image folder.
            img4.Pixbuf = global::Gdk.Pixbuf.LoadFromResource("XRest.images.common.controls.exitvs.png");
            this.buttonClose.Image = img4;
            this.hbox1.Add(this.buttonClose);
            global::Gtk.Box.BoxChild w26 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.buttonClose]));
            w26.Position = 2;
            w26.Expand = false;
            w26.Fill = false;
            this.vbox2.Add(this.hbox1);
            global::Gtk.Box.BoxChild w27 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.hbox1]));
            w27.Position = 1;
            w27.Expand = false;
            w27.Fill = false;
            this.Add(this.vbox2);
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 740;
            this.DefaultHeight = 444;
            // The window is shown here, before the constructor loads data, so the grid and combos
            // are filled while it is already visible.
            this.Show();
            // Handlers are attached only after every widget exists, so the Active changes in
            // CleanUp already reach UpdateReportFileName.
            this.cmbFunction.Changed += new global::System.EventHandler(this.OnCmbFunctionChanged);
            this.cmbDriver.Changed += new global::System.EventHandler(this.OnCmbDriverChanged);
            this.buttonNew.Clicked += new global::System.EventHandler(this.OnButtonNewClicked);
            this.buttonSave.Clicked += new global::System.EventHandler(this.OnButtonSaveClicked);
            this.buttonClose.Clicked += new global::System.EventHandler(this.OnButtonCloseClicked);
        }
    }
}
