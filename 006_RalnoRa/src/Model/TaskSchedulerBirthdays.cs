/*
 * Describes the birthday notification task to the task scheduler and turns its settings form into
 * a BirthdayTaskSettings object and back. The constructor loads the email accounts, the HTML and
 * SMS layouts for entity contacts and the entity type list once, and those lists fill the option
 * pickers. CreateBaseRequestItem builds four groups of form items, each tagged with a fixed Guid;
 * CreateSettings(list) routes each returned group by that Guid to a handler that reads sub-items
 * by their own Guids. After parsing, validation shows a warning and returns null on the first
 * failure. CreateSettings(task) feeds stored settings back into the same form builder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using EntityTypes = RalnoRa.Entities.EntityTypes;
using Extendable_Interfaces = RalnoRa.Entities;

namespace RalnoRa.Model
{
    public class TaskSchedulerBirthdays : Extendable_Interfaces.ITaskScheduler
    {
        /// <summary>
        /// Exposed through Id; a scheduled task links back to its scheduler through this value, so
        /// changing it detaches tasks already saved.
        /// </summary>
        public static Guid SchedulerId { get; } = new Guid("08221667-7AAA-4707-9E7D-90C0C598726B");

        /// <summary>
        /// Filled once in the constructor from layouts for EntityContactsBE, split by layout type;
        /// the form pickers choose from these collections.
        /// </summary>
        private readonly ObservableCollection<Layout> _listLayoutsHTML;
        private readonly ObservableCollection<Layout> _listLayoutsSMS;
        private readonly List<EmailConfiguration> _emailConfigurations;

        #region Interface Implementation Properties

        public Guid Id => SchedulerId;
        public string TaskName => Language.Translate(46713);
        public string TaskDescription => Language.Translate(46714);
        public bool SupportsCustomConfig => false;
        /// <summary>
        /// Filled by LoadResources in the constructor; CreateBaseRequestItem searches it with Find,
        /// so it must not be null when the form is built.
        /// </summary>
        public List<EntityTypes> _entityTypes { get ; set ; }

        /// <summary>
        /// Rebuilt on every read, with default settings values, by way of GetSettingItem.
        /// </summary>
        public List<BaseRequestItem> Settings => GetSettingItem();

        #endregion

        #region Settings Guids

        /// <summary>
        /// Sub-item ids: the form builder stamps them on items and the group handlers match
        /// returned items by them, so each pair must stay equal.
        /// </summary>
        private readonly Guid _emailAccountId = new Guid("172829FE-9B9E-4758-BB46-0593DEC13969");
        private readonly Guid _emailLayoutId = new Guid("EF1B7B85-F20F-43BB-A777-397E2D1C3E8B");
        private readonly Guid _smsLayoutId = new Guid("C7ADF682-1586-4528-9663-17B42F553A48");
        private readonly Guid _useContactMailId = new Guid("EE064337-7F66-4C84-A6BD-9B02469FCB95");
        private readonly Guid _useGeneralMailId = new Guid("793ADC79-6CD5-4018-ACA9-A1015C82A118");
        private readonly Guid _useSecondaryMailId = new Guid("E15F2AD2-3E0F-4551-8400-D2CD65598BED");
        private readonly Guid _useContactPhoneId = new Guid("B75804F5-7340-4A89-915A-73AA529DC16B");
        private readonly Guid _useMobilePhone1Id = new Guid("F812DAEE-4EC2-4DF0-9964-6B13585FF5DA");
        private readonly Guid _useMobilePhone2Id = new Guid("8AAC9B00-A723-4B89-A496-57A5A3E9BAD8");
        private readonly Guid _useExtraContactsId = new Guid("2DE533BC-F417-41EC-8F30-ACF388C0D4E5");

        private readonly Guid _entityTypesId = new Guid("06542C2C-14E5-4B97-A2CC-B4AFEB909B78");
        private readonly Guid _notificationAdvanceDaysId = new Guid("65A50803-F23C-4EC2-ABB3-10935715C2BC");

        /// <summary>
        /// Group ids, used both when building the groups and as the keys of the handler table in
        /// CreateSettings.
        /// </summary>
        private readonly Guid _contentListEntityTypeId = new Guid("26F0FB38-560A-4786-89CE-F52D3D963679");
        private readonly Guid _contentListSendEmailId = new Guid("384A9DFA-9424-4F63-A833-12C84597CB4E");
        private readonly Guid _contentListSmsId = new Guid("B00D1929-A41E-45B4-A1C0-42A5D213AE20");
        private readonly Guid _contentListExtraContactsId = new Guid("39DDA924-8943-42E3-AE39-2306282E4A9B");

        #endregion

        public TaskSchedulerBirthdays()
        {
            var layoutProvider = new LayoutProvider();
            // Only accounts with PermissionTypes.AllUsers and this client type are offered. An empty
            // result stops email sending in CreateSettings.
            _emailConfigurations = new EmailConfigurationProvider().GetAll().Where(x => x.PermissionType == PermissionTypes.AllUsers && x.ClientType == EmailClientType.XD).ToList();
            // One query returns every layout for contacts; the HTML and SMS lists below are
            // filtered from it.
            List<Layout> listTaskLayouts = layoutProvider.GetAll(typeof(EntityContactsBE));

            _listLayoutsHTML = new ObservableCollection<Layout>(listTaskLayouts.Where(x => x.LayoutType == LayoutTypes.Html));
            _listLayoutsSMS = new ObservableCollection<Layout>(listTaskLayouts.Where(x => x.LayoutType == LayoutTypes.SMS));
            LoadResources();
        }

        /// <summary>
        /// Returns a settings object with default values and no validation.
        /// </summary>
        public IConfig CreateSettings() => new BirthdayTaskSettings();
        public IConfig CreateSettings(List<BaseRequestItem> baseRequestItems)
        {
            BirthdayTaskSettings settings = new BirthdayTaskSettings();

            // Each handler writes into the same settings instance captured by its lambda; items
            // whose Id is not a key here are skipped by the loop.
            var itemHandlers = new Dictionary<Guid, Action<BaseRequestItem>>
            {
                {_contentListEntityTypeId, item => HandleEntityTypeGroupItem(item as RequestItemGroup, settings)},
                {_contentListSendEmailId, item => HandleEmailGroupItem(item as RequestItemGroup, settings)},
                {_contentListSmsId, item => HandleSmsGroupItem(item as RequestItemGroup, settings)},
                {_contentListExtraContactsId, item => HandleExtraContactsGroupItem(item as RequestItemGroup, settings)}
            };

            // A group missing from the list leaves its fields at the BirthdayTaskSettings
            // defaults, since only the handlers set them.
            foreach (var item in baseRequestItems.Where(item => itemHandlers.ContainsKey(item.Id)))
            {
                itemHandlers[item.Id].Invoke(item);
            }

            // Validation runs after all groups are parsed; each check shows its own warning, and a
            // null return tells the caller the settings were rejected.
            if (ValidateAreAllFalse(new[] { settings.SendSms, settings.SendEmail }, Language.Translate(46716))) return null;
            if (settings.SendEmail)
            {
                // Checked here rather than in the constructor so an empty account list only blocks
                // saving when email is switched on.
                if (_emailConfigurations.Count == 0)
                {
                    ShowWarningMessage(Language.Translate(46326));
                    return null;
                }
                // Checks run left to right and stop at the first failure, so only one warning
                // appears, e.g. an empty account id warns about the account even if the layout is
                // also missing.
                if (IsGuidEmpty(settings.EmailAccountId, Language.Translate(46717)) || IsGuidEmpty(settings.EmailLayoutId, Language.Translate(40167)) || ValidateAreAllFalse(new[] { settings.UseContactMail, settings.UseGeneralMail, settings.UseSecondaryMail }, Language.Translate(46718))) return null;
            }

            if (settings.SendSms)
            {
                // Uses the same test that locks the SMS form items, so SMS cannot be saved while
                // that test fails.
                if (!IsSmsAccountActive())
                {
                    ShowWarningMessage(Language.Translate(41630));
                    return null;
                }
                if (IsGuidEmpty(settings.SmsLayoutId, Language.Translate(40169)) || ValidateAreAllFalse(new[] { settings.UseContactPhone, settings.UseMobilePhone1, settings.UseMobilePhone2 }, Language.Translate(37979))) return null;
            }

            return settings;
        }

        public List<BaseRequestItem> CreateSettings(ScheduledTask task)
        {
            // Settings of any other type give an empty form rather than an exception.
            if (!(task.Settings is BirthdayTaskSettings settings))
            {
                return new List<BaseRequestItem>();
            }

            // The stored values preselect the pickers and fill the fields, the reverse of what the
            // group handlers read.
            return CreateBaseRequestItem(settings);
        }
        public ScheduledTask CreateTask(IConfig settings)
        {
            return new BirthdayTask(settings);
        }

        public FunctionResponse<IConfig> ShowConfig()
        {
            return null;
        }

        // Internal methods
        private List<BaseRequestItem> GetSettingItem()
        {
            return CreateBaseRequestItem();
        }
        /// <summary>
        /// The cast to RequestItemOptions runs only after the id matches, and an id match with a
        /// non-EntityTypes value leaves EntityTypes unchanged; the days item must be
        /// RequestItem&lt;int&gt;, or the cast throws.
        /// </summary>
        private void HandleEntityTypeGroupItem(RequestItemGroup groupItem, BirthdayTaskSettings settings)
        {
            foreach (var subItem in groupItem.Content)
            {
                if (subItem.Id == _entityTypesId && ((RequestItemOptions)subItem).Value is EntityTypes value)
                {
                    settings.EntityTypes = value.Id;
                }
                else if (subItem.Id == _notificationAdvanceDaysId)
                {
                    settings.NotificationAdvanceDays = ((RequestItem<int>)subItem).Value;
                }
            }
        }
        /// <summary>
        /// An inactive group turns email off and skips its content, so values typed into a
        /// switched-off group are not stored.
        /// </summary>
        private void HandleEmailGroupItem(RequestItemGroup groupItem, BirthdayTaskSettings settings)
        {
            if (!groupItem.IsGroupActive)
            {
                settings.SendEmail = false;
                return;
            }

            foreach (var subItem in groupItem.Content)
            {
                switch (subItem.Id)
                {
                    // Each case needs both the id and the expected item type; an item of another
                    // type matches no case and leaves its setting unchanged.
                    case Guid id when id == _emailAccountId && subItem is RequestItemOptions requestItemEmailAccount:
                        // A missing selection or a value that is not an EmailConfiguration becomes
                        // Guid.Empty, which CreateSettings then rejects through IsGuidEmpty.
                        settings.EmailAccountId = (requestItemEmailAccount.Value as EmailConfiguration)?.Id ?? Guid.Empty;
                        break;
                    case Guid id when id == _emailLayoutId && subItem is RequestItemOptions<Layout> requestItemEmailLayout:
                        settings.EmailLayoutId = requestItemEmailLayout.Value?.Guid ?? Guid.Empty;
                        break;
                    case Guid id when id == _useContactMailId && subItem is RequestItem<bool> requestItemUseContactMail:
                        settings.UseContactMail = requestItemUseContactMail.Value;
                        break;
                    case Guid id when id == _useGeneralMailId && subItem is RequestItem<bool> requestItemUseGeneralMail:
                        settings.UseGeneralMail = requestItemUseGeneralMail.Value;
                        break;
                    case Guid id when id == _useSecondaryMailId && subItem is RequestItem<bool> requestItemUseSecondaryMail:
                        settings.UseSecondaryMail = requestItemUseSecondaryMail.Value;
                        break;
                }
            }

            // Set after the loop, so an active group always turns email on, whatever its sub-items
            // held.
            settings.SendEmail = true;
        }
        /// <summary>
        /// Same pattern as the email handler: an inactive group turns SMS off and its content is
        /// not read.
        /// </summary>
        private void HandleSmsGroupItem(RequestItemGroup groupItem, BirthdayTaskSettings settings)
        {
            if (!groupItem.IsGroupActive)
            {
                settings.SendSms = false;
                return;
            }

            foreach (var subItem in groupItem.Content)
            {
                switch (subItem.Id)
                {
                    case Guid id when id == _smsLayoutId && subItem is RequestItemOptions<Layout> requestItemSmsLayout:
                        settings.SmsLayoutId = requestItemSmsLayout.Value?.Guid ?? Guid.Empty;
                        break;
                    case Guid id when id == _useContactPhoneId && subItem is RequestItem<bool> requestItemContactPhone:
                        settings.UseContactPhone = requestItemContactPhone.Value;
                        break;
                    case Guid id when id == _useMobilePhone1Id && subItem is RequestItem<bool> requestItemMobilePhone1:
                        settings.UseMobilePhone1 = requestItemMobilePhone1.Value;
                        break;
                    case Guid id when id == _useMobilePhone2Id && subItem is RequestItem<bool> requestItemMobilePhone2:
                        settings.UseMobilePhone2 = requestItemMobilePhone2.Value;
                        break;
                }
            }

            // Set after the loop, so an active group always turns SMS on even if its sub-items
            // were absent.
            settings.SendSms = true;
        }
        /// <summary>
        /// This group has no activation switch, so its content is always read; the sub-item with
        /// this id must be RequestItem&lt;bool&gt;, or the cast throws.
        /// </summary>
        private void HandleExtraContactsGroupItem(RequestItemGroup groupItem, BirthdayTaskSettings settings)
        {
            foreach (var subItem in groupItem.Content)
            {
                if (subItem.Id == _useExtraContactsId)
                {
                    settings.IncludeExtraContacts = ((RequestItem<bool>)subItem).Value;
                }
            }
        }

        /// <summary>
        /// With no settings the form shows default values, which is what the Settings property
        /// gives.
        /// </summary>
        private List<BaseRequestItem> CreateBaseRequestItem(BirthdayTaskSettings settings = null)
        {
            if (settings == null)
            {
                settings = new BirthdayTaskSettings();
            }

            var entityTypesItemList = new List<BaseRequestItem>();
            var emailItemList = new List<BaseRequestItem>();
            var smsItemList = new List<BaseRequestItem>();
            var extraContactsItemList = new List<BaseRequestItem>();

            #region Entity Type Request Item

            // Find returns null when no entry has the stored id, leaving the picker empty; an id
            // of -1 selects the entry inserted first by LoadResources.
            EntityTypes entityTypeSelected = _entityTypes.Find(x => x.Id == settings.EntityTypes);
            AddRequestItemOptions(entityTypesItemList, Language.Translate(33176), entityTypeSelected, _entityTypes, "Description", _entityTypesId, true);
            AddRequestItem(entityTypesItemList, "Antecedência de aviso (dias)", settings.NotificationAdvanceDays, _notificationAdvanceDaysId);

            #endregion

            #region Email Request Item

            // An account removed or no longer passing the constructor's filter is not found, so
            // the picker comes up empty and must be chosen again.
            EmailConfiguration emailConfigurationSelected = _emailConfigurations.Find(x => x.Id == settings.EmailAccountId);
            AddRequestItemOptions(emailItemList, Language.Translate(46381), emailConfigurationSelected, _emailConfigurations, "Description", _emailAccountId, false);

            Layout taskHtmlLayoutSelected = _listLayoutsHTML.FirstOrDefault(x => x.Guid == settings.EmailLayoutId);
            AddRequestItemOptions(emailItemList, Language.Translate(38180), taskHtmlLayoutSelected, _listLayoutsHTML, "Name", _emailLayoutId, false);
            AddRequestItem(emailItemList, Language.Translate(32087), settings.UseContactMail, _useContactMailId);
            AddRequestItem(emailItemList, Language.Translate(39413), settings.UseGeneralMail, _useGeneralMailId);
            AddRequestItem(emailItemList, Language.Translate(39415), settings.UseSecondaryMail, _useSecondaryMailId);

            #endregion

            #region Sms Request Item

            Layout taskSmsLayoutSelected = _listLayoutsSMS.FirstOrDefault(x => x.Guid == settings.SmsLayoutId);
            // The SMS picker and checkboxes are editable only while IsSmsAccountActive holds; the
            // test is read again for each item.
            AddRequestItemOptions(smsItemList, Language.Translate(40160), taskSmsLayoutSelected, _listLayoutsSMS, "Name", _smsLayoutId, false, IsSmsAccountActive());
            AddRequestItem(smsItemList, Language.Translate(30932), settings.UseContactPhone, _useContactPhoneId, IsSmsAccountActive());
            AddRequestItem(smsItemList, Language.Translate(31272), settings.UseMobilePhone1, _useMobilePhone1Id, IsSmsAccountActive());
            AddRequestItem(smsItemList, Language.Translate(31273), settings.UseMobilePhone2, _useMobilePhone2Id, IsSmsAccountActive());

            #endregion

            #region Extra Contacts Request Item

            AddRequestItem(extraContactsItemList, Language.Translate(46709), settings.IncludeExtraContacts, _useExtraContactsId);

            #endregion

            // Only the entity type group is required; the email and SMS groups can be switched on
            // and off, which sets IsGroupActive for the handlers.
            return new List<BaseRequestItem>
            {
                CreateRequestItemGroup(30017, _contentListEntityTypeId, entityTypesItemList, allowGroupActivation: false, isRequired: true, orientation: ItemGroupOrientation.Horizontal),
                CreateRequestItemGroup(30410, _contentListSendEmailId, emailItemList, allowGroupActivation: true, isRequired: false, orientation: ItemGroupOrientation.Horizontal),
                CreateRequestItemGroup(44243, _contentListSmsId, smsItemList, allowGroupActivation: true, isRequired: false, orientation: ItemGroupOrientation.Horizontal),
                CreateRequestItemGroup(33135, _contentListExtraContactsId, extraContactsItemList, allowGroupActivation: false, isRequired: false, orientation: ItemGroupOrientation.Horizontal)
            };
        }
        private void LoadResources()
        {
            EntityTypesProvider entityTypesProvider = new EntityTypesProvider();
            _entityTypes = entityTypesProvider.GetAll();
            // The added entry takes index 0 so it heads the list, with Id -1.
            _entityTypes.Insert(0, new EntityTypes { Id = -1, Description = Language.Translate(32354) });
        }
        public bool CanBeLoaded()
        {
            return true;
        }
        private static void ShowWarningMessage(string message)
        {
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(38168), message);
        }

        // Helper Methods for Adding Request Items
        private void AddRequestItemOptions<T>(List<BaseRequestItem> list, string message, T selectedItem, IEnumerable<T> itemList, string descriptionField, Guid id, bool isRequired = false, bool allowEdit = true)
        {
            // Each option item shows its entries through the property named by descriptionField,
            // e.g. "Description" for accounts and "Name" for layouts.
            list.Add(new RequestItemOptions<T>(message, selectedItem, itemList, descriptionField)
            {
                Id = id,
                CaptionPosition = LabelPosition.Left,
                ItemSize = DataRequestItemHeight.SingleLine,
                IsRequired = isRequired,
                AllowEdit = allowEdit
            });
        }
        private void AddRequestItem<T>(List<BaseRequestItem> list, string message, T value, Guid id, bool allowEdit = true)
        {
            list.Add(new RequestItem<T>(message, value)
            {
                Id = id,
                CaptionPosition = LabelPosition.Left,
                ItemSize = DataRequestItemHeight.SingleLine,
                AllowEdit = allowEdit
            });
        }
        // Helper method to create a RequestItemGroup
        private RequestItemGroup CreateRequestItemGroup(int messageId, Guid id, List<BaseRequestItem> content, bool allowGroupActivation, bool isRequired, ItemGroupOrientation orientation = default)
        {
            // messageId is a text resource id passed to Language.Translate for the group caption.
            return new RequestItemGroup(Language.Translate(messageId))
            {
                Id = id,
                Content = content,
                AllowGroupActivation = allowGroupActivation,
                Orientation = orientation,
                IsRequired = isRequired
            };
        }

        // Common Validations
        private bool IsGuidEmpty(Guid guid, string warningMessage)
        {
            // Shows the warning as a side effect, so a true result means the user has already been
            // told.
            if (guid == Guid.Empty)
            {
                ShowWarningMessage(warningMessage);
                return true;
            }
            return false;
        }
        private bool ValidateAreAllFalse(IEnumerable<bool> conditions, string warningMessage)
        {
            // An empty sequence also counts as all false and shows the warning.
            if (!conditions.Any(condition => condition))
            {
                ShowWarningMessage(warningMessage);
                return true;
            }
            return false;
        }
        private bool IsSmsAccountActive()
        {
            var alfaSender = GlobalVars.GlobalSMSConfig.AlfaSender;
            // Both a non-empty sender from the global SMS configuration and the client country
            // code check must hold.
            return !string.IsNullOrEmpty(alfaSender) && SolroMex.ClientCountryCode.Equals(351);
        }
    }
}
