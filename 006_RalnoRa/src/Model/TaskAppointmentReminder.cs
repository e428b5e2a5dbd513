/*
 * Defines an appointment-reminder scheduler task. It builds an editable settings form from request
 * items: category, status, a timing group, an email group, an SMS group and a validator. It reads
 * a filled form back into an AppointmentReminderSettings and wraps those settings in an
 * AppointmentTask. The constructor loads email configurations, HTML and SMS layouts and an
 * SMS-installed flag, and the form builder reads all of them. Items are matched by the fixed Guid
 * fields: CreateBaseRequestItem stamps each item with one and CreateSettings(List) dispatches on
 * the same values, so the two must stay in step.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.AccessControl;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Model
{
    /// <summary>
    /// Editing a saved task runs CreateSettings(ScheduledTask) to build the form,
    /// CreateSettings(List) to read it back, then CreateTask.
    /// </summary>
    public class TaskAppointmentReminder : ITaskScheduler
    {
        /// <summary>
        /// Every instance reports the same static SchedulerId, so all instances of this class share
        /// one scheduler identity.
        /// </summary>
        public Guid Id
        {
            get
            {
                return SchedulerId;
            }
        }

        public string TaskName { get { return Language.Translate(46694); } }

        public string TaskDescription { get { return Language.Translate(46697); } }

        /// <summary>
        /// Because this is false, ShowConfig returns null and configuration goes only through the
        /// Settings form.
        /// </summary>
        public bool SupportsCustomConfig { get { return false; } }

        /// <summary>
        /// Fixed identity of this scheduler type, returned through Id.
        /// </summary>
        public static Guid SchedulerId { get; } = new Guid("81C91411-DD3D-4B6C-B463-F8F4C37596D7");

        /// <summary>
        /// These Guids tag form items: CreateBaseRequestItem assigns them and the CreateSettings
        /// handlers compare against them. Changing one value means that item is no longer read back
        /// into the settings.
        /// </summary>
        private readonly Guid _timeOptionComboboxId = new Guid("93988ce4-9681-4990-8416-f519787e6e6c");
        private readonly Guid _groupTimeOptionId = new Guid("393D5FF7-198B-47D8-A722-62A5ACA1B0CD");

        private readonly Guid _groupSMSId = new Guid("688DD329-7020-4CDD-B195-AAAFBC2A5360");
        private readonly Guid _groupEmailId = new Guid("15864DCD-8304-4CD9-8562-E3AABEA4704D");

        private readonly Guid _timeUnitId = new Guid("F1BF51D8-8492-4643-9158-482F1E47403C");

        private readonly Guid _selectedEmailId = new Guid("7C325946-2900-4779-BD41-DE788876A0E6");
        private readonly Guid _selectedCategoryId = new Guid("13824A24-C783-40F2-BEEA-AFF0398140F4");
        private readonly Guid _selectedStatusId = new Guid("27DCB734-7B5B-49AB-941C-1841B39B242F");

        private readonly Guid _checkBoxContactEmailId = new Guid("8C313780-AA2D-48E3-97A8-15FAD448BB33");
        private readonly Guid _checkBoxFirsEmailId = new Guid("408140bf-4b70-48d2-b33d-598b0dfb9168");
        private readonly Guid _checkBoxSecondlEmailId = new Guid("b66e4566-3843-42b9-a93e-851bdfe7199a");
        private readonly Guid _selectedLayoutHtmlId = new Guid("8A088FA8-C6EB-4A6F-B172-0BAEDF685BCF");

        private readonly Guid _checkBoxContactPhoneId = new Guid("F0F9D62C-DB51-4BE0-B695-A1E06AB81B72");
        private readonly Guid _checkBoxFirstMobilPhoneId = new Guid("27f6aade-096e-40d3-bc55-3a714ccda9e8");
        private readonly Guid _checkBoxSecondMobilPhoneId = new Guid("82be6f6e-74c5-4312-ad96-2160b590b070");
        private readonly Guid _selectedLayoutSMSId = new Guid("E6827A47-A182-4EBD-8EBB-B9490768B296");

        /// <summary>
        /// Filled once in the constructor from the report's layouts. Used both to look up saved
        /// layout Guids and as the option source of the HTML layout combobox.
        /// </summary>
        private readonly ObservableCollection<Layout> _listLayoutsHTML;

        /// <summary>
        /// SMS counterpart of _listLayoutsHTML, filtered on LayoutTypes.SMS.
        /// </summary>
        private readonly ObservableCollection<Layout> _listLayoutsSMS;

        /// <summary>
        /// Set once by ConfigureSmsSettings. It gates editing of the SMS layout and mobile-phone
        /// checkboxes and decides the validator's final result.
        /// </summary>
        private bool _isSmsInstalled { get; set; }

        /// <summary>
        /// Holds only configurations shared with all users and of client type XD. A saved
        /// SelectedEmail outside this set shows as no selection.
        /// </summary>
        private readonly List<EmailConfiguration> _emailConfigurations;


        public TaskAppointmentReminder()
        {
            _emailConfigurations =  new EmailConfigurationProvider().GetAll().Where(x => x.PermissionType == PermissionTypes.AllUsers && x.ClientType == EmailClientType.XD).ToList();

            // Both layout lists come from this one query for AppointmentsByEntitiesReport and are
            // split by LayoutType below.
            var layouts = new LayoutProvider().GetAll(typeof(AppointmentsByEntitiesReport), false, true, true);

            this._listLayoutsHTML = new ObservableCollection<Layout>(
                layouts.Where(x =>
                    x.LayoutType == global::RalnoRa.Utils.Printing.LayoutTypes.Html));

            this._listLayoutsSMS = new ObservableCollection<RalnoRa.Utils.Printing.Layout>(
                layouts.Where(
                        x => x.LayoutType == global::RalnoRa.Utils.Printing.LayoutTypes.SMS)
                    );

            // Must run here, before Settings is read, because the form's AllowEdit flags and the
            // validator read _isSmsInstalled.
            ConfigureSmsSettings();
        }

        /// <summary>
        /// Builds a fresh form with default settings on each read. Nothing is cached, so two reads
        /// give two independent item lists and validators.
        /// </summary>
        public List<BaseRequestItem> Settings { get { return CreateBaseRequestItem(); } }

        public bool CanBeLoaded()
        {
            return true;
        }

        public IConfig CreateSettings()
        {
            return new AppointmentReminderSettings();
        }

        /// <summary>
        /// Starts from default settings and dispatches each item through a table keyed by item
        /// Guid. Items whose Id is not a key, such as the validator, are skipped. A field whose
        /// item is absent keeps its default.
        /// </summary>
        public IConfig CreateSettings(List<BaseRequestItem> baseRequestItems)
        {
            AppointmentReminderSettings settings = new AppointmentReminderSettings();

            Dictionary<Guid, Action<BaseRequestItem>> validations =
                new Dictionary<Guid, Action<BaseRequestItem>>()
                {
                    { _selectedCategoryId, item =>
                        {
                            FillAppointmentCategory(item, settings);
                        }
                    },
                    { _selectedStatusId, item =>
                        {
                            FillAppointmentStatus(item, settings);
                        }
                    },
                    { _groupTimeOptionId, (BaseRequestItem item ) =>
                        {
                            // A non-group item with this Id gives null here, and HandleGroupItem
                            // returns without changing anything.
                            var groupItem = item as RequestItemGroup;
                            HandleGroupItem(groupItem, settings);
                        }
                    },
                     { _groupEmailId, (BaseRequestItem item ) =>
                        {
                            var groupItem = item as RequestItemGroup;
                            HandleGroupItem(groupItem, settings);
                        }
                    },
                     { _groupSMSId, (BaseRequestItem item ) =>
                        {
                            var groupItem = item as RequestItemGroup;
                            HandleGroupItem(groupItem, settings);
                        }
                    }
                };

            // Items are handled in list order. A repeated Id runs its handler again, and later
            // values can overwrite earlier ones.
            foreach (var item in baseRequestItems.Where(item => validations.ContainsKey(item.Id)))
            {
                validations[item.Id].Invoke(item);
            }

            return settings;
        }

        public List<BaseRequestItem> CreateSettings(ScheduledTask task)
        {
            // A task with no settings, or settings of another type, yields an empty form rather
            // than a default one.
            AppointmentReminderSettings appointmentReminderSettings = task.Settings as AppointmentReminderSettings;

            if (appointmentReminderSettings == null)
            {
                return new List<BaseRequestItem>();
            }

            return CreateBaseRequestItem(appointmentReminderSettings);
        }

        /// <summary>
        /// All three handlers get every group, but each returns unless the group Id is its own, so
        /// exactly one of them acts on a given group.
        /// </summary>
        void HandleGroupItem(RequestItemGroup groupItem, AppointmentReminderSettings settings)
        {
            if (groupItem == null)
            {
                return;
            }
            HandleTimeOptionGroupItem(groupItem, settings);
            HandleEmailGroupItem(groupItem, settings);
            HandleSMSGroupItem(groupItem, settings);

        }
        /// <summary>
        /// Ignores items that are not category options or carry another Id. An empty selection
        /// leaves AppointmentCategory at its default.
        /// </summary>
        void FillAppointmentCategory(BaseRequestItem baseRequestItem, AppointmentReminderSettings settings)
        {
            if (baseRequestItem == null)
            {
                return;
            }

            var selectedProcedureItem = (RequestItemOptions<SchedulerCrmCategoriesBE>)(baseRequestItem as RequestItemOptions<SchedulerCrmCategoriesBE>);
            if (selectedProcedureItem != null)
            {
                if (selectedProcedureItem.Id.Equals(_selectedCategoryId))
                {
                    if (selectedProcedureItem.Value == null) return;
                    // The category's SchedulerId is stored, and CreateBaseRequestItem matches that
                    // value to reselect the category when the form is rebuilt.
                    settings.AppointmentCategory = selectedProcedureItem.Value.SchedulerId;
                }

            }
        }
        /// <summary>
        /// Same pattern as FillAppointmentCategory, applied to the appointment status.
        /// </summary>
        void FillAppointmentStatus(BaseRequestItem baseRequestItem, AppointmentReminderSettings settings)
        {
            if (baseRequestItem == null)
            {
                return;
            }

            var selectedProcedureItem = (RequestItemOptions<SchedulerCrmStatusesBE>)(baseRequestItem as RequestItemOptions<SchedulerCrmStatusesBE>);
            if (selectedProcedureItem != null)
            {
                if (selectedProcedureItem.Id.Equals(_selectedStatusId))
                {
                    if (selectedProcedureItem.Value == null) return;
                    settings.AppointmentStatus = selectedProcedureItem.Value.SchedulerId;
                }

            }
        }
        void HandleTimeOptionGroupItem(RequestItemGroup groupItem, AppointmentReminderSettings settings)
        {
            if (groupItem.Id != _groupTimeOptionId)
            {
                return;
            }

            // If the group is inactive, the deadline and interval keep their defaults. The form
            // builds this group active and not toggleable.
            if (groupItem.IsGroupActive)
            {

                foreach (var item in groupItem.Content)
                {
                    if (item.Id.Equals(_timeOptionComboboxId))
                    {
                        var notifyOption = (NotifyOption)((global::RalnoRa.Utils.RequestItemOptions)item as
                            RequestItemOptions<NotifyOption>).Value;

                        if (notifyOption != null)
                        {
                            // Only the chosen option's Id is stored, and CreateBaseRequestItem
                            // looks it up again in NotifyOption.OptionValues.
                            settings.NotificationDeadline = notifyOption.Id;
                        }
                    }
                    else if (item.Id.Equals(_timeUnitId))
                    {
                        // The interval is copied as entered. Only the form validator rejects
                        // values below 1.
                        settings.NotificationInterval = (item as RequestItem<int>).Value;
                    }
                }
            }
        }

        void HandleEmailGroupItem(RequestItemGroup groupItem, AppointmentReminderSettings settings)
        {
            if (groupItem.Id != _groupEmailId)
            {
                return;
            }

            if (groupItem.IsGroupActive)
            {

                foreach (var item in groupItem.Content)
                {
                    if (item.Id.Equals(_selectedEmailId))
                    {
                        // On the fresh settings object SelectedEmail starts empty, so the first
                        // matching email item in the group sets it.
                        if (settings.SelectedEmail.Equals(Guid.Empty) && item is RequestItemOptions<EmailConfiguration>)
                        {
                            var selectedEmail = (EmailConfiguration)((global::RalnoRa.Utils.RequestItemOptions)item as
                                RequestItemOptions<EmailConfiguration>).Value;

                            // This return leaves the whole method. The email combobox is the
                            // group's first item, so an empty selection means the checkboxes are
                            // not read and IsEmailNotificationEnabled keeps its default.
                            if (selectedEmail == null) return;
                            settings.SelectedEmail = selectedEmail?.Id ?? Guid.Empty;
                        }
                    }

                    else if (item.Id.Equals(_selectedLayoutHtmlId))
                    {
                        if (item is RequestItemOptions<Layout>)
                        {
                            var selectedLayoutHTML = (Layout)(((global::RalnoRa.Utils.RequestItemOptions)item as
                                RequestItemOptions<Layout>).Value);

                            // As with the email, an empty HTML layout returns before the three
                            // checkboxes that follow it are read.
                            if (selectedLayoutHTML == null) return;
                            settings.LayoutHtmlId = selectedLayoutHTML?.Guid ?? Guid.Empty;
                        }
                    }

                    else if (item.Id.Equals(_checkBoxContactEmailId))
                    {
                        settings.IsContactEmailEnabled = (item as RequestItem<bool>).Value;
                    }

                    else if (item.Id.Equals(_checkBoxFirsEmailId))
                    {
                        settings.IsFirstEmailEnabled = (item as RequestItem<bool>).Value;
                    }

                    else if (item.Id.Equals(_checkBoxSecondlEmailId))
                    {
                        settings.IsSecondEmailEnabled = (item as RequestItem<bool>).Value;
                    }
                }
                // Email is enabled if any of the three recipients is enabled. For example, contact
                // false, first true, second false gives true.
                settings.IsEmailNotificationEnabled = settings.IsContactEmailEnabled ||
                    settings.IsFirstEmailEnabled ||
                    settings.IsSecondEmailEnabled;
            }
        }

        void HandleSMSGroupItem(RequestItemGroup groupItem, AppointmentReminderSettings settings)
        {
            if (groupItem.Id != _groupSMSId)
            {
                return;
            }

            if (groupItem.IsGroupActive)
            {

                foreach (var item in groupItem.Content)
                {
                    if (item.Id.Equals(_selectedLayoutSMSId))
                    {
                        if (item is RequestItemOptions<Layout>)
                        {
                            var selectedLayoutSMS = (Layout)(((global::RalnoRa.Utils.RequestItemOptions)item as
                                RequestItemOptions<Layout>).Value);

                            // The SMS layout is the group's first item, so an empty layout returns
                            // before the phone checkboxes are read and IsSmsNotificationEnabled
                            // keeps its default.
                            if (selectedLayoutSMS == null) return;
                            settings.LayoutSMSId = selectedLayoutSMS?.Guid ?? Guid.Empty;
                        }
                    }

                    else if (item.Id.Equals(_checkBoxContactPhoneId))
                    {
                        settings.IsContactPhoneEnabled = (item as RequestItem<bool>).Value;
                    }

                    else if (item.Id.Equals(_checkBoxFirstMobilPhoneId))
                    {
                        settings.IsFirstMobilPhoneEnabled = (item as RequestItem<bool>).Value;
                    }

                    else if (item.Id.Equals(_checkBoxSecondMobilPhoneId))
                    {
                        settings.IsSecondMobilPhoneEnabled = (item as RequestItem<bool>).Value;
                    }
                }
                settings.IsSmsNotificationEnabled = settings.IsContactPhoneEnabled ||
                    settings.IsFirstMobilPhoneEnabled ||
                    settings.IsSecondMobilPhoneEnabled;
            }
            else
            {
                // An inactive SMS group explicitly turns SMS off. The email handler has no
                // matching branch.
                settings.IsSmsNotificationEnabled = false;
            }
        }

        public ScheduledTask CreateTask(IConfig settings)
        {
            return new AppointmentTask(settings);
        }

        /// <summary>
        /// Returns null because this scheduler has no custom configuration dialog; see
        /// SupportsCustomConfig.
        /// </summary>
        public FunctionResponse<IConfig> ShowConfig()
        {
            return null;
        }

        /// <summary>
        /// Builds the form from the given settings, or from defaults when none are given. Each
        /// saved Guid is looked up in its option list, and a value with no match shows as an empty
        /// selection.
        /// </summary>
        private List<BaseRequestItem> CreateBaseRequestItem(AppointmentReminderSettings settings = null)
        {
            var notifyOptions = NotifyOption.OptionValues;
            if (settings == null)
            {
                settings = new AppointmentReminderSettings();
            }

            List<BaseRequestItem> contentTimeNotify = new List<BaseRequestItem>();
            List<BaseRequestItem> contenNotifyEmailOption = new List<BaseRequestItem>();
            List<BaseRequestItem> contenNotifySMSOption = new List<BaseRequestItem>();

            List<BaseRequestItem> AppoimentSettings = new List<BaseRequestItem>();

            // These lists feed both the comboboxes and the lookups of the saved category and
            // status.
            var calendarTypes = AppointmentsByEntitiesReport.GetSchedulerCategories();
            var stateTypes = AppointmentsByEntitiesReport.GetSchedulerStatuses();

            var selectedCategory = calendarTypes.FirstOrDefault(c => c.SchedulerId.Equals(settings.AppointmentCategory));
            var selectedStatus = stateTypes.FirstOrDefault(c => c.SchedulerId.Equals(settings.AppointmentStatus));

            AppoimentSettings.Add(new RequestItemOptions<SchedulerCrmCategoriesBE>(Language.Translate(33005), selectedCategory, calendarTypes, "DisplayName", "")
            {
                Id = _selectedCategoryId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal
            });

            AppoimentSettings.Add(new RequestItemOptions<SchedulerCrmStatusesBE>(Language.Translate(40179), selectedStatus, stateTypes, "DisplayName", "")
            {
                Id = _selectedStatusId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal
            });

            // An unknown or default NotificationDeadline finds no option, so the combobox starts
            // empty and the validator then requires a choice.
            var notifyOptionValue = notifyOptions.FirstOrDefault(x => x.Id.Equals(settings.NotificationDeadline));
            contentTimeNotify.Add(new RequestItemOptions<NotifyOption>(Language.Translate(46703), notifyOptionValue, notifyOptions, "Description", "")
            {
                Id = _timeOptionComboboxId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal
            });
            contentTimeNotify.Add(new RequestItem<int>(Language.Translate(46711), settings.NotificationInterval)
            {
                Id = _timeUnitId,
                CaptionPosition = LabelPosition.Top,
                Template = ItemTemplate.Numeric,
                ItemSize = DataRequestItemHeight.Normal
            });
            // This group is created active, and AllowGroupActivation is false, so the user cannot
            // deactivate it and HandleTimeOptionGroupItem always reads its contents.
            AppoimentSettings.Add(new RequestItemGroup(Language.Translate(46712))
            {
                Id = _groupTimeOptionId,
                Content = contentTimeNotify,
                Orientation = ItemGroupOrientation.Vertical,
                IsGroupActive = true,
                AllowGroupActivation = false
            });


            // Email lookup is limited to the filtered _emailConfigurations list.
            var emailValue = _emailConfigurations.FirstOrDefault(x => x.Id.Equals(settings.SelectedEmail));
            contenNotifyEmailOption.Add(new RequestItemOptions<EmailConfiguration>(Language.Translate(43873), emailValue, _emailConfigurations, "Description", "")
            {
                Id = _selectedEmailId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal
            });


            var layoutHtmlValue = _listLayoutsHTML.FirstOrDefault(x => x.Guid == settings.LayoutHtmlId);
            contenNotifyEmailOption.Add(new RequestItemOptions<Layout>(Language.Translate(38189), layoutHtmlValue, _listLayoutsHTML, "Name", "")
            {
                Id = _selectedLayoutHtmlId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal
            });

            contenNotifyEmailOption.Add(new RequestItem<bool>(Language.Translate(39413), settings.IsContactEmailEnabled)
            {
                Id = _checkBoxContactEmailId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal
            });

            contenNotifyEmailOption.Add(new RequestItem<bool>(Language.Translate(39416), settings.IsFirstEmailEnabled)
            {
                Id = _checkBoxFirsEmailId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal
            });

            // The second-email checkbox is the only item in the form marked IsRequired.
            contenNotifyEmailOption.Add(new RequestItem<bool>(Language.Translate(39415), settings.IsSecondEmailEnabled)
            {
                Id = _checkBoxSecondlEmailId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal,
                IsRequired = true
            });

            // This group is created active and cannot be toggled, so HandleEmailGroupItem always
            // reads it.
            AppoimentSettings.Add(new RequestItemGroup(Language.Translate(46165))
            {
                Id = _groupEmailId,
                Content = contenNotifyEmailOption,
                Orientation = ItemGroupOrientation.Vertical,
                IsGroupActive = true,
                AllowGroupActivation = false
            });


            var layoutSMSValue = _listLayoutsSMS.FirstOrDefault(x => x.Guid == settings.LayoutSMSId);
            // The SMS layout can be edited only when SMS is installed. Otherwise it keeps whatever
            // saved layout was found.
            contenNotifySMSOption.Add(new RequestItemOptions<Layout>(Language.Translate(46715), layoutSMSValue, _listLayoutsSMS, "Name", "")
            {
                Id = _selectedLayoutSMSId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal,
                AllowEdit = _isSmsInstalled,
            });

            // Whether the contact-phone checkbox can be edited depends on the global SMS
            // AlfaSender being non-empty, not on _isSmsInstalled.
            contenNotifySMSOption.Add(new RequestItem<bool>(Language.Translate(4276), settings.IsContactPhoneEnabled)
            {
                Id = _checkBoxContactPhoneId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal,
                AllowEdit = !string.IsNullOrEmpty(GlobalVars.GlobalSMSConfig.AlfaSender)
            });
            contenNotifySMSOption.Add(new RequestItem<bool>(Language.Translate(31272), settings.IsFirstMobilPhoneEnabled)
            {
                Id = _checkBoxFirstMobilPhoneId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal,
                AllowEdit = _isSmsInstalled
            });
            contenNotifySMSOption.Add(new RequestItem<bool>(Language.Translate(31273), settings.IsSecondMobilPhoneEnabled)
            {
                Id = _checkBoxSecondMobilPhoneId,
                CaptionPosition = LabelPosition.Top,
                ItemSize = DataRequestItemHeight.Normal,
                AllowEdit = _isSmsInstalled
            });

            // This group is created active and cannot be toggled, so the inactive branch in
            // HandleSMSGroupItem is not reached through this form.
            AppoimentSettings.Add(new RequestItemGroup(Language.Translate(46710))
            {
                Id = _groupSMSId,
                Content = contenNotifySMSOption,
                Orientation = ItemGroupOrientation.Vertical,
                IsGroupActive = true,
                AllowGroupActivation = false
            });

            // The validator closes over settings and the three content lists and reads items by
            // position. Reordering or inserting any Add above breaks the casts below. Checks run
            // in a fixed order and the first failure shows its message and returns false.
            AppoimentSettings.Add(new RequestItemValidator(a =>
            {
                // Both channel flags are recomputed from the live checkbox values and written into
                // the captured settings object. A channel counts as enabled if any checkbox in its
                // group is ticked.
                settings.IsEmailNotificationEnabled = contenNotifyEmailOption.OfType<RequestItem<bool>>().Any(x => x.Value);
                settings.IsSmsNotificationEnabled = contenNotifySMSOption.OfType<RequestItem<bool>>().Any(x => x.Value);

                // The positions follow the Add order above: category first in AppoimentSettings,
                // deadline and interval in the time group, email then HTML layout, and the SMS
                // layout first in its group.
                var selectedProcedureItem = (RequestItemOptions<SchedulerCrmCategoriesBE>)AppoimentSettings[0];
                var timeOption = (RequestItemOptions<NotifyOption>)contentTimeNotify[0];
                var timeInterval = (RequestItem<int>)contentTimeNotify[1];
                var selectedEmail = (RequestItemOptions<EmailConfiguration>)contenNotifyEmailOption[0];
                var selectedLayoutHTML = (RequestItemOptions<Layout>)contenNotifyEmailOption[1];
                var selectedLayoutSMS = (RequestItemOptions<Layout>)contenNotifySMSOption[0];

                // The status combobox is not checked, so an empty status passes validation.
                if (selectedProcedureItem.Value == null)
                {
                    MessageDispatcher.Show(Language.Translate(34209), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                    return false;
                }
                if (timeOption.Value == null)
                {
                    MessageDispatcher.Show(Language.Translate(46732), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                    return false;
                }
                // For example, 0 or a negative interval is rejected and 1 is accepted.
                if (timeInterval.Value < 1)
                {
                    MessageDispatcher.Show(Language.Translate(46731), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                    return false;
                }
                // At least one recipient checkbox must be ticked in either the email or the SMS
                // group.
                if (!settings.IsEmailNotificationEnabled && !settings.IsSmsNotificationEnabled)
                {
                    MessageDispatcher.Show(Language.Translate(34209), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                    return false;
                }
                // An enabled email channel needs both a sender configuration and an HTML layout.
                if (settings.IsEmailNotificationEnabled)
                {
                    if (selectedEmail.Value == null)
                    {
                        MessageDispatcher.Show(Language.Translate(46726), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                        return false;
                    }
                    if (selectedLayoutHTML.Value == null)
                    {
                        MessageDispatcher.Show(Language.Translate(40167), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                        return false;
                    }
                }

                // Selections are rejected when their channel is off. To turn email off, the email
                // and HTML layout must be cleared as well as the checkboxes.
                if (selectedEmail.Value != null && !settings.IsEmailNotificationEnabled)
                {
                    MessageDispatcher.Show(Language.Translate(46726), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                    return false;
                }
                if (selectedLayoutHTML.Value != null && !settings.IsEmailNotificationEnabled)
                {
                    MessageDispatcher.Show(Language.Translate(40167), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                    return false;
                }
                if (settings.IsSmsNotificationEnabled)
                {
                    if (selectedLayoutSMS.Value == null)
                    {
                        MessageDispatcher.Show(Language.Translate(40169), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                        return false;
                    }
                }
                // Same rule for SMS: a chosen SMS layout with no phone ticked is rejected.
                if (!settings.IsSmsNotificationEnabled && selectedLayoutSMS.Value != null)
                {
                    MessageDispatcher.Show(Language.Translate(46727), Language.Translate(46694), MessageButton.OK, MessageImage.Error);
                    return false;
                }

                // When SMS is not installed, only email counts. For example, only the contact
                // phone ticked, with an SMS layout chosen, passes every check above but returns
                // false with no message.
                if (!_isSmsInstalled) return settings.IsEmailNotificationEnabled;
                return settings.IsEmailNotificationEnabled || settings.IsSmsNotificationEnabled;
            }));

            return AppoimentSettings;
        }

        /// <summary>
        /// Loads the SMS configuration keyed by SolroMex.Number through ConfigProvider.Get, which
        /// reports success as a bool.
        /// </summary>
        private void ConfigureSmsSettings()
        {
            ConfigProvider configProvider = new ConfigProvider();

            SmsConfig config = new SmsConfig()
            {
                SecondaryId = SolroMex.Number
            };
            bool configRet = configProvider.Get(config);
            // SMS counts as installed only when the config load succeeds and the client country
            // code equals 351.
            _isSmsInstalled = configRet && SolroMex.ClientCountryCode == 351;
        }
    }
}
