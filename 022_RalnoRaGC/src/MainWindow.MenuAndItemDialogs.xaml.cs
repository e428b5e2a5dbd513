/*
 * Connects view-model requests to the main window's UI: it rebuilds and refreshes ribbon groups
 * when menus change, and switches the scheduler and user-task containers against the welcome page
 * and dashboard when the ribbon page changes. It keeps the main ribbon merged with the active
 * document panel and shows the file choosers and the configuration and item-information dialogs.
 * Most handlers find their target view in _loadedViews by ViewId and skip ids that are not loaded.
 * Item dialogs run on the UI thread, and the user's answer goes back through the event args'
 * Cancel or result fields. A lazily built theme gallery tracks the selected application theme.
 */
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Scheduler;
using DevExpress.Xpf.Scheduler.UI;
using DevExpress.XtraScheduler;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Properties;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.GC.Views.UserControls;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC
{
    public partial class MainWindow : DXRibbonWindow, IViewManager
    {
        #region Eventos

        /// <summary>
        /// The null-ness of e.ChangedMenu picks the mode. When it is null, e.GroupName names a
        /// group; that group is rebuilt and then refreshed on the main ribbon. When it is not null,
        /// that group is refreshed on the ribbon of the view with e.ViewId. For example, GroupName
        /// "ScriptsGroup" regenerates the script menus and refreshes only viewModel.ScriptsGroup on
        /// MainMenu.
        /// </summary>
        private void viewModel_MenuChanged(object sender, MenuChangedEventArgs e)
        {
            // Starts as the main ribbon. The non-null branch below may swap it for a view's own
            // ribbon, or set it to null.
            RibbonControl menu = this.MainMenu;

            MenuGroup group = e.ChangedMenu;
            if (group == null)
            {
                // Group names are compared with exact, case-sensitive equality. A name that
                // matches no branch, from a sender that is not a UserTasksViewModel, does nothing.
                if (e.GroupName == "DynamicReportsGroup")
                {
                    //Regenerar los menús de reportes dinámicos e invalidar el menu de forma parcial
                    this.viewModel.BuildDynamicReportsMenus();
                    RibbonBuilder.Refresh(menu, viewModel.DynamicReportsGroup);
                }
                else if (e.GroupName == "ScriptsGroup")
                {
                    //Regenerar los menús de scripts e invalidar el menu de forma parcial
                    this.viewModel.BuildScriptMenus();
                    RibbonBuilder.Refresh(menu, viewModel.ScriptsGroup);
                }
                else if (e.GroupName == "DynCharts")
                {
                    this.viewModel.BuildDynamicChartsMenu();
                    RibbonBuilder.Refresh(menu, viewModel.DynamicChartsGroup);
                }
                else if (e.GroupName == "XDfreeGroup")
                {
                    this.viewModel.BuildXDFreeTables();
                    RibbonBuilder.Refresh(menu, viewModel.XDfree);
                }
                else if (e.GroupName == "DynamicPivotReportsGroup")
                {
                    this.viewModel.BuildDynamicPivotReportsMenus();
                    RibbonBuilder.Refresh(menu, viewModel.DynamicPivotReportsGroup);
                }
                else if (e.GroupName == "ServiceOrderTab")
                {
                    // No Build call precedes this refresh, so SATMenuGroup is refreshed as it
                    // currently stands.
                    RibbonBuilder.Refresh(menu, viewModel.SATMenuGroup);
                }
                else if (e.GroupName == "ExtraReportsGroup")
                {
                    // Raising the static UpdateEntityViewMenu event lets subscribers fill
                    // menuEventArgs.Group, which is read further down. With no subscriber, Group
                    // keeps whatever the args constructor gave it.
                    UpdateEntityViewMenuEventArgs menuEventArgs = new UpdateEntityViewMenuEventArgs(e.GroupName, e.ViewId);
                    if (MainWindowViewModel.UpdateEntityViewMenu != null)
                    {
                        MainWindowViewModel.UpdateEntityViewMenu(sender, menuEventArgs);
                    }

                    Tuple<string, string> sourceViewDetails;

                    // Pairs the ViewId with the display name of the sender's class; a null sender
                    // gives an empty name.
                    sourceViewDetails = new Tuple<string, string>(e.ViewId, sender == null ? string.Empty : sender.GetType().GetClassDisplayName());

                    // A loaded view has its own ribbon refreshed with the group the subscribers
                    // supplied. Otherwise the main ribbon is refreshed with a null group but the
                    // same source details.
                    if (_loadedViews.ContainsKey(e.ViewId))
                    {
                        RibbonBuilder.Refresh((RibbonControl)_loadedViews[e.ViewId].Ribbon, menuEventArgs.Group, sourceViewDetails);
                    }
                    else
                    {
                        RibbonBuilder.Refresh(menu, (MenuGroup)null, sourceViewDetails);
                    }
                }
                else if (e.GroupName == "AllExtraReportsGroup")
                {
                    // Repeats the ExtraReportsGroup refresh for every loaded view that is an
                    // EntityListView and skips other view types. Here the class name comes from
                    // the view's ViewModel rather than from the sender.
                    foreach (IView loadedView in _loadedViews.Values)
                    {
                        if (loadedView is EntityListView)
                        {
                            UpdateEntityViewMenuEventArgs menuEventArgs = new UpdateEntityViewMenuEventArgs("ExtraReportsGroup", loadedView.ViewId);
                            if (MainWindowViewModel.UpdateEntityViewMenu != null)
                            {
                                MainWindowViewModel.UpdateEntityViewMenu(sender, menuEventArgs);
                            }

                            Tuple<string, string> sourceViewDetails;

                            sourceViewDetails = new Tuple<string, string>(loadedView.ViewId, loadedView.ViewModel.GetType().GetClassDisplayName());

                            RibbonBuilder.Refresh((RibbonControl)loadedView.Ribbon, menuEventArgs.Group, sourceViewDetails);
                        }
                    }
                }
                else if (e.GroupName == "FavoritesPage")
                {
                    RibbonBuilder.Refresh(menu, viewModel.FavoritesPage);
                }
                else if (e.GroupName == "DynamicDashboard")
                {
                    this.viewModel.BuildDynamicDashboard();
                    RibbonBuilder.Refresh(menu, viewModel.DynamicDashboardGroup);
                }
                else if( e.GroupName == "ConfigurationGroup"){
                    this.viewModel.BuildDiverseConfigGroup();
                    RibbonBuilder.Refresh(menu, viewModel.DiverseConfigGroup);
                }
                else if (sender is UserTasksViewModel && !string.IsNullOrEmpty(e.GroupName))
                {
                    // Only the subgroup found by name inside UserTasksGroup is refreshed, not the
                    // whole user-tasks group.
                    RibbonBuilder.Refresh(menu, viewModel.UserTasksVM.UserTasksGroup.FindGroup(e.GroupName));
                }
            }
            else
            {
                // An empty ViewId leaves menu as MainMenu, so the changed group is refreshed on
                // the main ribbon.
                if (!string.IsNullOrEmpty(e.ViewId))
                {
                    if (_loadedViews.ContainsKey(e.ViewId))
                    {
                        menu = _loadedViews[e.ViewId].Ribbon as RibbonControl;
                    }
                    else
                    {
                        // Falls back to the cached views, and the first ViewId match wins. If no
                        // cached view matches, menu stays MainMenu. If the match's Ribbon is not a
                        // RibbonControl, the `as` cast gives null and the guard below skips the
                        // refresh.
                        foreach (IView view in ViewHelper.CachedViews.Values)
                        {
                            if (view.ViewId.Equals(e.ViewId))
                            {
                                menu = view.Ribbon as RibbonControl;
                                break;
                            }
                        }
                    }

                }

                if (menu != null)
                {
                    Tuple<string, string> sourceViewDetails;

                    sourceViewDetails = new Tuple<string, string>(e.ViewId, sender == null ? string.Empty : sender.GetType().GetClassDisplayName());

                    RibbonBuilder.Refresh(menu, e.ChangedMenu, sourceViewDetails);
                }
            }
        }

        /// <summary>
        /// Only the page selection changes here. MainMenu_SelectedPageChanged shows the scheduler
        /// container when that selection change reaches it.
        /// </summary>
        public void ShowScheduler()
        {
            this.MainMenu.SelectedPageName = "SchedulerMenu";
        }

        /// <summary>
        /// viewContainerVisible records whether the scheduler or the tasks container now covers the
        /// layout area. Each shown container's Z-index is set to one above uiLayoutManager's so it
        /// draws on top. A null page leaves both containers as they are and falls through to
        /// showing the welcome page and dashboard.
        /// </summary>
        private void MainMenu_SelectedPageChanged(object sender, RibbonPropertyChangedEventArgs e)
        {
            RibbonPage page = e.NewValue as RibbonPage;
            bool viewContainerVisible = false;
            if (page != null)
            {
                if (page.Name == "SchedulerMenu")
                {
                    this.SchedulerContainer.Visibility = Visibility.Visible;
                    this.SchedulerContainer.SetZIndex(this.uiLayoutManager.GetZIndex() + 1);
                    viewContainerVisible = true; //Activando la vista del calendario, metemos la bandera para no volver visible el dashboard en el código siguiente
                }
                else
                    this.SchedulerContainer.Visibility = Visibility.Collapsed;

                if (page.Name == "UserTasksMenu")
                {
                    // The static CanUpdate flag is true only while the tasks page is selected and
                    // is cleared in the else branch.
                    UserTasksPresenter.CanUpdate = true;
                    // The first load runs inside the waiting dialog. Later selections reload
                    // directly, without it.
                    if (viewModel.UserTasksVM.FirstLoad)
                    {
                        WaitingDialog.ShowWaitingDialog(new Action(() =>
                        {
                            viewModel.UserTasksVM.LoadAll(false);
                        }));
                    }
                    else
                        viewModel.UserTasksVM.LoadAll(false);
                    this.UserTasksContainer.Visibility = Visibility.Visible;
                    this.UserTasksContainer.SetZIndex(this.uiLayoutManager.GetZIndex() + 1);
                    viewContainerVisible = true; //Activando la vista de tareas, metemos la bandera para no volver visible el dashboard en el código siguiente
                }
                else
                {
                    UserTasksPresenter.CanUpdate = false;
                    this.UserTasksContainer.Visibility = Visibility.Collapsed;
                }
            }

            // With a container shown, the welcome page, the dashboard and the dashboard-config
            // button are hidden. The else branch re-shows them and the layout manager but leaves
            // ShowButtonConfigDashboard unchanged.
            if (viewContainerVisible)
            {
                if (_welcomePage != null)
                {
                    _welcomePage.Visibility = Visibility.Collapsed;
                }

                if(_dashboard != null)
                {
                    _dashboard.Visibility = Visibility.Collapsed;
                }
                  
                viewModel.ShowButtonConfigDashboard = false;
            }
            else
            {
                if (_welcomePage != null)
                {
                    _welcomePage.Visibility = Visibility.Visible;
                }
                    
                if (_dashboard != null)
                {
                    _dashboard.Visibility = Visibility.Visible;
                }
                    

                this.uiLayoutManager.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The main ribbon merge follows the selected document panel. The old panel is unmerged
        /// before the new one is merged, and a CrmView also gets its explicit UnmergeRibbon call.
        /// Both items are expected to be DocumentPanels, because the member access after each `as`
        /// cast needs a non-null result.
        /// </summary>
        private void ViewContainer_SelectedItemChanged(object sender, DevExpress.Xpf.Docking.Base.SelectedItemChangedEventArgs e)
        {
            if (e.Item != null)
            {
                if (e.OldItem != null)
                {
                    FrameworkElement oldcontent = (e.OldItem as DocumentPanel).Content as FrameworkElement;
                    if (oldcontent is RalnoRa.GC.Views.CrmView)
                    {
                        ((RalnoRa.GC.Views.CrmView)oldcontent).UnmergeRibbon();
                    }
                    RibbonMergeHelper.SetMergeWithMainRibbon(oldcontent, false);
                }
                RibbonMergeHelper.SetMergeWithMainRibbon((e.Item as DocumentPanel).Content as FrameworkElement, true);
                // The config-dashboard button appears only when the caption is exactly
                // "Dashboard".
                if (e.Item.ActualCaption == "Dashboard")
                {
                    viewModel.ShowButtonConfigDashboard = true;
                }
                else
                {
                    viewModel.ShowButtonConfigDashboard = false;
                }
            }
        }

        /// <summary>
        /// The chosen paths are written back into the event args, and Handled is set only when the
        /// user confirms with OK. On cancel the args keep their incoming values. Dispatcher.Invoke
        /// runs ShowDialog on the UI thread and blocks the caller until the dialog closes, so
        /// result is set by the time it is tested.
        /// </summary>
        private void MainWindowViewModel_ShowFileChooserDialogRequest(object sender, FileChooserEventArgs e)
        {
            if (e.Operation == FileChooserEventArgs.FileChooserAction.Save)
            {
                System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.CheckPathExists = true;
                dialog.Filter = e.Filter;
                // FilterIndex is 1-based, so this preselects the first filter in e.Filter.
                dialog.FilterIndex = 1;
                if (!String.IsNullOrEmpty(e.Title))
                    dialog.Title = e.Title;
                // Prefills the dialog with the suggested name that the caller passed in.
                dialog.FileName = e.Filename;

                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    result = dialog.ShowDialog();
                }));

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    e.Handled = true;
                    e.Filename = dialog.FileName;
                }
            }
            else if (e.Operation == FileChooserEventArgs.FileChooserAction.Open)
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = e.Filter;
                dialog.FilterIndex = 1;
                dialog.Multiselect = e.AllowMultiselect;
                if (!String.IsNullOrEmpty(e.Title))
                    dialog.Title = e.Title;
                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    result = dialog.ShowDialog();
                }));

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    e.Handled = true;
                    // FileNames holds every selected path; FileName holds the first one, or the
                    // only one when multiselect is off.
                    e.FileNames = dialog.FileNames;
                    e.Filename = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Pushes the current user's LockViewPanels preference to each loaded view that exposes a
        /// DockLayoutManager, locking or unlocking its panels to match.
        /// </summary>
        private void MainWindowViewModel_UpdateLockViewPanelsInLoadedViewsRequest(object sender, EventArgs e)
        {
            foreach (var view in _loadedViews.Values)
            {
                if (view != null && view is IViewConfig)
                {
                    IViewConfig viewConfig = view as IViewConfig;
                    if (viewConfig.DockLayoutManager != null && viewConfig.DockLayoutManager is DockLayoutManager)
                    {
                        if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.LockViewPanels)
                        {
                            (viewConfig.DockLayoutManager as DockLayoutManager).LockPanels();
                        }
                        else
                        {
                            (viewConfig.DockLayoutManager as DockLayoutManager).UnlockPanels();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The dialog is modeless. OK saves through the DataContext, which must be a
        /// DocumentsOrderConfigView, and then closes; Cancel only closes.
        /// </summary>
        private void MainWindowViewModel_ShowDocumentsOrderConfigRequest(object sender, EventArgs e)
        {
            GenericDialogView dialog = new GenericDialogView(new DocumentsOrderConfigView(), Language.Translate(41033),
                    /*OK*/
                    (diag) =>
                    {
                        ((DocumentsOrderConfigView)diag.DataContext).Save();
                        diag.Close();
                    },
                    /*Cancel*/
                    (diag) =>
                    {
                        diag.Close();
                    }, null, true, false);

            dialog.MinWidth = 400;
            dialog.MaxWidth = 500;
            dialog.MaxHeight = 650;
            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.Show();
        }

        /// <summary>
        /// When the user locks view panels, the config window opens modeless, otherwise modal.
        /// Owner is set so the window stays above the main window. A ViewId that is not loaded, or
        /// a view that is not an IViewConfig, shows nothing.
        /// </summary>
        private void MainWindowViewModel_ShowPanelConfigRequest(object sender, PanelConfigEventArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                IViewConfig viewConfig = _loadedViews[e.ViewId] as IViewConfig;
                if (viewConfig != null)
                {
                    ViewConfigView configView = new ViewConfigView(viewConfig);
                    configView.Owner = this;
                    if (SystemSettings.CurrentUser.Preferences.LockViewPanels)
                    {
                        configView.Show();
                    }
                    else
                    {
                        configView.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// This handler and the four after it only forward to Utils for a loaded ViewId and ignore
        /// unknown ids. The `as IViewConfig` cast passes null when the view does not implement it.
        /// </summary>
        private void CreateSingleExtraTablePanels(object sender, ExtraFieldsPanelEventArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                Utils.Utils.CreateSingleExtraTablesPanels(_loadedViews[e.ViewId] as IViewConfig, e.DataContext, e.PanelName);
            }
        }

        private void ClearSingleExtraTablePanels(object sender, ExtraFieldsPanelEventArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                Utils.Utils.ClearSingleExtraTablePanels(_loadedViews[e.ViewId] as IViewConfig, e.DataContext);
            }
        }

        private void CreateMultipleExtraTablePanels(object sender, ExtraFieldsPanelEventArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                Utils.Utils.CreateMutipleExtraTablePanels(_loadedViews[e.ViewId] as IViewConfig, e.DataContext);
            }
        }

        private void ClearMultipleExtraTablePanels(object sender, ExtraFieldsPanelEventArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                Utils.Utils.ClearMultipleExtraTablePanels(_loadedViews[e.ViewId] as IViewConfig, e.DataContext);
            }
        }

        private void ClearDeletedExtraTablePanels(object sender, ExtraFieldsPanelEventArgs e)
        {
            if (_loadedViews.ContainsKey(e.ViewId))
            {
                Utils.Utils.ClearDeletedExtraTablePanels(_loadedViews[e.ViewId] as IViewConfig, e.DataContext);
            }
        }

        private void MainWindowViewModel_ShowExtraFieldsConfigRequest(object sender, ExtraFieldsConfigEventArgs e)
        {
            ExtraFieldsManagerView managerView = new ExtraFieldsManagerView(e.Data);
            managerView.ShowDialog();
        }

        private void MainWindowViewModel_ShowExtraReportsConfigRequest(object sender, ExtraFieldsConfigEventArgs e)
        {
            ExtraTablesDynamicReportConfigView dynamicReportConfigView = new ExtraTablesDynamicReportConfigView(e.Data);
            dynamicReportConfigView.ShowDialog();
        }

        /// <summary>
        /// Only a true DialogResult goes on. The setup variables are passed to the
        /// ItemCostChangesViewModel constructor through Activator. A new view is opened when both
        /// the view model and the user's preferences allow multiple instances, or when no view with
        /// that ViewId exists yet. Otherwise the existing view is brought forward.
        /// </summary>
        private void MainWindowViewModel_ShowItemPriceChangesSetupView(object sender, EventArgs e)
        {
            ItemPriceChangesSetupView view = new ItemPriceChangesSetupView();
            if (view.ShowDialog().Value)
            {
                ViewFactory viewFactory = RalnoRa.Framework.Services.ViewFactoryService.GetService(typeof(RalnoRa.GC.Core.ViewModel.ItemCostChangesViewModel));
                if (viewFactory != null)
                {
                    var vm = (RalnoRa.Framework.ViewModelBase)Activator.CreateInstance(typeof(RalnoRa.GC.Core.ViewModel.ItemCostChangesViewModel), view.ItemPriceChangesSetupVars);

                    if ((vm.AllowMultipleInstances && RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || (!viewFactory.ViewManager.ViewExists(vm.ViewId)))
                    {
                        viewFactory.CreateOrAppendView(vm).Show();
                    }
                    else
                    {
                        viewFactory.ViewManager.ShowView(vm.ViewId);
                    }
                }
            }
        }

        private void MainWindowViewModel_ShowConfigDocStatusView(object sender, EventArgs e)
        {
            RalnoRa.GC.Views.ConfigDocStatusView docStatusView = new RalnoRa.GC.Views.ConfigDocStatusView();
            docStatusView.ShowDialog();
        }

        private void MainWindowViewModel_ShowPDFSigningManagerView(object sender, EventArgs e)
        {
            PdfSigningManagerView view = new PdfSigningManagerView();
            view.ShowDialog();
        }

        /// <summary>
        /// The dialog's Error is copied back after the modal dialog closes, so the raiser can
        /// inspect it when the event returns.
        /// </summary>
        private void MainWindowViewModel_ShowAppTaskExecuteDialogRequest(object sender, RalnoRa.Utils.AppTaskExecuteEventArgs e)
        {
            AppTaskExecuteDialog executeAppTaskDialog = new AppTaskExecuteDialog(e.AppTask);
            executeAppTaskDialog.ShowDialog();
            e.Error = executeAppTaskDialog.Error;
        }

        private void MainWindowViewModel_ShowEntityModelManagerView(object sender, EntityModelManagerEventArgs e)
        {
            EntityModelManagerView managerView = new EntityModelManagerView(e.Entity, e.Action);
            managerView.ShowDialog();
        }
        #endregion Eventos

        private void MainWindowViewModel_ShowCrmViewConfig(object sender, EventArgs e)
        {
            CrmViewConfigView crmView = new CrmViewConfigView();
            crmView.ShowDialog();
        }

        private void viewModel_ShowBulkPaymentView(object sender, EventArgs e)
        {
            Views.BulkPayment.BulkPaymentsWizard bulkPaymentsWizard = new Views.BulkPayment.BulkPaymentsWizard();
        }

        /// <summary>
        /// Any exception from building or showing the window is shown to the user and logged, and
        /// does not reach the raiser.
        /// </summary>
        private void viewModel_ShowSOLRENIARequest(object sender, SOLRENIAEventArgs e)
        {
            try
            {
                new SOLRENIA.SOLRENIA_Main(e.Config).Show();
            }

            catch (Exception ex)
            {
                ViewMessageImage typeOfMessage = ViewMessageImage.Error;
                MessageDispatcher.ViewMessage(typeOfMessage, "", Language.Translate(41034) + "\n" + ex.Message);
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Runs the dialog directly when already on the UI thread. Otherwise Dispatcher.Invoke runs
        /// it there synchronously, so e.Cancel is set before the raiser continues. The
        /// serial-number, issue and contract request handlers below follow the same pattern.
        /// </summary>
        private void RequestItemBatchInfoEvent(object sender, ItemBatchInfoEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                ShowItemBatchDialog(sender, e);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => ShowItemBatchDialog(sender, e)));
            }
        }

        /// <summary>
        /// GetValueOrDefault(true) treats a null DialogResult as acceptance, so only an explicit
        /// false cancels. The serial-number and issue dialogs use the same rule.
        /// </summary>
        private void ShowItemBatchDialog(object sender, ItemBatchInfoEventArgs e)
        {
            BatchInfoDialog batchInfoDialog = new BatchInfoDialog(e);
            if (batchInfoDialog.ShowDialog().GetValueOrDefault(true))
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void RequestItemSerialNumberInfoEvent(object sender, ItemSerialNumberInfoEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                ShowItemSerialNumberDialog(sender, e);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => ShowItemSerialNumberDialog(sender, e)));
            }
        }

        private void ShowItemSerialNumberDialog(object sender, ItemSerialNumberInfoEventArgs e)
        {
            SerialNumberInfoDialog serialNumberInfo = new SerialNumberInfoDialog(e);
            if (serialNumberInfo.ShowDialog().GetValueOrDefault(true))
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// dialog is declared before the lambdas so they can capture it. OK sets DialogResult only
        /// when the control validates; on failure it shows the errors and the dialog stays open.
        /// </summary>
        private void RequestItemCompositeInfoEvent(object sender, ItemCompositeInfoEventArgs e)
        {
            GenericDialogView dialog = null;
            CompositeInfoUC itemCompositeInfoUc = new CompositeInfoUC(e);

            dialog = new GenericDialogView(itemCompositeInfoUc, Language.Translate(41035),
                /*OK*/
                (diag) =>
                {
                    FunctionResponse response = itemCompositeInfoUc.Validate();

                    if (response.Success)
                    {
                        dialog.DialogResult = true;
                    }
                    else
                    {
                        response.ShowErrorMessage(true, false);
                    }
                },
                /*Cancel*/
                (diag) =>
                {
                    if (dialog != null)
                    {
                        dialog.DialogResult = false;
                    }
                }, null, true, false);

            // The control gets the dialog reference before its first Validate call below.
            itemCompositeInfoUc.Dialog = dialog;
            dialog.ResizeMode = System.Windows.ResizeMode.NoResize;

            // An upfront validation can skip the dialog entirely. Because && binds tighter than
            // ||, the test reads (validated && ClosedComposite) || (validated &&
            // !AllowEditAfterValidated). For example, validated true, ClosedComposite false and
            // AllowEditAfterValidated false returns the details without showing anything.
            var validated = itemCompositeInfoUc.Validate().Success;
            if (validated && e.Item.ClosedComposite || validated && !e.AllowEditAfterValidated)
            {
                e.DocumentDetails = itemCompositeInfoUc.GetDocumentDetailResult();
                return;
            }

            // A null DialogResult counts as acceptance here too. Only an explicit false sets
            // Cancel, and in that case no DocumentDetails are assigned.
            if (dialog.ShowDialog().GetValueOrDefault(true))
            {
                e.DocumentDetails = itemCompositeInfoUc.GetDocumentDetailResult();
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void RequestItemIssueInfoEvent(object sender, RequestItemIssueInfoEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                ShowItemIssueDialog(sender, e);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => ShowItemIssueDialog(sender, e)));
            }
        }

        private void ShowItemIssueDialog(object sender, RequestItemIssueInfoEventArgs e)
        {
            ItemIssueDialog issueInfo = new ItemIssueDialog(e);
            if (issueInfo.ShowDialog().GetValueOrDefault(true))
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The view model shared with the view carries the selection back. Unlike the other
        /// dialogs, GetValueOrDefault() here treats a null DialogResult as not confirmed, so e is
        /// left untouched.
        /// </summary>
        private void OnRequestAttributeSearchEvent(object sender, RequestAttributeSearchEventArgs e)
        {
            var vm = e.ViewModel as AttributeSearchViewModel;
            Window dialog = new GenericDialogView(new AttributeSearchView(vm),
                Language.Translate(39657),
                (diag) => { diag.DialogResult = true; },
                (diag) => { diag.DialogResult = false; }, null, true, false);
            dialog.ResizeMode = ResizeMode.NoResize;
            dialog.ShowDialog();

            if (dialog.DialogResult.GetValueOrDefault())
            {
                e.ItemKeyId = vm.SelectedItemKeyId;
                e.Attributes = new List<RalnoRa.Entities.ItemAttributeElement>();
                // Flattens the selection into one element per attribute/value pair. For example,
                // attribute A with values 1 and 2 plus attribute B with value 3 yields three
                // elements: (A,1), (A,2), (B,3).
                for (int i = 0; i < vm.SelectedItemAttributes.Count; i++)
                {
                    for (int j = 0; j < vm.SelectedItemAttributes[i].Values.Count; j++)
                    {
                        e.Attributes.Add(new RalnoRa.Entities.ItemAttributeElement(
                            vm.SelectedItemAttributes[i].AttributeId,
                            vm.SelectedItemAttributes[i].Values[j].Id));
                    }
                }
            }
        }

        private void RequestItemContractDetailsSelection(object sender, ItemContractDetailsSelectionEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                ShowItemContractDetailsSelectionDialog(sender, e);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => ShowItemContractDetailsSelectionDialog(sender, e)));
            }
        }

        private void ShowItemContractDetailsSelectionDialog(object sender, ItemContractDetailsSelectionEventArgs e)
        {
            GenericDialogView dialog = null;
            ItemContractDetailsSelectionUC itemContractDetailsSelectionUC = new ItemContractDetailsSelectionUC(e);

            dialog = new GenericDialogView(itemContractDetailsSelectionUC, Language.Translate(40028),
                /*OK*/
                (diag) =>
                {
                    e = itemContractDetailsSelectionUC.Args;
                    dialog.DialogResult = true;
                },
                /*Cancel*/
                (diag) =>
                {
                    dialog.DialogResult = false;
                }, null, true, false);

            dialog.ResizeMode = ResizeMode.NoResize;
            // Cancel is set only on an explicit false result; a null result counts as acceptance.
            if (dialog.ShowDialog().GetValueOrDefault(true))
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        #region Dynamic themes

        #region Public properties

        /// <summary>
        /// The collection view is built on the first get and cached in themesCollection, and the
        /// current application theme is marked selected then. UpdateSelectedThemeGalleryItem reads
        /// this property again, but the field is already set by then, so the getter does not
        /// rebuild it.
        /// </summary>
        public System.ComponentModel.ICollectionView ThemesCollection
        {
            get
            {
                if (themesCollection == null)
                {
                    themesCollection = CreateThemesCollectionView();
                    UpdateSelectedThemeGalleryItem(ApplicationThemeHelper.ApplicationThemeName);
                }
                return themesCollection;
            }
        }

        #endregion

        #region Private Auxiliary Methods

        /// <summary>
        /// Drops TouchlineDark and every theme whose name ends in ";Touch", and wraps the rest in
        /// ThemeViewModel. The view is grouped by Theme.Category, with categories sorted in
        /// descending order.
        /// </summary>
        private System.ComponentModel.ICollectionView CreateThemesCollectionView()
        {
            System.ComponentModel.ICollectionView result = new CollectionViewSource()
            {
                Source = Theme.Themes
                     .Where(x => x.Name != Theme.TouchlineDark.Name && !x.Name.EndsWith(";Touch"))
                     .Select(t => new ThemeViewModel(t))
            }.View;
            result.GroupDescriptions.Add(new PropertyGroupDescription("Theme.Category"));
            result.SortDescriptions.Add(new SortDescription("Theme.Category", ListSortDirection.Descending));
            return result;
        }

        /// <summary>
        /// The names are compared case-insensitively, and every other item has its selection
        /// cleared.
        /// </summary>
        private void UpdateSelectedThemeGalleryItem(string themeName)
        {
            foreach (ThemeViewModel item in ThemesCollection)
            {
                item.IsSelected = string.Equals(item.Theme.Name, themeName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// When the application theme changes, the gallery selection is re-marked first, and then
        /// the dashboard panel and the other panels are refreshed.
        /// </summary>
        private void OnApplicationThemeChanged(DependencyObject sender, ThemeChangedRoutedEventArgs e)
        {
            this.UpdateSelectedThemeGalleryItem(e.ThemeName);
            SetDashboardPanel(true);
            VerifyPanels();
        }

        #endregion
        #endregion
    }
}
