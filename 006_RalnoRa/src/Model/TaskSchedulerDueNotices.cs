using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Model
{
    /// <summary>
    /// Scheduler for the due notices (the customer mailing of statements and overdue notices, run
    /// by DueNoticesTask). It builds the settings form, turns a filled form back into
    /// DueNoticesTaskSettings and checks it as the mailing screen does, then creates the task.
    /// </summary>
    public class TaskSchedulerDueNotices : ITaskScheduler
    {
        public static Guid SchedulerId { get; } = new Guid("126C73E8-AA87-4244-84F4-15057F91D9A5");

        private readonly Guid _initialCustomerId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E01");
        private readonly Guid _finalCustomerId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E02");
        private readonly Guid _analysisDaysId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E03");
        private readonly Guid _sendExtractId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E04");
        private readonly Guid _sendWarningId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E05");
        private readonly Guid _onlyDueValuesId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E06");
        private readonly Guid _mbReferenceId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E07");
        private readonly Guid _layoutId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E08");
        private readonly Guid _emailAccountId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E09");
        private readonly Guid _contactEmailId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E0A");
        private readonly Guid _generalEmailId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E0B");
        private readonly Guid _secondaryEmailId = new Guid("9F1C2D3E-4A5B-4C6D-8E7F-0A1B2C3D4E0C");

        private readonly List<Layout> _layouts;
        private readonly List<EmailConfiguration> _emailConfigurations;

        public TaskSchedulerDueNotices()
        {
            var layoutProvider = new LayoutProvider();
            _layouts = layoutProvider.GetLayoutsForPath(typeof(CustomerAccountReport).GetReportsLayoutPath(), LayoutTypes.Html)
                .Concat(layoutProvider.GetLayoutsForPath(typeof(CustomerDueDocumentsData).GetReportsLayoutPath(), LayoutTypes.Html)).ToList();
            _emailConfigurations = new EmailConfigurationProvider().GetAll().Where(x => x.PermissionType == PermissionTypes.AllUsers && x.ClientType == EmailClientType.XD).ToList();
        }

        public Guid Id => SchedulerId;

        public string TaskName => Language.Translate(30028);

        public string TaskDescription => Language.Translate(45057);

        public bool SupportsCustomConfig => false;

        public List<BaseRequestItem> Settings => CreateBaseRequestItems(new DueNoticesTaskSettings { SendCustomerExtract = true, AnalysisDays = 30 });

        public bool CanBeLoaded()
        {
            return true;
        }

        public IConfig CreateSettings()
        {
            return new DueNoticesTaskSettings();
        }

        /// <summary>Null, after one warning, when the settings would not send.</summary>
        public IConfig CreateSettings(List<BaseRequestItem> baseRequestItems)
        {
            List<BaseRequestItem> items = baseRequestItems.OfType<RequestItemGroup>().SelectMany(g => g.Content).Concat(baseRequestItems).ToList();
            T Value<T>(Guid id)
            {
                BaseRequestItem item = items.FirstOrDefault(x => x.Id == id);
                return item is RequestItem<T> value ? value.Value : item is RequestItemOptions<T> option ? option.Value : default(T);
            }
            var settings = new DueNoticesTaskSettings
            {
                InitialCustomerKeyId = Value<string>(_initialCustomerId),
                FinalCustomerKeyId = Value<string>(_finalCustomerId),
                AnalysisDays = Value<int>(_analysisDaysId),
                SendCustomerExtract = Value<bool>(_sendExtractId),
                SendLiquidationWarning = Value<bool>(_sendWarningId),
                OnlyIncludeWithDueValues = Value<bool>(_onlyDueValuesId),
                GenerateMBreference = Value<bool>(_mbReferenceId),
                IdSelectedLayout = Value<Layout>(_layoutId)?.Guid ?? Guid.Empty,
                ConfiguredEmail = Value<EmailConfiguration>(_emailAccountId)?.Id ?? Guid.Empty,
                ContactEmail = Value<bool>(_contactEmailId),
                GeneralEmail = Value<bool>(_generalEmailId),
                SecondaryEmail = Value<bool>(_secondaryEmailId)
            };

            var helper = new HelperSendDueNotices { StartDate = DateTime.Today.AddDays(-settings.AnalysisDays), EndDate = DateTime.Today };
            FunctionResponse response = helper.CommonValidations(settings.InitialCustomerKeyId, settings.FinalCustomerKeyId);
            response.Merge(helper.ValidateSending(settings.SendCustomerExtract, settings.SendLiquidationWarning, Value<Layout>(_layoutId)));
            if (settings.ConfiguredEmail == Guid.Empty)
                response.AppendError(Language.Translate(46717));
            if (!settings.ContactEmail && !settings.GeneralEmail && !settings.SecondaryEmail)
                response.AppendError(Language.Translate(46718));
            if (!response.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(38168), response.GetErrorMessage());
                return null;
            }
            return settings;
        }

        public List<BaseRequestItem> CreateSettings(ScheduledTask task)
        {
            return task.Settings is DueNoticesTaskSettings settings ? CreateBaseRequestItems(settings) : new List<BaseRequestItem>();
        }

        public ScheduledTask CreateTask(IConfig settings)
        {
            return new DueNoticesTask(settings);
        }

        public FunctionResponse<IConfig> ShowConfig()
        {
            return null;
        }

        private List<BaseRequestItem> CreateBaseRequestItems(DueNoticesTaskSettings settings)
        {
            var customers = new List<BaseRequestItem>
            {
                Item(Language.Translate(34682) + " >=", settings.InitialCustomerKeyId, _initialCustomerId),
                Item(Language.Translate(34682) + " <=", settings.FinalCustomerKeyId, _finalCustomerId),
                Item("Dias de análise", settings.AnalysisDays, _analysisDaysId)
            };
            var sending = new List<BaseRequestItem>
            {
                Item(Language.Translate(30027), settings.SendCustomerExtract, _sendExtractId),
                Item(Language.Translate(30062), settings.SendLiquidationWarning, _sendWarningId),
                Item("Só clientes com valores em dívida", settings.OnlyIncludeWithDueValues, _onlyDueValuesId),
                Item("Gerar referência MB", settings.GenerateMBreference, _mbReferenceId),
                new RequestItemOptions<Layout>(Language.Translate(38180), _layouts.FirstOrDefault(x => x.Guid == settings.IdSelectedLayout), _layouts, "Name", "")
                    { Id = _layoutId, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.SingleLine },
                new RequestItemOptions<EmailConfiguration>(Language.Translate(46381), _emailConfigurations.FirstOrDefault(x => x.Id == settings.ConfiguredEmail), _emailConfigurations, "Description", "")
                    { Id = _emailAccountId, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.SingleLine },
                Item(Language.Translate(39414), settings.ContactEmail, _contactEmailId),
                Item(Language.Translate(39413), settings.GeneralEmail, _generalEmailId),
                Item(Language.Translate(39415), settings.SecondaryEmail, _secondaryEmailId)
            };
            return new List<BaseRequestItem>
            {
                new RequestItemGroup(Language.Translate(30017)) { Content = customers, AllowGroupActivation = false, Orientation = ItemGroupOrientation.Vertical },
                new RequestItemGroup(Language.Translate(30410)) { Content = sending, AllowGroupActivation = false, Orientation = ItemGroupOrientation.Vertical }
            };
        }

        private static RequestItem<T> Item<T>(string caption, T value, Guid id)
        {
            return new RequestItem<T>(caption, value) { Id = id, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.SingleLine };
        }
    }
}
