/*
 * Runs the main window's startup sequence. LoadInitialConfigurations moves a splash screen through
 * these steps: configuration, optional offline database setup, database connection with retries,
 * and database initialization, where each known exception either exits, updates or retries. It
 * then registers sync message injectors, the scheduler sync service, the shutdown handlers, the
 * terminal defaults and the MB reference services. The splash handlers are attached to Db and
 * GlobalVars events so those classes can report progress. LoadTorveVo loads the licence and sends
 * the POS identification on a worker thread, queuing dialogs onto the GTK loop with
 * Application.Invoke. When another exception type occurs, it falls back to
 * CheckDateWorkWithoutOnlineLicence.
 */
using Gtk;
using System;
using System.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Exceptions;
using RalnoRa.DataSync;
using DataSync = RalnoRa.Utils.DataSync;
using RalnoRa.Business;

namespace XRest
{
public partial class MainWindow: Gtk.Window
{
	#region Methods

	/// <summary>
	/// Loads the initial configurations, connects to the database and registers the synchronization services
	/// </summary>
	private void LoadInitialConfigurations()
	{
        // Stays null unless the offline system is active; the Start call further down checks for
        // null before using it.
        OfflineDatabaseManager offlineManager = null;
        // The event is subscribed through the type name before any manager exists, so changes
        // raised while the offline database initializes can already reach the handler.
        OfflineDatabaseManager.StatusChanged += OfflineDatabaseManager_StatusChanged;

        int result = 0;
        // Only an exact match on both width and height forces fullscreen; any other size leaves
        // the INI screen mode as it was.
        if (Screen.Width == Constant.resolutionWidth && Screen.Height == Constant.resolutionHeight)
        {
            IniFile.ScreenMode = "FULLSCREEN";
        }

        // Each splash step sets a translated text and advances the progress by one.
        splashWindow.SetText (Language.Translate (3));
		splashWindow.Increment ();


        // Pumping pending GTK events lets the splash repaint before the blocking LoadMef call;
        // otherwise the new text would not appear until the main loop runs again.
        while (Gtk.Application.EventsPending()) 
		{
			Gtk.Application.RunIteration ();
		}

        LoadMef();

        splashWindow.SetText (Language.Translate (4));
		splashWindow.Increment ();

		// Connection to the database
		Db.ConnectionRetriesExceeded += CurrentDatabase_ConnectionRetriesExceeded;

        if (IniFile.OfflineSystemActive)
        {
            // Both flags are read before offline initialization and written back as "ON"
            // afterwards only if they were on, so the value survives whatever
            // InitializeOfflineDatabase does to it. The comparison ignores case and surrounding
            // spaces, so " on " counts as ON.
            var CheckDatabase = IniFile.CheckDatabase.Trim().ToUpper() == "ON";
            var VerifyDatabase = IniFile.VerifyDatabase.Trim().ToUpper() == "ON";
            // initialize oflline database manager
            offlineManager = new OfflineDatabaseManager();
            offlineManager.InitializeOfflineDatabase();
            if (CheckDatabase) IniFile.CheckDatabase = "ON";
            if (VerifyDatabase) IniFile.VerifyDatabase = "ON";
        }

        // Configure runs before Connect; Connect returns 0 on success and a negative or positive
        // code otherwise.
        Db.Configure ();

        result = Db.Connect ();

        // These splash handlers are attached after the first Connect, so events raised by that
        // first attempt are not handled here, but the retries and InitializeDatabase can move the
        // splash.
        Db.IncrementedSplash += HandleIncrementedSplash;

        Db.SetSplashCounter += HandleSetSplashCounter;

        Db.ResetSplashCounter += HandleResetSplashCounter;

		GlobalVars.ResetSplashCounter += HandleResetSplashCounter;

		GlobalVars.IncrementedSplash += HandleIncrementedSplash;

		// After a failure it waits one second and then tries up to three more times, stopping at
		// the first 0. Example: if the first retry fails and the second returns 0, the loop breaks
		// and startup continues.
		if (result != 0) {
			// Try again just in case ??
			Thread.Sleep(1000);
			for (int retries = 0; retries < 3; retries++) {
				result = Db.Connect();
                if (result == 0) {
                    break;
                }
			}
			
			if (result != 0) {
				// A negative code shows the generic translated message 20197, while a positive
				// code is itself used as the translation id of the message.
				if (result < 0){
					MessageDG.ShowError (Constant.ApplicationName, Language.Translate (20197));
				} else {
					MessageDG.ShowError (Constant.ApplicationName, Language.Translate (result));
				}

				
                // Quit is queued on the GTK loop and the process is then killed at once; the
                // return ends the method if the process is still running.
                Gtk.Application.Invoke (delegate {
					Gtk.Application.Quit ();
				});
                Process.GetCurrentProcess().Kill();
				return;
			}
		}

        splashWindow.SetText(Language.Translate(5));
        splashWindow.Increment();
        while (Gtk.Application.EventsPending()) 
		{
			Gtk.Application.RunIteration ();
		}

        // do we have our target database server?
        if (result > 0)
        {
            MessageDG.ShowError(null, Constant.ApplicationName, Language.Translate(result));
            splashWindow.Destroy();
            Gtk.Application.Invoke(delegate
            {
                Gtk.Application.Quit();
            });
            Process.GetCurrentProcess().Kill();
            return;
		}

		// InitializeDatabase is retried only by the continue statements in the
		// not-recommended-version and user-warning handlers. Every other path either returns or
		// reaches the break after the try, which ends the loop.
		while(true) 
		{
			try {
                result = Db.InitializeDatabase(splashWindow);
			} catch (MustUpdateVersionException) {
				// When AutoPen is available, the package is fetched from the share and unpacked
				// into update files, and the user is asked to proceed. On No, nothing returns, so
				// the loop breaks and startup continues with result unchanged. When AutoPen is not
				// available, the forced update path runs instead.
				RalnoRa.Utils.UpdateUtils updateUtils = new RalnoRa.Utils.UpdateUtils (RalnoRa.Utils.UpdateUtils.StartupType.ViaKitchen);
				if (updateUtils.AutoPenAvailable ()) {
                    MessageDG.ShowInfo(this, "Update", Language.Translate(15045));
                    updateUtils.GetFileFromShare ("AutoPen");
					updateUtils.CreateUpdFiles ("AutoPen.zip");
					if (MessageDG.ShowQuestionYesNo (this, "Update", Language.Translate (12206)) == MessageDG.MessageResponse.Yes) {
						if (Platform.IsWindows) 
						{
							try 
							{
								ProcessStartInfo startInfoUpdateToolSheel = new ProcessStartInfo ();
								startInfoUpdateToolSheel.FileName = "xdwin.exe";
								startInfoUpdateToolSheel.Arguments = "/AfterUpdate";
								// Only non-default file names are passed; for example, an INI
								// named shop.ini gives the arguments "/AfterUpdate
								// /IniFile=shop.ini".
								if (Constant.IniFile != "xd.ini") 
								{
									startInfoUpdateToolSheel.Arguments += " /IniFile=" + Constant.IniFile;
								}
								if (Constant.LicFile != "xd.lic") {
									startInfoUpdateToolSheel.Arguments += " /LicFile=" + Constant.LicFile;
								}
								// Any failure to start the tool is swallowed, and the shutdown
								// below still follows.
								Process.Start (startInfoUpdateToolSheel);
							} 
							catch 
							{ 
							}
						}

						Shutdown.Now (false);
					}
				} else {
					ForcedUpdate.UpdateAndRestart ();
					return;
				}
			} catch (ApplicationIsAlreadyUpdatingException aaue) {
				// The message is formatted with the terminal reported as currently updating.
				MessageDG.ShowInfo (null, Constant.ApplicationName, string.Format (Language.Translate (39234), aaue.TerminalUpdating));
				Process.GetCurrentProcess ().Kill ();
				return;
            } catch (CountersNotSignedException) {
                // On Yes, InitializeDatabase is called a second time directly in this catch block,
                // so exceptions from that call are not caught by any of these handlers.
                GlobalVars.GlobalShownCountersMessage = true;
				var responseYesNo = MessageDG.ShowQuestionYesNo (null, Constant.ApplicationName, 
					Constant.GetCountersMessage(SolroMex.IsDemo));

				if (responseYesNo == MessageDG.MessageResponse.No) {
                    Gtk.Application.Invoke (delegate {
						Gtk.Application.Quit ();
					});
					
					Shutdown.Now (false);
					return;
				} else {
                    result = Db.InitializeDatabase(splashWindow);
				}
            } catch (UnableToCheckMySQLServerConfigurationException) {
                // Each MySQL server check has its own translated message and ends startup with a
                // shutdown.
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(38120));
                Shutdown.Now(false);
                return;
            } catch (MySqlServerLowerCaseTableNamesException) {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(38121));
                Shutdown.Now(false);
                return;
            } catch (MySqlServerInnoDbException) {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(38122));
                Shutdown.Now(false);
                return;
            } catch (MySqlServerInvalidVersionException) {
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(38123));
                Shutdown.Now(false);
                return;
            } catch (MySqlServerNotRecommendedVersion) {
                // On Yes, continue runs InitializeDatabase again from the top of the loop; on No,
                // the application quits.
                GlobalVars.GlobalShownMySqlVersionCheck = true;
                var responseYesNo = MessageDG.ShowQuestionYesNo(null, Constant.ApplicationName,
                    Language.Translate(38124));

                if (responseYesNo == MessageDG.MessageResponse.No)
                {
                    Gtk.Application.Invoke(delegate {
                        Gtk.Application.Quit();
                    });
                    Shutdown.Now(false);
                    return;
                }
                else
                {
                    continue;
                }
            } catch (MySqlServerUserWarningException msuwe) {
                // Shows the exception text as a warning and then retries initialization.
                GlobalVars.GlobalShownMySqlUserCheck = true;
                MessageDG.ShowExclamation(null, Constant.ApplicationName,
                    msuwe.Message);
                continue;
            } catch (RalnoRa.Data.UpdateScript.CriticalUpdateScriptException cuse) {
                // The script identification is inserted into the message. This path has no return,
                // so control goes on to the break that follows.
                MessageDispatcher.Show(Language.Translate(46063, cuse.ScriptIdentification.ToString()), Constant.ApplicationName, MessageButton.Ok, MessageImage.Error);
                Shutdown.Now(false);

            }
            break;
        }

        // A positive code from initialization is shown as a translated message and ends startup; 0
        // and negative codes let startup go on.
        if (result > 0)
        {
            MessageDG.ShowError(null, Constant.ApplicationName, Language.Translate(result));
            splashWindow.Destroy();
            Gtk.Application.Invoke(delegate
            {
                Gtk.Application.Quit();
            });
            Shutdown.Now(false);
            return;
        }

        // The offline manager starts only when the offline system is enabled, the terminal is not
        // currently offline, and a manager was created above.
        if (IniFile.OfflineSystemActive && !GlobalVars.IsOffline && offlineManager != null)
        {
            offlineManager.Start();
        }

        // database backup dates, for XDDatabase information!
        DbContexts.NetworkSync = Db.CurrentDatabase.Clone();
        // Each context gets its own Clone of the current database instead of sharing
        // Db.CurrentDatabase.
        DbContexts.Inbox = Db.CurrentDatabase.Clone();

		//Adicionar mensagens para inserir
		SyncMessageInjectors.AddInjector (typeof(KitchenWeightNotification), new KitchenWeightNotificationInjector ());
		
        // Injectors are keyed by entity type; the customer injector is registered under the base
        // Entity type.
        SyncMessageInjectors.AddInjector(typeof(MobileKitchenOrder), new MobileKitchenOrderInjector ());

        SyncMessageInjectors.AddInjector(typeof(AppointmentBE), new SchedulerAppointmentInjector());

        SyncMessageInjectors.AddInjector(typeof(Entity), new SchedulerCustomerInjector());

        SyncMessageInjectors.AddInjector(typeof(ItemBE), new SchedulerItemInjector());

        SyncMessageInjectors.AddInjector(typeof(UserBE), new SchedulerUserInjector());

        // Global settings are loaded only after the database is initialized and the injectors are
        // in place, and user permissions are reloaded right after.
        GlobalVars.LoadInitialConfigurations();

        // load permissions
        Function.ReloadUserPermissions();

		//Want to receive?
		DataOperationsManager.Register (new SchedulerSyncService (), DataOperations.Create | DataOperations.Update, null);

        // A shutdown request from the sync service ends in an error dialog and a shutdown, handled
        // below.
        XDDataSyncService.ShutdownRequest += XDDataSyncService_ShutdownRequest;

        // request shut down
        Shutdown.ShutDownRequest += Shutdown_ShutDownRequest;

        // When TerminalConfiguration is null, the page, board, tare and employee globals keep
        // their current values.
        if (IniFile.TerminalConfiguration != null)
        {
            // An InitialPage of 0 leaves both page numbers unchanged.
            if (IniFile.TerminalConfiguration.InitialPage != 0)
            {
                GlobalVars.GlobalInitialPageNumber = IniFile.TerminalConfiguration.InitialPage;
                GlobalVars.GlobalPageNumber = IniFile.TerminalConfiguration.InitialPage;
            }

            // Unlike the page and user, the default object id is copied even when it is 0.
            GlobalVars.GlobalBoardNumber = IniFile.TerminalConfiguration.DefaultObjectId;
            GlobalVars.GlobalFixedBoardNumber = IniFile.TerminalConfiguration.DefaultObjectId;

            GlobalScaleTareWeight = IniFile.ScaleTareWeight;

            // A non-zero DefaultUserId fixes the employee to that user; 0 leaves the employee
            // selectable.
            if (IniFile.TerminalConfiguration.DefaultUserId != 0)
            {
                GlobalVars.GlobalFixedEmployee = true;
                GlobalVars.GlobalEmployeeNumber = IniFile.TerminalConfiguration.DefaultUserId;
            }
        }

        // The customized service is always added, while the SIBS service is added only when it is
        // configured.
        GlobalVars.GlobalListMBReferenceService.Add(LoadCustomizedMBReferenceService());

        var sibsService = LoadSIBSMBReferenceService();

        if (sibsService != null)
        {
            GlobalVars.GlobalListMBReferenceService.Add(sibsService);
        }

        return;
	}

    /// <summary>
    /// Logs the reason and queues the error dialog and shutdown on the GTK loop. Consultation mode
    /// is switched off on the calling thread right after queuing, not inside the queued delegate.
    /// </summary>
    private void XDDataSyncService_ShutdownRequest(object sender, ShutdownRequestEventArgs e)
    {
        System.Console.WriteLine("SyncService: Shutdown Request - " + e.Reason);
        Gtk.Application.Invoke(delegate
        {
            MessageDG.ShowError(this, Constant.ApplicationName, e.Reason);
            Shutdown.Now(false);
        });
        GlobalVars.ActivateConsultationMode(false);
    }

    /// <summary>
    /// Both branches do the same work in the same order: show the info, broadcast the kill message
    /// if asked, then restart or shut down. The Invoke branch only moves that work onto the GTK
    /// loop for callers on other threads.
    /// </summary>
    private void Shutdown_ShutDownRequest(string message, bool restart, bool killAllTerminal, bool invokeRequired)
    {
        if (invokeRequired)
        {
            Gtk.Application.Invoke(delegate
            {
                MessageDG.ShowInfo(this, Language.Translate(62), message);

                if (killAllTerminal)
                {
                    // triggering all terminals used by a client
                    KillYourselfMessage killMessage = new KillYourselfMessage();
                    killMessage.OverrideMessage = message;
                    // The kill message carries the same text shown locally and is sent through the
                    // default sync client.
                    DataSync.DefaultClient.SendMessage(killMessage.MakeDeliverable(), false);
                }
                
                if (restart)
                {
                    // Restarting returns early, so Shutdown.Now is reached only when no restart
                    // was requested.
                    Shutdown.RestartXD();
                    return;
                }
                
                Shutdown.Now(false);
            });
        }
        else
        {
            MessageDG.ShowInfo(this, Language.Translate(62), message);

            if (killAllTerminal)
            {
                // triggering all terminals used by a client
                KillYourselfMessage killMessage = new KillYourselfMessage();
                killMessage.OverrideMessage = message;
                DataSync.DefaultClient.SendMessage(killMessage.MakeDeliverable(), false);
            }

            if (restart)
            {
                Shutdown.RestartXD();
                return;
            }

            Shutdown.Now(false);
        }
    }

	/// <summary>
	/// Handles the even of the SetSplashCounter class in order to show an progress in the splash window
	/// </summary>
	/// <param name="e">Arguments</param>
	private void HandleSetSplashCounter(object sender, SetSplashCounterArgs e) {
		// Adds the count from the event to the splash's progress counter.
		MainWindow.splashWindow.AddToCounter (e.Count);
	}

	/// <summary>
	/// Handles the event of the SetSplashCounter class in order to reset the progress counter in the splash window
	/// </summary>
	/// <param name="e">Arguments</param>
	private void HandleResetSplashCounter(object sender, SetSplashCounterArgs e) {
		// Also subscribed to GlobalVars.ResetSplashCounter; the event's count is passed as the new
		// progress value.
		MainWindow.splashWindow.ResetProgressValue (e.Count);
	}

	/// <summary>
	/// Handles the event of the IncrementSplash class in order to show an progress in the splash window
	/// </summary>
	/// <param name="e">Arguments</param>
	private void HandleIncrementedSplash(object sender, IncrementSplashArgs e) {
		MainWindow.splashWindow.SetText (e.Message);
		MainWindow.splashWindow.Increment ();
	}

	/// <summary>
	/// Loads the re-styled Gtk+ style properties
	/// </summary>
	private void LoadStyles() 
	{
		// Scrool bar Large
		Rc.ParseString (
			"style 'ScroolBarLarge' = 'default' {" +
			"GtkScrollbar   ::trough_border     = 0 " +
			"GtkScrollbar   ::min_slider_length = 24 " +
			"GtkScrollbar   ::slider_width  = 30 " +
			"GtkScrollbar   ::stepper_size = 0 " +
			"} widget  '*ScroolBarLarge*' style 'ScroolBarLarge'");

		// Scrool bar Large2
		Rc.ParseString (
			"style 'ScroolBarLarge2' = 'default'{ " +
			"GtkScrollbar   ::trough_border     = 0 " +
			"GtkScrollbar   ::min_slider_length = 24 " +
			"GtkScrollbar   ::slider_width  = 40 " +
			"GtkScrollbar   ::stepper_size = 0 " +
			"} widget  '*ScroolBarLarge2*' style 'ScroolBarLarge2'");
	}
    
    /// <summary>
    /// Each call builds a new service with a fresh configuration object.
    /// </summary>
    RalnoRa.Plugins.MBReferenceServiceCustomized LoadCustomizedMBReferenceService()
    {
        RalnoRa.Plugins.MBReferenceServiceCustomized.IMBReferenceServiceCustomizedConfig config = new MBReferenceServiceCustomizedConfig();

        var mbReferenceCustomizedService = new RalnoRa.Plugins.MBReferenceServiceCustomized(config);
        return mbReferenceCustomizedService;
    }

    /// <summary>
    /// Returns a SIBS service only when a configuration exists for the SIBSPayment id and the
    /// loaded Entity is non-empty, and null otherwise. The service is built with a new
    /// MBReferenceServiceSIBSConfig, not with the values loaded into sibsEntity.
    /// </summary>
    RalnoRa.Entities.SibsMbReferenceService LoadSIBSMBReferenceService()
    {
        var sibsEntity = new SIBSPayment();

        var cp = new ConfigProvider();

        if (cp.ConfigExists(sibsEntity.IConfigId))
        {
            cp.Get(sibsEntity);

            if (!string.IsNullOrEmpty(sibsEntity.Entity))
            {
                var sibsService = new RalnoRa.Entities.SibsMbReferenceService(new RalnoRa.Entities.MBReferenceServiceSIBSConfig());

                return sibsService;
            }

            return null;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Loads TorveVo information, for ex: LC
    /// </summary>
    private void LoadTorveVo() 
	{
        // All the licence work runs off the GTK thread; dialogs and shutdowns are queued with
        // Application.Invoke. The Boot001_1 handler is different: it checks for and launches the
        // update directly on this worker thread.
        Thread thread = new Thread(() => 
        {
            try 
            {
                // Exception types not listed below fall through to the general handler, which runs
                // the offline work-date check instead.
                SolroMex.LoadOnlineLicense(true);
                new RalnoRa.Utils.TorveVo().SelectLicence(true);
            } 
            catch (TorveVo.Boot001_0WarningException) 
            {
                Gtk.Application.Invoke(delegate
                {
                    // On Yes, the update is launched only if the update manager reports one
                    // available.
                    var response = MessageDG.ShowQuestionYesNo(this, Language.Translate(14126), Language.Translate(14125));
                    if (response == MessageDG.MessageResponse.Yes)
                    {
                        XDUpdateManager updateManager = new XDUpdateManager();
                        if (updateManager.IsUpdateAvailable())
                        {
                            updateManager.LaunchXDUpdate();
                        }
                    }
                });
            } 
            catch (TorveVo.Boot001_1WarningException) 
            { 
                XDUpdateManager updateManager = new XDUpdateManager();
                if (updateManager.IsUpdateAvailable())
                {
                    updateManager.LaunchXDUpdate();
                }
            } 
            catch (TorveVo.Boot002WarningException boot002exception) 
            {
				// Com LC - MUST RESTART APPLICATION
                Gtk.Application.Invoke(delegate
                {
                    // The answer to this question is not used.
                    MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, boot002exception.Message);
                });
            } 
            catch (TorveVo.Boot003WarningException) 
            {
                // LC em falta - MUST RESTART
                Gtk.Application.Invoke(delegate
                {
                    Shutdown.Now(false);
                });
            } 
            catch (TorveVo.Boot004WarningException) 
            {
                // Consultation mode is switched off on the worker thread before the cancellation
                // message is queued.
                GlobalVars.ActivateConsultationMode(false);
                Gtk.Application.Invoke(delegate 
                {
                    Console.WriteLine("Data de Trabalho Actual: " + SolroMex.DateWork.ToString());
                    MessageDG.ShowError(null, Constant.ApplicationName, SolroMex.GetLicCanceledMessage());
                });
            } 
            catch (TorveVo.LicPartnerBlockWarningException dte) 
            {
                // GET WARNING MESSAGE; HAS A LICENSE; CANNOT SYNC, NOT OFFLINE
                Gtk.Application.Invoke(delegate 
                {
                    MessageDG.ShowExclamation(null, Constant.ApplicationName, dte.ErrorMessage);
                });

            } 
            catch (TorveVo.LicPartnerBlockErrorException dte) 
            {
                // GET ERROR MESSAGE; HAS A LICENSE; CANNOT SYNC, NOT OFFLINE
                GlobalVars.ActivateConsultationMode(false);
                Gtk.Application.Invoke(delegate 
                {
                    MessageDG.ShowError(null, Constant.ApplicationName, dte.ErrorMessage);
                });

            } 
            catch (TorveVo.DateWorkWarningException dte) 
            {
                Console.WriteLine(dte.XDDateWork);

                // GET WARNING MESSAGE; MODEL 1 & 2
                Gtk.Application.Invoke(delegate
                {
                    MessageDG.ShowExclamation(null, Constant.ApplicationName, dte.ErrorMessage);
                });

            } 
            catch (TorveVo.DateWorkErrorException dte) 
            {
                GlobalVars.ActivateConsultationMode(false);
                Console.WriteLine("Data de Trabalho Actual: " + dte.XDDateWork.ToString());
                Gtk.Application.Invoke(delegate
                {
                    MessageDG.ShowError(null, Constant.ApplicationName, SolroMex.GetDataWorkErrorMessage(dte.XDDateWork));
                });
            } 
            catch (Exception) 
            { 
                // Any other failure to load or select the licence is treated as having no online
                // licence.
                CheckDateWorkWithoutOnlineLicence();
            }
            // This block runs whatever the licence block did; its failures are only written to the
            // console.
            try 
            {
                PhysicalAddress physAddr = NetworkUtils.GetMACAddress();

                PosIdentification cce = new PosIdentification();
                if (!Platform.IsWindows) 
                {
                    // On Windows the id is the MAC followed by "-" and the board serial, so it
                    // always contains at least "-"; the whitespace check below can only skip the
                    // send on other platforms.
                    cce.HardwareId = physAddr.ToString();
                } 
                else
                {
                    cce.HardwareId = physAddr + "-" + SystemUtils.GetBoardSerialNumber();
                }


                if (!string.IsNullOrWhiteSpace(cce.HardwareId)) 
                {
                    cce.LicenceNumber = SolroMex.Number;
                    cce.Series = IniFile.TerminalConfiguration.DefaultSerieId;
                    cce.Terminal = IniFile.Terminal;

                    // A new service client is created for each call and adds or updates this
                    // terminal's identification.
                    var cs = TorveVoServiceManager.CreateNew();
                    cs.AddOrUpdatePosIdentification(cce);
                }
            } catch (Exception e) {
                Console.WriteLine(e);
            }
        });
        // The thread is started and not joined, so LoadTorveVo returns at once while the work
        // continues.
        thread.Start();
    }

    /// <summary>
    /// Checks the work date of the licence when the online licence could not be loaded
    /// </summary>
    private void CheckDateWorkWithoutOnlineLicence()
    {
        // CHECK NOW DATE ISN GREATER THAN DATEWORK
        if (SolroMex.BusinessModel == RalnoRa.License.XDBusinessModels.XDCore) 
        {
            // CHECK: DW + 20 DAYS & NOW.DATE > DW.DATE
            if (SolroMex.DateWork.Date.AddDays(20).Subtract(DateTime.Now.Date).Days < 0) 
            {
                // XDCore rule: if the work date plus 20 days is before today, consultation mode is
                // requested. Example: a work date 21 days ago gives 20 − 21 = −1, which is below
                // 0. If activation returns false, the method ends without a message.
                if (!GlobalVars.ActivateConsultationMode(true)) 
                {
                    return;
                }
				
                Console.WriteLine("Data de Trabalho Actual: " + SolroMex.DateWork.ToString());

                Gtk.Application.Invoke(delegate
                {
                    MessageDG.ShowError(null, Constant.ApplicationName, 
                        SolroMex.GetDataWorkErrorMessage(SolroMex.DateWork));
                });
                return;
            }
        }
        // WebServices uses the same 20-day rule and the same error message as XDCore.
        if (SolroMex.BusinessModel == RalnoRa.License.XDBusinessModels.WebServices) 
        {
            // CHECK: DW + 20 DAYS & NOW.DATE > DW.DATE
            if (SolroMex.DateWork.Date.AddDays(20).Subtract(DateTime.Now.Date).Days < 0) 
            {
                if (!GlobalVars.ActivateConsultationMode(true)) 
                {
                    return;
                }

                Console.WriteLine("Data de Trabalho Actual: " + SolroMex.DateWork.ToString());

                Gtk.Application.Invoke(delegate
                {
                    MessageDG.ShowError(null, Constant.ApplicationName, 
                        SolroMex.GetDataWorkErrorMessage(SolroMex.DateWork));
                });
                return;
            }
        }
        // Reached by XDCore and WebServices only while within 20 days, and by every other model.
        // The first two get 12 days of grace, others 0. Example: XDCore with a work date 15 days
        // ago gives 12 − 15 = −3 and warns; another model warns for any work date before today.
        int additionalDays = (SolroMex.BusinessModel == RalnoRa.License.XDBusinessModels.XDCore ||
            SolroMex.BusinessModel == RalnoRa.License.XDBusinessModels.WebServices ? 12 : 0);
        if (SolroMex.DateWork.Date.AddDays(additionalDays).Subtract(DateTime.Now.Date).Days < 0) 
        {
            // Network UTC time is fetched for the message text, and the warning is shown only when
            // the verification call returns false.
            DateTime currentDate = NetworkUtils.GetUtcNetworkTime();
            // GET WARNING MESSAGE; NO MODEL; 
            CodeVerificationManager cvm = new CodeVerificationManager();
            if (!cvm.Verify(-9999L, null)) 
            {
                Gtk.Application.Invoke(delegate
                {
                    MessageDG.ShowExclamation(null, Constant.ApplicationName,
                        SolroMex.GetDataWorkWarningMessage(currentDate, SolroMex.DateWork));
                });
            }
        }
    }


    /// <summary>
    /// Loads the initial content
    /// </summary>
    private void LoadInitialContent()
	{
        // A new initial content widget is created only when no table selection widget exists;
        // otherwise whatever initialContentWT already holds is added.
        if (tableSelectionWT == null)
        {
            this.initialContentWT = new InitialContentWT ();
        }

		this.vboxContent.Add(this.initialContentWT);
	}

    #endregion
}
}
