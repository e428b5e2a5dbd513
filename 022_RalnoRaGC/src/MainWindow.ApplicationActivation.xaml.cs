/*
 * Hosts the main window's startup and activation work: file dialogs shown for view models, a
 * background licence check, update and backup checks, and one-off startup scripts.
 * MainWindow_Activated runs once, when content is first rendered, and calls ApplicationActivated.
 * ApplicationActivated starts LoadTorveVo on its own thread and a BackgroundWorker for slower
 * checks, then runs update, notification, offline, Dropbox and queued startup steps on the UI
 * thread. Worker threads reach the UI through Dispatcher.Invoke. Several steps set the shared
 * _mustShutdown flag or call Shutdown.Now.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Ribbon;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Constant = RalnoRa.Utils.Constant;
using SystemSettings = RalnoRa.Framework.SystemSettings;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace RalnoRa.GC
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : DXRibbonWindow, IViewManager, ISubscriber
	{
        //Assume we're dealing with file select or file save!
        FileChooserDialogResult MainWindowViewModel_ShowFileChooserDialogWithResultRequest(object sender, FileChooserEventArgs e)
        {
            // Save and Open fill both the returned result and the event args (Handled, Filename,
            // FileNames). Any other Operation returns an empty result and leaves the args
            // untouched.
            FileChooserDialogResult result = new FileChooserDialogResult();

            if (e.Operation == FileChooserEventArgs.FileChooserAction.Save)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.CheckPathExists = true;
                dialog.Filter = e.Filter;
                // FilterIndex is 1-based in WinForms dialogs, so the first entry of e.Filter is
                // preselected.
                dialog.FilterIndex = 1;
                if (!string.IsNullOrEmpty(e.Title))
                {
                    dialog.Title = e.Title;
                }
                // The suggested name is preset, so after a Cancel dialog.FileName still holds it,
                // and result.FileName below returns that preset name rather than an empty string.
                dialog.FileName = e.Filename;

                System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.None;
                // The dialog is shown through the window's Dispatcher, so this handler may be
                // raised from a non-UI thread. Invoke blocks until the dialog closes, so
                // dialogResult is set before the next line reads it.
                Dispatcher.Invoke(() => { dialogResult = dialog.ShowDialog(); });

                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    e.Handled = true;
                    e.Filename = dialog.FileName;
                }

                // A WinForms result with no entry in the mapping leaves result.DialogResult at its
                // default value.
                if (Utils.Utils.DialogResultMapping.ContainsKey(dialogResult))
                {
                    result.DialogResult = Utils.Utils.DialogResultMapping[dialogResult];
                }

                result.FileName = dialog.FileName;
            }
            else if (e.Operation == FileChooserEventArgs.FileChooserAction.Open)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = e.Filter;
                dialog.FilterIndex = 1;
                dialog.Multiselect = e.AllowMultiselect;
                if (!string.IsNullOrEmpty(e.Title))
                {
                    dialog.Title = e.Title;
                }
                
                System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.None;
                Dispatcher.Invoke(() => { dialogResult = dialog.ShowDialog(); });

                if (dialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    e.Handled = true;

                    // When several files may be picked, only FileNames is filled on the args.
                    // result.FileName below still receives dialog.FileName, the first selected
                    // file.
                    if (dialog.Multiselect)
                    {
                        e.FileNames = dialog.FileNames;
                    }
                    else
                    {
                        e.Filename = dialog.FileName;
                    }
                }

                if (Utils.Utils.DialogResultMapping.ContainsKey(dialogResult))
                {
                    result.DialogResult = Utils.Utils.DialogResultMapping[dialogResult];
                }

                result.FileName = dialog.FileName;
            }

            return result;
        }

        #region TorveVo
        private void LoadTorveVo()
		{
			// Runs the online licence load on a background thread so the UI thread can go on with
			// activation. Every catch below that shows a window goes back to the UI thread through
			// Dispatcher.Invoke.
			Thread loadTorveVoThread = new Thread(() =>
			{
				try
				{
					SolroMex.LoadOnlineLicense(true);
					var torveVo = new TorveVo();
					torveVo.SelectLicence(true);
				}
				catch (TorveVo.Boot001_0WarningException)
				{
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						var result = MessageDispatcher.Show(Language.Translate(14125), Language.Translate(14126), MessageButton.YesNo);

						if (result == MessageResult.Yes)
						{
							XDUpdateManager xDUpdateManager = new XDUpdateManager();
							if (xDUpdateManager.IsUpdateAvailable())
							{
								xDUpdateManager.LaunchXDUpdate();
							}
						}
					}));
				}
				catch (TorveVo.Boot001_1WarningException)
				{
                    // Unlike the Boot001_0 case, this one asks no question and runs the update
                    // check and launch straight on the background thread.
                    XDUpdateManager xDUpdateManager = new XDUpdateManager();
                    if (xDUpdateManager.IsUpdateAvailable())
                    {
                        xDUpdateManager.LaunchXDUpdate();
                    }
                }
                catch (TorveVo.Boot002WarningException boot002exception)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageDispatcher.Show(boot002exception.Message, Constant.ApplicationName, MessageButton.YesNo);
                    }));
                }
				catch (TorveVo.Boot003WarningException)
				{
					Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						// Setting _mustShutdown inside the UI-thread callback means that, if
						// ApplicationActivated has not yet reached its final check, it also shuts
						// down there.
						_mustShutdown = true;
						Shutdown.Now();
					}));
				}

				catch (TorveVo.Boot004WarningException)
				{
					Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						GC.Views.ActiveProtectionWarningView messageWindow = new Views.ActiveProtectionWarningView(Constant.ApplicationName, SolroMex.GetLicCanceledMessage(), Constant.RenewalLicence, ViewMessageImage.Information);
                        messageWindow.SetWidthMainGrid(1000);
						messageWindow.ShowDialog();
						GlobalVars.ActivateConsultationMode(false);
					}));
					return;
				}
				catch (TorveVo.DateWorkWarningException e)
				{
					Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						GC.Views.ActiveProtectionWarningView messageWindow = new Views.ActiveProtectionWarningView(Constant.ApplicationName, e.ErrorMessage, Constant.RenewalLicenceLastDay, ViewMessageImage.Warning);
                        messageWindow.SetWidthMainGrid(1000);
						messageWindow.ShowDialog();
					}));
				}
				catch (TorveVo.DateWorkErrorException e)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        GC.Views.ActiveProtectionWarningView messageWindow = new Views.ActiveProtectionWarningView(Constant.ApplicationName, SolroMex.GetDataWorkErrorMessage(e.XDDateWork), Constant.RenewalLicence, ViewMessageImage.Error);
                        messageWindow.SetWidthMainGrid(1000);
						messageWindow.ShowDialog();
						GlobalVars.ActivateConsultationMode(false);
					}));
					return;
				}
                catch (TorveVo.LicPartnerBlockWarningException e)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        GC.Views.ActiveProtectionWarningView messageWindow = new Views.ActiveProtectionWarningView(Constant.ApplicationName, e.ErrorMessage, Constant.RenewalLicenceLastDay, ViewMessageImage.Warning);
                        messageWindow.SetWidthMainGrid(1000);
                        messageWindow.ShowDialog();
                    }));
                }
                catch (TorveVo.LicPartnerBlockErrorException e)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        GC.Views.ActiveProtectionWarningView messageWindow = new Views.ActiveProtectionWarningView(Constant.ApplicationName, e.ErrorMessage, Constant.RenewalLicence, ViewMessageImage.Error);
                        messageWindow.SetWidthMainGrid(1000);
                        messageWindow.ShowDialog();
                        GlobalVars.ActivateConsultationMode(false);
                    }));
                }
                catch (Exception)
				{
					try
					{
						//Verify dateWork
						TorveVo.VerifyDateWork(SolroMex.DateWork);
					}
					catch (TorveVo.DateWorkWarningException e)
					{
						Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
						{
							GC.Views.ActiveProtectionWarningView messageWindow = new Views.ActiveProtectionWarningView(Constant.ApplicationName, e.ErrorMessage, Constant.RenewalLicence, ViewMessageImage.Information);
							messageWindow.SetWidthMainGrid(1000);
							messageWindow.ShowDialog();
						}));
					}
					catch (TorveVo.DateWorkErrorException e)
					{
						Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
						{
							GC.Views.ActiveProtectionWarningView messageWindow = new Views.ActiveProtectionWarningView(Constant.ApplicationName, SolroMex.GetDataWorkErrorMessage(e.XDDateWork), Constant.RenewalLicence, ViewMessageImage.Information);
							messageWindow.SetWidthMainGrid(1000);
							messageWindow.ShowDialog();
							GlobalVars.ActivateConsultationMode(false);
						}));
						return;
					}
				}
				
				try
                {
                    // Registers this terminal's hardware ID, built from the MAC address, with the
                    // licence number, default series and terminal number. It is skipped for demo
                    // licences and when a debugger is attached, and any failure is ignored so the
                    // thread still reaches the activity log.
                    if (!SolroMex.IsDemo && !Debugger.IsAttached)
                    {
                        PhysicalAddress macAddress = NetworkUtils.GetMACAddress();
                        if (!string.IsNullOrWhiteSpace(macAddress.ToString()))
                        {
                            PosIdentification posIdentification = new PosIdentification();
                            posIdentification.HardwareId = macAddress.ToString();
                            posIdentification.LicenceNumber = SolroMex.Number;
                            posIdentification.Series = IniFile.TerminalConfiguration.DefaultSerieId;
                            posIdentification.Terminal = IniFile.Terminal;
                            TorveVoServiceManager.CreateNew().AddOrUpdatePosIdentification(posIdentification);
                        }
                    }
                }
                catch (Exception) { }

                try
                {
                    SendCustomerActivityLog();
                }
                catch (Exception) { }
			});

			loadTorveVoThread.Start();
		}
        /// <summary>
        /// Called from the LoadTorveVo thread. It fills a CustomerActivityLog with the licence
        /// number and the last document and service order numbers and dates, then sends it through
        /// the TorveVo service. It does nothing for demo licences or under a debugger.
        /// </summary>
        void SendCustomerActivityLog()
        {
            //Do not save activity if it's a running demo script an empty license
            if (!SolroMex.IsDemo && !Debugger.IsAttached)
            {
                CustomerActivityLog customerActivity = new CustomerActivityLog();

                DocumentCounterProvider documentCounterProvider = new DocumentCounterProvider();

                ServiceOrderProvider serviceOrderProvider = new ServiceOrderProvider();

                //Get license number
                customerActivity.LicenseNumber = RalnoRa.Utils.SolroMex.Number;

                //Get last date where any document was created
                documentCounterProvider.FillLastDocNumberAndDate(customerActivity);

                //Get last date where any servie order was created
                serviceOrderProvider.FillLastServiceOrderNumberAndDate(customerActivity);

                TorveVoServiceManager.CreateNew().UpdateCustomerActivityLog(customerActivity);
            }
        }

		private void ExecuteWaitingAction(object sender, ExecuteWithWaitingDialogEventArgs e)
		{
			// The third argument is passed as null.
			Utils.WaitingDialog.WaitingDialog.ShowWaitingDialog(e.ActionTitle, e.Action, null);
		}

		private void RequestAutoUpdate(object sender, RequestEventArgsViewModel e)
		{
			var view = new GC.Views.AutoUpdateWindow(RalnoRa.ViewModel.AutoUpdateViewModel.UpdateMode.NormalStart);
			view.ShowDialog();
		}

		private void RequestAutoPen(object sender, EventArgs e)
		{
			// The WPF dialog returns a bool?, so GetValueOrDefault treats a null result like a
			// cancel.
			var openFileDialog = new Microsoft.Win32.OpenFileDialog
			{
				DefaultExt = ".zip",
				Filter = "AutoPen Files (*.zip)|*.zip"
			};

			var result = openFileDialog.ShowDialog();

			if (result.GetValueOrDefault())
			{
				var file = openFileDialog.FileName;

				try
				{
					// The package is opened only when its version is strictly greater than the
					// installed update file version. For example, a zip at 12 over an installed 11
					// opens AutoUpdateWindow, while an equal or lower version shows a warning
					// instead. Read errors are logged and nothing is shown.
					UpdateUtils updUtils = new UpdateUtils(UpdateUtils.StartupType.SpawnPrm);

					var autoPenVersion = updUtils.GetFileVersionFromZip(file);
					var currentVersion = updUtils.GetCurrentUpdateFileVersion();

					if (autoPenVersion > currentVersion)
					{
						var view = new GC.Views.AutoUpdateWindow(RalnoRa.ViewModel.AutoUpdateViewModel.UpdateMode.LocalFileStart, file);
						view.ShowDialog();
					}
					else
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41030), Language.Translate(37089));
					}
				}
				catch (Exception ex)
				{
					Log.Write(ex);
				}
			}
		}

		private void RequestPluginManager(object sender, EventArgs e)
		{
			var view = new GC.Views.PluginManagerView();
			view.ShowDialog();

		}

		private void RequestFastDemo(object sender, EventArgs e)
		{
			var view = new GC.Views.FastDemoView();
			view.ShowDialog();
		}

		private void RequestRectifyLicense(object sender, RequestEventArgsViewModel e)
		{
			// While the program runs offline, the counters view is not opened; a warning is shown
			// and the method returns.
			if (GlobalVars.IsOffline)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Constant.ApplicationName, Language.Translate(38595));
				return;
			}
			var view = new GC.Views.FixCountersView();
			view.ShowDialog();
		}

		private void RequestLicenseExtension(object sender, EventArgs e)
		{
			var view = new GC.Views.LicenseExtensionView();
			view.ShowDialog();
		}

		private void RequestSupport(object sender, RequestEventArgsViewModel e)
		{
			// Action is matched by exact string. Any value other than "Support" or
			// "AdvancedSupport" does nothing. SupportView opens only when the password validation
			// returns true.
			if (e.Action == "Support")
			{
				string password = Language.Translate(32848);
				if (MessageDispatcher.ValidateFunctionPassword(Language.Translate(32849), password, "SUPPORT_PASSWORD"))
				{
					SupportView supportView = new SupportView();
					supportView.ShowDialog();
				}
			}
            else if (e.Action == "AdvancedSupport")
            {
                GC.Views.XDFixView xdFixView = new GC.Views.XDFixView();
                xdFixView.ShowDialog();
            }
		}

        /// <summary>
        /// Sets e.InEdition to true when any loaded view whose model type equals e.EntityType
        /// reports that key as being edited. It stops at the first match. If nothing matches,
        /// e.InEdition keeps whatever value the caller gave it.
        /// </summary>
        private void CheckEntityEdition(object sender, CheckEntityEditionArgs e)
		{
			foreach (var view in _loadedViews.Values)
			{
				if (view.ViewModel.ModelType != null && view.ViewModel.ModelType.Equals(e.EntityType) && view.ViewModel.EntityIsBeingEdited(e.EntityKeyId))
				{
					e.InEdition = true;
					return;
				}
			}
		}

		/// <summary>
		/// ORs ItemInUse over every loaded sales document view without stopping early. A view that
		/// throws is skipped, so it counts as not using the item. No loaded views gives false.
		/// </summary>
		public bool ItemIsBeingUsedInDocuments(string keyId)
		{
			bool inUse = false;
			foreach (var view in _loadedViews.Values)
			{
				try
				{
					if (view.ViewModel.ModelType != null && view.ViewModel is SalesDocumentViewModel)
					{
						SalesDocumentViewModel salesDocumentViewModel = view.ViewModel as SalesDocumentViewModel;
						inUse |= salesDocumentViewModel.ItemInUse(keyId);
					}
				}
				catch (Exception)
				{

				}
			}
			return inUse;
		}
		/// <summary>
		/// Guarded by _alreadyActivated, which is set only at the end of the non-shutdown branch. A
		/// call that took the shutdown path can therefore run the body again.
		/// </summary>
		public void ApplicationActivated()
		{
			if (_alreadyActivated)
				return;

			// stop the splash animation.
			App.StartUp.Dispose();

			// A terminal number below 1 is treated as invalid configuration: a warning is shown
			// and shutdown is requested.
			if (IniFile.Terminal < 1)
			{
				MessageDispatcher.Show(Language.Translate(45706), Constant.ApplicationName, MessageButton.OK, MessageImage.Warning);
				Shutdown.Now();
			}


			if (_mustShutdown)
			{
				MessageDispatcher.Show(_shutDownReason);
				Shutdown.Now();
			}
			else
			{
				// Set before any background work starts, because the grids may be touched from the
				// worker threads started below.
				DevExpress.Xpf.Core.DXGridDataController.DisableThreadingProblemsDetection = true;

				// LoadTorveVo is started only when the licence allows the option. Otherwise no
				// online licence load, POS registration or activity log happens in this session.
				if (FunctionValidation.LicenseCanUseOption())
					LoadTorveVo();

				// This check runs on the UI thread while LoadTorveVo is still working, so it does not
				// wait for the online result.
				if (!CheckStartupLicenseUsage())
					Shutdown.Now();


				// Uses the argument true.
				MainWindowViewModel.CheckBusinnesAreaLicense(true);

				CheckXDAutoData();

				// Need to install at runonce folder .gcs files
				string runOnceFolder = ".." + Path.DirectorySeparatorChar + ".." + Path.DirectorySeparatorChar + "scripts" + Path.DirectorySeparatorChar + "runonce" + Path.DirectorySeparatorChar;
				if (!Directory.Exists(runOnceFolder))
					Directory.CreateDirectory(runOnceFolder);
				foreach (var tmpFile in Directory.GetFiles(runOnceFolder))
				{
					if (File.Exists(tmpFile))
					{
						new ScriptHost().Start(tmpFile);
						try
						{
							File.Delete(tmpFile);
						}
						catch (Exception e)
						{
							Log.Write(e);
						}
					}

				}


				// Certification, backup, header and splash checks run off the UI thread. Header
				// rectification is skipped while offline. Failures in the splash and welcome-panel
				// part are swallowed.
				BackgroundWorker _bgw = new BackgroundWorker();
				_bgw.DoWork += delegate (object sender, DoWorkEventArgs args)
				{
					CheckUncertifiedSeries();
					CheckBackup();
					if (!GlobalVars.IsOffline)
						RectifyHeaders();

					try
					{
						var _splashManager = new SplashManager();
						_splashManager.SetCurrentSplash();
						if (_splashManager.SpecialsAvailable())
							_splashManager.DownloadNewSplash();

						// The welcome tab is selected unless both the user preference and the
						// global setting equal "false". Either one holding any other value,
						// including null, selects tab 0.
						if (SystemSettings.CurrentUser.Preferences.WelcomePanel != "false" || GlobalVars.GlobalXConfigBE.OtherConfigurations.WelcomePanel != "false")
						{
							this.Dispatcher.Invoke(() =>
							{
								((LayoutGroup)ViewContainer).SelectedTabIndex = 0;
							});
						}
					}
					catch { }

				};

	            _bgw.RunWorkerAsync();

	            // Both checks are gated by the same CheckForUpdatesOnStartup setting.
	            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.CheckForUpdatesOnStartup)
	                this.ViewModel.AreUpdatesAvailable();

	            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.CheckForUpdatesOnStartup)
	                this.ViewModel.AreAPIUpdatesAvailable();

	            // The LAN update check runs only when the config's schema version (Version without
	            // its update script part) is above 2.437, that is the database belongs to a newer
	            // program, and no debugger is attached. A share version is used only when it is
	            // positive and newer than the installed one. If no share version and no AutoPen are
	            // found, the update selector is shown and the program always shuts down.
	            if (!Debugger.IsAttached && Math.Truncate(GlobalVars.GlobalXConfigBE.Version * 1000m) / 1000m > 2.437m)
	            {
	                UpdateUtils updUtils = new UpdateUtils(UpdateUtils.StartupType.SpawnPrm);

	                var nrversion = updUtils.LanUpdateAvailable();
	                var currentVersion = updUtils.GetCurrentUpdateFileVersion();


	                if (nrversion > 0 && nrversion > currentVersion)
	                {
	                    MessageDispatcher.Show(Language.Translate(15045), "Update");

	                    updUtils.GetFileFromShare(nrversion.ToString());
	                    // The share version names the package. For example, nrversion 12 is
	                    // fetched and opened as "D12.zip".
	                    var view = new GC.Views.AutoUpdateWindow(RalnoRa.ViewModel.AutoUpdateViewModel.UpdateMode.LocalFileStart, "D" + nrversion + ".zip");
	                    view.ShowDialog();
	                }
	                else if (updUtils.AutoPenAvailable())
	                {
	                    MessageDispatcher.Show(Language.Translate(15045), "Update");
	                    updUtils.GetFileFromShare("AutoPen");

	                    // AutoPen.zip is first copied from the share, and its version must still
	                    // be above the installed one before the update window opens.
	                    if (updUtils.GetFileVersionFromZip("AutoPen.zip") > currentVersion)
	                    {
	                        var view = new GC.Views.AutoUpdateWindow(RalnoRa.ViewModel.AutoUpdateViewModel.UpdateMode.LocalFileStart, "AutoPen.zip");
	                        view.ShowDialog();
	                    }
	                    else
	                    {
	                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "AutoPen", Language.Translate(37089));
	                    }
	                }
	                else
	                {
	                    UpdateSelectorView updateSelectorView = new UpdateSelectorView();

	                    updateSelectorView.ShowDialog();
	                    _mustShutdown = true;
	                    Shutdown.Now();
	                }
	            }

				#region Notifications
				NotificationManager.Initialize();

				// The notification button starts at "0" with the empty icon. After that, every
				// change to the client's collection sets the count text and switches the icon
				// between the none and active images, with the none image used when Count is 0 or
				// less.
				this.ShowNotificationButton.Content = "0";
				this.ShowNotificationButton.Glyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/diverse/notification-none.png"));
				_notificationClientViewModel.Notifications.CollectionChanged += (a, b) =>
				{

					this.ShowNotificationButton.Content = _notificationClientViewModel.Notifications.Count.ToString();
					if (_notificationClientViewModel.Notifications.Count <= 0)
					{
						this.ShowNotificationButton.Glyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/diverse/notification-none.png"));
					}
					else
					{
						this.ShowNotificationButton.Glyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/diverse/notification-active.png"));
					}
				};
				// The CollectionChanged handler is attached before the client is registered, so
				// notifications delivered when it registers already update the button.
				NotificationManager.RegisterClient(_notificationClientViewModel);

				#endregion


				// Checked again here because the licence thread or the update selector may have
				// set _mustShutdown since the first check. An empty reason skips the message but
				// still shuts down.
				if (_mustShutdown)
				{
					if (!string.IsNullOrEmpty(_shutDownReason))
						MessageDispatcher.Show(_shutDownReason);
					Shutdown.Now();
				}
	            _alreadyActivated = true;
			}

			// These steps run after both branches, including after a shutdown was requested above.
			VerifyActiveProtection();

			if (IniFile.OfflineSystemActive && !GlobalVars.IsOffline)
			{
				CheckOfflineDocuments();
			}

			VerifyDropboxBackups();

			if (MainWindowViewModel.StartupActions.Count > 0)
			{
				// Count is read on every pass, so actions added to StartupActions while the list
				// is being invoked also run before the list is cleared.
				for (int i = 0; i < MainWindowViewModel.StartupActions.Count; i++)
				{
					MainWindowViewModel.StartupActions[i].Invoke();
				}
				MainWindowViewModel.StartupActions.Clear();
			}
		}

		private void VerifyDropboxBackups()
		{
			// The Dropbox settings are loaded through ConfigProvider. The backup check runs only
			// when an access token is stored, and IsDropboxBackupConfirmed is passed as the
			// callback that asks the user.
			DropboxConfig dropboxConfig = new DropboxConfig();
			ConfigProvider configProvider = new ConfigProvider();
			configProvider.Get(dropboxConfig);

			if (!string.IsNullOrWhiteSpace(dropboxConfig.AccessToken))
			{
				RalnoRa.Business.DropboxBackupManager.CheckAndBackupToDropbox(IsDropboxBackupConfirmed);
			}
		}
		private bool IsDropboxBackupConfirmed()
		{
			// Returns true only when the user answers Yes; No or closing the box gives false.
			return MessageDispatcher.Show(Language.Translate(40296), "Dropbox", MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes;
		}
		private void CheckOfflineDocuments()
		{
			OfflineDatabaseManager offlineDatabaseManager = new OfflineDatabaseManager();
			// The question is asked only when offline documents exist, with Yes as the default
			// answer. The export then runs under a progress dialog owned by App.ContextWindow().
			if (offlineDatabaseManager.OfflineDocumentsAvailable() && MessageDispatcher.Show(Language.Translate(38821), Language.Translate(41027), MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) == MessageResult.Yes)
			{
                Utils.ProgressDialog.ProgressDialog.Execute(App.ContextWindow(), Language.Translate(38820), () => { offlineDatabaseManager.ExportOfflineDocuments(); });
			}
		}


        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // The handler removes itself from ContentRendered first, so the activation sequence
            // below runs only for the first render.
            this.ContentRendered -= MainWindow_Activated;

            ApplicationActivated();
            
            this.BringIntoView();

            this.ViewModel.CheckCovenantAgreementsAtStartUp();

            // The Gantt view is set up only when user tasks are enabled and the container actually
            // holds a UserTasksView.
            if (MainWindowViewModel.ShowUserTasksThings && UserTasksContainer.Content != null && UserTasksContainer.Content is RalnoRa.GC.Views.UserTasksView)
            {
                ((RalnoRa.GC.Views.UserTasksView)UserTasksContainer.Content).AssingGanttView();
            }

            //Load dashboard controls
            SetDashboardPanel(false);

            // Subscribed last, so shutdown requests raised during activation are not routed
            // through OnShutDownRequest.
            RalnoRa.Utils.Shutdown.ShutDownRequest += new Shutdown.EventHandlerShutDown(OnShutDownRequest);
        }

        /// <summary>
        /// When killAllTerminal is set, a KillYourselfMessage carrying the message is broadcast
        /// through DataSync before this terminal restarts or shuts down. The restart flag picks
        /// RestartGC over Shutdown.Now.
        /// </summary>
        private void OnShutDownRequest(string message, bool restart, bool killAllTerminal, bool invokeRequired)
        {
            if (killAllTerminal)
            {
                KillYourselfMessage killMsg = new KillYourselfMessage();
                killMsg.OverrideMessage = message;

                RalnoRa.Utils.DataSync.DefaultClient.SendMessage(killMsg.MakeDeliverable());
            }
            if (restart)
            {
                Shutdown.RestartGC();
            }
            else
            {
                Shutdown.Now();
            }
        }

        /// <summary>
        /// Runs on the activation BackgroundWorker. When the counter check returns a non-empty
        /// list, the view is opened on the UI thread, and Invoke blocks the worker until the view
        /// is closed. A null or empty list shows nothing.
        /// </summary>
        private void RectifyHeaders()
		{
			FixCountersManager fcm = new FixCountersManager();
			var listDocNumber = fcm.CheckDocumentsCounters();

			if (listDocNumber != null && listDocNumber.Count > 0)
			{
				Dispatcher.Invoke(new Action(() =>
				{
					RalnoRa.GC.Views.RectifyHeadersView rectifyHeadersView = new Views.RectifyHeadersView(listDocNumber);
					rectifyHeadersView.ShowDialog();
				}));
			}


		}

		private void InstallGuitaConfigRequest(object sender, EventArgs e)
		{
			// The view is created with a new GuitaSettingViewModel each time the request is
			// raised.
			RalnoRa.GC.Views.GuitaSettingView view = new Views.GuitaSettingView(new RalnoRa.ViewModel.GuitaSettingViewModel());
											  
			view.ShowDialog();
		}

		private void CheckXDAutoData()
		{
			// present auto message if auto language applicable
			if (SolroMex.XDProgramLine == XDProgLine.AP || SolroMex.XDProgramLine == XDProgLine.AG || SolroMex.XDProgramLine == XDProgLine.AV)
			{
				// first check data configuration
				if (GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea != 1)
				{
					// The prompt appears only for the AP, AG and AV program lines, when
					// BusinessArea is not 1 and GetAutoPlugin returns commands. A Yes runs the
					// plugin command with the "silent" parameter.
					var viewCommands = viewModel.GetAutoPlugin();
					if (viewCommands != null)
					{
						if (MessageBox.Show(Language.Translate(41032), Language.Translate(41031), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
						{
							viewCommands.ExecuteCommand.Execute(new CommandParameter("silent"));
						}
					}
				}
			}
		}
		private void CheckUncertifiedSeries()
		{
			DocumentSeriesProvider dsPro = new DocumentSeriesProvider();
			// The uncertified series query runs only when the client country code is 351. The
			// message is shown when at least one such series exists.
			if (SolroMex.ClientCountryCode == 351 && dsPro.GetUncertifiedSeries().Count > 0)
			{
				MessageDispatcher.Show(Language.Translate(32851), Language.Translate(32284));
			}
		}

		/// <summary>
		/// Characters in the reserved list become a percent sign and two uppercase hex digits of
		/// their code; all other characters, spaces and non-ASCII included, are copied as they are.
		/// For example, "a b!" becomes "a b%21". Null or empty input gives an empty string.
		/// </summary>
		private string UrlEncode(string value)
		{
			// Create a new StringBuilder object.
			StringBuilder builder = new StringBuilder();
			// Create a string of reserved characters that must be escaped
			// when used in a URL.
			string reservedChars = "!*'();@&=+$,?%#[]";

			// Check for a null or empty string and return
			// an empty string.
			if (String.IsNullOrEmpty(value))
				return String.Empty;

			// Loop through each character in the value.
			foreach (char symbol in value)
			{
				// Test to see if the current character is reserved.
				if (reservedChars.IndexOf(symbol) == -1)
				{
					// The current character is not reserved, so
					// add it to the StringBuilder.
					builder.Append(symbol);
				}
				else
				{
					// The current character is reserved, so
					// convert it and add it to the StringBuilder.
					builder.Append('%' + String.Format("{0:X2}", (int)symbol));
				}
			}

			// Return the converted string.
			return builder.ToString();
		}

		#endregion
	}
}
