/*
 * Edits a list of email sending configurations through menu commands. Selecting an entry clones it
 * into _model and decrypts its SMTP password into TextPassword; New swaps in an empty
 * configuration. Save and TestConfig both encrypt TextPassword back into SmtpPassword with
 * SmtpUser as key and run CanSave; Save then persists through the provider and reloads the list,
 * while TestConfig asks for a recipient and sends a test message using the unsaved _model. _isNew
 * tells the provider whether the working copy is new.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// Has no presenter; Model and BaseModel both expose the working copy.
    /// </summary>
    public class EmailConfigurationViewModel : ViewModelBase<EmailConfiguration>
    {
        private MenuGroups _menu;
        /// <summary>
        /// Working copy being edited; selecting an entry clones it, so the list item stays
        /// unchanged until a save reloads the list.
        /// </summary>
        private EmailConfiguration _model;
        private ObservableCollection<Column> _columns;
        private Data.EmailConfigurationProvider _provider;
        /// <summary>
        /// Passed to the provider's Save; set by New and the constructor, cleared when an entry is
        /// selected.
        /// </summary>
        private bool _isNew;


        public override EmailConfiguration Model
        {
            get
            {
                return _model;
            }
        }

        public override PresenterBase<EmailConfiguration> Presenter
        {
            get { return null; }
        }

        public override Type ModelType
        {
            get { return typeof(EmailConfiguration); }
        }

        public override string Title
        {
            get { return Language.Translate(12217); }
        }

        public override MenuGroups Menu
        {
            get { return _menu; }
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return this.Model; }
        }

        /// <summary>
        /// One entry per EmailClientType value with its display name, for the client picker.
        /// </summary>
        public Dictionary<EmailClientType, string> EmailClients { get; set; }

        public ObservableCollection<Column> EmailConpfigurationColumns 
        { 
            get
            { 
                return _columns;
            }
            set
            {
                _columns = value;
            }
        }

        public ObservableCollection<EmailConfiguration> EmailConfigurationList { get; set; }

        /// <summary>
        /// Setting a configuration decrypts its stored password with SmtpUser as key and pads it
        /// with spaces to at least 12 characters: a decrypted "abc" shows as "abc" followed by nine
        /// spaces, a 15-character password is left as it is. Save and TestConfig trim before
        /// encrypting, so the padding is not stored.
        /// </summary>
        public EmailConfiguration SelectedEmailConfiguration
        {
            get
            {
                return _model;
            }
            set
            {
                _isNew = false;
                _model = value.Clone();
                if (!string.IsNullOrWhiteSpace(_model.SmtpPassword))
                {
                    TextPassword = SimpleCrypt.Decrypt(_model.SmtpPassword, _model.SmtpUser);
                    if (TextPassword.Length < 12)
                    {
                        TextPassword = TextPassword.PadRight(12);
                    }
                }
                else
                {

                    TextPassword = string.Empty;
                }
                RaisePropertyChanged("Model");
                RaisePropertyChanged("TextPassword");
                RaisePropertyChanged("SelectedEmailConfiguration");
            }
        }

        /// <summary>
        /// Plain text of the password as shown in the view; it raises no change by itself, so the
        /// code that sets it raises TextPassword.
        /// </summary>
        public string TextPassword { get; set; }

        /// <summary>
        /// The list is loaded once here and later refreshed only by UpdateList.
        /// </summary>
        public EmailConfigurationViewModel()
        {
            _provider = new Data.EmailConfigurationProvider();
            EmailConfigurationList = new ObservableCollection<EmailConfiguration>(_provider.GetAll());
            _columns = RalnoRa.Framework.Extensions.GetColumns(typeof(EmailConfiguration));
            _isNew = true;
            //Email clients
            EmailClients = new Dictionary<EmailClientType, string>();

            // Enum.GetValues returns one entry per declared name, so two names with the same value
            // would repeat a key; the ContainsKey check keeps Add from throwing on that.
            foreach (EmailClientType item in Enum.GetValues(typeof(EmailClientType)))
            {
                if (!EmailClients.ContainsKey(item))
                {
                    EmailClients.Add(item, EnumExtensions.GetEnumDisplayName(item));
                }
            }
            _model = new EmailConfiguration();
            //Create menu and actions
            CreateMenu();
        }

        /// <summary>
        /// Builds one Options group holding the edit group with the new, save, delete and test
        /// buttons, and a close group set as its LastItem; each button calls the handler passed to
        /// it.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Title;

            MenuGroup group = new MenuGroup("edit", Language.Translate(31136));
            group.Items.Add(CreateMenuButton("new", Language.Translate(32), "new", "16x16/new.png", "32x32/new.png", New));
            group.Items.Add(CreateMenuButton("save", Language.Translate(31137), "save", "16x16/save.png", "32x32/save.png", Save));
            group.Items.Add(CreateMenuButton("delete", Language.Translate(28), "delete", "16x16/delete.png", "32x32/delete.png", Delete));
            group.Items.Add(CreateMenuButton("testConfig", Language.Translate(45787), "testConfig", "16x16/mail-arrow_right.png", "32x32/mail-arrow_right.png", TestConfig));
     
            MenuGroup options = new MenuGroup("Options", Language.Translate(31135));
            MenuGroup closeGroup = new MenuGroup("CloseGroup", Language.Translate(30354));
            closeGroup.Items.Add(CreateMenuButton("close", string.Empty,
                    "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            options.LastItem = closeGroup;
            options.Items.Add(group);
            _menu.Items.Add(options);
        }

        private void New(CommandParameter obj)
        {
            try
            {
                _isNew = true;
                _model = new EmailConfiguration();
                TextPassword = string.Empty;
                RaisePropertyChanged("Model");
                //No need to raise this, but is done for completition
                RaisePropertyChanged("TextPassword");
                RaisePropertyChanged("SelectedEmailConfiguration");
            }
            catch (Exception error)
            {
                Log.Write(error);
            }
        }

        /// <summary>
        /// After a successful save the form is reset with New and the list is reloaded, so the
        /// saved entry appears as a fresh item in the list and nothing stays selected.
        /// </summary>
        private void Save(CommandParameter obj)
        {
            try
            {
                // The password must be encrypted before CanSave, because the XD (SMTP) check reads
                // SmtpPassword rather than TextPassword.
                if (string.IsNullOrWhiteSpace(TextPassword))
                {
                    _model.SmtpPassword = string.Empty;
                }
                else
                {
                    _model.SmtpPassword = SimpleCrypt.Encrypt(TextPassword.Trim(), _model.SmtpUser);
                }
               
                if (!CanSave(_model))
                {
                    return;
                }

                //Setting user
                if (_model.PermissionType == Utils.PermissionTypes.CurrenUser)
                {
                    _model.UserId = SystemSettings.CurrentUser.Id;
                }

                if (_provider.Save(_model, _isNew))
                {
                    New(null);
                    UpdateList();
                    MessageDispatcher.ViewMessage(Language.Translate(12217), Language.Translate(12235));
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12217), Language.Translate(40165));
                }
            }
            catch (Exception error)
            {
                Log.Write(error);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12217), Language.Translate(40165));
            }
        }

        private void TestConfig(CommandParameter obj)
        {
            try
            {
                // Sends with the in-memory _model as edited, without saving. SmtpPassword is
                // taken from the text currently in TextPassword.
                if (string.IsNullOrWhiteSpace(TextPassword))
                {
                    _model.SmtpPassword = string.Empty;
                }
                else
                {
                    _model.SmtpPassword = SimpleCrypt.Encrypt(TextPassword.Trim(), _model.SmtpUser);
                }
                if(!CanSave(_model))
                {
                    return;
                }
                // The address is required and checked by EmailValidate before the dialog accepts
                // it; cancelling the dialog ends the test without sending.
                RequestItem<string> emailItem = new RequestItem<string>(Language.Translate(2510), "")
                {
                    IsRequired = true,
                    Validate = EmailValidate
                };

                if(!MessageDispatcher.RequestData(Language.Translate(45787), emailItem))
                {
                    return;
                }
               
                // The mailing engine is given the unsaved working copy, so the test uses exactly
                // what is on screen.
                HtmlMailingEngine htmlMailingEngine = new HtmlMailingEngine();
                htmlMailingEngine.SetEmailConfiguration(_model);
                MessageEntity message = new MessageEntity();
                message.AddRecipient(emailItem.Value, RecipientType.To);
                message.Layout.Subject = Language.Translate(45788);
                message.Layout.Content = Language.Translate(45789);

                if (htmlMailingEngine.Send(message))
                {
                    MessageDispatcher.ViewMessage(Language.Translate(12217), Language.Translate(44736));
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(12217), Language.Translate(44737));
                }
            }
            catch (Exception error)
            {
                Log.Write(error);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12217), Language.Translate(44737));
            }
        }

        /// <summary>
        /// Receives the value entered in the request dialog and checks its string form as an email
        /// address.
        /// </summary>
        private bool EmailValidate(object email)
        {
            return StringUtils.IsEmail(email.ToString());
        }

        /// <summary>
        /// Stops at the first missing value and shows its own alert. Description is required for
        /// Outlook and XD (SMTP), while user, password, server and port are checked only for
        /// XD (SMTP).
        /// </summary>
        private bool CanSave(EmailConfiguration model)
        {
            // Only the null check uses the argument; the other checks read _model, which both
            // callers pass.
            if (model == null)
            {
                return false;
            }
            string msg = "";

            if (_model.ClientType == EmailClientType.NotConfigured)
            {
                // The message is built from a template with the translated name of the missing
                // item as its argument.
                msg = Language.Translate(45786, Language.Translate(45776));
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(12217), msg);
                return false;
            }

            if (_model.ClientType == EmailClientType.Outlook || _model.ClientType == EmailClientType.XD)
            {
                if (string.IsNullOrWhiteSpace(_model.Description))
                {
                    msg = Language.Translate(45786, Language.Translate(70));
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(12217), msg);
                    return false;
                }
            }

            if (_model.ClientType == EmailClientType.XD)
            {
                if (string.IsNullOrWhiteSpace(_model.SmtpUser))
                {
                    msg = Language.Translate(45786, Language.Translate(4043));
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(12217), msg);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(_model.SmtpPassword))
                {
                    msg = Language.Translate(45786, Language.Translate(66));
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(12217), msg);
                    return false;
                }

                if (string.IsNullOrWhiteSpace(_model.SmtpServer))
                {
                    msg = Language.Translate(45786, Language.Translate(4040));
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(12217), msg);
                    return false;
                }

                // Only negative ports are refused; zero passes this check.
                if (_model.SmtpPort < 0)
                {
                    msg = Language.Translate(45786, Language.Translate(31031));
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(12217), msg);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Clears and refills the same collection instance, so existing bindings keep working, and
        /// reloads it through a new provider instance.
        /// </summary>
        private void UpdateList()
        {
            EmailConfigurationList.Clear();
            foreach (EmailConfiguration item in new EmailConfigurationProvider().GetAll())
            {
                EmailConfigurationList.Add(item);
            }
            RaisePropertyChanged("EmailConfigurationList");
        }

        /// <summary>
        /// Deletes whatever is in _model, then resets to a new entry and reloads the list; an
        /// exception is written to the console and no message is shown.
        /// </summary>
        private void Delete(CommandParameter obj)
        {
            try
            {
                _provider.Delete(_model);
                New(null);
                UpdateList();
            }
            catch (Exception error)
            {
                Console.WriteLine(error);
            }

        }

        /// <summary>
        /// Every command is always enabled.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        /// <summary>
        /// Asks the host to close this view, passing false.
        /// </summary>
        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }
    }

}
