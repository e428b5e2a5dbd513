/*
 * Handles requests raised by the main window's view model and by background services. It opens
 * dialogs and windows, moves UI updates onto the dispatcher, and arranges the welcome and
 * dashboard panels inside ViewContainer. The background-process handlers read counts from
 * BackgroundProcessManager and use them to set a ribbon item's visibility and a label text on the
 * view model. Offline upload and download run on a new thread, while a progress window, fed by a
 * static StatusChanged event, counts six steps. The panel methods share _welcomePage, _webBrowser
 * and _dashboard; the welcome panel is set before the dashboard so the dashboard can be placed
 * after it, and VerifyPanels then picks the background.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace RalnoRa.GC
{
    public partial class MainWindow : DevExpress.Xpf.Ribbon.DXRibbonWindow, Framework.IViewManager, Framework.ISubscriber
    {
        /// <summary>
        /// Rebuilds the ribbon for the group and view id carried by the event. Dispatcher.Invoke
        /// runs the refresh on the UI thread and blocks the raising thread until the refresh has
        /// finished.
        /// </summary>
        private void MainWindowViewModel_RefreshRibbonUserGroupChange(object sender, RalnoRa.GC.Core.ViewModel.RefreshRibbonEventArgs e)
        {
            Dispatcher.Invoke(() => Utils.RibbonBuilder.Refresh(MainMenu, e.Group, e.ViewId));
        }

        private void Processes_CollectionChanged(object sender, EventArgs e)
        {
            // When the caller is already on the UI thread, the visibility is set directly and the
            // synchronous Invoke below is not needed.
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // The item is shown while at least one process is registered; a count of zero
                // hides it.
                showBackgroundProcess.IsVisible = RalnoRa.Utils.BackgroundProcess.BackgroundProcessManager.GetProcessCount() > 0;
                return;
            }

            // From any other thread the same update is marshalled with Invoke, which waits until
            // the UI thread has run it.
            Dispatcher.Invoke(() => showBackgroundProcess.IsVisible = RalnoRa.Utils.BackgroundProcess.BackgroundProcessManager.GetProcessCount() > 0);
        }

        private void OnProgressRequestFinishLabelUpdate(object sender, EventArgs e)
        {
            // Uses the same dispatcher check as Processes_CollectionChanged and leaves the text
            // work to the parameterless overload.
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                OnProgressRequestFinishLabelUpdate();
                return;
            }

            Dispatcher.Invoke(() => OnProgressRequestFinishLabelUpdate());
        }

        private void OnProgressRequestFinishLabelUpdate()
        {
            // Counts only processes in Finish status. With 3 finished the text becomes the
            // translated label followed by " (3)"; with 0 finished it is the bare label.
            var finishedProcesses = RalnoRa.Utils.BackgroundProcess.BackgroundProcessManager.GetProcessCount(RalnoRa.Utils.BackgroundProcess.ProcessStatus.Finish);
            string backgroundProcessText = RalnoRa.Utils.Localization.Language.Translate(38087);

            if (finishedProcesses > 0)
            {
                backgroundProcessText = RalnoRa.Utils.Localization.Language.Translate(38087) + " (" + finishedProcesses.ToString() + ")";
            }


            // Assigns only when the text differs, so the view model property is not set again to
            // an identical value.
            if (viewModel.BackgroundProcessText != backgroundProcessText)
            {
                viewModel.BackgroundProcessText = backgroundProcessText;
            }

        }
        private void viewModel_RebuildCheckingAccountsRequest(object sender, RalnoRa.GC.Core.ViewModel.ExecuteWithWaitingDialogEventArgs e)
        {
            // Hands the event's title and action to the waiting dialog, with null for the third
            // argument.
            Utils.WaitingDialog.WaitingDialog.ShowWaitingDialog(e.ActionTitle, e.Action, null);
        }

        private void viewModel_ClosureSlipRequest(RalnoRa.Utils.TipoFecho closureType)
        {
            // Each request builds a new closure slip window for the given closure type. Show is
            // modeless, so this handler returns at once.
            var closureView = new RalnoRa.GC.Views.ClosureSlipView(new RalnoRa.ViewModel.ClosureSlipViewModel(closureType));
            closureView.Show();
        }

        private void OnMailingViewShow(object sender, RalnoRa.GC.Core.Manager.MailingViewEventArgs e)
        {
            // On confirmation the user's choices are written back into the same event args and
            // Handled is set, so the code that raised the event reads its results from e. On
            // cancel Handled keeps its incoming value; on any exception it is forced to false and
            // the exception is logged.
            try
            {
                List<Framework.Column> selectedColumns = null;
                RalnoRa.Utils.Printing.Layout attachment = null;
                List<RalnoRa.Utils.Printing.Layout> attachmentLayouts = null;

                // The layouts and columns are copied into new ObservableCollections, so the dialog
                // works on its own lists rather than on e.Layouts and e.SelectedColumns.
                var mailingView = new Views.MailingView(e.EntityType, new System.Collections.ObjectModel.ObservableCollection<RalnoRa.Utils.Printing.Layout>(e.Layouts), new System.Collections.ObjectModel.ObservableCollection<Framework.Column>(e.SelectedColumns), e.LayoutType);
                mailingView.ListCount = e.ListCount;
                mailingView.IgnoreRepeated = e.IgnoreRepeated;

                // Only when ShowDialog returns true are its out values copied into the event args.
                if (mailingView.ShowDialog(out selectedColumns, out attachment, out attachmentLayouts, out int delayTime, out DateTime startDate))
                {
                    e.SelectedColumns = selectedColumns;
                    e.SelectedLayout = attachment;
                    e.AttachmentLayouts = attachmentLayouts;
                    e.DelayTime = delayTime;
                    e.StartDate = startDate;
                    // IgnoreRepeated is read back from the view after it closes, rather than
                    // reusing the value assigned before it opened.
                    e.IgnoreRepeated = mailingView.IgnoreRepeated;

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                e.Handled = false;
                RalnoRa.Utils.Log.Write(ex);
            }
        }

        private void OnViewProgressRequest(object sender, RalnoRa.Utils.BackgroundProcess.ViewProgressRequestEventArgs e)
        {
            // The progress view is created once and kept in the field. Later requests reuse it, so
            // e.ProcessToShow is only used the first time.
            if (backgroundProcessView == null)
            {
                backgroundProcessView = new Views.BackgroundProcessView(e.ProcessToShow);
            }

            backgroundProcessView.Show();
        }

        private void OnHideProgressRequest(object sender, EventArgs e)
        {
            // Hides the view rather than closing it, so OnViewProgressRequest can show the same
            // instance again.
            if (backgroundProcessView != null)
            {
                backgroundProcessView.Visibility = Visibility.Hidden;
            }
        }

        #region Private Methods


        /// <summary>
        /// A modal warning is shown only under the perpetual business model and for client country
        /// code 351; any other combination shows nothing.
        /// </summary>
        private void VerifyActiveProtection()
        {
            // Verificação AT
            if (RalnoRa.Utils.SolroMex.BusinessModel == License.XDBusinessModels.Perpetual)
            {

                if (RalnoRa.Utils.SolroMex.ClientCountryCode == 351) // Somente Portugal
                {
                    // Takes the time left as the protection date minus now. TimeSpan.Days
                    // truncates toward zero.
                    TimeSpan diff = RalnoRa.Utils.SolroMex.XDActiveProtectionDate.Subtract(DateTime.Now);

                    Views.ActiveProtectionWarningView windowMessageWarning = null;

                    // With 12 hours left Days is 0, so the critical message is chosen, and the
                    // same holds for any past date (expired 2 days ago gives -2). With 30 days and
                    // 5 hours left Days is 30, so the warning is chosen; with 31 days left no
                    // dialog appears.
                    if (diff.Days <= 0)
                    {
                        windowMessageWarning = new Views.ActiveProtectionWarningView(RalnoRa.Utils.Localization.Language.Translate(44766), RalnoRa.Utils.Localization.Language.Translate(44779), RalnoRa.Utils.Localization.Language.Translate(44781), Framework.ViewMessageImage.Critical);
                    }
                    else if (diff.Days <= 30)
                    {
                        windowMessageWarning = new Views.ActiveProtectionWarningView(RalnoRa.Utils.Localization.Language.Translate(44767), RalnoRa.Utils.Localization.Language.Translate(44780), RalnoRa.Utils.Localization.Language.Translate(44782), Framework.ViewMessageImage.Warning);
                    }

                    if (windowMessageWarning != null)
                    {
                        windowMessageWarning.ShowDialog();
                    }
                }
            }
        }
        private void MainWindowViewModel_ShowGenericCrudViewModel(object sender, GC.Core.Model.GenericCrudEventArgs e)
        {
            // Shows the generic CRUD view modally for the view model carried by the event.
            Views.GenericCrudView view = new Views.GenericCrudView(e.ViewModel);
            view.ShowDialog();
        }

        private void viewModel_ShowImportSaftDataRequest(object sender, EventArgs e)
        {
            // Only constructs the wizard manager; no reference to it is kept here.
            new Views.Wizard.ImportSaftDataWizardManager();
        }

        private void viewModel_ShowMatchingAccountsRequest(object sender, EventArgs e)
        {
            // Same pattern as the import request: the wizard manager is constructed and not
            // stored.
            new Views.Wizard.ClientSupplierMatchingAccountsWizardManager();
        }

        protected void viewModel_OfflineUploadRequest(object sender, System.EventArgs args)
        {
            // Declared outside the try so the catch block can close the progress window if setup
            // fails after the window was shown.
            Views.GenericProgressBarView syncProgressBar = null;

            try
            {
                //Intercetar Possiveis exeções/erros aqui pq se não rebenta com tudo aqui

                if (!RalnoRa.Utils.IniFile.IsOffline && RalnoRa.Utils.IniFile.OfflineSystemActive)
                {
                    string status = RalnoRa.Utils.Localization.Language.Translate(38436);
                    // The progress window is owned by the application's main window.
                    syncProgressBar = new Views.GenericProgressBarView(System.Windows.Application.Current.MainWindow, RalnoRa.Utils.Localization.Language.Translate(41027));

                    //Restantes são controladas dentro no método
                    syncProgressBar.Show();
                    // step counts status events for the progress bar: the first event shows 1 of
                    // 6, the second 2 of 6, and so on.
                    int step = 1;

                    // The lambda captures the local syncProgressBar variable itself, so when the
                    // worker thread sets it to null the handler sees that and returns. This keeps
                    // status events that arrive after the window closes away from it.
                    Business.OfflineDatabaseManager.StatusChanged += (o, e) =>
                    {
                        if (syncProgressBar == null)
                        {
                            return;
                        }
                        // Maps the reported status to its text before the bar is moved on to the
                        // next step.
                        status = RalnoRa.Business.OfflineDatabaseManager.GetStatusMessage(e.Status);
                        syncProgressBar.SetCurrentProgressValue(step++, 6, status);
                    };

                    // The upload runs on a separate thread so the UI thread stays free to draw
                    // progress. Exceptions thrown inside this thread are not caught by the
                    // surrounding try, which covers only setup and Start.
                    Thread offlineThread = new Thread(new ThreadStart(() =>
                    {
                        Business.OfflineDatabaseManager uploadManager = new Business.OfflineDatabaseManager();

                        uploadManager.ExportOfflineDocuments();

                        // The window is closed first and the captured variable is then cleared, so
                        // later status events are ignored.
                        syncProgressBar.CloseProgressBarView();
                        syncProgressBar = null;

                        // The completion message is raised from the worker thread once the export
                        // returns.
                        RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(38619), RalnoRa.Utils.Localization.Language.Translate(38620));
                    }));

                    offlineThread.Start();
                }
                else
                {
                    RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32284), RalnoRa.Utils.Localization.Language.Translate(38605));
                }
            }
            catch (Exception ex)
            {
                if (syncProgressBar != null)
                {
                    syncProgressBar.CloseProgressBarView();
                }
                RalnoRa.Utils.Log.Write(ex);
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32284), RalnoRa.Utils.Localization.Language.Translate(37738) + ":\n" + ex.Message);

            }
        }

        /// <summary>
        /// Mirrors the upload handler with the same preconditions, progress window and six-step
        /// status counting. The worker initialises the offline database, starts the manager, and
        /// then reports according to the final status.
        /// </summary>
        protected void viewModel_OfflineDownloadRequest(object sender, System.EventArgs args)
        {
            Views.GenericProgressBarView syncProgressBar = null;

            try
            {
                if (!RalnoRa.Utils.IniFile.IsOffline && RalnoRa.Utils.IniFile.OfflineSystemActive)
                {
                    string status = RalnoRa.Utils.Localization.Language.Translate(38436);
                    syncProgressBar = new Views.GenericProgressBarView(System.Windows.Application.Current.MainWindow, RalnoRa.Utils.Localization.Language.Translate(41027));

                    //Restantes são controladas dentro no método
                    syncProgressBar.Show();
                    // As in the upload, each status event moves the bar on by one step out of 6.
                    int step = 1;

                    // The captured variable is cleared by the worker thread when it finishes, and
                    // this null check makes any later status event a no-op.
                    Business.OfflineDatabaseManager.StatusChanged += (o, e) =>
                    {
                        if (syncProgressBar == null)
                        {
                            return;
                        }
                        status = RalnoRa.Business.OfflineDatabaseManager.GetStatusMessage(e.Status);
                        syncProgressBar.SetCurrentProgressValue(step++, 6, status);
                    };

                    // Download work runs off the UI thread; only setup and Start are inside the
                    // try and catch.
                    Thread offlineThread = new Thread(new ThreadStart(() =>
                    {
                        Business.OfflineDatabaseManager manager = new Business.OfflineDatabaseManager();

                        // Initialisation runs before Start on the same manager instance, and the
                        // Status checked below is read from that instance.
                        manager.InitializeOfflineDatabase();
                        manager.Start();

                        syncProgressBar.CloseProgressBarView();
                        syncProgressBar = null;

                        // A Successful status gives the success message. Any other status shows a
                        // critical message built from that status's own text.
                        if (manager.Status == RalnoRa.Business.OfflineDatabaseManager.ProgressStatus.Successful)
                        {
                            RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Utils.Localization.Language.Translate(38619), RalnoRa.Utils.Localization.Language.Translate(38621));

                        }
                        else
                        {
                            RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Critical, RalnoRa.Utils.Localization.Language.Translate(38619), Business.OfflineDatabaseManager.GetStatusMessage(manager.Status));
                        }
                    }));

                    offlineThread.Start();
                }
                else
                {
                    RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32284), RalnoRa.Utils.Localization.Language.Translate(38605));
                }
            }
            catch (Exception ex)
            {
                // Closes the progress window if setup failed after it was shown, then logs the
                // error and reports it with the exception text appended.
                if (syncProgressBar != null)
                {
                    syncProgressBar.CloseProgressBarView();
                }
                RalnoRa.Utils.Log.Write(ex);
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32284), RalnoRa.Utils.Localization.Language.Translate(37738) + ":\n" + ex.Message);

            }
        }

        private void RequestOpenAccessories(object sender, EventArgs e)
        {
            // Opens the accessories view modally.
            Views.AccessoriesView accessoriesView = new Views.AccessoriesView();
            accessoriesView.ShowDialog();
        }

        /// <summary>
        /// Configuração para o equipamento CashDro
        /// </summary>
        private void RequestCashDro(object sender, EventArgs e)
        {
            // The configuration view opens modally, so the handler returns only after it is
            // closed.
            Views.CashDroConfigView cashDroConfigView = new Views.CashDroConfigView();
            cashDroConfigView.ShowDialog();
        }

        /// <summary>
        /// Configuração para o equipamento Cashlogy
        /// </summary>
        private void RequestCashlogy(object sender, EventArgs e)
        {
            // Opens this device's configuration view modally, like the one above.
            Views.CashlogyConfigView cashlogyConfigView = new Views.CashlogyConfigView();
            cashlogyConfigView.ShowDialog();
        }

        /// <summary>
        /// Configuração para a Loja Online
        /// </summary>
        private void RequestOnlineShopView(object sender, EventArgs e)
        {
            // Opens the online shop configuration view modally.
            var onlineShopView = new Views.OnlineShopView();
            onlineShopView.ShowDialog();
        }
        #endregion

        private void viewModel_ShowExportTestViewEvent(object sender, GC.Core.ViewModel.CustomDataImportExportEventArgs e)
        {
            // The Import flag picks the dialog. An import opens ImportDialog with the file or
            // folder path from the event; otherwise the export chooser opens with no arguments.
            // Both are modal.
            if (e.Import)
            {
                Views.ImportDialog exportView = new Views.ImportDialog(e.FileOrFolder);
                exportView.ShowDialog();
            }
            else
            {
                Views.ExportChooserView exportView = new Views.ExportChooserView();
                exportView.ShowDialog();
            }
        }

        #region Panels
        /// <summary>
        /// Fechar todos os paineis do separador edição (View Container) à exceção da Welcome Page
        /// </summary>
        private void MainWindowViewModel_CloseViewsRequest(object sender, EventArgs e)
        {
            CloseViews();
        }

        private void SetViewContainerPanelsRequest(object sender, EventArgs e)
        {
            // The order matters. The welcome panel is set first because dashboard placement checks
            // whether index 0 holds the "WelcomePage" panel. VerifyPanels runs last because it
            // reads both fields.
            SetWelcomePanel();

            SetDashboardPanel();

            VerifyPanels();
        }

        /// <summary>
        /// With changeUser, the existing welcome panel and browser are dropped so the new user's
        /// preference builds a fresh panel.
        /// </summary>
        private void SetWelcomePanel(bool changeUser = false)
        {
            if (changeUser && _welcomePage != null)
            {
                ViewContainer.Remove(_welcomePage);
                _webBrowser = null;
                _welcomePage = null;
            }

            // Preferences are compared as strings. The panel is removed when the user value is
            // "false", or when it is "true" and the global value is "false". Any other user value,
            // such as a URL or file path, goes to the else branch.
            if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.WelcomePanel == "false" ||
            (Framework.SystemSettings.CurrentUser.Preferences.WelcomePanel == "true" && RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.WelcomePanel == "false"))
            {
                if (_welcomePage != null)
                {
                    ViewContainer.Remove(_welcomePage);
                    _webBrowser = null;
                    _welcomePage = null;
                }
            }
            else
            {
                // tag stays empty for a newly created panel, so every source comparison below
                // differs and a browser is always created.
                string tag = string.Empty;

                if (_welcomePage == null)
                {
                    _welcomePage = new Views.CustomControls.CustomDocumentPanel("WelcomePage", 0);
                    // Inserted at index 0 so the welcome panel comes before every other document.
                    ViewContainer.Insert(0, _welcomePage);
                }
                else
                {
                    // For an existing panel, the loaded browser's Tag is compared below with the
                    // wanted source, and an equal value keeps the current browser instead of
                    // building a new one.
                    tag = (_welcomePage.Content as Microsoft.Web.WebView2.Wpf.WebView2).Tag.ToString();
                }



                // A user value of "true" defers to the global setting. An empty or "true" global
                // value selects WelcomeWebBrowser.GC; any other global value is treated as a URL
                // or file path.
                if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.WelcomePanel == "true")
                {
                    if (string.IsNullOrEmpty(RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.WelcomePanel) || RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.WelcomePanel == "true")
                    {
                        if (tag != "GC")
                        {
                            _welcomePage.Content = _webBrowser = Views.CustomControls.WelcomeWebBrowser.GC(viewModel.Menu);
                        }
                    }
                    else if (tag != RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.WelcomePanel)
                    {
                        if (!RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.WelcomePanel.StartsWith("http") && !System.IO.File.Exists(RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.WelcomePanel))
                        {
                            Framework.MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(37301), RalnoRa.Utils.Localization.Language.Translate(37300), RalnoRa.Framework.MessageButton.OK, RalnoRa.Framework.MessageImage.Warning);
                            _welcomePage.Content = _webBrowser = Views.CustomControls.WelcomeWebBrowser.GC(viewModel.Menu);

                        }
                        else
                        {
                            // Each assignment stores the same browser in both the panel's Content
                            // and _webBrowser.
                            _welcomePage.Content = _webBrowser = Views.CustomControls.WelcomeWebBrowser.Custom(RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.WelcomePanel, viewModel.Menu);
                        }
                    }
                }
                else if (tag != RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.WelcomePanel)
                {
                    if (!RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.WelcomePanel.StartsWith("http") && !System.IO.File.Exists(RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.WelcomePanel))
                    {
                        Framework.MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(37301), RalnoRa.Utils.Localization.Language.Translate(37300), RalnoRa.Framework.MessageButton.OK, RalnoRa.Framework.MessageImage.Warning);
                        _welcomePage.Content = _webBrowser = Views.CustomControls.WelcomeWebBrowser.GC(viewModel.Menu);

                    }
                    else
                    {
                        _welcomePage.Content = _webBrowser = Views.CustomControls.WelcomeWebBrowser.Custom(RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.WelcomePanel, viewModel.Menu);
                    }
                }
            }
        }

        /// <summary>
        /// With changeUser, the dashboard is removed, ShowConfigDashboardRequest is cleared, and
        /// the user's preferences are reloaded. When the load returns null, the current preferences
        /// are kept.
        /// </summary>
        private void SetDashboardPanel(bool changeUser = false)
        {
            if (changeUser && _dashboard != null)
            {
                //Processos de reset para o proximo utilizador
                ViewContainer.Remove(_dashboard);
                _dashboard = null;
                ShowConfigDashboardRequest = null;
                RalnoRa.Entities.Preferences preferences = Framework.ConfigHelper.Load<RalnoRa.Entities.Preferences>(Framework.SecondaryIdMode.User);
                if (preferences != null)
                {
                    RalnoRa.Framework.SystemSettings.CurrentUser.Preferences = preferences;
                }
            }



            // The branches depend on DashboardOption: System uses the global DashboardPanel
            // switch, Universal and User load a dashboard by Guid, and any other option removes
            // the dashboard.
            if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.DashboardOption == RalnoRa.Utils.DashboardOption.System)
            {


                // An empty global value is defaulted to "true" and written back into the global
                // configuration object, so later reads see "true".
                if (string.IsNullOrEmpty(RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.DashboardPanel))
                {
                    RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.DashboardPanel = "true";
                }

                // A value of "false" removes any dashboard, hides the dashboard configuration
                // button, and ends the method.
                if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.DashboardPanel == "false")
                {
                    if (_dashboard != null)
                    {
                        ViewContainer.Remove(_dashboard);
                        _dashboard = null;
                    }

                    viewModel.ShowButtonConfigDashboard = false;
                    return;
                }

                try
                {
                    // The "true" selector returns a default dashboard. If none is returned, one is
                    // generated below, saved, and made the user's own (User) dashboard.
                    _dashboard = RalnoRa.GC.Views.CustomControls.DashBoard.Selector("true");
                    if (_dashboard != null)
                    {
                        (_dashboard.Content as RalnoRa.GC.Views.DashboardView).Loaded += (o, e) =>
                        {
                            if (o != null && o is RalnoRa.GC.Views.DashboardView)
                            {
                                (o as RalnoRa.GC.Views.DashboardView).ConvertToDynamicDashboard(true);
                                RalnoRa.GC.Core.ViewModel.MainWindowViewModel.SetViewContainerPanelsRequest(this, new EventArgs());
                            }
                        };

                        if (_dashboard != null)
                        {
                            // If the first child is a DocumentPanel named "WelcomePage" (the name
                            // passed when the welcome panel is created), the dashboard goes to
                            // index 1 after it; otherwise it goes to index 0.
                            if (ViewContainer.GetChildrenCount() >= 1 && ViewContainer[0] is DevExpress.Xpf.Docking.DocumentPanel && (ViewContainer[0] as DevExpress.Xpf.Docking.DocumentPanel).Name == "WelcomePage")
                            {
                                ViewContainer.Insert(1, _dashboard);
                            }
                            else
                            {
                                ViewContainer.Insert(0, _dashboard);
                            }
                        }

                    }
                    else
                    {
                        // This local viewModel hides the window's viewModel field inside this
                        // block, so the lines below act on the new dashboard configuration model.
                        RalnoRa.GC.Core.ViewModel.DynamicDashboardConfigViewModel viewModel = new RalnoRa.GC.Core.ViewModel.DynamicDashboardConfigViewModel();

                        // A new entity is created before the default dashboard is generated, and
                        // the dashboard properties below are set on what those two calls produce.
                        viewModel.NewEntity();
                        viewModel.GenerateDefaultDashboard();
                        viewModel.Model.PermissionType = 1;
                        viewModel.DynamicDashboard.AddToRibbon = true;
                        viewModel.DynamicDashboard.Description = RalnoRa.Utils.Localization.Language.Translate(41028);
                        viewModel.DynamicDashboard.Name = RalnoRa.Utils.Localization.Language.Translate(41029);
                        viewModel.DynamicDashboard.PermissionType = 1;
                        viewModel.DynamicDashboard.UserId = Framework.SystemSettings.CurrentUser.Id;

                        // Preferences are saved and the panels rebuilt only when the dashboard can
                        // be saved. Because the option becomes User, the rebuild takes the
                        // User branch and does not generate another dashboard.
                        if (viewModel.CanSaveDashboard(true))
                        {
                            viewModel.SaveEntity(new RalnoRa.Framework.CommandParameter("Skip_DetailsDialog"));

                            // The saved model's Guid string is parsed to become the user's default
                            // dashboard. Guid.Parse throws on text that is not a Guid, and the
                            // catch below logs it.
                            Framework.SystemSettings.CurrentUser.Preferences.DefaultDynamicDashboard = Guid.Parse(viewModel.Model.Guid);
                            Framework.SystemSettings.CurrentUser.Preferences.DashboardOption = RalnoRa.Utils.DashboardOption.User;

                            // Saves the updated preferences under the user scope, so the User
                            // option and the dashboard id persist for this user.
                            Framework.ConfigHelper.Save(RalnoRa.Framework.SystemSettings.CurrentUser.Preferences, Framework.SecondaryIdMode.User);

                            RalnoRa.GC.Core.ViewModel.MainWindowViewModel.SetViewContainerPanelsRequest(this, new EventArgs());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged and the panels stay as far as they got.
                    RalnoRa.Utils.Log.Write(ex);
                }

            }
            else if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.DashboardOption == RalnoRa.Utils.DashboardOption.Universal
                || (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.DashboardOption == RalnoRa.Utils.DashboardOption.User))
            {
                try
                {
                    // Any existing dashboard is removed first, so both options start with no
                    // dashboard in the container.
                    if (_dashboard != null)
                    {
                        ViewContainer.Remove(_dashboard);
                        _dashboard = null;
                    }

                    if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.DashboardOption == RalnoRa.Utils.DashboardOption.User)
                    {
                        // Guid.Empty means the user has no dashboard of their own, so the selector
                        // is skipped and the fallback below applies.
                        if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.DefaultDynamicDashboard != Guid.Empty)
                            _dashboard = RalnoRa.GC.Views.CustomControls.DashBoard.Selector(RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.DefaultDynamicDashboard);
                    }
                    // A User dashboard that is missing or has an empty id falls back to the
                    // globally configured dashboard Guid, which is the only source used for
                    // Universal.
                    if (_dashboard == null || RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.DashboardOption == RalnoRa.Utils.DashboardOption.Universal)
                    {
                        // Both the global configuration object and its DashboardPanel value are
                        // checked for null before parsing.
                        if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations != null && RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.DashboardPanel != null)
                        {
                            Guid predefinedDashboard = Guid.Empty;

                            // Only a parseable, non-empty Guid loads a dashboard. For example, a
                            // DashboardPanel of "true" fails TryParse, so no dashboard is shown
                            // under Universal.
                            if (Guid.TryParse(RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.DashboardPanel, out predefinedDashboard))
                            {
                                if (predefinedDashboard != Guid.Empty)
                                    _dashboard = RalnoRa.GC.Views.CustomControls.DashBoard.Selector(predefinedDashboard);
                            }
                        }
                    }
                    if (_dashboard != null)
                    {
                        // Uses the same placement rule as the System branch: after the welcome
                        // page when it is first, otherwise at index 0.
                        if (ViewContainer.GetChildrenCount() >= 1 && ViewContainer[0] is DevExpress.Xpf.Docking.DocumentPanel && (ViewContainer[0] as DevExpress.Xpf.Docking.DocumentPanel).Name == "WelcomePage")
                        {
                            ViewContainer.Insert(1, _dashboard);
                        }
                        else
                        {
                            ViewContainer.Insert(0, _dashboard);
                        }
                    }

                }
                catch (Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                }

            }
            else
            {
                // Any other option leaves no dashboard in the container.
                if (_dashboard != null)
                {
                    ViewContainer.Remove(_dashboard);
                    _dashboard = null;
                }
            }
        }

        private void VerifyPanels()
        {
            // The background image is used only when neither panel exists; otherwise the
            // background is transparent so the panels show.
            if (_welcomePage == null && _dashboard == null)
            {
                // Loads the image from the application's embedded resources through a pack URI and
                // stretches it to fill the container.
                ViewContainer.Background = new System.Windows.Media.ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/RalnoRa.GC;component/Images/Welcome/welcome_background.png", System.UriKind.RelativeOrAbsolute))) { Stretch = System.Windows.Media.Stretch.Fill };
            }
            else
            {
                ViewContainer.Background = System.Windows.Media.Brushes.Transparent;
            }
        }
        #endregion

        #region Spy Plugin

        private void VerifySpyPlugin()
        {
            // Opens the configuration file that belongs to the executing assembly's location and
            // reads its app settings.
            Configuration configClassMode = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            bool configActive = false;

            try
            {
                // Without a "Spy Enable" key the feature stays off.
                if (configClassMode.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    // Convert.ToBoolean accepts "true" or "false" in any case. Any other text
                    // throws FormatException, which the catch turns into false.
                    configActive = (bool)Convert.ToBoolean(configClassMode.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                configActive = false;
            }

            if (configActive)
            {
                // The relative path resolves against the current working directory, so the plugin
                // is found only if it sits in a plugins folder there.
                if (File.Exists("plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                {
                    // Each call to this method adds another right-click handler that forwards the
                    // click to SpyEvent.MouseDown.
                    this.MouseRightButtonDown += (object sender, System.Windows.Input.MouseButtonEventArgs e) =>
                    {
                        viewModel.SpyEvent.MouseDown();
                    };
                }
            }
        }
        #endregion

        private void viewModel_ShowRecalculateStockViewRequest(object sender, EventArgs e)
        {
            // Opens the stock recalculation view modally.
            var recalculateStockView = new Views.RecalculateStockView();
            recalculateStockView.ShowDialog();
        }

        private void MainWindowViewModel_ShowPointsConfigDiscountViewRequest(object sender, EventArgs e)
        {
            // Opens the points discount configuration view modally.
            var pointsConfigDiscountView = new RalnoRa.GC.Views.PointsConfigDiscountView();
            pointsConfigDiscountView.ShowDialog();
        }

        private RalnoRa.Utils.AppTaskDialogResult AppTaskManager_ShowAppTaskDialogRequest(object sender, RalnoRa.Utils.AppTaskDialogEventArgs e)
        {
            // Shows the confirmation dialog for the current task and returns the result the dialog
            // holds once it closes.
            Views.AppTaskConfirmationDialog appTaskConfirmationView = new Views.AppTaskConfirmationDialog(e.CurrentTask);
            appTaskConfirmationView.ShowDialog();

            return appTaskConfirmationView.AppTaskDialogResult;
        }

        private RalnoRa.GC.Core.ViewModel.FolderBrowserDialogResult MainWindowViewModel_ShowFolderBrowserDialogRequest(object sender, RalnoRa.GC.Core.ViewModel.FolderBrowserEventArgs e)
        {
            // Uses the Windows Forms folder browser. Root folder, description, initial path and
            // the new-folder button all come from the event args.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

            folderBrowserDialog.RootFolder = e.RootFolder;
            folderBrowserDialog.Description = e.Description;
            folderBrowserDialog.SelectedPath = e.SelectedPath;
            folderBrowserDialog.ShowNewFolderButton = e.ShowNewFolderButton;

            var dialogResult = folderBrowserDialog.ShowDialog();

            RalnoRa.GC.Core.ViewModel.FolderBrowserDialogResult folderBrowserDialogResult = new RalnoRa.GC.Core.ViewModel.FolderBrowserDialogResult();

            // The dialog result is translated only when the mapping has an entry for it; otherwise
            // DialogResult keeps its default value.
            if (RalnoRa.GC.Utils.Utils.DialogResultMapping.ContainsKey(dialogResult))
            {
                folderBrowserDialogResult.DialogResult = RalnoRa.GC.Utils.Utils.DialogResultMapping[dialogResult];
            }
            // SelectedPath is copied whatever the dialog result was, so callers must check
            // DialogResult before using it.
            folderBrowserDialogResult.SelectedPath = folderBrowserDialog.SelectedPath;




            return folderBrowserDialogResult;
        }
    }
}
