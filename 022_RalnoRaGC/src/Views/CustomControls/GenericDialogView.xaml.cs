/*
 * Shows any element inside a modal window with OK and Cancel buttons. The element is added to the
 * main grid, and its DataContext becomes the window's, so its bindings keep working. Options cover
 * the title, tool window style, shortcut keys, resizing and hiding Cancel. SetExtraControls adds
 * elements to a separate ExtraControls panel.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.CustomControls
{
    public partial class GenericDialogView : DXWindow
    {
		Action<DXWindow> _ok_button;
		Action<DXWindow> _cancel_button;
		
        public GenericDialogView(FrameworkElement content, string title, Action<DXWindow> ok_button = null, Action<DXWindow> cancel_button = null, DXToolWindowStyle dxToolWindowStyle = null, bool useShortcutKeyManager = true, bool hideCancelButton = false, bool resizable = false)
        {
            if (title != null)
                Title = title;
            ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize;

            _ok_button = ok_button;
            _cancel_button = cancel_button;

            new DXToolWindow(this, dxToolWindowStyle ?? new DXToolWindowStyle());

            if (useShortcutKeyManager)
            {
                PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            }

            // The DataContext is copied before InitializeComponent, so XAML bindings resolve
            // against the content's context from the start.
            if (content != null)
            {
                DataContext = content.DataContext;
            }

            InitializeComponent();
            if (content != null)
            {
                MainGrid.Children.Add(content);
            }

            if (hideCancelButton)
            {
                HideButtonCancel();
            }
        }

        /// <summary>
        /// A supplied callback replaces the default close, so the dialog stays open unless the
        /// callback sets DialogResult or closes the window it is given.
        /// </summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            if (_ok_button != null) { _ok_button(this); }
            else { DialogResult = true; }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (_cancel_button != null) { _cancel_button(this); }
            else { DialogResult = false; }
        }

        /// <summary>
        /// Opens the window modally and returns its DialogResult once it closes.
        /// </summary>
        public bool? Show()
        {
            return ShowDialog();
        }

        public Action<DXWindow> Ok_button { get => _ok_button; set => _ok_button = value; }
        public Action<DXWindow> Cancel_button { get => _cancel_button; set => _cancel_button = value; }

        /// <summary>
        /// Removing the OK margin lets OK take the place the collapsed Cancel button leaves.
        /// </summary>
        public void HideButtonCancel()
        {
            OK_Button.Margin = new Thickness(0);
            Cancel_Button.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Passing null empties the panel. A non-null element is added after any already there.
        /// </summary>
        public void SetExtraControls(FrameworkElement fe)
        {
            if (fe != null) { ExtraControls.Children.Add(fe); }
            else { ExtraControls.Children.Clear(); }
        }
    }
}
