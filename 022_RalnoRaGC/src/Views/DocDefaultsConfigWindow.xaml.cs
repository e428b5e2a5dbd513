/*
 * Dialog for editing document defaults, bound to the given TerminalViewModel. Enter moves focus to
 * the next control, and Shift+Enter in the notes adds a new line. The dialog closes with true only
 * when CanAddDocDefaultsConf allows it, through the apply button or Enter pressed on it. Escape or
 * exit closes it with false.
 */
using System.Windows;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    using System;
    using RalnoRa.GC.Utils;

    public partial class DocDefaultsConfigView
    {
        /// <summary>
        /// Serves as the data context and decides whether the dialog may close with a true result.
        /// </summary>
        TerminalViewModel _viewModel;

        public DocDefaultsConfigView(TerminalViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle { IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/documents.png", IconPathType = UriKind.Absolute });

            this.InitializeComponent();
            _viewModel = viewModel;

            this.DataContext = _viewModel;

            // The dialog opens with focus in the document box.
            CBDoc.Focus();
        }

        /// <summary>
        /// Shift+Enter appends a new line at the end of the notes, not at the caret, and moves the
        /// caret to the end. A null value counts as empty, so "abc" becomes "abc" followed by a new
        /// line.
        /// </summary>
        private void txtObservations_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.Shift)
            {
                var note = string.Empty;
                if(txtObservations.EditValue != null)
                    note = txtObservations.EditValue.ToString();

                txtObservations.EditValue = string.Format("{0}{1}", note, Environment.NewLine);
                txtObservations.SelectionStart = txtObservations.Text.Length;
                e.Handled = true;
            }
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter, and Shift+Enter in the notes, are left to the focused control and do not move focus.
            if (e.Key == Key.Enter && (Keyboard.Modifiers == ModifierKeys.Control
                || (Keyboard.Modifiers == ModifierKeys.Shift && txtObservations.IsKeyboardFocusWithin)))
                return;
            
            // The focused element is read before focus moves, so the check sees the control on
            // which Enter was pressed; only the apply button closes the dialog, and only when the
            // view model allows it.
            if (e.Key == Key.Enter)
            {
                var uie = Keyboard.FocusedElement as UIElement;

                RalnoRa.GC.Utils.Utils.FocusNext();

                if (uie is ImageButton && ((ImageButton)uie).Name == "btApply" && _viewModel.CanAddDocDefaultsConf())
                    this.DialogResult = true;

                e.Handled = true;
                return;
            }
            else if (e.Key == Key.Escape)
                this.DialogResult = false;
        }

        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            // Focus returns to the document box whether or not the dialog closes.
            CBDoc.Focus();

            if (_viewModel.CanAddDocDefaultsConf())
                this.DialogResult = true;
        }

        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
