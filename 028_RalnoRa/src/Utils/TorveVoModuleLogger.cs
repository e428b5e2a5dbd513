/*
 * Records that a module was used by posting a log entry to TorveVoServiceManager on a
 * BackgroundWorker, so Write returns at once. Nothing is sent while a debugger is attached.
 */
using System;
using RalnoRa.Business;

namespace RalnoRa.Utils
{
	public static class TorveVoModuleLogger
	{
		public enum Module
		{
			ServiceOrder,
			ProductionOrder,
			Scales,
			ItemBatches,
			ItemAttributes,
			ItemSerialNumbers,
			XDRetail,
			PowerOn,
			XD360,
			BRNFCe,
			BRNFe,
			BRSAT,
			MobileOrders,
			OfflineUse
		}

		public static void Write(TorveVoModuleLogger.Module module)
		{
			if (!System.Diagnostics.Debugger.IsAttached)
			{
				System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker ();

				worker.DoWork += delegate {
					// DateTime.Now is read when the worker runs, not when Write was called.
					new TorveVoServiceManager().AddLogEntry(SolroMex.Number, module.GetEnumDisplayName(), DateTime.Now);
				};

				worker.RunWorkerAsync ();
			}
		}
	}
}
