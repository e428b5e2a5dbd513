/*
 * Edits the shared GlobalVars.GDPR settings in a dialog and sends consent requests to clients or
 * contacts. The constructor builds the widgets in MyBuild and then copies the stored settings into
 * them with LoadConfigToUI; that order matters because the loader writes into widgets the builder
 * creates. LoadUIToConfig copies the widgets back into GlobalVars.GDPR, and the OK, SMS, SMS Link
 * and Email handlers each call it and then save through _configProvider. The lower grid is rebuilt
 * by FilterRadioButton_Toggled from the global entity or contact lists. The rows whose Signed flag
 * is set are the ones the send buttons pass to SensitiveDataManager.
 */
using Gtk;
using System;
using RalnoRa.GC;
using RalnoRa.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business.DataProtectionService;
using System.Collections.Generic;
using XRest.Util;
using RalnoRa.Framework;
using License = RalnoRa.License;

namespace XRest
{
    /// <summary>
    /// Reads and writes GlobalVars.GDPR directly, so every assignment made by LoadUIToConfig or
    /// LoadConfigToUI is visible to the rest of the program at once, before any save.
    /// </summary>
    public class GDPRConfigUI : CommonFormUI
    {
        private Gtk.Window _parentWindow;

        private DataProtectionServiceManager _dataProtectionServiceManager;
        
        /// <summary>
        /// Rows are PersonalDataHolder wrappers built in FilterRadioButton_Toggled; the Signed
        /// column is the per-row selection that GetPersonalDataContactsList reads.
        /// </summary>
        private XDctrListView<PersonalDataHolder> _entityGrid;
        private EntryXD entryBusinessName;
        private CheckButton cbFunctionLog;
        private CheckButton cbOperationLog;
        private ComboBoxXD comboPasswordSecurityLevel;
        /// <summary>
        /// Pairs with entryBackupPassword, but no handler links them: the box does not enable or
        /// disable the entry, and both are copied to GDPR independently.
        /// </summary>
        private CheckButton cbUseBackupuPassword;
        private EntryXD entryBackupPassword;
        /// <summary>
        /// The five question check boxes and entries work in pairs; LoadUIToConfig and
        /// LoadConfigToUI map pair n to the key 2^(n-1) in GDPR.Questions.
        /// </summary>
        private CheckButton cbQuestion1;
        private EntryXD entryQuestion1;
        private CheckButton cbQuestion2;
        private EntryXD entryQuestion2;
        private CheckButton cbQuestion3;
        private EntryXD entryQuestion3;
        private CheckButton cbQuestion4;
        private EntryXD entryQuestion4;
        private CheckButton cbQuestion5;
        private EntryXD entryQuestion5;
        /// <summary>
        /// Default for the Signed column: when active, every row with an email or a mobile number
        /// starts selected.
        /// </summary>
        private CheckButton _ckActivateAll;
        /// <summary>
        /// Chooses the source list: clients from GlobalListEntity or contacts from
        /// GlobalListAllEntityContacts.
        /// </summary>
        private RadioButton _entityFilterRadioButton;
        private RadioButton _contactsFilterRadioButton;
        private RadioButton _allRadioButton;
        /// <summary>
        /// The three consent-status filter radios share one group.
        /// </summary>
        private RadioButton _onlyNotRespondRadioButton;
        private RadioButton _onlyNotSendRadioButton;
        private List<string> _comunicationMessageList = new List<string>();

        /// <summary>
        /// Saves GlobalVars.GDPR on OK and before each send, and is given GlobalVars.GDPR through
        /// Fill on Cancel.
        /// </summary>
        RalnoRa.Data.ConfigProvider _configProvider = new RalnoRa.Data.ConfigProvider();
        /// <summary>
        /// LoadConfigToUI must follow MyBuild, because it writes into the widgets MyBuild creates
        /// and would meet null fields otherwise.
        /// </summary>
        public GDPRConfigUI(Gtk.Window parent) : base(parent, 1024, 768, "GDPR", Language.Translate(39917))
        {
            _parentWindow = parent;
            _configProvider = new RalnoRa.Data.ConfigProvider();
            _dataProtectionServiceManager = new DataProtectionServiceManager();
            this.Initialize(CommonFormUI.FormType.OkCancelForm, true);
            MyBuild();
            LoadConfigToUI();
        }

        /// <summary>
        /// Lays out a general settings frame and a questions frame side by side at the top, with
        /// the consent-request grid, its filters and its send buttons below. Any exception while
        /// building is logged and swallowed, so the form still opens with whatever widgets were
        /// built before the failure.
        /// </summary>
        private void MyBuild()
        {
            try
            {
                var vBoxMain = new VBox(false, 5);
                this.Content.PackStart(vBoxMain, true, true, 0);

                var hBoxTemplate = new HBox(false, 5);
                vBoxMain.PackStart(hBoxTemplate, false, false, 0);

                var frameGeral = GetNewFrame(Language.Translate(4033), SkinUtilsUI.Font.FontSize.H2);
                hBoxTemplate.PackStart(frameGeral, false, false, 0);

                var vBoxForm = new VBox(false, 5) { BorderWidth = 5 };
                frameGeral.Add(vBoxForm);

                // Shared width for the left-hand labels, so the controls in the general frame line
                // up.
                int labelWidth = 170;

                var hBoxBusinessName = new HBox(false, 5);
                vBoxForm.PackStart(hBoxBusinessName, false, true, 0);
                hBoxBusinessName.PackStart(GetNewLabel(Language.Translate(42613), labelWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);//42613 - Nome de Referência
                entryBusinessName = GetNewEntryText("", 150, 100);
                // The business name, both log switches and the operation-log button are editable
                // only when SolroMex.IsModuleActive reports the Water module. They still show the
                // loaded values either way, and LoadUIToConfig still writes them back.
                entryBusinessName.Sensitive = SolroMex.IsModuleActive(License.LicenseModules.Water);
                hBoxBusinessName.PackStart(entryBusinessName, false, true, 0);

                HBox hBoxFunctionLog = new HBox(false, 5);
                vBoxForm.PackStart(hBoxFunctionLog, false, true, 0);
                hBoxFunctionLog.PackStart(GetNewLabel(Language.Translate(42614), labelWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);//42614 - Registar log Funções
                cbFunctionLog = GetNewCheckBox("", 15, true);
                cbFunctionLog.Sensitive = SolroMex.IsModuleActive(License.LicenseModules.Water);
                hBoxFunctionLog.PackStart(cbFunctionLog, false, true, 0);

                var hBoxOperationLog = new HBox(false, 5);
                vBoxForm.PackStart(hBoxOperationLog, false, true, 0);
                hBoxOperationLog.PackStart(GetNewLabel(Language.Translate(42615), labelWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);//42615 - Registar log Operações
                cbOperationLog = GetNewCheckBox("", 15, true);
                cbOperationLog.Sensitive = SolroMex.IsModuleActive(License.LicenseModules.Water);
                hBoxOperationLog.PackStart(cbOperationLog, false, true, 0);

                // Opens the operation-log settings window; see ButtonOperationConfigClicked.
                XDctrButtonWT buttonOperationConfig = GetNewButton(Language.Translate(314), -1, ButtonType.Add);
                buttonOperationConfig.HeightRequest = 26;
                buttonOperationConfig.Sensitive = SolroMex.IsModuleActive(License.LicenseModules.Water);
                buttonOperationConfig.Clicked += ButtonOperationConfigClicked;
                hBoxOperationLog.PackEnd(buttonOperationConfig, true, true, 0);

                var hBoxPasswordLevel = new HBox(false, 5);
                vBoxForm.PackStart(hBoxPasswordLevel, false, true, 0);
                hBoxPasswordLevel.PackStart(GetNewLabel(Language.Translate(42616), labelWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, true, 0);//42616 - Nível de Segurança das Passwords
                // The item index is what LoadUIToConfig casts to PasswordScore and LoadConfigToUI
                // reads back. The five labels must therefore stay in the enum's value order, with
                // index 0 meaning none and 4 meaning very strong.
                comboPasswordSecurityLevel = GetNewComboXD(150, new string[] { Language.Translate(42617), Language.Translate(42618), Language.Translate(42619), Language.Translate(42620), Language.Translate(42621) });//42617 - Nenhum | 42618 - Fraco | 42619 - Moderado | 42620 - Forte | 42621 - Muito Forte
                hBoxPasswordLevel.PackStart(comboPasswordSecurityLevel, false, true, 0);


                HBox hBoxUseBackuprPassword = new HBox(false, 5);
                vBoxForm.PackStart(hBoxUseBackuprPassword, false, true, 0);
                hBoxUseBackuprPassword.PackStart(GetNewLabel(Language.Translate(42623), labelWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);//42623 - Usar Password diferente nos backups
                cbUseBackupuPassword = GetNewCheckBox("", 15, true);
                hBoxUseBackuprPassword.PackStart(cbUseBackupuPassword, false, true, 0);

                var hBoxBackupPassword = new HBox(false, 5);
                vBoxForm.PackStart(hBoxBackupPassword, false, true, 0);
                hBoxBackupPassword.PackStart(GetNewLabel(Language.Translate(42624), labelWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, true, 0);//42624 - Password de Backup
                entryBackupPassword = GetNewEntryText("", 150, 15);
                // Masks the backup password while it is typed; LoadUIToConfig copies the text as
                // entered into GDPR.BackupPassword.
                entryBackupPassword.Visibility = false;
                entryBackupPassword.InvisibleChar = '●';
                hBoxBackupPassword.PackStart(entryBackupPassword, false, true, 0);

                var frameQuestions = GetNewFrame(Language.Translate(42626), SkinUtilsUI.Font.FontSize.H2);//42626 - Perguntas frequentes
                // The whole questions frame follows the same Water module check, so its boxes and
                // entries can't be changed when the module is off.
                frameQuestions.Sensitive = SolroMex.IsModuleActive(License.LicenseModules.Water);
                hBoxTemplate.PackStart(frameQuestions, true, true, 0);

                int labelQuestionWidth = 70;
                var vBoxQuestions = new VBox(false, 10) { BorderWidth = 10 };
                frameQuestions.Add(vBoxQuestions);

                var hBoxQuestion1 = new HBox(false, 5);
                vBoxQuestions.PackStart(hBoxQuestion1, false, false, 0);
                hBoxQuestion1.PackStart(GetNewLabel(Language.Translate(42627) + " 1", labelQuestionWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);//42627	- Pergunta
                cbQuestion1 = GetNewCheckBox("", 20, false);
                // Enables the entry only while its box is checked. An unchecked question keeps its
                // text in the entry, but LoadUIToConfig removes its key.
                cbQuestion1.Clicked += (a, b) => {
                    if (cbQuestion1.Active)
                        entryQuestion1.Sensitive = true;
                    else
                        entryQuestion1.Sensitive = false;
                };
                hBoxQuestion1.PackStart(cbQuestion1, false, false, 0);
                entryQuestion1 = GetNewEntryText("", -1, 200);
                hBoxQuestion1.PackStart(entryQuestion1, true, true, 0);


                // Questions 2 to 5 repeat the pattern of question 1; only the box and entry they
                // bind differ.
                var hBoxQuestion2 = new HBox(false, 5);
                vBoxQuestions.PackStart(hBoxQuestion2, false, false, 0);
                hBoxQuestion2.PackStart(GetNewLabel(Language.Translate(42627) + " 2", labelQuestionWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);//42627	- Pergunta
                cbQuestion2 = GetNewCheckBox("", 20, false);
                cbQuestion2.Clicked += (a, b) => {
                    if (cbQuestion2.Active)
                        entryQuestion2.Sensitive = true;
                    else
                        entryQuestion2.Sensitive = false;
                };
                hBoxQuestion2.PackStart(cbQuestion2, false, false, 0);
                entryQuestion2 = GetNewEntryText("", -1, 200);
                hBoxQuestion2.PackStart(entryQuestion2, true, true, 0);

                var hBoxQuestion3 = new HBox(false, 5);
                vBoxQuestions.PackStart(hBoxQuestion3, false, false, 0);
                hBoxQuestion3.PackStart(GetNewLabel(Language.Translate(42627) + " 3", labelQuestionWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);//42627	- Pergunta
                cbQuestion3 = GetNewCheckBox("", 20, false);
                cbQuestion3.Clicked += (a, b) => {
                    if (cbQuestion3.Active)
                        entryQuestion3.Sensitive = true;
                    else
                        entryQuestion3.Sensitive = false;
                };
                hBoxQuestion3.PackStart(cbQuestion3, false, false, 0);
                entryQuestion3 = GetNewEntryText("", -1, 200);
                hBoxQuestion3.PackStart(entryQuestion3, true, true, 0);

                var hBoxQuestion4 = new HBox(false, 5);
                vBoxQuestions.PackStart(hBoxQuestion4, false, false, 0);
                hBoxQuestion4.PackStart(GetNewLabel(Language.Translate(42627) + " 4", labelQuestionWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);//42627	- Pergunta
                cbQuestion4 = GetNewCheckBox("", 20, false);
                cbQuestion4.Clicked += (a, b) => {
                    if (cbQuestion4.Active)
                        entryQuestion4.Sensitive = true;
                    else
                        entryQuestion4.Sensitive = false;
                };
                hBoxQuestion4.PackStart(cbQuestion4, false, false, 0);
                entryQuestion4 = GetNewEntryText("", -1, 200);
                hBoxQuestion4.PackStart(entryQuestion4, true, true, 0);

                var hBoxQuestion5 = new HBox(false, 5);
                vBoxQuestions.PackStart(hBoxQuestion5, false, false, 0);
                hBoxQuestion5.PackStart(GetNewLabel(Language.Translate(42627) + " 5", labelQuestionWidth, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);//42627	- Pergunta
                cbQuestion5 = GetNewCheckBox("", 20, false);
                cbQuestion5.Clicked += (a, b) => {
                    if (cbQuestion5.Active)
                        entryQuestion5.Sensitive = true;
                    else
                        entryQuestion5.Sensitive = false;
                };
                hBoxQuestion5.PackStart(cbQuestion5, false, false, 0);
                entryQuestion5 = GetNewEntryText("", -1, 200);
                hBoxQuestion5.PackStart(entryQuestion5, true, true, 0);


                // The consent-request panel takes the remaining height and is disabled without the
                // Water module, which also disables every send button inside it. The sync button
                // is packed into ContentButtons instead, so it is not affected.
                Frame panelHorizontal = GetNewFrame(Language.Translate(42631), SkinUtilsUI.Font.FontSize.H2);
                vBoxMain.PackStart(panelHorizontal, true, true, 0);
                panelHorizontal.Sensitive = SolroMex.IsModuleActive(License.LicenseModules.Water);

                VBox vBoxMainContent = new VBox(false, 5) { BorderWidth = 5 };
                panelHorizontal.Add(vBoxMainContent);

                HBox hBoxContent = new HBox();

                VBox vBoxContent = new VBox();

                _ckActivateAll = GetNewCheckBox(Language.Translate(14412), -1, true); //14412 - Todos
                // Set before the Toggled handler is attached, so this first change does not call
                // FilterRadioButton_Toggled while the grid does not exist yet.
                _ckActivateAll.Active = true;
                _ckActivateAll.Toggled += CkActivateAll_Toggled;
                vBoxContent.PackStart(_ckActivateAll, false, false, 0);

                // Each entry is a header and, after the comma, the PersonalDataHolder member shown
                // in that column. The first column has a blank header and shows Signed, the send
                // selection.
                var columns = new string[] { " ,Signed",
                                             Language.Translate(2501) + ",ContactName",//2501 - Nome
                                             Language.Translate(2513) + ",ContactVat",//2513 - NIF
                                             Language.Translate(2508) + ",ContactEmail",//2508 - Email
                                             Language.Translate(31258) + ",ContactMobilePhoneNumber"};//31258 - Telemóvel

                // Starts empty; the rows arrive when the default consent filter is set further
                // down.
                _entityGrid = new XDctrListView<PersonalDataHolder>(new List<PersonalDataHolder>(), columns) { Sortable = true };
                vBoxContent.PackStart(_entityGrid, true, true, 0);

                hBoxContent.PackStart(vBoxContent, true, true, 5);


                var vBoxOptions = new VBox();

                Frame frameFilter = new Frame(Language.Translate(42634)); //42634	- Ver lista de

                // Applies the form font to the frame's title label, taken as its first child.
                SkinUtilsUI.Font.SetLabelFont((frameFilter.Children[0] as Label));
                _entityFilterRadioButton = GetNewRadioButton(Language.Translate(100), -1, true);//100 - Cliente
                // Handlers are attached before the consent radios exist, which is why
                // FilterRadioButton_Toggled null-checks _allRadioButton and its siblings.
                _entityFilterRadioButton.Toggled += FilterRadioButton_Toggled;
                _contactsFilterRadioButton = GetNewRadioButton(Language.Translate(30453), -1, true);//30453	- Contactos                
                _contactsFilterRadioButton.Toggled += FilterRadioButton_Toggled;
                // Joins the contacts radio to the client radio's group so that only one source is
                // active. FilterRadioButton_Toggled treats any state in which the client radio is
                // inactive as contacts.
                _contactsFilterRadioButton.Group = _entityFilterRadioButton.Group;

                var vBoxFilter = new VBox();
                vBoxFilter.PackStart(_entityFilterRadioButton, false, false, 5);
                vBoxFilter.PackStart(_contactsFilterRadioButton, false, false, 5);
                frameFilter.Add(vBoxFilter);
                vBoxOptions.PackStart(frameFilter, false, false, 0);


                Frame frameConsentmentFilter = new Frame(Language.Translate(30336)); //30336	- Filtrar por

                SkinUtilsUI.Font.SetLabelFont((frameConsentmentFilter.Children[0] as Label));
                _allRadioButton = GetNewRadioButton(Language.Translate(14412), -1, true);//14412	- Todos
                _allRadioButton.Toggled += FilterRadioButton_Toggled;
                _onlyNotRespondRadioButton = GetNewRadioButton(Language.Translate(42647), -1, true);//42647	- Só com consentimento por responder | 
                _onlyNotRespondRadioButton.Toggled += FilterRadioButton_Toggled;
                _onlyNotSendRadioButton = GetNewRadioButton(Language.Translate(42648), -1, true);//42648	- Só com consentimento por enviar | 
                _onlyNotSendRadioButton.Toggled += FilterRadioButton_Toggled;

                _onlyNotRespondRadioButton.Group = _allRadioButton.Group;
                _onlyNotSendRadioButton.Group = _allRadioButton.Group;
                // Makes "only not sent" the default filter. The resulting Toggled events run
                // FilterRadioButton_Toggled and fill the grid for the first time.
                _onlyNotSendRadioButton.Active = true;

                var vBoxConsentmentFilter = new VBox();
                vBoxConsentmentFilter.PackStart(_allRadioButton, false, false, 5);
                vBoxConsentmentFilter.PackStart(_onlyNotSendRadioButton, false, false, 5);
                vBoxConsentmentFilter.PackStart(_onlyNotRespondRadioButton, false, false, 5);
                frameConsentmentFilter.Add(vBoxConsentmentFilter);
                vBoxOptions.PackStart(frameConsentmentFilter, false, false, 0);


                hBoxContent.PackStart(vBoxOptions, false, false, 5);

                vBoxMainContent.PackStart(hBoxContent, true, true, 0);

                // In this homogeneous row every packed child gets the same width, which is why
                // placeholders are added below when the SMS buttons are left out.
                HBox hBoxButtons = new HBox(true, 5);
                vBoxMainContent.PackStart(hBoxButtons, false, true, 0);

                // All three send buttons are created up front; which of them are packed depends on
                // the country code below.
                XDctrButtonWT buttonSms = GetNewButton("SMS", -1, ButtonType.SendSms);
                buttonSms.Clicked += this.SmsButtonButton_Clicked;

                XDctrButtonWT buttonSmsLink = GetNewButton("SMS Link", -1, ButtonType.SendSms);
                buttonSmsLink.Clicked += this.SmsLinkbutton_Clicked;

                XDctrButtonWT buttonEmail = GetNewButton("Email", -1, ButtonType.SendSms);
                buttonEmail.Clicked += this.EmailButton_Clicked;
               

                // SMS and SMS Link are packed only when the client country code is 351; for any
                // other code they are built but never shown.
                if (SolroMex.ClientCountryCode == 351) //Só em Portugal pode enviar SMS
                {
                    hBoxButtons.PackStart(buttonSms, false, true, 0);
                    hBoxButtons.PackStart(buttonSmsLink, false, true, 0);
                }
                // For code 55, two empty Fixed widgets take the SMS slots so Email keeps the width
                // it has beside three buttons. Any other code gets neither, and the row holds only
                // Email.
                if (SolroMex.ClientCountryCode == 55) //No Brasil não posso enviar SMS
                {
                    hBoxButtons.PackStart(new Fixed(), false, true, 0);
                    hBoxButtons.PackStart(new Fixed(), false, true, 0);
                }

                // Packed from the end, so it sits last in the row, after the SMS buttons or
                // placeholders.
                hBoxButtons.PackEnd(buttonEmail, false, true, 0);

                // Sync sits in the base form's button row, outside the module-gated panel.
                XDctrButtonWT buttonButtonSync = GetNewButton(Language.Translate(42039), -1, ButtonType.Update);
                buttonButtonSync.Clicked += ButtonButtonSyncAnswersClicked;
                ContentButtons.PackEnd(buttonButtonSync, false, false, 0); 
                                
                // Closing through the window frame destroys the form without saving and without
                // setting Response.
                DeleteEvent += new DeleteEventHandler(OnDeleteEvent);
                ShowAll();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// OK and Cancel call this directly with null arguments after setting Response, so it must
        /// not read args.
        /// </summary>
        protected void OnDeleteEvent (object o, DeleteEventArgs args)
        {
            this.Destroy();
        }

        private void CkActivateAll_Toggled(object sender, EventArgs e)
        {
            FilterRadioButton_Toggled(sender, e);
        }

        /// <summary>
        /// Rebuilds the grid from the shared global lists, using the source radio and the consent
        /// radio. The send and sync handlers call it with null arguments to refresh after their
        /// work, and neither argument is read.
        /// </summary>
        private void FilterRadioButton_Toggled(object sender, EventArgs e)
        {
            List<IPersonalDataHolder> list = new List<IPersonalDataHolder>();

            // Client source: only entities whose Types contains EntityType.Client. The consent
            // radio narrows them by EntityConsentmentStatus, with All meaning NotResponse or
            // NotSend.
            if (_entityFilterRadioButton.Active)
            {
                if (_allRadioButton != null && _allRadioButton.Active)
                {
                    // Client entities with KeyId "0" are always excluded.
                    list.AddRange(GlobalVars.GlobalListEntity.Where(x => x.Types.ContainsKey(EntityType.Client) &&
                    (x.EntityConsentmentStatus == EntityConsentmentState.NotResponse || x.EntityConsentmentStatus == EntityConsentmentState.NotSend) &&
                    x.KeyId != "0"));
                }
                else if (_onlyNotRespondRadioButton != null && _onlyNotRespondRadioButton.Active)
                {
                    list.AddRange(GlobalVars.GlobalListEntity.Where(x => x.Types.ContainsKey(EntityType.Client) &&
                    x.EntityConsentmentStatus == EntityConsentmentState.NotResponse &&
                    x.KeyId != "0"));
                }
                else if (_onlyNotSendRadioButton != null && _onlyNotSendRadioButton.Active)
                {
                    list.AddRange(GlobalVars.GlobalListEntity.Where(x => x.Types.ContainsKey(EntityType.Client) &&
                    x.EntityConsentmentStatus == EntityConsentmentState.NotSend &&
                    x.KeyId != "0"));
                }
            }
            else
            {
                // Contact source: entries of GlobalListAllEntityContacts. The not-responded and
                // not-sent filters also require a non-empty ContactEmail.
                if (_allRadioButton != null && _allRadioButton.Active)
                {
                    list.AddRange(GlobalVars.GlobalListAllEntityContacts.Where(x => (!string.IsNullOrEmpty(x.ContactEmail) && x.EntityConsentmentStatus == EntityConsentmentState.NotResponse) || x.EntityConsentmentStatus == EntityConsentmentState.NotSend));
                }
                else if (_onlyNotRespondRadioButton != null && _onlyNotRespondRadioButton.Active)
                {
                    list.AddRange(GlobalVars.GlobalListAllEntityContacts.Where(x => !string.IsNullOrEmpty(x.ContactEmail) && x.EntityConsentmentStatus == EntityConsentmentState.NotResponse));
                }
                else if (_onlyNotSendRadioButton != null && _onlyNotSendRadioButton.Active)
                {
                    list.AddRange(GlobalVars.GlobalListAllEntityContacts.Where(x => !string.IsNullOrEmpty(x.ContactEmail) && x.EntityConsentmentStatus == EntityConsentmentState.NotSend));
                }
            }

            if(list == null)
                list = new List<IPersonalDataHolder>();
            _entityGrid.ModifyList(list.Select(x => new PersonalDataHolder(x) { Signed = _ckActivateAll.Active ? !String.IsNullOrEmpty(x.ContactEmail) || !String.IsNullOrEmpty(x.ContactMobilePhoneNumber) : false }).ToList());
        }

        
        /// <summary>
        /// Asks for confirmation, then writes the form into GlobalVars.GDPR and saves it before
        /// sending, so the settings are stored even when no row is selected. Only a non-empty
        /// selection reaches SendConsentmentEmails: a true result refreshes the grid and reports
        /// success, and false shows a warning. An empty selection sends nothing and shows nothing.
        /// </summary>
        private void EmailButton_Clicked(XDctrButtonWT button)
        {
            if (MessageDG.ShowQuestionYesNo(this, Language.Translate(10533), Language.Translate(42679)) == MessageDG.MessageResponse.No)//10533 - Confirmação | 42679 - Tem a certeza que pretende enviar os pedidos de consentimento aos clientes selecionados?
                return;

            LoadUIToConfig();
            _configProvider.Save(GlobalVars.GDPR);
            
            var list = GetPersonalDataContactsList();
            
            if (list != null && list.Count > 0)
            {
                if (SensitiveDataManager.SendConsentmentEmails(list))
                {
                    // Rereads the global lists, so the grid shows whatever statuses they hold
                    // after sending.
                    FilterRadioButton_Toggled(null, null);
                    MessageDG.ShowInfo(this, Language.Translate(42682), Language.Translate(42683));//42682 - Sucesso | 42683 - Todos os pedidos de consentimento foram enviados com sucesso.
                }
                else
                    MessageDG.ShowExclamation(this, Language.Translate(42682), Language.Translate(42688));//42682 - Sucesso | 42688 - Ocorreu um erro a enviar pelo menos um dos pedidos de consentimento.
            }
        }

        /// <summary>
        /// Follows the same confirm, save and collect sequence as the email button, but sends
        /// through SendLinkTextMessage. Only a true result refreshes the grid, and no message is
        /// shown in either case.
        /// </summary>
        private void SmsLinkbutton_Clicked(XDctrButtonWT button)
        {
            if (MessageDG.ShowQuestionYesNo(this, Language.Translate(10533), Language.Translate(42679)) == MessageDG.MessageResponse.No)//10533 - Confirmação | 42679 - Tem a certeza que pretende enviar os pedidos de consentimento aos clientes selecionados?
                return;

            LoadUIToConfig();
            _configProvider.Save(GlobalVars.GDPR);

            var list = GetPersonalDataContactsList();

            if (list != null && list.Count > 0 && SensitiveDataManager.SendLinkTextMessage(list))
                FilterRadioButton_Toggled(null, null);
        }

        /// <summary>
        /// Same as SmsLinkbutton_Clicked, but sends through SendConsentmentTextMessage.
        /// </summary>
        private void SmsButtonButton_Clicked(XDctrButtonWT button)
        {
            if (MessageDG.ShowQuestionYesNo(this, Language.Translate(10533), Language.Translate(42679)) == MessageDG.MessageResponse.No)//10533 - Confirmação | 42679 - Tem a certeza que pretende enviar os pedidos de consentimento aos clientes selecionados?
                return;

            LoadUIToConfig();
            _configProvider.Save(GlobalVars.GDPR);
            
            var list = GetPersonalDataContactsList();

            if (list != null && list.Count > 0 && SensitiveDataManager.SendConsentmentTextMessage(list))
                FilterRadioButton_Toggled(null, null);
        }

        /// <summary>
        /// Collects the rows whose Signed box is set and converts them back with
        /// ToIPersonalDataHolder. It returns an empty list, not null, when nothing is selected.
        /// </summary>
        private List<IPersonalDataHolder> GetPersonalDataContactsList()
        {            
            List<IPersonalDataHolder> chosenList = new List<IPersonalDataHolder>();
            var entList = _entityGrid.ObjectList.Where(n => n.Signed).Select(n => n.ToIPersonalDataHolder());
            chosenList.AddRange(entList);

            return chosenList;
        }
        /// <summary>
        /// Shows the operation-log settings window modally over this form; Show does not wait, so
        /// this handler returns at once.
        /// </summary>
        private void ButtonOperationConfigClicked(XDctrButtonWT button)
        {
            (new DataOperationLogConfigUI(this) { Modal = true }).Show();
        }

        /// <summary>
        /// Refreshes the grid only when SyncEntityResponse reports success; the settings are not
        /// saved here.
        /// </summary>
        private void ButtonButtonSyncAnswersClicked(XDctrButtonWT button)
        {
            if (SensitiveDataManager.SyncEntityResponse())
                FilterRadioButton_Toggled(null, null);
        }

        /// <summary>
        /// Writes the widgets into GlobalVars.GDPR and saves. A failure in either step is logged,
        /// and the form still closes with an Ok response.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            try
            {
                LoadUIToConfig();
                _configProvider.Save(GlobalVars.GDPR);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            this.Response = MessageDG.MessageResponse.Ok;
            OnDeleteEvent(this, null);
        }

        /// <summary>
        /// Cancel skips LoadUIToConfig, so widget edits never reach GlobalVars.GDPR here. It passes
        /// GlobalVars.GDPR to _configProvider.Fill before closing with a Cancel response.
        /// </summary>
        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            _configProvider.Fill(GlobalVars.GDPR);
            this.Response = MessageDG.MessageResponse.Cancel;
            OnDeleteEvent(this, null);
        }
        /// <summary>
        /// Copies every widget into the shared GlobalVars.GDPR, including fields whose widgets the
        /// Water module check has disabled.
        /// </summary>
        private void LoadUIToConfig()
        {
            GlobalVars.GDPR.BusinessName = entryBusinessName.Text;
            GlobalVars.GDPR.UseFunctionLog = cbFunctionLog.Active;
            GlobalVars.GDPR.UseOperationLog = cbOperationLog.Active;
            // The combo index becomes the PasswordScore value; for example, Moderado at index 2 is
            // stored as (PasswordScore)2.
            GlobalVars.GDPR.MinimumPasswordScore = (PasswordScore)comboPasswordSecurityLevel.Active;
            GlobalVars.GDPR.UseBackupPassword = cbUseBackupuPassword.Active;
            GlobalVars.GDPR.BackupPassword = entryBackupPassword.Text;
            int itemNumber = 0;
            for (int i = 0; i < 5; i++)
            {
                // Question keys are powers of two, so questions 1 to 5 use keys 1, 2, 4, 8 and 16;
                // for example, i = 3 gives 2^3 = 8 for question 4. Other keys already in the
                // dictionary are left untouched.
                itemNumber = (int)Math.Pow(2, i);

                switch (i)
                {
                    case 0:
                        if (cbQuestion1.Active)
                        {
                            // Adds the key when it is missing and then overwrites its text, so a
                            // checked question is stored even when its entry is empty.
                            if (!GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Add(itemNumber, "");
                            GlobalVars.GDPR.Questions[itemNumber] = entryQuestion1.Text;
                        }
                        else
                        {
                            // Unchecking deletes the key, which is how a question is marked
                            // unused; the entry's text is not kept in the config.
                            if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Remove(itemNumber);
                        }
                        break;
                    case 1:
                        if (cbQuestion2.Active)
                        {
                            if (!GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Add(itemNumber, "");
                            GlobalVars.GDPR.Questions[itemNumber] = entryQuestion2.Text;
                        }
                        else
                        {
                            if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Remove(itemNumber);
                        }
                        break;
                    case 2:
                        if (cbQuestion3.Active)
                        {
                            if (!GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Add(itemNumber, "");
                            GlobalVars.GDPR.Questions[itemNumber] = entryQuestion3.Text;
                        }
                        else
                        {
                            if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Remove(itemNumber);
                        }
                        break;
                    case 3:
                        if (cbQuestion4.Active)
                        {
                            if (!GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Add(itemNumber, "");
                            GlobalVars.GDPR.Questions[itemNumber] = entryQuestion4.Text;
                        }
                        else
                        {
                            if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Remove(itemNumber);
                        }
                        break;
                    case 4:
                        if (cbQuestion5.Active)
                        {
                            if (!GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Add(itemNumber, "");
                            GlobalVars.GDPR.Questions[itemNumber] = entryQuestion5.Text;
                        }
                        else
                        {
                            if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                                GlobalVars.GDPR.Questions.Remove(itemNumber);
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Fills the widgets from GlobalVars.GDPR. A blank business name is first replaced in the
        /// shared config by SolroMex.ClientFiscalName, and that write reaches the shared object as
        /// soon as the form opens.
        /// </summary>
        private void LoadConfigToUI()
        {
            if (string.IsNullOrWhiteSpace(GlobalVars.GDPR.BusinessName))
                GlobalVars.GDPR.BusinessName = SolroMex.ClientFiscalName;
            entryBusinessName.Text = GlobalVars.GDPR.BusinessName;
            cbFunctionLog.Active = GlobalVars.GDPR.UseFunctionLog;
            cbOperationLog.Active = GlobalVars.GDPR.UseOperationLog;
            // Inverse of the cast in LoadUIToConfig: the enum value selects the combo item with
            // the same index.
            comboPasswordSecurityLevel.Active = (int)GlobalVars.GDPR.MinimumPasswordScore;
            cbUseBackupuPassword.Active = GlobalVars.GDPR.UseBackupPassword;
            entryBackupPassword.Text = GlobalVars.GDPR.BackupPassword;
            int itemNumber = 0;
            for (int i = 0; i < 5; i++)
            {
                // Uses the same power-of-two keys as LoadUIToConfig, 2^i for i from 0 to 4.
                itemNumber = (int)Math.Pow(2, i);

                switch (i)
                {
                    case 0:
                        // A stored key checks the box and shows its text. A missing key disables
                        // the entry and leaves the box as MyBuild created it.
                        if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                        {
                            cbQuestion1.Active = true;
                            entryQuestion1.Text = GlobalVars.GDPR.Questions[itemNumber];
                        }
                        else
                        {
                            entryQuestion1.Sensitive = false;
                        }
                        break;
                    case 1:
                        if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                        {
                            cbQuestion2.Active = true;
                            entryQuestion2.Text = GlobalVars.GDPR.Questions[itemNumber];
                        }
                        else
                        {
                            entryQuestion2.Sensitive = false;
                        }
                        break;
                    case 2:
                        if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                        {
                            cbQuestion3.Active = true;
                            entryQuestion3.Text = GlobalVars.GDPR.Questions[itemNumber];
                        }
                        else
                        {
                            entryQuestion3.Sensitive = false;
                        }
                        break;
                    case 3:
                        if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                        {
                            cbQuestion4.Active = true;
                            entryQuestion4.Text = GlobalVars.GDPR.Questions[itemNumber];
                        }
                        else
                        {
                            entryQuestion4.Sensitive = false;
                        }
                        break;
                    case 4:
                        if (GlobalVars.GDPR.Questions.ContainsKey(itemNumber))
                        {
                            cbQuestion5.Active = true;
                            entryQuestion5.Text = GlobalVars.GDPR.Questions[itemNumber];
                        }
                        else
                        {
                            entryQuestion5.Sensitive = false;
                        }
                        break;
                }
            }
        }
    }
}
