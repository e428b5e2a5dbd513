/*
 * Runs an update for one app. The Setup methods must be called before Update, which fetches the
 * server's operation list, keeps one entry per path, and applies the steps in order while
 * reporting progress. A file update moves the existing file to a .bak copy before downloading,
 * retries the download up to three times, and reuses a file already saved from the same URL in
 * this run. If a file update fails, the remaining steps are skipped, written files are rolled back
 * from their backups, and PassthroughArguments.ServerVersion is set to 0. Backup and copy records
 * are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using XDUpdaterLibrary.Exceptions;

namespace XDUpdaterLibrary
{
    public class UpdaterClient
    {
        /// <summary>
        /// The app id sent to the server, which is 0 until SetupApp is called.
        /// </summary>
        private int App;
        /// <summary>
        /// The country code of the preferred mirror. Null means each operation downloads straight
        /// from its own Url.
        /// </summary>
        private string Mirror;

        //internal calculated values
        private int TotalOperations;
        /// <summary>
        /// The 1-based index of the running step. It ends at TotalOperations + 1 after a full run.
        /// </summary>
        private int CurrentOperation;

        /// <summary>
        /// These are sentinels. MinValue means no local version was given, which makes HasUpdates
        /// false. MaxValue tells Update to ask the server for the version.
        /// </summary>
        private int LocalVersion = Int32.MinValue;
        private int ServerVersion = Int32.MaxValue;

        private Action PreUpdate;
        private Action PostUpdate;

        /// <summary>
        /// The first sink gets one report per step, and the second gets download percentages for
        /// the current file.
        /// </summary>
        IProgress<GeneralUpdate> GeneralUpdateProgress;
        IProgress<int> CurrentOperationDownloadProgress;
        /// <summary>
        /// Guards the download sink, which the WebClient event handlers read while
        /// SetupProgressReporting may replace it.
        /// </summary>
        private readonly object downloadEventLock = new object();

        /// <summary>
        /// Lists the paths touched by file updates (used by Rollback) and maps each source URL to
        /// where it was saved (used for reuse). Update clears both before applying steps.
        /// </summary>
        private static List<string> _backedUpFiles = new List<string>();
        private static Dictionary<string, string> _copiedFiles = new Dictionary<string, string>();


        public void SetupApp(int app)
        {
            App = app;
        }

        public void SetupVersions(int localVersion, int serverVersion)
        {
            LocalVersion = localVersion;
            ServerVersion = serverVersion;
        }

        /// <summary>
        /// Resets both step counters as well as storing the sinks.
        /// </summary>
        public void SetupProgressReporting(IProgress<GeneralUpdate> generalUpdateProgress, IProgress<int> currentOperationDownloadProgress)
        {
            CurrentOperation = 0;
            TotalOperations = 0;

            GeneralUpdateProgress = generalUpdateProgress;
            lock (downloadEventLock)
                CurrentOperationDownloadProgress = currentOperationDownloadProgress;
        }

        public void SetupPreAndPostUpdateActions(Action preUpdate, Action postUpdate)
        {
            PreUpdate = preUpdate;
            PostUpdate = postUpdate;
        }

        public void SetupMirror(string mirror)
        {
            Mirror = mirror;
        }

        /// <summary>
        /// For example, local 5 with server 7 gives true, and local 7 with server 7 gives false.
        /// </summary>
        public bool HasUpdates()
        {
            return LocalVersion != Int32.MinValue && ServerVersion > LocalVersion;
        }

        private async Task<int> GetServerVersion()
        {
            return await XDUpdaterAPI.GetServerVersion(App);
        }

        public async Task Update()
        {
            // No server version was supplied, so it is fetched. GetServerVersion returns 0 on any
            // failure.
            if (ServerVersion == Int32.MaxValue)
            {
                ServerVersion = await GetServerVersion();
            }
            // The result is null after an HTTP error or JSON that cannot be read.
            List<UpdateOperation> fullDownloadList = await XDUpdaterAPI.GetFileList(App, LocalVersion, ServerVersion);

            // With nothing to do, PostUpdate still runs but PreUpdate does not, and
            // PassthroughArguments.ServerVersion stays unchanged.
            if (fullDownloadList == null || fullDownloadList.Count <= 0)
            {
                Log.Write("No files returned from server");
                PostUpdate?.Invoke();
                return;
            }

            // From here on, TotalOperations counts unique paths rather than the server's raw
            // entries.
            fullDownloadList = DownloadOptimizer.Optimize(fullDownloadList);


            _backedUpFiles.Clear();
            _copiedFiles.Clear();
            TotalOperations = fullDownloadList.Count;
            PreUpdate?.Invoke();
            CurrentOperation = 1;

            try
            {
                foreach (UpdateOperation downloadOp in fullDownloadList)
                {
                    // Server paths use backslashes. Converting them lets the same list work where
                    // the separator is '/'.
                    downloadOp.FilePath = downloadOp.FilePath.Replace('\\', Path.DirectorySeparatorChar);
                    switch (downloadOp.Type)
                    {
                        case OperationType.Update:
                            await UpdateFile(downloadOp);
                            break;
                        case OperationType.FileDeletion:
                            DeleteFile(downloadOp);
                            break;
                        case OperationType.DirectoryCreation:
                            CreateDirectory(downloadOp);
                            break;
                        case OperationType.DirectoryDeletion:
                            DeleteDirectory(downloadOp);
                            break;
                        // Unknown types, including Rollback, do nothing but still count as a step.
                        default:
                            break;
                    }
                    CurrentOperation++;
                }

                // Reached after every step has run without a failed file update. Failures in
                // deletion and directory steps are only logged and do not stop the run.
                PassthroughArguments.ServerVersion = ServerVersion;
            }
            catch (FileDownloadException)
            {
                // Only a failed file update gets here. The loop stops at that step and Rollback
                // undoes the file updates made so far.
                if (GeneralUpdateProgress != null)
                {
                    var GeneralUpdateStruct = FillGeneralUpdateStruct("", CurrentOperation, TotalOperations, OperationType.Rollback);
                    GeneralUpdateProgress?.Report(GeneralUpdateStruct);
                }
                Rollback();
                // A value of 0 tells the caller the new version was not installed.
                PassthroughArguments.ServerVersion = 0;
            }

            // Runs after both success and rollback. An exception other than FileDownloadException
            // propagates from Update and skips it.
            PostUpdate?.Invoke();
        }

        private GeneralUpdate FillGeneralUpdateStruct(string op, int opStep, int totalOps, OperationType opType)
        {
            GeneralUpdate retVal;
            retVal.CurrentUpdateOperation = op;
            retVal.CurrentUpdateOperationStep = opStep;
            retVal.TotalUpdateOperationSteps = totalOps;
            retVal.OperationType = opType;
            return retVal;
        }

        /// <summary>
        /// For each recorded path, deletes the new file and moves path.bak back. A file that did
        /// not exist before has no .bak, so it is simply removed. Deletions and directory steps are
        /// not undone. The first exception ends the loop and is logged, so later files stay
        /// unrestored.
        /// </summary>
        private static void Rollback()
        {
            try
            {
                foreach (var file in _backedUpFiles)
                {
                    if (File.Exists(file)) File.Delete(file);
                    var backupFileName = file + ".bak";
                    if (File.Exists(backupFileName)) File.Move(backupFileName, file);
                }
            }
            catch (Exception e)
            {
                Log.Write("Rollback failed");
                Log.Write(e);
            }
        }

        /// <summary>
        /// A missing file is not an error. Any exception is logged and swallowed, so the run
        /// continues and triggers no rollback.
        /// </summary>
        private void DeleteFile(UpdateOperation op)
        {
            try
            {
                if (GeneralUpdateProgress != null)
                {
                    var GeneralUpdateStruct = FillGeneralUpdateStruct(op.FilePath, CurrentOperation, TotalOperations, OperationType.FileDeletion);
                    GeneralUpdateProgress?.Report(GeneralUpdateStruct);
                }

                if (File.Exists(op.FilePath))
                {
                    File.Delete(op.FilePath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't delete file {0} because {1}", op.FilePath, e.ToString());
                Log.Write($"Couldn't delete file {op.FilePath}");
                Log.Write(e);
            }
        }

        /// <summary>
        /// An existing folder is left as is. Errors are logged and swallowed, as in DeleteFile.
        /// </summary>
        private void CreateDirectory(UpdateOperation op)
        {
            try
            {
                if (GeneralUpdateProgress != null)
                {
                    var GeneralUpdateStruct = FillGeneralUpdateStruct(op.FilePath, CurrentOperation, TotalOperations, OperationType.DirectoryCreation);
                    GeneralUpdateProgress?.Report(GeneralUpdateStruct);
                }

                if (!Directory.Exists(op.FilePath))
                {
                    Directory.CreateDirectory(op.FilePath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't create directory {0} because {1}", op.FilePath, e.ToString());
                Log.Write($"Couldn't create directory {op.FilePath}");
                Log.Write(e);
            }
        }

        private void DeleteDirectory(UpdateOperation op)
        {
            try
            {
                if (GeneralUpdateProgress != null)
                {
                    var GeneralUpdateStruct = FillGeneralUpdateStruct(op.FilePath, CurrentOperation, TotalOperations, OperationType.DirectoryDeletion);
                    GeneralUpdateProgress?.Report(GeneralUpdateStruct);
                }

                if (Directory.Exists(op.FilePath))
                {
                    // The delete is recursive, so the folder is removed with all of its contents.
                    Directory.Delete(op.FilePath, true);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't delete directory {0} because {1}", op.FilePath, e.ToString());
                Log.Write($"Couldn't delete directory {op.FilePath}");
                Log.Write(e);
            }
        }

        /// <summary>
        /// The old file is renamed to .bak, or the folder is created, before the download. Once
        /// that succeeds, the path is recorded, so Rollback also covers a partly written file. Any
        /// failure becomes FileDownloadException, which triggers rollback in Update.
        /// </summary>
        private async Task UpdateFile(UpdateOperation op)
        {
            try
            {
                CheckExistingFilesAndDirs(op.FilePath);
                _backedUpFiles.Add(op.FilePath);

                await DownloadUpdatedFile(op);
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't update file {0} because {1}", op.FilePath, e.ToString());
                Log.Write($"Couldn't update file {op.FilePath} with URL {op.Url}");
                Log.Write(e);
                throw new FileDownloadException(op.Url, op.FilePath);
            }
        }

        /// <summary>
        /// A blank Url fails at once, even when a configured mirror could supply the file.
        /// </summary>
        private async Task DownloadUpdatedFile(UpdateOperation file)
        {
            //ArgumentNullException exceptions can be occur if service returns bad URL
            //Validate Url first
            if (string.IsNullOrEmpty(file.Url))
                throw new FileDownloadException(file.Url, file.FilePath);

            using (WebClient wc = new WebClient())
            {
                // These handlers forward per-file percentages, then a final 100, to the download
                // sink.
                wc.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                wc.DownloadFileCompleted += HandleDownloadComplete;

                if (GeneralUpdateProgress != null)
                {
                    var GeneralUpdateStruct = FillGeneralUpdateStruct(file.FilePath, CurrentOperation, TotalOperations, OperationType.Update);
                    GeneralUpdateProgress?.Report(GeneralUpdateStruct);
                }

                // Allows one attempt plus up to three retries 200 ms apart, four tries in all,
                // before the last exception is rethrown.
                int retry = 0;
                do
                {
                    try
                    {
                        if (Mirror == null)
                        { //check if we have already downloaded the file from another location (i.e. diff model of the same resolution)
                            // If an earlier operation in this run already saved this URL, its
                            // local file is copied instead of fetched again.
                            if (_copiedFiles.ContainsKey(file.Url) && File.Exists(_copiedFiles[file.Url]))
                            {
                                File.Copy(_copiedFiles[file.Url], file.FilePath);
                                return;
                            }
                            await wc.DownloadFileTaskAsync(new Uri(file.Url), file.FilePath); //Remember, new file names in the new version are not supported
                            // Records where this URL was saved so that later operations can copy
                            // it.
                            _copiedFiles.Add(file.Url, file.FilePath);
                        }
                        else
                        {
                            await SelectMirrorAndDownload(file, wc);
                        }
                        return;
                    }
                    catch (Exception)
                    {
                        if (retry < 3)
                        {
                            retry++;
                            System.Threading.Thread.Sleep(200);
                        }
                        else
                            throw;
                    }
                }
                while (true);
            }
        }

        /// <summary>
        /// Picks the first mirror whose CountryCode equals the configured Mirror, and falls back to
        /// file.Url when nothing matches. For example, Mirror "DE" with mirrors FR and DE downloads
        /// from the DE entry. Either way, a URL already saved in this run is copied locally instead
        /// of downloaded.
        /// </summary>
        private async Task SelectMirrorAndDownload(UpdateOperation file, WebClient wc)
        {
            RENRELOR.Mirror downloadUrl = null;

            if (file.Mirrors != null && file.Mirrors.Count > 0)
            {
                downloadUrl = file.Mirrors.FirstOrDefault(m => m.CountryCode == Mirror);
            }

            if (downloadUrl != null)
            {
                if (_copiedFiles.ContainsKey(downloadUrl.Url) && File.Exists(_copiedFiles[downloadUrl.Url]))
                {
                    File.Copy(_copiedFiles[downloadUrl.Url], file.FilePath);
                }
                else
                {
                    await wc.DownloadFileTaskAsync(new Uri(downloadUrl.Url), file.FilePath);
                    _copiedFiles.Add(downloadUrl.Url, file.FilePath);
                }
            }
            else
            {
                if (_copiedFiles.ContainsKey(file.Url) && File.Exists(_copiedFiles[file.Url]))
                {
                    File.Copy(_copiedFiles[file.Url], file.FilePath);
                }
                else
                {
                    await wc.DownloadFileTaskAsync(new Uri(file.Url), file.FilePath);
                    _copiedFiles.Add(file.Url, file.FilePath);
                }
            }
        }

        /// <summary>
        /// An existing file is moved to .bak. For a new file, its parent folder is created when
        /// missing. A bare file name has an empty directory part and needs no folder.
        /// </summary>
        private void CheckExistingFilesAndDirs(string filePath)
        {
            if (File.Exists(filePath))
            {
                BackupOldFile(filePath);
            }
            else if (!string.IsNullOrEmpty(Path.GetDirectoryName(filePath)) && !Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }
        }

        /// <summary>
        /// An older .bak is deleted first because File.Move throws when the target already exists.
        /// </summary>
        private void BackupOldFile(string filePath)
        {
            if (File.Exists(filePath + ".bak"))
            {
                File.Delete(filePath + ".bak");
            }
            File.Move(filePath, filePath + ".bak");
        }

        void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lock (downloadEventLock)
                CurrentOperationDownloadProgress?.Report(e.ProgressPercentage);
        }

        /// <summary>
        /// Reports 100 even when the download failed or was cancelled, since the event arguments
        /// are not checked.
        /// </summary>
        private void HandleDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            lock (downloadEventLock)
                CurrentOperationDownloadProgress?.Report(100);
        }
    }
}
