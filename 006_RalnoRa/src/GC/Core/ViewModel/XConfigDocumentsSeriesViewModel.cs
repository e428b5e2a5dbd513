/*
 * Backs the edit form for one document series: it keeps a working copy of the series, exposes its
 * fields as bindable properties that raise change notifications, checks the series before save and
 * delete, and moves through the global series list by index with help from the presenter. The
 * Serie setter is the hub. SerieId, UpdateModel and the Navigate methods all go through it. It
 * deep-copies the entity, recomputes the documents flag and list index, reloads the list of other
 * series and rebuilds the communication summary. For one client country the menu gains commands
 * that call a series-communication web service to finish or cancel communicated series, optionally
 * marking the series inactive. Certification number rules combine the per-country static
 * dictionaries, the origin (SourceBilling) and the selected list entry, and are checked in both
 * SaveEntity and the IDataErrorInfo indexer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Implements IDataErrorInfo only so bindings can flag the certification number field; all
    /// other checks run as message strings at save and delete time.
    /// </summary>
    public class XConfigDocumentsSeriesViewModel : EntityViewModel<XConfigDocumentsSeriesBE>, IDataErrorInfo
    {

        #region Fields

        /// <summary>
        /// Origin choices keyed by the enum's integer value, built once in the constructor and
        /// never rebuilt afterwards.
        /// </summary>
        private Dictionary<int, string> _sourceBillingList;
        /// <summary>
        /// Working copy under edit. The Serie setter replaces it with a JSON deep copy, so edits
        /// never reach the instance that was passed in until the presenter saves.
        /// </summary>
        private XConfigDocumentsSeriesBE _serie = new XConfigDocumentsSeriesBE();
        /// <summary>
        /// True while the series is not yet persisted. SerieId and NewEntity set it; a successful
        /// save and every Navigate method clear it. CanExecute, CanExecuteOpCommunicationSerie and
        /// CanDeleteSerie all branch on it.
        /// </summary>
        private bool _isnew;
        /// <summary>
        /// Raw flag for "no documents issued with this series". The WhithoutDocuments getter also
        /// reports false when the documents module is inactive, but CanDeleteSerie and
        /// CanEditOffline read this field directly.
        /// </summary>
        private bool _whithoutDocuments = true;
        private XConfigDocumentsSeriesPresenter _presenter = new XConfigDocumentsSeriesPresenter();
        /// <summary>
        /// Position of the current series in the presenter's list. CanExecute uses it to enable
        /// navigation and the Navigate methods use it to step; NewEntity points it one past the
        /// last index.
        /// </summary>
        private int _currentIndex;
        private string _viewModelId = "XConfigDocumentsSeriesViewModel";
        /// <summary>
        /// Rebuilt on every read of CertificationApplicationList. The
        /// CertificationApplicationFromList setter and the indexer test against whatever that last
        /// read built.
        /// </summary>
        private List<KeyValuePair<int, string>> _certificationApplicationList = new List<KeyValuePair<int, string>>();
        /// <summary>
        /// Key of the selected certification entry; 0 stands for the per-series number typed by
        /// hand.
        /// </summary>
        private int _certificationApplicationFromList;

        /// <summary>
        /// Other series offered as replacement targets, keyed by id, with key 0 meaning none.
        /// </summary>
        private Dictionary<int, string> _existentSeriesList = new Dictionary<int, string>();
        /// <summary>
        /// Used only by SetSeriesATInformation to fetch the counters already communicated for the
        /// series.
        /// </summary>
        private DocumentCounterProvider _counterProvider;

        #endregion Fields

        #region Static fields

        /// <summary>
        /// Certification applications keyed by certification number. Angola clients use this
        /// dictionary; every other country uses the one below, in SaveEntity, the list getter and
        /// the indexer alike.
        /// </summary>
        private static Dictionary<int, string> _certificationApplicationAO = new Dictionary<int, string>()
        {
            { 73, "Northwind Apps" }
        };

        private static Dictionary<int, string> _certificationApplicationPT = new Dictionary<int, string>()
        {
            { 2123, "XDGC" },
            { 1522, "XDRest\\Disco" },
            { 1523, "XDPos" }
        };

        #endregion Static fields

        #region Constructors

        /// <summary>
        /// The lists are loaded before any series is assigned, so the first existent-series list
        /// leaves out only the id of the blank initial entity. The Serie setter reloads it once a
        /// real series arrives.
        /// </summary>
        public XConfigDocumentsSeriesViewModel() 
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;

            LoadSourceBillingList();
            LoadExistentSeriesList();
            _counterProvider = new DocumentCounterProvider();
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// The menu is built lazily on the first read and cached in _menu, so CreateMenu runs once
        /// per instance.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                    CreateMenu();
                return _menu;
            }
        }
        /// <summary>
        /// Starts from the base menu and, only for Portugal clients, appends a group of three
        /// buttons into the first top-level group, which must therefore exist. All three buttons
        /// share CanExecuteATCommunication for enabling; each handler re-checks with
        /// CanExecuteOpCommunicationSerie and shows a warning when it is blocked.
        /// </summary>
        private void CreateMenu()
        {
            _menu = base.Menu;

            if (SolroMex.ClientCountryCode == (int)CountryCode.Portugal)
            {
                MenuGroup mainInComegrp = _menu.Items[0];
                var headerText = "Comunicação AT";
                // The header reads the test-mode setting once, when the menu is built, so a later
                // change to that setting does not retitle an existing menu.
                if (GlobalVars.SpecialSettings.CommunicationSeriesTestMode)
                    headerText += " - Modo de teste";
                MenuGroup menuSeriesATCommunication = new MenuGroup("SeriesATCommunicationGroup", headerText);
                menuSeriesATCommunication.Items.Add(CreateMenuButton("counterCommunication", "Comunicar", new CommandParameter("counterCommunication"), Resources.ResourceManager.GetImage("16x16/arrow_up.png"), Resources.ResourceManager.GetImage("32x32/arrow_up.png"), CommunicationSeries, CanExecuteATCommunication));
                menuSeriesATCommunication.Items.Add(CreateMenuButton("seriesFinish", "Finalizar", new CommandParameter("seriesFinish"), Resources.ResourceManager.GetImage("16x16/ok.png"), Resources.ResourceManager.GetImage("32x32/ok.png"), FinishSeries, CanExecuteATCommunication));
                menuSeriesATCommunication.Items.Add(CreateMenuButton("seriesCancel", "Anular", new CommandParameter("seriesCancel"), Resources.ResourceManager.GetImage("16x16/remove.png"), Resources.ResourceManager.GetImage("32x32/remove.png"), CancelSeries, CanExecuteATCommunication));

                mainInComegrp.Items.Add(menuSeriesATCommunication);
            }
        }

        /// <summary>
        /// Three license gates come first (subscription only, not consultation mode, not the Work
        /// program line), then the series checks. After that the static request event carries the
        /// current series to the main window. The view data, bindings and communication summary are
        /// then refreshed from the counters.
        /// </summary>
        private void CommunicationSeries(CommandParameter obj)
        {
            if (!SolroMex.IsSubscription || GlobalVars.ConsultationMode || SolroMex.XDProgramLine == XDProgLine.Work)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Atenção", "Esta funcionalidade só está disponivel para licenças de subscrição.");
                return;
            }

            if (!CanExecuteOpCommunicationSerie())
                return;

            // The event is static and may have no subscriber; in that case nothing is shown, but
            // the refresh steps still run.
            if (MainWindowViewModel.ShowNewSeriesCommunicationRequest != null)
                MainWindowViewModel.ShowNewSeriesCommunicationRequest.Invoke(this, new SeriesCommunicationEventArgs(_serie));

            RaiseRefreshData();
            RaiseProperties();
            // Rebuilds the summary because communication may have added counters for this series.
            SetSeriesATInformation();
        }

        /// <summary>
        /// The button is enabled for saved series, and also for unsaved ones flagged inactive.
        /// Pressing it in that second case only shows the "save first" warning from
        /// CanExecuteOpCommunicationSerie.
        /// </summary>
        private bool CanExecuteATCommunication(CommandParameter arg)
        {
            return (!_isnew || _serie.Inactive);
        }

        /// <summary>
        /// Asks which of two finish variants to run, calls the web service under a waiting dialog,
        /// and on success optionally inactivates and persists the series. The counters list is
        /// refreshed after both success and a service error; thrown exceptions become a warning
        /// showing their message.
        /// </summary>
        private void FinishSeries(CommandParameter obj)
        {
            try
            {
                if (!CanExecuteOpCommunicationSerie()) return;

                List<MessageOption> options = new List<MessageOption>
                {
                    new MessageOption(string.Empty, "Finalizar 'Séries AT' apenas", "Finaliza todas as séries comunicadas à AT.", null),
                    new MessageOption(string.Empty, "Finalizar 'Séries AT' e inativar série", "Finaliza todas as séries comunicadas à AT e inativa série.", null),
                };

                var option = MessageDispatcher.ShowOptionsMessage(true, "Finalizar Série", string.Empty, "Deseja finalizar todas as Séries AT pertencentes à série atual?", options);
                
                // A null option means the dialog was dismissed, so nothing is sent to the service.
                if (option == null)
                    return;

                bool inactive = false;
                // The choice is matched by its display text, so this string must stay identical to
                // the second option's label above or inactivation never happens.
                if (option.Option == "Finalizar 'Séries AT' e inativar série")
                    inactive = true;

                // The service call runs synchronously while the waiting dialog is up; a failure
                // comes back as an unsuccessful response rather than an exception, unless the call
                // itself throws.
                var response = RunWithWaitingDialog("A finalizar séries...", () => new SeriesCommunicationWebService().FinishSeriesOption(_serie.Id));

                if (!response.Success)
                {
                    response.ShowErrorMessage(true, false);
                }
                else
                {
                    if (inactive)
                    {
                        // The flag is set on the working copy and then persisted through the
                        // presenter. SetModel and the raises push the inactive state to the base
                        // class and the bindings, which also disables further communication
                        // commands.
                        _serie.Inactive = true;
                        _presenter.SetSerieInative(_serie);
                        SetModel(_serie);
                        RaiseRefreshData();
                        RaiseProperties();
                    }

                    // Offline series get an extra instruction to update the offline database on
                    // the terminal, because the change does not reach it otherwise.
                    if (_serie.Offline)
                        MessageDispatcher.ViewMessage("Finalizar Séries", "As 'Séries AT' correspondentes à série atual foram finalizadas com sucesso.\nA série é offline, atualize a base de dados offline para o posto.");
                    else
                        MessageDispatcher.ViewMessage("Finalizar Séries", "As 'Séries AT' correspondentes à série atual foram finalizadas com sucesso.");
                }

                // Runs whether or not the service reported success, so a counters list open
                // elsewhere reloads either way.
                DataOperationsManager.OnRefreshEntityList(typeof(XConfigDocumentsCountersBE));
            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Finalizar Séries", e.Message);
            }
        }

        /// <summary>
        /// Same flow as FinishSeries with cancel wording. It adds a typed confirmation first: a
        /// random six-character value is shown in the warning and must be typed back before the
        /// options dialog appears.
        /// </summary>
        private void CancelSeries(CommandParameter obj)
        {
            try
            {
                if (!CanExecuteOpCommunicationSerie()) return;

                // A new value is generated on each call, so the user has to read the current
                // warning to get past it.
                string password = RalnoRa.Utils.Utils.CreatePassword(6);

                if (!MessageDispatcher.ValidateFunctionPassword(
                        "Atenção",
                        "Não deve anular a comunicação de séries se já utilizou documentos emitidos com a informação da mesma.\nAo digitar a senha para continuar, está a indicar que teve conhecimento da condição apresentada.\n\nDigite: " + password,
                        password,
                        false))
                    return;

                List<MessageOption> options = new List<MessageOption>
                {
                    new MessageOption(string.Empty, "Cancelar 'Séries AT' apenas", "Cancela todas as séries comunicadas à AT.", null),
                    new MessageOption(string.Empty, "Cancelar 'Séries AT' e inativar série", "Cancela todas as séries comunicadas à AT e inativa série.", null),
                };

                var option = MessageDispatcher.ShowOptionsMessage(true, "Cancelar Série", string.Empty, "Deseja cancelar todas as Séries AT pertencentes à série atual?", options);

                if (option == null)
                    return;

                bool inactive = false;
                // Must match the second option's label exactly, for the same reason as in
                // FinishSeries.
                if (option.Option == "Cancelar 'Séries AT' e inativar série")
                    inactive = true;

                var response = RunWithWaitingDialog("A anular séries...", () => new SeriesCommunicationWebService().CancelSeriesOption(_serie.Id));

                if (!response.Success)
                {
                    response.ShowErrorMessage(true, false);
                }
                else
                {
                    if (inactive)
                    {
                        _serie.Inactive = true;
                        _presenter.SetSerieInative(_serie);
                        SetModel(_serie);
                        RaiseRefreshData();
                        RaiseProperties();
                    }

                    if (_serie.Offline)
                        MessageDispatcher.ViewMessage("Anular Séries", "As 'Séries AT' correspondentes à série atual foram anuladas com sucesso.\nA série é offline, atualize a base de dados offline para o posto.");
                    else
                        MessageDispatcher.ViewMessage("Anular Séries", "As 'Séries AT' correspondentes à série atual foram anuladas com sucesso.");
                }

                // Refreshes the counters list after both outcomes, as in FinishSeries.
                DataOperationsManager.OnRefreshEntityList(typeof(XConfigDocumentsCountersBE));

            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Anular Séries", e.Message);
            }
        }

        /// <summary>
        /// Wraps any call in the dispatcher's waiting dialog. The returned token source is
        /// cancelled and disposed in finally, so it is released whether the call returns or throws;
        /// the result or exception reaches the caller unchanged.
        /// </summary>
        private static T RunWithWaitingDialog<T>(string message, Func<T> call)
        {
            var cts = MessageDispatcher.ShowWaitingDialog(message);
            try
            {
                return call();
            }
            finally
            {
                cts.Cancel();
                cts.Dispose();
            }
        }

        /// <summary>
        /// Checks run in a fixed order: unsaved, origin Z, inactive. The first failing check shows
        /// its own warning and returns false, so the user sees at most one message per attempt.
        /// </summary>
        private bool CanExecuteOpCommunicationSerie()
        {
            if (_isnew)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Atenção", "Para efetuar a ação, precisa de gravar a série primeiro.");
                return false;
            }
            if (_serie.SourceBilling == (int)RalnoRa.Utils.SourceBilling.Z)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Atenção", "Não pode realizar a operação para séries criadas para documentos externos para efeitos de consulta.");
                return false;
            }
            if (_serie.Inactive)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Atenção", "Não pode realizar a operação para séries inativas.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one entry per SourceBilling enum member, labelled with its display description. Two
        /// members sharing an integer value would make Add throw. The POS_XDGestComercial origin is
        /// removed unless the GestãoComercial license module is active. Notification is raised here
        /// even though the constructor calls this before any binding exists.
        /// </summary>
        private void LoadSourceBillingList()
        {
            _sourceBillingList = new Dictionary<int, string>();

            var type = typeof(SourceBilling);
            var typeConverter = new EnumTypeConverter(type);
            var objs = Enum.GetValues(type);

            foreach (var item in objs)
                _sourceBillingList.Add((int)item, new EnumMapper(item, typeConverter.GetDisplayName(item)).Description);

            if (_sourceBillingList.ContainsKey((int)RalnoRa.Utils.SourceBilling.POS_XDGestComercial) && !SolroMex.IsModuleActive(LicenseModules.GestãoComercial))
            {
                _sourceBillingList.Remove((int)RalnoRa.Utils.SourceBilling.POS_XDGestComercial);
            }
            RaisePropertyChanged(Constant.BindingsProperty.SourceBillingList);
        }

        /// <summary>
        /// Starts with 0 ("Nenhuma") and then adds every global series except the current one, so a
        /// series cannot name itself as its replacement. A global series with id 0 would collide
        /// with the first entry and make Add throw.
        /// </summary>
        private void LoadExistentSeriesList()
        {
            _existentSeriesList = new Dictionary<int, string>();
            _existentSeriesList.Add(0, "Nenhuma");
            foreach (XConfigDocumentsSeriesBE item in GlobalVars.GlobalListXConfigDocumentsSeries)
            {
                if (item.Id != _serie.Id)
                {
                    _existentSeriesList.Add(item.Id, item.Description);
                }
            }
            RaisePropertyChanged("ExistentSeriesList");
        }

        #endregion Methods

        #region Properties

        public Dictionary<int, string> SourceBillingList
        {
            get
            {
                return _sourceBillingList;
            }
        }
        public Dictionary<int, string> ExistentSeriesList
        {
            get
            {
                return _existentSeriesList;
            }
        }
        /// <summary>
        /// Changing the origin also notifies the certification list, because that list's key-0
        /// entry exists only for origin I. Re-reading the list re-selects the entry for the current
        /// number.
        /// </summary>
        public int SourceBilling
        {
            get
            {
                return _serie.SourceBilling;
            }
            set
            {
                _serie.SourceBilling = value;
                RaisePropertyChanged(Constant.BindingsProperty.SourceBilling);
                RaisePropertyChanged(Constant.BindingsProperty.CertificationApplicationList);

            }
        }
        /// <summary>
        /// The replacement text and its visibility are derived from FinalDate and NewSerieId, so
        /// both setters raise those two notifications.
        /// </summary>
        public DateTime SerieFinalDate { 
            get 
            { 
                return _serie.FinalDate; 
            } 
            set 
            { 
                _serie.FinalDate = value; 
                RaisePropertyChanged(Constant.BindingsProperty.ReplaceInfo);
                RaisePropertyChanged(Constant.BindingsProperty.ReplaceInfoVisible);
            } 
        }
        public int SerieNewSerieId { 
            get 
            { 
                return _serie.NewSerieId; 
            } 
            set 
            { 
                _serie.NewSerieId = value; 
                RaisePropertyChanged(Constant.BindingsProperty.ReplaceInfo);
                RaisePropertyChanged(Constant.BindingsProperty.ReplaceInfoVisible);
            } 
        }
        /// <summary>
        /// The order matters. The edit flag is reset and, when the user holds any permission, the
        /// edition lock is checked. The copy is then taken and its dates normalised. Documents,
        /// index and existent list are recomputed for the new id, and SetModel runs last so the
        /// base class receives the finished copy.
        /// </summary>
        public XConfigDocumentsSeriesBE Serie
        {
            get { return _serie; }
            set
            {
                IsBeingEdited = false;

                if (this.Permission.Any)
                    CheckModelEdition(value.Id);

                // A Json.NET round trip yields an independent copy. Members Json.NET does not
                // serialise come back with their default values in the copy.
                _serie = JsonConvert.DeserializeObject<XConfigDocumentsSeriesBE>(JsonConvert.SerializeObject(value));

                // Both DateTime.MaxValue, which carries a time of day, and any time on 31/12/9999
                // collapse to midnight of that day, matching the MaxDate bound exposed to the
                // view.
                if (_serie.FinalDate == DateTime.MaxValue || (_serie.FinalDate.Year == 9999 && _serie.FinalDate.Month == 12 && _serie.FinalDate.Day == 31))
                    _serie.FinalDate = new DateTime(9999, 12, 31);

                // Asks the presenter whether documents exist for this id. This overwrites the true
                // that SerieId and NewEntity set for new series, so the flag follows the
                // presenter's answer.
                WhithoutDocuments = !_presenter.HasDocumentsAssociated(_serie.Id);
                // Recomputed on every assignment. The Navigate methods afterwards set
                // _currentIndex from the index they used.
                _currentIndex = _presenter.GetSerieIndex(_serie);
                RaiseProperties();
                LoadExistentSeriesList();
                SetSeriesATInformation();

                SetModel(_serie);
            }
        }

        /// <summary>
        /// The getter returns 1 when no series is held. The setter looks the id up in the global
        /// list; SingleOrDefault throws if two entries share that id. A missing id creates a new
        /// series with default certification number and dates and marks it new; either way the
        /// result goes through the Serie setter.
        /// </summary>
        public int SerieId
        {
            get
            {
                if (_serie != null)
                    return _serie.Id;
                return 1;
            }
            set
            {
                var serie = GlobalVars.GlobalListXConfigDocumentsSeries.SingleOrDefault(x => x.Id == value);
                if (serie == null)
                {
                    serie = new XConfigDocumentsSeriesBE();
                    serie.Id = value;
                    // Parses the certificate constant with Convert.ToInt32, which throws if the
                    // constant is not a valid integer.
                    serie.CertificationNumber = Convert.ToInt32(Constant.SoftwareCertificateNumber);
                    serie.InitialDate = (DateTime)Framework.Date.MinValue;
                    // Uses the same midnight 31/12/9999 value the Serie setter normalises to, so
                    // new series satisfy the InitialDate <= FinalDate check in CanSaveSerie.
                    serie.FinalDate = new DateTime(9999, 12, 31);
                    WhithoutDocuments = true;
                    _isnew = true;
                }
                else
                {
                    _isnew = false;
                }

                // The Serie setter copies the entity, so the object built above is not the one
                // kept in _serie.
                Serie = serie;

                IsBeingEdited = false;

                if (this.Permission.Any)
                    CheckModelEdition(serie.Id);

                RaiseProperties();
            }
        }

        public string[] CAEREV4
        {
            // CAE values for the client's country, returned in the dictionary's own enumeration
            // order.
            get { return XConfigDocumentsSeriesBE.CAE((CountryCode)SolroMex.ClientCountryCode).Values.ToArray(); }
        }

        public override string ColumnGenerator
        {
            get
            {
                return "columnGeneratorStyleWithWidth";
            }
        }

        public override void SaveEntity(CommandParameter param)
        {
            bool permission = true;

            if (_isnew)
                permission = SystemSettings.CurrentUser.CheckActionPermission($"{typeof(XConfigDocumentsSeriesViewModel).Name}.new");
            else
                permission = SystemSettings.CurrentUser.CheckActionPermission($"{typeof(XConfigDocumentsSeriesViewModel).Name}.edit");

            if (!permission)
            {
                if (_isnew)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35806), Language.Translate(35807));
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35806), Language.Translate(35808));
                return;
            }

            string status = CanSaveSerie();

            // Origin 5 combined with offline appends the same message used below for listed
            // numbers.
            if (Serie.SourceBilling == 5 && Serie.Offline == true)
            {
                status += Language.Translate(42823);
            }

            // A certification number of 0 is always rejected, whatever the origin.
            if (Serie.CertificationNumber == 0)
            {
                status += Language.Translate(40787);
            }

            if(Serie.SourceBilling == (int)RalnoRa.Utils.SourceBilling.I)
            {
                if(_certificationApplicationFromList == 0)
                {
                    if (SolroMex.ClientCountryCode == (int)CountryCode.Angola)
                    {
                        if (_certificationApplicationAO.ContainsKey(Serie.CertificationNumber))
                        {
                            status += Language.Translate(42823);
                        }
                    }
                    else
                    {
                        if (_certificationApplicationPT.ContainsKey(Serie.CertificationNumber))
                        {
                            status += Language.Translate(42823);
                        }
                    }
                }
                else
                {
                    if(SolroMex.ClientCountryCode == (int)CountryCode.Angola)
                    {
                        if (!_certificationApplicationAO.ContainsKey(Serie.CertificationNumber))
                        {
                            status += Language.Translate(42825);
                        }
                    }
                    else
                    {
                        if (!_certificationApplicationPT.ContainsKey(Serie.CertificationNumber))
                        {
                            status += Language.Translate(42825);
                        }
                    }
                }               
            }
            else
            {
                if(_certificationApplicationFromList == 0)
                {
                    status += Language.Translate(42826); 
                }
                else
                {
                    if(SolroMex.ClientCountryCode == (int)CountryCode.Angola)
                    {
                        if (!_certificationApplicationAO.ContainsKey(Serie.CertificationNumber))
                        {
                            status += Language.Translate(42825);
                        }
                    }
                    else
                    {
                        if (!_certificationApplicationPT.ContainsKey(Serie.CertificationNumber))
                        {
                            status += Language.Translate(42825);
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(status))
            {
                try
                {
                    MessageResult updateResult = MessageResult.None;

                    // ExtraData "onClose" marks a save triggered while closing the view. It
                    // suppresses the confirmation question and counts as a Yes.
                    string onCloseParam = string.Empty;
                    try
                    {
                        // ToString on the extra data is inside its own try, so a failing
                        // conversion just leaves the parameter empty and the save continues.
                        if (param != null && param.ExtraData != null)
                        {
                            onCloseParam = param.ExtraData.ToString();
                        }
                    }
                    catch
                    {
                        // continua
                    }

                    if (!_isnew)
                    {
                        // Only existing series are asked for confirmation, and only when the
                        // user's preference asks for it and the view is not closing.
                        if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && onCloseParam != "onClose")
                        {
                            updateResult = MessageDispatcher.Show(Language.Translate(35800), Language.Translate(35801),
                            MessageButton.YesNo, MessageImage.Question);
                        }
                    }

                    if (onCloseParam == "onClose")
                    {
                        updateResult = MessageResult.Yes;
                    }

                    // Saving proceeds for new series, after a Yes, or when the preference is off.
                    // A No ends the method without any message.
                    if (_isnew || updateResult == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                    {
                        var response = Validate(param);
                        // The base Validate must succeed and the presenter must report success.
                        // Otherwise OnResponseUnsuccess gets the validation response, even when it
                        // was the presenter save that failed.
                        if (response.Success && _presenter.Save(_serie, _isnew))
                        {
                            OnResponseSuccess();

                            if (_isnew)
                            {
                                MessageDispatcher.ViewMessage(Language.Translate(35802), Language.Translate(35803, SerieId.ToString()));
                                // Once saved, the series is in the list, so its index is
                                // recomputed. _isnew is cleared before the communication offer,
                                // which relies on that state.
                                _currentIndex = _presenter.GetSerieIndex(_serie);
                                _isnew = false;

                                // The gates mirror CommunicationSeries (subscription, program
                                // line, consultation mode) and the inactive and origin-Z checks of
                                // CanExecuteOpCommunicationSerie, but the country is tested by its
                                // numeric code here.
                                if (SolroMex.ClientCountryCode == 351 && SolroMex.IsSubscription && SolroMex.XDProgramLine != XDProgLine.Work && !GlobalVars.ConsultationMode && !_serie.Inactive && _serie.SourceBilling != (int)RalnoRa.Utils.SourceBilling.Z)
                                {
                                    if (MessageDispatcher.Show("Deseja comunicar a série que acabou de criar?", "Comunicar Série", MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
                                    {
                                        if (MainWindowViewModel.ShowNewSeriesCommunicationRequest != null)
                                            MainWindowViewModel.ShowNewSeriesCommunicationRequest.Invoke(this, new SeriesCommunicationEventArgs(_serie));

                                        RaiseRefreshData();
                                    }
                                }
                            }
                            else
                                MessageDispatcher.ViewMessage(Language.Translate(35802), Language.Translate(35804, SerieId.ToString()));

                            // When a replacement series is set and starts after this one ends, the
                            // user is offered to move its start back to this series' final date.
                            // For example, if this series ends 31/12 and the replacement starts
                            // 15/01, the replacement's InitialDate becomes 31/12. The global-list
                            // instance is changed in place and saved as an existing series.
                            if(_serie.NewSerieId > 0)
                            {
                                var nextSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == _serie.NewSerieId);
                                if(nextSerie != null)
                                {
                                    if(nextSerie.InitialDate > _serie.FinalDate)
                                    {
                                        if(MessageDispatcher.Show(string.Format(Language.Translate(45796),nextSerie.Description, _serie.Description,nextSerie.InitialDate.ToString("dd/MM/yyyy"),_serie.FinalDate.ToString("dd/MM/yyyy")), Language.Translate(41905), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
                                        {
                                            nextSerie.InitialDate = _serie.FinalDate;
                                            _presenter.Save(nextSerie, false);
                                        }
                                    }  
                                }
                            }

                            // Runs after both the new and the update branch, so the base model,
                            // the view data and the saved-entity hook all see the persisted copy.
                            SetModel(_serie);
                            RaiseRefreshData();
                            OnEntitySaved(_serie);
                        }
                        else
                            OnResponseUnsuccess(response);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35805), status);
                return;
            }
        }
        /// <summary>
        /// Requires the documents module and lets the base CanCloseRecord veto leaving the current
        /// record. The order of steps matters. SerieId with the next free id misses the global
        /// list, builds a defaulted entity and routes it through the Serie setter, which replaces
        /// the object created first and recomputes _currentIndex. The certification number and
        /// dates are then set on that copy before notifications and SetModel.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            if (!CanChangeDocumentSeries)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42827));
                return;
            }

            if (!this.CanCloseRecord())
                return;

            try
            {
                _serie = new XConfigDocumentsSeriesBE();
                _isnew = true;
                WhithoutDocuments = true;
                _currentIndex = _presenter.LastSerieIndex + 1;
                SerieId = _presenter.GetNextFreeSerieId();
                // Writes the number directly without touching the list selection. The
                // RaiseProperties that follows makes bindings re-read the list, and that read
                // re-selects the entry matching this number.
                CertificationApplication = Convert.ToInt32(Constant.SoftwareCertificateNumber);
                _serie.InitialDate = (DateTime)Framework.Date.MinValue;
                _serie.FinalDate = new DateTime(9999, 12, 31);
                RaiseProperties();
                SetModel(_serie);
                // Runs after SetModel so the extra-field records are created for the model that
                // was just set.
                this.NewExtraFieldsRegistries();
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Checks three gates in turn: the documents module, the delete action permission and
        /// CanDeleteSerie. Only when the presenter reports a successful delete are the extra-field
        /// records removed, the list refreshed, the model cleared and the view closed. A false
        /// result leaves the view open without a message.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            if (!CanChangeDocumentSeries)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42827));
                return;
            }

            if (!SystemSettings.CurrentUser.CheckActionPermission($"{typeof(XConfigDocumentsSeriesViewModel).Name}.delete"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35806), Language.Translate(35810));
                return;
            }

            string status = CanDeleteSerie();

            if (string.IsNullOrEmpty(status))
            {
                try
                {
                    if (_presenter.Delete(_serie))
                    {
                        this.DeleteExtraFieldsRegistries();
                        RaisePropertyChanged(Constant.BindingsProperty.Serie);
                        RaiseRefreshData();
                        SetModel(null);
                        CloseView(param);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35809), status);
                return;
            }
        }

        /// <summary>
        /// Reports false whenever the documents module is inactive, whatever the stored flag, so
        /// controls bound to it stay disabled without that license.
        /// </summary>
        public bool WhithoutDocuments
        {
            get
            {
                if(!CanChangeDocumentSeries)
                {
                    return false;
                }
                return _whithoutDocuments;
            }
            set
            {
                _whithoutDocuments = value;
                RaisePropertyChanged(Constant.BindingsProperty.WhithoutDocuments);

            }
        }

        /// <summary>
        /// Offline state may change only while the series has no documents, the module is active
        /// and no terminal is associated with the series id.
        /// </summary>
        public bool CanChangeOfflineState
        {
            get
            {
                return WhithoutDocuments && !_presenter.HasAssociatedTerminal(_serie.Id);
            }
        }

        public override XConfigDocumentsSeriesBE Model
        {
            get { return _serie; }
        }

        public override PresenterBase<XConfigDocumentsSeriesBE> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(XConfigDocumentsSeriesBE); }
        }

        public override string Title
        {
            get
            {
                if (_serie != null)
                    return RalnoRa.GC.Core.Utils.Utils.SetTitle(_isnew, Language.Translate(35811), Language.Translate(10449) + ": " + _serie.Description);
                return string.Empty;
            }
        }

        /// <summary>
        /// Save and delete are enabled when their status strings are empty. Navigation is disabled
        /// at a list edge or on an empty list unless the series is new. For example, with
        /// LastSerieIndex 4 and _currentIndex 4, "next" and "last" are enabled only for a new
        /// series, while "previous" and "first" stay enabled. Any other action is always enabled.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                switch (param.Action)
                {
                    case "save":
                        return string.IsNullOrEmpty(CanSaveSerie());
                    case "delete":
                        return string.IsNullOrEmpty(CanDeleteSerie());
                    case "next":
                        // A new series counts as off the list end, so this exception lets the user
                        // leave it by navigating even though its index is at or past the end.
                        return (_currentIndex >= _presenter.LastSerieIndex || _presenter.LastSerieIndex < 0) ? _isnew : true;
                    case "previous":
                        return (_currentIndex <= 0 || _presenter.LastSerieIndex < 0) ? _isnew : true;
                    case "first":
                        return (_currentIndex <= 0 || _presenter.LastSerieIndex < 0) ? _isnew : true;
                    case "last":
                        return ((_currentIndex < _presenter.LastSerieIndex && _presenter.LastSerieIndex >= 0) ? true : (_isnew ? true : false));
                    default:
                        return true;
                }
            }
            else
                return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return (PresenterBase)_presenter; }
        }

        public override object BaseModel
        {
            get
            {
                return _serie;
            }
        }

        /// <summary>
        /// The key is cast to string, so a non-string key throws InvalidCastException and is
        /// reported as false. Otherwise the result is true only for a saved series whose id text
        /// equals the key, and only when the user holds any permission.
        /// </summary>
        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                string keyID = (string)KeyId;
                string serieID = _serie.Id.ToString();

                return (_serie != null && !_isnew && serieID == keyID && this.Permission.Any);

            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Concatenates one translated message per failing rule; an empty result means the delete
        /// may proceed. It reads the raw documents flag, not the module-aware getter.
        /// </summary>
        private string CanDeleteSerie()
        {
            string status = string.Empty;

            if (!_whithoutDocuments)
                status = status + Language.Translate(35812);

            if (_isnew)
                status = status + Language.Translate(35813);

            if (GlobalVars.IsOffline)
                status += Language.Translate(38543);

            return status;
        }

        /// <summary>
        /// The save rules are a non-empty description, an origin that is not negative, an online
        /// session and an initial date not after the final date. Several failures add up into one
        /// string, and an empty result enables the save command.
        /// </summary>
        private string CanSaveSerie()
        {
            string status = string.Empty;

            if (string.IsNullOrEmpty(Serie.Description))
                status = status + Language.Translate(35814);

            if (Serie.SourceBilling < 0)
                status = status + Language.Translate(35815);

            if (GlobalVars.IsOffline)
                status += Language.Translate(38543);
            
            if(Serie.InitialDate > Serie.FinalDate)
                status += Language.Translate(41744); //datas inválidas

            return status;
        }
        /// <summary>
        /// True for series other than id 1 that have documents and an associated terminal.
        /// </summary>
        private bool CanEditOffline
        {
            get
            {
                return _serie.Id != 1 && !_whithoutDocuments && _presenter.HasAssociatedTerminal(_serie.Id);
            }
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }


        /// <summary>
        /// Returns a single key element: the model's id as text, or an empty string when no model
        /// is held.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if (Model != null)
                    return new string[] { Model.Id.ToString() };
                return new string[] { "" };
            }
        }
        public override Type ModelKeyType
        {
            get
            {
                return this.Model.Id.GetType();
            }
        }
        public override String ModelKeyString
        {
            get
            {
                return this.Model.Id.ToString();
            }
        }

        /// <summary>
        /// A number typed by hand is allowed only for origin I (integrated: the POS documents) with the per-series entry
        /// (0) selected.
        /// </summary>
        public bool CanEditCertificationApplication
        {
            get
            {
                // On top of the origin-I and per-series conditions stated above, the change
                // permission must hold: the documents module is active and the series has no
                // documents or still has number 0.
                return CanChangeCertificationApplication && ((Serie.SourceBilling == (int)RalnoRa.Utils.SourceBilling.I) && (CertificationApplicationFromList == 0));
            }
        }
        /// <summary>
        /// Writes straight to the working copy's number and does not change the list selection; the
        /// selection only follows the number the next time the list is read.
        /// </summary>
        public int CertificationApplication
        {
            get 
            { 
                return Serie.CertificationNumber; 
            }
            set 
            {  
                Serie.CertificationNumber = value;
                RaisePropertyChanged(Constant.BindingsProperty.CertificationApplication);
            }
        }
        /// <summary>
        /// If the value is a key of the last built list, it becomes the selection and is copied to
        /// the number, except when 0 is chosen on an existing series, where the typed number is
        /// kept. If the key is absent, a new series takes the list's first entry as both selection
        /// and number. An existing series falls back to 0 and keeps its number.
        /// </summary>
        public int CertificationApplicationFromList
        {
            get 
            { 
                return _certificationApplicationFromList; 
            }
            set 
            {
                if(_certificationApplicationList.Exists(x => x.Key == value))
                {
                    _certificationApplicationFromList = value;
                    if(value != 0)
                    {
                        CertificationApplication = value;
                    }
                    else if(IsNew)
                    {
                        CertificationApplication = value;
                    }
                }
                else
                {
                    if (IsNew)
                    {
                        var first = _certificationApplicationList.FirstOrDefault();
                        // default(KeyValuePair) has key 0 and a null label, so this test detects
                        // an empty list; a real key-0 entry differs from it because it has a
                        // label.
                        if (!first.Equals(default(KeyValuePair<int, string>)))
                        {
                            _certificationApplicationFromList = first.Key;
                            CertificationApplication = first.Key;
                        }
                        else
                            _certificationApplicationFromList = 0;
                    }
                    else
                        _certificationApplicationFromList = 0;
                }

                RaisePropertyChanged(Constant.BindingsProperty.CertificationApplicationFromList);
                RaisePropertyChanged(Constant.BindingsProperty.CanEditCertificationApplication);
            } 
        }
        public List<KeyValuePair<int, string>> CertificationApplicationList
        {
            get
            {
                // A fresh list is built on every read; the field keeps it for the setter and the
                // indexer.
                _certificationApplicationList = new List<KeyValuePair<int, string>>();
                if (SolroMex.ClientCountryCode == (int)CountryCode.Angola )
                {
                    _certificationApplicationList.AddRange(_certificationApplicationAO);
                }
                else
                {
                    _certificationApplicationList.AddRange(_certificationApplicationPT);
                }

                // The key 0 entry, for a certification number set per series, exists only for
                // origin I (integrated, the POS documents). The list must be complete before the next line, because that
                // setter checks membership against it.
                if(Serie.SourceBilling == (int)RalnoRa.Utils.SourceBilling.I)
                {
                    _certificationApplicationList.Add(new KeyValuePair<int, string>(0, (Language.Translate(40786))));
                }
                
                // Reading the list also re-selects the entry for the current number. For example,
                // a number of 0 on a non-I origin is not in the list: a new series then takes the
                // first application and its number, while an existing one selects 0.
                CertificationApplicationFromList = Serie.CertificationNumber;

                return _certificationApplicationList;
            }     
        }
        public string CertificationApplicationHolder
        {
            get 
            {
                return Serie.CertificationApplicationHolder;              
            }
        }
        public bool CertificationApplicationRequired
        {
            get
            {
                // Required for Portugal and Angola clients, unless the global retail certification
                // mode is on.
                return ((SolroMex.ClientCountryCode == (int)CountryCode.Portugal || SolroMex.ClientCountryCode == (int)CountryCode.Angola) && !GlobalVars.XDRetailCertificationMode);
            }
        }
        public bool CanChangeCertificationApplication
        {
            get
            {
                if (!CanChangeDocumentSeries)
                {
                    return false;
                }

                // Queries the document provider on every read. The number stays editable while the
                // series has no documents, or while it is still 0 so a missing number can be
                // supplied later.
                return !new DocumentSeriesProvider().HasDocuments(Serie.Id) || Serie.CertificationNumber == 0;
            }
        }
        public bool SpanishLicense
        {
            get
            {
                return SolroMex.ClientCountryCode == (int)CountryCode.Spain;
            }
        }

        /// <summary>
        /// Sample texts the view can offer as starting points for the consumer dispute-resolution
        /// notice.
        /// </summary>
        public string SugestedRALExample1
        {
            get
            {
                return "Empresa aderente do Centro de Arbitragem XXX, com os seguintes contatos…\r\n" +
                        "Em caso de litígio o consumidor pode recorrer a esta Entidade de Resolução de Litígios.\r\n" +
                        "Mais informações em Portal do Consumidor www.consumidor.pt.";
            }
        }

        public string SugestedRALExample2
        {
            get
            {
                return "Em caso de litígio o consumidor pode recorrer a uma Entidade de Resolução Alternativa de Litígios de consumo: nome(s) e contato(s).\r\n" +
                        "Mais informações em Portal do Consumidor www.consumidor.pt.";
            }
        }

        public string RalTranslate
        {
            get { return "RAL (Resolução Alternativa de Litígios de Consumo)"; }
        }

        /// <summary>
        /// The IsNew property reads and writes the same _isnew field used throughout this class.
        /// </summary>
        public override bool IsNew
        {
            get
            {
                return _isnew;
            }
            protected set
            {
                _isnew = value;
            }
        }

        /// <summary>
        /// These auto-properties do not notify on their own; SetSeriesATInformation sets both and
        /// raises their notifications by name.
        /// </summary>
        public string SeriesATInformation { get; set; }
        public string SeriesATInformationColor { get; set; }
        /// <summary>
        /// New series, or series with no communicated counters, get the "none communicated" text.
        /// Otherwise the number of counters is compared with the number of distinct invoice types
        /// among the document types for which IsATCUDDocument is true. Equal counts give the "all
        /// communicated" text; otherwise the communicated types are listed. Only counts are
        /// compared, not which types they are. For example, two counters out of three types give
        /// "Com documentos comunicados à AT: A, B.".
        /// </summary>
        private void SetSeriesATInformation()
        {
            var info = "";
            if (_isnew)
            {
                info = "Nenhum documento comunicado à AT.";
                SeriesATInformationColor = "#FFBD651B";
            }
            else
            {
                var counters = _counterProvider.GetAllSerieCommunicated(_serie.Id);
                if (counters.Count >= 1)
                {
                    HashSet<string> docsTypes = new HashSet<string>();
                    foreach (var item in GlobalVars.GlobalListXConfigDocumentsTypes.Where(x => x.IsATCUDDocument()).ToList())
                    {
                        if (!docsTypes.Contains(item.InvoiceType))
                            docsTypes.Add(item.InvoiceType);
                    }
                    if (counters.Count == docsTypes.Count)
                    {
                        info = "Todos os documentos comunicados à AT.";
                        SeriesATInformationColor = "#FF5BDC33";
                    }
                    else
                    {
                        info = "Com documentos comunicados à AT: ";
                        foreach (var item in counters)
                        {
                            info += item.DocumentTypeEntity.InvoiceType + ", ";
                        }
                        // Drops the trailing ", " left by the loop; the list is non-empty here
                        // because counters held at least one item.
                        info = info.Substring(0, info.Length - 2);
                        info += ".";

                        SeriesATInformationColor = "#FFE7E874";
                    }

                }
                else
                {
                    info = "Nenhum documento comunicado à AT.";
                    SeriesATInformationColor = "#FFBD651B";
                }
            }
            SeriesATInformation = info;
            RaisePropertyChanged("SeriesATInformation");
            RaisePropertyChanged("SeriesATInformationColor");
        }

        public string ReplaceInfo
        {
            get
            {
                var replaceInfo = "";
                if(_serie.NewSerieId > 0)
                {
                    // Formats the final date as dd/MM/yyyy together with this series' id and the
                    // replacement id; the text stays empty when no replacement is set.
                    replaceInfo = string.Format(Language.Translate(45795),_serie.FinalDate.ToString("dd/MM/yyyy"), _serie.Id, _serie.NewSerieId);
                }
                return replaceInfo;
            }
        }

        public bool ReplaceInfoVisible
        {
            get
            {
                return _serie.NewSerieId > 0;
            }
        }
        #endregion Properties

        #region Implementation of IDataErrorInfo

        public string Error
        {
            get
            {
                // No object-level error is ever reported; per-field errors come from the indexer.
                return "";
            }
        }
        /// <summary>
        /// Only the CertificationApplication column is checked. For origin I (the POS documents) with the per-series
        /// entry, a number equal to a listed application's number is flagged, and the per-series
        /// entry's label is added when the list holds it. Null means no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == Constant.BindingsProperty.CertificationApplication)
                {
                    if ((Serie.SourceBilling == (int)RalnoRa.Utils.SourceBilling.I ) && (_certificationApplicationFromList == 0))
                    {
                        //Certificação por série
                        if (SolroMex.ClientCountryCode == (int)CountryCode.Angola)
                        {
                            if (_certificationApplicationAO.ContainsKey(Serie.CertificationNumber))
                            {
                                var msg = Language.Translate(42828) + " \"" + _certificationApplicationAO[Serie.CertificationNumber] + "\"";
                                // The label comes from the last built list, so it is added only
                                // when the most recent read of CertificationApplicationList
                                // included the key-0 entry.
                                var found = _certificationApplicationList.FirstOrDefault(x => x.Key == 0);
                                if (!found.Equals(default(KeyValuePair<int, string>)))
                                {
                                    msg += " " + Language.Translate(42829) + " \"" + found.Value + "\"";
                                }
                                return msg;
                            }
                        }
                        else
                        {
                            if (_certificationApplicationPT.ContainsKey(Serie.CertificationNumber))
                            {
                                var msg = Language.Translate(42828) + " \"" + _certificationApplicationPT[Serie.CertificationNumber] + "\"";
                                var found = _certificationApplicationList.FirstOrDefault(x => x.Key == 0);
                                if (!found.Equals(default(KeyValuePair<int, string>)))
                                {
                                    msg += " " + Language.Translate(42829) + " \"" + found.Value + "\"";
                                }
                                return msg;
                            }
                        }
                    }
                }

                return null;
            }
        }
        #endregion
        #region ViewModelBase
        /// <summary>
        /// Raising CertificationApplicationList makes bindings re-read that getter, which rebuilds
        /// the list and re-selects the entry by number. That read comes before the selection and
        /// number notifications, so those then report the synchronised values.
        /// </summary>
        protected override void RaiseProperties()
        {
            RaisePropertyChanged(Constant.BindingsProperty.Title);
            RaisePropertyChanged(Constant.BindingsProperty.Serie);
            RaisePropertyChanged(Constant.BindingsProperty.SerieFinalDate);
            RaisePropertyChanged(Constant.BindingsProperty.SerieNewSerieId);
            RaisePropertyChanged(Constant.BindingsProperty.SerieId);
            RaisePropertyChanged(Constant.BindingsProperty.WhithoutDocuments);
            RaisePropertyChanged(Constant.BindingsProperty.SourceBilling);
            RaisePropertyChanged(Constant.BindingsProperty.CertificationApplicationList);
            RaisePropertyChanged(Constant.BindingsProperty.CertificationApplicationFromList);
            RaisePropertyChanged(Constant.BindingsProperty.CertificationApplication);
            RaisePropertyChanged(Constant.BindingsProperty.CertificationApplicationRequired);
            RaisePropertyChanged(Constant.BindingsProperty.CanChangeCertificationApplication);
            RaisePropertyChanged(Constant.BindingsProperty.CanChangeOfflineState);
            RaisePropertyChanged(Constant.BindingsProperty.CanEditCertificationApplication);
            RaisePropertyChanged(Constant.BindingsProperty.ReplaceInfo);
            RaisePropertyChanged(Constant.BindingsProperty.ReplaceInfoVisible);
        }
        /// <summary>
        /// Bounds for the date pickers. MaxDate equals the midnight 31/12/9999 value the Serie
        /// setter normalises final dates to.
        /// </summary>
        public DateTime MinDate
        {
            get
            {
                return DateTime.MinValue;
            }
        }
        public DateTime MaxDate
        {
            get
            {
                return new DateTime(9999, 12, 31);
            }
        }

        /// <summary>
        /// Only series entities are accepted; they are routed through the Serie setter so they are
        /// copied and recomputed like any other assignment. Other model types are ignored.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is XConfigDocumentsSeriesBE)
                Serie = (XConfigDocumentsSeriesBE)model;
        }

        /// <summary>
        /// Does nothing on an empty list. Otherwise it loads the series at index 0 through the
        /// Serie setter and then sets the index explicitly.
        /// </summary>
        protected override void NavigateFirst()
        {
            if (_presenter.LastSerieIndex >= 0)
            {
                Serie = _presenter.GetSerieFromGlobalVars(0);
                _currentIndex = 0;
                _isnew = false;
                RaiseProperties();
            }
        }

        /// <summary>
        /// Same as NavigateFirst but uses the presenter's last index.
        /// </summary>
        protected override void NavigateLast()
        {
            if (_presenter.LastSerieIndex >= 0)
            {
                Serie = _presenter.GetSerieFromGlobalVars(_presenter.LastSerieIndex);
                _currentIndex = _presenter.LastSerieIndex;
                _isnew = false;
                RaiseProperties();
            }
        }

        /// <summary>
        /// Steps forward while before the last index. At the end it wraps to the first series, and
        /// on an empty list it does nothing because NavigateFirst also does nothing then.
        /// </summary>
        protected override void NavigateNext()
        {
            if (_presenter.LastSerieIndex >= 0 && _currentIndex < _presenter.LastSerieIndex)
            {
                _currentIndex = _currentIndex + 1;
                // The index is advanced before the series is loaded, and the Serie setter then
                // recomputes it from the loaded series.
                Serie = _presenter.GetSerieFromGlobalVars(_currentIndex);
                _isnew = false;
                RaiseProperties();
            }
            else NavigateFirst();
        }

        /// <summary>
        /// Steps back while past index 0. At the start it wraps to the last series.
        /// </summary>
        protected override void NavigatePrevious()
        {
            if (_presenter.LastSerieIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex = _currentIndex - 1;
                Serie = _presenter.GetSerieFromGlobalVars(_currentIndex);
                _isnew = false;
                RaiseProperties();
            }
            else NavigateLast();
        }

        #endregion ViewModelBase

        #region Disabilitate

        /// <summary>
        /// Documents license gate, read by WhithoutDocuments, CanChangeCertificationApplication,
        /// NewEntity and DeleteEntity.
        /// </summary>
        public bool CanChangeDocumentSeries
        {
            get 
            {
                return SolroMex.IsModuleActive(LicenseModules.Documentos);
            }
        }
        #endregion

        /// <summary>
        /// Cache for the Menu getter; it stays null until the first read triggers CreateMenu.
        /// </summary>
        private MenuGroups _menu;
    }
}
