/*
 * Password dialog with three modes chosen by the view model: new input, change and verify. On
 * load, and whenever the view model raises RequestFocusButtonBox, the box for the current mode
 * gets focus. Pressing Enter moves focus along that mode's path: new input to confirm, and change
 * to new password. Enter in the last box submits through btOk_Click. The dialog closes with true
 * only when the view model raises RequestDialogResult, and with false on cancel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para PasswordSelectionView.xaml
    /// </summary>
    public partial class PasswordSelectionView : DXWindow
    {
        private PasswordSelectionViewModel _viewModel;

        public PasswordSelectionView(PasswordSelectionViewModel vm)
        {
            _viewModel = vm;
            this.DataContext = _viewModel;
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/document-lock.png",
                IconPathType = UriKind.Absolute,
            });
            // These handlers are attached before InitializeComponent. RequestFocusButtonBox uses
            // the boxes that InitializeComponent creates, so the view model must not raise it
            // before then.
            _viewModel.RequestDialogResult += RequestDialogResult;
            _viewModel.RequestFocusButtonBox += RequestFocusButtonBox;
            InitializeComponent();

        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // Submitting only hands the password to the view model; the dialog stays open until
            // the view model raises RequestDialogResult.
            _viewModel.SubmitPassword();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void RequestDialogResult(object sender, PasswordSelectionEventArgs e)
        {
            this.DialogResult = true;
        }

        private void DXWindow_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void DXWindow_Loaded(object sender, RoutedEventArgs e)
        {

            // Mode flags are checked in the order new input, change, verify, so the first true
            // flag wins; when none is set, no box gets focus. The chosen box gets element focus,
            // logical focus in the window and keyboard focus.
            if (_viewModel.IsNewInputMode)
            {
                NewInputButtonBox.Focus();
                FocusManager.SetFocusedElement(this, NewInputButtonBox);
                Keyboard.Focus(NewInputButtonBox);
            }
            else if (_viewModel.IsChangeMode)
            {
                ChangeButtonBox.Focus();
                FocusManager.SetFocusedElement(this, ChangeButtonBox);
                Keyboard.Focus(ChangeButtonBox);
            }
            else if (_viewModel.IsVerifyMode)
            {
                VerifyButtonBox.Focus();
                FocusManager.SetFocusedElement(this, VerifyButtonBox);
                Keyboard.Focus(VerifyButtonBox);
            }
        }

        private void RequestFocusButtonBox(object sender, EventArgs e)
        {
            if (_viewModel.IsNewInputMode)
            {
                NewInputButtonBox.Focus();
                // Unlike on load, the existing text is also selected, so the next keystrokes
                // replace it.
                NewInputButtonBox.SelectAll();
                FocusManager.SetFocusedElement(this, NewInputButtonBox);
                Keyboard.Focus(NewInputButtonBox);
            }
            else if (_viewModel.IsChangeMode)
            {
                ChangeButtonBox.Focus();
                ChangeButtonBox.SelectAll();
                FocusManager.SetFocusedElement(this, ChangeButtonBox);
                Keyboard.Focus(ChangeButtonBox);
            }
            else if (_viewModel.IsVerifyMode)
            {
                VerifyButtonBox.Focus();
                VerifyButtonBox.SelectAll();
                FocusManager.SetFocusedElement(this, VerifyButtonBox);
                Keyboard.Focus(VerifyButtonBox);
            }
        }

        private void NewInputButtonBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key.Equals(Key.Enter))
            {
                // The focus move is deferred through DelayedExecute with 500 rather than done
                // inside the key handler.
                this.DelayedExecute(500, () =>
                {
                    this.ConfirmPasswordButtonBox.Focus();
                    FocusManager.SetFocusedElement(this, ConfirmPasswordButtonBox);
                    Keyboard.Focus(ConfirmPasswordButtonBox);
                });
            }
        }

        private void ConfirmPasswordButtonBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                this.DelayedExecute(500, () =>
                {
                    btOk.Focus();
                    FocusManager.SetFocusedElement(this, btOk);
                    Keyboard.Focus(btOk);
                    // Passing null sender and arguments is enough because btOk_Click uses neither;
                    // it submits just as a click would.
                    btOk_Click(null, null);
                });
            }
        }

        private void ChangeButtonBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                this.DelayedExecute(500, () =>
                {
                    // Enter in the current password box moves focus to the new password box; Enter
                    // in that box then submits.
                    this.ChangeNewPassButtonBox.Focus();
                    FocusManager.SetFocusedElement(this, ChangeNewPassButtonBox);
                    Keyboard.Focus(ChangeNewPassButtonBox);
                });
            }
        }

        private void ChangeNewPassButtonBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                this.DelayedExecute(500, () =>
                {
                    btOk.Focus();
                    FocusManager.SetFocusedElement(this, btOk);
                    Keyboard.Focus(btOk);
                    btOk_Click(null, null);
                });
            }
        }

        private void VerifyButtonBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Enter))
            {
                this.DelayedExecute(500, () =>
                {
                    btOk.Focus();
                    FocusManager.SetFocusedElement(this, btOk);
                    Keyboard.Focus(btOk);
                    // In verify mode a single Enter submits, after the same deferral.
                    btOk_Click(null, null);
                });
            }
        }
    }
}
