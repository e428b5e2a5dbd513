/*
 * Runs a five-slide wizard that collects XDCloud web API options and settings, then performs the
 * chosen setup steps on a background worker and shows their log. The constructor builds the bar
 * items and wizard objects in matching order and opens the dialog. The navigation overrides decide
 * which slide comes next and rebuild the worker each time the process slide is entered. The step
 * methods run in queue order on that worker and share _processStatus, so the first failure makes
 * later steps skip themselves. The completion and cancel handlers then write a summary from the
 * detailed log lines.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using RalnoRa.Business;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard
{
    public class XDCloudWebApiWizardManager : WizardManager
    {
        /// <summary>
        /// Running step number, reset to 0 before each run and raised only by steps that actually
        /// execute, so log lines are numbered without gaps.
        /// </summary>
        private int _processIndex;
        /// <summary>
        /// Shared success flag for the current run: set to true before queuing, overwritten by each
        /// gated step, and read by later steps and by WorkCompleted.
        /// </summary>
        private bool _processStatus;
        /// <summary>
        /// Kept so its event handlers can be detached before a new worker replaces it, which stops
        /// an earlier worker from writing a second summary through this manager.
        /// </summary>
        private BackgroundActionsWorker _worker;
        private XDCloudBusinessModel _model;
        private TasksProcessLog _log;

        public XDCloudWebApiWizardManager()
        {
            this._model = new XDCloudBusinessModel();
            // The timestamp has '/', ':' and spaces turned into '-' so the log name holds no path
            // separators or colons.
            this._log = new TasksProcessLog("XDCloudWebApi-" + DateTime.Now.ToString().Replace("/", "-").Replace(":", "-").Replace(" ", "-"));
            this.BarItems.Add(new WizardBarItem("Intro", RalnoRa.Utils.Localization.Language.Translate(44263), (string)null));
            this.BarItems.Add(new WizardBarItem("main_settings", RalnoRa.Utils.Localization.Language.Translate(44264), RalnoRa.Utils.Localization.Language.Translate(44265)));
            this.BarItems.Add(new WizardBarItem("cloud_settings", RalnoRa.Utils.Localization.Language.Translate(44266), RalnoRa.Utils.Localization.Language.Translate(44267)));
            this.BarItems.Add(new WizardBarItem("process_viewer", RalnoRa.Utils.Localization.Language.Translate(44268), RalnoRa.Utils.Localization.Language.Translate(44269)));
            this.BarItems.Add(new WizardBarItem("log_viewer", RalnoRa.Utils.Localization.Language.Translate(44270), RalnoRa.Utils.Localization.Language.Translate(44271)));
            // num pairs each wizard object with the bar item at the same position, so the
            // ObjectsList order must match the BarItems order above.
            int num = 0;
            this.ObjectsList.Add((IWizardObject)new IntroWizardObject(this.BarItems[num++], RalnoRa.Utils.Localization.Language.Translate(44272), RalnoRa.Utils.Localization.Language.Translate(44273))
            {
                MessageMargin = new Thickness(5.0, -10.0, 5.0, 5.0)
            });
            this.ObjectsList.Add((IWizardObject)new XDCloudWebApiOptionsWizardObject(this.BarItems[num++])
            {
                // The options slide starts from the model's current state: install is pre-accepted
                // when the web API is already installed.
                NotHasAccount = !this._model.HasAccount,
                AcceptInstall = this._model.WebapiInstalled
            });
            this.ObjectsList.Add((IWizardObject)new XDCloudWebApiSettingsWizardObject(this.BarItems[num++])
            {
                NotHasAccount = !this._model.HasAccount,
                Settings = this._model.XDCloud,
                SettingsManager = this._model.XDCloudManager
            });
            this.ObjectsList.Add((IWizardObject)new TasksProcessWizardObject(this.BarItems[num++]));
            this.ObjectsList.Add((IWizardObject)new TasksProcessLogWizardObject(this.BarItems[num++], null, null));
            // Called last so that every bar item and wizard object exists before the dialog opens.
            this.ShowDialog(RalnoRa.Utils.Localization.Language.Translate(44274), 480, 400, true, true, true);
        }

        public override void BarItemRequestPreviousSlide(int index)
        {
            string keyId = this.Slide.KeyId;
            if (keyId == "main_settings")
            {
                XDCloudWebApiOptionsWizardObject result = (XDCloudWebApiOptionsWizardObject)this.Slide.Result;
                XDCloudWebApiSettingsWizardObject wizardObject = (XDCloudWebApiSettingsWizardObject)(object)this.getWizardObject("cloud_settings");
                // A XOR !B is true when B equals A, so the cloud_settings slide is dropped when
                // the XDCloudType==1 choice matches UseMainStore; e.g. type 0 with UseMainStore
                // false removes it, type 0 with UseMainStore true keeps it.
                if ((result.XDCloudType == 1) ^ !wizardObject.UseMainStore)
                {
                    IWizardSlide wizardSlide = this.getWizardSlide("cloud_settings");
                    if (wizardSlide != null)
                        this.SlidesList.Remove(wizardSlide);
                    this.verifyVisualBarItems();
                }
            }
            else if (!(keyId == "cloud_settings"))
                return;
            base.BarItemRequestPreviousSlide(index);
        }

        public override void BarItemRequestNextSlide(int index)
        {
            string keyId = this.Slide.KeyId;
            if (keyId == "main_settings")
            {
                XDCloudWebApiOptionsWizardObject result = (XDCloudWebApiOptionsWizardObject)this.Slide.Result;
                XDCloudWebApiSettingsWizardObject wizardObject = (XDCloudWebApiSettingsWizardObject)(object)this.getWizardObject("cloud_settings");
                // When the chosen type no longer matches the settings slide's flags, the flags are
                // synced and the target is redirected to cloud_settings so the user sees the
                // settings for the new choice.
                if (result.XDCloudType == 1 != wizardObject.UseMainStore || result.XDCloudType == 2 != wizardObject.ConfigureExisting)
                {
                    wizardObject.UseMainStore = result.XDCloudType == 1;
                    wizardObject.ConfigureExisting = result.XDCloudType == 2;
                    index = this.ObjectsList.IndexOf((IWizardObject)wizardObject);
                }
            }
            else if (!(keyId == "Intro") && !(keyId == "cloud_settings") && !(keyId == "process_viewer"))
                return;
            string keyId1 = this.ObjectsList[index].KeyId;
            if (keyId1 == "main_settings" || keyId1 == "cloud_settings")
            {
                base.BarItemRequestNextSlide(index);
            }
            else if (keyId1 == "process_viewer")
            {
                if (this._worker != null)
                {
                    this._worker.WorkCompleted -= new EventHandler<EventArgs>(this.WorkCompleted);
                    this._worker.WorkCanceled -= new EventHandler<EventArgs>(this.WorkCanceled);
                }
                // Reset before queuing so a repeated visit to this slide starts a fresh run with
                // numbering from 1 and no failure carried over.
                this._processIndex = 0;
                this._processStatus = true;
                XDCloudWebApiOptionsWizardObject wizardObject1 = (XDCloudWebApiOptionsWizardObject)(object)this.getWizardObject("main_settings");
                this._worker = new BackgroundActionsWorker();
                // Types 0 and 1 send credentials and type 2 updates them; any other value queues
                // no credential step. AcceptInstall is passed as the withEdit argument.
                if (wizardObject1.XDCloudType == 0 || wizardObject1.XDCloudType == 1)
                    this._worker.AddAction<bool>(new Action<bool>(this.SendCredentials), wizardObject1.AcceptInstall, RalnoRa.Utils.Localization.Language.Translate(44275));
                else if (wizardObject1.XDCloudType == 2)
                    this._worker.AddAction<bool>(new Action<bool>(this.UpdateCredentials), wizardObject1.AcceptInstall, RalnoRa.Utils.Localization.Language.Translate(44276));
                // Queue order is the run order. For type 0 with install accepted and nothing
                // installed, the steps are numbered 1 send, 2 download, 3 extract, 4 install, 5
                // clean, 6 verify. If the download fails, extract and install skip, clean becomes
                // 3, and verify skips.
                if (wizardObject1.AcceptInstall)
                {
                    if (!this._model.WebapiInstalled)
                    {
                        // The bool passed here is true at queue time, but the step methods ignore
                        // their parameter and read _processStatus when they run.
                        this._worker.AddAction<bool>(new Action<bool>(this.DownloadService), this._processStatus, RalnoRa.Utils.Localization.Language.Translate(44277));
                        this._worker.AddAction<bool>(new Action<bool>(this.ExtractService), this._processStatus, RalnoRa.Utils.Localization.Language.Translate(44278));
                        this._worker.AddAction<bool>(new Action<bool>(this.InstallService), this._processStatus, RalnoRa.Utils.Localization.Language.Translate(44279));
                        this._worker.AddAction<bool>(new Action<bool>(this.CleanTmpFiles), this._processStatus, RalnoRa.Utils.Localization.Language.Translate(44280));
                    }
                    this._worker.AddAction<bool>(new Action<bool>(this.VerifyService), this._processStatus, RalnoRa.Utils.Localization.Language.Translate(44281));
                }
                this._worker.WorkCompleted += new EventHandler<EventArgs>(this.WorkCompleted);
                this._worker.WorkCanceled += new EventHandler<EventArgs>(this.WorkCanceled);
                TasksProcessWizardObject objectsList = (TasksProcessWizardObject)this.ObjectsList[index];
                // Cleared so the process slide shows only this run's worker.
                objectsList.Workers.Clear();
                objectsList.Workers.Add(new KeyValuePair<string, BackgroundActionsWorker>(RalnoRa.Utils.Localization.Language.Translate(44282), this._worker));
                this.NextSlide(this.ObjectsList.IndexOf((IWizardObject)objectsList), false, false, false, (string)null);
            }
            else if (keyId1 == "log_viewer")
            {
                TasksProcessLogWizardObject wizardObject = (TasksProcessLogWizardObject)(object)this.getWizardObject("log_viewer");
                // The log is attached only now, just before the log slide opens, so the slide
                // shows every line the run wrote.
                wizardObject.Log = this._log;
                this.NextSlide(this.ObjectsList.IndexOf((IWizardObject)wizardObject), false, true, false, (string)null);
            }
        }

        public override bool OnClose(bool cancelButton = false)
        {
            string keyId = this.Slide.KeyId;
            // Closing is allowed on any slide except the task process slide, where the slide's
            // CancelRequest result decides whether the window may close.
            return !(keyId == "process_viewer") || this.Slide == null || !(this.Slide is TasksProcessWizardSlide) || ((TasksProcessWizardSlide)this.Slide).CancelRequest(cancelButton);
        }

        /// <summary>
        /// Each gated step follows the same pattern: it returns at once after an earlier failure;
        /// otherwise it takes the next step number, stores its result in _processStatus, and logs a
        /// line numbered "n - label" with one of two status texts chosen by that result.
        /// </summary>
        private void SendCredentials(bool withEdit)
        {
            if (!this._processStatus)
                return;
            ++this._processIndex;
            this._processStatus = this._model.SendCredentials(withEdit);
            this._log.Add(new TasksProcessLogLine(RalnoRa.Utils.Localization.Language.Translate(44283), this._processIndex.ToString() + " - " + RalnoRa.Utils.Localization.Language.Translate(44284), this._processStatus ? RalnoRa.Utils.Localization.Language.Translate(40426) : RalnoRa.Utils.Localization.Language.Translate(40427), (string)null, (FileInfo)null));
        }

        private void UpdateCredentials(bool withEdit)
        {
            if (!this._processStatus)
                return;
            ++this._processIndex;
            this._processStatus = this._model.UpdateCredentials(withEdit);
            this._log.Add(new TasksProcessLogLine(RalnoRa.Utils.Localization.Language.Translate(44283), this._processIndex.ToString() + " - " + RalnoRa.Utils.Localization.Language.Translate(44276), this._processStatus ? RalnoRa.Utils.Localization.Language.Translate(40426) : RalnoRa.Utils.Localization.Language.Translate(40427), (string)null, (FileInfo)null));
        }

        private void DownloadService(bool processStatus)
        {
            if (!this._processStatus)
                return;
            ++this._processIndex;
            this._processStatus = this._model.DownloadWebApiServiceZip();
            this._log.Add(new TasksProcessLogLine(RalnoRa.Utils.Localization.Language.Translate(44283), this._processIndex.ToString() + " - " + RalnoRa.Utils.Localization.Language.Translate(44277), this._processStatus ? RalnoRa.Utils.Localization.Language.Translate(40426) : RalnoRa.Utils.Localization.Language.Translate(40427), (string)null, (FileInfo)null));
        }

        private void ExtractService(bool processStatus)
        {
            if (!this._processStatus)
                return;
            ++this._processIndex;
            this._processStatus = this._model.ExtractWebApiServiceZip();
            this._log.Add(new TasksProcessLogLine(RalnoRa.Utils.Localization.Language.Translate(44283), this._processIndex.ToString() + " - " + RalnoRa.Utils.Localization.Language.Translate(44278), this._processStatus ? RalnoRa.Utils.Localization.Language.Translate(40426) : RalnoRa.Utils.Localization.Language.Translate(40427), (string)null, (FileInfo)null));
        }

        private void InstallService(bool processStatus)
        {
            if (!this._processStatus)
                return;
            ++this._processIndex;
            this._processStatus = this._model.InstallWebApiService();
            this._log.Add(new TasksProcessLogLine(RalnoRa.Utils.Localization.Language.Translate(44283), this._processIndex.ToString() + " - " + RalnoRa.Utils.Localization.Language.Translate(44279), this._processStatus ? RalnoRa.Utils.Localization.Language.Translate(40426) : RalnoRa.Utils.Localization.Language.Translate(40427), (string)null, (FileInfo)null));
        }

        /// <summary>
        /// This step always runs, even after a failure, so temporary files are removed either way.
        /// Its result is logged but never stored in _processStatus, so a failed cleanup alone does
        /// not mark the run as failed.
        /// </summary>
        private void CleanTmpFiles(bool processStatus)
        {
            ++this._processIndex;
            this._log.Add(new TasksProcessLogLine(RalnoRa.Utils.Localization.Language.Translate(44283), this._processIndex.ToString() + " - " + RalnoRa.Utils.Localization.Language.Translate(44280), this._model.CleanWebApiServiceTmpfiles() ? RalnoRa.Utils.Localization.Language.Translate(40426) : RalnoRa.Utils.Localization.Language.Translate(40427), (string)null, (FileInfo)null));
        }

        private void VerifyService(bool processStatus)
        {
            if (!this._processStatus)
                return;
            ++this._processIndex;
            // The model returns a message on failure; a null or empty string counts as success,
            // and the text is kept as the log line's detail.
            string str = this._model.VerifyWebApiService();
            this._processStatus = string.IsNullOrEmpty(str);
            this._log.Add(new TasksProcessLogLine(RalnoRa.Utils.Localization.Language.Translate(44283), this._processIndex.ToString() + " - " + RalnoRa.Utils.Localization.Language.Translate(44281), this._processStatus ? RalnoRa.Utils.Localization.Language.Translate(40426) : RalnoRa.Utils.Localization.Language.Translate(40427), str, (FileInfo)null));
        }

        /// <summary>
        /// The summary text is chosen from the final _processStatus, which reflects the last gated
        /// step that ran, or the first one that failed.
        /// </summary>
        private void WorkCompleted(object sender, EventArgs e)
        {
            if (this._processStatus)
                this.WriteLogResume(RalnoRa.Utils.Localization.Language.Translate(44079));
            else
                this.WriteLogResume("\n" + RalnoRa.Utils.Localization.Language.Translate(44299) + "\t" + RalnoRa.Utils.Localization.Language.Translate(44301));
        }

        private void WorkCanceled(object sender, EventArgs e) => this.WriteLogResume(RalnoRa.Utils.Localization.Language.Translate(44080));

        /// <summary>
        /// Builds the summary in this order: a header with the log file, one "operation, status"
        /// line per detailed entry, then the closing text, and only then writes it out.
        /// </summary>
        private void WriteLogResume(string str)
        {
            this._log.LogResume.Add(RalnoRa.Utils.Localization.Language.Translate(44094) + this._log.LogFile);
            foreach (TasksProcessLogLine line in this._log.LogDetailed)
                this._log.LogResume.Add("\n" + line.Operation + "\t" + line.Status);
            this._log.LogResume.Add(str);
            this._log.WriteResume();
        }
    }
}
