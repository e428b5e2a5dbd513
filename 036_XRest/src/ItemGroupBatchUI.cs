/*
 * Applies Brazilian fiscal settings in bulk to every item of the item groups ("famílias") that the
 * user ticks. The left column lists one check button per group from
 * GlobalVars.GlobalListItemGroups, and each toggle adds or removes that group's id in
 * selectedIdsList. When the client country code is 55, the right column gets one notebook tab per
 * setting: NCM with CEST, ICMS, PIS, COFINS, CFOP and IBS/CBS. Each tab's apply button asks for
 * confirmation and validates its input. It then walks the items of each selected group, loads the
 * item's stored tax record or builds one from the item, writes the new values and saves both
 * through SaveFiscalInfo. The fiscal table list is loaded once in CreateActions, before the tab
 * builders filter it into per-tax combo lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Business.Brazil.FiscalTables;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Window = Gtk.Window;

namespace XRest
{
    /// <summary>
    /// Undecorated utility window holding the whole batch editor. It is built entirely in the
    /// constructor through MyBuild, and the Exit button or a delete event destroys it.
    /// </summary>
    public class ItemGroupBatchUI : Window
    {
        /// <summary>
        /// Absolute-position container that fills the window and carries the background colour;
        /// mainHBox is placed inside it with a 20 px margin.
        /// </summary>
        Fixed fix;
        /// <summary>
        /// Default size scaled from 1024x768; the constructor replaces both values with the
        /// parent's requested size when a parent is given.
        /// </summary>
        int winWidth = ViewUtils.scale(1024);
        int winHeight = ViewUtils.scale(768);
        HBox mainHBox;
        VBox mainVBox1;
        VBox mainVBox2;
        Window parentWindow;
        /// <summary>
        /// Same list instance as GlobalVars.GlobalListItemGroups; CreateGroups draws one row per
        /// entry, and GetSpaceString looks groups up in it by id.
        /// </summary>
        List<ItemGroupBE> groups;
        VBox vboxGroups;
        /// <summary>
        /// Ids of the currently ticked groups, kept in click order; every apply handler iterates
        /// this list to find the items to change.
        /// </summary>
        List<int> selectedIdsList;
        const int DefaultEntryHeight = 30;
        const int DefaultEntryRateWidth = 80;
        const int DefaultNotebookHeight = 75;
        const int DefaultNotebookWidth = 730;
        const int DefaultLabelWidth = 100;
        const int DefaultComboBoxWidth = 200;
        /// <summary>
        /// Saves the item row itself; used only by SaveFiscalInfo.
        /// </summary>
        readonly ItemProvider _itemProvider = new ItemProvider();
        /// <summary>
        /// Reads an item's existing Brazilian tax record by KeyId and writes it back through
        /// InsertOrUpdateTaxesBrazil.
        /// </summary>
        readonly ItemTaxesBrazilProvider _itemTaxesBrazilProvider = new ItemTaxesBrazilProvider();

        readonly FiscalTaxesBrazilProvider _fiscalTaxesBrazilProvider = new FiscalTaxesBrazilProvider();
        /// <summary>
        /// Starts empty so the filters in the tab builders have a list to work on; CreateActions
        /// fills it from the provider before any tab is built.
        /// </summary>
        private List<FiscalTaxesBrazilBE> _fiscalTaxesBrazilList = new List<FiscalTaxesBrazilBE>();
        
        /// <summary>
        /// ICMS/PIS/COFINS option lists; each gets a "-- Selecione --" placeholder at index 0, so a
        /// combo's Active index is also the index into its list.
        /// </summary>
        private List<FiscalTaxesBrazilBE> icmsList;
        private List<FiscalTaxesBrazilBE> pisEList;
        private List<FiscalTaxesBrazilBE> pisSList;
        private List<FiscalTaxesBrazilBE> cofinsEList;
        private List<FiscalTaxesBrazilBE> cofinsSList;
        private HBox hboxCest;
        private ComboBox comboCest;
        /// <summary>
        /// CEST entries for the NCM currently typed; combo row k (k ≥ 1) corresponds to element
        /// k-1, because row 0 is the "not selected" entry.
        /// </summary>
        private List<CestBE> _currentCestList;
        private Entry entryNCM;
        private Gtk.Entry _entryCfopCode;
        private Gtk.Entry _entryCfopDescription;

        private Gtk.ComboBox _cmbIbsCbsCstCode;
        private Gtk.ComboBox _cmbIbsCbsClassificationCode;
        private Gtk.Entry _entryIbsUfTaxRate;
        private Gtk.Entry _entryIbsMunTaxRate;
        private Gtk.Entry _entryCbsFedTaxRate;
        /// <summary>
        /// IBS/CBS CST entries without a placeholder; combo row k maps to element k-1. Stays null
        /// when the fiscal list has no IbsCbs entries.
        /// </summary>
        private List<FiscalTaxesBrazilBE> _ibsCbsCstCodeList;

        /// <summary>
        /// Takes the parent's requested size, makes the window transient for the parent so it stays
        /// above it, and builds every widget before returning.
        /// </summary>
        public ItemGroupBatchUI(Window parent) : base(WindowType.Toplevel)
        {
            groups = GlobalVars.GlobalListItemGroups;
            selectedIdsList = new List<int>();
            this.parentWindow = parent;
            if (parent != null)
            {
                this.winWidth = parent.WidthRequest;
                this.winHeight = parent.HeightRequest;
            }
            DeleteEvent += new DeleteEventHandler(OnDeleteEvent);

            this.TransientFor = parent;
            MyBuild();
        }

        /// <summary>
        /// Sets up a fixed-size, centred, borderless utility window, then fills its two columns:
        /// groups on the left and fiscal actions plus Exit on the right.
        /// </summary>
        private void MyBuild()
        {
            WidthRequest = winWidth;
            HeightRequest = winHeight;
            Name = "XRest.ItemGroupBatchUI";
            Title = string.Format("ItemGroupBatchUI");
            WindowPosition = WindowPosition.CenterAlways;
            Resizable = false;
            AllowGrow = false;
            Decorated = false;
            TypeHint = Gdk.WindowTypeHint.Utility;

            fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, winWidth, winHeight);
            Add(fix);

            mainHBox = new HBox();
            // The box is 40 px smaller than the window in each direction, which matches the 20,20
            // offset used in fix.Put below.
            mainHBox.WidthRequest = winWidth - 40;
            mainHBox.HeightRequest = winHeight - 40;
            mainVBox1 = new VBox();
            mainHBox.PackStart(mainVBox1, true, true, 6);
            mainVBox2 = new VBox();
            mainHBox.PackStart(mainVBox2, true, true, 6);
            fix.Put(mainHBox, 20, 20);

            // Groups go into mainVBox1 and actions into mainVBox2; the two steps are independent,
            // but both must run before ShowAll.
            CreateGroups();
            CreateActions();

            if (Child != null)
            {
                Child.ShowAll();
            }
            this.DefaultWidth = winWidth;
            this.DefaultHeight = winHeight;
            ShowAll();

            // entryNCM exists only when the NCM tab was built (country code 55). The CEST refresh
            // runs after ShowAll because ShowAll also makes hboxCest visible, and the refresh
            // hides it again when the typed NCM has no CEST entries.
            if (entryNCM != null)
                RefreshCestFields();
        }

        /// <summary>
        /// Closing the window from the window manager destroys it, the same as the Exit button
        /// does.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            Destroy();
        }

        /// <summary>
        /// Create a check button for each group
        /// </summary>
        private void CreateGroups()
        {
            // The check-button list sits inside a vertical-only scrolled viewport, so a long group
            // list scrolls instead of growing the notebook past winHeight - 40.
            NotebookXD notebook = new NotebookXD();
            vboxGroups = new VBox();
            HBox groupHBox;
            ScrolledWindow scrollWindow = new ScrolledWindow();
            scrollWindow.AddWithViewport(vboxGroups);
            scrollWindow.HscrollbarPolicy = PolicyType.Never;
            scrollWindow.VscrollbarPolicy = PolicyType.Automatic;
            foreach (ItemGroupBE group in groups)
            {
                groupHBox = new HBox();
                CheckButton checkButton = new CheckButton(group.Description);
                // The group id is stored in the widget name so OnCheckChanged can recover it from
                // the sender without keeping a separate map.
                checkButton.Name = group.Id.ToString();
                // A leading label of spaces indents the row: three spaces for top-level groups and
                // nine for groups with a parent.
                groupHBox.PackStart(new Label(GetSpaceString(group.Id)), false, false, 0);
                groupHBox.PackStart(checkButton, false, false, 0);
                vboxGroups.PackStart(groupHBox, false, false, 3);
                checkButton.Clicked += new EventHandler(OnCheckChanged);
            }
            notebook.AddNewTab(Language.Translate(1002), null, scrollWindow);
            notebook.WidthRequest = ViewUtils.scale(250);
            notebook.HeightRequest = winHeight - 40;
            mainVBox1.PackStart(notebook, false, false, 6);
        }

        /// <summary>
        /// Returns three spaces when the group's IdParent is 0 and nine otherwise. For example, a
        /// group with IdParent 0 gives "   " and one with IdParent 5 gives nine spaces. The id must
        /// exist in groups, because Find returns null for an unknown id and reading IdParent on
        /// null throws.
        /// </summary>
        private string GetSpaceString(int groupId)
        {
            string space1 = "      ";
            string space = "   ";
            if (groups.Find(l => l.Id == groupId).IdParent != 0)
            {
                space = space + space1;
                GetSpaceString(groups.Find(l => l.Id == groupId).IdParent);
            }
            return space;
        }

        /// <summary>
        /// Check or Uncheck a check button
        /// </summary>
        private void OnCheckChanged(object sender, EventArgs e)
        {
            // The id comes back from the widget name set in CreateGroups; Convert.ToInt32 throws
            // if that name is not numeric.
            int id = Convert.ToInt32(((CheckButton)sender).Name);
            if (((CheckButton)sender).Active)
            {
                // Ticking adds the id and unticking removes one occurrence. Because the two states
                // alternate, each ticked group appears in the list once.
                selectedIdsList.Add(id);
            }
            else
            {
                selectedIdsList.Remove(id);
            }
        }

        private void CreateActions()
        {
            // The fiscal tabs are built only for client country code 55. Otherwise the right
            // column holds just the Exit button.
            if (SolroMex.ClientCountryCode == 55)
            {
                // Loaded once here, before the builders below, because each of them filters this
                // list for its own tax type.
                _fiscalTaxesBrazilList = _fiscalTaxesBrazilProvider.GetAll();
                // The call order fixes the tab order from top to bottom, since each builder packs
                // its notebook at the start of mainVBox2.
                CreateNcmAction(); //NCM
                CreateIcmsAction(); //ICMS
                CreatePisAction(); //PIS
                CreateCofinsAction(); //COFINS
                CreateCFOPAction(); //CFOP
                CreateIbsCbsAction(); // IBS/CBS
            }

            HBox exitHBox = new HBox();
            var exitButton = new XDctrButtonWT(ButtonType.Exit);
            // PackEnd keeps the Exit button at the bottom of the right column, below the tabs
            // packed with PackStart.
            exitHBox.PackEnd(exitButton, false, false, 0);
            mainVBox2.PackEnd(exitHBox, false, false, 0);
            exitButton.Clicked += (button) => { Destroy(); };
        }

        /// <summary>
        /// Create action fields for NCM
        /// </summary>
        private void CreateNcmAction()
        {
            HBox applyIcmsHBox = new HBox();
            HBox entryNcmHBox = new HBox();
            HBox radioToggleHBox = new HBox();
            VBox entryNcmVBox = new VBox();
            Label labelNcmCode = new Label("NCM:");
            labelNcmCode.Xalign = 0;
            labelNcmCode.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            entryNCM = new Entry();
            entryNCM.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            entryNCM.HeightRequest = ViewUtils.scaleHeight(DefaultEntryHeight);
            Entry entryNCMdescription = new Entry();
            entryNCMdescription.HeightRequest = ViewUtils.scaleHeight(DefaultEntryHeight);
            entryNCMdescription.WidthRequest = ViewUtils.scale(285);
            entryNCMdescription.Sensitive = false;

            RadioButton radioNCMnational = new RadioButton("Nacional");
            // Passing radioNCMnational puts all four radio buttons in one group, so exactly one
            // region is active at a time.
            RadioButton radioNCMimported = new RadioButton(radioNCMnational, "Importado");
            RadioButton radioNcmState = new RadioButton(radioNCMnational, "Estatal");
            RadioButton radioNcmMunicipal = new RadioButton(radioNCMnational, "Municipal");
            Button buttonNCMtable = new Button("NCM: Tabela Completa");
            radioNCMnational.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            radioNCMimported.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            radioNcmState.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            radioNcmMunicipal.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            radioNCMnational.Active = true;

            entryNcmHBox.PackStart(labelNcmCode, false, false, 3);
            entryNcmHBox.PackStart(entryNCM, true, true, 3);
            entryNcmHBox.PackStart(entryNCMdescription, true, true, 3);
            radioToggleHBox.PackStart(radioNCMnational, true, true, 3);
            radioToggleHBox.PackStart(radioNCMimported, true, true, 3);
            radioToggleHBox.PackStart(radioNcmState, true, true, 3);
            radioToggleHBox.PackStart(radioNcmMunicipal, true, true, 3);
            radioToggleHBox.PackStart(buttonNCMtable, true, true, 3);
            entryNcmVBox.PackStart(entryNcmHBox, true, true, 3);
            entryNcmVBox.PackStart(radioToggleHBox, true, true, 3);
            // The CEST row is added here but stays hidden until RefreshCestFields finds CEST
            // entries for the typed NCM.
            entryNcmVBox.PackStart(GetCestHBox(), true, true, 3);

            Button buttonApply = new Button(Language.Translate(20112));
            applyIcmsHBox.PackStart(entryNcmVBox, true, true, 0);
            applyIcmsHBox.PackStart(buttonApply, false, false, 0);

            NotebookXD notebook = new NotebookXD();
            notebook.AddNewTab("Alterar o NCM nas famílias", null, applyIcmsHBox);
            notebook.WidthRequest = ViewUtils.scale(DefaultNotebookWidth);
            notebook.HeightRequest = ViewUtils.scaleHeight(DefaultNotebookHeight + 45);
            mainVBox2.PackStart(notebook, false, false, 6);

            // Keeps the description and the CEST combo in step with the typed NCM. Text longer
            // than 8 characters is rejected and cleared. Clearing fires this handler again with
            // empty text, which blanks the description and refreshes the CEST row. An 8-digit code
            // such as 22021000 fits in an int, so TryParse succeeds and the code is looked up in
            // GlobalVars.GlobalListNcmBE.
            entryNCM.Changed += (sender, e) =>
                {
                    if (!String.IsNullOrEmpty(entryNCM.Text))
                    {
                        //O NCM terá no máximo 8 dígitos
                        if (entryNCM.Text.Length > 8)
                        {
                            MessageDG.ShowInfo(this, "NCM inválido", "O código NCM deve possuir no máximo 8 digitos");
                            entryNCM.Text = "";
                            return;
                        }
                        // When the text is not numeric, TryParse fails and the description keeps
                        // its previous value, but the CEST row is still refreshed below and hides,
                        // because the code parses as 0.
                        int codevalue = 0;
                        //Verifica se o campo contém apenas números
                        if (int.TryParse(entryNCM.Text, out codevalue))
                        {
                            NcmBE selectedNcmBE = GlobalVars.GlobalListNcmBE.Find(l => l.Code == codevalue);
                            if (selectedNcmBE != null)
                            {
                                entryNCMdescription.Text = selectedNcmBE.Description;
                            }
                            else
                            {
                                entryNCMdescription.Text = "";
                            }
                        }
                    }
                    else
                    {
                        entryNCMdescription.Text = "";
                    }
                    RefreshCestFields();
                };

            // Applies the NCM settings to all ticked groups. Empty text stores code 0, and
            // non-numeric text aborts with an error before any item is touched.
            buttonApply.Clicked += (a, b) =>
                {
                    if (MessageDG.ShowQuestionYesNo(this, "Imposto NCM",
                        "Deseja aplicar esta modificação a todas famílias selecionadas?") == MessageDG.MessageResponse.Yes)
                    {
                        try
                        {
                            int ncmRegion = 0;
                            int ncmCode = 0;
                            if (!String.IsNullOrEmpty(entryNCM.Text) && !int.TryParse(entryNCM.Text, out ncmCode))
                            {
                                MessageDG.ShowError(this.parentWindow, "Erro",
                                    "O código do NCM não pode conter letras ou caracteres especiais!");
                                return;
                            }
                            // Region codes follow the radio order: Nacional 0, Importado 1,
                            // Estatal 2, Municipal 3.
                            if (radioNCMnational.Active)
                            {
                                ncmRegion = 0;
                            }
                            else if (radioNCMimported.Active)
                            {
                                ncmRegion = 1;
                            }
                            else if (radioNcmState.Active)
                            {
                                ncmRegion = 2;
                            }
                            else if (radioNcmMunicipal.Active)
                            {
                                ncmRegion = 3;
                            }
                            foreach (int groupId in selectedIdsList)
                            {
                                List<ItemBE> itemList = GlobalVars.GlobalListItemBE.Where(item => item.GroupId == groupId)
                                    .ToList();
                                itemList.ForEach(item =>
                                {
                                    // Uses the stored tax record when one exists and otherwise
                                    // derives one from the item, so the fields set below always
                                    // have an object to land on.
                                    var itemTaxesBrazil = _itemTaxesBrazilProvider.Get(item.KeyId);
                                    item.TaxesBrazil = itemTaxesBrazil ?? ItemTaxesBrazil.FromItem(item);

                                    // The same values are written to the item and to its
                                    // TaxesBrazil record, because SaveFiscalInfo persists both.
                                    item.NcmCode = ncmCode;
                                    item.NcmRegion = ncmRegion;
                                    item.CestCode = GetCestCodeFromCombo();

                                    item.TaxesBrazil.NcmCode = ncmCode;
                                    item.TaxesBrazil.NcmRegion = ncmRegion;
                                    item.TaxesBrazil.CestCode = GetCestCodeFromCombo();

                                    // Each item is saved on its own. If one throws, the catch
                                    // below reports the error and the remaining items are skipped,
                                    // while earlier items have already gone through
                                    // SaveFiscalInfo.
                                    SaveFiscalInfo(item);
                                });
                            }
                            MessageDG.ShowSuccess(this.parentWindow, "Sucesso",
                                "Famílias atualizadas com sucesso");
                        }
                        catch (Exception exc)
                        {
                            MessageDG.ShowError(this.parentWindow, "Erro",
                                "Erro ao atualizar famílias");
                            Log.Write(exc.Message);
                        }
                    }
                };

            // Opens a searchable list of all NCM codes. A chosen code is written into entryNCM,
            // which fires the Changed handler and so also refreshes the CEST row.
            buttonNCMtable.Clicked += (a, b) =>
                {
                    // The NCM list must already be loaded into GlobalVars; when it is null or
                    // empty, a message is shown and no search window opens.
                    if (GlobalVars.GlobalListNcmBE == null || GlobalVars.GlobalListNcmBE.Count <= 0)
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não foi possível ler a informação relativa a NCM.\nVerifique se tem o ficheiro NCM.csv na pasta BIN da aplicação e se o ficheiro\ntem um formato válido.\nPara mais informações, contate o seu agente distribuidor.");
                        return;
                    }
                    var quickSearchUi = new QuickListSearchUI<NcmBE>(this, GlobalVars.GlobalListNcmBE, QuickSearchTypes.NcmBR, 800, 600);
                    var selectedNcmBR = quickSearchUi.GetSelectedItem();
                    if (selectedNcmBR != null)
                    {
                        entryNCM.Text = selectedNcmBR.Code.ToString();
                        entryNCMdescription.Text = selectedNcmBR.Description.ToString();
                    }
                };
        }

        /// <summary>
        /// Creates the CEST row, hidden by default. The trailing empty Fixed takes up spare width
        /// so the combo does not stretch to the window edge.
        /// </summary>
        private HBox GetCestHBox()
        {
            Label labelCestCode = new Label("Código CEST:");
            labelCestCode.Xalign = 0;
            labelCestCode.WidthRequest = DefaultEntryRateWidth;

            //CEST Code
            comboCest = ComboBox.NewText();
            comboCest.WidthRequest = 400;
            
            hboxCest = new HBox();
            hboxCest.PackStart(labelCestCode, false, false, 3);
            hboxCest.PackStart(comboCest, true, true, 3);
            hboxCest.PackStart(new Fixed(), true, true, 3);
            hboxCest.Visible = false;

            return hboxCest;
        }

        /// <summary>
        /// Rebuilds the CEST combo for the NCM currently typed. The cell layout and model are
        /// recreated each time, row 0 is "-- Não Selecionado --" and each CEST follows as "code -
        /// description". For example, an NCM with two CEST entries gives three rows with row 0
        /// active. The row is hidden when there are no entries.
        /// </summary>
        private void RefreshCestFields()
        {
            if (_currentCestList == null) _currentCestList = new List<CestBE>();
            else _currentCestList.Clear();

            int ncm = 0;
            // Unparsable or empty text leaves ncm at 0, which skips the lookup and hides the row.
            Int32.TryParse(entryNCM.Text, out ncm);

            // Clear removes the combo's cell renderers, so a new text renderer bound to column 0
            // is packed on every refresh; without it the rows would not be drawn.
            comboCest.Clear();

            // Create the Column
            CellRendererText celltext = new CellRendererText();
            comboCest.PackStart(celltext, false);
            comboCest.AddAttribute(celltext, "text", 0);

            // Create and fill the model for the combobox
            ListStore store = new ListStore(typeof(string));
            comboCest.Model = store;

            if (ncm > 0)
            {
                // Replaces the list with the manager's result; the Clear above only emptied the
                // previous instance.
                _currentCestList = CestManager.GetCestListFromNcmCode(ncm);
                if (_currentCestList.Count > 0)
                {
                    comboCest.AppendText("-- Não Selecionado --");

                    for (int i = 0; i < _currentCestList.Count; i++)
                    {
                        comboCest.AppendText(String.Format("{0} - {1}", _currentCestList[i].Code, _currentCestList[i].Description));
                    }
                    comboCest.Active = 0;
                }

            }

            hboxCest.Visible = _currentCestList.Count > 0;
        }

        /// <summary>
        /// Maps the combo row back to a CEST code: row 0 ("not selected") and -1 (nothing active)
        /// give 0, and row k gives the code of element k-1. For example, Active 2 returns
        /// _currentCestList[1].Code.
        /// </summary>
        private int GetCestCodeFromCombo()
        {
            if (_currentCestList != null && _currentCestList.Count >= comboCest.Active && comboCest.Active > 0)
                return _currentCestList[comboCest.Active - 1].Code;
         
            return 0;
        }

        /// <summary>
        /// Create action fields for ICMS
        /// </summary>
        private void CreateIcmsAction()
        {
            HBox applyIcmsHBox = new HBox();
            HBox icmsHBox = new HBox();
            VBox icmsVBox = new VBox();
            Label cstLabel = new Label("CST/CSOSN:");
            Label icmsLabel = new Label("Alíquota:");
            Entry icmsEntry = new Entry();
            // Zero-type entries are offered together with ICMS ones in the same combo.
            icmsList = _fiscalTaxesBrazilList.FindAll(f => f != null && (f.Type == FiscalTaxType.ICMS || f.Type == FiscalTaxType.Zero));
            // The placeholder is inserted before building the text array, so combo row 0 shows "--
            // Selecione --" and row k matches icmsList[k].
            var firstOption = new FiscalTaxesBrazilBE { Code = -1, FullDescription = "-- Selecione --" };
            icmsList.Insert(0, firstOption);
            string[] icmsArray = icmsList.Select(o => o.FullDescription).ToArray();
            ComboBox combo = new ComboBox(icmsArray);
            cstLabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            cstLabel.Xalign = 0;
            icmsLabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            icmsEntry.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            icmsEntry.HeightRequest = ViewUtils.scaleHeight(DefaultEntryHeight);

            Button buttonApply = new Button(Language.Translate(20112));
            icmsHBox.PackStart(cstLabel, false, false, 3);
            icmsHBox.PackStart(combo, true, true, 3);
            icmsHBox.PackStart(icmsLabel, false, false, 3);
            icmsHBox.PackStart(icmsEntry, false, false, 3);
            icmsVBox.PackStart(icmsHBox, true, true, 3);
            applyIcmsHBox.PackStart(icmsVBox, true, true, 3);
            applyIcmsHBox.PackStart(buttonApply, false, false, 3);

            NotebookXD notebook = new NotebookXD();
            notebook.AddNewTab("Alterar o ICMS nas famílias", null, applyIcmsHBox);
            notebook.WidthRequest = ViewUtils.scale(DefaultNotebookWidth);
            notebook.HeightRequest = ViewUtils.scaleHeight(DefaultNotebookHeight);
            mainVBox2.PackStart(notebook, false, false, 6);

            // Confirms first, then reads the combo and rate. An empty rate stores 0, and a rate
            // that decimal.TryParse rejects under the current culture aborts before any item is
            // changed.
            buttonApply.Clicked += (sender, e) =>
                {
                    if (MessageDG.ShowQuestionYesNo(this, "Imposto ICMS",
                        "Deseja aplicar esta modificação a todas famílias selecionadas?") == MessageDG.MessageResponse.Yes)
                    {
                        try
                        {
                            // Stores the selected entry's Id, not its Code; -1 is used only when
                            // no row is active.
                            var icmsCode = combo.Active > -1 ? icmsList[combo.Active].Id : -1;
                            decimal icmsTax = new decimal();
                            if (!String.IsNullOrEmpty(icmsEntry.Text) && !decimal.TryParse(icmsEntry.Text, out icmsTax))
                            {
                                MessageDG.ShowError(this.parentWindow, "Erro",
                                    "A alíquota do ICMS não pode conter letras ou caracteres especiais!");
                                return;
                            }

                            foreach (int groupId in selectedIdsList)
                            {
                                List<ItemBE> itemList = GlobalVars.GlobalListItemBE.Where(item => item.GroupId == groupId)
                                    .ToList();
                                itemList.ForEach(item =>
                                {
                                    var itemTaxesBrazil = _itemTaxesBrazilProvider.Get(item.KeyId);
                                    item.TaxesBrazil = itemTaxesBrazil ?? ItemTaxesBrazil.FromItem(item);

                                    // Code and rate are written to both the item and its
                                    // TaxesBrazil record, then both are saved.
                                    item.IcmsCode = icmsCode;
                                    item.IcmsTax = icmsTax;
                                    item.TaxesBrazil.IcmsCode = icmsCode;
                                    item.TaxesBrazil.IcmsTax = icmsTax;

                                    SaveFiscalInfo(item);
                                });
                            }
                            MessageDG.ShowSuccess(this.parentWindow, "Sucesso",
                                "Famílias atualizadas com sucesso");
                        }
                        catch (Exception exc)
                        {
                            MessageDG.ShowError(this.parentWindow, "Erro",
                                "Erro ao atualizar famílias");
                            Log.Write(exc.Message);
                        }
                    }
                };
        }

        /// <summary>
        /// Create action fields for PIS
        /// </summary>
        private void CreatePisAction()
        {
            Box applyPisBox = new HBox();
            HBox pisEHBox = new HBox();
            HBox pisSHBox = new HBox();
            VBox pisVBox = new VBox();
            Label cstELabel = new Label("CST Entrada:");
            Label pisELabel = new Label("Alíquota:");
            Label cstSLabel = new Label("CST Saída:");
            Label pisSLabel = new Label("Alíquota:");
            Entry pisEntry = new Entry();
            Entry pisOutEntry = new Entry();
            FiscalTaxesBrazilProvider protaxbra = new FiscalTaxesBrazilProvider();

            // The input list keeps PIS entries whose direction is anything but Output; the output
            // list below keeps anything but Input. Entries marked for both directions therefore
            // appear in each.
            pisEList = _fiscalTaxesBrazilList.FindAll(f => f != null && f.Type == FiscalTaxType.PIS && f.InOrOut != FiscalOperationType.Output);
            var firstOption = new FiscalTaxesBrazilBE { Code = -1, FullDescription = "-- Selecione --" };
            pisEList.Insert(0, firstOption);
            string[] pisEArray = pisEList.Select(o => o.FullDescription).ToArray();
            ComboBox combo1 = new ComboBox(pisEArray);

            pisSList = pisEList = _fiscalTaxesBrazilList.FindAll(
                f => f != null && f.Type == FiscalTaxType.PIS && f.InOrOut != FiscalOperationType.Input);
            var firstOption2 = new FiscalTaxesBrazilBE { Code = -1, FullDescription = "-- Selecione --" };
            // Row 0 is the placeholder, so combo2's Active index maps directly into pisSList.
            pisSList.Insert(0, firstOption2);
            string[] pisSArray = pisSList.Select(o => o.FullDescription).ToArray();
            ComboBox combo2 = new ComboBox(pisSArray);

            cstELabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            cstELabel.Xalign = 0;
            pisELabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            cstSLabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            cstSLabel.Xalign = 0;
            pisSLabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            combo1.WidthRequest = ViewUtils.scale(DefaultComboBoxWidth);
            combo2.WidthRequest = ViewUtils.scale(DefaultComboBoxWidth);
            pisEntry.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            pisOutEntry.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            pisOutEntry.HeightRequest = ViewUtils.scaleHeight(DefaultEntryHeight);

            Button buttonApply = new Button(Language.Translate(20112));
            pisEHBox.PackStart(cstELabel, false, false, 3);
            pisEHBox.PackStart(combo1, true, true, 3);
            pisEHBox.PackStart(pisELabel, false, false, 3);
            pisEHBox.PackStart(pisEntry, false, false, 3);
            pisSHBox.PackStart(cstSLabel, false, false, 3);
            pisSHBox.PackStart(combo2, true, true, 3);
            pisSHBox.PackStart(pisSLabel, false, false, 3);
            pisSHBox.PackStart(pisOutEntry, false, false, 3);
            pisVBox.PackStart(pisSHBox, true, true, 3);
            applyPisBox.PackStart(pisVBox, true, true, 3);
            applyPisBox.PackStart(buttonApply, false, false, 3);

            NotebookXD notebook = new NotebookXD();
            notebook.AddNewTab("Alterar o PIS nas famílias", null, applyPisBox);
            notebook.WidthRequest = ViewUtils.scale(DefaultNotebookWidth);
            notebook.HeightRequest = ViewUtils.scaleHeight(DefaultNotebookHeight);
            mainVBox2.PackStart(notebook, false, false, 6);

            buttonApply.Clicked += (sender, e) =>
                {
                    if (MessageDG.ShowQuestionYesNo(this, "Imposto PIS",
                        "Deseja aplicar esta modificação a todas famílias selecionadas?") == MessageDG.MessageResponse.Yes)
                    {
                        try
                        {
                            // Like the ICMS tab, stores the Id of the chosen entry, or -1 when no
                            // row is active.
                            var pisOutCode = combo2.Active > -1 ? pisSList[combo2.Active].Id : -1;
                            decimal pisOutTax = new decimal();
                            // An empty rate keeps pisOutTax at 0; non-numeric text aborts the
                            // whole apply with an error.
                            if (!String.IsNullOrEmpty(pisOutEntry.Text) &&
                                !decimal.TryParse(pisOutEntry.Text, out pisOutTax))
                            {
                                MessageDG.ShowError(this.parentWindow, "Erro",
                                    "A alíquota do PIS não pode conter letras ou caracteres especiais!");
                                return;
                            }

                            foreach (int groupId in selectedIdsList)
                            {
                                List<ItemBE> itemList = GlobalVars.GlobalListItemBE.Where(item => item.GroupId == groupId)
                                    .ToList();
                                itemList.ForEach(item =>
                                {
                                    var itemTaxesBrazil = _itemTaxesBrazilProvider.Get(item.KeyId);
                                    item.TaxesBrazil = itemTaxesBrazil ?? ItemTaxesBrazil.FromItem(item);

                                    item.PisOutCode = pisOutCode;
                                    item.PisOutTax = pisOutTax;
                                    item.TaxesBrazil.PisOutCode = pisOutCode;
                                    item.TaxesBrazil.PisOutTax = pisOutTax;

                                    SaveFiscalInfo(item);
                                });
                            }
                            MessageDG.ShowSuccess(this.parentWindow, "Sucesso",
                                "Famílias atualizadas com sucesso");
                        }
                        catch (Exception exc)
                        {
                            MessageDG.ShowError(this.parentWindow, "Erro",
                                "Erro ao atualizar famílias");
                            Log.Write(exc.Message);
                        }
                    }
                };
        }

        /// <summary>
        /// Create action fields for COFINS
        /// </summary>
        private void CreateCofinsAction()
        {
            Box applyCofinsBox = new HBox();
            HBox cofinsEHBox = new HBox();
            HBox cofinsSHBox = new HBox();
            VBox cofinsVBox = new VBox();
            Label cstELabel = new Label("CST Entrada:");
            Label cofinsELabel = new Label("Alíquota:");
            Label cstSLabel = new Label("CST Saída:");
            Label cofinsSLabel = new Label("Alíquota:");
            Entry cofinsEntry = new Entry();
            Entry cofinsOutEntry = new Entry();
            var _fiscalTaxesBrazilProvider = new FiscalTaxesBrazilProvider();

            // Input list keeps COFINS entries not marked Output; the output list below keeps those
            // not marked Input.
            cofinsEList = pisEList = _fiscalTaxesBrazilList.FindAll(
                f => f != null && f.Type == FiscalTaxType.COFINS && f.InOrOut != FiscalOperationType.Output);
            var firstOption = new FiscalTaxesBrazilBE { Code = -1, FullDescription = "-- Selecione --" };
            cofinsEList.Insert(0, firstOption);
            string[] cofinsEArray = cofinsEList.Select(o => o.FullDescription).ToArray();
            ComboBox combo1 = new ComboBox(cofinsEArray);

            cofinsSList = pisEList = _fiscalTaxesBrazilList.FindAll(
                f => f != null && f.Type == FiscalTaxType.COFINS && f.InOrOut != FiscalOperationType.Input);
            var firstOption2 = new FiscalTaxesBrazilBE { Code = -1, FullDescription = "-- Selecione --" };
            cofinsSList.Insert(0, firstOption2);
            string[] cofinsSArray = cofinsSList.Select(o => o.FullDescription).ToArray();
            ComboBox combo2 = new ComboBox(cofinsSArray);

            cstELabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            cstELabel.Xalign = 0;
            cofinsELabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            cstSLabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            cstSLabel.Xalign = 0;
            cofinsSLabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            combo1.WidthRequest = ViewUtils.scale(DefaultComboBoxWidth);
            combo2.WidthRequest = ViewUtils.scale(DefaultComboBoxWidth);
            cofinsEntry.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            cofinsOutEntry.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);
            cofinsOutEntry.HeightRequest = ViewUtils.scaleHeight(DefaultEntryHeight);

            Button buttonApply = new Button(Language.Translate(20112));
            cofinsEHBox.PackStart(cstELabel, false, false, 3);
            cofinsEHBox.PackStart(combo1, true, true, 3);
            cofinsEHBox.PackStart(cofinsELabel, false, false, 3);
            cofinsEHBox.PackStart(cofinsEntry, false, false, 3);
            cofinsSHBox.PackStart(cstSLabel, false, false, 3);
            cofinsSHBox.PackStart(combo2, true, true, 3);
            cofinsSHBox.PackStart(cofinsSLabel, false, false, 3);
            cofinsSHBox.PackStart(cofinsOutEntry, false, false, 3);
            cofinsVBox.PackStart(cofinsSHBox, true, true, 3);
            applyCofinsBox.PackStart(cofinsVBox, true, true, 3);
            applyCofinsBox.PackStart(buttonApply, false, false, 3);

            NotebookXD notebook = new NotebookXD();
            notebook.AddNewTab("Alterar o COFINS nas famílias", null, applyCofinsBox);
            notebook.WidthRequest = ViewUtils.scale(DefaultNotebookWidth);
            notebook.HeightRequest = ViewUtils.scaleHeight(DefaultNotebookHeight);
            mainVBox2.PackStart(notebook, false, false, 6);

            buttonApply.Clicked += (sender, e) =>
                {
                    if (MessageDG.ShowQuestionYesNo(this, "Imposto COFINS",
                        "Deseja aplicar esta modificação a todas famílias selecionadas?") == MessageDG.MessageResponse.Yes)
                    {
                        try
                        {
                            // Id of the chosen output entry, or -1 when no row is active; row 0 is
                            // the placeholder.
                            var cofinsOutCode = combo2.Active > -1 ? cofinsSList[combo2.Active].Id : -1;
                            decimal cofinsOutTax = new decimal();
                            if (!String.IsNullOrEmpty(cofinsOutEntry.Text) &&
                                !decimal.TryParse(cofinsOutEntry.Text, out cofinsOutTax))
                            {
                                MessageDG.ShowError(this.parentWindow, "Erro",
                                    "A alíquota do COFINS não pode conter letras ou caracteres especiais!");
                                return;
                            }
                            // Same per-item flow as the other tabs: load or derive the tax record,
                            // set both copies, then save.
                            foreach (int groupId in selectedIdsList)
                            {
                                List<ItemBE> itemList = GlobalVars.GlobalListItemBE.Where(item => item.GroupId == groupId)
                                    .ToList();
                                itemList.ForEach(item =>
                                {
                                    var itemTaxesBrazil = _itemTaxesBrazilProvider.Get(item.KeyId);
                                    item.TaxesBrazil = itemTaxesBrazil ?? ItemTaxesBrazil.FromItem(item);

                                    item.CofinsOutCode = cofinsOutCode;
                                    item.CofinsOutTax = cofinsOutTax;
                                    item.TaxesBrazil.CofinsOutCode = cofinsOutCode;
                                    item.TaxesBrazil.CofinsOutTax = cofinsOutTax;

                                    SaveFiscalInfo(item);
                                });
                            }
                            MessageDG.ShowSuccess(this.parentWindow, "Sucesso",
                               "Famílias atualizadas com sucesso");
                        }
                        catch (Exception exc)
                        {
                            MessageDG.ShowError(this.parentWindow, "Erro",
                                "Erro ao atualizar famílias");
                            Log.Write(exc.Message);
                        }
                    }
                };
        }

        /// <summary>
        /// Create action fields for IPI
        /// </summary>
        private void CreateIpiAction()
        {
            HBox applyIpiBox = new HBox();
            Label cstELabel = new Label("CST/CSOSN:");
            Label ipiELabel = new Label("Alíquota:");
            Entry ipiEntry = new Entry();
            List<FiscalTaxesBrazilBE> ipiEList = pisEList = _fiscalTaxesBrazilList.FindAll(
                f => f != null && f.Type == FiscalTaxType.IPI);
            var firstOption = new FiscalTaxesBrazilBE { Code = -1, FullDescription = "-- Selecione --" };
            ipiEList.Insert(0, firstOption);
            string[] ipiEArray = ipiEList.Select(o => o.FullDescription).ToArray();
            ComboBox combo1 = new ComboBox(ipiEArray);

            cstELabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            cstELabel.Xalign = 0;
            ipiELabel.WidthRequest = ViewUtils.scale(DefaultLabelWidth);
            combo1.WidthRequest = ViewUtils.scale(DefaultComboBoxWidth);
            ipiEntry.WidthRequest = ViewUtils.scale(DefaultEntryRateWidth);

            Button buttonApply = new Button(Language.Translate(20112));
            applyIpiBox.PackStart(cstELabel, false, false, 3);
            applyIpiBox.PackStart(combo1, true, true, 3);
            applyIpiBox.PackStart(ipiELabel, false, false, 3);
            applyIpiBox.PackStart(ipiEntry, false, false, 3);
            applyIpiBox.PackStart(buttonApply, false, false, 3);

            NotebookXD notebook = new NotebookXD();
            notebook.AddNewTab("Alterar o IPI nas famílias", null, applyIpiBox);
            notebook.WidthRequest = ViewUtils.scale(DefaultNotebookWidth);
            notebook.HeightRequest = ViewUtils.scaleHeight(DefaultLabelWidth);
            mainVBox2.PackStart(notebook, false, false, 6);

            buttonApply.Clicked += (sender, e) =>
            {
                // Here the stored code is the combo row index itself, with 0 for the placeholder.
                // An empty rate becomes -1, and a non-empty rate is converted by
                // StringUtils.StringToDecimal. Both values are read before the confirmation
                // dialog.
                int ipiCode = combo1.Active;
                decimal ipiTax;
                if (String.IsNullOrEmpty(ipiEntry.Text))
                    ipiTax = decimal.MinusOne;
                else
                    ipiTax = StringUtils.StringToDecimal(ipiEntry.Text);

                if (MessageDG.ShowQuestionYesNo(this, "Imposto IPI",
                    "Deseja aplicar esta modificação a todas famílias selecionadas?") == MessageDG.MessageResponse.Yes)
                {
                    try
                    {
                        foreach (int groupId in selectedIdsList)
                        {
                            // Updates every item of the group and, through the subquery on KeyId,
                            // every matching row of itemstaxesbrasil.
                            Db.CurrentDatabase.ExecuteCommand("UPDATE items SET IpiCode = " + ipiCode.ToString() +
                                ", IpiTax = " + ipiTax.ToString() + " WHERE GroupId = " + groupId.ToString() + ";");
                            Db.CurrentDatabase.ExecuteCommand("UPDATE itemstaxesbrasil SET IpiCode = " + ipiCode.ToString() +
                                ", IpiTax = " + ipiTax.ToString() + " WHERE ItemKeyId IN (SELECT KeyId FROM items WHERE GroupId = " + groupId.ToString() + ");");

                            GlobalVars.GlobalListItemBE.Where(item => item.GroupId == groupId).ToList().ForEach(item =>
                            {
                                item.IpiCode = ipiCode;
                                item.IpiTax = ipiTax;
                                // The tax record is rebuilt from the updated item rather than
                                // reloaded, and the item is written back into
                                // GlobalDictionaryItems under its KeyId.
                                item.TaxesBrazil = ItemTaxesBrazil.FromItem(item);
                                GlobalVars.GlobalDictionaryItems[item.KeyId] = item;
                            });
                        }
                        MessageDG.ShowSuccess(this.parentWindow, "Sucesso",
                            "Famílias atualizadas com sucesso");
                    }
                    catch (Exception exc)
                    {
                        MessageDG.ShowError(this.parentWindow, "Erro",
                            "Erro ao atualizar famílias");
                        Log.Write(exc.Message);
                    }
                }
            };
        }

        /// <summary>
        /// Builds the CFOP tab: a code entry whose description fills in as the user types, a search
        /// button over all CFOP codes and an apply button that writes the code to every item of the
        /// ticked groups.
        /// </summary>
        private void CreateCFOPAction()
        {
            var applyCFOPBox = new HBox();
            var CFOPBox = new VBox();
            var CFOPBoxH = new HBox();
            var labelCFOP = new Label("CFOP:") { WidthRequest = ViewUtils.scale(DefaultLabelWidth) };
            labelCFOP.Xalign = 0;
            _entryCfopCode = new Entry { WidthRequest = ViewUtils.scale(70), HeightRequest = ViewUtils.scaleHeight(DefaultEntryHeight) };
            _entryCfopCode.Changed += EntryCfopCode_Changed;
            _entryCfopDescription = new Entry { Sensitive = false, HeightRequest = ViewUtils.scaleHeight(DefaultEntryHeight) };
            var buttonSearch = new XDctrButtonWT(ButtonType.StockMovementSearch);
            buttonSearch.ButtonClicked += ButtonSearch_ButtonClicked;
            var buttonApply = new Button(Language.Translate(20112));

            CFOPBoxH.PackStart(labelCFOP, false, false, 3);
            CFOPBoxH.PackStart(_entryCfopCode, false, false, 3);
            CFOPBoxH.PackStart(_entryCfopDescription, true, true, 3);
            CFOPBoxH.PackStart(buttonSearch, false, false, 3);
            CFOPBox.PackStart(CFOPBoxH, true, false, 3);
            applyCFOPBox.PackStart(CFOPBox, true, true, 3);
            applyCFOPBox.PackStart(buttonApply, false, false, 3);

            var notebook = new NotebookXD();

            notebook.AddNewTab(
                "Alterar o CFOP nas famílias", 
                null, 
                applyCFOPBox);

            notebook.WidthRequest = ViewUtils.scale(DefaultNotebookWidth);
            notebook.HeightRequest = ViewUtils.scaleHeight(DefaultNotebookHeight);

            mainVBox2.PackStart(notebook, false, false, 6);

            buttonApply.Clicked += (sender, e) =>
            {
                if (MessageDG.ShowQuestionYesNo(this, "Código CFOP", "Deseja aplicar esta modificação a todas famílias selecionadas?") == MessageDG.MessageResponse.Yes)
                {
                    try
                    {
                        // An empty entry stores CFOP 0; non-numeric text aborts with an error
                        // before any item is changed.
                        var cfop = 0;
                        if (!String.IsNullOrEmpty(_entryCfopCode.Text) && !Int32.TryParse(_entryCfopCode.Text, out cfop))
                        {
                            MessageDG.ShowError(parentWindow, "Erro", "O código do CFOP não pode conter letras ou caracteres especiais!");

                            return;
                        }

                        foreach (var groupId in selectedIdsList)
                        {
                            GlobalVars.GlobalListItemBE.Where(item => item.GroupId == groupId).ToList().ForEach(item =>
                            {
                                var itemTaxesBrazil = _itemTaxesBrazilProvider.Get(item.KeyId);
                                item.TaxesBrazil = itemTaxesBrazil ?? ItemTaxesBrazil.FromItem(item);
                                // Set on both the item and its TaxesBrazil record so that
                                // SaveFiscalInfo persists it in both places.
                                item.Cfop = cfop;
                                item.TaxesBrazil.Cfop = cfop;

                                SaveFiscalInfo(item);
                            });
                        }

                        MessageDG.ShowSuccess(parentWindow, "Sucesso", "Famílias atualizadas com sucesso");
                    }
                    catch (Exception exc)
                    {
                        MessageDG.ShowError(parentWindow, "Erro", "Erro ao atualizar famílias");
                        
                        Log.Write(exc.Message);
                    }
                }
            };
        }

        /// <summary>
        /// Builds the IBS/CBS tab: a CST combo whose choice drives the classification combo, plus
        /// state and municipal IBS rates and the federal CBS rate. Applying is handled by
        /// IbsCbsApplicationButton_Clicked.
        /// </summary>
        private void CreateIbsCbsAction()
        {
            var applyIbsCbsBox = new HBox();
            var labelsVBox = new VBox();
            var valuesVBox = new VBox();

            var labelCstCode = new Label("Cód. CST: ") { WidthRequest = ViewUtils.scale(DefaultLabelWidth)};
            labelCstCode.Xalign = 0;
            _cmbIbsCbsCstCode = CreateBrazilFiscalComboBox();
            // Filled before the Changed handler is attached, so populating the combo does not
            // trigger a classification refresh.
            PopulateIbsCbsCstCodeComboBox();
            _cmbIbsCbsCstCode.Changed += CmbIbsCbsCstCode_Changed;
            var cstCodeBox = new HBox();
            cstCodeBox.PackStart(labelCstCode, false, false, 3);
            cstCodeBox.PackStart(_cmbIbsCbsCstCode, true, true, 3);

            var labelClassificationCode = new Label("Cód. ClassTrib: ") { WidthRequest = ViewUtils.scale(DefaultLabelWidth) };
            labelClassificationCode.Xalign = 0;
            // Starts with only its placeholder; CmbIbsCbsCstCode_Changed fills it once a CST is
            // chosen.
            _cmbIbsCbsClassificationCode = CreateBrazilFiscalComboBox();
            var classificationCodeBox = new HBox();
            classificationCodeBox.PackStart(labelClassificationCode, false, false, 3);
            classificationCodeBox.PackStart(_cmbIbsCbsClassificationCode, true, true, 3);

            labelsVBox.PackStart(cstCodeBox, true, true, 3);
            labelsVBox.PackStart(classificationCodeBox, true, true, 3);

            var labelUfTaxRate = new Label("Alíq. UF. IBS (%):") { WidthRequest = ViewUtils.scale(DefaultLabelWidth)};
            labelUfTaxRate.Xalign = 0;
            _entryIbsUfTaxRate = new Entry { WidthRequest = ViewUtils.scale(DefaultEntryRateWidth) };
            var ufTaxRateBox = new HBox();
            ufTaxRateBox.PackStart(labelUfTaxRate, false, false, 3);
            ufTaxRateBox.PackStart(_entryIbsUfTaxRate, true, true, 3);

            var labelMunTaxRate = new Label("Alíq. Mun. IBS (%):") { WidthRequest = ViewUtils.scale(DefaultLabelWidth)};
            labelMunTaxRate.Xalign = 0;
            _entryIbsMunTaxRate = new Entry { WidthRequest = ViewUtils.scale(DefaultEntryRateWidth) };
            var munTaxRateBox = new HBox();
            munTaxRateBox.PackStart(labelMunTaxRate, false, false, 3);
            munTaxRateBox.PackStart(_entryIbsMunTaxRate, true, true, 3);

            var labelFedTaxRate = new Label("Alíq. Fed. CBS (%):") { WidthRequest = ViewUtils.scale(DefaultLabelWidth)};
            labelFedTaxRate.Xalign = 0;
            _entryCbsFedTaxRate = new Entry { WidthRequest = ViewUtils.scale(DefaultEntryRateWidth) };
            var fedTaxRateBox = new HBox();
            fedTaxRateBox.PackStart(labelFedTaxRate, false, false, 3);
            fedTaxRateBox.PackStart(_entryCbsFedTaxRate, true, true, 3);

            valuesVBox.PackStart(ufTaxRateBox, true, true, 3);
            valuesVBox.PackStart(munTaxRateBox, true, true, 3);
            valuesVBox.PackStart(fedTaxRateBox, true, true, 3);

            var buttonApply = new Button(Language.Translate(20112));
            buttonApply.Clicked += IbsCbsApplicationButton_Clicked;

            applyIbsCbsBox.PackStart(labelsVBox, true, true, 3);
            applyIbsCbsBox.PackStart(valuesVBox, false, false, 3);
            applyIbsCbsBox.PackStart(buttonApply, false, false, 3);

            var notebook = new NotebookXD()
            {
                WidthRequest = ViewUtils.scale(DefaultNotebookWidth),
                HeightRequest = ViewUtils.scaleHeight(DefaultNotebookHeight + 45)
            };
            notebook.AddNewTab("Alterar IBS/CBS nas famílias", null, applyIbsCbsBox);

            mainVBox2.PackStart(notebook, false, false, 6);
        }

        /// <summary>
        /// Resets the classification combo first, so it always starts at its placeholder after a
        /// CST change. Row 0 is the placeholder and stops there. Row k loads the classifications of
        /// _ibsCbsCstCodeList[k-1]. When that list is null, the combo holds only row 0, so the
        /// indexing is never reached.
        /// </summary>
        private void CmbIbsCbsCstCode_Changed(object sender, EventArgs e)
        {
            ResetIbsCbsClassificationCodeComboBox();

            if (_cmbIbsCbsCstCode.Active <= 0)
                return;

            var cstCode = _ibsCbsCstCodeList[_cmbIbsCbsCstCode.Active - 1].Code;
            PopulateIbsCbsClassificationCodeComboBox(cstCode);
        }

        /// <summary>
        /// Empties the combo's ListStore, puts the default text back as row 0 and selects it. The
        /// model must be a ListStore, as made by CreateBrazilFiscalComboBox. Clear also drops the
        /// cell renderers, so one is re-added when none remains.
        /// </summary>
        private void ResetBrazilFiscalComboBox(Gtk.ComboBox comboBox, string defaultText)
        {
            comboBox.Clear();

            var store = (Gtk.ListStore)comboBox.Model;
            store.Clear();
            store.AppendValues(defaultText);

            if (comboBox.Cells == null || comboBox.Cells.Length <= 0)
            {
                var renderer = new Gtk.CellRendererText();
                comboBox.PackStart(renderer, false);
                comboBox.AddAttribute(renderer, "text", 0); // Bind the renderer to the first column of the model
            }

            comboBox.Active = 0;
        }

        private void ResetIbsCbsClassificationCodeComboBox()
        {
            ResetBrazilFiscalComboBox(_cmbIbsCbsClassificationCode, "-- Selecione --");
        }

        /// <summary>
        /// A CST code with no entry in the classification dictionary leaves the combo with only its
        /// placeholder.
        /// </summary>
        private void PopulateIbsCbsClassificationCodeComboBox(int cstCode)
        {
            if (!IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary.TryGetValue(cstCode, out var classificationList))
                return;

            // The items' FullDescription values become the combo rows in dictionary order. The
            // apply handler relies on that order when it maps row k back to element k-1.
            var classificationOptions = classificationList.Select(item => item.FullDescription);

            PopulateBrazilFiscalComboBox(_cmbIbsCbsClassificationCode, classificationOptions);
        }

        private void PopulateIbsCbsCstCodeComboBox()
        {
            // With no fiscal list or no IbsCbs entries, the combo keeps only its placeholder and
            // _ibsCbsCstCodeList stays null.
            var cstCodeList = _fiscalTaxesBrazilList?.FindAll(f => f != null && f.Type == FiscalTaxType.IbsCbs);
            if (cstCodeList == null || !cstCodeList.Any())
                return;

            _ibsCbsCstCodeList = cstCodeList;

            var cstCodeOptions = _ibsCbsCstCodeList.Select(o => o.FullDescription);
            PopulateBrazilFiscalComboBox(_cmbIbsCbsCstCode, cstCodeOptions);
        }

        /// <summary>
        /// Appends after the rows already in the store, so the placeholder stays at row 0 and the
        /// items start at row 1.
        /// </summary>
        private void PopulateBrazilFiscalComboBox(Gtk.ComboBox comboBox, IEnumerable<string> items)
        {
            var store = (Gtk.ListStore)comboBox.Model;
            foreach (var item in items)
                store.AppendValues(item);
        }

        /// <summary>
        /// Creates a combo backed by a one-column string ListStore, holding only "-- Selecione --"
        /// as row 0, with a text renderer bound to that column and row 0 active.
        /// </summary>
        private Gtk.ComboBox CreateBrazilFiscalComboBox()
        {
            var comboBox = new Gtk.ComboBox
            {
                WidthRequest = ViewUtils.scale(DefaultComboBoxWidth)
            };

            var comboBoxStore = new Gtk.ListStore(typeof(string));
            comboBox.Model = comboBoxStore;
            comboBoxStore.AppendValues("-- Selecione --");

            if (comboBox.Cells == null || comboBox.Cells.Length <= 0)
            {
                var renderer = new Gtk.CellRendererText();
                comboBox.PackStart(renderer, false);
                comboBox.AddAttribute(renderer, "text", 0); // Bind the renderer to the first column of the model
            }

            comboBox.Active = 0;

            return comboBox;
        }

        /// <summary>
        /// Empty text counts as valid and yields 0. Text that decimal.TryParse accepts yields its
        /// value. Anything else shows errorMessage and returns false, so the caller can stop before
        /// changing any item.
        /// </summary>
        private bool TryParseTaxRate(string text, string errorMessage, out decimal taxRate)
        {
            taxRate = 0;

            if (string.IsNullOrEmpty(text))
                return true;

            if (decimal.TryParse(text, out taxRate))
                return true;

            MessageDG.ShowError(this.parentWindow, "Erro", errorMessage);

            return false;
        }

        /// <summary>
        /// Saves the item through the item provider, then inserts or updates its Brazilian tax
        /// record. Callers must set item.TaxesBrazil before calling.
        /// </summary>
        private void SaveFiscalInfo(ItemBE item)
        {
            DataOperationsManager.Save(_itemProvider, item);
            _itemTaxesBrazilProvider.InsertOrUpdateTaxesBrazil(item.TaxesBrazil);
        }

        /// <summary>
        /// Lets the user pick a CFOP from every code in CfopManager. Nothing is opened when the
        /// dictionary is empty.
        /// </summary>
        private void ButtonSearch_ButtonClicked(object sender, EventArgs args)
        {
            var cfopList = CfopManager.CfopDictionary.Values.ToList();
            if (cfopList == null || cfopList.Count <= 0)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não foi possível carregar os códigos de CFOP!");

                return;
            }

            var quickSearchUi = new QuickListSearchUI<CFOP>(this, cfopList, QuickSearchTypes.Cfop, 800, 600);
            var selectedCfop = quickSearchUi.GetSelectedItem();

            if (selectedCfop == null)
                return;

            // The code is padded to four digits, e.g. 102 becomes "0102". Setting the text fires
            // EntryCfopCode_Changed, which looks the description up again.
            _entryCfopCode.Text = selectedCfop.Code.ToString("D4");
            _entryCfopDescription.Text = selectedCfop.Description;
        }

        /// <summary>
        /// Keeps the read-only description in step with the typed CFOP. Blank, non-numeric or
        /// unknown codes clear it.
        /// </summary>
        private void EntryCfopCode_Changed(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_entryCfopCode.Text) || !int.TryParse(_entryCfopCode.Text, out var cfopCode))
            {
                _entryCfopDescription.Text = string.Empty;

                return;
            }

            var cfop = CfopManager.Get(cfopCode);
            if (cfop == null)
            {
                _entryCfopDescription.Text = string.Empty;

                return;
            }

            _entryCfopDescription.Text = cfop.Description;
        }


        /// <summary>
        /// Applies the IBS/CBS settings to every item of the ticked groups. Only the TaxesBrazil
        /// record changes here; the item's own fields are left as they are before both are saved.
        /// </summary>
        private void IbsCbsApplicationButton_Clicked(object sender, EventArgs e)
        {
            if (MessageDG.ShowQuestionYesNo(this, "Imposto IBS/CBS", "Deseja aplicar esta modificação a todas famílias selecionadas?") == MessageDG.MessageResponse.No)
            {
                return;
            }

            try
            {
                // Row k of the CST combo maps to element k-1. Row 0 gives index -1,
                // ElementAtOrDefault returns null, and the code falls back to -1. For example,
                // Active 2 takes _ibsCbsCstCodeList[1].Code.
                var cstCode = _ibsCbsCstCodeList?.ElementAtOrDefault(_cmbIbsCbsCstCode.Active - 1)?.Code ?? -1;
                var classificationCode = default(int);

                // The classification is looked up only for a real CST code. Its row also maps to
                // element k-1, and the placeholder row leaves 0.
                if (cstCode >= 0 && IbsCbsTaxClassificationManager.IbsCbsTaxClassificationDictionary.TryGetValue(cstCode, out var classification))
                    classificationCode = classification.ElementAtOrDefault(_cmbIbsCbsClassificationCode.Active - 1)?.ClassificationCode ?? 0;

                // The three rates are checked in turn; the first invalid one shows its own message
                // and returns before any item is modified.
                if (!TryParseTaxRate(_entryIbsUfTaxRate.Text, "A alíquota estadual do IBS é inválida", out var ibsUfTaxRate))
                    return;

                if (!TryParseTaxRate(_entryIbsMunTaxRate.Text, "A alíquota municipal do IBS é inválida", out var ibsMunTaxRate))
                    return;

                if (!TryParseTaxRate(_entryCbsFedTaxRate.Text, "A alíquota federal do CBS é inválida", out var cbsFedTaxRate))
                    return;

                foreach (var groupId in selectedIdsList)
                {
                    GlobalVars.GlobalListItemBE.Where(item => item.GroupId == groupId).ToList().ForEach(item =>
                    {
                        var itemTaxesBrazil = _itemTaxesBrazilProvider.Get(item.KeyId);
                        item.TaxesBrazil = itemTaxesBrazil ?? ItemTaxesBrazil.FromItem(item);

                        item.TaxesBrazil.IbsCbsCstCode = cstCode;
                        item.TaxesBrazil.IbsCbsClassificationCode = classificationCode;
                        item.TaxesBrazil.IbsStateRate = ibsUfTaxRate;
                        item.TaxesBrazil.IbsMunicipalityRate = ibsMunTaxRate;
                        item.TaxesBrazil.CbsFederalRate = cbsFedTaxRate;

                        SaveFiscalInfo(item);
                    });
                }
                MessageDG.ShowSuccess(this.parentWindow, "Sucesso", "Famílias atualizadas com sucesso");
            }
            catch (Exception exception)
            {
                // Unlike the other tabs, the error dialog here includes the full exception text,
                // and the whole exception is logged.
                MessageDG.ShowError(this.parentWindow, "Erro", string.Format("Erro ao atualizar famílias\n{0}", exception));
                Log.Write(exception);
            }
        }
    }
}
