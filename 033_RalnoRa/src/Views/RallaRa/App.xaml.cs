using System;
using System.Windows;
using RalnoRa.Entities;
using NLog;
using RalnoRa.Entities.CashMachineMultiTerminal;
using RalnoRa.PosDevices.CashlogyMultiTerminal;
using RalnoRa.Utils;
using RalnoRa.RallaRa.Localization;
using RalnoRa.RallaRa.ViewModels;

namespace RalnoRa.Views.RallaRa
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		private CashlogyQueueServer cashlogyQueueServer;
		private Cashlogy cashlogy;
		private ChargeWindowViewModel _chargeWindowViewModel;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

            // Register for Windows session ending events
            this.SessionEnding += App_SessionEnding;

			// Run both the server and the UI on the UI thread
			RunForUserInteractiveEnv();
		}

		private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
		{
			try
			{
				XDLogger.InfoSolo("Windows session ending - shutting down application gracefully.", nameof(App_SessionEnding));

				// Shutdown the application gracefully
				this.Shutdown();
			}
			catch (Exception ex)
			{
				XDLogger.Error(ex, "Error during session ending.");
			}
		}

		private void RunForUserInteractiveEnv()
		{
			try
			{
				// The logger is assigned first so that failures in the later steps can still be
				// logged.
				XDLogger.Logger = LogManager.GetLogger("RallaRaServer");

				// The log directory is set before anything else writes, so early entries go to
				// Constant.PathLog.
				SetupLogFileLocation();

				// Load configuration from legacy INI first
				IniFile.Load();

				// Bridge INI config to typed config object
				CashlogyMultiTerminalServerConfig config = CashlogyMultiTerminalServerConfig.CreateFromIni();

				//Set up the language for the application
				if (!string.IsNullOrEmpty(config.Culture))
				{
					// An empty or missing Culture keeps the current language.
					LocalizationManager.SetLanguage(config.Culture);
				}

				IniFile.LogSize = config.LogSizeInKBytes;

				SetupLogMinimumLevel(config.MinimumLogLevel);

				// Create the Cashlogy instance and event wiring
				cashlogy = new Cashlogy(config);

				// Create the ViewModel (Cashlogy wiring handled inside ViewModel)
				_chargeWindowViewModel = new ChargeWindowViewModel(cashlogy, config);

				// Start TCP server in background
				cashlogyQueueServer = new CashlogyQueueServer(config.ListeningPort, cashlogy);
				cashlogyQueueServer.Start();
			}
			catch (Exception ex)
			{
				// A startup failure is only logged; the application stays running, with whatever
				// fields were set before the failure and the rest still null.
				XDLogger.Error(ex, "Fatal error during application startup.");
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);

            try
			{
                // Dispose the ViewModel first
                try
                {
                    _chargeWindowViewModel?.Dispose();
                    _chargeWindowViewModel = null;
                }
                catch (Exception ex)
                {
                    XDLogger.Error(ex, "Error during ChargeWindowViewModel disposal.");
                }

				// Stop the TCP server
				try
				{
					cashlogyQueueServer?.Stop();
				}
				catch (Exception ex)
				{
					XDLogger.Error(ex, "Error during CashlogyQueueServer shutdown.");
				}

				// Shutdown and dispose Cashlogy
				try
				{
					cashlogy?.ShutdownCashlogy();
					cashlogy?.Dispose();
				}
				catch (Exception ex)
				{
					XDLogger.Error(ex, "Error during Cashlogy shutdown.");
				}
			}
			catch (Exception ex)
			{
				XDLogger.Error(ex, "Error during application exit.");
			}
		}

		private static void SetupLogFileLocation()
		{
			try
			{
				// A missing NLog configuration throws here and only writes a fallback log line.
				NLog.LogManager.Configuration.Variables["logDir"] = Constant.PathLog;
				NLog.LogManager.ReconfigExistingLoggers();
			}
			catch
			{
				Utils.Log.Write("Failed to set log file location.", Constant.PathLog);
			}
		}

		private static void SetupLogMinimumLevel(XDLogLevel level)
		{
			try
			{
				// The level is pushed through an NLog configuration variable;
				// ReconfigExistingLoggers makes loggers that already exist pick up the change.
				NLog.LogManager.Configuration.Variables["logLevel"] = level.ToNLogLevel().Name;
				NLog.LogManager.ReconfigExistingLoggers();
			}
			catch
			{
				Utils.Log.Write("Failed to set log minimum level.", Constant.PathLog);
			}
		}
	}
}
