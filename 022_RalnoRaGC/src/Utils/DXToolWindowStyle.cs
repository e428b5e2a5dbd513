/*
 * Holds the settings that DXToolWindow applies: window style, icon, which caption buttons remain,
 * Topmost and owner, with defaults set in the constructor. The startup location is not stored; it
 * is derived from whether Owner is set. SetOwner fills an empty Owner by preferring a visible
 * waiting dialog, then the active window, then the context or main window. It must run before
 * DXToolWindow reads WindowStartupLocation for the location to reflect the found owner.
 */
using System;
using System.Linq;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Utils.NotifyMessage;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Style settings that DXToolWindow applies to a DXWindow.
    /// </summary>
    public class DXToolWindowStyle
    {
        /// <summary>
        /// These defaults also serve as reference values, because DXToolWindow changes caption
        /// buttons only when a setting differs from them.
        /// </summary>
        public Boolean DefaultMinimize => false;
        public Boolean DefaultMaximize => false;
        public Boolean DefaultCloseButton => true;
        public string DefaultIconPath => "/Images/XD_icon16.png";
        public UriKind DefaultIconPathType => UriKind.RelativeOrAbsolute;

        /// <summary>
        /// window_startup_location= if is not possible to find owner location = WindowStartupLocation.CenterScreen (AvalonEdit and others are not wpf control and so WPF OWNER search do not work)
        /// </summary>
        public DXToolWindowStyle()
        {
            this.WindowStyle = WindowStyle.ToolWindow;
            this.IconPath = DefaultIconPath;
            this.IconPathType = DefaultIconPathType;
            this.Minimize = DefaultMinimize;
            this.Maximize = DefaultMaximize;
            this.CloseButton = DefaultCloseButton;
            // Topmost starts as true; DXToolWindow clears it after the first content render of a
            // window that sizes to its content.
            this.Topmost = true;
        }
        
        #region properties

        public WindowStyle WindowStyle { get; set; }
        public string IconPath { get; set; }
        public UriKind IconPathType { get; set; }
        public bool Minimize { get; set; }
        public bool Maximize { get; set; }
        public Boolean CloseButton { get; set; }
        /// <summary>
        /// Topmost, TRUE by default
        /// </summary>
        public Boolean Topmost { get; set; }
        public Window Owner { get; set; }
        public WindowStartupLocation WindowStartupLocation
        {
            // CenterOwner with an owner and CenterScreen without one; the value follows Owner
            // whenever it changes.
            get => Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }
        #endregion

        /// <summary>
        /// Set owner only if owner was not entered
        /// </summary>
        public void SetOwner(Boolean findOwner=true)
        {
            // Nothing happens when Owner is already set or the call is off the UI thread, since
            // Application.Windows and IsActive belong to that thread.
            if (Owner == null && System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (!findOwner)
                {
                    SetMainWindowAsOwner();
                    return;
                }

                try
                {
                    // A visible waiting dialog wins over the active window. NotifyMessageWindow
                    // and TPAIngenicoCommunicationView are never used as owners; the main window
                    // is taken instead.
                    Owner = GetNonBlockingDialogOwner() ?? System.Windows.Application.Current.Windows
                        .OfType<Window>().FirstOrDefault(x => x.IsActive);

                    //Skip NotifyMessageWindow
                    if (Owner == null || Owner is NotifyMessageWindow || Owner is RalnoRa.GC.Views.TPAIngenicoCommunicationView)
                    {
                        SetMainWindowAsOwner();
                    }
                }
                catch
                {
                    // Any exception while searching also ends with the main window as owner.
                    SetMainWindowAsOwner();
                }
            }
        }

        private void SetMainWindowAsOwner()
        {
            try
            {
                // App.ContextWindow is tried first, then Application.MainWindow; if both throw,
                // Owner keeps its previous value.
                Owner = App.ContextWindow();
            }
            catch
            {
                try
                {
                    Owner = System.Windows.Application.Current.MainWindow;
                }
                catch
                {
                }
            }
        }

        private Window GetNonBlockingDialogOwner()
        {
            var dialogs = System.Windows.Application.Current.Windows
                .OfType<RalnoRa.GC.Utils.WaitingDialog.WaitingDialog>()
                .ToList<Window>();

            if (!dialogs.Any())
                return null;
            
            //Choose active dialog
            Window dialogOwner = GetFirstDialog<RalnoRa.GC.Utils.WaitingDialog.WaitingDialog>();

            return dialogOwner;

            // A dialog counts if it is active, visible, or loaded with Visibility set to Visible.
            // The first such dialog in Windows order is returned, or null if there is none.
            Window GetFirstDialog<T>() where T : Window =>
                dialogs.OfType<T>()
                    .FirstOrDefault(
                        w => w != null && (w.IsActive || w.IsVisible || (w.IsLoaded && w.Visibility == Visibility.Visible))
                    );
        }
    }
}
