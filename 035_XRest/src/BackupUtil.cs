/*
 * Runs a database backup by handing a path to RalnoRa.Utils.BackupUtilCLR, which runs it in the
 * foreground. It also exposes a static event that passes that class's return-code arguments on to
 * subscribers.
 */
using System;
using System.Security.Permissions;
using System.Security.Principal;
using System.IO;

using RalnoRa.Utils;
using Gtk;

namespace XRest
{
	public class BackupUtil : IDisposable
	{
		private static string dbPath =  RalnoRa.Utils.Constant.PathServerDatabase;
		private static string dbconfPath = Path.GetFullPath("..//..//dbconf");
		private Window parentWindow;

		/// <summary>
		/// Static, so subscribers are shared across every BackupUtil instance and stay attached
		/// until they unsubscribe.
		/// </summary>
		public static event EventHandler<RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs> BackupCompleted;	

		private static void OnSetBackupCompleted(object sender, RalnoRa.Utils.BackupUtilCLR.ReturnCodeArgs args)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (BackupCompleted != null)
            {
                BackupCompleted(sender, args);
            }
		}

		
		/// <summary>
		/// Creates a new BackupUtilCLR on each call and returns 0 once StartBackupInForeground
		/// returns, whatever the backup's outcome.
		/// </summary>
		public static int StartBackup(string path, Window parent, bool cenas = false)
		{
			RalnoRa.Utils.BackupUtilCLR commandLineBackup = new RalnoRa.Utils.BackupUtilCLR();
			commandLineBackup.StartBackupInForeground(path);
            return 0;
		}

		public void Dispose()
        {
            // Forces a full collection and then blocks until pending finalizers have run.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
	}
}
