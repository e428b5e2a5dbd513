using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// View model for the update dialog. Properties are plain auto-properties, so every mode change
    /// must end with RaiseProperties() or bound controls keep showing the old state.
    /// </summary>
    public class AutoUpdateViewModel : BindableBase
    {
        #region Enum
        public enum UpdateStatus
        {
            PreVerify,
            Verify,
            PreDownload,
            UpToDate,
            Download,
            Extract,
            Success,
            Error,
            NoConnection,
            ShowingMessage
        }

        public enum UpdateMode
        {
            NormalStart,
            DownloadStart,
            LocalFileStart
        }
        #endregion
        #region Attributes
        private UpdateMessageManager updateMessageManager;
        #endregion
        #region Properties
        public string Operation { get; set; }
        public int CurrentProgress { get; set; }
        public int MaxProgress { get; set; }
        public string ButtonOperation { get; set; }
        public bool ProgressVisible { get; set; }
        public bool ButtonVisible { get; set; }
        public UpdateStatus Status { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public int ServerVersion { get; set; }
        public bool ShowTaskSchedulerServiceStopMessage { get; set; } = true;

        public RalnoRa.Utils.ISimpleView Context { get; set; }
        #endregion
        #region Method
        /// <summary>
        /// Context stays null here. SetCloseWindowMode allows that, but SetShowingMessageMode does
        /// not.
        /// </summary>
        public AutoUpdateViewModel()
        {
            IsUpdateAvailable = false;
            SetPreVerifyMode();
        }

        public AutoUpdateViewModel(RalnoRa.Utils.ISimpleView context)
        {
            Context = context;
            IsUpdateAvailable = false;
            SetPreVerifyMode();
        }

        public void SetPreVerifyMode()
        {
            this.Status = UpdateStatus.PreVerify;
            this.ButtonOperation = Language.Translate(12201);//"OK";
            this.Operation = Language.Translate(36129);//"Check for Updates";
            this.CurrentProgress = 0;
            this.MaxProgress = 100;
            this.ProgressVisible = false;
            this.ButtonVisible = true;

            RaiseProperties();
        }

        public void SetVerifyMode()
        {
            this.Status = UpdateStatus.Verify;
            this.ButtonOperation = Language.Translate(36128);//"Cancel";
            this.Operation = Language.Translate(36130);//"Checking for Updates...";
            this.CurrentProgress = 0;
            this.MaxProgress = 100;
            this.ProgressVisible = false;
            this.ButtonVisible = false;

            RaiseProperties();
        }

        public void SetPreDownloadMode()
        {
            this.Status = UpdateStatus.PreDownload;
            this.ButtonOperation = Language.Translate(36131);//"Download";
            this.Operation = Language.Translate(40741);//"Update Available";
            this.CurrentProgress = 0;
            this.MaxProgress = 100;
            this.ProgressVisible = false;
            this.ButtonVisible = true;

            RaiseProperties();
        }

        /// <summary>
        /// Returns true to go on with the update and false to stop it. Requires Context to be set,
        /// because the parameterless constructor leaves it null.
        /// </summary>
        public bool SetShowingMessageMode(UpdateMessage updateMessage)
        {
            this.Status = UpdateStatus.ShowingMessage;
            // The dialog is hidden while the notice is shown. It is shown again only when the user
            // accepts, so on refusal it stays hidden until the caller closes it.
            Context.Hide();
            // Upper-cased to match keys such as "EN".
            string currentLanguage = IniFile.Lang.ToUpper();
            string title;
            string message;
            if (updateMessage.Title.ContainsKey(currentLanguage))
            {
                title = updateMessage.Title[currentLanguage];
            }
            else
            {
                // An "EN" entry is assumed to exist whenever the current language is missing.
                title = updateMessage.Title["EN"];
            }

            if (updateMessage.Message.ContainsKey(currentLanguage))
            {
                message = updateMessage.Message[currentLanguage];
            }
            else
            {
                message = updateMessage.Message["EN"];
            }

            // A cancellable update goes ahead only if the function password is validated.
            if (updateMessage.CanCancelUpdate)
            {
                if (MessageDispatcher.ValidateFunctionPassword(title, message, "<FUNCTION_PASSWORD>"))
                {
                    Context.Show();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                var result = MessageDispatcher.Show(message, title, MessageButton.OK);
                // Any result other than OK, such as closing the dialog, stops the update.
                if (result == MessageResult.OK)
                {
                    Context.Show();
                    return true;
                }
                return false;
            }
        }

        public void SetUpToDateMode()
        {
            this.Status = UpdateStatus.UpToDate;
            this.ButtonOperation = Language.Translate(36133);//"Close";
            this.Operation = Language.Translate(36134);//"Program is up to date";
            this.CurrentProgress = 0;
            this.MaxProgress = 100;
            this.ProgressVisible = false;
            this.ButtonVisible = true;

            RaiseProperties();
        }

        public void SetDownloadMode()
        {
            this.Status = UpdateStatus.Download;
            this.ButtonOperation = Language.Translate(36131);//"Download";
            this.Operation = Language.Translate(36135);//"Downloading...";
            this.CurrentProgress = 0;
            this.MaxProgress = 100;
            this.ProgressVisible = true;
            this.ButtonVisible = false;

            RaiseProperties();
        }

        public void SetExtractMode()
        {
            this.Status = UpdateStatus.Extract;
            this.ButtonOperation = Language.Translate(36131);//"Download";
            this.Operation = Language.Translate(36136);//"Extracting ...";
            this.ProgressVisible = true;
            this.ButtonVisible = false;

            RaiseProperties();
        }

        public void SetSuccessMode()
        {
            this.Status = UpdateStatus.Success;
            this.ButtonOperation = Language.Translate(36133);
            this.Operation = Language.Translate(36137);
            this.CurrentProgress = 0;
            this.MaxProgress = 100;
            this.ProgressVisible = false;
            this.ButtonVisible = true;

            RaiseProperties();
        }

        public void SetErrorMode()
        {
            this.Status = UpdateStatus.Error;
            this.ButtonOperation = Language.Translate(36133);
            this.Operation = Language.Translate(36138);
            this.CurrentProgress = 0;
            this.MaxProgress = 100;
            this.ProgressVisible = false;
            this.ButtonVisible = true;

            RaiseProperties();
        }

        public void SetNoConnectionMode()
        {
            this.Status = UpdateStatus.NoConnection;
            this.ButtonOperation = Language.Translate(36133);
            this.Operation = Language.Translate(36139);
            this.CurrentProgress = 0;
            this.MaxProgress = 100;
            this.ProgressVisible = false;
            this.ButtonVisible = true;

            RaiseProperties();
        }

        public void SetCloseWindowMode()
        {
            Context?.Close();
        }

        public void StartVerifying()
        {
            // These locals are set by the worker and read in the completed handler.
            bool tmpUA = false;
            bool connectionError = false;
            SetVerifyMode();
            // The check runs off the calling thread. With a Windows Forms synchronization context,
            // RunWorkerCompleted runs back on the UI thread that started the worker.
            BackgroundWorker verifyWorker = new BackgroundWorker();
            verifyWorker.DoWork += (a, b)
                 =>
            {
                try
                {
                    var xdUpdateManager = new XDUpdateManager();
                    tmpUA = xdUpdateManager.IsUpdateAvailable();
                }
                catch
                {
                    // Any exception from the check is reported as no connection, not as an error.
                    connectionError = true;
                }
            };
            verifyWorker.RunWorkerAsync();
            verifyWorker.RunWorkerCompleted += (a, b) =>
            {
                if (connectionError)
                {
                    SetNoConnectionMode();
                    // Connection Error
                }
                else
                {
                    // IsUpdateAvailable is updated only after a check that did not throw.
                    IsUpdateAvailable = tmpUA;
                    if (IsUpdateAvailable)
                    {
                        SetPreDownloadMode();
                    }
                    else
                    {
                        // If no update is found but the version key differs from the expected one,
                        // a warning is shown before the up-to-date state.
                        if (Constant.ExpectedKeyAfterUpdate != SolroMex.VersionKey)
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning,
                                                Language.Translate(41754),
                                                Language.Translate(39736));
                        }
                        SetUpToDateMode();
                    }
                }
            };
        }

        public void StartDownloading()
        {
            // On refusal the dialog is left in PreDownload, so the user can press Download again.
            if (!VerifyAndStopRunningServices(ShowTaskSchedulerServiceStopMessage))
            {
                return;
            }
            UpdateMessage message = null;
            updateMessageManager = new UpdateMessageManager();
            bool goToDownload = false;
            BackgroundWorker checkWhatsNewWorker = new BackgroundWorker();
            checkWhatsNewWorker.DoWork += (a, b)
                 =>
            {
                // A download checks for notices of type UpdSetupOnly, while a local file checks
                // for UpdFilesOnly.
                message = updateMessageManager.GetUpdateMessage(Utils.UpdateType.UpdSetupOnly);
            };
            checkWhatsNewWorker.RunWorkerAsync();
            checkWhatsNewWorker.RunWorkerCompleted += (a, b) =>
            {
                if (message != null)
                {
                    goToDownload = this.SetShowingMessageMode(message);
                }
                else
                {
                    goToDownload = true;
                }

                if (goToDownload)
                {
                    var xdUpdateManager = new XDUpdateManager();
                    xdUpdateManager.LaunchXDUpdate();
                }
                else
                {
                    SetCloseWindowMode();
                }
            };
        }

        public void StartAutoPen(string filename)
        {
            updateMessageManager = new UpdateMessageManager();
            UpdateUtils updateUtil = new UpdateUtils(UpdateUtils.StartupType.APPSTART);
            // Unlike StartDownloading, refusing here closes the window instead of leaving it open.
            if (!VerifyAndStopRunningServices(ShowTaskSchedulerServiceStopMessage))
            {
                SetCloseWindowMode();
                return;
            }
            // CurrentProgress and MaxProgress are not reset here and keep their last values.
            SetExtractMode();
            VerifyAndStopRunningServices(ShowTaskSchedulerServiceStopMessage);
            BackgroundWorker extractWorker = new BackgroundWorker();
            extractWorker.DoWork += (a, b)
                 =>
            {
                updateUtil.CreateUpdFiles(filename);
            };
            extractWorker.RunWorkerAsync();
            extractWorker.RunWorkerCompleted += (a, b) =>
            {
                bool goToSuccess = false;
                UpdateMessage message = null;
                // The notice check starts only after extraction finishes, so it sees the files
                // that were just created.
                BackgroundWorker checkWhatsNewWorker = new BackgroundWorker();
                checkWhatsNewWorker.DoWork += (c, d)
                     =>
                {
                    message = updateMessageManager.GetUpdateMessage(Utils.UpdateType.UpdFilesOnly);
                };
                checkWhatsNewWorker.RunWorkerAsync();
                checkWhatsNewWorker.RunWorkerCompleted += (e, f) =>
                {
                    if (message != null)
                    {
                        goToSuccess = this.SetShowingMessageMode(message);
                    }
                    else
                    {
                        goToSuccess = true;
                    }

                    if (goToSuccess)
                    {
                        SetSuccessMode();
                    }
                    else
                    {
                        // If the user declines the notice, the extracted update files are removed
                        // before the window closes.
                        updateMessageManager.RemoveUpdFiles();
                        SetCloseWindowMode();
                    }
                };
            };
        }

        /// <summary>
        /// Returns false only when the user answers No to stopping the scheduler service. It
        /// returns true on non-Windows platforms, when the service is not running, or after
        /// stopping it.
        /// </summary>
        /// <summary>
        /// Before an update the task scheduler service (Windows) is stopped, asking first when
        /// askBeforeStopping; false when the user keeps it running (the update does not go on).
        /// </summary>
        public static bool VerifyAndStopRunningServices(bool askBeforeStopping = true)
        {
            if (Platform.IsWindows)
            {
                WindowsServiceUtils taskSchedulerService = new WindowsServiceUtils("XDTaskScheduler");
                if (taskSchedulerService.IsRunning())
                {
                    // message may be configured
                    if (askBeforeStopping)
                    {
                        if (MessageDispatcher.Show(Language.Translate(46826), Language.Translate(35970), MessageButton.YesNo) == MessageResult.No)
                        {
                            return false;
                        }
                    }
                    taskSchedulerService.Stop();
                }
            }
            return true;
        }

        /// <summary>
        /// Button handler. Only PreVerify and PreDownload start work; in every other status the
        /// button does nothing here.
        /// </summary>
        public void DoOperation()
        {
            if (Status == UpdateStatus.PreVerify)
            {
                StartVerifying();
            }
            else if (Status == UpdateStatus.PreDownload)
            {
                StartDownloading();
            }
        }

        /// <summary>
        /// Raises changes for the seven display properties only. IsUpdateAvailable and
        /// ServerVersion are never raised.
        /// </summary>
        public void RaiseProperties()
        {
            this.RaisePropertyChanged("Status");
            this.RaisePropertyChanged("ButtonOperation");
            this.RaisePropertyChanged("Operation");
            this.RaisePropertyChanged("CurrentProgress");
            this.RaisePropertyChanged("MaxProgress");
            this.RaisePropertyChanged("ProgressVisible");
            this.RaisePropertyChanged("ButtonVisible");
        }
        #endregion
    }
}
