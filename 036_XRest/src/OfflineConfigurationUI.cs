/*
 * Builds a modal GTK dialog that edits a terminal's offline-mode settings. These are the local
 * MySQL port, user and password (kept in IniFile), the terminal's default offline cashier account,
 * and which offline document series the terminal may use. The constructor loads terminals, series
 * and cashier accounts through providers, builds the widgets, then RaiseProperties copies the
 * chosen terminal into them; activating a grid row swaps that terminal and refills the form, and
 * only the terminal matching IniFile.Terminal gets editable frames. Save copies the checked series
 * into the terminal, runs Validate (credentials, cashier, series clashes, connection test), saves
 * the terminal and the ini, and can start offline database initialization on a background worker
 * with a progress bar. Series checkboxes are found again by the name "cbSeries" plus the series
 * Id, and two boolean flags stop the "all" checkbox and the single checkboxes from re-triggering
 * each other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using MySqlConnector;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.UI_Forms;
using XRest.ViewModel;

namespace XRest
{
    /// <summary>
    /// Holds its editing state in _currentTerminal plus the widget values; widget contents are read
    /// back only when saving or testing the connection.
    /// </summary>
    public class OfflineConfigurationUI : Dialog
    {
        private int _width = ViewUtils.scale(750);
        private int _height = ViewUtils.scaleHeight(700);
        /// <summary>
        /// Terminal shown in the form; first set from IniFile.Terminal, then replaced by grid row
        /// activation, spin changes and the re-selection after a save. When null, RaiseProperties
        /// does nothing and Validate returns false.
        /// </summary>
        private TerminalBE _currentTerminal;
        private TerminalProvider _terminalProvider;
        private DocumentSeriesProvider _seriesProvider;
        private BusinessAccountProvider _businessAccountProvider;
        /// <summary>
        /// Only series flagged Offline and not Inactive; the order of this list is the order of the
        /// checkboxes and of every loop that reads them back.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> _listDocSeries;
        private List<TerminalBE> _listTerminals;
        /// <summary>
        /// Index i of this list is entry i of the cashier combo, so the list and the combo contents
        /// must always be rebuilt together.
        /// </summary>
        private List<BusinessAccount> _availableOfflineCashiers;
        private bool _isRaisingProperties;
        private Entry _txtPassword;
        private EntryXD _txtPort;
        private Entry _txtUser;
        private Entry _txtServer;
        private Entry _txtTerminaldescription;
        private SpinButton _spTerminalId;
        private XDctrListView<TerminalBE> _terminalGrid;
        private Frame _offlineServerFrame;
        private Frame _offlineSerieFrame;
        private Frame _defaultOfflineCashierFrame;
        private XDctrButtonWT _btSave;
        private ComboBoxXD _defaultOfflineCashierComboBoxXD;
        private BusinessAccount _currentOfflineDefaultCashierAccount;
        /// <summary>
        /// Set while cbAllSeries_Activated pushes its state onto every checkbox, so
        /// CbSeries_Toggled skips its own recount.
        /// </summary>
        private bool _allSeriesToggle;
        /// <summary>
        /// Set while CbSeries_Toggled changes the "all" checkbox, so cbAllSeries_Activated does not
        /// copy that change back onto every series.
        /// </summary>
        private bool _seriesToggle;
        private Window _parentWindow;

        public OfflineConfigurationUI(Window parent)
        {
            Decorated = false;
            WindowPosition = WindowPosition.CenterOnParent;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            _parentWindow = parent;
            // LoadVars must run before MyBuild because the spin range, combo entries and series
            // checkboxes are built from the loaded lists; RaiseProperties runs last because it
            // writes into the widgets.
            LoadVars();
            MyBuild();
            RaiseProperties();
            DeleteEvent += new DeleteEventHandler(OnDeleteEvent);
        }

        private void LoadVars()
        {
            // All three providers share one clone of the current database object rather than
            // Db.CurrentDatabase itself.
            var db = Db.CurrentDatabase.Clone();
            _businessAccountProvider = new BusinessAccountProvider(db);
            _terminalProvider = new TerminalProvider(db);
            _seriesProvider = new DocumentSeriesProvider(db);
            _listTerminals = _terminalProvider.GetAll();
            _listDocSeries = _seriesProvider.GetAll().Where(x => x.Offline && !x.Inactive).ToList();
            if (_listDocSeries == null) _listDocSeries = new List<XConfigDocumentsSeriesBE>();
            if (_listTerminals == null) _listTerminals = new List<TerminalBE>();
            // SingleOrDefault yields null when no terminal has the ini Id and throws if more than
            // one does.
            if (_listTerminals != null) _currentTerminal = _listTerminals.SingleOrDefault(x => x.Id == IniFile.Terminal);
            _availableOfflineCashiers = _businessAccountProvider.GetAvailableOfflineCashiers();
            // The account already assigned to this terminal is loaded on its own and appended so
            // the combo can show it as selected; if GetAvailableOfflineCashiers also returned it,
            // it appears twice and FindIndex in RaiseProperties picks the first copy.
            if (_currentTerminal?.OfflineDefaultAccountId != null)
            {
                _currentOfflineDefaultCashierAccount = _businessAccountProvider.Get(_currentTerminal.OfflineDefaultAccountId.Value);
                if(_currentOfflineDefaultCashierAccount != null)
                {
                    _availableOfflineCashiers.Add(_currentOfflineDefaultCashierAccount);
                }
            }
        }

        private void MyBuild()
        {
            int widthCommon = ViewUtils.scale(130);
            int entryWidth = widthCommon;
            int vObjetosAltura = ViewUtils.scaleHeight(25);
            int labelWidth = ViewUtils.scale(130);

            SetSizeRequest(_width, _height);
            VBox vbox = new VBox();
            vbox.BorderWidth = 10;
            vbox.SetSizeRequest(_width - 5, _height - 5);
            Fixed fBlack = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fBlack, _width, _height);

            //Terminal
            HBox hbTerminal = new HBox();
            hbTerminal.HeightRequest = vObjetosAltura;
            Label lbConfigurationTitle = new Label(Language.Translate(38600));
            SkinUtilsUI.Font.SetLabelFont(lbConfigurationTitle, true, SkinUtilsUI.Font.FontSize.H1);
            vbox.PackStart(lbConfigurationTitle, false, false, 5);
            Label labelTerminalId = new Label(Language.Translate(35522));
            labelTerminalId.WidthRequest = labelWidth;
            labelTerminalId.Xalign = 0;
            // The spin range comes from the first and last entries in list order, e.g. terminals
            // with Ids 1, 2 and 5 give 1..5; an empty list gives 1..1.
            int minTerminalId = _listTerminals != null && _listTerminals.Count > 0 ? _listTerminals[0].Id : 1;
            int maxTerminalId = _listTerminals != null && _listTerminals.Count > 0 ? _listTerminals[_listTerminals.Count - 1].Id : 1;
            _spTerminalId = new SpinButton(minTerminalId, maxTerminalId, 1);
            _spTerminalId.Sensitive = false; //La mudança de terminal não será suportada
            _spTerminalId.ValueChanged += new EventHandler(TerminalIdValue_Changed);
            _spTerminalId.WidthRequest = widthCommon;
            Label labelTerminalDescription = new Label(Language.Translate(38406));
            labelTerminalDescription.WidthRequest = labelWidth;
            labelTerminalDescription.Xalign = 0;
            _txtTerminaldescription = new Entry();
            _txtTerminaldescription.IsEditable = false;
            _txtTerminaldescription.Sensitive = false;
            _txtTerminaldescription.WidthRequest = widthCommon;
            hbTerminal.PackStart(labelTerminalId, false, false, 6);
            hbTerminal.PackStart(_spTerminalId, false, false, 5);
            hbTerminal.PackStart(labelTerminalDescription, false, false, 5);
            hbTerminal.PackStart(_txtTerminaldescription, false, false, 6);
            vbox.PackStart(hbTerminal, false, false, 5);

            //////////OfflineServerConfigs ini
            _offlineServerFrame = new Frame(Language.Translate(38601));
            VBox vbox0 = new VBox();

            //Host
            HBox hbHost = new HBox();
            Label labelValue = new Label(Language.Translate(35953));
            hbHost.HeightRequest = vObjetosAltura;
            labelValue.WidthRequest = labelWidth;
            labelValue.Xalign = 0;
            _txtServer = new Entry();
            _txtServer.Text = "127.0.0.1 (localhost)";
            _txtServer.IsEditable = false;
            _txtServer.Sensitive = false;
            _txtServer.WidthRequest = widthCommon;

            Label labelPort = new Label(Language.Translate(35954));
            labelPort.WidthRequest = labelWidth;
            labelPort.Xalign = 0;
            _txtPort = new EntryXD();
            // Integer format so the value can be read with GetInteger for the ini and the
            // connection builder.
            _txtPort.Format = EntryXD.FormatType.Integer;
            _txtPort.HasFrame = true;
            _txtPort.WidthRequest = widthCommon;
            hbHost.PackStart(labelValue, false, false, 5);
            hbHost.PackStart(_txtServer, false, false, 5);
            hbHost.PackStart(labelPort, false, false, 6);
            hbHost.PackStart(_txtPort, false, false, 5);
            vbox0.PackStart(hbHost, false, false, 5);

            //User & Password
            HBox hbLogin = new HBox();
            hbLogin.HeightRequest = vObjetosAltura;
            Label lbUser = new Label(Language.Translate(35935));
            lbUser.WidthRequest = labelWidth;
            lbUser.Xalign = 0;
            _txtUser = new Entry();
            _txtUser.WidthRequest = widthCommon;
            Label lbPassword = new Label(Language.Translate(35936));
            lbPassword.WidthRequest = labelWidth;
            lbPassword.Xalign = 0;
            _txtPassword = new Entry();
            _txtPassword.Visibility = false;
            _txtPassword.InvisibleChar = '●';
            _txtPassword.WidthRequest = widthCommon;
            hbLogin.PackStart(lbUser, false, false, 5);
            hbLogin.PackStart(_txtUser, false, false, 5);
            hbLogin.PackStart(lbPassword, false, false, 6);
            hbLogin.PackStart(_txtPassword, false, false, 5);
            vbox0.PackStart(hbLogin, false, false, 5);

            //Test btn
            HBox hbTest = new HBox();
            hbTest.HeightRequest = vObjetosAltura;
            XDctrButtonWT btnTest = new XDctrButtonWT();
            btnTest.Text = Language.Translate(30878);
            btnTest.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(Test_Clicked);
            hbTest.PackEnd(btnTest, false, false, 5);
            vbox0.PackStart(hbTest, false, false, 5);
            _offlineServerFrame.Add(vbox0);
            vbox.PackStart(_offlineServerFrame, false, false, 0);

            Label labelDefaultOfflineCashier = new Label(Language.Translate(46179));
            labelDefaultOfflineCashier.WidthRequest = labelWidth;
            labelDefaultOfflineCashier.Xalign = 0;

            // Combo entries are the account names in list order, so Active is an index into
            // _availableOfflineCashiers.
            _defaultOfflineCashierComboBoxXD = new ComboBoxXD(_availableOfflineCashiers.Select(o => o.Name).ToArray());
            _defaultOfflineCashierComboBoxXD.HasEntry = false;
            _defaultOfflineCashierComboBoxXD.WidthRequest = widthCommon;
            XDctrButtonWT btnBusinessAccountConfiguration = new XDctrButtonWT(ButtonType.Config, ViewUtils.scale(25),ViewUtils.scaleHeight(30));
            btnBusinessAccountConfiguration.Text = String.Empty;
            // Opens the business account editor so a new cashier can be created and picked without
            // closing this dialog.
            btnBusinessAccountConfiguration.Clicked += OnButtonBusinessAccountConfigurationClicked;

            HBox hBox = new HBox(false, 5);
            hBox.PackStart(_defaultOfflineCashierComboBoxXD, false, false, 0);
            hBox.PackStart(btnBusinessAccountConfiguration, false, false, 0);
            HBox hbCashier = new HBox(false, ViewUtils.scale(5));
            hbCashier.PackStart(labelDefaultOfflineCashier, false, false, 5);
            hbCashier.PackStart(hBox, false, false, 0);
            hbCashier.HeightRequest = vObjetosAltura;
            VBox vboxCashier = new VBox();
            vboxCashier.PackStart(hbCashier, false, false, 25);

            _defaultOfflineCashierFrame = new Frame(Language.Translate(46195));
            _defaultOfflineCashierFrame.Add(vboxCashier);
            vbox.PackStart(_defaultOfflineCashierFrame, false, false, 0);

            //Series
            _offlineSerieFrame = new Frame(Language.Translate(45799));
            VBox vboxList = new VBox();
            HBox hbCbSerieList = new HBox();
            // Starts checked and is cleared inside the loop whenever a series is not on the
            // current terminal's list, e.g. three series with two assigned leave it unchecked;
            // with no current terminal every series is unchecked and so is this.
            CheckButton cbAll = new CheckButton("(" + Language.Translate(40541) + ")");
            cbAll.Name = "cbAllSeries";
            cbAll.Active = true;
            vboxList.PackStart(cbAll, true, true, 0);
            SkinUtilsUI.Font.SetLabelFont(cbAll.Child as Label, false,
                SkinUtilsUI.Font.FontSize.Paragraph1);
            foreach (var docSerie in _listDocSeries)
            {
                CheckButton cbSerie = new CheckButton(docSerie.Description);
                // This name is the only link back to the series; SetOfflineSeriesList,
                // RaiseProperties, Clear and CbSeries_Toggled look checkboxes up by it.
                cbSerie.Name = "cbSeries" + docSerie.Id.ToString();
                if (_currentTerminal != null && _currentTerminal.TerminalMisc.ListOfflineSeries.Contains(docSerie.Id)) cbSerie.Active = true;
                else cbAll.Active = false;
                // The handler is attached after the initial Active value, so building the list
                // does not run the toggle logic.
                cbSerie.Toggled += CbSeries_Toggled;
                vboxList.PackStart(cbSerie, true, true, 0);
                SkinUtilsUI.Font.SetLabelFont(cbSerie.Child as Label, false,
                    SkinUtilsUI.Font.FontSize.Paragraph1);
            }

            // Empty expanding box takes up spare height so the checkboxes stay packed at the top.
            vboxList.PackStart(new VBox(), true, true, 0);

            // Attached only after the loop, so clearing cbAll while building does not uncheck
            // every series.
            cbAll.Toggled += cbAllSeries_Activated;

            var scrollWindow = new ScrolledWindow();
            scrollWindow.Name = "ScroolBarLarge";
            scrollWindow.HscrollbarPolicy = Gtk.PolicyType.Automatic;
            scrollWindow.VscrollbarPolicy = Gtk.PolicyType.Automatic;
            Viewport viewport = new Viewport();
            WidgetUtil.SetBackgroundColor(viewport, SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut);
            viewport.ShadowType = ShadowType.EtchedOut;
            scrollWindow.Add(viewport);
            viewport.Add(vboxList);

            _offlineSerieFrame.Add(scrollWindow);

            hbCbSerieList = new HBox(false, 10);
            hbCbSerieList.PackStart(_offlineSerieFrame, true, true, 0);
            vbox.PackStart(hbCbSerieList, true, true, 0);

            vbox.PackStart(new HBox(), false, false, 0);

            try
            {
                // Each column spec is "header,property,alignment", binding a column to a
                // TerminalBE property by name.
                _terminalGrid = new XDctrListView<TerminalBE>(
                    _listTerminals,
                    new string[] {
                    Language.Translate(35522) + ",Id,right",
                    Language.Translate(38406) + ",Description,left",
                    Language.Translate(46328) + ",OfflineDefaultAccountIdHolder,left",
                    Language.Translate(45799) + ",HolderOfflineSeries,left"
                    }
                );
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            _terminalGrid.EditableColumns = new bool[] { false, false, false, false };
            _terminalGrid.RowActivated += Row_Activated;
            _terminalGrid.ShowLineColor = true;
            _terminalGrid.GrideLines = TreeViewGridLines.Both;
            _terminalGrid.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
            _terminalGrid.SetColumnWidth(0, 80);
            _terminalGrid.SetColumnWidth(1, 300);
            _terminalGrid.SetColumnWidth(2, 160);
            _terminalGrid.SetColumnWidth(3, 80);
            vbox.PackStart(_terminalGrid, true, true, 5);

            XDctrButtonWT btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
            btKeyboard.Clicked += KeyBoard_Clicked;
            _btSave = new XDctrButtonWT(ButtonType.Save);
            // Saving is disabled while the application runs in offline mode.
            _btSave.Sensitive = !GlobalVars.IsOffline;
            _btSave.Clicked += Save_Clicked;
            XDctrButtonWT btCancel = new XDctrButtonWT(ButtonType.Exit);
            // The Exit button goes through the same handler as closing the window, which destroys
            // the dialog.
            btCancel.Clicked += delegate { this.OnDeleteEvent(null, null); };

            HBox hbBottom = new HBox();
            hbBottom.PackStart(btKeyboard, false, false, 0);
            hbBottom.PackEnd(_btSave, false, false, 0);
            hbBottom.PackEnd(btCancel, false, false, 5);
            vbox.PackStart(hbBottom, false, false, 0);

            fBlack.Put(vbox, 0, 0);
            // Adds to the dialog's own content box, the base Dialog.VBox, not the local vbox.
            VBox.Add(fBlack);

            SkinUtilsUI.Font.SetLabelsFont(new Label[]
            {
                labelTerminalId,
                labelTerminalDescription,
                lbUser,
                labelPort,
                lbPassword,
                labelValue,
                _offlineServerFrame.LabelWidget as Label,
                _offlineSerieFrame.LabelWidget as Label,
                labelDefaultOfflineCashier,
                _defaultOfflineCashierFrame.LabelWidget as Label
            },
            false,
            SkinUtilsUI.Font.FontSize.Paragraph1,
            false);

            ShowAll();
        }

        /// <summary>
        /// After the account view returns Ok, reloads the cashiers and takes the first account that
        /// was not in the old list as the newly created one. It re-appends the current default
        /// account as LoadVars did, rebuilds the combo and selects the new account; if none is new,
        /// FindIndex gives -1 and the combo is left without a selection.
        /// </summary>
        private void OnButtonBusinessAccountConfigurationClicked(object sender)//In order to update _availableOfflineCashiers
        {
            var view = new BusinessAccountView(new BusinessAccountViewModel());
            if (view.Run() == (int)ResponseType.Ok)
            {
                view.ExitWindow(null);
                var currentOfflineCashiers = _businessAccountProvider.GetAvailableOfflineCashiers();
                var createdCashierAccount = currentOfflineCashiers.Find(n => _availableOfflineCashiers.Exists(o => o.Id == n.Id) == false);
                if (_currentOfflineDefaultCashierAccount != null)
                {
                    currentOfflineCashiers.Add(_currentOfflineDefaultCashierAccount);
                }
                _availableOfflineCashiers = currentOfflineCashiers;
                _defaultOfflineCashierComboBoxXD.ModifyList(_availableOfflineCashiers.Select(a => a.Name).ToArray());
                // Reference comparison works because createdCashierAccount was taken from
                // currentOfflineCashiers, the list now held in _availableOfflineCashiers.
                _defaultOfflineCashierComboBoxXD.Active = _availableOfflineCashiers.FindIndex(a => a == createdCashierAccount);

                ShowAll();
            }
        }

        /// <summary>
        /// Keeps the "all" checkbox in step with the single ones: unchecking a series clears it,
        /// and checking one counts the checked series and sets it only when all are checked, e.g. 4
        /// of 4 gives true and 3 of 4 gives false. Does nothing while cbAllSeries_Activated is
        /// setting the boxes.
        /// </summary>
        private void CbSeries_Toggled(object sender, EventArgs e)
        {
            if (!_allSeriesToggle)
            {
                _seriesToggle = true;
                var elements = WidgetUtil.GetElementsByType(_offlineSerieFrame, new Type[] { typeof(CheckButton) });
                CheckButton cbAll = (CheckButton)elements.FirstOrDefault(w => w.Name.Equals("cbAllSeries"));

                if (!((CheckButton)sender).Active && cbAll != null)
                {
                    cbAll.Active = false;
                }
                else
                {
                    int selectedSeries = 0;
                    for (int i = 0; i < _listDocSeries.Count; i++)
                    {
                        if (((CheckButton)elements.FirstOrDefault(w => w.Name.Equals("cbSeries" + _listDocSeries[i].Id.ToString()))).Active)
                            selectedSeries++;
                    }
                    cbAll.Active = _listDocSeries.Count == selectedSeries;
                }
            }
            // Reset on every exit so a later click on the "all" checkbox still takes effect.
            _seriesToggle = false;

        }

        /// <summary>
        /// Copies the "all" checkbox state onto every CheckButton in the series frame, itself
        /// included, which changes nothing because the value is equal. Skipped when the change came
        /// from CbSeries_Toggled.
        /// </summary>
        private void cbAllSeries_Activated(object sender, EventArgs e)
        {
            if (!_seriesToggle)
            {
                var elements = WidgetUtil.GetElementsByType(_offlineSerieFrame, new Type[] { typeof(CheckButton) });
                foreach (Widget cbSeriginha in elements)
                {
                    // Exact type comparison, so subclasses of CheckButton in the frame are left
                    // untouched.
                    if (cbSeriginha.GetType().Equals(typeof(CheckButton)))
                    {
                        // Set before each assignment so the Toggled handler of that series returns
                        // early instead of recounting.
                        _allSeriesToggle = true;
                        ((CheckButton)cbSeriginha as CheckButton).Active = ((CheckButton)sender as CheckButton).Active;
                    }
                }
            }
            _allSeriesToggle = false;
        }

        /// <summary>
        /// Matches the terminal by comparing its Id as text with the spin text; no match clears the
        /// form. Because the spin is insensitive, this mainly runs from the on-screen keyboard's
        /// Enter handler.
        /// </summary>
        protected void TerminalIdValue_Changed(object sender, EventArgs e)
        {
            if (_listTerminals != null && _listTerminals.Count > 0)
            {
                _currentTerminal = _listTerminals.SingleOrDefault(t => t.Id.ToString() == _spTerminalId.Text);
                if (_currentTerminal != null)
                    RaiseProperties();
                else
                    Clear();
            }
        }

        protected void Row_Activated(int line, TreeViewColumn column)
        {
            // Takes the terminal from the grid's ObjectList at the selected row index and reloads
            // the form from it.
            _currentTerminal = _terminalGrid.ObjectList[_terminalGrid.SelectedRow];
            RaiseProperties();
        }

        /// <summary>
        /// Shows either the success text or the exception message returned by the connection test.
        /// </summary>
        protected void Test_Clicked(XDctrButtonWT sender)
        {
            string error;
            TestOfflineDataBaseConnection(out error);
            MessageDG.ShowInfo(this, Language.Translate(38601), error);
        }

        protected void Save_Clicked(XDctrButtonWT sender)
        {
            try
            {
                // Runs before Validate because Validate compares this freshly built series list
                // with the stored terminal; the in-memory terminal keeps the new list even when
                // validation then fails.
                SetOfflineSeriesList();
                if (Validate())
                {
                    //Update terminal default offline cashier
                    _currentTerminal.OfflineDefaultAccountId = _availableOfflineCashiers.ElementAtOrDefault(_defaultOfflineCashierComboBoxXD.Active)?.Id;
                    _currentOfflineDefaultCashierAccount = _businessAccountProvider.Get(_currentTerminal.OfflineDefaultAccountId.Value);
                    if (_terminalProvider.Save(_currentTerminal, false))
                    {
                        //Server configs
                        IniFile.OfflineDbPort = _txtPort.GetInteger();
                        IniFile.OfflineDbUser = _txtUser.Text;
                        IniFile.OfflineDbPassword = _txtPassword.Text;
                        // The offline system counts as active exactly when the saved terminal has
                        // offline series.
                        IniFile.OfflineSystemActive = _currentTerminal.HasOfflineSeries;

                        if (IniFile.OfflineSystemActive) //Offline system enabled
                        {
                            TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.OfflineUse);//Just to check if it is activated
                        }

                        // For any other terminal the ini properties change in memory but are not
                        // written to disk.
                        if (IniFile.Terminal == _currentTerminal.Id)//Update ini for case that current terminal is changed
                            IniFile.Save();

                        // After saving, the form always returns to this machine's terminal, even
                        // if another row was being edited.
                        if (_listTerminals != null) _currentTerminal = _listTerminals.SingleOrDefault(x => x.Id == IniFile.Terminal);
                        RaiseProperties();
                        _terminalGrid.ModifyList(_listTerminals);

                        // Initialization is offered only for this machine's terminal, only when it
                        // has offline series, and only after the user answers Yes.
                        if (IniFile.Terminal == _currentTerminal.Id && _currentTerminal.HasOfflineSeries
                            && MessageDG.ShowQuestionYesNo(this, "", Language.Translate(38629)) == MessageDG.MessageResponse.Yes)//terminal confirmation for initializing Offline database
                        {
                            InitializeOfflineDataBase();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during save, including from the provider or ini, is logged and
                // shown as an error, and the dialog stays open.
                Log.Write(ex);
                MessageDG.ShowError(this, "", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the terminal's offline series from the checked boxes in _listDocSeries order
        /// and makes the first one OfflineSerieId, e.g. series 7 and 9 checked give [7, 9] and 7;
        /// none checked gives an empty list and 0.
        /// </summary>
        private void SetOfflineSeriesList()
        {
            _currentTerminal.OfflineSerieId = 0;
            _currentTerminal.TerminalMisc.ListOfflineSeries = new List<int>();
            var elements = WidgetUtil.GetElementsByType(_offlineSerieFrame, new Type[] { typeof(CheckButton) });
            for (int i = 0; i < _listDocSeries.Count; i++)
            {
                CheckButton cbSerie = (CheckButton)elements.FirstOrDefault(w => w.Name.Equals("cbSeries" + _listDocSeries[i].Id.ToString()));
                if (cbSerie != null && cbSerie.Active)
                {
                    _currentTerminal.TerminalMisc.ListOfflineSeries.Add(_listDocSeries[i].Id);
                }
            }
            if (_currentTerminal.TerminalMisc.ListOfflineSeries.Count > 0)
                _currentTerminal.OfflineSerieId = _currentTerminal.TerminalMisc.ListOfflineSeries[0];
        }

        /// <summary>
        /// Initialize, if dont, the mySQL database structure.
        /// Progress bar for informations
        /// </summary>
        private void InitializeOfflineDataBase()
        {
            // Nine steps, and each StatusChanged event advances the bar by one.
            var progressBar = new XDProgressBar(9, this);
            progressBar.ShowAll();
            // StatusChanged is static and may fire on the worker thread, so each update is sent to
            // the GTK thread with Application.Invoke; once completion sets progressBar to null,
            // later events are ignored.
            OfflineDatabaseManager.StatusChanged += (o, e) =>
            {
                if (progressBar == null)
                    return;
                string statusMessage = OfflineDatabaseManager.GetStatusMessage(e.Status);
                Application.Invoke((a, b) => progressBar.Increment(1, statusMessage));
            };

            var worker = new System.ComponentModel.BackgroundWorker();
            // Database creation and start run on a background thread so the dialog keeps painting
            // the progress bar.
            worker.DoWork += (a, b) =>
            {
                OfflineDatabaseManager dbmanager = new OfflineDatabaseManager();
                dbmanager.InitializeOfflineDatabase();
                dbmanager.Start();
            };
            worker.RunWorkerAsync();

            // Runs on the GTK thread: removes the bar, shows the worker's exception message if
            // there is one, then always shows the final information message.
            worker.RunWorkerCompleted += (o, args) =>
            {
                Application.Invoke((a, b) =>
                {
                    progressBar.Destroy();
                    progressBar = null;
                    if(args.Error != null && !String.IsNullOrEmpty(args.Error.Message))
                    {
                        MessageDG.ShowError(this, "", args.Error.Message);
                    }
                    MessageDG.ShowInfo(this, Language.Translate(67), Language.Translate(38621));
                });
            };
        }

        /// <summary>
        /// Opens the on-screen keyboard for the focused Entry, EntryXD or SpinButton, with exact
        /// type matches only. SpinButton derives from Gtk.Entry, so the cast works; for the spin,
        /// pressing Enter re-runs the terminal lookup.
        /// </summary>
        protected void KeyBoard_Clicked(XDctrButtonWT sender)
        {
            if (Focus != null && (Focus.GetType().Equals(typeof(Entry)) || Focus.GetType().Equals(typeof(EntryXD)) || Focus.GetType().Equals(typeof(SpinButton))))
            {
                Entry txt = Focus as Entry;
                var keyboard = new KeyboardWT(this, ref txt, true, true);
                if (Focus.GetType().Equals(typeof(SpinButton)))
                    keyboard.OnEnterKeyPress += delegate
                    {
                        TerminalIdValue_Changed(Focus, new EventArgs());
                    };
            }
        }

        /// <summary>
        /// Both the window's delete event and the Exit button end here, and the dialog is destroyed
        /// without saving.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            Destroy();
        }

        /// <summary>
        /// Builds a connection to the loopback MySQL server from the port, user and password
        /// widgets, with no database name set. On success error holds a translated confirmation and
        /// the result is true; on failure it holds the exception message and the result is false.
        /// The connection is closed in every case.
        /// </summary>
        private bool TestOfflineDataBaseConnection(out string error)
        {
            var connectionBuilder = new MySqlConnectionStringBuilder();
            connectionBuilder.Server = "127.0.0.1";
            connectionBuilder.Port = (uint)_txtPort.GetInteger();
            connectionBuilder.UserID = _txtUser.Text;
            connectionBuilder.Password = _txtPassword.Text;
            string myConnectionString = connectionBuilder.ConnectionString;

            MySqlConnection conn = new MySqlConnection(myConnectionString);
            try
            {
                conn.Open();
                error = Language.Translate(35922);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each showing its own message: a
        /// current terminal, non-empty user and password with a port above zero, a selected
        /// cashier, no clash of series with other terminals, and a working local connection.
        /// </summary>
        private bool Validate()
        {
            if (_currentTerminal == null)
                return false;

            if (String.IsNullOrEmpty(_txtUser.Text) || String.IsNullOrEmpty(_txtPassword.Text) || (_txtPort.GetInteger() <= 0))
            {
                MessageDG.ShowInfo(this, Language.Translate(12229), Language.Translate(36985));
                return false;
            }

            if(_defaultOfflineCashierComboBoxXD.Active < 0)
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(46327)+".");
                return false;
            }

            // The stored copy shows whether the series selection changed; if the terminal is not
            // in the database, a new TerminalBE is compared instead.
            var terminal = _terminalProvider.Get(_currentTerminal.Id);
            if (terminal == null)
                terminal = new TerminalBE();

            // The clash check runs only when the series set changed, e.g. stored [3, 5] and new
            // [5, 3] are equal and skip it, while stored [3] and new [3, 4] differ in count and
            // run it.
            if (terminal.TerminalMisc.ListOfflineSeries.Count != _currentTerminal.TerminalMisc.ListOfflineSeries.Count ||
                !terminal.TerminalMisc.ListOfflineSeries.All(_currentTerminal.TerminalMisc.ListOfflineSeries.Contains))
            {
                bool found = false;
                // Scans the other terminals in the list loaded at startup for any shared series
                // Id; break leaves only the innermost loop, but found stays true.
                foreach (TerminalBE t in _listTerminals)
                {
                    if (t.Id != terminal.Id)
                    {
                        foreach (int i in t.TerminalMisc.ListOfflineSeries)
                        {
                            foreach (int i1 in _currentTerminal.TerminalMisc.ListOfflineSeries)
                            {
                                if (i == i1)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!found)
                    found = _seriesProvider.HasAssociatedTerminal(_currentTerminal.TerminalMisc.ListOfflineSeries);
                if (found)
                {
                    MessageDG.ShowInfo(this, Language.Translate(12229), Language.Translate(45798));
                    return false;
                }
            }

            string error = String.Empty;
            // The connection test runs only for this machine's terminal and only when it has
            // offline series.
            if (_currentTerminal.Id == IniFile.Terminal && _currentTerminal.HasOfflineSeries && !TestOfflineDataBaseConnection(out error))
            {
                MessageDG.ShowInfo(this, Language.Translate(38601), error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used when the spin text matches no terminal: empties every field, sets the spin to 1,
        /// clears the cashier selection and unchecks every series.
        /// </summary>
        private void Clear()
        {
            _spTerminalId.Value = 1;
            _txtTerminaldescription.Text = string.Empty;
            _txtUser.Text = string.Empty;
            _txtPort.Text = string.Empty;
            _txtPassword.Text = string.Empty;
            _defaultOfflineCashierComboBoxXD.Active = -1;

            var elements = WidgetUtil.GetElementsByType(_offlineSerieFrame, new Type[] { typeof(CheckButton) });
            for (int i = 0; i < _listDocSeries.Count; i++)
            {
                CheckButton cbSeriginha = (CheckButton)elements.FirstOrDefault(w => w.Name.Equals("cbSeries" + _listDocSeries[i].Id.ToString()));
                if (cbSeriginha != null) cbSeriginha.Active = false;
            }
        }

        /// <summary>
        /// Copies _currentTerminal into the widgets, with the credentials taken from the ini so
        /// every terminal shows the same values. The three frames are editable only for the
        /// terminal matching IniFile.Terminal, so other rows are view-only. A default account not
        /// in the list gives combo index -1.
        /// </summary>
        private void RaiseProperties()
        {
            if (_currentTerminal != null)
            {
                _isRaisingProperties = true;

                _spTerminalId.Text = _currentTerminal.Id.ToString();
                _txtTerminaldescription.Text = _currentTerminal.Description;
                _txtUser.Text = IniFile.OfflineDbUser;
                _txtPort.Text = IniFile.OfflineDbPort.ToString();
                _txtPassword.Text = IniFile.OfflineDbPassword;
                _defaultOfflineCashierComboBoxXD.Active = _availableOfflineCashiers.FindIndex(x => x.Id == _currentTerminal.OfflineDefaultAccountId);

                var elements = WidgetUtil.GetElementsByType(_offlineSerieFrame, new Type[] { typeof(CheckButton) });
                for (int i = 0; i < _listDocSeries.Count; i++)
                {
                    // Setting Active here fires CbSeries_Toggled, which brings the "all" checkbox
                    // in line with the loaded series.
                    CheckButton cbSeriginha = (CheckButton)elements.FirstOrDefault(w => w.Name.Equals("cbSeries" + _listDocSeries[i].Id.ToString()));
                    if (cbSeriginha != null)
                    {
                        if (_currentTerminal.TerminalMisc.ListOfflineSeries != null && _currentTerminal.TerminalMisc.ListOfflineSeries.Contains(_listDocSeries[i].Id))
                            cbSeriginha.Active = true;
                        else
                            cbSeriginha.Active = false;
                    }
                }

                if (_currentTerminal.Id == IniFile.Terminal)
                {
                    _offlineServerFrame.Sensitive = true;
                    _offlineSerieFrame.Sensitive = true;
                    _defaultOfflineCashierFrame.Sensitive = true;
                }
                else
                {
                    _offlineServerFrame.Sensitive = false;
                    _offlineSerieFrame.Sensitive = false;
                    _defaultOfflineCashierFrame.Sensitive = false;
                }

                _isRaisingProperties = false;
            }
        }

        /// <summary>
        /// Looks through a copy of the available server list for the first server whose TerminalId
        /// matches and sends it a SetYourOfflineFlagMessage on a thread-pool task, then returns;
        /// with no match nothing is sent.
        /// </summary>
        private void SyncIni(int terminal)
        {
            var wcfClient = SyncServiceFactory.MakeClient();

            var serverList = new System.Collections.ObjectModel.ObservableCollection<ServerIdentifier>();
            var currentList = NetworkSyncUtils.Connection.GetCopyOfAvailableServerList();

            foreach (ServerIdentifier sid in currentList)
            {
                if (sid.TerminalId == terminal)
                {
                    System.Threading.Tasks.Task.Run(() => wcfClient.SendIndividualMessage(sid, new SetYourOfflineFlagMessage().MakeDeliverable()));
                    return;
                }
            }
        }
    }
}
