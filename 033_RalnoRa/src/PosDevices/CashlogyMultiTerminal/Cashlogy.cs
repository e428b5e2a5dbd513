/*
 * Runs client commands against one cash machine connector over TCP and writes each reply back to
 * the client's socket. ProcessIncomingCommand calls Process, which dispatches by command type to a
 * config save, a charge, a raw passthrough or a config query. Send, Write and Connect share the
 * single _connector client, which is opened on first use, sent the initialize command and then
 * reused. Charge raises ChargeStarted before the machine sees the charge and ChargeCompleted after
 * its reply. It also ties the payment's cancellation to writing the cancel command on the same
 * stream.
 */
using System;
using System.Security.Cryptography;
using ChargeWindow = RalnoRa.Views.RallaRa.ChargeWindow;
using System.Windows;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;
using RalnoRa.RallaRa.Localization;
using RalnoRa.Utils;
using RalnoRa.Entities.CashMachineMultiTerminal;

namespace RalnoRa.PosDevices.CashlogyMultiTerminal
{
	/// <summary>
	/// Event args for charge started event.
	/// </summary>
	public class ChargeStartedEventArgs : EventArgs
	{
		public int AmountInCents { get; }
		public string UniqueId { get; }
		public string OperationId { get; }
		public string TillCode { get; }
		/// <summary>
		/// The same source Charge watches; cancelling it while the charge runs makes Charge write
		/// the cancel command.
		/// </summary>
		public CancellationTokenSource CancelOperationToken { get; }

		public ChargeStartedEventArgs(int amountInCents, string uniqueId, string operationId, string tillCode, CancellationTokenSource cancelOperationToken)
		{
			AmountInCents = amountInCents;
			OperationId = operationId;
			TillCode = tillCode;
			UniqueId = uniqueId;
			CancelOperationToken = cancelOperationToken;
		}
		/// <summary>
		/// Shallow copy: the clone shares the same CancellationTokenSource, so cancelling through
		/// either cancels the charge.
		/// </summary>
		public ChargeStartedEventArgs Clone()
		{
			return (ChargeStartedEventArgs)MemberwiseClone();
		}
	}

	/// <summary>
	/// Event args for charge progress event.
	/// </summary>
	public class ChargeProgressEventArgs : EventArgs
	{
		public int InsertedAmount { get; }

		public int RequestedAmount { get; }

		public ChargeProgressEventArgs(int insertedAmount, int requestedAmount)
		{
			InsertedAmount = insertedAmount;
			RequestedAmount = requestedAmount;
		}
	}

	/// <summary>
	/// Event args for charge completed event.
	/// </summary>
	public class ChargeCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// Filled by Charge from the second '#'-separated field of the machine's reply, or 0 when
		/// that field is missing.
		/// </summary>
		public int InsertedAmount { get; }
		public int ChangeAmount { get; }

		public ChargeCompletedEventArgs(int insertedAmount, int changeAmount)
		{
			InsertedAmount = insertedAmount;
			ChangeAmount = changeAmount;
		}
	}

	/// <summary>
	/// The one Cashlogy cash machine that the POS terminals share: each queued request goes to the
	/// machine's connector (CashlogyConnectorIP:CashlogyConnectorPort, started from
	/// CashlogyConnectorPath when it does not answer) and its reply goes back to the terminal.
	/// </summary>
	public class Cashlogy : IDisposable
	{
		public const string ResponseErrorBadData = Commands.CommandParserAndCreator.ResponseErrorBadData;
		public const string ResponseSuccessCode = Commands.CommandParserAndCreator.ResponseSuccessCode;
		public const string ResponseWarningUniqueIdNotFound = Commands.CommandParserAndCreator.ResponseWarningUniqueIdNotFound;

		public event EventHandler<ChargeStartedEventArgs> ChargeStarted;
		public event EventHandler<ChargeCompletedEventArgs> ChargeCompleted;

		private readonly CashlogyMultiTerminalServerConfig _config;
		/// <summary>
		/// Encoding.ASCII turns any non-ASCII character into '?' on the way out.
		/// </summary>
		private readonly System.Text.Encoding _encoding = System.Text.Encoding.ASCII;
		/// <summary>
		/// One connection for all requests. Charge's cancel callback writes to this stream while
		/// Send still waits for the charge reply.
		/// </summary>
		private System.Net.Sockets.TcpClient _connector;

		public Cashlogy(CashlogyMultiTerminalServerConfig config)
		{
			_config = config;
		}

		/// <summary>
		/// Process runs synchronously here. Any exception becomes the generic error response, so
		/// the client is sent a reply in every case.
		/// </summary>
		internal async System.Threading.Tasks.Task ProcessIncomingCommand((CancellationTokenSource PaymentCancellationTokenSource, Commands.CashlogyCommandBase Command, string ClientIp, System.Net.Sockets.TcpClient Client) request, CancellationToken cancellationToken)
		{
			string response;
			try
			{
				response = Process(request.Command, request.PaymentCancellationTokenSource);
			}
			catch (Exception ex)
			{
				XDLogger.Error(ex);
				response = Commands.CommandParserAndCreator.ResponseErrorGeneric;
			}
			await TCPSendResponseToXDClient(response, request.ClientIp, request.Client);
		}

		private string Process(Commands.CashlogyCommandBase command, CancellationTokenSource paymentCancellation)
		{
			switch (command)
			{
				// The copy must precede UpdateIniFromConfig so IniFile receives the new values
				// before Save.
				case Commands.CashlogySaveServerConfigurationCommand save:
					_config.CopyRealTimeProperties(save.Configuration);
					_config.UpdateIniFromConfig();
					IniFile.Save();
					return ResponseSuccessCode;
				case Commands.CashlogyChargeCommand charge:
					return Charge(charge, paymentCancellation);
				case Commands.CashlogyRawCommand raw:
					return Send(raw.RawCommand);
				default:
					// Commands with no dedicated class are answered only for
					// GetServerConfiguration; every other type gets ResponseErrorBadData.
					return command.CommandType == Commands.CashlogyCommandType.GetServerConfiguration
						? Commands.CommandParserAndCreator.CreateServerConfigurationResponse(_config)
						: ResponseErrorBadData;
			}
		}

		/// <summary>
		/// A charge cancelled while it waited in the queue never reaches the machine; one cancelled
		/// while the customer pays is cancelled on the machine, which then answers the charge.
		/// </summary>
		private string Charge(Commands.CashlogyChargeCommand charge, CancellationTokenSource paymentCancellation)
		{
			// A charge cancelled while queued returns a zero cancel response without raising
			// either event or touching the machine.
			if (paymentCancellation.IsCancellationRequested)
				return Commands.CommandParserAndCreator.CreateCancelResponse(0, 0, 0, 0);

			ChargeStarted?.Invoke(this, new ChargeStartedEventArgs(charge.AmountInCents, charge.UniqueId, charge.OperationId, charge.TillCode, paymentCancellation));
			// The reply to this preparatory command is read and discarded before the charge itself
			// is sent.
			Send(charge.ToProtocolCommandB(!_config.ShowSecondScreen));
			// If cancellation arrived after the check above, Register runs the callback at once,
			// before the charge command is sent. Disposing the registration after the reply stops
			// later cancels from writing to the stream.
			using (paymentCancellation.Token.Register(() => Write(Commands.CommandParserAndCreator.CommandCancelOperation)))
			{
				string response = Send(charge.RawCommand);
				string[] fields = response.Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
				// For a reply such as "0#1500#200#", fields are "0", "1500" and "200", so
				// InsertedAmount is 1500 and ChangeAmount is 200.
				ChargeCompleted?.Invoke(this, new ChargeCompletedEventArgs(fields.Length > 1 ? fields[1].ParseIntOrDefault() : 0, fields.Length > 2 ? fields[2].ParseIntOrDefault() : 0));
				return response;
			}
		}

		/// <summary>Sends a command of the machine's protocol and returns the machine's reply.</summary>
		private string Send(string command)
		{
			Connect();
			Write(command);
			byte[] buffer = new byte[8192];
			// Returns what a single Read delivers, at most 8192 bytes. A Read of 0 when the
			// connector closes yields an empty string.
			int read = _connector.GetStream().Read(buffer, 0, buffer.Length);
			return _encoding.GetString(buffer, 0, read);
		}

		private void Write(string command)
		{
			byte[] bytes = _encoding.GetBytes(command);
			_connector.GetStream().Write(bytes, 0, bytes.Length);
		}

		private void Connect()
		{
			// Reuses the client while Connected, which reflects the state of its last socket
			// operation.
			if (_connector != null && _connector.Connected)
				return;
			try
			{
				_connector = new System.Net.Sockets.TcpClient(_config.CashlogyConnectorIP, _config.CashlogyConnectorPort);
			}
			catch (System.Net.Sockets.SocketException) when (System.IO.File.Exists(_config.CashlogyConnectorPath))
			{
				// Reached only when the connection fails and the executable exists. Otherwise the
				// SocketException reaches ProcessIncomingCommand and becomes the generic error.
				System.Diagnostics.Process.Start(_config.CashlogyConnectorPath);
				// Blocks the calling thread for the configured delay, 10 seconds by default, while
				// the connector starts.
				Thread.Sleep(TimeSpan.FromSeconds(_config.InitializationResponseDelayInSeconds));
				_connector = new System.Net.Sockets.TcpClient(_config.CashlogyConnectorIP, _config.CashlogyConnectorPort);
			}
			// Every new connection is initialized first; its reply is read and dropped so it is
			// not mistaken for the next command's answer.
			Write(Commands.CommandParserAndCreator.CommandInitialize);
			_connector.GetStream().Read(new byte[8192], 0, 8192);
		}

		/// <summary>
		/// Errors are logged, not thrown, so a client that has gone away does not fail the
		/// processing of its command.
		/// </summary>
		public static async System.Threading.Tasks.Task TCPSendResponseToXDClient(string response, string clientIp, System.Net.Sockets.TcpClient client)
		{
			try
			{
				byte[] bytes = System.Text.Encoding.ASCII.GetBytes(response);
				await client.GetStream().WriteAsync(bytes, 0, bytes.Length);
			}
			catch (Exception ex)
			{
				XDLogger.Error(ex, $"{nameof(TCPSendResponseToXDClient)}: client {clientIp}");
			}
		}

		/// <summary>
		/// Sends the exit command without reading a reply. It must run before Dispose closes the
		/// connection, as App.OnExit does.
		/// </summary>
		public void ShutdownCashlogy()
		{
			if (_connector != null && _connector.Connected)
				Write(Commands.CommandParserAndCreator.CommandExit);
		}

		public void Dispose()
		{
			_connector?.Close();
		}
	}
}
