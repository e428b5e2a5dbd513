/*
 * Imports customers, item groups, items and Brazilian fiscal rows from an Excel workbook into the
 * application database. The constructor checks, in order, the INI file, the language file, the
 * license file, the database connection and the stored configuration, and kills the process if any
 * check fails. Analyze opens the workbook, loads four sheets into DataTables, validates them into
 * a warnings report and builds _dicFiscalItems. Import starts one worker thread that runs
 * ExecuteCustomers, ExecuteItemGroups, ExecuteItems and ExecuteItemsFiscal in that order. Each
 * stage posts its label updates through Application.Invoke and writes its own failure log file.
 */
using Gtk;
using System;
using System.Data;
using System.IO;
using System.Threading;
using Mono.Unix;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Business;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities.Brazil;
using RalnoRa.Data.Providers;
using static Mono.Unix.Catalog;
using RalnoRa.Business.Brazil;
using MessageType = Gtk.MessageType;

namespace XLS2XD
{
    public partial class MainWindow : Gtk.Window
    {

        #region Variables
        /// <summary>
        /// Workbook reader created by OpenExcelFile for currentExcelFile. LoadData reads every
        /// sheet through it, so OpenExcelFile must succeed before LoadData is called.
        /// </summary>
        public ExcelDA _excelFile;

        /// <summary>
        /// Customer sheet, read by column position. ExecuteCustomers takes column 0 as the key, 1
        /// as the name, 2 as the VAT, and so on up to column 22 as the balance. After LoadData it
        /// is never null, because a missing sheet is replaced by an empty table.
        /// </summary>
        public DataTable _dtCustomers;
        /// <summary>
        /// Item group sheet. Column 0 is the group id, 1 the parent id, 2 the description and 3 to
        /// 6 the visibility flags, as ExecuteItemGroups reads them.
        /// </summary>
        public DataTable _dtItemsGroups;
        /// <summary>
        /// Item sheet, read by position in ValidateItems and ExecuteItems. Column 0 is the key, 1
        /// the description, 2 the short name, 3 to 7 the five retail prices, 8 the purchase price,
        /// 9 the group, 10 the tax id, 11 to 13 the printer flags, 14 the barcode, and 15 to 30 the
        /// remaining flags.
        /// </summary>
        public DataTable _dtItems;
        /// <summary>
        /// Fiscal Brasil sheet. ValidateFiscalItems reads columns 0 to 26 of each row into
        /// _dicFiscalItems.
        /// </summary>
        public DataTable _dtFiscalItems;

        /// <summary>
        /// Item being updated or created by ExecuteItems. FillFiscalItems writes into this field,
        /// so it must be assigned before that call.
        /// </summary>
        public ItemBE _item;
        /// <summary>
        /// Item data access created in the constructor. The worker thread uses it for key lookups,
        /// the barcode ownership check and saves.
        /// </summary>
        public ItemProvider _itemControl ;

        /// <summary>
        /// Group currently being updated or inserted by ExecuteItemGroups. Its Id is used in the
        /// failure log lines.
        /// </summary>
        public ItemGroupBE _itemGroup;
        public ItemGroupProvider _itemGroupControl;

        /// <summary>
        /// Entity loaded or created for the current customer row. SetInitialBalance receives it
        /// after it has been saved.
        /// </summary>
        public RalnoRa.Entities.Entity _customer;
        public EntityProvider _customerControl;

        /// <summary>
        /// Configuration loaded by the id from the INI file. Its RegionId selects the primary tax
        /// that ExecuteItems uses to derive net prices.
        /// </summary>
        public XConfigBE _xconf;
        /// <summary>
        /// Created in the constructor's configuration block, which must succeed before any import
        /// can call GetPrimaryTax on it.
        /// </summary>
        public TaxCodeProvider _taxCodeControl;
        /// <summary>
        /// Primary tax for the current item. When GetPrimaryTax returns null, the net and purchase
        /// price fields are not assigned for that item.
        /// </summary>
        public XConfigTaxesBE _tax;

        /// <summary>
        /// Provider queried by ValidateFiscalItems for the ICMS/CSOSN, PIS and COFINS definitions.
        /// </summary>
        FiscalTaxesBrazilProvider _fiscalTaxesBrazilProvider;

        public int _customerCounter;
        public int _itemGroupCounter;
        public int _itemCounter;

        /// <summary>
        /// Workbook path for the analysis. It comes from a /FilePath argument, from XLS2XD.xls in
        /// the working directory, or from the file chooser.
        /// </summary>
        private string currentExcelFile;
        /// <summary>
        /// Version text that the constructor writes into label3.
        /// </summary>
        private const string XLS2XDVersion = "2023.01";

        /// <summary>
        /// Lookup lists for ValidateFiscalItems. Each list is loaded only while it is null, so the
        /// first analysis loads it and later analyses in the same window reuse it.
        /// </summary>
        private List<NcmBE> ncmList;
        private List<CestBE> cestList;
        private List<FiscalTaxesBrazilBE> icmsList;
        private List<FiscalTaxesBrazilBE> pisList;
        private List<FiscalTaxesBrazilBE> cofinsList;

        /// <summary>
        /// Fiscal rows keyed by the trimmed, upper-cased item key. Each ValidateFiscalItems call
        /// rebuilds it, and FillFiscalItems and ExecuteItemsFiscal read it.
        /// </summary>
        public Dictionary<string, ItemTaxesBrazil> _dicFiscalItems = new Dictionary<string, ItemTaxesBrazil>();
        /// <summary>
        /// Controls whether LoadData opens report.txt after writing it. It follows chbShowReport,
        /// which Build creates checked, so both start true.
        /// </summary>
        private bool showAnalizeReport = true;
        /// <summary>
        /// Template for lbExcelInfo. The constructor replaces the four &lt;&lt;...&gt;&gt; tokens
        /// with 0, and a successful analysis replaces them with the row counts of the four sheets.
        /// </summary>
        private string excelInformation = "Informação existente no ficheiro Excel" + "\r\n\r\n"
            + "Artigos\t\t: <<ITEMS>> " + "\r\n"
            + "Fiscal Brasil\t: <<ITEMSBRASIL>> " + "\r\n"
            + "Familias\t\t: <<GROUPS>> " + "\r\n"
            + "Entidades\t: <<ENTITIES>>";

        #endregion Variables


        /// <summary>
        /// Runs CheckArgs before Build, so currentExcelFile is already known when the file chooser
        /// is preset at the end. Each failed startup check shows a modal error, kills the process
        /// and returns, so no later step runs after a failure.
        /// </summary>
        public MainWindow (string[] args) : base(Gtk.WindowType.Toplevel)
        {
            // Must stay ahead of the file chooser setup at the end of the constructor, which reads
            // currentExcelFile.
            CheckArgs(args);
            Build ();

            // Replaces the label texts set in Build. The info label gains the Fiscal Brasil line
            // from the template.
            this.label3.LabelProp = "<b>Versão:  " + XLS2XDVersion + "</b>";
            this.lbExcelInfo.LabelProp = excelInformation
                .Replace("<<ITEMS>>", "0")
                .Replace("<<ITEMSBRASIL>>", "0")
                .Replace("<<GROUPS>>", "0")
                .Replace("<<ENTITIES>>", "0");

            #region Check Necessary files
            // The INI file must exist before anything else is loaded. Its error text is hardcoded
            // in three languages because the language file is not available yet.
            Console.WriteLine("Im searching INI file at: " + Constant.PathConfig + Constant.IniFile);
            if (!System.IO.File.Exists((Constant.PathConfig + Constant.IniFile)))
            {
                MessageDialog mdg = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close
                    , "XD.INI" + "\n"
                    + "PT: O ficheiro de configurações não foi encontrado. Por favor coloque o executável na pasta \\BIN\\XD " + "\n"
                    + "\nES: No se encontró el archivo de configuración. Por favor poner el ejecutable en la carpeta \\BIN\\XD " + "\n"
                    + "\nEN: Configuration file not found. Please copy this application to \\BIN\\XD ");
                mdg.Run();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return;
            }


            try
            {
                // Load fills the IniFile values. A missing or blank language becomes PT, and the
                // next step chooses the translation file from that value.
                IniFile.Load();
                if (IniFile.Lang == null || IniFile.Lang.Trim() == "")
                {
                    IniFile.Lang = "PT";
                }
            }
            catch (Exception ex)
            {
                MessageDialog mdg = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, "Error loading XD.INI file");
                mdg.Run();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return;
            }
            try
            {
                // Localization must be ready at this point, because every later message, including
                // the database errors, goes through Translate.
                Localization.Language = new Languages(IniFile.Lang);
            }
            catch (Exception ex)
            {
                //Apanha exception que ocorre quando não há ficheiro de lingua.
                Log.Write(ex);
                MessageDialog mdg = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close
                    , "EN: Language file is invalid or is missing!" + "\n" + "PT: O ficheiro de traduções está inválido ou em falta!");
                mdg.Run();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return;
            }

            // Startup stops unless xd.lic exists in the configuration folder.
            Console.WriteLine("Iam checking license at: " + Constant.PathConfig + "xd.lic");
            if (!System.IO.File.Exists(Constant.PathConfig + "xd.lic"))
            {
                MessageDialog mdg = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, "Invalid Licence!");
                mdg.Run();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return;
            }

            //Check Database in Use
            Db.Configure();
            // A result of 0 counts as connected. Any other result gets one pause of one second and
            // then up to three more attempts, with no pause between them.
            var databaseStateCode = Db.Connect();
            if (databaseStateCode != 0)
            {
                Thread.Sleep(1000);
                for (int i = 0; i < 3; i++)
                {
                    databaseStateCode = Db.Connect();
                    if (databaseStateCode == 0)
                        break;
                }
                if (databaseStateCode != 0)
                {
                    // A negative result is shown through one fixed message key. A positive result
                    // is passed to Translate as the message key itself, e.g. code 5 shows
                    // Translate(5).
                    if (databaseStateCode < 0)
                    {
                        MessageDialog mdg = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, Localization.Language.Translate(20197));
                        mdg.Run();
                    }
                    else
                    {
                        MessageDialog mdg = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, Localization.Language.Translate(databaseStateCode));
                        mdg.Run();
                    }
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                    return;
                }
            }


            if (databaseStateCode > 0)
            {
                MessageDialog mdg = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, Localization.Language.Translate(databaseStateCode));
                mdg.Run();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return;
            }

            try
            {
                // Loading must succeed here. ExecuteItems needs _xconf and _taxCodeControl for tax
                // lookups, and SetInitialBalance needs the GlobalVars lists, so any exception ends
                // the process with its message.
                var configManager = new XConfigProvider();

                #region Global Vars
                _xconf = configManager.Get(IniFile.ConfigID);
                GlobalVars.LoadInitialConfigurations();
                _taxCodeControl = new TaxCodeProvider();
                #endregion
            }
            catch (Exception ex)
            {
                MessageDialog mdg = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, "Error loading Configurations!\n" + ex.Message);
                mdg.Run();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return;
            }

            #endregion   Check Necessary files

            #region Language Translate

            // The casts walk the Alignment and HBox inside each image button to reach its label at
            // child index 1. If the button layout differs, an as-cast yields null and the chain
            // throws.
            label2.LabelProp = Localization.Language.Translate(14384);
            ((((this.btImport.Child as Gtk.Alignment).Child as Gtk.HBox).Children[1] as Gtk.Label).LabelProp) = Localization.Language.Translate(125);
            ((((this.btClose.Child as Gtk.Alignment).Child as Gtk.HBox).Children[1] as Gtk.Label).LabelProp) = Localization.Language.Translate(12228);

            #endregion

            // Handlers are attached only after every startup check has passed, so no button can
            // act on an unchecked setup.
            btImport.Clicked += OnButtonImportClicked;
            btClose.Clicked += OnButtonCloseClicked;
            btAnalize.Clicked += OnButtonAnalizeClicked;
            filechooserbutton1.FileSet += OnFileChanged;

            chbShowReport.Clicked += OnCheckBoxShowReportActivated;

            // Combo index 0 is the option that OnButtonImportClicked treats as
            // delete-before-import. Index 1 keeps existing data and is selected by default.
            combobox1.AppendText(Localization.Language.Translate(12103));
            combobox1.AppendText(Localization.Language.Translate(12101));
            combobox1.Active = 1;

            // Import stays disabled until OnButtonAnalizeClicked completes a successful analysis.
            btImport.Sensitive = false;

            // The Excel filter matches only the .xls pattern. The second filter lets any file be
            // chosen.
            var filter = new Gtk.FileFilter();
            filter.Name = "Excel";
            filter.AddPattern("*.xls");
            filechooserbutton1.AddFilter(filter);

            var filter2 = new Gtk.FileFilter();
            filter2.Name = "All Files";
            filter2.AddPattern("*.*");
            filechooserbutton1.AddFilter(filter2);

            // If the document counters table has any rows, the combo is forced to index 1 and
            // locked, so the delete-before-import option cannot be chosen on that database.
            if (Convert.ToInt32(Db.CurrentDatabase.ExecuteScalarCommand("select ifnull(count(*),0) from xconfigdocumentscounters;")) > 0)
            {
                combobox1.Active = 1;
                combobox1.Sensitive = false;
            }

            #region Initialize Globals

            // Providers are created here on the UI thread and reused by the worker thread that
            // runs the import chain. The counters below start at 0.
            _itemControl = new ItemProvider ();
            _itemGroupControl = new ItemGroupProvider();
            _customerControl = new RalnoRa.Data.EntityProvider();
            _fiscalTaxesBrazilProvider = new FiscalTaxesBrazilProvider();

            _customerCounter = 0;
            _itemGroupCounter = 0;
            _itemCounter = 0;

            #endregion

            #region Database Check
            // Second connection check, with one retry after 500 ms. If both attempts fail, the
            // process is killed after a translated message.
            Db.Configure();
            if (Db.Connect() != 0)
            {
                Thread.Sleep(500);
                if (Db.Connect() != 0)
                {
                    MessageDialog mdg = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, Localization.Language.Translate(9000));
                    mdg.Run();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
            #endregion

            // A valid /FilePath argument takes priority. Otherwise a workbook named XLS2XD.xls in
            // the working directory is preselected and recorded as the current file.
            if (!string.IsNullOrEmpty(this.currentExcelFile))
            {
                if (File.Exists(this.currentExcelFile))
                {
                    filechooserbutton1.SetUri(currentExcelFile);
                }
            }
            else if (File.Exists("XLS2XD.xls"))
            {
                filechooserbutton1.SetUri("XLS2XD.xls");
                currentExcelFile = "XLS2XD.xls";
            }
        }

        /// <summary>
        /// Scans name=value arguments for one whose name starts with /FilePath, ignoring case.
        /// Everything after the first '=' is joined back without the '=' signs, so
        /// /FilePath=C:\a=b.xls yields C:\ab.xls. The path is kept only if that file exists, and a
        /// later matching argument replaces an earlier one.
        /// </summary>
        public void CheckArgs(string[] args)
        {
            // With null arguments, currentExcelFile stays unset and the constructor falls back to
            // XLS2XD.xls.
            if (args == null)
            {
                return;
            }

            string[] arguments = null;
            string filepath = string.Empty;

            for (int i = 0; i < args.Length; i++)
            {
                arguments = args[i].Split('=');
                if (arguments != null && arguments.Length > 0)
                {
                    filepath = string.Empty;
                    // Joins every part after index 0. An argument with no '=' leaves an empty
                    // path, which File.Exists rejects.
                    for (int f = 1; f < arguments.Length; f++)
                    {
                        filepath += arguments[f];
                    }
                    Console.WriteLine(arguments[0]);
                    Console.WriteLine(filepath);
                    if (arguments[0].StartsWith("/FilePath", StringComparison.InvariantCultureIgnoreCase) && File.Exists(filepath))
                    {
                        this.currentExcelFile = filepath;
                    }
                }
            }
        }

        /// <summary>
        /// Open file
        /// </summary>
        public bool OpenExcelFile()
        {
            // Creates a new reader for currentExcelFile on every call and returns its Open result.
            // Any exception thrown while creating or opening it is shown in a modal error and
            // turns into false.
            try
            {
                this._excelFile = new ExcelDA(this.currentExcelFile);
                return _excelFile.Open();

            }
            catch (Exception ex)
            {
                MessageDialog md = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, Localization.Language.Translate(14373) + "\r\n" + ex.Message.ToString());
                md.Run();
                return false;
            }
        }

        /// <summary>
        /// Load all data
        /// </summary>
        public bool LoadData()
        {
            // Loads the sheets in a fixed order: customers, groups, items, fiscal. Each
            // GetDataTable call gets a sheet name and a second argument. A null result is replaced
            // by an empty named table, so later Rows.Count reads never see null. Each non-empty
            // validation result is appended under a header line for its sheet.
            string excelErrors = "";
            string lastValidationResult = "";
            try
            {
                #region Customers
                // Three sheet names come from Translate, so the workbook must use the sheet names
                // of the current language. The fiscal sheet name is fixed text.
                _dtCustomers = _excelFile.GetDataTable(Localization.Language.Translate(30017), 23);
                if (_dtCustomers == null)
                {
                    _dtCustomers = new DataTable("Entities");
                }

                lastValidationResult = ValidateCustomers();

                if (lastValidationResult != "")
                {
                    excelErrors += "*** " + RalnoRa.Utils.Localization.Language.Translate(100) + " *****************************" + "\r\n" + lastValidationResult;
                }
                #endregion
                #region ItemsGroup
                _dtItemsGroups = _excelFile.GetDataTable(Localization.Language.Translate(72), 7);
                if (_dtItemsGroups == null)
                {
                    _dtItemsGroups = new DataTable("ItemsGroups");
                }

                lastValidationResult = ValidateItemsGroups();

                if (lastValidationResult != "")
                {
                    excelErrors += "\r\n*** " + Localization.Language.Translate(72) + " *****************************" + "\r\n" + lastValidationResult;
                }
                #endregion

                #region Items
                _dtItems = _excelFile.GetDataTable(Localization.Language.Translate(900), 31);
                if (_dtItems == null)
                {
                    _dtItems = new DataTable("Items");
                }

                lastValidationResult = ValidateItems();

                if (lastValidationResult != "")
                {
                    excelErrors += "\r\n*** " + Localization.Language.Translate(900) + " ******************************" + "\r\n" + lastValidationResult;
                }

                //Fiscal Brasil
                _dtFiscalItems = _excelFile.GetDataTable("Fiscal Brasil", 50);
                // When the fiscal sheet is missing, the empty table makes ValidateFiscalItems only
                // clear _dicFiscalItems, so no item gets fiscal data.
                if (_dtFiscalItems == null)
                {
                    _dtFiscalItems = new DataTable("FiscalItems");
                }

                // Rebuilds _dicFiscalItems, which ExecuteItems and ExecuteItemsFiscal read later
                // in the import.
                lastValidationResult = this.ValidateFiscalItems();

                if (lastValidationResult != "")
                {
                    excelErrors += "\r\n*** Fiscal Brasil ******************************" + "\r\n" + lastValidationResult;
                }

                #endregion

                #region Store Excel Errors
                // Warnings never block the import; LoadData still returns true. Any earlier
                // report.txt is replaced, and the file is opened with the system's default handler
                // only when showAnalizeReport is set. A failure while writing or opening the
                // report is only logged.
                if (excelErrors != "")
                {
                    try
                    {
                        if (File.Exists("report.txt")) File.Delete("report.txt");
                        File.WriteAllText("report.txt", excelErrors);
                        Thread.Sleep(1000);

                        if (showAnalizeReport)
                        {
                            System.Diagnostics.Process.Start("report.txt");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }
                #endregion

                // True means every sheet was read and validated. Any warnings are in report.txt,
                // not in the result.
                return true;
            }
            catch (Exception ex)
            {
                // An exception while reading or validating aborts the analysis.
                // OnButtonAnalizeClicked then returns early, so Import stays disabled.
                MessageDialog md = new MessageDialog(this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, Localization.Language.Translate(14375) + "\r\n" + ex.Message.ToString());
                md.Run();
                return false;
            }
        }

        /// <summary>
        /// Closing the window ends the whole process, including any import thread still running.
        /// </summary>
        protected void OnDeleteEvent (object sender, DeleteEventArgs a)
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
            a.RetVal = true;
        }

        /// <summary>
        /// Disables all three buttons while the import runs. Only Close is enabled again later,
        /// either by ExecuteItemsFiscal at the end or by the catch block of whichever stage failed.
        /// </summary>
        protected void OnButtonImportClicked(object sender, EventArgs e)
        {
            btImport.Sensitive = false;
            btClose.Sensitive = false;
            btAnalize.Sensitive = false;
            // Index 0 asks for confirmation first. Answering anything but Yes enables Import and
            // Close again, but not Analyze, and starts nothing.
            if (combobox1.Active == 0) // Remover junat com importação
            {
                MessageDialog md = new MessageDialog(this, DialogFlags.Modal, MessageType.Question, ButtonsType.YesNo, "Atenção! Todos os dados vão ser eliminados da base de dados atual, continuar?");

                if (md.Run() != (int)ResponseType.Yes)
                {
                    btImport.Sensitive = true;
                    btClose.Sensitive = true;
                    md.Destroy();
                    return;
                }
                md.Destroy();

                // On the UI thread, before the worker starts, deletes every entity with KeyId
                // above 0 and all items and item groups. The import then finds no existing item or
                // group and inserts them all.
                Db.CurrentDatabase.ExecuteCommand("delete from entities where KeyId > 0; delete from items; delete from itemsGroups;");
            }

            // The whole chain runs on this thread, from ExecuteCustomers through
            // ExecuteItemsFiscal. Widget changes from it go through Application.Invoke.
            var thread = new Thread(ExecuteCustomers);
            thread.Start();

        }

        /// <summary>
        /// Ends the process immediately, like closing the window.
        /// </summary>
        protected void OnButtonCloseClicked(object sender, EventArgs e)
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Analysis is the only path that fills the four DataTables and _dicFiscalItems. Import is
        /// therefore enabled only after it succeeds, and Analyze stays disabled until another file
        /// is chosen.
        /// </summary>
        protected void OnButtonAnalizeClicked(object sender, EventArgs e)
        {
            if (!OpenExcelFile())
            {
                return;
            }
            if (!LoadData())
            {
                return;
            }

            // Shows the row counts of the four sheets, including rows that the import will later
            // skip.
            lbExcelInfo.LabelProp = excelInformation
            .Replace("<<ITEMS>>", _dtItems.Rows.Count.ToString())
            .Replace("<<ITEMSBRASIL>>", _dtFiscalItems.Rows.Count.ToString())
            .Replace("<<GROUPS>>", _dtItemsGroups.Rows.Count.ToString())
            .Replace("<<ENTITIES>>", _dtCustomers.Rows.Count.ToString());

            btImport.Sensitive = true;
            btAnalize.Sensitive = false;
            btClose.Sensitive = true;
        }

        /// <summary>
        /// A new file makes any earlier analysis stale. Import is disabled until Analyze runs on
        /// the new path.
        /// </summary>
        protected void OnFileChanged(object sender, EventArgs e)
        {
            currentExcelFile = filechooserbutton1.Filename;
            btImport.Sensitive = false;
            btAnalize.Sensitive = true;
            btClose.Sensitive = true;
        }

        /// <summary>
        /// Only changes whether a later LoadData opens report.txt. It has no effect on an analysis
        /// already done.
        /// </summary>
        protected void OnCheckBoxShowReportActivated(object sender, EventArgs e)
        {
            this.showAnalizeReport = chbShowReport.Active;
        }

        /// <summary>
        /// Checks each customer row whose column 0 is not blank and returns one line per problem.
        /// Each line starts with \r\n and gives the 1-based row index in the table. Lengths are
        /// measured on the untrimmed text, e.g. a 26-character key adds a line with |CHARS|
        /// replaced by 25. The result is empty when there are no problems or when the table is null
        /// or empty.
        /// </summary>
        public string ValidateCustomers()
        {
            string _lastValidationResult = "";

            if (_dtCustomers != null)
            {
                if (_dtCustomers.Rows.Count > 0)
                {
                    for (int i = 0; i < _dtCustomers.Rows.Count; i++)
                    {
                        // Rows whose key is blank after trimming are skipped without a message.
                        if (!_dtCustomers.Rows[i].IsNull(0) && _dtCustomers.Rows[i][0].ToString().Trim() != "")
                        {
                            if (_dtCustomers.Rows[i][0].ToString().Length > 25)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20144) + Localization.Language.Translate(20145).Replace("|CHARS|", "25");
                            }
                            // Required columns (1, 2, 4, 5, 8 to 13) get either a missing-value
                            // message or a too-long message. The optional columns 3, 6, 7, 14 and
                            // 15 get only the length check.
                            if (_dtCustomers.Rows[i].IsNull(1) || _dtCustomers.Rows[i][1].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20146);
                            }
                            else if (_dtCustomers.Rows[i][1].ToString().Length > 100)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20146) + Localization.Language.Translate(20145).Replace("|CHARS|", "100");
                            }
                            if (_dtCustomers.Rows[i].IsNull(2) || _dtCustomers.Rows[i][2].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20147);
                            }
                            else if (_dtCustomers.Rows[i][2].ToString().Length > 30)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20147) + Localization.Language.Translate(20145).Replace("|CHARS|", "30");
                            }
                            if (!_dtCustomers.Rows[i].IsNull(3) && _dtCustomers.Rows[i][3].ToString().Length > 50)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20148) + Localization.Language.Translate(20145).Replace("|CHARS|", "50");
                            }
                            if (_dtCustomers.Rows[i].IsNull(4) || _dtCustomers.Rows[i][4].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20148);
                            }
                            else if (_dtCustomers.Rows[i][4].ToString().Length > 200)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20148) + Localization.Language.Translate(20145).Replace("|CHARS|", "200");
                            }
                            if (_dtCustomers.Rows[i].IsNull(5) || _dtCustomers.Rows[i][5].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(46058);
                            }
                            else if (_dtCustomers.Rows[i][5].ToString().Length > 100)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(46058) + Localization.Language.Translate(20145).Replace("|CHARS|", "100");
                            }
                            if (!_dtCustomers.Rows[i].IsNull(6) && _dtCustomers.Rows[i][6].ToString().Length > 60)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20150) + Localization.Language.Translate(20145).Replace("|CHARS|", "60");
                            }
                            if (!_dtCustomers.Rows[i].IsNull(7) && _dtCustomers.Rows[i][7].ToString().Length > 100)
                            {
                                _lastValidationResult += $"\r\nLinha {i + 1} : {RalnoRa.Utils.Localization.Language.Translate(46932)}. {Localization.Language.Translate(20145).Replace("|CHARS|", "100")}";
                            }
                            if (_dtCustomers.Rows[i].IsNull(8) || _dtCustomers.Rows[i][8].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20149);
                            }
                            else if (_dtCustomers.Rows[i][8].ToString().Length > 20)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20149) + Localization.Language.Translate(20145).Replace("|CHARS|", "20");
                            }
                            if (_dtCustomers.Rows[i].IsNull(9) || _dtCustomers.Rows[i][9].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20150);
                            }
                            else if (_dtCustomers.Rows[i][9].ToString().Length > 20)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20150) + Localization.Language.Translate(20145).Replace("|CHARS|", "20");
                            }
                            // Country must be one or two characters, e.g. PT. A blank value, or
                            // one of three or more characters, adds the message with the example
                            // list. ExecuteCustomers replaces such values with IniFile.Lang.
                            if (_dtCustomers.Rows[i].IsNull(10) || _dtCustomers.Rows[i][10].ToString().Trim() == "" || _dtCustomers.Rows[i][10].ToString().Length > 2)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\nLinha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20151) + " (EX: PT ES IT ...)";
                            }
                            else if (_dtCustomers.Rows[i][10].ToString().Length > 20)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20151) + Localization.Language.Translate(20145).Replace("|CHARS|", "20");
                            }
                            if (_dtCustomers.Rows[i].IsNull(11) || _dtCustomers.Rows[i][11].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20152);
                            }
                            else if (_dtCustomers.Rows[i][11].ToString().Length > 20)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20152) + Localization.Language.Translate(20145).Replace("|CHARS|", "20");
                            }
                            if (_dtCustomers.Rows[i].IsNull(12) || _dtCustomers.Rows[i][12].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20153);
                            }
                            else if (_dtCustomers.Rows[i][12].ToString().Length > 20)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20153) + Localization.Language.Translate(20145).Replace("|CHARS|", "20");
                            }
                            if (_dtCustomers.Rows[i].IsNull(13) || _dtCustomers.Rows[i][13].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20154);
                            }
                            else if (_dtCustomers.Rows[i][13].ToString().Length > 20)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20154) + Localization.Language.Translate(20145).Replace("|CHARS|", "20");
                            }
                            if (!_dtCustomers.Rows[i].IsNull(14) && _dtCustomers.Rows[i][14].ToString().Length > 20)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20154) + Localization.Language.Translate(20145).Replace("|CHARS|", "20");
                            }
                            if (!_dtCustomers.Rows[i].IsNull(15) && _dtCustomers.Rows[i][15].ToString().Length > 255)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20155) + Localization.Language.Translate(20145).Replace("|CHARS|", "255");
                            }
                        }
                    }
                }
            }
            return _lastValidationResult;
        }

        /// <summary>
        /// For each row whose column 0 is not blank, requires column 0 and column 1 (the parent) to
        /// parse as int. Column 2, the description, must be present and at most 30 characters. For
        /// example, the row 10, x, Drinks adds one line, for the parent.
        /// </summary>
        public string ValidateItemsGroups()
        {
            string _lastValidationResult = "";
            int _outInt = 0;

            if (_dtItemsGroups != null)
            {
                if (_dtItemsGroups.Rows.Count > 0)
                {
                    for (int i = 0; i < _dtItemsGroups.Rows.Count; i++)
                    {
                        if (!_dtItemsGroups.Rows[i].IsNull(0) && _dtItemsGroups.Rows[i][0].ToString().Trim() != "")
                        {
                            if (!int.TryParse(_dtItemsGroups.Rows[i][0].ToString(), out _outInt))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20156);
                            }
                            // A blank parent and a non-numeric parent share one message.
                            // ExecuteItemGroups stores parent 0 in both cases.
                            if (_dtItemsGroups.Rows[i].IsNull(1) || _dtItemsGroups.Rows[i][1].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20157);
                            }
                            else if (!int.TryParse(_dtItemsGroups.Rows[i][1].ToString(), out _outInt))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20157);
                            }
                            if (_dtItemsGroups.Rows[i].IsNull(2) || _dtItemsGroups.Rows[i][2].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20158);
                            }
                            else if (_dtItemsGroups.Rows[i][2].ToString().Length > 30)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20158) + Localization.Language.Translate(20145).Replace("|CHARS|", "30");
                            }
                        }
                    }
                }
            }
            return _lastValidationResult;
        }

        /// <summary>
        /// For each row whose key is not blank, checks the lengths of the key, description and
        /// short name. It also requires columns 3 to 8 to parse as decimal and columns 9 and 10 as
        /// int, and reports repeated barcodes in column 14. Lines for columns 1 and 2 use a 'Linha:
        /// n Coluna: ' prefix; the others use 'Linha n : '. The table itself is not changed.
        /// </summary>
        public string ValidateItems()
        {
            string _lastValidationResult = "";
            int _outInt = 0;
            decimal decValue = decimal.Zero;
            string _column = "";
            List<string> duplicatedBarcodes = new List<string>();

            if (_dtItems != null)
            {
                if (_dtItems.Rows.Count > 0)
                {
                    for (int i = 0; i < _dtItems.Rows.Count; i++)
                    {
                        _column = "\r\nLinha: " + (i + 1).ToString() + " Coluna: ";
                        if (!_dtItems.Rows[i].IsNull(0) && _dtItems.Rows[i][0].ToString().Trim() != "")
                        {
                            if (_dtItems.Rows[i][0].ToString().Length > 25)
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20159) + Localization.Language.Translate(20145).Replace("|CHARS|", "25");
                            }
                            if (_dtItems.Rows[i].IsNull(1) || _dtItems.Rows[i][1].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + _column + "1 : " + Localization.Language.Translate(20158);
                            }
                            else if (_dtItems.Rows[i][1].ToString().Length > 200)
                            {
                                _lastValidationResult = _lastValidationResult + _column + "1 : " + Localization.Language.Translate(20158) + Localization.Language.Translate(20145).Replace("|CHARS|", "200");
                            }
                            if (_dtItems.Rows[i].IsNull(2) || _dtItems.Rows[i][2].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + _column + "2 : " + Localization.Language.Translate(20158);
                            }
                            else if (_dtItems.Rows[i][2].ToString().Length > 20)
                            {
                                _lastValidationResult = _lastValidationResult + _column + "2 : " + Localization.Language.Translate(20158) + Localization.Language.Translate(20145).Replace("|CHARS|", "20");
                            }
                            if (_dtItems.Rows[i].IsNull(3) || _dtItems.Rows[i][3].ToString().Trim() == "")
                            {
                                // Columns 3 to 7 are the five retail prices. They are reported as
                                // numbers 1 to 5 through the |N| placeholder.
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "1");
                            }
                            else if (!decimal.TryParse(_dtItems.Rows[i][3].ToString(), out decValue))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "1");
                            }
                            if (_dtItems.Rows[i].IsNull(4) || _dtItems.Rows[i][4].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "2");
                            }
                            else if (!decimal.TryParse(_dtItems.Rows[i][4].ToString(), out decValue))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "2");
                            }
                            if (_dtItems.Rows[i].IsNull(5) || _dtItems.Rows[i][5].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "3");
                            }
                            else if (!decimal.TryParse(_dtItems.Rows[i][5].ToString(), out decValue))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "3");
                            }
                            if (_dtItems.Rows[i].IsNull(6) || _dtItems.Rows[i][6].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "4");
                            }
                            else if (!decimal.TryParse(_dtItems.Rows[i][6].ToString(), out decValue))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "4");
                            }
                            if (_dtItems.Rows[i].IsNull(7) || _dtItems.Rows[i][7].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "5");
                            }
                            else if (!decimal.TryParse(_dtItems.Rows[i][7].ToString(), out decValue))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20160).Replace("|N|", "5");
                            }
                            if (_dtItems.Rows[i].IsNull(8) || _dtItems.Rows[i][8].ToString().Trim() == "")
                            {
                                // Column 8, which ExecuteItems reads as the purchase price, has
                                // its own message key with |N| set to 5.
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(35285).Replace("|N|", "5");
                            }
                            else if (!decimal.TryParse(_dtItems.Rows[i][8].ToString(), out decValue))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(35285).Replace("|N|", "5");
                            }
                            if (_dtItems.Rows[i].IsNull(9) || _dtItems.Rows[i][9].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20156);
                            }
                            else if (!int.TryParse(_dtItems.Rows[i][9].ToString(), out _outInt))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20156);
                            }
                            if (_dtItems.Rows[i].IsNull(10) || _dtItems.Rows[i][10].ToString().Trim() == "")
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20161);
                            }
                            else if (!int.TryParse(_dtItems.Rows[i][10].ToString(), out _outInt))
                            {
                                _lastValidationResult = _lastValidationResult + "\r\n" +
                                    "Linha " + (i + 1).ToString() + " : " + Localization.Language.Translate(20161);
                            }

                            #region Barcode Duplicated
                            // The first row with a given barcode text enters the list, and later
                            // rows with exactly the same text are reported. The comparison is
                            // exact and case-sensitive. ExecuteItems applies the same first-wins
                            // rule and clears the repeated barcode.
                            if (!_dtItems.Rows[i].IsNull(14))
                            {
                                if (!string.IsNullOrEmpty(_dtItems.Rows[i][14].ToString()))
                                {
                                    if (duplicatedBarcodes.Contains(_dtItems.Rows[i][14].ToString()))
                                    {
                                        _lastValidationResult = _lastValidationResult + $"\r\nLinha{i + 1} : Duplicated Barcode - IGNORED!";
                                    }
                                    else
                                    {
                                        duplicatedBarcodes.Add(_dtItems.Rows[i][14].ToString());
                                    }
                                }
                            }
                            #endregion
                        }//if(_dtItems.Rows[i].IsNull(0) ...
                    }//for (int i = 0; i < _dtItems.Rows.Count; i++) 
                }//if(_dtItems.Rows.Count > 0)
            }//if(_dtItems != null)
            return _lastValidationResult;
        }

        /// <summary>
        /// Builds _dicFiscalItems from the Fiscal Brasil sheet, keyed by the trimmed, upper-cased item key, and
        /// returns warning lines. Rows without a key, or without a known NCM code, are left out.
        /// </summary>
        public string ValidateFiscalItems()
        {
            string _lastValidationResult = string.Empty;
            // Cleared on every call, so a second analysis never keeps rows from an earlier
            // workbook.
            this._dicFiscalItems.Clear();
            if (this._dtFiscalItems != null)
            {
                if (this._dtFiscalItems.Rows.Count > 0)
                {
                    // The per-row values are declared once and reset at the top of each iteration.
                    // A row that skips a column parse therefore never inherits the previous row's
                    // value.
                    string _itemKeyId = "";
                    int _cfop = 0;
                    int _ncmCode = 0;
                    string _ncmRegion = "";
                    int _nmcRegionCode = 0;
                    int _cestCode = 0;
                    int _icmsCode = 0;
                    decimal _icmsTax = 0;
                    int _pisInCode = 0;
                    decimal _pisInTax = 0;
                    int _pisOutCode = 0;
                    decimal _pisOutTax = 0;
                    int _cofinsInCode = 0;
                    decimal _cofinsInTax = 0;
                    int _cofinsOutCode = 0;
                    decimal _cofinsOutTax = 0;
                    int _ipiCode = 0;
                    decimal _ipiTax = 0;
                    decimal _fcpTax = 0;
                    decimal _fcpSTTax = 0;
                    decimal _redBcTax = 0;
                    decimal _mVASTTax = 0;
                    decimal _redBCSTTax = 0;
                    decimal _iCMSSTTax = 0;
                    decimal _difTax = 0;
                    decimal _csosnTax = 0;
                    decimal _stTax = 0;
                    string _benefCode = "";

                    #region Validations
                    // Each lookup list is loaded once and cached. An empty list only adds a
                    // warning, and the row loop still runs.
                    if (this.ncmList == null)
                        ncmList = NcmBO.GetInstance().GetNcmList();
                    // With an empty NCM list, every row with a positive NCM code fails the lookup
                    // below and is skipped.
                    if (this.ncmList.Count <= 0)
                        _lastValidationResult += "Não existem definições de códigos NCM. Verifique ficheiro NCM.csv" + "\r\n";

                    if (this.cestList == null)
                        cestList = NcmBO.GetInstance().GetCestList();
                    if (this.cestList.Count <= 0)
                        _lastValidationResult += "Não existem definições de códigos CEST. Verifique ficheiro CEST.csv" + "\r\n";

                    // ICMS and CSOSN definitions share one list, so a row's ICMS code can match a
                    // definition of either type.
                    if (this.icmsList == null)
                        this.icmsList = this._fiscalTaxesBrazilProvider.GetAll(" WHERE Type = 'ICMS' OR Type = 'CSOSN' ");
                    if (this.icmsList.Count <= 0)
                        _lastValidationResult += "Não existem definições de códigos ICMS nesta base de dados." + "\r\n";

                    if (this.pisList == null)
                        this.pisList = this._fiscalTaxesBrazilProvider.GetAll(" WHERE Type = 'PIS'");
                    if (this.pisList.Count <= 0)
                        _lastValidationResult += "Não existem definições de códigos PIS nesta base de dados." + "\r\n";

                    if (this.cofinsList == null)
                        this.cofinsList = this._fiscalTaxesBrazilProvider.GetAll(" WHERE Type = 'COFINS'");
                    if (this.cofinsList.Count <= 0)
                        _lastValidationResult += "Não existem definições de códigos COFINS nesta base de dados." + "\r\n";

                    #endregion

                    for (int i = 0; i < this._dtFiscalItems.Rows.Count; i++)//For
                    {
                        _itemKeyId = "";
                        _cfop = 0;
                        _ncmCode = 0;
                        _ncmRegion = "";
                        _nmcRegionCode = 0;
                        _cestCode = 0;
                        _icmsCode = 0;
                        _icmsTax = 0;
                        _pisInCode = 0;
                        _pisInTax = 0;
                        _pisOutCode = 0;
                        _pisOutTax = 0;
                        _cofinsInCode = 0;
                        _cofinsInTax = 0;
                        _cofinsOutCode = 0;
                        _cofinsOutTax = 0;
                        _ipiCode = 0;
                        _ipiTax = 0;
                        _fcpTax = 0;
                        _fcpSTTax = 0;
                        _redBcTax = 0;
                        _mVASTTax = 0;
                        _redBCSTTax = 0;
                        _iCMSSTTax = 0;
                        _difTax = 0;
                        _csosnTax = 0;
                        _stTax = 0;
                        _benefCode = "";
                        // Column 0 is trimmed and upper-cased to match the keys that ExecuteItems
                        // builds. A failed TryParse sets its out value to 0, so '12a' in column 1
                        // gives CFOP 0 with no warning. Every row needs at least 27 columns; a
                        // narrower sheet throws here, and LoadData reports the failure.
                        _itemKeyId = this._dtFiscalItems.Rows[i][0].ToString().Trim().ToUpper();
                        int.TryParse(this._dtFiscalItems.Rows[i][1].ToString(), out _cfop);
                        int.TryParse(this._dtFiscalItems.Rows[i][2].ToString(), out _ncmCode);
                        _ncmRegion = this._dtFiscalItems.Rows[i][3].ToString();
                        int.TryParse(this._dtFiscalItems.Rows[i][4].ToString(), out _cestCode);
                        int.TryParse(this._dtFiscalItems.Rows[i][5].ToString(), out _icmsCode);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][6].ToString(), out _icmsTax);
                        int.TryParse(this._dtFiscalItems.Rows[i][7].ToString(), out _pisInCode);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][8].ToString(), out _pisInTax);
                        int.TryParse(this._dtFiscalItems.Rows[i][9].ToString(), out _pisOutCode);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][10].ToString(), out _pisOutTax);
                        int.TryParse(this._dtFiscalItems.Rows[i][11].ToString(), out _cofinsInCode);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][12].ToString(), out _cofinsInTax);
                        int.TryParse(this._dtFiscalItems.Rows[i][13].ToString(), out _cofinsOutCode);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][14].ToString(), out _cofinsOutTax);
                        int.TryParse(this._dtFiscalItems.Rows[i][15].ToString(), out _ipiCode);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][16].ToString(), out _ipiTax);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][17].ToString(), out _fcpTax);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][18].ToString(), out _fcpSTTax);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][19].ToString(), out _redBcTax);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][20].ToString(), out _mVASTTax);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][21].ToString(), out _redBCSTTax);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][22].ToString(), out _iCMSSTTax);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][23].ToString(), out _difTax);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][24].ToString(), out _csosnTax);
                        decimal.TryParse(this._dtFiscalItems.Rows[i][25].ToString(), out _stTax);
                        // The benefit code in column 26 is kept as raw text, untrimmed.
                        _benefCode = this._dtFiscalItems.Rows[i][26].ToString();

                        #region Validations

                        // A skipped row never enters _dicFiscalItems, so its item gets no fiscal
                        // data from this sheet.
                        if (string.IsNullOrEmpty(_itemKeyId))
                        {
                            _lastValidationResult += $"Fiscal Brasil Linha {i + 1} : Código de artigo Inválido - importação ignorada." + "\r\n";
                            continue;
                        }

                        if (_ncmCode > 0)
                        {
                            if (this.ncmList.FirstOrDefault(o => o.Code == _ncmCode) == null)
                            {
                                _lastValidationResult += $"Fiscal Brasil Linha {i + 1} : Código NCM Inválido - importação ignorada." + "\r\n";
                                continue;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(_ncmRegion))
                                {
                                    // The letter is upper-cased but not trimmed, so ' I' counts as
                                    // an unknown letter and becomes 0.
                                    _ncmRegion = _ncmRegion.ToUpper();
                                    if (_ncmRegion != "N" && _ncmRegion != "I" && _ncmRegion != "E" && _ncmRegion != "M")
                                    {
                                        _lastValidationResult += $"Fiscal Brasil Linha {i + 1}: Local NCM não é válido, alterado para Nacional." + "\r\n";
                                    }
                                    else
                                    {
                                        // N needs no case because _nmcRegionCode already holds 0.
                                        switch (_ncmRegion)
                                        {
                                            case "I":
                                                _nmcRegionCode = 1;
                                                break;
                                            case "E":
                                                _nmcRegionCode = 2;
                                                break;
                                            case "M":
                                                _nmcRegionCode = 3;
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    _lastValidationResult +=
                                        $"Fiscal Brasil Linha {i + 1}: Local NCM não é válido, alterado para Nacional." + "\r\n";
                                }
                            }
                        }
                        else
                        {
                            _lastValidationResult += $"Fiscal Brasil Linha {i + 1} : Código NCM inválido. importação ignorada" + "\r\n";
                            continue;
                        }

                        // An unknown CEST code only adds a warning, and the code is kept as given.
                        // The check is skipped when cestList is empty.
                        if (_cestCode > 0 && this.cestList.Count > 0)
                        {
                            if (this.cestList.FirstOrDefault(o => o.Code == _cestCode) == null)
                            {
                                _lastValidationResult += $"Fiscal Brasil Linha {i + 1} : Código CEST inválido, por favor verifique após importação." + "\r\n";
                            }
                        }

                        // For ICMS, outgoing PIS, incoming PIS and outgoing COFINS, the sheet code
                        // is replaced by the Id of the first definition with that Code, or by 0
                        // with a warning. For example, ICMS code 60 found with Id 7 stores 7. The
                        // incoming COFINS and IPI codes are stored as given.
                        FiscalTaxesBrazilBE tempVarFiscalTaxesBrazilBE1 =
                            this.icmsList.FirstOrDefault(o => o.Code == _icmsCode);
                        if ((tempVarFiscalTaxesBrazilBE1 == null))
                        {
                            _lastValidationResult +=
                                $"Fiscal Brasil Linha {i + 1} : Código ICMS Inválido, por favor verifique após importação" + "\r\n";
                            _icmsCode = 0;
                        }
                        else
                        {
                            _icmsCode = tempVarFiscalTaxesBrazilBE1.Id;
                        }

                        FiscalTaxesBrazilBE tempVarFiscalTaxesBrazilBE2 =
                            this.pisList.FirstOrDefault(o => o.Code == _pisOutCode);
                        if ((tempVarFiscalTaxesBrazilBE2 == null))
                        {
                            _lastValidationResult +=
                                $"Fiscal Brasil Linha {i + 1} : Código PIS de Saída Inválido, por favor verifique após importação" + "\r\n";
                            _pisOutCode = 0;
                        }
                        else
                        {
                            _pisOutCode = tempVarFiscalTaxesBrazilBE2.Id;
                        }

                        FiscalTaxesBrazilBE tempVarFiscalTaxesBrazilBE3 =
                            this.pisList.FirstOrDefault(o => o.Code == _pisInCode);
                        if ((tempVarFiscalTaxesBrazilBE3 == null))
                        {
                            _lastValidationResult +=
                                $"Fiscal Brasil Linha {i + 1} : Código PIS de Entrada Inválido, por favor verifique após importação" + "\r\n";
                            _pisInCode = 0;
                        }
                        else
                        {
                            _pisInCode = tempVarFiscalTaxesBrazilBE3.Id;
                        }

                        FiscalTaxesBrazilBE tempVarFiscalTaxesBrazilBE4 =
                            this.cofinsList.FirstOrDefault(o => o.Code == _cofinsOutCode);
                        if ((tempVarFiscalTaxesBrazilBE4 == null))
                        {
                            _lastValidationResult +=
                                $"Fiscal Brasil Linha {i + 1} : Código COFINS Inválido, por favor verifique após importação" + "\r\n";
                            _cofinsOutCode = 0;
                        }
                        else
                        {
                            _cofinsOutCode = tempVarFiscalTaxesBrazilBE4.Id;
                        }

                        #endregion

                        // The duplicate check runs after the lookups, so warnings for a repeated
                        // row are still printed. The first row for a key wins. Keys are compared
                        // trimmed and upper-cased, as ExecuteItems does.
                        if (this._dicFiscalItems.ContainsKey(_itemKeyId))
                        {
                            _lastValidationResult +=
                                $"Fiscal Brasil Linha {i + 1} : Código de artigo repetido, vai ser ignorado." + "\r\n";
                            continue;
                        }

                        // Only rows that passed the key and NCM checks and are not repeats reach
                        // this point. Column 24 is stored as CredSNTax.
                        this._dicFiscalItems.Add(_itemKeyId, (new ItemTaxesBrazil(_itemKeyId)
                        {
                            ItemKeyId = _itemKeyId,
                            Cfop = _cfop,
                            NcmCode = _ncmCode,
                            NcmRegion = _nmcRegionCode,
                            CestCode = _cestCode,
                            IcmsCode = _icmsCode,
                            IcmsTax = _icmsTax,
                            PisInCode = _pisInCode,
                            PisInTax = _pisInTax,
                            PisOutCode = _pisOutCode,
                            PisOutTax = _pisOutTax,
                            CofinsInCode = _cofinsInCode,
                            CofinsInTax = _cofinsInTax,
                            CofinsOutCode = _cofinsOutCode,
                            CofinsOutTax = _cofinsOutTax,
                            IpiCode = _ipiCode,
                            IpiTax = _ipiTax,
                            FcpTax = _fcpTax,
                            FcpSTTax = _fcpSTTax,
                            RedBCTax = _redBcTax,
                            MVASTTax = _mVASTTax,
                            RedBCSTTax = _redBCSTTax,
                            ICMSSTTax = _iCMSSTTax,
                            DifTax = _difTax,
                            CredSNTax = _csosnTax,
                            STTax = _stTax,
                            BenefCode = _benefCode,
                        }));


                    }//for
                }//If Rows.Count >0
            }
            // Each line here ends with \r\n, while the other validators start each line with it.
            return _lastValidationResult;
        }

        /// <summary>
        /// Runs on the import thread. For each row with a non-empty key, it reads columns 1 to 22
        /// into locals with defaults. It then loads the entity by trimmed, upper-cased key or
        /// creates one, rebuilds its types, copies the fields and saves. A new entity with a
        /// nonzero balance also gets an opening checking-account document. An exception stops the
        /// whole chain at that row, so the later stages do not run.
        /// </summary>
        public void ExecuteCustomers()
        {
            #region Execute Customers V4

            // The row count and loop index are shared with the progress and error lambdas, which
            // run later on the UI thread.
            int tempCounter = 0;

            string _keyId = "";
            string _name = "";
            string _vat = "";
            string _identificationNumber = "";
            string _address = "";
            string _neighborhood = "";
            string _portNumber = "";
            string _complement = "";
            string _state = "";
            string _city = "";
            string _country = "";
            string _postalCode = "";
            string _mobilePhone = "";
            string _phone = "";
            string _fax = "";
            string _email = "";
            string _obs = "";
            // Fallbacks used when a column is null or does not parse.
            DateTime _date = DateTime.MinValue;
            string _entityType = "0";
            int _taxtype = 0;
            int _defaultPaymentMode = 0;
            int _salesMan = 0;
            decimal _balance = decimal.Zero;

            int i = 0;

            try
            {
                tempCounter = _dtCustomers.Rows.Count;
                for (i = 0; i < tempCounter; i++)
                {
                    if (!_dtCustomers.Rows[i].IsNull(0) && !string.IsNullOrEmpty(_dtCustomers.Rows[i][0].ToString()))
                    {
                        // Keys are trimmed and upper-cased, so 'ab1 ' and 'AB1' update the same
                        // entity.
                        _keyId = _dtCustomers.Rows[i][0].ToString().Trim().ToUpper();
                        DataRow row = _dtCustomers.Rows[i];
                        if (row != null)
                        {
                            if (!row.IsNull(1))
                                _name = _dtCustomers.Rows[i][1].ToString().Trim();
                            else
                                _name = "";
                            // A blank or null VAT becomes empty when SolroMex.ClientCountryCode is
                            // 55. For any other code it becomes a fixed fallback number.
                            if (!row.IsNull(2))
                            {
                                _vat = _dtCustomers.Rows[i][2].ToString().Trim();
                                if (string.IsNullOrEmpty(_vat))
                                {
                                    _vat = (SolroMex.ClientCountryCode == 55 ? "" : "999999990");
                                }
                            }
                            else
                                _vat = (SolroMex.ClientCountryCode == 55 ? "" : "999999990");
                            if (!row.IsNull(3))
                                _identificationNumber = _dtCustomers.Rows[i][3].ToString();
                            else
                                _identificationNumber = string.Empty;
                            if (!row.IsNull(4))
                                _address = _dtCustomers.Rows[i][4].ToString().Trim();
                            else
                                _address = "";
                            if (!row.IsNull(5))
                                _neighborhood = _dtCustomers.Rows[i][5].ToString().Trim();
                            else
                                _neighborhood = string.Empty;
                            if (!row.IsNull(6))
                                _portNumber = _dtCustomers.Rows[i][6].ToString();
                            else
                                _portNumber = string.Empty;
                            // The complement is trimmed and cut to 100 characters, the same limit
                            // ValidateCustomers reports for column 7.
                            _complement = (row.GetValueOrFallback<string>(7) ?? string.Empty).Trim();
                            _complement = _complement.Length > 100 ? _complement.Substring(0, 100) : _complement;
                            if (!row.IsNull(8))
                                _state = _dtCustomers.Rows[i][8].ToString().Trim();
                            else
                                _state = "";
                            if (!row.IsNull(9))
                                _city = _dtCustomers.Rows[i][9].ToString().Trim();
                            else
                                _city = "";
                            // A country value that is blank or longer than two characters falls
                            // back to IniFile.Lang. For example, 'Portugal' becomes PT when the
                            // INI language is PT.
                            if (!row.IsNull(10))
                            {
                                _country = _dtCustomers.Rows[i][10].ToString().Trim();
                                if (_country.Length > 2 || string.IsNullOrEmpty(_country))
                                {
                                    _country = IniFile.Lang;
                                }
                            }
                            else
                                _country = IniFile.Lang;
                            if (!row.IsNull(11))
                                _postalCode = _dtCustomers.Rows[i][11].ToString().Trim();
                            else
                                _postalCode = "";
                            if (!row.IsNull(12))
                                _mobilePhone = _dtCustomers.Rows[i][12].ToString().Trim();
                            else
                                _mobilePhone = "";
                            if (!row.IsNull(13))
                                _phone = _dtCustomers.Rows[i][13].ToString().Trim();
                            else
                                _phone = "";
                            if (!row.IsNull(14))
                                _fax = _dtCustomers.Rows[i][14].ToString().Trim();
                            else
                                _fax = "";
                            if (!row.IsNull(15))
                                _email = _dtCustomers.Rows[i][15].ToString().Trim();
                            else
                                _email = "";
                            if (!row.IsNull(16))
                                _obs = _dtCustomers.Rows[i][16].ToString().Trim();
                            else
                                _obs = "";
                            // A date that does not parse is stored as DateTime.MinValue.
                            if (!row.IsNull(17))
                            {
                                if (!DateTime.TryParse(_dtCustomers.Rows[i][17].ToString(), out _date))
                                    _date = DateTime.MinValue;
                            }
                            else
                                _date = DateTime.MinValue;
                            if (!row.IsNull(18))
                                _entityType = _dtCustomers.Rows[i][18].ToString().Trim();
                            else
                                _entityType = "0";
                            // Fallbacks when a value does not parse: tax type 0, payment mode 1,
                            // salesman 0. The balance uses StringToDecimalIgnoreErrors with 0 as
                            // its fallback.
                            if (!row.IsNull(19))
                            {
                                if (!int.TryParse(_dtCustomers.Rows[i][19].ToString(), out _taxtype))
                                    _taxtype = 0;
                            }
                            else
                                _taxtype = 0;
                            if (!row.IsNull(20))
                            {
                                if (!int.TryParse(_dtCustomers.Rows[i][20].ToString(), out _defaultPaymentMode))
                                    _defaultPaymentMode = 1;
                            }
                            else
                                _defaultPaymentMode = 1;
                            if (!row.IsNull(21))
                            {
                                if (!int.TryParse(_dtCustomers.Rows[i][21].ToString(), out _salesMan))
                                    _salesMan = 0;
                            }
                            else
                                _salesMan = 0;
                            if (!row.IsNull(22))
                                _balance = StringUtils.StringToDecimalIgnoreErrors(_dtCustomers.Rows[i][22], decimal.Zero);
                            else
                                _balance = 0;
                        }


                        // Name and VAT are set only for new entities. An existing entity keeps its
                        // own name and VAT, while every field assigned below is overwritten.
                        bool isInsert = false;
                        _customer = _customerControl.Get(_keyId);
                        if (_customer == null)
                        {
                            isInsert = true;
                            _customer = new RalnoRa.Entities.Entity();
                            _customer.Guid = System.Guid.NewGuid();
                            _customer.KeyId = _keyId;
                            _customer.Name = _name;
                            _customer.Vat = _vat;
                        }
                        // Types are rebuilt on every import. '0' or '1' adds one type with a
                        // translated description. A list like '1;0' or '1,0' adds each distinct 0
                        // or 1 with an empty description and takes the first valid value as
                        // EntityType, 1 in that example. Any other value, e.g. '2', leaves Types
                        // empty and EntityType 0.
                        _customer.Types = new Dictionary<int, EntityTypes>();
                        if (_entityType == "0")
                            _customer.Types.Add(0, new EntityTypes() { Id = 0, Description = Localization.Language.Translate(4235) });
                        else if (_entityType == "1")
                            _customer.Types.Add(1, new EntityTypes() { Id = 1, Description = Localization.Language.Translate(14366) });
                        else if (_entityType.Contains(";"))
                        {
                            int temtType = -1;
                            string[] entities = _entityType.Split(';');
                            _entityType = "0";
                            for (int f = 0; f < entities.Length; f++)
                            {
                                if (int.TryParse(entities[f].Trim(), out temtType) && (temtType >= 0 && temtType <= 1))
                                {
                                    if (_customer.Types.Count == 0)
                                        _entityType = temtType.ToString();
                                    if (!_customer.Types.ContainsKey(temtType))
                                    {
                                        _customer.Types.Add(temtType, new EntityTypes() { Id = temtType, Description = "" });
                                    }
                                }
                            }
                        }
                        else if (_entityType.Contains(","))
                        {
                            int tempType = -1;
                            string[] entities = _entityType.Split(',');
                            _entityType = "0";
                            for (int f = 0; f < entities.Length; f++)
                            {
                                if (int.TryParse(entities[f].Trim(), out tempType) && (tempType >= 0 && tempType <= 1))
                                {
                                    if (_customer.Types.Count == 0)
                                        _entityType = tempType.ToString();
                                    if (!_customer.Types.ContainsKey(tempType))
                                    {
                                        _customer.Types.Add(tempType, new EntityTypes() { Id = tempType, Description = "" });
                                    }
                                }
                            }
                        }
                        else
                            _entityType = "0";
                        _customer.IdentificationNumber = _identificationNumber;
                        _customer.Address = _address;
                        _customer.Neighborhood = _neighborhood;
                        _customer.PortNumber = _portNumber;
                        _customer.Complement = _complement;
                        _customer.State = _state;
                        _customer.City = _city;
                        _customer.Country = _country;
                        _customer.PostalCode = _postalCode;
                        _customer.MobilePhone1 = _mobilePhone;
                        _customer.Phone1 = _phone;
                        _customer.Fax1 = _fax;
                        _customer.Email1 = _email;
                        _customer.Obs = _obs;
                        _customer.DateOfBirth = _date;
                        // In every branch above, _entityType ends as '0' or '1'.
                        _customer.EntityType = Convert.ToInt32(_entityType);
                        _customer.HoldingTaxType = _taxtype;
                        _customer.SalesMan = _salesMan;
                        _customer.DefaultPaymentMode = _defaultPaymentMode;
                        _customer.Balance = _balance;
                        // The insert-or-update flag comes from the key lookup above.
                        RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.Entity>(_customerControl, _customer, isInsert);

                        // Only new entities get the opening-balance document. For an existing
                        // entity the balance is just written to the field.
                        if (isInsert && _balance != decimal.Zero)
                        {
                            this.SetInitialBalance(this._customer);
                        }
                    }

                    // Posted after every row, including rows skipped for an empty key.
                    Application.Invoke((sender, e) =>
                    {
                        label1.LabelProp = Localization.Language.Translate(14376) + " " + i.ToString() + " " + Localization.Language.Translate(14377) + " " + tempCounter.ToString() + "...";

                    });

                }
                // Called inside the try, so groups and items are imported only when every customer
                // row saved without an exception.
                ExecuteItemGroups();
            }
            catch (Exception ex)
            {
                Application.Invoke((sender, e) =>
                {
                    // The row number in this message is the zero-based index of the row that
                    // failed.
                    MessageDialog md = new MessageDialog(null, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, Localization.Language.Translate(14378) + " " + i.ToString() + ") !" + "\r\n" + ex.Message.ToString());
                    md.Run();
                    md.Destroy();
                    btClose.Sensitive = true;
                });
            }
            #endregion
        }

        /// <summary>
        /// Creates a manual checking-account document for entity.Balance. It uses the first active
        /// supervisor or admin employee, or a new UserBE when there is none. The document type is
        /// an active CC type with flow 1 for a negative balance and 2 otherwise, and with default
        /// entity type 0 when the entity has type 0 and 1 otherwise. The series is the first
        /// active, non-offline, non-rectifying one. Any exception, e.g. no matching type or series,
        /// is logged and returns false.
        /// </summary>
        private bool SetInitialBalance(RalnoRa.Entities.Entity entity)
        {
            try
            {
                var user = GlobalVars.GlobalListEmployee.FirstOrDefault(x => !x.Inactive && (x.Supervisor || x.IsAdmin));
                if (user == null)
                {
                    user = new UserBE();
                }
                var checkingaccountflow = entity.Balance < 0 ? 1 : 2;
                var docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(
                    x => x.InvoiceType.Equals("CC") &&
                        x.DefaultEntityType == (!entity.Types.ContainsKey(0) ? 1 : 0) &&
                        !x.Inactive && x.CheckingAccountFlow == checkingaccountflow);
                var docSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x =>
                    !x.Rectifying && !x.Inactive && !x.Offline);

                var manager = new ManualCheckingAccountManager();
                manager.Init(true, !entity.Types.ContainsKey(0) ? 1 : 0);
                manager.SetSeries(docSerie.Id);
                manager.SetType(docType.Id);
                manager.SetTotalAmount(Math.Abs(entity.Balance));
                manager.SetDueDate(DateTime.Now);
                manager.SetCreateDate(DateTime.Now);
                manager.SetAccount(new Account() { KeyId = user.Id.ToString() });
                manager.SetCustomer(entity);
                // The document is saved only when Validate passes. When it fails, nothing is saved
                // and the method still returns true.
                if (manager.Validate())
                {
                    manager.Save();
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each row whose column 0 parses as int, reads the parent, the description and four
        /// visibility flags. It then updates the group with that id, or inserts a new group with
        /// that id. A save failure adds a line for groups.txt and the loop goes on, while any other
        /// exception stops the chain. Ends by calling ExecuteItems.
        /// </summary>
        public void ExecuteItemGroups()
        {
            string logItemsGroupsImport = "";
            #region New With Tax and Printers

            int tempCounter = 0;

            int _groupId = 0;

            string _description = "";

            string _parent = "";
            int _parentInt = 0;

            int _visibleX = 0;
            int _visibleAutoPLU = 0;
            int _visibleDelivery = 0;
            int _visibleMobile = 0;
            int i = 0;
            try
            {
                tempCounter = this._dtItemsGroups.Rows.Count;
                for (i = 0; i < tempCounter; i++)
                {
                    // Rows with a non-integer id are skipped silently. Ids of 0 or less are logged
                    // and skipped further down.
                    if (int.TryParse(this._dtItemsGroups.Rows[i][0].ToString(), out _groupId))
                    {
                        _groupId = Convert.ToInt32(this._dtItemsGroups.Rows[i][0].ToString());
                        DataRow row1 = this._dtItemsGroups.Rows[i];
                        if (row1 != null)
                        {
                            if (!row1.IsNull(1))
                                _parent = this._dtItemsGroups.Rows[i][1].ToString().Trim();
                            else
                                _parent = "0";
                        }

                        // A missing, non-numeric or self-referencing parent becomes 0, e.g. group
                        // 5 with parent 5 is stored with parent 0.
                        if (!int.TryParse(_parent, out _parentInt))
                            _parentInt = 0;
                        if (_parentInt == _groupId)
                            _parentInt = 0;

                        // A missing description uses a translated default text.
                        if (!row1.IsNull(2))
                            _description = this._dtItemsGroups.Rows[i][2].ToString().Trim();
                        else
                            _description = Localization.Language.Translate(12359);

                        // Each flag starts at 1 and is read only when the sheet has enough columns
                        // and the cell is not null. A non-numeric cell also gives 1. The saved
                        // boolean is true only for exactly 1, so 2 or -1 save as false.
                        _visibleX = 1;
                        if (this._dtItemsGroups.Columns.Count >= 3 && !row1.IsNull(3))
                        {
                            if (!int.TryParse(this._dtItemsGroups.Rows[i][3].ToString().Trim(), out _visibleX))
                                _visibleX = 1;
                        }
                        if (_visibleX > 1 && _visibleX < 0)
                            _visibleX = 1;

                        _visibleAutoPLU = 1;
                        if (this._dtItemsGroups.Columns.Count >= 4 && !row1.IsNull(4))
                        {
                            if (!int.TryParse(this._dtItemsGroups.Rows[i][4].ToString().Trim(), out _visibleAutoPLU))
                                _visibleAutoPLU = 1;
                        }
                        if (_visibleAutoPLU > 1 && _visibleAutoPLU < 0)
                            _visibleAutoPLU = 1;

                        _visibleDelivery = 1;
                        if (this._dtItemsGroups.Columns.Count >= 5 && !row1.IsNull(5))
                        {
                            if (!int.TryParse(this._dtItemsGroups.Rows[i][5].ToString().Trim(), out _visibleDelivery))
                                _visibleDelivery = 1;
                        }
                        if (_visibleDelivery > 1 && _visibleDelivery < 0)
                            _visibleDelivery = 1;

                        _visibleMobile = 1;
                        if (this._dtItemsGroups.Columns.Count >= 6 && !row1.IsNull(6))
                        {
                            if (!int.TryParse(this._dtItemsGroups.Rows[i][6].ToString().Trim(), out _visibleMobile))
                                _visibleMobile = 1;
                        }
                        if (_visibleMobile > 1 && _visibleMobile < 0)
                            _visibleMobile = 1;


                        // Checked after all parsing. A non-positive id only writes a log line with
                        // the zero-based row index.
                        if (_groupId <= 0)
                        {
                            Log.Write("Invalid Item Group Detected at row " + i.ToString() + ".");
                            continue;
                        }

                        // An existing group is updated in place and the loop continues. Id is set
                        // only on new groups.
                        this._itemGroup = this._itemGroupControl.Get(_groupId);
                        if (this._itemGroup != null)
                        {
                            this._itemGroup.Description = _description;
                            this._itemGroup.IdParent = _parentInt;
                            this._itemGroup.VisibleOnFAMIX = _visibleX == 1;
                            this._itemGroup.VisibleOnAUTOPLU = _visibleAutoPLU == 1;
                            this._itemGroup.VisibleOnDELIVERY = _visibleDelivery == 1;
                            this._itemGroup.VisibleOnMobile = _visibleMobile == 1;
                            try
                            {
                                RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.ItemGroupBE>(this._itemGroupControl, this._itemGroup, false);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                                logItemsGroupsImport += "Falha Atualização Familia Linha: " + (i + 1).ToString() + " Familia " + this._itemGroup.Id.ToString() + "\n";
                            }

                            continue;
                        }
                        this._itemGroup = new RalnoRa.Entities.ItemGroupBE();
                        this._itemGroup.IdParent = _parentInt;
                        this._itemGroup.Description = _description;
                        this._itemGroup.Id = _groupId;
                        this._itemGroup.VisibleOnFAMIX = _visibleX == 1;
                        this._itemGroup.VisibleOnAUTOPLU = _visibleAutoPLU == 1;
                        this._itemGroup.VisibleOnDELIVERY = _visibleDelivery == 1;
                        this._itemGroup.VisibleOnMobile = _visibleMobile == 1;

                        try
                        {
                            RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.ItemGroupBE>(
                                this._itemGroupControl, this._itemGroup, true);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                            logItemsGroupsImport += "Falha Gravação Familia Linha: " + (i + 1).ToString() + " Familia " + this._itemGroup.Id.ToString() + "\n";
                        }
                    }
                }
                // Posted once, after the loop. If any save failed, groups.txt is replaced and
                // opened with the default handler, on the UI thread.
                Application.Invoke((sender, e) =>
                {
                    label1.LabelProp = Localization.Language.Translate(14379) + " " + i.ToString() + " " + Localization.Language.Translate(14377) + " " + tempCounter.ToString() + "...";
                    if (!string.IsNullOrEmpty(logItemsGroupsImport))
                    {
                        try
                        {
                            if (File.Exists("groups.txt")) File.Delete("groups.txt");
                            File.WriteAllText("groups.txt", logItemsGroupsImport);
                            System.Diagnostics.Process.Start("groups.txt");
                        }
                        catch (Exception ex)
                        {
                            Log.Write("XLS2XD ERROR =====");
                            Log.Write(ex);
                        }
                    }
                });
                // Runs on the worker thread right after the label update has been queued.
                ExecuteItems();
            }
            catch (Exception ex)
            {
                Application.Invoke((sender, e) =>
                {
                    MessageDialog md = new MessageDialog(null, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, Localization.Language.Translate(14380) + " " + i.ToString() + ") !" + "\r\n" + ex.Message.ToString());
                    md.Run();
                    md.Destroy();
                    btClose.Sensitive = true;
                });
            }
            #endregion
        }

        /// <summary>
        /// For each row with a non-empty key, parses the item columns with defaults and resolves
        /// barcode conflicts. It then updates the item found by key, or creates it, derives net
        /// prices from the primary tax and copies any fiscal data from _dicFiscalItems before
        /// saving. Per-item save failures are collected for items.txt, and any other exception
        /// stops the chain. On success it calls ExecuteItemsFiscal.
        /// </summary>
        public void ExecuteItems()
        {
            #region New Execute Items

            string logItemsImport = "";
            int tempCounter = 0;
            int i = 0;

            string _keyId;
            string _description = "";
            int _groupId = 0;
            string _shortName = "";
            string _printerValue = "";
            decimal _retailPrice1 = decimal.Zero;
            decimal _retailPrice2 = decimal.Zero;
            decimal _retailPrice3 = decimal.Zero;
            decimal _retailPrice4 = decimal.Zero;
            decimal _retailPrice5 = decimal.Zero;
            decimal _purchasePrice = decimal.Zero;
            int _taxId = 0;
            bool _printer1 = false;
            bool _printer2 = false;
            bool _printer3 = false;
            string _barCode = "";

            int _itemType = 0;
            int _requiresQty = 0;
            int _askingPrice = 0;
            int _qtyFromBalance = 0;
            int _groupOnOrders = 0;
            int _groupOnAccount = 0;
            int _stockControl = 0;
            int _discontinued = 0;

            int _visibleN = 0;
            int _visibleX = 0;
            int _visibleAutoPLU = 0;
            int _visibleDelivery = 0;
            int _visibleMobile = 0;
            int _unitOfSale = 0;
            int _txTypeIdAlt = 0;
            int _serviceTxAuto = 0;
            // Barcodes already claimed by an earlier row in this run, whether that row kept the
            // barcode or lost it because another item owns it.
            List<string> validBarCodes = new List<string>();

            try
            {
                tempCounter = this._dtItems.Rows.Count;
                for (i = 0; i < tempCounter; i++)
                {
                    if (!_dtItems.Rows[i].IsNull(0))
                        _keyId = _dtItems.Rows[i][0].ToString();
                    else
                        _keyId = string.Empty;

                    if (!string.IsNullOrEmpty(_keyId))
                    {
                        // Keys are trimmed and upper-cased, matching the keys in _dicFiscalItems.
                        _keyId = this._dtItems.Rows[i][0].ToString().Trim().ToUpper();

                        var rowItem = this._dtItems.Rows[i];

                        if (!rowItem.IsNull(1))
                            _description = this._dtItems.Rows[i][1].ToString().Trim();
                        else
                            _description = Localization.Language.Translate(12359);

                        // The short name falls back to the description and is cut to 20
                        // characters: it is padded with 20 spaces, the first 20 characters are
                        // taken, and the result is trimmed. A 25-character name keeps its first 20
                        // characters, and 'Tea' stays 'Tea'.
                        if (!rowItem.IsNull(2))
                            _shortName = this._dtItems.Rows[i][2].ToString().Trim();
                        else
                            _shortName = _description;
                        _shortName += new String(' ', 20);
                        _shortName = _shortName.Substring(0, 20);
                        _shortName = _shortName.Trim();

                        // Each price uses StringToDecimalIgnoreErrors with 0 as its fallback, and
                        // a null cell gives 0.
                        if (!rowItem.IsNull(3))
                            _retailPrice1 = StringUtils.StringToDecimalIgnoreErrors(this._dtItems.Rows[i][3].ToString(), decimal.Zero);
                        else
                            _retailPrice1 = decimal.Zero;

                        if (!rowItem.IsNull(4))
                            _retailPrice2 = StringUtils.StringToDecimalIgnoreErrors(this._dtItems.Rows[i][4].ToString(), decimal.Zero);
                        else
                            _retailPrice2 = decimal.Zero;

                        if (!rowItem.IsNull(5))
                            _retailPrice3 = StringUtils.StringToDecimalIgnoreErrors(this._dtItems.Rows[i][5].ToString(), decimal.Zero);
                        else
                            _retailPrice3 = decimal.Zero;

                        if (!rowItem.IsNull(6))
                            _retailPrice4 = StringUtils.StringToDecimalIgnoreErrors(this._dtItems.Rows[i][6].ToString(), decimal.Zero);
                        else
                            _retailPrice4 = decimal.Zero;

                        if (!rowItem.IsNull(7))
                            _retailPrice5 = StringUtils.StringToDecimalIgnoreErrors(this._dtItems.Rows[i][7].ToString(), decimal.Zero);
                        else
                            _retailPrice5 = decimal.Zero;

                        if (!rowItem.IsNull(8))
                            _purchasePrice = StringUtils.StringToDecimalIgnoreErrors(this._dtItems.Rows[i][8].ToString(), decimal.Zero);
                        else
                            _purchasePrice = decimal.Zero;

                        if (!rowItem.IsNull(9))
                            _groupId = StringUtils.StringToIntIgnoreErrors(this._dtItems.Rows[i][9].ToString(), 0);
                        else
                            _groupId = 0;

                        // A missing or non-positive group falls back to group 1. The group is not
                        // checked against the groups just imported.
                        if (_groupId <= 0)
                            _groupId = 1;

                        // The tax id defaults to 1 when missing or non-numeric. The same id is
                        // later written to all five tax slots.
                        if (!rowItem.IsNull(10))
                        {
                            if (!int.TryParse(this._dtItems.Rows[i][10].ToString(), out _taxId))
                                _taxId = 1;
                        }
                        else
                            _taxId = 1;

                        if (!rowItem.IsNull(11))
                            _printerValue = this._dtItems.Rows[i][11].ToString();
                        else
                            _printerValue = "0";
                        // A printer is on only for 'S' or '1' after trimming and upper-casing. Any
                        // other value, e.g. 'Y', leaves it off.
                        if (_printerValue.Trim().ToUpper() == "S" || _printerValue.Trim().ToUpper() == "1")
                            _printer1 = true;
                        else
                            _printer1 = false;

                        if (!rowItem.IsNull(12))
                            _printerValue = this._dtItems.Rows[i][12].ToString();
                        else
                            _printerValue = "0";
                        if (_printerValue.Trim().ToUpper() == "S" || _printerValue.Trim().ToUpper() == "1")
                            _printer2 = true;
                        else
                            _printer2 = false;

                        if (!rowItem.IsNull(13))
                            _printerValue = this._dtItems.Rows[i][13].ToString();
                        else
                            _printerValue = "0";
                        if (_printerValue.Trim().ToUpper() == "S" || _printerValue.Trim().ToUpper() == "1")
                            _printer3 = true;
                        else
                            _printer3 = false;


                        #region Barcode null or int parse works
                        // A barcode already seen in this run is logged and dropped. A barcode that
                        // CanOwnBarcode refuses for this key is logged, dropped and remembered, so
                        // later rows with it count as repeats. Any other barcode is kept and
                        // remembered. A dropped barcode is saved as an empty string.
                        if (!rowItem.IsNull(14))
                        {
                            _barCode = this._dtItems.Rows[i][14].ToString();
                            if (!string.IsNullOrEmpty(_barCode))
                            {
                                if (validBarCodes.Contains(_barCode))
                                {
                                    logItemsImport = logItemsImport + "DuplicatedBarcode: " + _barCode + Environment.NewLine;
                                    _barCode = "";
                                }
                                else
                                {
                                    if (!_itemControl.CanOwnBarcode(_keyId, _barCode))
                                    {
                                        logItemsImport = logItemsImport + "Barcode in Use: " + _barCode + Environment.NewLine;
                                        validBarCodes.Add(_barCode);
                                        _barCode = "";
                                    }
                                    else
                                    {
                                        validBarCodes.Add(_barCode);
                                    }
                                }
                            }
                        }
                        else
                        {
                            _barCode = "";
                        }
                        #endregion

                        #region New Columns v3

                        // The item type defaults to 0 when missing or non-numeric.
                        if (!rowItem.IsNull(15))
                        {
                            if (!int.TryParse(this._dtItems.Rows[i][15].ToString(), out _itemType))
                                _itemType = 0;
                        }
                        else
                            _itemType = 0;


                        // Each 0/1 flag falls back to its default when missing, non-numeric or
                        // outside 0 to 1. Requires-quantity, asking-price, group-on-orders and
                        // group-on-account default to 1. Quantity-from-balance, stock-control and
                        // discontinued default to 0. Columns from 20 on are read only when the
                        // sheet has them.
                        if (!rowItem.IsNull(16) && int.TryParse(this._dtItems.Rows[i][16].ToString(), out _requiresQty))
                        {
                            if (_requiresQty < 0 || _requiresQty > 1)
                                _requiresQty = 1;
                        }
                        else
                            _requiresQty = 1;

                        if (!rowItem.IsNull(17) && int.TryParse(this._dtItems.Rows[i][17].ToString(), out _askingPrice))
                        {
                            if (_askingPrice < 0 || _askingPrice > 1)
                                _askingPrice = 1;
                        }
                        else
                            _askingPrice = 1;

                        if (!rowItem.IsNull(18) && int.TryParse(this._dtItems.Rows[i][18].ToString(), out _qtyFromBalance))
                        {
                            if (_qtyFromBalance < 0 || _qtyFromBalance > 1)
                                _qtyFromBalance = 0;
                        }
                        else
                            _qtyFromBalance = 0;

                        if (!rowItem.IsNull(19) && int.TryParse(this._dtItems.Rows[i][19].ToString(), out _groupOnOrders))
                        {
                            if (_groupOnOrders < 0 || _groupOnOrders > 1)
                                _groupOnOrders = 1;
                        }
                        else
                            _groupOnOrders = 1;
                        //----GroupOnAccount
                        if (this._dtItems.Columns.Count > 20 && !rowItem.IsNull(20) && int.TryParse(this._dtItems.Rows[i][20].ToString(), out _groupOnAccount))
                        {
                            if (_groupOnAccount < 0 || _groupOnAccount > 1)
                                _groupOnAccount = 1;
                        }
                        else
                            _groupOnAccount = 1;

                        //------StockControl
                        if (this._dtItems.Columns.Count > 21 && !rowItem.IsNull(21) && int.TryParse(this._dtItems.Rows[i][21].ToString(), out _stockControl))
                        {
                            if (_stockControl < 0 || _stockControl > 1)
                                _stockControl = 0;
                        }
                        else
                            _stockControl = 0;


                        //------Discontinued
                        if (this._dtItems.Columns.Count > 22 && !rowItem.IsNull(22) && int.TryParse(this._dtItems.Rows[i][22].ToString(), out _discontinued))
                        {
                            if (_discontinued < 0 || _discontinued > 1)
                                _discontinued = 0;
                        }
                        else
                            _discontinued = 0;


                        //------UnitOfSale
                        if (this._dtItems.Columns.Count > 23 && !rowItem.IsNull(23) && int.TryParse(this._dtItems.Rows[i][23].ToString(), out _unitOfSale))
                        {
                            // A unit of sale that is missing, non-numeric or not positive becomes
                            // 1.
                            if (_unitOfSale <= 0)
                                _unitOfSale = 1;//unidade
                        }
                        else
                            _unitOfSale = 1;//unidade

                        //------VisibleNFREE

                        if (this._dtItems.Columns.Count <= 24 || rowItem.IsNull(24) || !int.TryParse(this._dtItems.Rows[i][24].ToString(), out _visibleN))
                        {
                            // When column 24 is absent, null or non-numeric, the value becomes 1.
                            // VisibleOnFamiN is later set true only for exactly 1.
                            _visibleN = 1;
                        }
                        if (_visibleN < 0 && _visibleN > 1)
                            _visibleN = 1;

                        //------_visibleX
                        if (this._dtItems.Columns.Count <= 25 || rowItem.IsNull(25) || !int.TryParse(this._dtItems.Rows[i][25].ToString(), out _visibleX))
                        {
                            // Columns 25 to 28 default to 0 and are saved as the parsed integers,
                            // not converted to booleans.
                            _visibleX = 0;
                        }
                        if (_visibleX < 0 && _visibleX > 1)
                            _visibleX = 0;

                        //------_visibleAutoPlu

                        if (this._dtItems.Columns.Count <= 26 || rowItem.IsNull(26) || !int.TryParse(this._dtItems.Rows[i][26].ToString(), out _visibleAutoPLU))
                        {
                            _visibleAutoPLU = 0;
                        }
                        if (_visibleAutoPLU < 0 && _visibleAutoPLU > 1)
                            _visibleAutoPLU = 0;

                        //------_visibleDelivery
                        if (this._dtItems.Columns.Count <= 27 || rowItem.IsNull(27) || !int.TryParse(this._dtItems.Rows[i][27].ToString(), out _visibleDelivery))
                        {
                            _visibleDelivery = 0;
                        }
                        if (_visibleDelivery < 0 && _visibleDelivery > 1)
                            _visibleDelivery = 0;
                        //------_visibleMobile
                        if (this._dtItems.Columns.Count <= 28 || rowItem.IsNull(28) || !int.TryParse(this._dtItems.Rows[i][28].ToString(), out _visibleMobile))
                        {
                            _visibleMobile = 0;
                        }
                        if (_visibleMobile < 0 && _visibleMobile > 1)
                            _visibleMobile = 0;
                        //------_txTypeIdAlt
                        if (this._dtItems.Columns.Count <= 29 || rowItem.IsNull(29) || !int.TryParse(this._dtItems.Rows[i][29].ToString(), out _txTypeIdAlt))
                        {
                            // The alternative tax id in column 29 defaults to 0.
                            _txTypeIdAlt = 0;
                        }
                        if (_visibleMobile < 0 && _visibleMobile > 1)
                            _txTypeIdAlt = 0;

                        if (this._dtItems.Columns.Count <= 30 || rowItem.IsNull(30) || !int.TryParse(this._dtItems.Rows[i][30].ToString(), out _serviceTxAuto))
                        {
                            // Column 30 defaults to 0, and any nonzero value turns ServiceTxAuto
                            // on.
                            _serviceTxAuto = 0;
                        }
                        if (_serviceTxAuto < 0 && _serviceTxAuto > 1)
                            _serviceTxAuto = 0;
                        #endregion


                        #region New Save
                        // An existing item is updated in place and the loop continues. Otherwise a
                        // new item is built below.
                        this._item = this._itemControl.Get(_keyId);
                        if (this._item != null)
                        {
                            //Edit and Save
                            if (SolroMex.ClientCountryCode != 351 && SolroMex.ClientCountryCode != 244)
                            { //If not Portugal or Angola
                                // When ClientCountryCode is 351 or 244, the stored description is
                                // kept. For any other code the sheet's description replaces it.
                                this._item.Description = _description;
                            }
                            this._item.RetailPrice1 = _retailPrice1;
                            this._item.RetailPrice2 = _retailPrice2;
                            this._item.RetailPrice3 = _retailPrice3;
                            this._item.RetailPrice4 = _retailPrice4;
                            this._item.RetailPrice5 = _retailPrice5;
                            this._item.GroupId = _groupId;
                            this._item.UnitOfSale = _unitOfSale;

                            #region Tax
                            this._item.Tax1 = _taxId;
                            this._item.Tax2 = _taxId;
                            this._item.Tax3 = _taxId;
                            this._item.Tax4 = _taxId;
                            this._item.Tax5 = _taxId;
                            this._item.AlternativeTaxId = _txTypeIdAlt;
                            this._item.ServiceTxAuto = _serviceTxAuto != 0;
                            // Each net price is the retail price divided by 1 + rate/100, and the
                            // purchase price with tax is the sheet price multiplied by it. With
                            // rate 23, retail 12.30 gives net 10, and purchase 10 gives 12.30.
                            // When GetPrimaryTax returns null, an updated item keeps its old net
                            // and purchase prices.
                            this._tax = this._taxCodeControl.GetPrimaryTax(_taxId, this._xconf.RegionId);
                            if (this._tax != null)
                            {
                                this._item.NetPrice1 = this._item.RetailPrice1 / (1 + (this._tax.Tax / 100));
                                this._item.NetPrice2 = this._item.RetailPrice2 / (1 + (this._tax.Tax / 100));
                                this._item.NetPrice3 = this._item.RetailPrice3 / (1 + (this._tax.Tax / 100));
                                this._item.NetPrice4 = this._item.RetailPrice4 / (1 + (this._tax.Tax / 100));
                                this._item.NetPrice5 = this._item.RetailPrice5 / (1 + (this._tax.Tax / 100));
                                this._item.PurchaseNetPrice = _purchasePrice;
                                this._item.PurchasePrice = (1 + (this._tax.Tax / 100)) * _purchasePrice;
                            }
                            #endregion

                            #region Printers

                            this._item.Printer1 = _printer1;
                            this._item.Printer2 = _printer2;
                            this._item.Printer3 = _printer3;

                            #endregion

                            #region Barcode and ShortName

                            // An empty _barCode replaces any barcode the item already had.
                            this._item.Barcode = _barCode;
                            this._item.ShortName1 = _shortName;

                            #endregion

                            #region New Columns v3

                            this._item.ItemType = _itemType;
                            this._item.RequiresQuantity = _requiresQty != 0;
                            this._item.AskingPrice = _askingPrice != 0;
                            this._item.QuantityFromBalance = _qtyFromBalance != 0;
                            this._item.GroupOnOrders = _groupOnOrders != 0;
                            this._item.GroupOnAccount = _groupOnAccount != 0;
                            this._item.StockControl = _stockControl != 0;
                            this._item.Discontinued = _discontinued != 0;
                            this._item.VisibleOnFamiN = _visibleN == 1;
                            this._item.VisibleOnFamiX = _visibleX;
                            this._item.VisibleOnAutoPLU = _visibleAutoPLU;
                            this._item.VisibleOnDelivery = _visibleDelivery;
                            this._item.VisibleOnMobile = _visibleMobile;

                            // Copies fiscal fields when the key has an entry in _dicFiscalItems.
                            // It must come after _item is assigned above.
                            this.FillFiscalItems(_keyId);

                            #endregion
                            try
                            {
                                // An update failure is logged with the 1-based row and key, and
                                // the loop moves on.
                                RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.ItemBE>(this._itemControl, this._item, false);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                                logItemsImport += "Falha Atualização - Linha: " + (i + 1).ToString() + " Código Artigo: " + _keyId + "\n";
                            }
                            continue;
                        }
                        //Else Add and Save
                        this._item = new ItemBE();
                        this._item.KeyId = _keyId;
                        this._item.Description = _description;
                        this._item.RetailPrice1 = _retailPrice1;
                        this._item.RetailPrice2 = _retailPrice2;
                        this._item.RetailPrice3 = _retailPrice3;
                        this._item.RetailPrice4 = _retailPrice4;
                        this._item.RetailPrice5 = _retailPrice5;
                        this._item.GroupId = _groupId;
                        this._item.UnitOfSale = _unitOfSale;
                        // Set again below from column 15.
                        this._item.ItemType = 0; //Product
                        #region Tax
                        this._item.Tax1 = _taxId;
                        this._item.Tax2 = _taxId;
                        this._item.Tax3 = _taxId;
                        this._item.Tax4 = _taxId;
                        this._item.Tax5 = _taxId;
                        this._item.AlternativeTaxId = _txTypeIdAlt;
                        this._item.ServiceTxAuto = _serviceTxAuto != 0;
                        // Same price derivation as for updates. Without a primary tax, the new
                        // item keeps whatever ItemBE starts with for these prices.
                        this._tax = this._taxCodeControl.GetPrimaryTax(_taxId, this._xconf.RegionId);
                        if (this._tax != null)
                        {
                            this._item.NetPrice1 = this._item.RetailPrice1 / (1 + (this._tax.Tax / 100));
                            this._item.NetPrice2 = this._item.RetailPrice2 / (1 + (this._tax.Tax / 100));
                            this._item.NetPrice3 = this._item.RetailPrice3 / (1 + (this._tax.Tax / 100));
                            this._item.NetPrice4 = this._item.RetailPrice4 / (1 + (this._tax.Tax / 100));
                            this._item.NetPrice5 = this._item.RetailPrice5 / (1 + (this._tax.Tax / 100));
                            this._item.PurchaseNetPrice = _purchasePrice;
                            this._item.PurchasePrice = (1 + (this._tax.Tax / 100)) * _purchasePrice;
                        }
                        #endregion

                        #region Printers

                        this._item.Printer1 = _printer1;
                        this._item.Printer2 = _printer2;
                        this._item.Printer3 = _printer3;

                        #endregion

                        #region Barcode and ShortName

                        this._item.Barcode = _barCode;
                        this._item.ShortName1 = _shortName;

                        #endregion

                        #region New Columns v3

                        this._item.ItemType = _itemType;
                        this._item.RequiresQuantity = _requiresQty != 0;
                        this._item.AskingPrice = _askingPrice != 0;
                        this._item.QuantityFromBalance = _qtyFromBalance != 0;
                        this._item.GroupOnOrders = _groupOnOrders != 0;
                        this._item.GroupOnAccount = _groupOnAccount != 0;
                        this._item.StockControl = _stockControl != 0;
                        this._item.Discontinued = _discontinued != 0;
                        this._item.VisibleOnFamiN = _visibleN == 1;
                        this._item.VisibleOnFamiX = _visibleX;
                        this._item.VisibleOnAutoPLU = _visibleAutoPLU;
                        this._item.VisibleOnDelivery = _visibleDelivery;
                        this._item.VisibleOnMobile = _visibleMobile;
                        // Fiscal fields are copied before the insert, so they are saved together
                        // with the new item.
                        this.FillFiscalItems(_keyId);

                        #endregion
                        try
                        {
                            RalnoRa.Framework.DataOperationsManager.Save<RalnoRa.Entities.ItemBE>(this._itemControl, this._item, true);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                            logItemsImport += "Falha Criação - Linha: " + (i + 1).ToString() + " Código Artigo: " + _keyId + Environment.NewLine;
                        }


                        #endregion
                    }

                    #region Update Loading Label
                    // Posted for every row, including rows with an empty key.
                    Application.Invoke((sender, e) =>
                    {
                        label1.LabelProp = Localization.Language.Translate(14381) + " " + i.ToString() + " " + Localization.Language.Translate(14377) + " " + tempCounter.ToString() + "...";
                    });
                    #endregion
                }
                // After the loop, the label shows a translated completion text. If any row failed,
                // items.txt is replaced and opened with the default handler. ExecuteItemsFiscal
                // then runs on the worker thread.
                Application.Invoke((sender, e) =>
                {
                    label1.LabelProp = Localization.Language.Translate(6);
                    if (!string.IsNullOrEmpty(logItemsImport))
                    {
                        try
                        {
                            if (File.Exists("items.txt")) File.Delete("items.txt");
                            File.WriteAllText("items.txt", logItemsImport);
                            Thread.Sleep(1000);
                            System.Diagnostics.Process.Start("items.txt");
                        }
                        catch (Exception ex)
                        {
                            Log.Write("XLS2XD ERROR =====");
                            Log.Write(ex);
                        }
                    }
                });
                this.ExecuteItemsFiscal();
            }
            catch (Exception ex)
            {
                Application.Invoke((sender, e) =>
                {
                    MessageDialog md = new MessageDialog(null, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, Localization.Language.Translate(14382) + " " + i.ToString() + " !" + "\r\n" + ex.Message.ToString());
                    md.Run();
                    md.Destroy();
                    btClose.Sensitive = true;
                });
            }
            #endregion
        }

        /// <summary>
        /// Last stage of the chain. It sends every entry of _dicFiscalItems to
        /// ItemTaxesBrazilProvider, but only for keys that now have an item in the database; other
        /// keys are logged and skipped. It then enables Close again and, when anything was logged,
        /// replaces and opens itemsFiscal.txt.
        /// </summary>
        public void ExecuteItemsFiscal()
        {
            Application.Invoke((sender, e) =>
            {
                label1.LabelProp = "A atualizar informação fiscal...";
            });
            string logItemsImport = string.Empty;
            // A fresh provider looks up each key after ExecuteItems has saved, so items created in
            // this run are found.
            var itemControl = new ItemProvider();
            foreach (var kValuePair in this._dicFiscalItems)
            {
                if (itemControl.Get(kValuePair.Value.ItemKeyId) == null)
                {
                    logItemsImport += $"Fiscal Brasil: {kValuePair.Value.ItemKeyId} - Código de Artigo inexistente! Importação Ignorada!";
                    continue;
                }

                try
                {
                    // Each entry gets its own provider instance. A failure is logged and the loop
                    // continues with the next key.
                    new ItemTaxesBrazilProvider().InsertOrUpdateTaxesBrazil(kValuePair.Value);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    logItemsImport +=
                        $"Fiscal Brasil: {kValuePair.Value.ItemKeyId} -Erro ao gravar configurações fiscais. Consulte o ErrorLog.";
                }
            }
            Application.Invoke((sender, e) =>
            {
                label1.LabelProp = Localization.Language.Translate(6);
                this.btClose.Sensitive = true;
                if (!string.IsNullOrEmpty(logItemsImport))
                {
                    try
                    {
                        if (File.Exists("itemsFiscal.txt")) File.Delete("itemsFiscal.txt");
                        File.WriteAllText("itemsFiscal.txt", logItemsImport);
                        Thread.Sleep(1000);
                        System.Diagnostics.Process.Start("itemsFiscal.txt");
                    }
                    catch (Exception ex)
                    {
                        Log.Write("XLS2XD ERROR =====");
                        Log.Write(ex);
                    }
                }
            });
        }

        /// <summary>
        /// Copies the CFOP, NCM, CEST, ICMS, PIS, COFINS, IPI and FCP values of the matching entry
        /// into _item. A key with no entry leaves _item unchanged. The FCP ST, reduction, MVA, ICMS
        /// ST, DIF, CredSN, ST and benefit values are not copied here. ExecuteItemsFiscal passes
        /// the whole entry to ItemTaxesBrazilProvider later.
        /// </summary>
        public void FillFiscalItems(string tempKeyId)
        {
            // The lookup uses the upper-cased item key, and the dictionary holds the fiscal sheet
            // keys trimmed and upper-cased the same way.
            if (this._dicFiscalItems.TryGetValue(tempKeyId, out var fiscal))
            {
                _item.Cfop = fiscal.Cfop;
                _item.NcmCode = fiscal.NcmCode;
                _item.NcmRegion = fiscal.NcmRegion;
                _item.CestCode = fiscal.CestCode;
                _item.IcmsCode = fiscal.IcmsCode;
                _item.IcmsTax = fiscal.IcmsTax;
                _item.PisInCode = fiscal.PisInCode;
                _item.PisInTax = fiscal.PisInTax;
                _item.PisOutCode = fiscal.PisOutCode;
                _item.PisOutTax = fiscal.PisOutTax;
                _item.CofinsInCode = fiscal.CofinsInCode;
                _item.CofinsInTax = fiscal.CofinsInTax;
                _item.CofinsOutCode = fiscal.CofinsOutCode;
                _item.CofinsOutTax = fiscal.CofinsOutTax;
                _item.IpiCode = fiscal.IpiCode;
                _item.IpiTax = fiscal.IpiTax;
                _item.FcpTax = fiscal.FcpTax;
            }
        }
    }
}
