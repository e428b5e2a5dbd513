/*
 * Offers a backup task type to the scheduler. It builds a settings form of request items, reads
 * the edited items back into a BackupTaskSettings, validates them and creates AutomaticBackup
 * tasks from the result. The form has a local directory item and an FTP group that the user can
 * switch on or off. CreateBaseRequestItem writes each item with a fixed Guid id, and
 * CreateSettings, HandleFTPGroupItem and the Set*Property methods find values by those same ids.
 * Validation shows a warning for the first problem found and, when FTP is on, tries a real
 * directory listing on the server before accepting the settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public class TaskSchedulerBackup : ITaskScheduler
    {
        /// <summary>
        /// Id returns this static value, so every instance reports the same scheduler identity.
        /// </summary>
        public static Guid SchedulerId { get; } = new Guid("95C68BB8-107F-4E1E-9006-FFC3A5F775EA");
        /// <summary>
        /// These ids tag the request items built in CreateBaseRequestItem and are the keys that
        /// CreateSettings and the Set*Property methods dispatch on; an id changed on one side only
        /// stops that value from being read back.
        /// </summary>
        private readonly Guid _directoryPathId = new Guid("8D81D2F4-E7D8-4F71-94DE-0670A3BCC4B4");
        private readonly Guid _destinationPathId = new Guid("6E4FF318-D8DB-4699-83B1-3931B5812753");
        private readonly Guid _portId = new Guid("F8F743E9-67F8-49B5-A7A4-156235743531");
        private readonly Guid _userNameId = new Guid("433F963C-DFD8-4A58-AA10-EAAF3AFBD096");
        private readonly Guid _passwordId = new Guid("2AB4F4A0-C6B8-4220-B1BF-D6D727379F43");
        private readonly Guid _serverId = new Guid("C39C32E7-B557-4953-AEF4-FB8CAAA9076B");
        private readonly Guid _useSSLId = new Guid("0D73B3DB-29A3-4B7A-AC89-DC2B3176CBB8");
        private readonly Guid _contentListFTPId = new Guid("774EC4A2-FEF8-446E-8A48-4B0E4D810395");
        public Guid Id
        {
            get { return SchedulerId; }
        }
        public string TaskName
        {
            get { return Language.Translate(10103); }
        }
        public string TaskDescription
        {
            get { return Language.Translate(46275); }
        }
        public bool SupportsCustomConfig
        {
            get { return false; }
        }
        /// <summary>
        /// Built anew on each read from a default BackupTaskSettings, so callers get fresh item
        /// objects that no one else holds.
        /// </summary>
        public List<BaseRequestItem> Settings
        {
            get { return GetSettingItem(); }
        }

        public bool CanBeLoaded()
        {
            return true;
        }

        public IConfig CreateSettings()
        {
            return new BackupTaskSettings();
        }
        /// <summary>
        /// Reads only the top-level directory item and the FTP group; items with any other id are
        /// ignored. It expects the directory item to be a RequestItem&lt;string&gt; and the FTP
        /// item a RequestItemGroup, since the casts use as and the results are then used directly.
        /// Returns null when validation fails, after a warning has been shown to the user.
        /// </summary>
        public IConfig CreateSettings(List<BaseRequestItem> baseRequestItems)
        {
            BackupTaskSettings backupSettings = new BackupTaskSettings();
            var actions = new Dictionary<Guid, Action<BaseRequestItem>>
    {
        { _directoryPathId, item => backupSettings.Path = (item as RequestItem<string>).Value },
        { _contentListFTPId, item => HandleFTPGroupItem(item as RequestItemGroup, backupSettings) },
    };

            // Items are handled in list order, so if an id occurs twice the later item's value
            // wins.
            foreach (var item in baseRequestItems.Where(item => actions.ContainsKey(item.Id)))
            {
                actions[item.Id].Invoke(item);
            }

            // This can block on a network check when the FTP group is active.
            if (!ValidateBackupTaskSettings(backupSettings))
            {
                return null;
            }

            return backupSettings;
        }
        /// <summary>
        /// Turns a stored task back into form items; a task whose Settings is null or of another
        /// type yields an empty list rather than default items.
        /// </summary>
        public List<BaseRequestItem> CreateSettings(ScheduledTask task)
        {
            if (!(task.Settings is BackupTaskSettings settings))
            {
                return new List<BaseRequestItem>();
            }

            return CreateBaseRequestItem(settings);
        }
        public ScheduledTask CreateTask(IConfig settings)
        {
            return new AutomaticBackup(settings);
        }
        /// <summary>
        /// Always null, in line with SupportsCustomConfig returning false.
        /// </summary>
        public FunctionResponse<IConfig> ShowConfig()
        {
            return null;
        }

        #region private methods
        private List<BaseRequestItem> GetSettingItem()
        {
            return CreateBaseRequestItem();
        }

        /// <summary>
        /// With no settings, the form is filled from a new BackupTaskSettings. The FTP fields are
        /// gathered into one group whose IsGroupActive mirrors UseFTP, which HandleFTPGroupItem
        /// later turns back into UseFTP. The result always has exactly two top-level items: the
        /// directory chooser and the FTP group.
        /// </summary>
        private List<BaseRequestItem> CreateBaseRequestItem(BackupTaskSettings settings = null)
        {
            if (settings == null)
            {
                settings = new BackupTaskSettings();
            }

            var listFTP = new List<BaseRequestItem>();
            AddRequestItem(listFTP, Language.Translate(12219), settings.Server, _serverId);
            // T is inferred from each property's type, and ProcessSubItems looks handlers up by
            // exact runtime type, so changing the type of Port, UseSSL or a string property also
            // needs the matching map entry there.
            AddRequestItem(listFTP, Language.Translate(12220), settings.Port, _portId);
            AddRequestItem(listFTP, Language.Translate(12221), settings.UserName, _userNameId);
            AddRequestItem(listFTP, Language.Translate(12222), settings.Password, _passwordId, template: ItemTemplate.Password);
            AddRequestItem(listFTP, Language.Translate(46755), settings.DestinationPath, _destinationPathId);
            AddRequestItem(listFTP, Language.Translate(33562), settings.UseSSL, _useSSLId);

            var settingItems = new List<BaseRequestItem>
    {
        CreateRequestItem(Language.Translate(41104), settings.Path, _directoryPathId, template: ItemTemplate.DirectoryChooserCombo),
        new RequestItemGroup(Language.Translate(46756))
        {
            Id = _contentListFTPId,
            Content = listFTP,
            AllowGroupActivation = true,
            Orientation = ItemGroupOrientation.Vertical,
            IsRequired = false,
            IsGroupActive = settings.UseFTP
        }
    };

            return settingItems;
        }

        /// <summary>
        /// Same construction as CreateRequestItem but appends to a list; no caller here passes
        /// isRequired, so every item is optional.
        /// </summary>
        private void AddRequestItem<T>(List<BaseRequestItem> list, string message, T value, Guid id, ItemTemplate template = ItemTemplate.Default, bool isRequired = false)
        {
            list.Add(new RequestItem<T>(message, value)
            {
                Id = id,
                CaptionPosition = LabelPosition.Left,
                ItemSize = DataRequestItemHeight.Normal,
                IsRequired = isRequired,
                Template = template
            });
        }

        private RequestItem<T> CreateRequestItem<T>(string message, T value, Guid id, ItemTemplate template = ItemTemplate.Default, bool isRequired = false)
        {
            return new RequestItem<T>(message, value)
            {
                Id = id,
                CaptionPosition = LabelPosition.Left,
                ItemSize = DataRequestItemHeight.Normal,
                IsRequired = isRequired,
                Template = template
            };
        }

        /// <summary>
        /// When the group is switched off the sub-items are not read at all, so the FTP fields keep
        /// the defaults of the new BackupTaskSettings and are not validated; UseFTP becomes true
        /// only after the sub-items have been copied.
        /// </summary>
        private void HandleFTPGroupItem(RequestItemGroup groupItem, BackupTaskSettings settings)
        {
            if (!groupItem.IsGroupActive)
            {
                settings.UseFTP = false;
                return;
            }

            ProcessSubItems(groupItem.Content, settings);
            settings.UseFTP = true;
        }

        /// <summary>
        /// Lookup uses GetType, so an item whose runtime type is a subclass of
        /// RequestItem&lt;T&gt;, or uses another T, gets no handler and is skipped without error.
        /// </summary>
        private void ProcessSubItems(IEnumerable<BaseRequestItem> items, BackupTaskSettings settings)
        {
            var typeToMethodMap = new Dictionary<Type, Action<BaseRequestItem, BackupTaskSettings>>
    {
        { typeof(RequestItem<string>), (item, s) => SetStringProperty(item, s) },
        { typeof(RequestItem<int>), (item, s) => SetIntProperty(item, s) },
        { typeof(RequestItem<bool>), (item, s) => SetBoolProperty(item, s) },
    };

            foreach (var subItem in items)
            {
                if (typeToMethodMap.TryGetValue(subItem.GetType(), out var action))
                {
                    action(subItem, settings);
                }
            }
        }

        /// <summary>
        /// Covers the four string fields; an id not listed here, such as port or SSL, leaves the
        /// settings unchanged.
        /// </summary>
        private void SetStringProperty(BaseRequestItem item, BackupTaskSettings settings)
        {
            switch (item.Id)
            {
                case var id when id == _serverId:
                    if (item is RequestItem<string> serverItem)
                        settings.Server = serverItem.Value;
                    break;
                case var id when id == _userNameId:
                    if (item is RequestItem<string> userNameItem)
                        settings.UserName = userNameItem.Value;
                    break;
                case var id when id == _passwordId:
                    if (item is RequestItem<string> passwordItem)
                        settings.Password = passwordItem.Value;
                    break;
                case var id when id == _destinationPathId:
                    if (item is RequestItem<string> destinationPathItem)
                        settings.DestinationPath = destinationPathItem.Value;
                    break;
            }
        }

        private void SetIntProperty(BaseRequestItem item, BackupTaskSettings settings)
        {
            if (item.Id == _portId && item is RequestItem<int> portItem)
            {
                settings.Port = portItem.Value;
            }
        }

        private void SetBoolProperty(BaseRequestItem item, BackupTaskSettings settings)
        {
            if (item.Id == _useSSLId && item is RequestItem<bool> useSSLItem)
            {
                settings.UseSSL = useSSLItem.Value;
            }
        }

        private void ShowWarningMessage(string message)
        {
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(38168), message);
        }

        /// <summary>
        /// The path is checked first and the FTP checks run only when UseFTP is set, so a bad path
        /// stops validation before any network test; at most one warning is shown per call.
        /// </summary>
        private bool ValidateBackupTaskSettings(BackupTaskSettings settings)
        {
            if (!IsValidPath(settings.Path))
            {
                return false;
            }

            if (settings.UseFTP && !FtpSettingsValid(settings))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects an empty path and any path that resolves to a filesystem root. For example, C:\
        /// resolves to C:\, which equals its own root, so it is refused, while C:\Backups has root
        /// C:\ and a non-null parent, so it passes. Relative paths are resolved against the current
        /// directory, and an exception from GetFullPath on an invalid path is not caught here.
        /// </summary>
        private bool IsValidPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                ShowWarningMessage(Language.Translate(41073));
                return false;
            }

            string fullPath = System.IO.Path.GetFullPath(path);
            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(fullPath);

            if (System.IO.Path.GetPathRoot(fullPath) == fullPath || dirInfo.Parent == null)
            {
                ShowWarningMessage(Language.Translate(46738));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first missing value with its own warning;
        /// the slow connection test runs only after server, port, user name, password and
        /// destination path are all present.
        /// </summary>
        private bool FtpSettingsValid(BackupTaskSettings settings)
        {
            if (String.IsNullOrEmpty(settings.Server))
            {
                ShowWarningMessage(Language.Translate(37900));
                return false;
            }

            if (settings.Port <= 0)
            {
                ShowWarningMessage(Language.Translate(37901));
                return false;
            }

            if (string.IsNullOrEmpty(settings.UserName))
            {
                ShowWarningMessage(Language.Translate(37902));
                return false;
            }

            if (string.IsNullOrEmpty(settings.Password))
            {
                ShowWarningMessage(Language.Translate(37903));
                return false;
            }

            if (string.IsNullOrEmpty(settings.DestinationPath))
            {
                ShowWarningMessage(Language.Translate(46757));
                return false;
            }

            return TestFtpCredentialsWithCancellation(settings);
        }

        /// <summary>
        /// Shows a cancellable waiting dialog and runs the connection test synchronously on the
        /// calling thread. It then cancels and disposes the token source the dialog returned, and
        /// warns the user if the test failed.
        /// </summary>
        private bool TestFtpCredentialsWithCancellation(BackupTaskSettings settings)
        {
            CancellationTokenSource cancelToken = MessageDispatcher.ShowWaitingDialog(Language.Translate(44282), cancelAvailable: true);
            bool testFtpCredentials = TestFtpCredentials(settings);
            StopCancelToken(cancelToken);

            if (!testFtpCredentials)
            {
                ShowWarningMessage(Language.Translate(46759));
            }

            return testFtpCredentials;
        }
        /// <summary>
        /// A null source is skipped.
        /// </summary>
        private void StopCancelToken(CancellationTokenSource cancelToken)
        {
            if (cancelToken != null)
            {
                cancelToken.Cancel();
                cancelToken.Dispose();
            }
        }

        /// <summary>
        /// Tries to list the destination directory with the given credentials and reports success
        /// only for the status codes of an opened data connection; any exception, including a
        /// refused login or a malformed URL, gives false. The certificate callback on
        /// ServicePointManager is shared by the whole process, so the previous one is saved first
        /// and restored in finally whether or not the request succeeds.
        /// </summary>
        private bool TestFtpCredentials(BackupTaskSettings settings)
        {
            RemoteCertificateValidationCallback previousCallback = ServicePointManager.ServerCertificateValidationCallback;
            try
            {
                string url = $"{settings.Server}:{settings.Port}/{settings.DestinationPath}";
                if (settings.Port.Equals(21))
                {
                    url = settings.Server + "/" + settings.DestinationPath;
                }

                if (!url.StartsWith("ftp://"))
                {
                    url = "ftp://" + url;
                }
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.EnableSsl = settings.UseSSL;
                request.Credentials = new NetworkCredential(settings.UserName, settings.Password);

                // The stricter callback is installed only for SSL requests; otherwise the existing
                // callback stays in place for this request.
                if (request.EnableSsl)
                {
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                }

                // The using block closes the response, and with it the listing connection, before
                // the result is returned.
                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == FtpStatusCode.OpeningData || response.StatusCode == FtpStatusCode.DataAlreadyOpen;
                }
            }
            catch (WebException)
            {
                return false;
            }
            catch (UriFormatException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = previousCallback;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the platform's own checks report no policy errors
        /// at all.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            return false;
        }


        #endregion
    }
}
