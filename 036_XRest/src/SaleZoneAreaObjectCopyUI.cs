/*
 * Opens a borderless dialog that copies one sale zone area object's settings onto a numbered range
 * of objects, creating any that do not exist yet. The constructor builds the form, fills the start
 * id with the source id plus one and stores the print station values passed in. OnButtonOkClicked
 * checks the range, then for each id selects or creates the object and its config row, copies the
 * source's printer slots and defaults, sets the description and saves both. ActivateKeyboard
 * records which entry has focus so that OpenKeyboard can fill it from an on-screen keyboard.
 * Cancel, a completed Ok and the delete event all destroy the window.
 */
using System;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business; 
using RalnoRa.Entities; 
using RalnoRa.Data;
using Gtk;
using Gdk;
using Ionic.Zip;

namespace XRest
{
    /// <summary>
    /// Top-level window made transient for the caller's window and centred on it, so it stays above
    /// the screen that opened it.
    /// </summary>
    public class SaleZoneAreaObjectCopyUI : Gtk.Window
    {

        #region Objetos da pela
        /// <summary>
        /// Objeto que esta com foco
        /// </summary>
        private object currentFocusedObject;


        /// <summary>
        /// Folha principal para posicionamento dos Widgets na tela
        /// </summary>
        private Gtk.Fixed fix;
        private Gtk.Label labelInitial, labelFinal, labelTitle;
        private EntryXD entryInitial, entryFinal, entryTitle;
        private Gtk.VBox mainVbox;
        private NotebookXD notebook;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonOk, buttonCancel;
        private Gtk.CheckButton checkbuttonUseId;

        #endregion Objetos da tela

        #region Variaveis

        /// <summary>
        /// Source object whose Id, defaults and flags are copied; it is used as passed in and is
        /// not read again from the database.
        /// </summary>
        private SaleZoneAreaObjectBE _originalTable;
        private PrinterFixedBE printer;
        private PrinterFixedBO _printerControl;
        private SaleZoneAreaObjectBO _szControl;
        private readonly SaleZoneAreaObjectProvider _szaoProvider;
        /// <summary>
        /// Reads, inserts and updates the per-object config rows that hold the printer slots.
        /// </summary>
        private RalnoRa.Data.Providers.SaleZoneAreaObjectConfigProvider _szConfigControl;
        //Tamanho da janela
        private int _windHeigth = ViewUtils.scaleHeight(250);
        private int _windWidth = ViewUtils.scale(500);

        //Estação conta
        private int _terminalSConta;
        private int _driverSConta;
        private string _portSConta;
        private string _mapSConta;
        private int _copiesSConta;

        //Estação fatura
        private int _terminalFConta;
        private int _driverFConta;
        private string _portFConta;
        private string _mapFConta;
        private int _copiesFConta;

        #endregion Variaveis

        /// <summary>
        /// The ten print station arguments are only stored in fields here; SavePrinters is the code
        /// that reads them.
        /// </summary>
        public SaleZoneAreaObjectCopyUI(Gtk.Window parent, SaleZoneAreaObjectBE originalTable,
                                        int terminalSConta, int driverSConta, string portSConta, string mapSConta, int copiesSConta,
                                        int terminalFConta, int driverFConta, string portFConta, string mapFConta, int copiesFConta)
            : base(Gtk.WindowType.Toplevel)
        {
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Normal;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Decorated = false;
            _originalTable = originalTable;

            this.HeightRequest = _windHeigth;
            this.WidthRequest = _windWidth;

            this.DeleteEvent += new Gtk.DeleteEventHandler(OnDeleteEvent);

            // The Fixed carries the skin background, and a VBox of the same size is placed at its
            // origin so all layout happens inside the VBox.
            fix = new Gtk.Fixed();
            fix.SetSizeRequest(_windWidth, _windHeigth);
            this.Add(fix);

            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, _windWidth, _windHeigth);

            mainVbox = new VBox(false, 6);
            mainVbox.BorderWidth = (uint)ViewUtils.scaleHeight(10);
            mainVbox.SetSizeRequest(_windWidth, _windHeigth);
            fix.Put(mainVbox, 0, 0);

            //Inicializar todos os objetos de BO
            _szControl = new SaleZoneAreaObjectBO();
            _szConfigControl = new RalnoRa.Data.Providers.SaleZoneAreaObjectConfigProvider();
            _printerControl = new PrinterFixedBO();
            _szaoProvider = new SaleZoneAreaObjectProvider();

            notebook = new NotebookXD();
            notebook.BackgroundColor = notebook.SelectedTabColor;
            mainVbox.PackStart(notebook, true, true, 0);

            VBox mainVboxTab1 = new Gtk.VBox(false, 6);
            mainVboxTab1.BorderWidth = (uint)ViewUtils.scaleHeight(10);

            //Id inicial
            HBox hboxLine1 = new Gtk.HBox(false, 6);
            
            // Each row is a label of fixed width followed by an entry of fixed width.
            labelInitial = new Gtk.Label(Language.Translate(4225));
            labelInitial.WidthRequest = ViewUtils.scale(100);
            labelInitial.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(labelInitial);
            hboxLine1.PackStart(labelInitial, false, false, 0);

            entryInitial = new EntryXD();
            entryInitial.WidthRequest = ViewUtils.scale(150);
            // Integer format also decides which on-screen keyboard OpenKeyboard opens for this
            // entry.
            entryInitial.Format = EntryXD.FormatType.Integer;
           
            entryInitial.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hboxLine1.PackStart(entryInitial, false, false, 0);
            // An expanding empty Fixed takes up the leftover width, so the label and entry keep
            // their requested sizes and stay on the left.
            hboxLine1.PackStart(new Gtk.Fixed(), true, true, 0);


            mainVboxTab1.PackStart(hboxLine1, false, false, 0);

            //Id final
            HBox hboxLine2 = new Gtk.HBox(false, 6);

            labelFinal = new Gtk.Label(Language.Translate(4226));
            labelFinal.WidthRequest = ViewUtils.scale(100);
            labelFinal.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(labelFinal);
            hboxLine2.PackStart(labelFinal, false, false, 0);

            entryFinal = new EntryXD();
            entryFinal.WidthRequest = ViewUtils.scale(150);
            entryFinal.Format = EntryXD.FormatType.Integer;
            entryFinal.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hboxLine2.PackStart(entryFinal, false, false, 0);
            hboxLine2.PackStart(new Gtk.Fixed(), true, true, 0);


            mainVboxTab1.PackStart(hboxLine2, false, false, 0);

            //Titulo espaço exterior
            HBox hboxLine3 = new Gtk.HBox(false, 6);
          
            labelTitle = new Gtk.Label(Language.Translate(70));
            labelTitle.WidthRequest = ViewUtils.scale(100);
            labelTitle.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(labelTitle);
            hboxLine3.PackStart(labelTitle, false, false, 0);

            entryTitle = new EntryXD();
            entryTitle.WidthRequest = ViewUtils.scale(150);
            // Limits only the typed title; the id suffix added on Ok can make the saved
            // description longer, e.g. 10 characters plus " 123" gives 14.
            entryTitle.MaxLength = 10;
            entryTitle.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            hboxLine3.PackStart(entryTitle, false, false, 0);
            checkbuttonUseId = new Gtk.CheckButton(Language.Translate(14086));
            // A CheckButton built from text holds a single Label child, which is cast here so it
            // gets the same font as the other labels.
            SkinUtilsUI.Font.SetLabelFont((Label)checkbuttonUseId.Children[0]);
            hboxLine3.PackStart(checkbuttonUseId, true, true, 0);

            mainVboxTab1.PackStart(hboxLine3, false, false, 0);

            // Filler that takes the spare height so the three rows stay at the top of the tab.
            mainVboxTab1.PackStart(new Gtk.Fixed());

            notebook.AddNewTab(Language.Translate(14085), null, mainVboxTab1);

            HBox hboxbutton = new HBox(false, 6);
            mainVbox.PackStart(hboxbutton, false, false, 0);

            keyboardButton = new XDctrButtonWT(ButtonType.KeyboardF9);
            keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
            hboxbutton.PackStart(keyboardButton, false, false, 0); 

            // Spacer that pushes Close and Ok to the right edge while the keyboard button stays on
            // the left.
            hboxbutton.PackStart(new Gtk.Fixed(), true, true, 0);

            buttonCancel = new XDctrButtonWT(ButtonType.Close);
            buttonCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCancelClicked);
            buttonCancel.HeightRequest = ViewUtils.scale(45);
            hboxbutton.PackStart(buttonCancel, false, false, 0);

            buttonOk = new XDctrButtonWT(ButtonType.Ok);
            buttonOk.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonOkClicked);
            buttonOk.HeightRequest = ViewUtils.scale(45);
            hboxbutton.PackStart(buttonOk, false, false, 0);

            // Suggests the id right after the source, e.g. a source with Id 12 gives 13.
            entryInitial.Text = (_originalTable.Id + 1).ToString();
            entryTitle.Text = Language.Translate(4124);
            // Checked by default, so each copy's description ends with its own id unless the user
            // clears it.
            checkbuttonUseId.Active = true;

            _terminalSConta = terminalSConta;
            _driverSConta = driverSConta;
            _portSConta = portSConta;
            _mapSConta = mapSConta;
            _copiesSConta = copiesSConta;

            _terminalFConta = terminalFConta;
            _driverFConta = driverFConta;
            _portFConta = portFConta;
            _mapFConta = mapFConta;
            _copiesFConta = copiesFConta;

            //Certificar que colocamos o foco na db e foi criado
            if (entryFinal.CanFocus)
            {
                // The final id is the only field left empty, so it gets focus first; that focus
                // event also runs ActivateKeyboard and enables the keyboard button.
                this.entryFinal.GrabFocus();
            }
          }

        /// <summary>
        /// O que e feito quando a janela e fechada
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            // Destroying the window is the only close action, so Cancel and a completed Ok both
            // end here.
            Destroy();
        }

        /// <summary>
        /// Clique no botão Continuar
        /// </summary>
        /// <param name="button"></param>
        protected void OnButtonOkClicked(XDctrButtonWT button)
        {
            int initial = entryInitial.GetInteger();
            int final = entryFinal.GetInteger();

            // Zero is rejected as well as negatives, so both ids must be 1 or more.
            if(initial <= 0 || final <= 0)
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(44188));
                return;
            }

            // A reversed range is rejected, while equal values copy to exactly one id.
            if (initial > final)
            {
                MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(44189));
                return;
            }

            SaleZoneAreaObjectBE table;
            SaleZoneAreaObjectConfigBE tableConfig;

            // The source config is read once before the loop; if it is missing, a new config
            // object with the source id is used, so the copies receive whatever printer values a
            // new config holds.
            SaleZoneAreaObjectConfigBE tableConfigOriginal = _szConfigControl.Get(_originalTable.Id);
            if (tableConfigOriginal == null)
            {
                tableConfigOriginal = new SaleZoneAreaObjectConfigBE();
                tableConfigOriginal.Id = _originalTable.Id;
            }
           

            // The range is inclusive: initial 6 and final 8 process ids 6, 7 and 8. If the range
            // includes the source id, the source itself is rewritten as well and gets the new
            // description.
            for (int ini = initial; ini <= final; ini++)
            {

                // An object that already exists keeps its row; only the fields set below are
                // overwritten.
                table = _szControl.DbSelect(ini);
                
                if (table == null)
                {
                    // A missing object is created in area 1 and saved at once with the true flag,
                    // then saved again further down with false once its fields are filled.
                    table = new SaleZoneAreaObjectBE();
                    table.Id = ini;
                    table.SaleZoneAreaId = 1;
                    DataOperationsManager.Save(_szaoProvider, table, true);
                }

                tableConfig = _szConfigControl.Get(ini);
                if (tableConfig == null)
                {
                    // The config row is inserted empty first, so the Update at the end of the loop
                    // has a row to write the copied values into.
                    tableConfig = new SaleZoneAreaObjectConfigBE();
                    tableConfig.Id = ini;
                    _szConfigControl.Insert(tableConfig);
                }

                // Title "T" with the check box on gives "T 6", "T 7" and "T 8" for ids 6 to 8;
                // with it off, every copy gets just "T".
                table.Description = entryTitle.Text.Trim();
                if (checkbuttonUseId.Active)
                    table.Description = table.Description.Trim() + " " + ini.ToString();

                // All twenty printer slots are copied unchanged from the source config.
                tableConfig.XPrinter1 = tableConfigOriginal.XPrinter1;
                tableConfig.XPrinter2 = tableConfigOriginal.XPrinter2;
                tableConfig.XPrinter3 = tableConfigOriginal.XPrinter3;
                tableConfig.XPrinter4 = tableConfigOriginal.XPrinter4;
                tableConfig.XPrinter5 = tableConfigOriginal.XPrinter5;
                tableConfig.XPrinter6 = tableConfigOriginal.XPrinter6;
                tableConfig.XPrinter7 = tableConfigOriginal.XPrinter7;
                tableConfig.XPrinter8 = tableConfigOriginal.XPrinter8;
                tableConfig.XPrinter9 = tableConfigOriginal.XPrinter9;
                tableConfig.XPrinter10 = tableConfigOriginal.XPrinter10;
                tableConfig.XPrinter11 = tableConfigOriginal.XPrinter11;
                tableConfig.XPrinter12 = tableConfigOriginal.XPrinter12;
                tableConfig.XPrinter13 = tableConfigOriginal.XPrinter13;
                tableConfig.XPrinter14 = tableConfigOriginal.XPrinter14;
                tableConfig.XPrinter15 = tableConfigOriginal.XPrinter15;
                tableConfig.XPrinter16 = tableConfigOriginal.XPrinter16;
                tableConfig.XPrinter17 = tableConfigOriginal.XPrinter17;
                tableConfig.XPrinter18 = tableConfigOriginal.XPrinter18;
                tableConfig.XPrinter19 = tableConfigOriginal.XPrinter19;
                tableConfig.XPrinter20 = tableConfigOriginal.XPrinter20;

                tableConfig.SContaPrinterId = tableConfigOriginal.SContaPrinterId;
                tableConfig.FContaPrinterId = tableConfigOriginal.FContaPrinterId;

                // Only these defaults and flags are copied from the source; the object's own Id
                // and area stay as they were.
                table.DefaultSerieId = _originalTable.DefaultSerieId;
                table.DefaultDocumentTypeId = _originalTable.DefaultDocumentTypeId;
                table.ServiceTxCanceled = _originalTable.ServiceTxCanceled;
                table.Inactive = _originalTable.Inactive;
                table.InitialUserOnly = _originalTable.InitialUserOnly;
                table.BlockTransferTo = _originalTable.BlockTransferTo;
                table.BlockTransferFrom = _originalTable.BlockTransferFrom;

                DataOperationsManager.Save(_szaoProvider, table, false);
                _szConfigControl.Update(tableConfig);
            }

            // The window closes only after every id in the range has been processed.
            OnDeleteEvent(this, null);
        }


        /// <summary>
        /// Clique no botão Voltar
        /// </summary>
        /// <param name="button"></param>
        protected void OnButtonCancelClicked(XDctrButtonWT button)
        {
            // Closes without saving anything.
            OnDeleteEvent(this, null);
        }

        /// <summary>
        /// Writes the type 1 printer from the S fields and the type 2 printer from the F fields for
        /// the given object id, both using the id that GetTablePrinterId returns for that object.
        /// </summary>
        private void SavePrinters(int currentSZ)
        {
            //Impressoras Conta
            printer = new PrinterFixedBE();
            //Id
            printer.Id = PrinterFixedBO.GetInstance().GetTablePrinterId(0,
                                                            1,
                                                            currentSZ);
            //Terminal
            printer.TerminalId = _terminalSConta;

            // A terminal id above 0 saves the printer; 0 or less removes that printer's rows for
            // the current config instead.
            if (printer.TerminalId > 0)
            {
                //Porta
                printer.Port = _portSConta;
                printer.PrinterMap = _mapSConta;
                printer.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(_driverSConta);
                printer.DriverId = _driverSConta;

                // A copy count of 0 or less is stored as 1.
                if (_copiesSConta <= 0)
                    printer.NumberCopies = 1;
                else
                    printer.NumberCopies = _copiesSConta;

                //Salvar Impressora de conta
                _printerControl.SavePrintingInformation(printer, 1);
            }
            else
            {
                Db.CurrentDatabase.ExecuteCommand("delete from XConfigDocumentsPrinters where printerId = " + PrinterFixedBO.GetInstance().GetTablePrinterId(0, 1, currentSZ).ToString() + "; delete from XConfigPrinters where Id = " + PrinterFixedBO.GetInstance().GetTablePrinterId(0, 1, currentSZ).ToString() + " and ConfigId = " + IniFile.ConfigID.ToString() + ";");
            }

            //Impressoras Fatura
            printer = new PrinterFixedBE();
            //Id
            printer.Id = PrinterFixedBO.GetInstance().GetTablePrinterId(0,
                                                            2,
                                                            currentSZ);
            //Terminal
            printer.TerminalId = _terminalFConta;

            // Same rule as for the type 1 printer, using the F fields and type 2.
            if (printer.TerminalId > 0)
            {
                //Porta
                printer.Port = _portFConta;
                printer.PrinterMap = _mapFConta;
                printer.DriverId = _driverFConta;
                printer.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(_driverFConta);


                if (_copiesFConta <= 0)
                    printer.NumberCopies = 1;
                else
                    printer.NumberCopies = _copiesFConta;

                //Salvar impressora fatura
                _printerControl.SavePrintingInformation(printer, 2);
            }
            else
            {
                Db.CurrentDatabase.ExecuteCommand("delete from XConfigDocumentsPrinters where printerId = " + PrinterFixedBO.GetInstance().GetTablePrinterId(0, 2, currentSZ).ToString() + "; delete from XConfigPrinters where Id = " + PrinterFixedBO.GetInstance().GetTablePrinterId(0, 2, currentSZ).ToString() + " and ConfigId = " + IniFile.ConfigID.ToString() + ";");

            }
        }

        #region Keyboard
        /// <summary>
        /// Activa o teclado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            // The button is disabled first, so it is only enabled again when the sender is exactly
            // one of the listed types; GetType equality does not match subclasses.
            keyboardButton.Sensitive = false;

            if (sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }

            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }

        /// <summary>
        /// Actualiza a caixa de texto utilizando o teclado.
        /// </summary>
        /// <param name="sender"></param>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            // Only an EntryXD is handled; with nothing focused, or any other type, the click does
            // nothing.
            if (currentFocusedObject != null && currentFocusedObject.GetType() == typeof(EntryXD))
            {
                EntryXD temp = (EntryXD)currentFocusedObject;

                // Integer entries get the numeric keyboard, and its result replaces the entry's
                // text; any other format opens the text keyboard on the same entry.
                if ((currentFocusedObject as EntryXD).Format == EntryXD.FormatType.Integer)
                {
                    XDctrNumericKeyboardWT NumericKeyboard = new XDctrNumericKeyboardWT(this, "");

                    decimal response = (decimal)NumericKeyboard.Run();                    
                    temp.Text = response.ToString();
                    
                }

                else
                {
                    Gtk.Entry temp2 = currentFocusedObject as Gtk.Entry;
                    // The entry is passed by reference so that the text keyboard can write into
                    // it.
                    KeyboardWT SKeyboard = new KeyboardWT(this, ref temp2);
                    this.ShowAll();
                }
            }
        }
        #endregion KEyboard
    }
    
}
