/*
 * Starts the real application from this launcher process and then shuts the launcher down.
 * App_Startup first looks for pending .upd files two folders above the working directory, and may
 * run a bundled gtk-sharp installer. It reads /Log, /Mono and /AfterUpdate from the command line
 * and builds a ProcessStartInfo that points either at the target executable or at a located
 * mono.exe. When an update is pending it kills related processes and calls FileSweepForUpdate,
 * which swaps .upd files into place on a background worker while the UI thread waits. Otherwise it
 * avoids starting a second copy in the same session. Log lines gather in the shared StringBuilder
 * sb and are written to update.log at the end of the sweep.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;

namespace RalnoRa.GC.Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // Variables
        private string ExeToRun = "RalnoRa.GC.exe"; // Here the application to run. Both names must match after removal of extensions
        /// <summary>
        /// Process name used for the already-running check and by KillProcessess; App_Startup may
        /// replace it with the name without "win" or with "mono".
        /// </summary>
        private string ExeToRunNoExtension = "RalnoRa.GC";
        private string CurrentExePath = "";
        /// <summary>
        /// Overwritten at startup with the file name of the executing assembly, so this initial
        /// value only matters if that lookup throws first.
        /// </summary>
        private string CurrentExeFileName = "RalnoRa.GC.Launcher.exe"; // Same here, usually the launcher has the same name as the corresponding .exe file but with a Launcher in the end. Both names must match after removal of extensions
        /// <summary>
        /// Recomputed at startup; KillProcessess uses it to find other launcher instances by
        /// process name.
        /// </summary>
        private string CurrentExeFileNameNoExtension = "RalnoRa.GC.Launcher";

        // Mono version variables
        private bool IsMonoApplication = false; // We can assume it's not mono unless told otherwise :)
        /// <summary>
        /// When /Mono is given, this is searched for under each ancestor folder of the launcher,
        /// outermost first.
        /// </summary>
        private string MonoRelativePath = "sysruntime\\mrt\\bin\\mono.exe";
        /// <summary>
        /// Stays empty when no ancestor folder holds the Mono runtime.
        /// </summary>
        private string MonoFullPath = "";

        // Possible Modifications File/Folders
        private StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Set by /Log and gates most informational lines in sb, though error lines from the file
        /// sweep are added regardless.
        /// </summary>
        private bool fullLog = false;
        private string programFilesx86Path = System.Environment.GetEnvironmentVariable("programfiles(x86)");
        /// <summary>
        /// Relative to the working directory, not the launcher's folder, so the .upd search and the
        /// errorlog paths depend on how the process was started.
        /// </summary>
        private string baseDirectory = "..\\..\\";
        /// <summary>
        /// Stays null if the search at startup throws.
        /// </summary>
        private string[] UpdateFiles;
        /// <summary>
        /// Becomes true when any .upd file exists, when /AfterUpdate is passed, or in Mono mode
        /// when the target name plus .upd exists; it selects the kill-and-sweep path.
        /// </summary>
        private bool cameFromUpdate = false;

        /// <summary>
        /// Default method that gets executed once this application is called
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_Startup(object sender, StartupEventArgs e)
        {

            try
            {
                // The search is recursive, so a .upd file anywhere below ..\..\ counts as a
                // pending update.
                UpdateFiles = Directory.GetFiles(baseDirectory, "*.upd", SearchOption.AllDirectories);
                CurrentExeFileName = System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location);
                // Replace strips every ".exe" occurrence, e.g. "RalnoRa.GC.Launcher.exe" becomes
                // "RalnoRa.GC.Launcher".
                CurrentExeFileNameNoExtension = CurrentExeFileName.Replace(".exe", "");
                if (UpdateFiles != null && UpdateFiles.Length > 0)
                {
                    // With the .upd files, we want to verify whether we just came from an update
                    cameFromUpdate = true;
                }
            }
            catch (Exception ex)
            {
                // Failures writing the log, such as a missing errorlog folder, are swallowed so
                // startup continues.
                try
                {
                    System.IO.File.AppendAllText(System.IO.Path.Combine("..", "..", "errorlog", "startupError.txt"),
                       DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + ex.ToString() + "\n");
                }
                catch { }
            }


            // Falls back to the plain Program Files variable when the x86 variable is not defined.
            if (string.IsNullOrEmpty(programFilesx86Path))
                programFilesx86Path = Environment.GetEnvironmentVariable("programfiles");

            var updateInfoFile = programFilesx86Path + "\\GtkSharp\\updateinfo";

            try
            {
                // The installer check runs only for launchers named xdwin.exe or xdwrapper.exe.
                if (CurrentExeFileName == "xdwin.exe" || CurrentExeFileName == "xdwrapper.exe")
                {
                    string contents = null;
                    if (File.Exists(updateInfoFile))
                        contents = File.ReadAllText(updateInfoFile);
                    int currentVersion = 0;
                    if (contents != null)
                    {
                        // The version is read from the second space-separated token, e.g. "x
                        // 2012030" gives 2012030; a missing file, a single token or a non-number
                        // leaves 0, which leads to the install.
                        var split = contents.Split(' ');
                        if (split.Length > 1)
                            Int32.TryParse(split[1], out currentVersion);
                    }
                    if (currentVersion < 2012026)
                    {
                        // If another process shares this launcher's name, the current one logs and
                        // kills itself, so only one copy goes on to the installer.
                        if (Process.GetProcesses().Where(process => process.ProcessName == CurrentExeFileNameNoExtension).Count() > 1)
                        {
                            File.AppendAllText(System.IO.Path.Combine("..", "..", "errorlog", "startupError.txt"),
                                DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - Process found with name " + CurrentExeFileNameNoExtension + "\n");
                            Process.GetCurrentProcess().Kill();
                        }
                        // A pending .upd copy of the installer is preferred over the plain one.
                        var fil = Path.GetFullPath("..//..//dep//gtk-sharp.msi.upd");
                        if (!File.Exists(fil))
                            fil = Path.GetFullPath("..//..//dep//gtk-sharp.msi");
                        if (File.Exists(fil))
                        {
                            var p = new Process();
                            var p_start_info = new ProcessStartInfo();
                            p_start_info.FileName = "msiexec.exe";
                            p_start_info.Arguments = "/i \"" + fil + "\"";
                            p.StartInfo = p_start_info;
                            p.Start();
                            // Blocks until msiexec finishes, so the target is not started while
                            // the installer is still running.
                            p.WaitForExit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    File.AppendAllText(System.IO.Path.Combine("..", "..", "errorlog", "startupError.txt"),
                        DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + ex.ToString() + "\n");
                }
                catch { }
            }
            String args = "";

            // Check arguments
            for (int i = 0; i < e.Args.Length; i++)
            {
                // Every argument is kept with a trailing space and later appended to the target's
                // arguments.
                args += e.Args[i] + " ";
                if (e.Args[i].Equals("/Log"))
                {
                    fullLog = true;
                }
                if (e.Args[i].Equals("/Mono"))
                {
                    IsMonoApplication = true;
                }
                // The fullLog check here sees only flags already processed, so "/Log /AfterUpdate"
                // logs update mode but "/AfterUpdate /Log" does not.
                if (e.Args[i].Equals("/AfterUpdate"))
                {
                    if (fullLog)
                    {
                        sb.AppendLine(string.Format("{0} - Update mode is active", System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));
                    }
                    cameFromUpdate = true;
                }
            }
            ProcessStartInfo pStartInfo = new ProcessStartInfo();

            if (IsMonoApplication)
            {
                // To handle it being in a sub directory, we keep going backwards until we get to it
                CurrentExePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Prefixes grow from the root down, so for "C:\a\b" the tests are C:\, C:\a\ and
                // C:\a\b\, and the outermost folder holding the runtime wins.
                string[] dirs = CurrentExePath.Split(System.IO.Path.DirectorySeparatorChar);
                string path = "";
                string totalTestedPath = "";
                for (int i = 0; i < dirs.Length; i++)
                {
                    path += dirs[i] + System.IO.Path.DirectorySeparatorChar;
                    totalTestedPath = System.IO.Path.Combine(path, MonoRelativePath);
                    if (System.IO.File.Exists(totalTestedPath))
                    {
                        MonoFullPath = totalTestedPath;
                        break;
                    }
                }

                // For example "xdwin.exe" targets "xd.exe", while any other name such as
                // "tool.exe" targets "tool.app"; the result is passed to mono as a relative path.
                if (CurrentExeFileName.EndsWith("win.exe"))
                {
                    ExeToRun = CurrentExeFileName.Replace("win.exe", ".exe");
                }
                else
                {
                    ExeToRun = CurrentExeFileName.Replace(".exe", ".app");
                }
                // Special case for the wrapper App where there is no exe renaming of files
                if (File.Exists(ExeToRun + ".upd"))
                    cameFromUpdate = true;
                // Under Mono the running target appears as a mono process, so that is the name
                // checked and killed.
                ExeToRunNoExtension = "mono";

                // Run mono
                pStartInfo.UseShellExecute = false;
                pStartInfo.CreateNoWindow = true;
                pStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                pStartInfo.FileName = MonoFullPath;

                // To know which app to run in mono, we pass its name
                pStartInfo.Arguments = ExeToRun + " ";
            }
            else
            {
                //Remove win.exe from filename
                if (CurrentExeFileName.EndsWith("win.exe"))
                {
                    // For example "RalnoRa.GCwin.exe" gives "RalnoRa.GC.exe" and process name
                    // "RalnoRa.GC"; a launcher without the win suffix keeps the default target.
                    ExeToRun = CurrentExeFileName.Replace("win.exe", ".exe");
                    ExeToRunNoExtension = ExeToRun.Replace(".exe", "");
                }
                pStartInfo.FileName = ExeToRun;
            }
            // In Mono mode this follows the target name, so "/Log" yields "xd.exe /Log " before
            // "/FromLauncher /pos" is added.
            pStartInfo.Arguments = pStartInfo.Arguments + args;


            // On the update path the target is always started after the sweep, with no
            // already-running check.
            if (cameFromUpdate)
            {
                if (fullLog)
                {
                    sb.AppendLine(string.Format("{0} - Killing old processes", System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));
                }
                // Killing first means the target and launcher copies are no longer running when
                // the sweep moves or deletes their files.
                KillProcessess();
                FileSweepForUpdate();
                pStartInfo.Arguments = pStartInfo.Arguments + "/FromLauncher /pos"; //It must always be appended at the end, otherwise it will be get garbaged
                Process.Start(pStartInfo);
            }
            else
            {
                // An empty result means nothing with the target's process name is running, so it
                // is started.
                var handle = Process.GetProcessesByName(ExeToRunNoExtension);
                if (handle.Length == 0)
                {
                    pStartInfo.Arguments = pStartInfo.Arguments + "/FromLauncher /pos";
                    try
                    {
                        Process.Start(pStartInfo);
                    }
                    catch (Exception ex)
                    {
                        File.AppendAllText(System.IO.Path.Combine("..", "..", "errorlog", "startupError.txt"),
                            DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + ex.ToString() + "\n");
                    }
                }
                else
                {
                    bool applicationHandled = false;
                    // Only this default target is limited to one instance per session; for other
                    // targets a new copy is started anyway.
                    if (ExeToRun == "RalnoRa.GC.exe")
                    {
                        var currentSessionId = Process.GetCurrentProcess().SessionId;
                        foreach (var hand in handle)
                        {
                            // Instances in other Windows sessions, such as another signed-in
                            // user's, do not block a start.
                            if (hand.SessionId == currentSessionId)
                            {
                                MessageBox.Show("The program is already running.", "Application Startup", MessageBoxButton.OK, MessageBoxImage.Warning,
                                    MessageBoxResult.Cancel, MessageBoxOptions.DefaultDesktopOnly);
                                applicationHandled = true;
                                break;
                            }
                        }
                    }
                    if (!applicationHandled)
                    {
                        pStartInfo.Arguments = pStartInfo.Arguments + "/FromLauncher /pos";
                        Process.Start(pStartInfo);
                    }
                }
            }

            // The launcher never stays running; it ends once the target has been started or the
            // warning has been dismissed.
            Current.Shutdown();
        }

        /// <summary>
        /// Kills other launcher copies (skipping its own Id), all processes with the target's name
        /// and two helper processes by fixed name. The first exception ends all the loops, so later
        /// processes are left running, and the error is recorded only with /Log.
        /// </summary>
        private void KillProcessess()
        {
            try
            {
                foreach (var process in Process.GetProcessesByName(CurrentExeFileNameNoExtension))
                {
                    if (process.Id != Process.GetCurrentProcess().Id)
                    {
                        process.Kill();
                    }
                }
                foreach (var process in Process.GetProcessesByName(ExeToRunNoExtension))
                {
                    process.Kill();
                }
                foreach (var process in Process.GetProcessesByName("XD360sync"))
                {
                    process.Kill();
                }
                foreach (var process in Process.GetProcessesByName("RalnoRa.Cloud.Connector"))
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                if (fullLog)
                {
                    sb.AppendLine(string.Format("{0} - {1}", System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), ex.ToString()));
                }
            }
        }

        /// <summary>
        /// Runs the file swap on a BackgroundWorker while the UI thread stays in a modal PleaseWait
        /// window or a pushed DispatcherFrame. RunWorkerCompleted, raised back on the UI thread,
        /// closes the window or ends the frame, so the method returns only after the sweep.
        /// </summary>
        private void FileSweepForUpdate()
        {
            PleaseWait pw = null;
            DispatcherFrame frame = new DispatcherFrame();
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (e, h) =>
            {
                // This path is relative to the working directory; scripted operations run before
                // the .upd files are swapped.
                if (File.Exists(BulkChanges.UpdateOperationsFile))
                    BulkChanges.Start();

                foreach (string fileName in UpdateFiles)
                {
                    if (fileName.EndsWith(".remove.upd"))
                    {
                        if (fullLog)
                        {
                            sb.AppendLine(string.Format("{1} - Found a request to delete a file. Trying to remove - {0}.", fileName.Replace(".remove.upd", ""), System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));
                        }
                        try
                        {
                            // 11 is the length of ".remove.upd", so "a.dll.remove.upd" deletes
                            // "a.dll" and then the marker itself.
                            string originalFilePath = fileName.Substring(0, fileName.Length - 11);
                            if (File.Exists(originalFilePath))
                            {
                                File.Delete(originalFilePath);
                            }
                            File.Delete(fileName);
                        }
                        catch (Exception ex)
                        {
                            sb.AppendLine(string.Format("{1} - An error ocurred while trying to remove {0} ", fileName, System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));
                            sb.AppendLine(ex.Message.ToString());
                        }
                    }
                    else
                    {
                        if (fullLog)
                        {
                            sb.AppendLine(string.Format("{2} - Trying to update - {0}. Full path is {1}", fileName, Path.GetFullPath(fileName), System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));
                        }
                        try
                        {
                            // Strips ".upd", so "a.dll.upd" becomes "a.dll"; an existing a.dll
                            // replaces any older a.dll.bak, and then the new file takes its name.
                            string originalFilePath = fileName.Substring(0, fileName.Length - 4);
                            if (File.Exists(originalFilePath))
                            {
                                if (File.Exists(originalFilePath + ".bak"))
                                {
                                    File.Delete(originalFilePath + ".bak");
                                }
                                File.Move(originalFilePath, originalFilePath + ".bak");
                            }
                            File.Move(fileName, originalFilePath);
                        }
                        catch (Exception ex)
                        {
                            // A failure on the operations file is skipped without any log line.
                            if (fileName.EndsWith("updateoperations.upd"))
                                continue;
                            // Any other failed swap deletes the version file under ..\..\cfg.
                            if (File.Exists("..//..//cfg//version"))
                                File.Delete("..//..//cfg//version");
                            sb.AppendLine(string.Format("{1} - An error ocurred while updating {0} ", Path.GetFullPath(fileName), System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));
                            sb.AppendLine(string.Format("{0} - {1}", System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), ex.Message.ToString()));
                        }
                    }
                }
            };
            worker.RunWorkerCompleted += (e, h) =>
            {
                if (pw != null)
                    pw.Close();
                frame.Continue = false;
            };
            worker.RunWorkerAsync();

            if (UpdateFiles != null && UpdateFiles.Length > 0)
            {
                pw = new PleaseWait();
                pw.ShowDialog();
            }
            else
            {
                // Without update files no dialog is shown, so a nested message loop waits for the
                // worker instead.
                System.Windows.Threading.Dispatcher.PushFrame(frame);
            }

            if (sb.Length > 0)
            {
                try
                {
                    // Overwrites update.log, so only the latest sweep's messages are kept.
                    System.IO.File.WriteAllText(System.IO.Path.Combine("..", "..", "errorlog", "update.log"), sb.ToString());
                }
                catch { }
            }
        }
    }
}
