/*
 * Backs up and restores the application database together with the dbconf configuration folder,
 * with GTK dialogs for progress and results. Backup and Restore only open path chooser dialogs,
 * while the Start methods take a path and do the work. StartBackup works synchronously: it zips
 * either the SQLite file or a MySQL dump plus dbconf, then records the backup time in
 * BackupSettings.json. StartEventBackup and StartEventRestore hand the work to BackupUtilCLR and
 * pass its completion code on through the static BackupCompleted and RestoreCompleted events. The
 * static dbPath and dbconfPath fields are shared by every call.
 */
using System;
using System.IO;
using Ionic.Zip;
using Newtonsoft.Json;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.IniFile;
using MySqlConnector;
using System.Collections.Generic;
using System.Threading;

namespace XRest
{
	public class BackupUtil : IDisposable
	{
        /// <summary>
        /// Static, and rewritten by StartBackup when it contains "..//", so the resolved full path
        /// is kept for every later call in the process.
        /// </summary>
        private static string dbPath = Constant.PathServerDatabase;
        /// <summary>
        /// Resolved once, against the current working directory at type initialization, to a dbconf
        /// folder two levels up.
        /// </summary>
        private static string dbconfPath = Path.GetFullPath("..//..//dbconf");
        private Gtk.Window parentWindow;

        /// <summary>
        /// Raised after BackupUtilCLR reports a backup result, with a null sender and a new
        /// ReturnCodeArgs carrying the same code; static, so subscribers need no instance.
        /// </summary>
        public static event EventHandler<RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs> BackupCompleted;
		public static event EventHandler<RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs> RestoreCompleted;

        /// <summary>
        /// With no handler attached the call does nothing.
        /// </summary>
        static void OnSetBackupCompleted(object sender, RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs args)
        {
            if (BackupCompleted != null)
            {
                BackupCompleted(sender, args);
            }
        }

        static void OnSetRestoreCompleted(object sender, RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs args)
        {
            if (RestoreCompleted != null)
            {
                RestoreCompleted(sender, args);
            }
        }

        /// <summary>
        /// Releases nothing directly; it forces a full garbage collection and waits for pending
        /// finalizers.
        /// </summary>
        public void Dispose()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public BackupUtil()
        {
        }

        /// <summary>
        /// Only shows a modal chooser over parent; no backup runs here.
        /// </summary>
        public void Backup(Gtk.Window parent)
        {
            new BackupPathChooserDG(Language.Translate (10103), parent) { TransientFor = parent, TypeHint = Gdk.WindowTypeHint.Dialog, Modal = true }.ShowAll();
            this.parentWindow = parent;
        }

        /// <summary>
        /// Same as the three-argument overload with the dialogs shown.
        /// </summary>
        public static int StartBackup(string path, Gtk.Window parent)
        {
            return StartBackup(path, parent, false);
        }

        /// <summary>
        /// Returns 0 on success and -1 when any step inside the try throws; the exception is logged
        /// and, unless skipWindows, an exclamation dialog is shown.
        /// </summary>
        public static int StartBackup(string path, Gtk.Window parent, bool skipWindows)
        {
	        // Variable declarations
	        string mysqlFile = "filler.sql";
	        // Window creation
            var wnd = new BackupProgressDG(Language.Translate (10106));

            // With skipWindows the progress dialog is still constructed but never shown, and every
            // later use of it is guarded by the same flag.
            if (!skipWindows)
            {
                wnd.Modal = true;
                wnd.TypeHint = Gdk.WindowTypeHint.Dialog;
                wnd.TransientFor = parent;
                wnd.ShowAll();
            }

            Console.WriteLine(dbPath);
            Console.WriteLine(dbconfPath);

			// The chosen path is saved to the terminal configuration before the archive is
			// written, so it persists even if the backup fails.
			TerminalConfiguration.BackupPath = path;
			var terminalProvider = new TerminalProvider(Db.CurrentDatabase.Clone());
			terminalProvider.Save(TerminalConfiguration, false);

	        // Parts are not zero-padded: day 5, month 3 at 9:07:02 gives
	        // backup-5-3-<year>_9-7-2.zip. A separator is inserted only when path does not already
	        // end with one.
	        string timeStamp = path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path + "backup-" + DateTime.Now.Day + "-" + DateTime.Now.Month + "-" + DateTime.Now.Year + "_" + DateTime.Now.Hour + "-" + DateTime.Now.Minute + "-" + DateTime.Now.Second + ".zip"
		        : path + Path.DirectorySeparatorChar + "backup-" + DateTime.Now.Day + "-" + DateTime.Now.Month + "-" + DateTime.Now.Year + "_" + DateTime.Now.Hour + "-" + DateTime.Now.Minute + "-" + DateTime.Now.Second + ".zip";

            try
            {
                using (var zip = new ZipFile())
                {
                    zip.AddProgress += (sender, e) =>
                    {
                    };

                    // Feeds the dialog byte totals while zip.Save writes the archive.
                    zip.SaveProgress += (sender, e) =>
                    {
                        if (!skipWindows)
                        {
                            wnd.setTotalBytes(e.TotalBytesToTransfer);
                            wnd.setCurrentBytes(e.BytesTransferred);
                        }
                    };

                    // SQLite databases are added as a file at the archive root; any other type is
                    // dumped to SQL through MySqlBackup first.
                    if (DbType == DbTypes.SQLITE)
                    {
                        // Everything before the first "..//" is dropped and the rest is resolved
                        // against the current directory, so "a/..//db/" becomes the full path of
                        // "..//db/".
                        if (dbPath.Contains("..//"))
                        {
                            dbPath = Path.GetFullPath(dbPath.Substring(dbPath.IndexOf("..//")));
                        }
                        Console.WriteLine(dbPath);
                        // A DbName containing a separator is taken as a full path; otherwise it is
                        // appended to dbPath, which then has to end with a separator.
                        if (DbName.Contains(Path.DirectorySeparatorChar.ToString()))
                        {
                            zip.AddFile(DbName, ".");
                        }
                        else
                        {
                            zip.AddFile(dbPath + DbName, ".");
                        }
                    }
                    else
                    {
                        // The dump goes to DbName.sql in the current directory and is added to the
                        // archive under that relative name.
                        mysqlFile = DbName + ".sql";

                        using (var myConn = new MySqlConnection("server=" + DbServer + ";user=" + DbUser + ";port=" + DbPort + ";pwd=" + DbPassword + ";database=" + DbName + ";convertzerodatetime=true;"))
                        {
                            using (MySqlCommand cmd = new MySqlCommand())
                            {
                                using (MySqlBackup mb = new MySqlBackup(cmd))
                                {
                                    cmd.Connection = myConn;
                                    myConn.Open();

                                    // The customers and UpdateFile tables, views, triggers and
                                    // functions are left out of the dump, so an archive made here
                                    // does not contain them.
                                    mb.ExportInfo.ExcludeTables.Add("customers");
                                    mb.ExportInfo.ExcludeTables.Add("UpdateFile");
                                    mb.ExportInfo.ExportViews = false;
                                    mb.ExportInfo.ExportTriggers = false;
                                    mb.ExportInfo.ExportFunctions = false;

                                    mb.ExportInfo.GetTotalRowsMode = GetTotalRowsMethod.SelectCount;
                                    mb.ExportToFile(Path.GetFullPath(mysqlFile));
                                    myConn.Close();
                                }
                            }
                        }

                        zip.AddFile(mysqlFile);
                    }

                    // directory is the last segment of dbconfPath and becomes the folder name
                    // inside the archive.
                    var lastIndex = dbconfPath.LastIndexOf(Path.DirectorySeparatorChar);
                    var directory = dbconfPath.Substring(lastIndex + 1);

                    // Adds the files under dbconfPath into that folder, with a name criterion
                    // built from dbconfPath and the POS_COMBO_BOX_FUNCTION_BUTTON prefix.
                    zip.AddSelectedFiles("name != '" + dbconfPath + Path.DirectorySeparatorChar + "POS_COMBO_BOX_FUNCTION_BUTTON*'", dbconfPath, directory);

                    // Nothing exists at the target path until this call writes the archive.
                    zip.Save(timeStamp);
                }
				if (!skipWindows)
				{
					wnd.WidthRequest = 0;
					wnd.HeightRequest = 0;
					MessageDG.ShowSuccess(wnd, Constant.ApplicationName, Language.Translate (10107));
				
					wnd.Destroy();
					wnd.Dispose();
				}
	            if (DbType == DbTypes.LOCAL && File.Exists (mysqlFile))
		            File.Delete (mysqlFile);

				// When no schedule is loaded, a new one starts with empty lists.
				if (GlobalVars.GlobalBackupSchedule == null)
				{
					GlobalVars.GlobalBackupSchedule = new BackupSchedule()
					{
						BackupList = new List<DateTime>(),
						RestoreList = new List<DateTime>(),
						NextBackup = DateTime.Now
					};
				}
				// A BackupSchedule of 7 puts the next backup seven days from now; the current time
				// is appended to the backup history.
				GlobalVars.GlobalBackupSchedule.NextBackup = DateTime.Now.AddDays(TerminalConfiguration.BackupSchedule);
				GlobalVars.GlobalBackupSchedule.BackupList.Add(DateTime.Now);

				var json = JsonConvert.SerializeObject(GlobalVars.GlobalBackupSchedule);

				// Fallback folder for BackupSettings.json, used only when the configured
				// BackupPath is empty or does not exist; it is then created and saved as the new
				// BackupPath.
				var backupSettings = Path.GetFullPath(".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "backups");

				// BackupPath was set to path above, so the JSON normally lands next to the
				// archive.
				if (!string.IsNullOrEmpty(TerminalConfiguration.BackupPath) && Directory.Exists((TerminalConfiguration.BackupPath)))
				{
					backupSettings = TerminalConfiguration.BackupPath;
				}
				else
				{
					if (!Directory.Exists(backupSettings))
					{
						Directory.CreateDirectory(backupSettings);
					}

					TerminalConfiguration.BackupPath = backupSettings;
					terminalProvider.Save(TerminalConfiguration, false);
				}

				var jsonFile = backupSettings + Path.DirectorySeparatorChar + "BackupSettings.json";

				// The StreamWriter opens with append false, so the whole file is replaced by the
				// serialized schedule.
				if (!File.Exists(jsonFile))
				{
					using (File.Create(jsonFile)) { }
				}
				using (var tw = new StreamWriter(jsonFile, false))
				{
					tw.Write(json);
				}

				return 0;
            }
            catch (System.Exception ex)
            {
				Log.Write("Backup exception: " + ex);
                Console.WriteLine(ex);
                // For LOCAL, a leftover dump is renamed with a .failed suffix; if the rename
                // throws, that is only logged and -1 is still returned.
                if (DbType == DbTypes.LOCAL)
                {
                    try
                    {
                        if (File.Exists(mysqlFile))
                        {
                            File.Move(mysqlFile, mysqlFile + ".failed");
                        }
                    }
                    catch (System.Exception ex2)
                    {
                        Log.Write("Couldn't move failed restore file: " + ex2);
                    }
                }
                if (!skipWindows)
                {
                    MessageDG.ShowExclamation(wnd, Constant.ApplicationName, Language.Translate(10108));

                    wnd.Destroy();
                    wnd.Dispose();
                }
                return -1;
            }
        }

        /// <summary>
        /// Returns before the backup finishes; the result arrives through the BackupCompleted
        /// handler below. Exceptions while setting up or starting are only logged, and in that case
        /// BackupCompleted is not raised.
        /// </summary>
        public static void StartEventBackup(string path, Gtk.Window parent, bool skipWindows = false)
        {
            // Variable declarations
            string mysqlFile = "filler.sql";

            // Window creation
            var wnd = new BackupProgressDG(Language.Translate(10106));

            try
            {
                if (!skipWindows)
                {
                    wnd.Modal = true;
                    wnd.TypeHint = Gdk.WindowTypeHint.Dialog;
                    wnd.TransientFor = parent;
                    wnd.ShowAll();
                }
                Console.WriteLine(dbPath);
                Console.WriteLine(dbconfPath);

                RalnoRa.Utils.BackupUtilCLR objBackupUtil = new RalnoRa.Utils.BackupUtilCLR();

                // Dialog work is queued onto the GTK main loop with Gtk.Application.Invoke.
                objBackupUtil.BackupCompleted += delegate (Object sender, RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs e)
                {
                    if ((int)e.Code == (int)RalnoRa.Utils.BackupUtilCLR.BackupCompletedStatus.SUCCESS)
                    {
                        if (!skipWindows)
                        {
                            Gtk.Application.Invoke(delegate
                            {
                                MessageDG.ShowSuccess(wnd, Constant.ApplicationName, Language.Translate(10107));
                                wnd.WidthRequest = 0;
                                wnd.HeightRequest = 0;
                                wnd.Destroy();
                                wnd.Dispose();
                            });
                        }
                    }
                    else
                    {
                        // For LOCAL, a leftover dump is renamed with a .failed suffix; a failed
                        // rename is only logged.
                        if (DbType == DbTypes.LOCAL)
                        {
                            try
                            {
                                if (File.Exists(mysqlFile))
                                {
                                    File.Move(mysqlFile, mysqlFile + ".failed");
                                }
                            }
                            catch (System.Exception eMove)
                            {
                                Log.Write("Couldn't move failed backup file" + eMove);
                            }
                        }

                        if (!skipWindows)
                        {
                            Gtk.Application.Invoke(delegate
                            {
                                MessageDG.ShowExclamation(wnd, Constant.ApplicationName, Language.Translate(10108));

                                wnd.Destroy();
                                wnd.Dispose();
                            });
                        }

                    }
                    // Raised for every code, success or not. The dialog updates above are only
                    // queued, so subscribers can run before the dialog closes.
                    RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs ret_args = new RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs();
                    ret_args.Code = e.Code;
                    OnSetBackupCompleted(null, ret_args);

                };

                // With skipWindows, progress and maximum values go to the console instead of the
                // dialog.
                objBackupUtil.CurrentProgress += delegate (Object sender, RalnoRa.Utils.BackupUtilCLR.IncrementProgressArgs e)
                {
                    if (!skipWindows)
                    {
                        wnd.setCurrentBytes(e.Progress);
                    }
                    else
                    {
                        Console.WriteLine(e.Progress);
                    }
                };

                objBackupUtil.MaxProgress += delegate (Object sender, RalnoRa.Utils.BackupUtilCLR.SetMaxProgressArgs e)
                {
                    if (!skipWindows)
                    {
                        wnd.setTotalBytes(e.Count);
                    }
                    else
                    {
                        Console.WriteLine(e.Count);
                    }
                };

                // Unlike StartBackup, the path is saved to the configuration only when dialogs are
                // shown.
                if (!skipWindows)
                {
                    TerminalConfiguration.BackupPath = path;
                    new TerminalProvider(Db.CurrentDatabase.Clone()).Save(TerminalConfiguration, false);
                }

                objBackupUtil.StartBackup(path);

            }
            catch (System.Exception ex)
            {
                Log.Write("Backup exception: " + ex);

            }

        }


        public void Restore(Gtk.Window parent)
        {
            new RestorePathChooserDG(Language.Translate (10101), parent) { TypeHint = Gdk.WindowTypeHint.Dialog, TransientFor = parent, Modal = true }.ShowAll();
        }


		/// <summary>
		/// Returns right after starting the restore; each outcome is handled in the
		/// RestoreCompleted handler, which closes wnd and cancels cts in every branch except a
		/// success answered with something other than Ok.
		/// </summary>
		public static void StartEventRestore(string path, RestorePathChooserDG wnd, Gtk.Window parent)
        {
            // Captured by the handler; it stays null for non-LOCAL databases, which is why every
            // branch uses cts?.Cancel().
            CancellationTokenSource cts = null;
            RalnoRa.Utils.BackupUtilCLR objBackupUtil = new RalnoRa.Utils.BackupUtilCLR();

            objBackupUtil.RestoreCompleted += delegate (Object sender, RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs e)
            {
                if ((int)e.Code == (int)RalnoRa.Utils.BackupUtilCLR.BackupCompletedStatus.SUCCESS)
                {
                    Gtk.Application.Invoke(delegate
                    {
                        // Only an Ok answer closes wnd and calls SAIR on the ItemsSelectionWT
                        // instance; the waiting token is cancelled either way.
                        if (MessageDG.ShowSuccess(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, Language.Translate(10110)) == MessageDG.MessageResponse.Ok)
                        {
                            wnd.Destroy();
                            wnd.Dispose();

                            ItemsSelectionWT.GetInstance()
                                .SAIR();
                        }
                        cts?.Cancel();
                    });
                }
                else if ((int)e.Code == (int)RalnoRa.Utils.BackupUtilCLR.BackupCompletedStatus.INCOMPATIBLE_DATABASES)
                {
                    Gtk.Application.Invoke(delegate
                    {
                        MessageDG.ShowExclamation(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, Language.Translate(39186));
                        cts?.Cancel();
                        wnd.Destroy();
                        wnd.Dispose();

                    });
                }
                else if ((int)e.Code == (int)RalnoRa.Utils.BackupUtilCLR.BackupCompletedStatus.INCOMPATIBLE_DATABASE_STOCK)
                {
                    Gtk.Application.Invoke(delegate
                    {
                        MessageDG.ShowExclamation(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, Language.Translate(40145));
                        cts?.Cancel();
                        wnd.Destroy();
                        wnd.Dispose();
                    });
                }
                else
                {

                    Gtk.Application.Invoke(delegate
                    {
                        MessageDG.ShowExclamation(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, Language.Translate(10109));
                        cts?.Cancel();
                        wnd.Destroy();
                        wnd.Dispose();

                    });

                }

                // Raised for every code with a null sender, after the dialog work has only been
                // queued.
                RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs ret_args = new RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs();
                ret_args.Code = e.Code;
                OnSetRestoreCompleted(null, ret_args);
            };

            // The waiting dialog is opened after the handler is attached but before StartRestore,
            // so cts is set before the restore can report.
            if (DbType == DbTypes.LOCAL)
            {
                WaitingDialogOptions options = new WaitingDialogOptions
                {
                    WaitingMessage = Language.Translate(35914),
                    CanCloseWithEscapeBindKey = false
                };

                cts = MessageDispatcher.ShowWaitingWithOptions(options);
            }

            objBackupUtil.StartRestore(path);

        }
	}
}
