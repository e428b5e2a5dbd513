using System;
using RalnoRa.Entities.CashMachineMultiTerminal;
using RalnoRa.PosDevices.CashlogyMultiTerminal;
using RalnoRa.Views.RallaRa;

namespace RalnoRa.RallaRa.ViewModels
{
	/// <summary>
	/// Shows the charge window to the customer while the machine charges (at the second-screen
	/// position of the settings), minimised the rest of the time; its Cancel button cancels the
	/// running charge.
	/// </summary>
	public class ChargeWindowViewModel : IDisposable
	{
		private readonly Cashlogy _cashlogy;
		private readonly CashlogyMultiTerminalServerConfig _config;
		private readonly ChargeWindow _window;
		private ChargeStartedEventArgs _currentCharge;

		public ChargeWindowViewModel(Cashlogy cashlogy, CashlogyMultiTerminalServerConfig config)
		{
			_cashlogy = cashlogy;
			_config = config;
			_window = new ChargeWindow();
			_window.SetViewModel(this);
			_window.ShowMinimized();
			_cashlogy.ChargeStarted += OnChargeStarted;
			_cashlogy.ChargeCompleted += OnChargeCompleted;
		}

		private void OnChargeStarted(object sender, ChargeStartedEventArgs e)
		{
			_currentCharge = e.Clone();
			if (_config.ShowSecondScreen)
				_window.Dispatcher.Invoke(() => _window.ShowForCharge(_config.SecondScreenX, _config.SecondScreenY));
		}

		private void OnChargeCompleted(object sender, ChargeCompletedEventArgs e)
		{
			_currentCharge = null;
			_window.Dispatcher.Invoke(() => _window.Minimize());
		}

		public void OnCancelRequested()
		{
			_currentCharge?.CancelOperationToken.Cancel();
		}

		public void Dispose()
		{
			_cashlogy.ChargeStarted -= OnChargeStarted;
			_cashlogy.ChargeCompleted -= OnChargeCompleted;
		}
	}
}
