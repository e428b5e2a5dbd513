/*
 * Runs the WPF App and logs any exception escaping it, so startup or runtime failures end quietly.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.CashlogyMultiTerminal
{
	static class Program
	{
		/// <summary>
		/// Ein Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
        {
			try
			{
				var app = new RalnoRa.Views.RallaRa.App();
				app.Run();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
        }
    }
}
