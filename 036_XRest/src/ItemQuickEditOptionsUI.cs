/*
 * Builds and runs a modal dialog that edits the ordering options of one item and, for Brazil
 * (client country code 55), its fiscal tax codes and rates. The constructor runs Initialize,
 * MyBuild, WireEvents and LoadItem in that order: MyBuild creates every widget, LoadItem fills
 * them from CurrentItem, and the OK handler in WireEvents copies them back. Tax combos are filled
 * from the sales fiscal-tax list read once in MyBuild, with a "not selected" placeholder in row 0.
 * Per-combo lists map the selected row back to a tax entry. The CEST and IBS/CBS classification
 * combos are rebuilt whenever the NCM code or the IBS/CBS CST choice changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Business.Brazil.FiscalTables;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.UI_Forms.ColumnsSettings;

namespace XRest
{
    public class ItemQuickEditOptionsUI : CommonFormUI
    {
        /// <summary>
        /// Spacing in pixels passed to every PackStart call in this form.
        /// </summary>
        private const int padding = 6;
        /// <summary>
        /// Placeholder text shown in row 0 of every fiscal combo. A row index of 0 therefore means
        /// "nothing selected".
        /// </summary>
        private const string BrazilFiscalDefaultComboBoxText = "-- Não Selecionado --";
        /// <summary>
        /// Item being edited. The OK handler writes the results straight into this object, so the
        /// caller sees the changes without any copy being returned.
        /// </summary>
        public ItemBE CurrentItem { get; set; }
        /// <summary>
        /// Width request for the labels in the left column of the fiscal tab, so the rows line up.
        /// </summary>
        int labelSize = 110;
        int labelAliquotaSize = 60;

        /// <summary>
        /// Provider used once in MyBuild to load the sales-operation fiscal taxes.
        /// </summary>
        private readonly FiscalTaxesBrazilProvider _fiscalTaxesBrazilProvider = new FiscalTaxesBrazilProvider();
        /// <summary>
        /// Every sales fiscal tax loaded in MyBuild. The ICMS, PIS, COFINS and IBS/CBS lists below
        /// are filtered from it by tax type.
        /// </summary>
        private List<FiscalTaxesBrazilBE> _fiscalTaxesBrazilList = new List<FiscalTaxesBrazilBE>();

        CheckButton checkAskQuantity, checkAskPriceWhenZero, checkQuantityFromScale, checkGroupOnOrders, checkGroupOnAccount;
        EntryXD entryNCMCode, entryNCMDescription;
        RadioButton radioNacional, radioImportado, radioEstadual, radioMunicipal;
        XDctrButtonWT buttonProcurarNCM;
        ComboBox comboCEST, comboICMS, comboPIS, comboCOFINS;
        EntryXD entryAliquotaICMS, entryAliquotaPIS, entryAliquotaCOFINS, entryCFOP;
        private EntryXD _entryCfopDescription;
        XDctrButtonWT _buttonSearchCfop;
        ComboBox _cmbIbsCbsClassificationCode, _cmbIbsCbsCstCode, _cmbIsCstCode, _cmbIsClassificationCode;
        EntryXD _entryIbsStateTaxRate, _entryIbsMunicipalTaxRate, _entryCbsFederalTaxRate, _entryIsFederalTaxRate;
        /// <summary>
        /// CEST entries shown in comboCEST, without the placeholder. Combo row n corresponds to
        /// _currentCestList[n - 1].
        /// </summary>
        List<CestBE> _currentCestList;
        /// <summary>
        /// The ICMS, PIS and COFINS lists carry their placeholder at index 0, so their combo row
        /// equals their list index. _ibsCbsCstCodesList does not, so its combo row is list index +
        /// 1. It stays null when no IBS/CBS taxes exist.
        /// </summary>
        List<FiscalTaxesBrazilBE> _listICMSTaxesFull, _listPIS, _listCOFINS, _ibsCbsCstCodesList;
        /// <summary>
        /// Placeholder entry (Code -1) that RefreshICMSFields inserts at index 0 of
        /// _listICMSTaxesFull.
        /// </summary>
        FiscalTaxesBrazilBE _listICMSTaxes;

        #region Contructor

        /// <summary>
        /// Title and size are passed to the base form. The item reference is kept, not copied.
        /// </summary>
        public ItemQuickEditOptionsUI(Gtk.Window parent, ItemBE item) : base(parent, 800, 500, "ItemQuickEditOptionsUI", Language.Translate(20509))
        {
            CurrentItem = item;

            // Looks up the logged-in employee. If no employee matches, OK stays enabled. If the
            // employee lacks the table-items config permission, OK is disabled so the dialog can
            // only be cancelled.
            UserBE user = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == GlobalVars.GlobalEmployeeNumber);
            if (user != null)
            {
                if (!user.CheckActionPermission("xdpos_config_tables_items"))
                    FormButtonOK.Sensitive = false;
            }

            // Must run before MyBuild. Widgets are packed into Content, and WireEvents and
            // LoadItem use the fields MyBuild creates.
            Initialize(FormType.OkCancelForm, noSubBox: true);
            MyBuild();
            WireEvents();
            LoadItem();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds up to three notebook tabs in this order: item stock, Fiscal Brasil, options. It
        /// also creates all the fiscal widgets, even when the fiscal tab is not shown, because
        /// WireEvents and LoadItem reference those fields.
        /// </summary>
        public void MyBuild()
        {
            // add item stock widget
            NotebookXD notebook = GetNewNotebook();

            VBox vboxStock = new VBox();

            // The stock tab appears only when the database is not SQLite, an item was given, and
            // the provider returns a list. A null list skips the tab entirely.
            if (IniFile.DbType != DbTypes.SQLITE && CurrentItem != null)
            {
                List<ItemStock> list = new ItemStockProvider().GetAllForWareHouseAndAttributes(CurrentItem.KeyId);

                if (list != null)
                {
                    // Column settings are derived from the item, so each attribute the item has
                    // can get its own stock column.
                    List<XDctrGridViewColumn.Settings> columns = ItemStockColumnsSettings.GetColumnsWithAttributes(this.CurrentItem);

                    XDctrGridView<RalnoRa.Entities.ItemStock> gridview = new XDctrGridView<ItemStock>(
                        items: list,
                        settings: new XDctrGridView.settings { ShowGenericFilter = true, CanResizeColumns = true },
                        viewColumnSettingList: columns);

                    vboxStock.PackStart(gridview);
                    notebook.AddNewTab(Language.Translate(4177), null, vboxStock);
                }
            }

            // GET ITEMS FISCAL FROM DB
            _fiscalTaxesBrazilList = _fiscalTaxesBrazilProvider.GetAll(FiscalOperationType.Sales);

            ScrolledWindow scrolledWindowFiscalBrasil = new ScrolledWindow { ShadowType = ShadowType.None, Name = "ScroolBarLarge" };
            Viewport viewportFiscalBrasil = new Viewport { ShadowType = ShadowType.None, Name = "ScroolBarLarge" };
            scrolledWindowFiscalBrasil.Add(viewportFiscalBrasil);
            VBox vboxFiscalBrasil = new VBox();
            // Builds the fiscal widgets and fills their combos from _fiscalTaxesBrazilList. That
            // list must therefore be loaded before this call.
            InitializeFiscalBrasilFields(vboxFiscalBrasil);
            viewportFiscalBrasil.Add(vboxFiscalBrasil);

            // show fiscal data for Brazil only
            if (SolroMex.ClientCountryCode == 55)
            {
                notebook.AddNewTab("Fiscal Brasil", null, scrolledWindowFiscalBrasil);
            }

            // Add options tab
            ScrolledWindow scrollWindow = new ScrolledWindow { Name = "ScroolBarLarge", ShadowType = ShadowType.None };
            Viewport viewport = new Viewport { Name = "ScroolBarLarge", ShadowType = ShadowType.None };
            scrollWindow.Add(viewport);

            VBox vboxOptions = new VBox();

            checkAskQuantity = GetNewCheckBox(Language.Translate(4154), -1, false);
            vboxOptions.PackStart(checkAskQuantity, false, false, padding);

            checkAskPriceWhenZero = GetNewCheckBox(Language.Translate(12288), -1, false);
            vboxOptions.PackStart(checkAskPriceWhenZero, false, false, padding);

            checkQuantityFromScale = GetNewCheckBox(Language.Translate(4155), -1, false);
            vboxOptions.PackStart(checkQuantityFromScale, false, false, padding);

            checkGroupOnOrders = GetNewCheckBox(Language.Translate(38307), -1, false);
            vboxOptions.PackStart(checkGroupOnOrders, false, false, padding);

            checkGroupOnAccount = GetNewCheckBox(Language.Translate(14168), -1, false);
            vboxOptions.PackStart(checkGroupOnAccount, false, false, padding);


            viewport.Add(vboxOptions);
            notebook.AddNewTab(Language.Translate(4185), null, scrollWindow);

            Content.PackStart(notebook, true, true, padding);
        }

        /// <summary>
        /// Lays out the fiscal tab from top to bottom: NCM code row, NCM description, CEST, CFOP,
        /// ICMS, PIS and COFINS with rates, then the IBS/CBS and IS sections divided by separators.
        /// Each tax combo is filled right after it is created.
        /// </summary>
        void InitializeFiscalBrasilFields(VBox vboxFiscalBrasil)
        {
            // NCM CODE
            HBox hboxNCMCode = new HBox();
            Label labelNCMCode = GetNewLabel("Código NCM:", labelSize);
            // Integer entry for the NCM code. Its Changed handler keeps the NCM description and
            // the CEST combo in step with the typed code.
            entryNCMCode = GetNewEntryInt(0, false, labelSize);

            entryNCMCode.Changed += delegate
            {
                if (!string.IsNullOrEmpty(entryNCMCode.Text))
                {
                    // Codes longer than 8 digits are rejected. The message is shown and the text
                    // is cleared, and clearing fires Changed again with empty text, which empties
                    // the description and rebuilds CEST. This is why the early return here can
                    // skip RefreshCESTFields.
                    if (entryNCMCode.Text.Length > 8)
                    {
                        MessageDG.ShowInfo(this, "NCM inválido", "O código NCM deve possuir no máximo 8 digitos");
                        entryNCMCode.Text = "";
                        return;
                    }
                    else
                    {
                        int codevalue = 0;
                        // A code that does not parse as an int leaves the description as it was. A
                        // parsed code is looked up in the global NCM list: a hit shows its
                        // description, a miss clears it.
                        if (int.TryParse(entryNCMCode.Text, out codevalue))
                        {
                            NcmBE ncm = GlobalVars.GlobalListNcmBE.Find(l => l.Code == codevalue);
                            if (ncm != null)
                                entryNCMDescription.Text = ncm.Description;
                            else entryNCMDescription.Text = "";
                        }
                    }
                }
                else entryNCMDescription.Text = "";

                // The CEST choices depend on the NCM code, so the CEST combo is rebuilt on every
                // change. This discards any CEST selection made before.
                RefreshCESTFields();
            };

            radioNacional = GetNewRadioButton("Nacional");
            // The four origin radios share radioNacional's group, so exactly one is active. The OK
            // handler maps them to NcmRegion values 0 to 3 in this order.
            radioImportado = GetNewRadioButton("Importado", -1, false, false, radioNacional.Group);
            radioEstadual = GetNewRadioButton("Estadual", -1, false, false, radioNacional.Group);
            radioMunicipal = GetNewRadioButton("Municipal", -1, false, false, radioNacional.Group);

            buttonProcurarNCM = GetNewButton("Procurar");
            buttonProcurarNCM.Clicked += delegate
            {
                // A null or empty global NCM list means the NCM data could not be loaded. The user
                // gets a message instead of an empty search.
                if (GlobalVars.GlobalListNcmBE == null || GlobalVars.GlobalListNcmBE.Count <= 0)
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não foi possível ler a informação relativa a NCM.\nVerifique se tem o ficheiro NCM.csv na pasta BIN da aplicação e se o ficheiro\ntem um formato válido.\nPara mais informações, contate o seu agente distribuidor.");
                else
                {
                    // Opens the NCM search dialog. GetSelectedItem returns null when nothing was
                    // picked, and then the entries are left untouched.
                    QuickListSearchUI<NcmBE> s = new QuickListSearchUI<NcmBE>(this,
                                                                                GlobalVars.GlobalListNcmBE,
                                                                                QuickSearchTypes.NcmBR,
                                                                                800, 600);

                    NcmBE ncm = s.GetSelectedItem();
                    if (ncm != null)
                    {
                        // Setting the code text fires the Changed handler above, which also
                        // rebuilds the CEST combo for the chosen NCM.
                        entryNCMCode.Text = ncm.Code.ToString();
                        entryNCMDescription.Text = ncm.Description.ToString();
                    }
                }
            };

            hboxNCMCode.PackStart(labelNCMCode, false, false, padding);
            hboxNCMCode.PackStart(entryNCMCode, false, false, padding);
            hboxNCMCode.PackStart(entryNCMDescription, false, false, padding);
            hboxNCMCode.PackStart(radioNacional, false, false, padding);
            hboxNCMCode.PackStart(radioImportado, false, false, padding);
            hboxNCMCode.PackStart(radioEstadual, false, false, padding);
            hboxNCMCode.PackStart(radioMunicipal, false, false, padding);
            hboxNCMCode.PackStart(buttonProcurarNCM, false, false, padding);
            vboxFiscalBrasil.PackStart(hboxNCMCode, false, false, padding);

            HBox hboxNcmDescription = new HBox();
            // The description entry is read-only for the user. It is filled by the NCM handler and
            // the search button.
            entryNCMDescription = GetNewEntryText("", 200, 100);
            entryNCMDescription.Sensitive = false;
            Label labelNcmDescription = GetNewLabel("", labelSize);
            hboxNcmDescription.PackStart(labelNcmDescription, false, false, padding);
            hboxNcmDescription.PackStart(entryNCMDescription, true, true, padding);
            vboxFiscalBrasil.PackStart(hboxNcmDescription, false, false, padding);

            // CEST CODE
            HBox hboxCestCode = new HBox();
            Label labelCestCode = GetNewLabel("Código CEST:", labelSize);
            comboCEST = GetNewCombo();

            // Runs while the NCM entry is still empty, so the CEST combo starts with no rows. It
            // fills once LoadItem sets the NCM text.
            RefreshCESTFields();

            hboxCestCode.PackStart(labelCestCode, false, false, padding);
            hboxCestCode.PackStart(comboCEST, true, true, padding);
            vboxFiscalBrasil.PackStart(hboxCestCode, false, false, padding);

            // CFOP
            HBox hboxCFOP = new HBox();
            Label labelCFOP = GetNewLabel("Código CFOP:", labelSize);
            entryCFOP = GetNewEntryInt(0, false, labelSize);
            // Typing a CFOP code looks up its description through CfopManager on every change.
            entryCFOP.Changed += EntryCfopCode_Changed;

            _entryCfopDescription = GetNewEntryText("", -1, 100);
            _entryCfopDescription.Sensitive = false;

            _buttonSearchCfop = GetNewButton("", -1, ButtonType.Find);
            // The search button's height is scaled by ViewUtils so it matches the entry row.
            _buttonSearchCfop.HeightRequest = ViewUtils.scale(35);
            _buttonSearchCfop.Clicked += ButtonSearchCfop_Clicked;

            hboxCFOP.PackStart(labelCFOP, false, false, padding);
            hboxCFOP.PackStart(entryCFOP, false, false, padding);
            hboxCFOP.PackStart(_entryCfopDescription, true, true, padding);
            hboxCFOP.PackStart(_buttonSearchCfop, false, false, padding);
            vboxFiscalBrasil.PackStart(hboxCFOP, false, false, padding);

            // LIST ICMS TAXES
            HBox hboxICMS = new HBox();

            Label labelICMS = GetNewLabel("ICMS CST/CSOSN:", labelSize);
            comboICMS = GetNewCombo();

            // Fills comboICMS and _listICMSTaxesFull, which LoadItem and the OK handler index by
            // combo row.
            RefreshICMSFields();

            Label labelAliquotaICMS = GetNewLabel("Alíquota:", labelAliquotaSize);

            // ENTRY ICMS
            entryAliquotaICMS = GetNewEntryDecimal(0, false, 100);

            hboxICMS.PackStart(labelICMS, false, false, padding);
            hboxICMS.PackStart(comboICMS, true, true, padding);
            hboxICMS.PackStart(labelAliquotaICMS, false, false, padding);
            hboxICMS.PackStart(entryAliquotaICMS, false, false, padding);
            vboxFiscalBrasil.PackStart(hboxICMS, false, false, padding);

            // LIST PIS
            HBox hboxPIS = new HBox();

            Label labelPIS = GetNewLabel("PIS CST Saída:", labelSize);
            comboPIS = GetNewCombo();

            RefreshPISFields();

            Label labelAliquotaPIS = GetNewLabel("Alíquota:", labelAliquotaSize);
            entryAliquotaPIS = GetNewEntryDecimal(0, false, 100);

            hboxPIS.PackStart(labelPIS, false, false, padding);
            hboxPIS.PackStart(comboPIS, true, true, padding);
            hboxPIS.PackStart(labelAliquotaPIS, false, false, padding);
            hboxPIS.PackStart(entryAliquotaPIS, false, false, padding);
            vboxFiscalBrasil.PackStart(hboxPIS, false, false, padding);

            // LIST COFINS
            HBox hboxCOFINS = new HBox();

            Label labelCOFINS = GetNewLabel("COFINS CST Saída:", labelSize);
            comboCOFINS = GetNewCombo();

            RefreshCOFINSFields();

            Label labelAliquotaCOFINS = GetNewLabel("Alíquota:", labelAliquotaSize);
            // A width of -1 is passed here, while the ICMS and PIS rate entries use 100.
            entryAliquotaCOFINS = GetNewEntryDecimal(0, false, -1);

            hboxCOFINS.PackStart(labelCOFINS, false, false, padding);
            hboxCOFINS.PackStart(comboCOFINS, true, true, padding);
            hboxCOFINS.PackStart(labelAliquotaCOFINS, false, false, padding);
            hboxCOFINS.PackStart(entryAliquotaCOFINS, false, false, padding);

            vboxFiscalBrasil.PackStart(hboxCOFINS, false, false, padding);

            SetSeparator(vboxFiscalBrasil);

            // The IBS/CBS and IS sections are each built inside their own try block. A failure
            // there is logged and the rest of the form still opens.
            AddIbsCbsFields(vboxFiscalBrasil);

            SetSeparator(vboxFiscalBrasil);

            AddIsFields(vboxFiscalBrasil);
        }

        /// <summary>
        /// Adds a horizontal separator with a scaled height of 20 to divide the fiscal tax
        /// sections.
        /// </summary>
        private void SetSeparator(VBox vbox)
        {
            HSeparator separator = new HSeparator();
            separator.HeightRequest = ViewUtils.scale(20);
            vbox.PackStart(separator, false, false, padding);
        }

        /// <summary>
        /// Builds the IBS/CBS code and rate rows. Any exception is logged with the [BR] prefix and
        /// not rethrown, so a section that fails partway can be left incomplete.
        /// </summary>
        private void AddIbsCbsFields(VBox mainVbox)
        {
            try
            {
                CreateIbsCbsTaxIdentificationContent(mainVbox);

                CreateIbsCbsTaxRateContent(mainVbox);

            }
            catch (Exception ex)
            {
                Log.Write($"[BR]: Erro ao carregar campos do IBS/CBS. ERRO: {ex}");
            }
        }

        /// <summary>
        /// Builds the IBS/CBS CST combo, filled from the IBS_CBS fiscal taxes, and the
        /// classification combo, which starts with only the placeholder. The Changed handler is
        /// attached after both combos exist, because it resets and refills the classification
        /// combo.
        /// </summary>
        private void CreateIbsCbsTaxIdentificationContent(VBox mainVbox)
        {
            HBox firstHbox = new HBox();
            HBox secondHbox = new HBox();

            Label cstLabel = GetNewLabel("IBS/CBS Cód. CST:", labelSize);
            _cmbIbsCbsCstCode = GetNewCombo();
            // Gives the combo a string ListStore that already holds the placeholder.
            // PopulateBrazilFiscalComboBox then appends the real entries after it.
            CreateListStoreForComboBox(_cmbIbsCbsCstCode, BrazilFiscalDefaultComboBoxText);
            PopulateIbsCbsCstCodeComboBox();

            firstHbox.PackStart(cstLabel, false, false, padding);
            firstHbox.PackStart(_cmbIbsCbsCstCode, true, true, padding);

            Label taxtClassLabel = GetNewLabel("IBS/CBS cClassTrib:", labelSize);
            _cmbIbsCbsClassificationCode = GetNewCombo();
            CreateListStoreForComboBox(_cmbIbsCbsClassificationCode, BrazilFiscalDefaultComboBoxText);
            _cmbIbsCbsCstCode.Changed += CmbIbsCbsCstCode_Changed;

            secondHbox.PackStart(taxtClassLabel, false, false, padding);
            secondHbox.PackStart(_cmbIbsCbsClassificationCode, true, true, padding);

            mainVbox.PackStart(firstHbox, false, false, padding);
            mainVbox.PackStart(secondHbox, false, false, padding);
        }

        /// <summary>
        /// Three decimal entries in one row, for the IBS state rate, the IBS municipal rate and the
        /// CBS federal rate, all starting at 0.
        /// </summary>
        private void CreateIbsCbsTaxRateContent(VBox mainVbox)
        {
            HBox hbox = new HBox();

            Label ibsStateRateLabel = GetNewLabel("Alíq. UF IBS (%):", labelSize);
            _entryIbsStateTaxRate = GetNewEntryDecimal(0);
            hbox.PackStart(ibsStateRateLabel, false, true, padding);
            hbox.PackStart(_entryIbsStateTaxRate, false, false, padding);

            Label ibsMunicipalRateLabel = GetNewLabel("Alíq. Mun. IBS (%):", labelSize);
            _entryIbsMunicipalTaxRate = GetNewEntryDecimal(0);
            hbox.PackStart(ibsMunicipalRateLabel, true, true, padding);
            hbox.PackStart(_entryIbsMunicipalTaxRate, false, false, padding);

            Label cbsFederalRateLabel = GetNewLabel("Alíq. Fed. CBS (%):", labelSize);
            _entryCbsFederalTaxRate = GetNewEntryDecimal(0);
            hbox.PackStart(cbsFederalRateLabel, true, true, padding);
            hbox.PackStart(_entryCbsFederalTaxRate, false, false, padding);

            mainVbox.PackStart(hbox, false, false, padding);
        }

        /// <summary>
        /// Builds the IS code and rate rows, with the same log-and-continue behaviour as
        /// AddIbsCbsFields.
        /// </summary>
        private void AddIsFields(VBox mainVbox)
        {
            try
            {
                CreateIsTaxIdentificationContent(mainVbox);
                CreateIsTaxRateContent(mainVbox);
            }
            catch (Exception ex)
            {
                Log.Write($"[BR]: Erro ao carregar campos do IS. ERRO: {ex}");
            }
        }

        /// <summary>
        /// Both IS combos get only their placeholder row here. Neither is filled or wired to
        /// handlers, and the OK handler saves only the IS federal rate.
        /// </summary>
        private void CreateIsTaxIdentificationContent(VBox mainVbox)
        {
            HBox firstHbox = new HBox();
            HBox secondHbox = new HBox();

            Label istCstLabel = GetNewLabel("IS Cód. CST:", labelSize);
            _cmbIsCstCode = GetNewCombo();
            CreateListStoreForComboBox(_cmbIsCstCode, BrazilFiscalDefaultComboBoxText);

            firstHbox.PackStart(istCstLabel, false, false, padding);
            firstHbox.PackStart(_cmbIsCstCode, true, true, padding);

            Label isTaxtClassLabel = GetNewLabel("IS cClassTrib:", labelSize);
            _cmbIsClassificationCode = GetNewCombo();
            CreateListStoreForComboBox(_cmbIsClassificationCode, BrazilFiscalDefaultComboBoxText);

            secondHbox.PackStart(isTaxtClassLabel, false, false, padding);
            secondHbox.PackStart(_cmbIsClassificationCode, true, true, padding);

            mainVbox.PackStart(firstHbox, false, false, padding);
            mainVbox.PackStart(secondHbox, false, false, padding);
        }

        private void CreateIsTaxRateContent(VBox mainVbox)
        {
            HBox hbox = new HBox();

            Label isFederalRateLabel = GetNewLabel("Alíq. Fed. IS (%):", labelSize);
            _entryIsFederalTaxRate = GetNewEntryDecimal(0);
            hbox.PackStart(isFederalRateLabel, false, false, padding);
            hbox.PackStart(_entryIsFederalTaxRate, false, false, padding);
    
            mainVbox.PackStart(hbox, false, false, padding);
        }

        /// <summary>
        /// Lets the user pick a CFOP from every code CfopManager holds. A null or empty list shows
        /// a message and returns without opening the search.
        /// </summary>
        void ButtonSearchCfop_Clicked(XDctrButtonWT button)
        {
            List<CFOP> cfopSearchListData = CfopManager.CfopDictionary.Values.ToList();

            if (cfopSearchListData is null || !cfopSearchListData.Any())
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName,
                    "Não foi possível carregar os códigos de CFOP!");
                return;
            }

            QuickListSearchUI<CFOP> quickListSearchUi = new QuickListSearchUI<CFOP>(this,
                cfopSearchListData,
                QuickSearchTypes.Cfop, 800, 600);

            var selectedCfop = quickListSearchUi.GetSelectedItem();
            if (selectedCfop is null)
            {
                return;
            }

            // The code is padded to four digits, so 102 becomes "0102". Setting the text also
            // fires EntryCfopCode_Changed, which sets the same description.
            entryCFOP.Text = selectedCfop.Code.ToString("D4");
            _entryCfopDescription.Text = selectedCfop.Description;
            // Moves the cursor to the start so a long description shows its beginning.
            _entryCfopDescription.Position = 0;
        }

        /// <summary>
        /// Runs whenever the IBS/CBS CST selection changes. It always empties the classification
        /// combo back to just the placeholder, then refills it only for a real CST row.
        /// </summary>
        void CmbIbsCbsCstCode_Changed(object sender, EventArgs e)
        {
            ResetBrazilFiscalComboBox(_cmbIbsCbsClassificationCode, BrazilFiscalDefaultComboBoxText);

            // Row 0 is the placeholder and -1 means no selection. Either one leaves only the
            // placeholder in the classification combo.
            if (_cmbIbsCbsCstCode.Active <= 0)
                return;

            // The CST list has no placeholder of its own, so combo row n maps to list index n - 1.
            // For example, row 3 refills classifications for _ibsCbsCstCodesList[2].Code.
            int selectedCstCode = _ibsCbsCstCodesList[_cmbIbsCbsCstCode.Active - 1].Code;
            PopulateIbsCbsClassificationCodeComboBox(selectedCstCode);
        }

        /// <summary>
        /// Keeps the CFOP description in step with the code typed in entryCFOP. Empty, non-numeric
        /// or unknown codes clear the description.
        /// </summary>
        void EntryCfopCode_Changed(object sender, EventArgs e)
        {
            bool isNumber = int.TryParse(entryCFOP.Text, out int cfopValue);
            if (string.IsNullOrWhiteSpace(entryCFOP.Text) || !isNumber)
            {
                _entryCfopDescription.Text = string.Empty;
                return;
            }

            var cfop = CfopManager.Get(cfopValue);
            if (cfop is null)
            {
                _entryCfopDescription.Text = string.Empty;
                return;
            }

            _entryCfopDescription.Text = cfop.Description;
            _entryCfopDescription.Position = 0;
        }

        /// <summary>
        /// Attaches the OK and Cancel handlers. Both set Response and then destroy the dialog, so
        /// the caller reads Response after the dialog closes.
        /// </summary>
        public void WireEvents()
        {
            FormButtonOK.Clicked += delegate
            {
                // The five option flags are copied back for every country.
                CurrentItem.RequiresQuantity = checkAskQuantity.Active;
                CurrentItem.AskingPrice = checkAskPriceWhenZero.Active;
                CurrentItem.QuantityFromBalance = checkQuantityFromScale.Active;
                CurrentItem.GroupOnAccount = checkGroupOnAccount.Active;
                CurrentItem.GroupOnOrders = checkGroupOnOrders.Active;

                if (SolroMex.ClientCountryCode == 55) // Brasil
                {
                    // TaxesBrazil is the object LoadItem loaded or created, so the dialog must
                    // have gone through LoadItem before OK. The NCM, CEST, ICMS, PIS, COFINS and
                    // CFOP values are written both to the item's own fields and to TaxesBrazil.
                    CurrentItem.TaxesBrazil.ItemKeyId = CurrentItem.KeyId;
                    CurrentItem.NcmCode = entryNCMCode.GetInteger();

                    // Radio order maps to region codes: Nacional 0, Importado 1, Estadual 2,
                    // Municipal 3. The final else falls back to 0.
                    if (radioNacional.Active) CurrentItem.NcmRegion = 0;
                    else if (radioImportado.Active) CurrentItem.NcmRegion = 1;
                    else if (radioEstadual.Active) CurrentItem.NcmRegion = 2;
                    else if (radioMunicipal.Active) CurrentItem.NcmRegion = 3;
                    else CurrentItem.NcmRegion = 0;

                    CurrentItem.CestCode = GetCestCodeFromCombo();

                    // With no active row (-1) the stored code is left as it was. Row 0 stores the
                    // placeholder's Id, which its initializer does not set.
                    if (comboICMS.Active > -1)
                        CurrentItem.IcmsCode = _listICMSTaxesFull[comboICMS.Active].Id;

                    CurrentItem.IcmsTax = entryAliquotaICMS.GetDecimal();

                    if (comboPIS.Active > -1)
                        CurrentItem.PisOutCode = _listPIS[comboPIS.Active].Id;

                    CurrentItem.PisOutTax = entryAliquotaPIS.GetDecimal();

                    if (comboCOFINS.Active > -1)
                        CurrentItem.CofinsOutCode = _listCOFINS[comboCOFINS.Active].Id;

                    CurrentItem.CofinsOutTax = entryAliquotaCOFINS.GetDecimal();

                    // An empty entry or a code of 0 or less is saved as 5102 instead.
                    CurrentItem.Cfop = entryCFOP.GetInteger() <= 0 ? 5102 : entryCFOP.GetInteger();


                    CurrentItem.TaxesBrazil.NcmCode = entryNCMCode.GetInteger();

                    if (radioNacional.Active) CurrentItem.TaxesBrazil.NcmRegion = 0;
                    else if (radioImportado.Active) CurrentItem.TaxesBrazil.NcmRegion = 1;
                    else if (radioEstadual.Active) CurrentItem.TaxesBrazil.NcmRegion = 2;
                    else if (radioMunicipal.Active) CurrentItem.TaxesBrazil.NcmRegion = 3;
                    else CurrentItem.TaxesBrazil.NcmRegion = 0;

                    CurrentItem.TaxesBrazil.CestCode = GetCestCodeFromCombo();

                    if (comboICMS.Active > -1)
                        CurrentItem.TaxesBrazil.IcmsCode = _listICMSTaxesFull[comboICMS.Active].Id;

                    CurrentItem.TaxesBrazil.IcmsTax = entryAliquotaICMS.GetDecimal();

                    if (comboPIS.Active > -1)
                        CurrentItem.TaxesBrazil.PisOutCode = _listPIS[comboPIS.Active].Id;

                    CurrentItem.TaxesBrazil.PisOutTax = entryAliquotaPIS.GetDecimal();

                    if (comboCOFINS.Active > -1)
                        CurrentItem.TaxesBrazil.CofinsOutCode = _listCOFINS[comboCOFINS.Active].Id;

                    CurrentItem.TaxesBrazil.CofinsOutTax = entryAliquotaCOFINS.GetDecimal();

                    CurrentItem.TaxesBrazil.Cfop = entryCFOP.GetInteger() <= 0 ? 5102 : entryCFOP.GetInteger();

                    // Maps the combo row back through the offset-by-one CST list. Row 0
                    // (placeholder) or no selection is stored as -1.
                    CurrentItem.TaxesBrazil.IbsCbsCstCode =
                        _cmbIbsCbsCstCode.Active > 0 ? _ibsCbsCstCodesList[_cmbIbsCbsCstCode.Active - 1].Code : -1;
                    // The classification is found by looking up the list for the CST just saved
                    // and taking index Active - 1. For example, row 1 saves the first entry's
                    // ClassificationCode. The placeholder row, no selection, or an unknown CST
                    // saves 0.
                    CurrentItem.TaxesBrazil.IbsCbsClassificationCode =
                        _cmbIbsCbsClassificationCode.Active > 0 &&
                        IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary.TryGetValue(
                            CurrentItem.TaxesBrazil.IbsCbsCstCode, out var classification) ? classification[_cmbIbsCbsClassificationCode.Active-1].ClassificationCode
                                : 0;
                    CurrentItem.TaxesBrazil.IbsStateRate = _entryIbsStateTaxRate.GetDecimal();
                    CurrentItem.TaxesBrazil.IbsMunicipalityRate = _entryIbsMunicipalTaxRate.GetDecimal();
                    CurrentItem.TaxesBrazil.CbsFederalRate = _entryCbsFederalTaxRate.GetDecimal();
                    CurrentItem.TaxesBrazil.IsFederalRate = _entryIsFederalTaxRate.GetDecimal();
                }

                // The item is only changed in memory here. Nothing in this handler writes it to
                // the database.
                Response = MessageDG.MessageResponse.Ok;
                this.Destroy();
            };

            FormButtonExit.Clicked += delegate
            {
                // Cancel leaves CurrentItem untouched, because values are copied into the item
                // only by the OK handler.
                Response = MessageDG.MessageResponse.Cancel;
                this.Destroy();
            };
        }

        /// <summary>
        /// Fills the widgets from CurrentItem. For Brazil it also loads TaxesBrazil from the
        /// database and replaces the item's TaxesBrazil with it, or with a new empty object when
        /// none is stored.
        /// </summary>
        public void LoadItem()
        {
            checkAskQuantity.Active = CurrentItem.RequiresQuantity;
            checkAskPriceWhenZero.Active = CurrentItem.AskingPrice;
            checkQuantityFromScale.Active = CurrentItem.QuantityFromBalance;
            checkGroupOnAccount.Active = CurrentItem.GroupOnAccount;
            checkGroupOnOrders.Active = CurrentItem.GroupOnOrders;

            if (SolroMex.ClientCountryCode == 55)
            {
                // Setting the NCM text fires the Changed handler, which fills the CEST combo for
                // this code. SetCestCodeOnCombo relies on that and must come after it.
                entryNCMCode.Text = CurrentItem.NcmCode.ToString();

                // Any region other than 1, 2 or 3, including unexpected values, selects Nacional.
                if (CurrentItem.NcmRegion == 1) radioImportado.Active = true;
                else if (CurrentItem.NcmRegion == 2) radioEstadual.Active = true;
                else if (CurrentItem.NcmRegion == 3) radioMunicipal.Active = true;
                else radioNacional.Active = true;

                SetCestCodeOnCombo(CurrentItem.CestCode);


                CurrentItem.TaxesBrazil = new ItemTaxesBrazilProvider().Get(CurrentItem.KeyId);
                if (CurrentItem.TaxesBrazil == null)
                    CurrentItem.TaxesBrazil = new ItemTaxesBrazil();

                // FindIndex returns -1 when the stored code is not in the list, which leaves the
                // combo with no active row. The OK handler then keeps the old code.
                comboICMS.Active = _listICMSTaxesFull.FindIndex(x => x.Id == CurrentItem.TaxesBrazil.IcmsCode);
                // Rates are shown with three decimals, so 18 becomes "18.000" (the separator
                // follows the current culture).
                entryAliquotaICMS.Text = CurrentItem.TaxesBrazil.IcmsTax.ToString("0.000");

                comboPIS.Active = _listPIS.FindIndex(x => x.Id == CurrentItem.TaxesBrazil.PisOutCode);
                entryAliquotaPIS.Text = CurrentItem.TaxesBrazil.PisOutTax.ToString("0.000");

                comboCOFINS.Active = _listCOFINS.FindIndex(x => x.Id == CurrentItem.TaxesBrazil.CofinsOutCode);
                entryAliquotaCOFINS.Text = CurrentItem.TaxesBrazil.CofinsOutTax.ToString("0.000");

                entryCFOP.Text = CurrentItem.TaxesBrazil.Cfop.ToString();
                // Setting the CST row fires CmbIbsCbsCstCode_Changed, which refills the
                // classification combo for that CST. The classification can only be selected after
                // this.
                SetIbsCbsCstCodeInComboBox(CurrentItem.TaxesBrazil.IbsCbsCstCode);
                SetIbsCbsClassificationCodeInComboBox(CurrentItem.TaxesBrazil.IbsCbsCstCode,
                    CurrentItem.TaxesBrazil.IbsCbsClassificationCode);
                _entryIbsStateTaxRate.Text = CurrentItem.TaxesBrazil.IbsStateRate.ToString();
                _entryIbsMunicipalTaxRate.Text = CurrentItem.TaxesBrazil.IbsMunicipalityRate.ToString();
                _entryCbsFederalTaxRate.Text = CurrentItem.TaxesBrazil.CbsFederalRate.ToString();
                _entryIsFederalTaxRate.Text = CurrentItem.TaxesBrazil.IsFederalRate.ToString();
            }
        }

        /// <summary>
        /// Rebuilds comboCEST from the current NCM code. It clears the renderers, re-packs one text
        /// renderer, and attaches a fresh string ListStore. With a positive code that has CEST
        /// entries, it adds the placeholder and then one "code - description" row each, and selects
        /// the placeholder.
        /// </summary>
        private void RefreshCESTFields()
        {
            if (_currentCestList == null)
                _currentCestList = new List<CestBE>();
            else _currentCestList.Clear();

            int ncmCode = 0;
            // A failed parse leaves ncmCode at 0, so empty or non-numeric text gives an empty
            // combo and an empty list.
            int.TryParse(entryNCMCode.Text, out ncmCode);

            comboCEST.Clear();
            CellRendererText comboCellRenderer = new CellRendererText();
            comboCEST.PackStart(comboCellRenderer, false);
            comboCEST.AddAttribute(comboCellRenderer, "text", 0);

            ListStore comboListStore = new ListStore(typeof(string));
            comboCEST.Model = comboListStore;

            if (ncmCode > 0)
            {
                // The list is replaced with CestManager's result for this NCM. Row n of the combo
                // then matches index n - 1 of this list.
                _currentCestList = CestManager.GetCestListFromNcmCode(ncmCode);
                if (_currentCestList.Count > 0)
                {
                    comboCEST.AppendText(BrazilFiscalDefaultComboBoxText);
                    for (int c = 0; c < _currentCestList.Count; c++)
                        comboCEST.AppendText($"{_currentCestList[c].Code} - {_currentCestList[c].Description}");
                    comboCEST.Active = 0;
                }
            }
        }

        /// <summary>
        /// Fills comboICMS with both ICMS and ICMSSN taxes, after a placeholder with Code -1 at
        /// index 0. Combo row and list index are therefore the same. Failures are logged and leave
        /// the combo as far as it got.
        /// </summary>
        private void RefreshICMSFields()
        {
            try
            {
                _listICMSTaxesFull = _fiscalTaxesBrazilList.FindAll(f => f != null && (f.Type == FiscalTaxType.ICMS || f.Type == FiscalTaxType.ICMSSN));
                _listICMSTaxes = new FiscalTaxesBrazilBE
                {
                    Code = -1,
                    FullDescription = BrazilFiscalDefaultComboBoxText
                };
                _listICMSTaxesFull.Insert(0, _listICMSTaxes);
                string[] icmsArray = _listICMSTaxesFull.Select(o => o.FullDescription).ToArray();

                comboICMS.Clear();
                CellRendererText comboCellRenderer = new CellRendererText();
                comboICMS.PackStart(comboCellRenderer, false);
                comboICMS.AddAttribute(comboCellRenderer, "text", 0);

                ListStore comboListStore = new ListStore(typeof(string));
                comboICMS.Model = comboListStore;

                for (int c = 0; c < icmsArray.Length; c++)
                    comboICMS.AppendText(icmsArray[c]);
            }
            catch (Exception e)
            {
                Log.Write("[BR]: Erro ao carregar campos do ICMS. ERRO: " + e);
            }
        }

        /// <summary>
        /// Same pattern as RefreshICMSFields for PIS taxes: placeholder at index 0, so combo row
        /// equals _listPIS index.
        /// </summary>
        private void RefreshPISFields()
        {
            _listPIS = _fiscalTaxesBrazilList.FindAll(f => f != null && f.Type == FiscalTaxType.PIS);
            FiscalTaxesBrazilBE pis = new FiscalTaxesBrazilBE
            {
                Code = -1,
                FullDescription = BrazilFiscalDefaultComboBoxText
            };
            _listPIS.Insert(0, pis);

            comboPIS.Clear();
            CellRendererText comboCellRenderer = new CellRendererText();
            comboPIS.PackStart(comboCellRenderer, false);
            comboPIS.AddAttribute(comboCellRenderer, "text", 0);

            ListStore comboListStore = new ListStore(typeof(string));
            comboPIS.Model = comboListStore;

            for (int c = 0; c < _listPIS.Count; c++)
                comboPIS.AppendText(_listPIS[c].FullDescription);
        }

        /// <summary>
        /// Builds _listCOFINS with the placeholder at index 0 and appends each description to
        /// comboCOFINS as it was created by GetNewCombo. It does not reset a model or renderer the
        /// way the PIS and ICMS versions do.
        /// </summary>
        private void RefreshCOFINSFields()
        {
            _listCOFINS = _fiscalTaxesBrazilList.FindAll(f => f != null && f.Type == FiscalTaxType.COFINS);
            FiscalTaxesBrazilBE cofins = new FiscalTaxesBrazilBE
            {
                Code = -1,
                FullDescription = BrazilFiscalDefaultComboBoxText
            };
            _listCOFINS.Insert(0, cofins);

            for (int c = 0; c < _listCOFINS.Count; c++)
                comboCOFINS.AppendText(_listCOFINS[c].FullDescription);
        }

        /// <summary>
        /// Returns the CEST code for the active row, or 0 for the placeholder, no selection, or a
        /// row past the list. For example, Active 2 with 3 entries returns
        /// _currentCestList[1].Code.
        /// </summary>
        private int GetCestCodeFromCombo()
        {
            if (_currentCestList != null && _currentCestList.Count >= comboCEST.Active && comboCEST.Active > 0)
                return _currentCestList[comboCEST.Active - 1].Code;
            return 0;
        }

        /// <summary>
        /// Selects the row holding the given CEST code, or the placeholder row when no entry
        /// matches. Row is list index + 1 because of the placeholder.
        /// </summary>
        private void SetCestCodeOnCombo(int code)
        {
            if (_currentCestList != null)
                for (int c = 0; c < _currentCestList.Count; c++)
                    if (_currentCestList[c].Code == code)
                    {
                        comboCEST.Active = c + 1;
                        return;
                    }
            comboCEST.Active = 0;
        }

        /// <summary>
        /// Filters the IBS_CBS taxes and appends their descriptions after the placeholder. When
        /// there are none, _ibsCbsCstCodesList stays unset and the combo holds only the
        /// placeholder.
        /// </summary>
        private void PopulateIbsCbsCstCodeComboBox()
        {
            var list = _fiscalTaxesBrazilList?.FindAll(f => f != null && f.Type == FiscalTaxType.IBS_CBS);
            if (list is null || !list.Any())
            {
                return;
            }

            _ibsCbsCstCodesList = list;
            var ibsCbsDescriptionCollection = _ibsCbsCstCodesList.Select(o => o.FullDescription);
            PopulateBrazilFiscalComboBox(_cmbIbsCbsCstCode, ibsCbsDescriptionCollection);
        }

        /// <summary>
        /// Appends the classifications registered for this CST after the placeholder. A CST missing
        /// from the dictionary leaves only the placeholder.
        /// </summary>
        private void PopulateIbsCbsClassificationCodeComboBox(int cstCode)
        {
            if (!IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary.TryGetValue(cstCode,
                    out var classificationList))
            {
                return;
            }

            var ibsCbsDescriptionCollection = classificationList.Select(item => item.FullDescription);
            PopulateBrazilFiscalComboBox(_cmbIbsCbsClassificationCode, ibsCbsDescriptionCollection);
        }

        /// <summary>
        /// Finds the saved classification code in the list for the given CST. A missing CST or code
        /// gives index -1, which selects the placeholder.
        /// </summary>
        private void SetIbsCbsClassificationCodeInComboBox(int cstCode, int classificationcode)
        {
            IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary.TryGetValue(cstCode, out var classificationList);

            var indexValue = classificationList?.FindIndex(c => c.ClassificationCode == classificationcode) ?? -1;

            SetBrazilFiscalComboBoxActive(_cmbIbsCbsClassificationCode, indexValue);
        }

        /// <summary>
        /// Looks the CST code up in _ibsCbsCstCodesList. When the list is null or the code is
        /// absent, the index is -1 and the placeholder is selected.
        /// </summary>
        private void SetIbsCbsCstCodeInComboBox(int cstCode)
        {
            var indexValue = _ibsCbsCstCodesList?.FindIndex(x => x.Code == cstCode) ?? -1;
            SetBrazilFiscalComboBoxActive(_cmbIbsCbsCstCode, indexValue);
        }

        /// <summary>
        /// Assumes the combo's model is a ListStore, as set up by CreateListStoreForComboBox. Items
        /// are appended after the rows already there.
        /// </summary>
        private void PopulateBrazilFiscalComboBox(ComboBox comboBox, IEnumerable<string> items)
        {
            ListStore comboListStore = (ListStore)comboBox.Model;

            foreach (var item in items)
            {
                comboListStore.AppendValues(item);
            }
        }

        /// <summary>
        /// Converts a list index into a combo row that skips the placeholder: -1 becomes 0, and
        /// index 2 becomes row 3.
        /// </summary>
        private void SetBrazilFiscalComboBoxActive(ComboBox comboBox, int index)
        {
            comboBox.Active = index == -1 ? 0 : index + 1;
        }

        /// <summary>
        /// Clear drops the combo's cell renderers, not its rows, so the store is cleared
        /// separately. Then only the placeholder is added back, a text renderer is re-packed if
        /// none remains, and the placeholder is selected.
        /// </summary>
        private void ResetBrazilFiscalComboBox(ComboBox comboBox, string defaultText)
        {
            comboBox.Clear();
            ListStore comboListStore = (ListStore)comboBox.Model;
            comboListStore.Clear();
            comboListStore.AppendValues(defaultText);

            var cellArray = comboBox.Cells;
            if (cellArray == null || cellArray.Length <= 0)
            {
                CellRendererText comboCellRenderer = new CellRendererText();
                comboBox.PackStart(comboCellRenderer, false);
                comboBox.AddAttribute(comboCellRenderer, "text", 0);
            }

            comboBox.Active = 0;
        }

        /// <summary>
        /// Gives a combo a new single-string ListStore with the placeholder as row 0. A text
        /// renderer is packed only when the combo has none, so calling it again does not stack
        /// renderers.
        /// </summary>
        private void CreateListStoreForComboBox(ComboBox comboBox, string defaultText)
        {
            ListStore comboListStore = new ListStore(typeof(string));
            comboBox.Model = comboListStore;

            var cellArray = comboBox.Cells;
            if (cellArray == null || cellArray.Length <= 0)
            {
                CellRendererText comboCellRenderer = new CellRendererText();
                comboBox.PackStart(comboCellRenderer, false);
                comboBox.AddAttribute(comboCellRenderer, "text", 0);
            }

            comboListStore.AppendValues(defaultText);
        }

        #endregion
    }
}
