/*
 * Static WPF helpers for views built on DevExpress docking and grid controls. The largest part
 * keeps a DockLayoutManager's panels in step with a view model's extra-field tables. Panels are
 * found by a name derived from each table's Guid. They are created from XAML templates in the
 * RalnoRa.GC assembly or built around an ExtraFieldsViewModel, shown again when hidden, and
 * removed when their table leaves the matching list. Layout restore and save work from
 * EntityModelSettings: a saved Base64 layout is applied only when the live panel names are a
 * subset of the saved ones, and in most load modes reports are rebuilt into a docked tabbed group
 * before that check. Most panel work is queued on the manager's dispatcher at Send priority, so it
 * runs after the calling code returns rather than inline; smaller helpers cover design-mode
 * detection, nested dispatcher pumping, focus traversal with a preview event, grid row-handle
 * collection and open-window lookup.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input;
using System.Windows.Threading;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Holds no instance state; the shared mutable state is the cached design-mode flag, the
    /// PreviewKeyboardFocus subscribers and the two public lookup dictionaries, which any caller
    /// can modify.
    /// </summary>
    public static class Utils
    {
        public static class DesignMode
        {
            /// <summary>
            /// Null until IsInDesignMode is first read, then holds the computed answer for the rest
            /// of the process, so the descriptor lookup runs only once.
            /// </summary>
            private static bool? _isInDesignMode;
            public static bool IsInDesignMode
            {
                get
                {
                    if (!_isInDesignMode.HasValue)
                    {
                        var prop = DesignerProperties.IsInDesignModeProperty;
                        // The default value of IsInDesignModeProperty in FrameworkElement metadata
                        // is true inside a XAML designer and false in a running application, so
                        // the question is answered without needing any element instance.
                        _isInDesignMode = (bool)DependencyPropertyDescriptor
                                                 .FromProperty(prop, typeof(FrameworkElement))
                                                 .Metadata.DefaultValue;
                    }
                    return _isInDesignMode.Value;
                }
            }
        }

        /// <summary>
        /// Matches one address: a local part of letters, digits, underscore, hyphen, dot or plus,
        /// an @, then word-character domain labels joined by hyphens or dots with at least one dot.
        /// The pattern has no anchors, so a match can sit inside a longer string.
        /// </summary>
        public const string UIRegex_SingleEmail = @"(([a-zA-Z0-9_\-\.\+]+)@\w+([-.]\w+)*\.\w+([-.]\w+)*)";
        /// <summary>
        /// Matches one or more addresses separated by ';' or '.', with an optional leading "#_";
        /// each address needs a dotted domain ending in an alphabetic tail. Like the single pattern
        /// it is unanchored.
        /// </summary>
        public const string UIRegex_MultipleEmails = @"(#_)?(([a-zA-Z0-9_\-\.\+]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,5}){1,25})+([;.](([a-zA-Z0-9_\-\.\+]+)@([a-zA-Z0-9_\-\.\+]+)\.([a-zA-Z]{2,5}){1,25})+)*";

        #region Events

        /// <summary>
        /// Raised to allow cancelling keyboard focus changes to other controls with that change is made.
        /// When using this feature, the sendet must be set to the control raising the FocusChanged event and
        /// the e.control must be set for the control changed, if this is not done, the event arguments used
        /// will not be the right ones to know what is going on.
        /// </summary>
        /// <remarks>
        /// Use either the UIComponent Class or the SetFocusEvent methods for convenitence
        /// </remarks>
        public static event EventHandler<FocusChangedEventArgs> PreviewKeyboardFocus;

        #endregion //Events

        #region Methods

        public static void ProcessUITasks()
        {
            // Pumps the current dispatcher until work queued above Background priority has run:
            // the Background callback clears frame.Continue, and PushFrame processes messages in a
            // nested loop until that happens. It must be called on a thread with a dispatcher,
            // normally the UI thread, and because it re-enters message handling, other event
            // handlers can run during the call.
            var frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
            new System.Windows.Threading.DispatcherOperationCallback(parameter =>
                     {
                         frame.Continue = false;
                         return null;
                     }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// This method will <b>IMMEDIATELY</b> change the keyboard focus to the next focus element
        /// and then raises the PreviewKeyboardFocus Event.
        /// </summary>
        public static void FocusNext()
        {
            // Moves focus the way Tab would, starting from the currently focused element. When
            // nothing has keyboard focus, the focused element is not a UIElement, or MoveFocus
            // finds no target, focus stays put and PreviewKeyboardFocus is not raised.
            var request = new TraversalRequest(FocusNavigationDirection.Next);

            var elementWithFocus = Keyboard.FocusedElement as UIElement;
            if (elementWithFocus != null && elementWithFocus.MoveFocus(request))
            {
                //Raise Focus Event for the parent to know
                if (PreviewKeyboardFocus != null)
                {
                    // Keyboard.FocusedElement is read after MoveFocus, so here it is the newly
                    // focused element while elementWithFocus is the old one; the new element is
                    // also passed as the event's sender.
                    var args = new FocusChangedEventArgs(elementWithFocus, Keyboard.FocusedElement);
                    PreviewKeyboardFocus(Keyboard.FocusedElement, args);
                }
            }
        }

        public static TabbedGroup CreateAndDockReportsGroup(ref DockLayoutManager uiLayoutManager, RalnoRa.Framework.ViewModelBase dataContext)
        {
            // Returns null when no manager is given; otherwise returns the existing group or a
            // newly docked one, or null when the group is absent and the template lacks the
            // EntityReportsGroup key.
            if (uiLayoutManager != null)
            {
                // The group is found by ReportsGroupName, so the template's group must carry that
                // name for later calls to reuse it instead of docking another copy.
                TabbedGroup tabbedGroup = (TabbedGroup)uiLayoutManager.GetItem(ReportsGroupName);
                if (tabbedGroup == null)
                {
                    ResourceDictionary dict = new ResourceDictionary();
                    dict.Source = new Uri("/RalnoRa.GC;component/DataTemplates/ReportTemplates.xaml", UriKind.RelativeOrAbsolute);
                    if (dict.Contains("EntityReportsGroup"))
                    {
                        tabbedGroup = (TabbedGroup)dict["EntityReportsGroup"];
                        tabbedGroup.DataContext = dataContext;
                        uiLayoutManager.DockController.Dock(tabbedGroup);
                    }
                }
                else
                {
                    // An existing group is reused and only rebound to the new view model.
                    tabbedGroup.DataContext = dataContext;
                }

                return tabbedGroup;
            }
            return null;
        }

        public static void CreateSingleExtraTablesPanels(RalnoRa.Framework.IViewConfig viewConfig, RalnoRa.Framework.IEntityExtraFieldData DataContext, string panelName = null)
        {
            // Does nothing unless the view config, its manager and its root group are all present;
            // DataContext must be non-null, since the queued action reads its tables.
            if (viewConfig != null && viewConfig.DockLayoutManager != null && viewConfig.RootGroup != null)
            {
                LayoutGroup rootGroup = (LayoutGroup)viewConfig.RootGroup;
                DockLayoutManager uiLayoutManager = (DockLayoutManager)viewConfig.DockLayoutManager;
                // The body is queued on the manager's dispatcher at Send priority rather than run
                // inline, so it executes after this call returns; any exception inside is logged
                // and swallowed, never reaching the caller.
                uiLayoutManager.Dispatcher.BeginInvoke(new Action(() => //The view does not finish loading. 
                {
                    try
                    {
                        LayoutPanel extraFieldsPanel;
                        // Without a panel name, the view config's own ExtraFieldsPanel is used;
                        // otherwise the panel is looked up by name in the layout. Whether that
                        // panel exists decides which branch below runs.
                        if (string.IsNullOrEmpty(panelName))
                            extraFieldsPanel = (LayoutPanel)viewConfig.ExtraFieldsPanel;
                        else
                            extraFieldsPanel = (LayoutPanel)uiLayoutManager.GetItem(panelName);
                        if (extraFieldsPanel == null)
                        {
                            // i counts only panels created in this pass, so the first new panel
                            // docks to the right of the root group and each later one docks below
                            // the previous new panel. Example: tables A, B and C with none present
                            // give A right of root, B under A and C under B; if A already exists,
                            // B becomes the first new panel and docks right.
                            int i = 1;
                            LayoutPanel prevPanel = null;
                            if (DataContext.SingleExtraTables != null)
                            {
                                foreach (RalnoRa.Entities.ExtraFieldsTable table in DataContext.SingleExtraTables)
                                {
                                    // Panels are named from the table Guid through
                                    // DevEx22LayoutPanelNameRestrictions, so a table always maps
                                    // to the same panel name and an existing panel is reused
                                    // rather than duplicated.
                                    LayoutPanel panel = (LayoutPanel)uiLayoutManager.GetItem(DevEx22LayoutPanelNameRestrictions.GetPanelNameFromGuid(table.Guid));
                                    if (panel == null)
                                    {
                                        LayoutPanel tmpExtraPanel = CreateExtraFieldsPanel(table);
                                        DevEx22LayoutPanelNameRestrictions.SetNameFromGuid(tmpExtraPanel, table.Guid);
                                        // This tag marks the panel as belonging to an extra table;
                                        // ClearDeletedExtraTablePanels only prunes panels that
                                        // carry it.
                                        tmpExtraPanel.Tag = "ExtraTablePanel";
                                        uiLayoutManager.DockController.Insert(rootGroup, tmpExtraPanel, rootGroup.Items.Count);
                                        if (i == 1)
                                        {
                                            uiLayoutManager.DockController.Dock(tmpExtraPanel, rootGroup, DevExpress.Xpf.Layout.Core.DockType.Right);
                                        }
                                        else
                                        {
                                            uiLayoutManager.DockController.Dock(tmpExtraPanel, prevPanel, DevExpress.Xpf.Layout.Core.DockType.Bottom);
                                        }
                                        // Each new panel is activated in turn, so the most
                                        // recently created one stays active until the final
                                        // activation below.
                                        uiLayoutManager.LayoutController.Activate(tmpExtraPanel);
                                        prevPanel = tmpExtraPanel;
                                        i++;
                                    }
                                    else if (panel.Visibility != Visibility.Visible)
                                    {
                                        // A hidden panel whose table is still in the list is
                                        // simply shown again.
                                        panel.Visibility = Visibility.Visible;
                                    }
                                }
                            }

                            if (DataContext.ExtraFieldsTables != null)
                            {
                                foreach (RalnoRa.Entities.ExtraFieldsTable table in DataContext.ExtraFieldsTables)
                                {
                                    // Removes panels of single-registry tables that are no longer
                                    // in SingleExtraTables; multiple-registry tables are left to
                                    // CreateMutipleExtraTablePanels.
                                    if (!table.AllowMultipleRegistries && !DataContext.SingleExtraTables.Contains(table))
                                    {
                                        LayoutPanel panel = (LayoutPanel)uiLayoutManager.GetItem(DevEx22LayoutPanelNameRestrictions.GetPanelNameFromGuid(table.Guid));
                                        if (panel != null)
                                        {
                                            uiLayoutManager.DockController.RemovePanel(panel);
                                        }
                                    }
                                }
                            }

                            // Finally activates the first visible item in manager order, so
                            // activation does not stay on the last panel created above.
                            BaseLayoutItem lastActiveItem = uiLayoutManager.GetItems().FirstOrDefault(x => x.IsVisible);
                            if (lastActiveItem != null)
                            {
                                uiLayoutManager.LayoutController.Activate(lastActiveItem);
                            }
                        }
                        else
                        {
                            // The extra-fields panel exists, so it is filled with the
                            // ExtraFieldsLayout ScrollViewer template and bound to the data
                            // context; no per-table panels are built in this branch.
                            ResourceDictionary dict = new ResourceDictionary();
                            dict.Source = new Uri("/RalnoRa.GC;component/DataTemplates/EntityExtraFieldsTemplate.xaml", UriKind.RelativeOrAbsolute);
                            if (dict.Contains("ExtraFieldsLayout"))
                            {
                                System.Windows.Controls.ScrollViewer resourcesram = (System.Windows.Controls.ScrollViewer)dict["ExtraFieldsLayout"];
                                extraFieldsPanel.Content = resourcesram;
                                extraFieldsPanel.DataContext = DataContext;
                                extraFieldsPanel.Tag = "ExtraFieldsLayout";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }), DispatcherPriority.Send);
            }
        }

        public static void ClearSingleExtraTablePanels(RalnoRa.Framework.IViewConfig viewConfig, RalnoRa.Framework.IEntityExtraFieldData DataContext)
        {
            // Runs synchronously, unlike the create methods. It removes every panel whose table
            // has AllowMultipleRegistries false, whether or not that table is in
            // SingleExtraTables; ClearMultipleExtraTablePanels handles the other set. DataContext
            // must be non-null.
            if (viewConfig != null && viewConfig.DockLayoutManager != null && viewConfig.RootGroup != null)
            {
                DockLayoutManager uiLayoutManager = (DockLayoutManager)viewConfig.DockLayoutManager;

                if (DataContext.ExtraFieldsTables != null)
                {
                    foreach (RalnoRa.Entities.ExtraFieldsTable table in DataContext.ExtraFieldsTables)
                    {
                        if (!table.AllowMultipleRegistries)
                        {
                            LayoutPanel panel = (LayoutPanel)uiLayoutManager.GetItem(DevEx22LayoutPanelNameRestrictions.GetPanelNameFromGuid(table.Guid));
                            if (panel != null)
                            {
                                uiLayoutManager.DockController.RemovePanel(panel);
                            }
                        }
                    }
                }
            }
        }

        public static LayoutPanel CreateExtraFieldsPanel(object DataContext)
        {
            // Returns a LayoutPanel from the ExtraFieldsPanel template bound to the given object,
            // or null when the template lacks that key; above, it is called with an
            // ExtraFieldsTable as the data context.
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("/RalnoRa.GC;component/DataTemplates/EntityExtraFieldsTemplate.xaml", UriKind.RelativeOrAbsolute);
            if (dict.Contains("ExtraFieldsPanel"))
            {
                LayoutPanel resources = (LayoutPanel)dict["ExtraFieldsPanel"];
                resources.DataContext = DataContext;
                return resources;
            }
            return null;
        }

        public static void CreateMutipleExtraTablePanels(RalnoRa.Framework.IViewConfig viewConfig, RalnoRa.Framework.IEntityExtraFieldData DataContext)
        {
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("/RalnoRa.GC;component/DataTemplates/EntityExtraFieldsTemplate.xaml", UriKind.RelativeOrAbsolute);

            // viewConfig, its manager and its root group are cast without null checks here, so all
            // three must be present.
            LayoutGroup rootGroup = (LayoutGroup)viewConfig.RootGroup;
            DockLayoutManager uiLayoutManager = (DockLayoutManager)viewConfig.DockLayoutManager;
            // Queued at Send priority on the manager's dispatcher; there is no try/catch, so an
            // exception here surfaces on the dispatcher instead of being logged.
            uiLayoutManager.Dispatcher.BeginInvoke(new Action(() =>
            {
                // All multiple-registry tables share one TabbedGroup named "MultipleExtraFields".
                // It is created and docked right of the root group on first use, and made visible
                // again if it is hidden.
                TabbedGroup extraFieldsGroup = (TabbedGroup)uiLayoutManager.GetItem("MultipleExtraFields");
                if (extraFieldsGroup == null)
                {
                    extraFieldsGroup = new TabbedGroup();
                    extraFieldsGroup.Name = "MultipleExtraFields";
                    extraFieldsGroup.Caption = RalnoRa.Utils.Localization.Language.Translate(35604);
                    uiLayoutManager.DockController.Dock(extraFieldsGroup, rootGroup, DevExpress.Xpf.Layout.Core.DockType.Right);
                    uiLayoutManager.DockController.Insert(rootGroup, extraFieldsGroup, rootGroup.Items.Count);
                }
                else if (extraFieldsGroup.Visibility != Visibility.Visible)
                {
                    extraFieldsGroup.Visibility = Visibility.Visible;
                }

                if (DataContext.MultipleExtraTables != null)
                {
                    foreach (RalnoRa.Entities.ExtraFieldsTable table in DataContext.MultipleExtraTables)
                    {
                        LayoutPanel panel = (LayoutPanel)uiLayoutManager.GetItem(DevEx22LayoutPanelNameRestrictions.GetPanelNameFromGuid(table.Guid));
                        // A new panel is built when none exists. Otherwise the existing panel
                        // keeps its view and view model: the view gets SetViewClosureRequest, the
                        // view model is linked to the owner again, and a hidden panel is also made
                        // visible.
                        if (panel == null)
                        {
                            // Each table gets its own ExtraFieldsViewModel, linked to the owner
                            // through LinkTo with the EntityKeysValues and LinkingEntityKeysValues
                            // names; DataContext must be a ViewModelBase, or the as-cast yields
                            // null and the call throws.
                            GC.Core.ViewModel.ExtraFieldsViewModel vm = new GC.Core.ViewModel.ExtraFieldsViewModel(DataContext, table);
                            ((DataContext as RalnoRa.Framework.ViewModelBase)).LinkTo(vm, "EntityKeysValues", "LinkingEntityKeysValues");
                            Views.ExtraFieldsView viewResource = new GC.Views.ExtraFieldsView(vm);
                            LayoutPanel ExtraFieldsPanel = new LayoutPanel();
                            DevEx22LayoutPanelNameRestrictions.SetNameFromGuid(ExtraFieldsPanel, table.Guid);
                            ExtraFieldsPanel.Caption = table.Description;
                            ExtraFieldsPanel.Content = viewResource;
                            ExtraFieldsPanel.DataContext = vm;
                            ExtraFieldsPanel.Tag = "ExtraTablePanel";
                            extraFieldsGroup.Add(ExtraFieldsPanel);
                        }
                        else if (panel.Visibility != Visibility.Visible)
                        {
                            ((panel.Content as Views.ExtraFieldsView)).SetViewClosureRequest();
                            ((DataContext as RalnoRa.Framework.ViewModelBase)).LinkTo(((panel.DataContext as RalnoRa.GC.Core.ViewModel.ExtraFieldsViewModel)), "EntityKeysValues", "LinkingEntityKeysValues");
                            panel.Visibility = Visibility.Visible;
                        }
                        else if (panel.Visibility == Visibility.Visible)
                        {
                            ((panel.Content as Views.ExtraFieldsView)).SetViewClosureRequest();
                            ((DataContext as RalnoRa.Framework.ViewModelBase)).LinkTo(((panel.DataContext as RalnoRa.GC.Core.ViewModel.ExtraFieldsViewModel)), "EntityKeysValues", "LinkingEntityKeysValues");
                        }
                    }
                }
                if (DataContext.ExtraFieldsTables != null)
                {
                    foreach (RalnoRa.Entities.ExtraFieldsTable table in DataContext.ExtraFieldsTables)
                    {
                        uiLayoutManager.GetItems();
                        // Removes panels of multiple-registry tables that are missing from
                        // MultipleExtraTables; when MultipleExtraTables is null, this removal is
                        // skipped entirely.
                        if (table.AllowMultipleRegistries &&
                            DataContext.MultipleExtraTables != null && !DataContext.MultipleExtraTables.Contains(table))
                        {
                            LayoutPanel panel = (LayoutPanel)uiLayoutManager.GetItem(DevEx22LayoutPanelNameRestrictions.GetPanelNameFromGuid(table.Guid));
                            if (panel != null)
                            {
                                uiLayoutManager.DockController.RemovePanel(panel);
                            }
                        }
                    }
                }
            }), DispatcherPriority.Send);
        }

        public static void ClearMultipleExtraTablePanels(RalnoRa.Framework.IViewConfig viewConfig, RalnoRa.Framework.IEntityExtraFieldData DataContext)
        {
            // Synchronous counterpart to ClearSingleExtraTablePanels for tables with
            // AllowMultipleRegistries true; it returns silently if any input is null, and removes
            // only the table panels, not the MultipleExtraFields group.
            if (viewConfig != null && viewConfig.DockLayoutManager != null && viewConfig.RootGroup != null && DataContext != null)
            {
                DockLayoutManager uiLayoutManager = (DockLayoutManager)viewConfig.DockLayoutManager;

                if (DataContext.ExtraFieldsTables != null)
                {
                    foreach (RalnoRa.Entities.ExtraFieldsTable table in DataContext.ExtraFieldsTables)
                    {
                        if (table.AllowMultipleRegistries)
                        {
                            LayoutPanel panel = (LayoutPanel)uiLayoutManager.GetItem(DevEx22LayoutPanelNameRestrictions.GetPanelNameFromGuid(table.Guid));
                            if (panel != null)
                            {
                                uiLayoutManager.DockController.RemovePanel(panel);
                            }
                        }
                    }
                }
            }
        }

        public static void ClearDeletedExtraTablePanels(RalnoRa.Framework.IViewConfig viewConfig, RalnoRa.Framework.IEntityExtraFieldData DataContext)
        {
            // viewConfig must be non-null; DataContext may be null, in which case no panel passes
            // the check below and nothing is removed.
            LayoutGroup rootGroup = (LayoutGroup)viewConfig.RootGroup;
            DockLayoutManager uiLayoutManager = (DockLayoutManager)viewConfig.DockLayoutManager;

            var panels = uiLayoutManager.GetItems();
            // Scans every layout item in the manager, not just those under the root group.
            foreach (var item in panels)
            {
                if (item is LayoutPanel)
                {
                    var panel = item as LayoutPanel;
                    // Only panels tagged "ExtraTablePanel" are candidates; both extra-table create
                    // methods set this tag.
                    if (panel.Tag != null && panel.Tag.Equals("ExtraTablePanel") && DataContext != null && DataContext.ExtraFieldsTables != null)
                    {
                        Guid tableGuid;
                        // Panels whose name does not decode back to a Guid are left alone.
                        if (DevEx22LayoutPanelNameRestrictions.TryGetGuidFromName(panel, out tableGuid))
                        {
                            // table.Guid is compared as a string with Guid.ToString(), which gives
                            // the lowercase hyphenated form; a panel is removed only when no table
                            // in ExtraFieldsTables matches it.
                            RalnoRa.Entities.ExtraFieldsTable extraTable = DataContext.ExtraFieldsTables.FirstOrDefault(x => x.Guid == tableGuid.ToString());
                            if (extraTable == null)
                            {
                                uiLayoutManager.DockController.RemovePanel(panel);
                            }
                        }
                    }
                }
            }
        }

        public static bool CanRestoreLayout(this DockLayoutManager layoutManager, RalnoRa.Framework.EntityModelSettings layoutSettings)
        {
            // Returns false when either argument is null. Otherwise the layout can be restored
            // only if every panel name now in the manager also appears in the saved list, while
            // saved names absent from the manager are allowed. Example: manager A, B, C against
            // saved A, B gives one new name, C, so false; manager A, B against saved A, B, D gives
            // true.
            if (layoutManager != null && layoutSettings != null)
            {

                List<string> layoutPanelNamesOfManager = layoutManager.GetPanelsName();
                List<string> settingPanleNames = layoutSettings.SavedPanels;


                // Check for non-existing controls, no new controls allowed
                int newControls = layoutPanelNamesOfManager.Except(settingPanleNames).Count();
                if (newControls > 0)
                    return false;

                return true;
            }
            return false;
        }

        public static DispatcherOperation RestoreLayout(DockLayoutManager uiLayoutManager, RalnoRa.Framework.ViewModelBase viewModel, RalnoRa.Framework.LoadSettingsMode loadMode, RalnoRa.Framework.EntityModelSettings defaultSettings, bool useViewId = false, string SettingsViewId = null)
        {
            // The whole restore runs as a Send-priority dispatcher operation, which is returned so
            // callers can wait on it or chain to it.
            return uiLayoutManager.Dispatcher.BeginInvoke(new Action(() =>
            {
                RalnoRa.Framework.EntityModelSettings layoutSettings;
                // RestoreDefault uses the supplied defaults; every other mode loads the stored
                // settings for the view model, optionally by view id.
                if (loadMode == RalnoRa.Framework.LoadSettingsMode.RestoreDefault)
                {
                    layoutSettings = defaultSettings;
                }
                else
                {
                    layoutSettings = RalnoRa.Framework.EntityModelSettings.Load(viewModel, useViewId, SettingsViewId);
                }
                // Outside RestoreDefault and LayoutOnly, the reports group is docked and its
                // report panels are rebuilt first, so those panels are already in the manager when
                // CanRestoreLayout compares names.
                if (loadMode != RalnoRa.Framework.LoadSettingsMode.RestoreDefault && loadMode != RalnoRa.Framework.LoadSettingsMode.LayoutOnly)
                {
                    TabbedGroup reportsGroup = Utils.CreateAndDockReportsGroup(ref uiLayoutManager, viewModel);
                    Utils.GenerateAllReports(viewModel, reportsGroup);
                }
                // RestoreDefault skips the name check, but the stream is still applied only when
                // settings are present.
                if (CanRestoreLayout(uiLayoutManager, layoutSettings) || loadMode == RalnoRa.Framework.LoadSettingsMode.RestoreDefault)
                {
                    if (layoutSettings != null)
                    {
                        // The saved layout is a Base64 string decoded into memory. A malformed
                        // string throws from Convert before the try block, while any exception
                        // from RestoreLayoutFromStream is swallowed.
                        MemoryStream stream = new MemoryStream(Convert.FromBase64String(layoutSettings.LayoutManagerString));
                        stream.Seek(0, SeekOrigin.Begin);
                        try
                        {
                            uiLayoutManager.RestoreLayoutFromStream(stream);
                        }
                        catch
                        {
                        }
                    }
                }
                // After a default restore, the extra-fields panel is reopened, the reports group
                // is ensured and bound, and the report list is cleared, so no previously chosen
                // reports remain.
                if (loadMode == RalnoRa.Framework.LoadSettingsMode.RestoreDefault)
                {
                    BaseLayoutItem panel = uiLayoutManager.GetItem(Utils.ExtraFieldsPanelName);
                    if (panel != null)
                    {
                        panel.Closed = false;
                    }
                    Utils.CreateAndDockReportsGroup(ref uiLayoutManager, viewModel);
                    viewModel.ReportSettings.EntityReports.Clear();
                }

                // Panels are locked last, after any layout has been applied, when the current
                // user's preference asks for it.
                if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.LockViewPanels)
                {
                    uiLayoutManager.LockPanels();
                }
            }), DispatcherPriority.Send);
        }

        public static void SaveViewSettings(DockLayoutManager layoutManager, RalnoRa.Framework.ViewModelBase viewModel, string layoutSettings, bool useViewId = false, string settingViewId = null)
        {
            // Nadie gusta de perder los paneles del usuario, por default no se guardarran, sin embargo se dejara la opcion para cuando el usuario principal tenga alguna plantilla generica

            if (!RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.LockViewPanels)
            {
                // Stores the layout string with the current panel names and count; those names are
                // what CanRestoreLayout later compares against. Nothing is saved while the
                // LockViewPanels preference is on.
                List<string> panelNames = layoutManager.GetPanelsName();
                int itemCount = layoutManager.GetPanelsCount();
                RalnoRa.Framework.EntityModelSettings.Save(viewModel, layoutSettings, panelNames, itemCount, useViewId, settingViewId);
            }
        }

        /// <summary>
        /// Name looked up when a default restore reopens the extra-fields panel.
        /// </summary>
        public static readonly string ExtraFieldsPanelName = "uiExtraFieldsPanel";
        /// <summary>
        /// Name by which CreateAndDockReportsGroup finds an already docked reports group.
        /// </summary>
        public static readonly string ReportsGroupName = "ReportsPanel";

        /// <summary>
        /// Maps a column's value type to a DevExpress editor settings type, with int and decimal
        /// both mapping to SpinEditSettings. Lookup is by exact type, so unlisted types, including
        /// nullable forms, have no entry and need TryGetValue or ContainsKey.
        /// </summary>
        public static Dictionary<Type, Type> ExtraFieldColumnSettings = new Dictionary<Type, Type>
        { { typeof(string), typeof(DevExpress.Xpf.Editors.Settings.TextEditSettings) }, { typeof(int), typeof(DevExpress.Xpf.Editors.Settings.SpinEditSettings) }, { typeof(decimal), typeof(DevExpress.Xpf.Editors.Settings.SpinEditSettings) }, { typeof(bool), typeof(DevExpress.Xpf.Editors.Settings.CheckEditSettings) }, { typeof(DateTime), typeof(DevExpress.Xpf.Editors.Settings.DateEditSettings) } };

        /// <summary>
        /// Translates each of the eight WinForms DialogResult values to the same-named value of the
        /// application's own DialogResult enum.
        /// </summary>
        public static Dictionary<System.Windows.Forms.DialogResult, RalnoRa.GC.Core.ViewModel.DialogResult> DialogResultMapping = new Dictionary<System.Windows.Forms.DialogResult, RalnoRa.GC.Core.ViewModel.DialogResult>
        {
            { System.Windows.Forms.DialogResult.Abort, RalnoRa.GC.Core.ViewModel.DialogResult.Abort },
            { System.Windows.Forms.DialogResult.Cancel, RalnoRa.GC.Core.ViewModel.DialogResult.Cancel },
            { System.Windows.Forms.DialogResult.Ignore, RalnoRa.GC.Core.ViewModel.DialogResult.Ignore },
            { System.Windows.Forms.DialogResult.No, RalnoRa.GC.Core.ViewModel.DialogResult.No },
            { System.Windows.Forms.DialogResult.None, RalnoRa.GC.Core.ViewModel.DialogResult.None },
            { System.Windows.Forms.DialogResult.OK, RalnoRa.GC.Core.ViewModel.DialogResult.OK },
            { System.Windows.Forms.DialogResult.Retry, RalnoRa.GC.Core.ViewModel.DialogResult.Retry },
            { System.Windows.Forms.DialogResult.Yes, RalnoRa.GC.Core.ViewModel.DialogResult.Yes }
        };

        #region Reports
        private static void GenerateAllReports(RalnoRa.Framework.ViewModelBase viewModel, TabbedGroup reportsGroup)
        {
            // The factory is bound to the view model, the report view-model creator and the target
            // group; clearing the group's items next means each call rebuilds every report panel
            // from the settings list.
            EntityReportFactory reportFactory = new EntityReportFactory(viewModel,
                                            RalnoRa.Utils.ReportViewModelFactory.CreateReportViewModel, reportsGroup);
            ((LayoutGroup)reportsGroup).Items.Clear();

            // Reports that fail are collected here by type or by Guid and removed from the
            // settings after the loop, so the indexed loop is not shifted while it runs.
            List<Type> types = new List<Type>();
            List<string> guids = new List<string>();
            for (int i = 0; i < viewModel.ReportSettings.EntityReports.Count; i++)
            {
                RalnoRa.Entities.EntityReport item = viewModel.ReportSettings.EntityReports[i];
                // Default reports and charts are created from their CLR type and dynamic ones from
                // their stored Guid; entries of any other GCReportType are skipped.
                if (item.GCReportType == GCReportType.DefaultReport || item.GCReportType == GCReportType.DefaultChart)
                {
                    try
                    {
                        reportFactory.GenerateReport(viewModel, item.ReportType, item.GCReportType, item.CreationMode);
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged, reported to the user with the report's type name,
                        // and remembered so the entry is dropped from the settings.
                        Log.Write(ex);
                        Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Information,
                            RalnoRa.Utils.Localization.Language.Translate(35605),
                            RalnoRa.Utils.Localization.Language.Translate(35606) + item.ReportType.Name);

                        types.Add(item.ReportType);
                    }
                }
                else if (item.GCReportType == GCReportType.DynamicReport || item.GCReportType == GCReportType.DynamicChart)
                {
                    try
                    {
                        reportFactory.GenerateReport(viewModel, item.ReportGuid, item.GCReportType, item.CreationMode);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Information,
                            RalnoRa.Utils.Localization.Language.Translate(35605),
                            RalnoRa.Utils.Localization.Language.Translate(35606) + item.ReportGuid);

                        guids.Add(item.ReportGuid);
                    }
                }
            }

            if (types.Count > 0)
            {
                for (int i = 0; i < types.Count; i++)
                {
                    Type reportType = types[i];
                    // Removes every entry with that report type, not only the one that failed;
                    // entries without a type are skipped. Example: two entries for the same type,
                    // one of which fails, leave neither in the list.
                    viewModel.ReportSettings.EntityReports.RemoveAll(x => x.ReportType != null && x.ReportType.Equals(reportType));
                }
            }

            if (guids.Count > 0)
            {
                for (int i = 0; i < guids.Count; i++)
                {
                    string reportGuid = guids[i];
                    // Entries with a null ReportGuid, such as type-based reports, are skipped.
                    viewModel.ReportSettings.EntityReports.RemoveAll(x => x.ReportGuid != null && x.ReportGuid.Equals(reportGuid));
                }
            }
        }

        #endregion

        public static List<int> GetDataRowHandles(GridControl gridControl)
        {
            List<int> rowHandles = new List<int>();
            // Invoke runs the walk synchronously on the grid's dispatcher, so this can be called
            // from another thread and the list is complete when it returns.
            gridControl.Dispatcher.Invoke(new Action(() =>
            {
                // Visits visible rows in display order. Data rows are added directly; an expanded
                // group adds nothing itself because its children appear as later visible rows,
                // while a collapsed group has its hidden rows pulled in through
                // GetDataRowHandlesInGroup. Example: group G with rows r1 and r2 yields r1, r2
                // whether G is expanded or collapsed.
                for (int i = 0; i < gridControl.VisibleRowCount; i++)
                {
                    int rowHandle = gridControl.GetRowHandleByVisibleIndex(i);
                    if (gridControl.IsGroupRowHandle(rowHandle))
                    {
                        if (!gridControl.IsGroupRowExpanded(rowHandle))
                        {
                            rowHandles.AddRange(GetDataRowHandlesInGroup(gridControl, rowHandle));
                        }
                    }
                    else
                    {
                        rowHandles.Add(rowHandle);
                    }
                }
            }));
            return rowHandles;
        }

        public static List<int> GetDataRowHandlesInGroup(GridControl gridControl, int groupRowHandle)
        {
            List<int> rowHandles = new List<int>();
            // Walks the group's children depth first and descends into nested groups regardless of
            // whether they are expanded, so every data row under the group is returned. It reads
            // the grid directly, so it must run on the grid's thread; GetDataRowHandles calls it
            // inside its Invoke.
            for (int i = 0; i < gridControl.GetChildRowCount(groupRowHandle); i++)
            {
                int rowHandle = gridControl.GetChildRowHandle(groupRowHandle, i);
                if (gridControl.IsGroupRowHandle(rowHandle))
                {
                    rowHandles.AddRange(GetDataRowHandlesInGroup(gridControl, rowHandle));
                }
                else
                {
                    rowHandles.Add(rowHandle);
                }
            }
            return rowHandles;
        }

        /// <summary> 
        /// Indica si la ventana solicitada por tipo ya se encuentra abierta
        /// </summary> 
        /// <typeparam name="T"></typeparam> 
        public static bool IsWindowOpen<T>(Type type) where T : Window
        {
            // Requires a current WPF Application. A window matches only when its runtime type
            // equals the given type exactly, so windows of a derived type are not counted.
            return Application.Current.Windows.OfType<T>().Any(w => w.GetType() == type);
        }

        /// <summary> 
        /// Indica si la ventana solicitada por nombre ya se encuentra abierta 
        /// </summary> 
        /// <typeparam name="T"></typeparam> 
        public static bool IsWindowOpen<T>(string name) where T : Window
        {
            // With a null or empty name, any open window of type T counts; otherwise the window's
            // Name must equal the given name exactly, which is a case-sensitive comparison.
            if (!string.IsNullOrEmpty(name))
            {
                return Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
            }
            else
            {
                return Application.Current.Windows.OfType<T>().Any();
            }
        }
        #endregion //Methods
    }
}
