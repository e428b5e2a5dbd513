using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using DevExpress.Xpf.Docking;

using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.UI.Utils
{
    public static class Utils
    {

        /// <summary>
        /// Process UI tasks.
        /// </summary>
        /// <remarks>
        /// Used to resolve Message locking the UI thread.
        /// </remarks>
        public static void ProcessUITasks()
        {
            // Runs a nested message loop until the queue reaches ContextIdle. Pending render and
            // input work is processed before the method returns.
            DispatcherFrame frame = new DispatcherFrame();
            // The second priority argument is passed as the callback's parameter, so the
            // Background priority is the one that takes effect.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(parameter =>
            {
                frame.Continue = false;
                return null;
            }), DispatcherPriority.ContextIdle);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Checks whether a window of the given type is open.
        /// </summary>
        /// <typeparam name="T">Window type.</typeparam>
        /// <param name="type">Exact window type to look for.</param>
        public static bool IsWindowOpen<T>(Type type) where T : Window
        {
            // T narrows the search and type must match exactly, so subclasses of type do not
            // count.
            return System.Windows.Application.Current.Windows.OfType<T>().Any(w => w.GetType() == type);
        }

        /// <summary>
        /// The FocusNext method sets the focus on the next (or previous on shift down) 
        /// focusable UIElement in the VisualTree
        /// </summary>
        public static void FocusNext()
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            // When no UIElement has keyboard focus, nothing happens. The direction is always Next,
            // whatever the Shift key state.
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
            if (keyboardFocus != null)
            {
                keyboardFocus.MoveFocus(tRequest);
            }
        }

        public static readonly string ExtraFieldsPanelName = "uiExtraFieldsPanel";
        public static readonly string ReportsGroupName = "ReportsPanel";

        /// <summary>
        /// Dictionary that represents the mapping between property type and DevExpress editor types.
        /// </summary>
        public static Dictionary<Type, Type> ExtraFieldColumnSettings = new Dictionary<Type, Type>
            {
                { typeof(string), typeof(DevExpress.Xpf.Editors.Settings.TextEditSettings) },
                { typeof(int), typeof(DevExpress.Xpf.Editors.Settings.SpinEditSettings) },
                { typeof(decimal), typeof(DevExpress.Xpf.Editors.Settings.SpinEditSettings) },
                { typeof(bool), typeof(DevExpress.Xpf.Editors.Settings.CheckEditSettings) },
                { typeof(DateTime), typeof(DevExpress.Xpf.Editors.Settings.DateEditSettings) },
            };

        /// <summary>
        /// Dictionary that represents the mapping between IGC System.Forms.DialogResult and RalnoRa Core DialogResult.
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
             { System.Windows.Forms.DialogResult.Yes, RalnoRa.GC.Core.ViewModel.DialogResult.Yes },
        };

        /// <summary>
        /// Creates a report tabbed docking panel group, binds its datacontext to the viewmodel and adds it to the layout manager.
        /// </summary>
        /// <param name="uiLayoutManager"></param>
        /// <param name="dataContext"></param>
        /// <returns></returns>
        public static TabbedGroup CreateAndDockReportsGroup(ref DockLayoutManager uiLayoutManager, RalnoRa.Framework.ViewModelBase dataContext)
        {
            TabbedGroup rptGroup = null;

            if (uiLayoutManager != null)
            {
                //Create reports group template
                System.Windows.ResourceDictionary tab = new System.Windows.ResourceDictionary();
                // Each call loads a new dictionary, so each call gets its own group instance from
                // it.
                tab.Source = new Uri("/RalnoRa.GC;component/DataTemplates/ReportTemplates.xaml", UriKind.RelativeOrAbsolute);

                // If the key is missing, null is returned and nothing is docked.
                if (tab.Contains("EntityReportsGroup"))
                {
                    rptGroup = (TabbedGroup)tab["EntityReportsGroup"];
                    rptGroup.DataContext = dataContext;

                    uiLayoutManager.DockController.Dock(rptGroup);
                }
            }

            return rptGroup;
        }


        /// <summary>
        /// Helper to inspect at design time.
        /// </summary>
        public static class DesignMode
        {
            private static bool? _isInDesignMode;

            public static bool IsInDesignMode
            {
                get
                {
                    // Computed once and cached. The default metadata value is true only inside a
                    // designer.
                    if (!_isInDesignMode.HasValue)
                    {
                        var prop = DesignerProperties.IsInDesignModeProperty;
                        _isInDesignMode
                            = (bool)DependencyPropertyDescriptor
                                .FromProperty(prop, typeof(FrameworkElement))
                                .Metadata.DefaultValue;
                    }

                    return _isInDesignMode.Value;
                }
            }
        }

        /// <summary>
        /// Regex to validate a string with multiple email addresses.
        /// </summary>
        public const string UIRegex_MultipleEmails = @"(#_)?(([a-zA-Z0-9_\-\.\+]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,5}){1,25})+([;.](([a-zA-Z0-9_\-\.\+]+)@([a-zA-Z0-9_\-\.\+]+)\.([a-zA-Z]{2,5}){1,25})+)*";
        /// <summary>
        /// Has no anchors, so a match anywhere inside the string succeeds.
        /// </summary>
        public const string UIRegex_SingleEmail = @"(([a-zA-Z0-9_\-\.\+]+)@\w+([-.]\w+)*\.\w+([-.]\w+)*)";
    }
}
