/*
 * Describes the SAF-T scheduled task to the scheduler. It builds the settings form: a directory
 * picker, application checkboxes shown only for certification numbers found in the document
 * series, and option checkboxes. It reads submitted form items back into SendSaftSettings, and it
 * creates SendSaftTask instances. Form items are matched by fixed GUIDs, so CreateBaseRequestItem
 * and the parsing in CreateSettings must use the same ids. Settings that enable an option
 * unavailable on this system are rejected with a warning and a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Model
{
    public class TaskScheduleSAFT : ITaskScheduler
    {
        public Guid Id => SchedulerId;

        public string TaskName => Language.Translate(35508);

        public string TaskDescription => Language.Translate(46170);
        public bool SupportsCustomConfig => false;

        /// <summary>
        /// Each read builds a new list from default settings.
        /// </summary>
        public List<BaseRequestItem> Settings => GetSettingSaftItem();

        /// <summary>
        /// These ids tie the form items built in CreateBaseRequestItem to the handlers that read
        /// them back. Changing an id on only one side leaves that value unread. _checkBoxRestailId
        /// is the id for the XDRetail setting.
        /// </summary>
        private readonly Guid _directoryPathId = new Guid("{C876A201-90BF-48A1-8A30-39047D318C63}");
        private readonly Guid _checkBoxRestId = new Guid("{2321A1B4-67AA-412E-B957-4F56271E6B4B}");
        private readonly Guid _checkBoxPosId = new Guid("{F1BF51D8-8492-4643-9158-482F1E47403C}");
        private readonly Guid _checkBoxRestailId = new Guid("{9285CDAC-40A6-40F4-85BF-055CFB862385}");
        private readonly Guid _checkBoxGCId = new Guid("{F0E9DC24-9D66-48D9-9EC8-2D1E9CE18FCA}");
        private readonly Guid _groupAplicationId = new Guid("{824580DA-119A-4275-9462-0B3B573D58C8}");
        private readonly Guid _groupOptionsId = new Guid("{11A1E7FC-4660-43DE-BCBD-3448797BB246}");
        private readonly Guid _checkBoxSendByEmailId = new Guid("{280C6025-41AC-460C-8387-48A448039B69}");
        private readonly Guid _checkBoxSubmissionId = new Guid("{FDD30743-5616-41B3-A888-DCF518E6884E}");
        private readonly Guid _checkBoxExportToCloudId = new Guid("{F1584FDF-43AD-4824-923B-F695D9BB8F59}");
        private readonly SendSaftHelper _sendSaftHelper = new SendSaftHelper();

        /// <summary>
        /// Static, so SendSaftTask can return it as its TaskSchedulerId without an instance.
        /// </summary>
        public static Guid SchedulerId { get; } = new Guid("{5201FD75-6732-4601-B3AD-2AB910CFBEEC}");

        public IConfig CreateSettings()
        {
            return new SendSaftSettings();
        }

        public List<BaseRequestItem> CreateSettings(ScheduledTask task)
        {
            // `as` yields null for non-SendSaftSettings values, including null, and an empty item
            // list is then returned.
            SendSaftSettings settingsSaft = task.Settings as SendSaftSettings;
            return settingsSaft == null
                ? new List<BaseRequestItem>()
                : CreateBaseRequestItem(settingsSaft);
        }

        public IConfig CreateSettings(List<BaseRequestItem> baseRequestItems)
        {
            SendSaftSettings settingsSaft = new SendSaftSettings();
            // Dispatch table keyed by top-level item id. Both groups go to HandleGroupItem, which
            // then routes by group id. The directory item must be a RequestItem<string>.
            Dictionary<Guid, Action<BaseRequestItem>> actions = new Dictionary<Guid, Action<BaseRequestItem>>
            {
                { _directoryPathId, (item) => settingsSaft.Directory = (item as RequestItem<string>).Value },
                { _groupAplicationId, (item) => HandleGroupItem(item as RequestItemGroup, settingsSaft) },
                { _groupOptionsId, (item) => HandleGroupItem(item as RequestItemGroup, settingsSaft) }
            };

            // Items whose id has no entry, such as the validator, are skipped. Any setting whose
            // item is absent keeps its default.
            var filteredItems = baseRequestItems.Where(item => actions.ContainsKey(item.Id));

            foreach (var item in filteredItems)
            {
                actions[item.Id].Invoke(item);
            }
            // The checks run in order: e-mail, cloud, submission. The first enabled option that is
            // unavailable shows a warning and returns null instead of settings.
            if (settingsSaft.IsSendByEmailEnabled && !_sendSaftHelper.IsEmailConfiguredForSchedulerService())
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(38168), Language.Translate(46326));
                return null;
            }
            if(settingsSaft.IsCloudExportEnabled && !GlobalVars.IsXDCloudActive)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "A integração com XD Cloud não está activa no sistema. A opção de upload para o XD Cloud não pode ser usada.", Language.Translate(46326));
                return null; 
            }
            if(settingsSaft.IsSubmissionEnabled && !_sendSaftHelper.IsSubmissionEnabled)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "A submissão automática do saft não está ativa no sistema. A opção de submissão automática não pode ser usada.", Language.Translate(46326));
                return null;
            }
            return settingsSaft;
        }

        private void HandleGroupItem(RequestItemGroup groupItem, SendSaftSettings sendSaftSettings)
        {
            // groupItem is null when the item was not a RequestItemGroup, and that item is
            // ignored.
            if (groupItem == null) return;

            // Both handlers are called, but each returns unless the group id is its own, so only
            // the matching one acts.
            HandleApplicationGroupItems(groupItem, sendSaftSettings);
            HandleOptionsGroupItems(groupItem, sendSaftSettings);
        }

        private void HandleApplicationGroupItems(RequestItemGroup groupItem, SendSaftSettings sendSaftSettings)
        {
            if (groupItem.Id != _groupAplicationId) return;

            // Checkbox values are read as RequestItem<bool>. Unknown ids in the group are ignored.
            foreach (BaseRequestItem item in groupItem.Content)
            {
                if (item.Id == _checkBoxGCId)
                {
                    sendSaftSettings.XDGc = (item as RequestItem<bool>).Value;
                }
                else if (item.Id == _checkBoxPosId)
                {
                    sendSaftSettings.XDPos = (item as RequestItem<bool>).Value;
                }
                else if (item.Id == _checkBoxRestailId)
                {
                    sendSaftSettings.XDRetail = (item as RequestItem<bool>).Value;
                }
                else if (item.Id == _checkBoxRestId)
                {
                    sendSaftSettings.XDRest = (item as RequestItem<bool>).Value;
                }
            }
        }

        private void HandleOptionsGroupItems(RequestItemGroup groupItem, SendSaftSettings sendSaftSettings)
        {
            if (groupItem.Id != _groupOptionsId) return;

            foreach (BaseRequestItem item in groupItem.Content)
            {
                if (item.Id == _checkBoxSendByEmailId)
                {
                    sendSaftSettings.IsSendByEmailEnabled = (item as RequestItem<bool>).Value;
                }
                else if (item.Id == _checkBoxSubmissionId)
                {
                    sendSaftSettings.IsSubmissionEnabled = (item as RequestItem<bool>).Value;
                }
                else if (item.Id == _checkBoxExportToCloudId)
                {
                    sendSaftSettings.IsCloudExportEnabled = (item as RequestItem<bool>).Value;
                }
            }
        }

        /// <summary>
        /// The settings are handed to the SendSaftTask constructor, which casts them to
        /// SendSaftSettings.
        /// </summary>
        public ScheduledTask CreateTask(IConfig settings)
        {
            return new SendSaftTask(settings);
        }

        public FunctionResponse<IConfig> ShowConfig()
        {
            return null;
        }

        private List<BaseRequestItem> CreateBaseRequestItem(SendSaftSettings settings = null)
        {
            // When no settings are given, the directory defaults to the terminal's configured
            // SAF-T export path, or to the desktop if that path is empty.
            string defaultDirectory = string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.ExportSAFTPath) ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : IniFile.TerminalConfiguration.TerminalMisc.ExportSAFTPath;
            settings = settings ?? new SendSaftSettings() { Directory = defaultDirectory };

            List<BaseRequestItem> contentAplicationList = new List<BaseRequestItem>();
            List<BaseRequestItem> contentOptionsList = new List<BaseRequestItem>();
            List<BaseRequestItem> contentList = new List<BaseRequestItem>();

            // Application checkboxes appear only for Portugal, and only for certification numbers
            // present among the document series. For example, series with only 1523 produce just
            // the XDPos checkbox.
            if (SolroMex.ClientCountryCode == 351) // Portugal - SAF-T (PT)
            {
                var seriesGlobalSaft = GlobalVars.GlobalListXConfigDocumentsSeries;
                if (seriesGlobalSaft != null && seriesGlobalSaft.Count > 0)
                {
                    if (GlobalVars.GlobalListXConfigDocumentsSeries.Exists(x => x.CertificationNumber.Equals(2123)))
                    {
                        contentAplicationList.Add(new RequestItem<bool>("Gestão Comercial", settings.XDGc) { Id = _checkBoxGCId, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.Single });
                    }
                    if (GlobalVars.GlobalListXConfigDocumentsSeries.Exists(x => x.CertificationNumber.Equals(1522)))
                    {
                        contentAplicationList.Add(new RequestItem<bool>("XDRest/Disco", settings.XDRest) { Id = _checkBoxRestId, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.Single });
                    }
                    if (GlobalVars.GlobalListXConfigDocumentsSeries.Exists(x => x.CertificationNumber.Equals(1523)))
                    {
                        contentAplicationList.Add(new RequestItem<bool>("XDPos", settings.XDPos) { Id = _checkBoxPosId, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.Single });
                    }
                    if (GlobalVars.GlobalListXConfigDocumentsSeries.Exists(x => x.CertificationNumber.Equals(2611)))
                    {
                        contentAplicationList.Add(new RequestItem<bool>("XD Retail", settings.XDRetail) { Id = _checkBoxRestailId, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.Single });
                    }
                }
            }
            contentList.Add(new RequestItem<string>(Language.Translate(41104), settings.Directory) { Id = _directoryPathId, CaptionPosition = LabelPosition.Left, Template = ItemTemplate.DirectoryBrowser, ItemSize = DataRequestItemHeight.Single });

            if (SolroMex.ClientCountryCode == 351) // Portugal - SAF-T (PT)
            {
                // Outside Portugal, the applications group and the submission checkbox are left
                // out, so CreateSettings leaves those flags false.
                contentList.Add(new RequestItemGroup("Aplicações") { Id = _groupAplicationId, Content = contentAplicationList, AllowGroupActivation = false });
                // Each option stays editable when its feature is available or when it is already
                // checked, so a checked option can still be cleared after the feature is turned
                // off.
                contentOptionsList.Add(new RequestItem<bool>("Submissão", settings.IsSubmissionEnabled) { Id = _checkBoxSubmissionId, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.Single, AllowEdit = _sendSaftHelper.IsSubmissionEnabled || settings.IsSubmissionEnabled });
            }
            contentOptionsList.Add(new RequestItem<bool>("Enviar por email", settings.IsSendByEmailEnabled) { Id = _checkBoxSendByEmailId, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.Single, AllowEdit = _sendSaftHelper.IsEmailConfiguredForSchedulerService() || settings.IsSendByEmailEnabled });
            contentOptionsList.Add(new RequestItem<bool>("Upload para o XDCloud", settings.IsCloudExportEnabled) { Id = _checkBoxExportToCloudId, CaptionPosition = LabelPosition.Left, ItemSize = DataRequestItemHeight.Single, AllowEdit = GlobalVars.IsXDCloudActive || settings.IsCloudExportEnabled });
            contentList.Add(new RequestItemGroup("Opções") { Id = _groupOptionsId, Content = contentOptionsList, AllowGroupActivation = false, Orientation = ItemGroupOrientation.Horizontal });

            // The validator reads the live checkbox values when it runs. At least one application
            // must be checked unless the country is Angola (244). A Portuguese setup with no
            // matching series has no checkboxes, so validation then fails.
            contentList.Add(new RequestItemValidator(a =>
            {
                bool isValid = contentAplicationList.OfType<RequestItem<bool>>().Any(x => x.Value) || SolroMex.ClientCountryCode == 244; // Angola - Saft-AO (AO)
                if (!isValid)
                    MessageDispatcher.Show("É necessário escolher uma das aplicações", "Envio de saft", MessageButton.OK, MessageImage.Warning);
                return isValid;
            }));


            return contentList;
        }

        private List<BaseRequestItem> GetSettingSaftItem()
        {
            // Passing null makes CreateBaseRequestItem use default settings.
            return CreateBaseRequestItem(null);
        }

        public bool CanBeLoaded()
        {
            return true;
        }
    }
}
