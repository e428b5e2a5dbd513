using System;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Utils;
using RalnoRa.RallaRa.Localization;
using RalnoRa.RallaRa.ViewModels;

namespace RalnoRa.Views.RallaRa
{
	/// <summary>
	/// Charge window bound to ChargeWindowViewModel.
	/// Cancel button is allowed to cancel a running transaction
	/// by requesting cancellation on the ViewModel.
	/// </summary>
	public partial class ChargeWindow : Window
	{
		/// <summary>
		/// Stays null until SetViewModel is called; the cancel handler then does nothing.
		/// </summary>
		private ChargeWindowViewModel _viewModel;

		private bool _allowClose;

		public ChargeWindow()
		{
			InitializeComponent();

			// Set the window title from localization
			Title = LocalizationManager.GetString("Title_CashPayment");

			// Prevent closing by user - minimize instead
			Closing += (s, e) =>
			{
				if (_allowClose) return;
				e.Cancel = true;
				Minimize();
			};

			// Keyboard handler: KEEP Ctrl+C shutdown by delegating to Application.Shutdown()
			KeyDown += ChargeWindow_KeyDown;
		}

		private void ChargeWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Ctrl+C is checked with a mask, so extra modifiers such as Shift still match.
			if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
			{
				XDLogger.InfoSolo("CTRL+C detected - shutting down application.", nameof(ChargeWindow_KeyDown));
				System.Windows.Application.Current.Shutdown();
			}

			// The cancel behavior is wired directly to the Cancel button (see method below).
		}

		/// <summary>
		/// Call this to set the ViewModel BEFORE showing the window.
		/// The window will bind to the provided ViewModel.
		/// </summary>
		public void SetViewModel(ChargeWindowViewModel viewModel)
		{
			_viewModel = viewModel;
			this.DataContext = _viewModel;
		}

		// Public API: show the window for charging at specific location
		public void ShowForCharge(int x, int y)
		{
			// The state is restored before moving the window, so a minimized window reappears at
			// the given position; Topmost keeps it in front of the terminal software.
			WindowState = WindowState.Normal;
			Topmost = true;
			Left = x;
			Top = y;
			Show();
			Activate();
		}

		// Public API: show minimized (for idle state)
		public void ShowMinimized()
		{
			WindowState = WindowState.Minimized;
			Show();
		}

		// Public API: minimize to taskbar
		public void Minimize()
		{
			WindowState = WindowState.Minimized;
		}

		// Public API: close the window
		public void CloseWindow()
		{
			_allowClose = true;
			Close();
		}

		// Cancel button handler: ONLY button allowed to trigger cancel and stop a running operation
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
            try
            {
				// Exceptions are logged and swallowed so a failed cancel request does not end the
				// UI thread.
				_viewModel?.OnCancelRequested();
			}
			catch (Exception ex)
			{
				XDLogger.Error(ex, "Error while requesting charge cancellation.");
			}
        }
	}
}
