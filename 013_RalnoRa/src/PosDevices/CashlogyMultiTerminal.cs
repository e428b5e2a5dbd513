/*
 * Extends a cash machine driver for a multi-terminal setup in which each command is sent as an
 * ASCII string over its own TCP connection. Each command is authenticated with a fresh random
 * value and a SHA-256 hash of that value combined with a fixed secret. A configuration dialog
 * stores the IP, the port and a back-office flag, then reloads the configuration and reinitializes
 * the driver. Each call to GetMultiTerminalCommandParameters records a new GUID in
 * _currentTransaction, and cancellation sends that GUID, so it targets the most recent
 * transaction. Static methods read and write the server configuration as Base64-encoded JSON, and
 * the file also holds a message-routing helper and an event-args type carrying cash totals.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.CashMachineMultiTerminal;
using RalnoRa.Framework;

namespace RalnoRa.PosDevices
{
	public class CashlogyMultiTerminal : Cashlogy, ICashMachineAvailableOn
	{
		#region declarations

		private static readonly string _apiSecret = "API_SECRET_PLACEHOLDER";
		private static readonly string _driverDescription = "Cashlogy Multi";

		/// <summary>
		/// Prefix of the cancellation command; the transaction GUID and the API key parameter are
		/// appended after it, separated by '#'.
		/// </summary>
		private static readonly string _commandCancelTransaction = "#XD:!#";

		/// <summary>
		/// Holds the operation id and generated GUID from the latest command parameters;
		/// GetUniqueId replaces it on every call, so only the newest transaction can be cancelled.
		/// </summary>
		private sealed class CurrentTransaction
		{
			public string OperationId { get; set; }
			public string UniqueId { get; set; }
		}
		private CurrentTransaction _currentTransaction;

		#endregion

		#region constructors

		public CashlogyMultiTerminal()
		{
		}

		#endregion

		#region ICashMachine

		public override string DriverDescription { get { return _driverDescription; } }

		public override BasicCommand ShowConfigOperation
		{
			get { return new BasicCommand(ShowConfig); }
			// Assignments are ignored; the getter always builds a fresh command bound to
			// ShowConfig.
			set { }
		}

		public override BasicCommand CancellationOperation
		{
			get { return new BasicCommand(RequestTransactionCancellation); }
		}

		public bool AvailableOnBackOffice
		{
			get
			{
				// Any exception while reading the setting is reported as not available, so callers
				// never see a throw from this property.
				try
				{
					return _config.ActivateCashlogyOnBackOffice;
				}
				catch
				{
					return false;
				}
			}
		}

		private void ShowConfig()
		{
			try
			{
				CashlogyMultiTerminalConfig config = new CashlogyMultiTerminalConfig();
				ConfigProvider provider = new ConfigProvider();
				provider.Get(config);

				var controlIP = new RequestItem<string>(Language.Translate(41203), config.IP) { CaptionPosition = LabelPosition.Left };
				var controlPort = new RequestItem<int>(Language.Translate(505), config.Port) { CaptionPosition = LabelPosition.Left };
				var controlAvailableOnBackOffice = new RequestItem<bool>(Language.Translate(39847) ?? "", config.ActivateCashlogyOnBackOffice) { CaptionPosition = LabelPosition.Left };

				// Rejects the input with a message when the port is outside 0–65535, or when the
				// IP is empty after removing colons and trimming, for example "::" or "  ".
				var validator = new RequestItemValidator(items =>
				{
					if (controlPort.Value < 0 || controlPort.Value > 65535)
					{
						MessageDispatcher.Show(Language.Translate(47229));
						return false;
					}

					if (controlIP.Value.Replace(":", string.Empty).Trim().Length == 0)
					{
						MessageDispatcher.Show(Language.Translate(45636));
						return false;
					}

					return true;
				});

				// Values are copied, saved and applied only when the dialog returns true.
				if (MessageDispatcher.RequestData(DriverDescription, 450, 0, new BaseRequestItem[] { controlIP, controlPort, controlAvailableOnBackOffice, validator }))
				{
					config.IP = controlIP.Value;
					config.Port = controlPort.Value;
					config.ActivateCashlogyOnBackOffice = controlAvailableOnBackOffice.Value;

					// Second range check: an out-of-range port is stored as 0 rather than being
					// saved as entered.
					if (config.Port < 0 || config.Port > 65535)
						config.Port = 0;

					// Reload and reinitialize only after a successful save, so the running driver
					// reads the settings back from the provider.
					if (provider.Save(config))
					{
						LoadConfiguration();
						Initialize();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(string.Format("{0}: error.\n{1}", DriverDescription, ex));
				MessageDispatcher.Show(ex.ToString(), DriverDescription, MessageButton.OK, MessageImage.Error);
			}
		}

		protected override void LoadConfiguration()
		{
			try
			{
				ConfigProvider provider = new ConfigProvider();
				CashlogyMultiTerminalConfig config = new CashlogyMultiTerminalConfig();
				provider.Get(config);

				// _config is replaced only after Get succeeds; on an error the previous
				// configuration stays in place and the error is only logged.
				_config = config;
			}
			catch (Exception ex)
			{
				Log.Write(string.Format("{0}: error loading configuration.\n{1}", DriverDescription, ex));
			}
		}

		protected override int GetTerminalId()
		{
			return IniFile.Terminal;
		}

		/// <summary>
		/// Side effect: overwrites _currentTransaction, which RequestTransactionCancellationAsync
		/// later reads to build the cancel command.
		/// </summary>
		private string GetUniqueId(string operationId)
		{
			_currentTransaction = new CurrentTransaction()
			{
				OperationId = operationId,
				UniqueId = Guid.NewGuid().ToString()
			};

			return _currentTransaction.UniqueId;
		}

		protected override string GetMultiTerminalCommandParameters(string operationId)
		{
			// Produces "<guid>#<random>#<hash>#", with a new GUID and a new random value on every
			// call.
			return $"{GetUniqueId(operationId)}#{GetApiKeyParameter()}#";
		}

		private static string GetApiKeyParameter()
		{
			string random;
			string hash;
			// A new random value is drawn on each call, so every command carries a different hash.
			HashApiKey(out random, out hash);

			return $"{random}#{hash}";
		}

		private static void HashApiKey(out string random, out string hash)
		{
			random = Hash.GenerateSecureRandomBase64(16);
			// The string "<random>@<secret>" is encoded as UTF-16 (Encoding.Unicode) before
			// SHA-256 hashing; hashing the same text in another encoding gives different bytes and
			// a different hash.
			hash = Hash.GetHash($"{random}@{_apiSecret}", Hash.HashType.SHA256, Encoding.Unicode);
		}

		private void RequestTransactionCancellation()
		{
			try
			{
				// The async method catches and reports its own errors, including a failed send.
				RequestTransactionCancellationAsync();
			}
			catch (Exception ex)
			{
				Log.Write(string.Format("{0}: error requesting transaction cancellation.\n{1}", DriverDescription, ex));
				MessageDispatcher.Show(Language.Translate(38744, DriverDescription), Constant.ApplicationName, MessageButton.OK, MessageImage.Exclamation);
			}
		}

		private async Task RequestTransactionCancellationAsync()
		{
			try
			{
				var command = $"{_commandCancelTransaction}{_currentTransaction.UniqueId}#{GetApiKeyParameter()}#";

				var response = await SendCommandAsync(_config.IP, _config.Port, command) ?? string.Empty;
				// Success is an exact "#0#" reply, compared case-insensitively; anything else,
				// including an empty reply, is logged and shown as a failure.
				if (!response.Equals("#0#", StringComparison.OrdinalIgnoreCase))
				{
					Log.Write($"{DriverDescription}: request failed. command:{command}, response:{response}");
					MessageDispatcher.Show(Language.Translate(38744, DriverDescription), Constant.ApplicationName, MessageButton.OK, MessageImage.Exclamation);
				}
			}
			catch (Exception ex)
			{
				Log.Write(string.Format("{0}: error requesting transaction cancellation.\n{1}", DriverDescription, ex));
				MessageDispatcher.Show(Language.Translate(38744, DriverDescription), Constant.ApplicationName, MessageButton.OK, MessageImage.Exclamation);
			}
		}

		private static async Task<string> SendCommandAsync(string ip, int port, string command)
		{
			// Each call opens and disposes its own connection, so no socket state carries over
			// between commands.
			using (TcpClient socket = new TcpClient())
			{
				socket.SendTimeout = 5000;
				socket.ReceiveTimeout = 8000;
				await socket.ConnectAsync(ip, port);
				using (NetworkStream networkStream = socket.GetStream())
				{
					var buffer = Encoding.ASCII.GetBytes(command);
					await networkStream.WriteAsync(buffer, 0, buffer.Length);

					byte[] responseBuffer = new Byte[8192];
					// A single read of up to 8192 bytes; the reply is whatever that one read
					// returns, decoded as ASCII, or an empty string if the peer closes without
					// sending data.
					var bytesRead = await networkStream.ReadAsync(responseBuffer, 0, responseBuffer.Length);

					return Encoding.ASCII.GetString(responseBuffer, 0, bytesRead);
				}
			}
		}

		public static async Task<CashlogyMultiTerminalServerConfig> LoadServerConfigAsync(string ip, int port)
		{
			try
			{
				var command = $"#XD:CONFIGGET#{GetApiKeyParameter()}#";

				var response = await SendCommandAsync(ip, port, command) ?? string.Empty;
				// A reply of the form "#0#<base64>" passes this check; Substring(3) then removes
				// the "#0#" prefix, and the rest is decoded from Base64 to UTF-8 JSON.
				if (!response.StartsWith("#0#", StringComparison.OrdinalIgnoreCase))
				{
					Log.Write($"{_driverDescription}: request failed. command:{command}, response:{response}");
					return null;
				}

				var configJson = response.Substring(3);
				var serverConfig = new CashlogyMultiTerminalServerConfig();
				if (serverConfig.Deserialize(Encoding.UTF8.GetString(Convert.FromBase64String(configJson))))
					return serverConfig;

				Log.Write($"{_driverDescription}: error deserializing server configuration. response:{response}");
			}
			catch (Exception ex)
			{
				Log.Write(string.Format("{0}: error loading server configuration.\n{1}", _driverDescription, ex));
			}

			// Null means failure of any kind: an error reply, invalid Base64, a failed
			// deserialization, or an exception.
			return null;
		}

		public static async Task<bool> SaveServerConfigAsync(string ip, int port, CashlogyMultiTerminalServerConfig config)
		{
			try
			{
				// The JSON is converted to UTF-8, Base64-encoded and appended after the key
				// parameter, with no trailing '#'.
				var command = $"#XD:CONFIGSAVE#{GetApiKeyParameter()}#{Convert.ToBase64String(Encoding.UTF8.GetBytes(config.ToJson()))}";

				var response = await SendCommandAsync(ip, port, command) ?? string.Empty;
				// Only an exact "#0#" reply counts as saved; any other reply returns false.
				if (!response.Equals($"#0#", StringComparison.OrdinalIgnoreCase))
				{
					Log.Write($"SaveServerConfigAsync: failed. command:{command}, response:{response}");
					return false;
				}

				return true;
			}
			catch (Exception ex)
			{
				Log.Write(string.Format("{0}: error loading server configuration.\n{1}", _driverDescription, ex));
			}

			return false;
		}

		#endregion
	}

	#region common

	public static class CashMachineMessageHelper
	{
		public static void ShowMessage(ExtraData extraData)
		{
			// Blocking messages use the modal dialog with the original image type; all others
			// become a view message whose severity is mapped from the image type.
			if (extraData.MessageBlocksExecution)
				MessageDispatcher.Show(extraData.Data, CashMachine.Current.DriverDescription, MessageButton.OK, extraData.Type);
			else
			{
				ViewMessageImage type;

				switch (extraData.Type)
				{
					case MessageImage.Error:
						type = ViewMessageImage.Critical;
						break;
					case MessageImage.Exclamation:
						type = ViewMessageImage.Warning;
						break;
					case MessageImage.Information:
						type = ViewMessageImage.Information;
						break;
					// Any image type not listed here falls back to Information.
					default:
						type = ViewMessageImage.Information;
						break;
				}

				MessageDispatcher.ViewMessage(type, CashMachine.Current.DriverDescription, extraData.Data);
			}

		}
	}

	/// <summary>
	/// Event data with a handled flag, a flag for whether the cash machine was used, and four
	/// monetary totals; it holds no logic of its own.
	/// </summary>
	public class CashMachineReturnArgs : EventArgs
	{
		public bool Handled { get; set; }

		public bool WentThroughCashMachine { get; set; }

		public decimal TotalInserted { get; set; }

		public decimal TotalOwed { get; set; }

		public decimal TotalChange { get; set; }

		public decimal TotalPaidOut { get; set; }
	}

	#endregion

}
