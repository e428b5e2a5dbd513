/*
 * Ends the application in three stages. When the configured sync type equals the enum default, it
 * broadcasts a shutdown message and tears down the sync streams, clients and threads. If the cash
 * machine is enabled for this program line, it asks the Cashlogy driver to exit. Last, it kills
 * the current process; each earlier stage swallows its own exceptions, so a failure there cannot
 * prevent the kill.
 */
using System;
using System.Diagnostics;
using RalnoRa.Entities;
using RalnoRa.Business;
using TcpClient = System.Net.Sockets.TcpClient;
using NetworkStream = System.Net.Sockets.NetworkStream;
namespace RalnoRa.Utils
{
	public class Shutdown
	{
		public Shutdown ()
		{ }

		public static void Now () 
		{
			try {
				SyncType syncType = SyncType.Database;

				try {
					// If the configuration cannot be read, the exception is ignored and syncType
					// stays Database.
					syncType = (SyncType)GlobalVars.GlobalXConfigBE.OtherConfigurations.SyncType; 
				} catch (Exception) {}

				ISyncClient client = null;

				if (syncType == default(SyncType)) {
					client = new IPSyncClient();

					client.SendMessage (new ShutdownMessage().MakeDeliverable());

					var threads = NetworkSyncUtils.GetThreadList ();

					var streams = NetworkSyncUtils.GetStreamList ();
					var clients = NetworkSyncUtils.GetClientList ();

					// Streams close first, then clients, and threads are aborted last. Each call
					// is guarded so that one failure does not skip the rest.
					foreach (var stream in streams) {
						try { stream.Close (); } catch {}
					}

					foreach (var c in clients) {
						try { c.Close (); } catch {}
					}

					foreach (var thread in threads) {
						try { thread.Abort (); } catch {}
					}
				}
			} catch (Exception) {}

			try {
				// Outside BackOffice only Active matters; in BackOffice,
				// ActivateCashlogyOnBackOffice must also be true.
				if (SolroMex.XDProgramLine != XDProgramLines.BackOffice ? GlobalVars.GlobalCashlogyConfig.Active 
					: GlobalVars.GlobalCashlogyConfig.ActivateCashlogyOnBackOffice && GlobalVars.GlobalCashlogyConfig.Active)
				{
					Cashlogy Cash = null;

					if (GlobalVars.GlobalCashMachineDriver == null)
					{
						Cash = new Cashlogy (GlobalVars.GlobalCashlogyConfig);
					}
					else
					{
						Cash = (Cashlogy) GlobalVars.GlobalCashMachineDriver;
					}

					// The handler is attached before RequestExit so that errors raised during exit
					// are logged. A SocketException also triggers a reconnect attempt.
					Cash.ExceptionLaunched += (sender, e) => {
						Log.Write (e.Exception);

						if (e.Exception is System.Net.Sockets.SocketException) {
							Cash.TryReconnect ();
						}
					};

					Cash.RequestExit ();
				}
			} catch {}

			Process.GetCurrentProcess ().Kill ();
		}

	}

}
