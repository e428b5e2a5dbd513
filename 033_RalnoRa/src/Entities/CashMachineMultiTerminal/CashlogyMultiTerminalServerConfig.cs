/*
 * Holds the multi-terminal server's settings, fills them from the INI store through CreateFromIni,
 * and writes the display settings and Culture back through UpdateIniFromConfig. Serialize and
 * Deserialize carry only members without JsonIgnore. Deserialize takes Culture plus the group
 * handled by CopyRealTimeProperties. That same group is what a client's save command changes while
 * the server runs.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities.CashMachineMultiTerminal
{
	public class CashlogyMultiTerminalServerConfig : IConfig
	{
		#region Properties with default values

		/// <summary>
		/// JsonIgnore properties never enter or leave the JSON form, so after Deserialize they keep
		/// the values this instance already held.
		/// </summary>
		[JsonIgnore]
		public int InitializationResponseDelayInSeconds { get; set; } = 10;

		[JsonIgnore]
		public int LogSizeInKBytes { get; set; } = 1024;

		[JsonIgnore]
		public XDLogLevel MinimumLogLevel { get; set; } = XDLogLevel.Info;

		/// <summary>
		/// The currency mask to be applied to the amount shown in the UI.
		/// This is only for display purposes and does not affect the actual values.
		/// </summary>
		public string CurrencyMask { get; set; } = "###,###,###,##0.00 €";

		/// <summary>
		/// When false, Charge passes true to the charge's ToProtocolCommandB.
		/// </summary>
		public bool ShowSecondScreen { get; set; } = true;

		#endregion Properties with default values

		/// <summary>
		/// A constant, so every instance reports the same Id.
		/// </summary>
		public string Id => "CashlogyMultiTerminalServerConfig";

		public string SecondaryId => string.Empty;

		[JsonIgnore]
		public string CashlogyConnectorIP { get; set; }

		[JsonIgnore]
		public string CashlogyConnectorPath { get; set; }

		[JsonIgnore]
		public int CashlogyConnectorPort { get; set; }

		[JsonIgnore]
		public int ListeningPort { get; set; }

		public int SecondScreenX { get; set; }

		public int SecondScreenY { get; set; }

		public bool ShowCashlogyMainWindow { get; set; }

		/// <summary>
		/// Replaced by IniFile.Culture in CreateFromIni and sent back to the INI by
		/// UpdateIniFromConfig.
		/// </summary>
		public string Culture { get; set; } = "pt-PT";


		/// <summary>
		/// These connector and port values hold only until an object initializer or Copy replaces
		/// them. Cashlogy.Connect dials the IP and port, and starts the path when the connection
		/// fails.
		/// </summary>
		public CashlogyMultiTerminalServerConfig()
		{
			CashlogyConnectorPath = @"C:\Cashlogy\CashlogyConnector\CashlogyConnector.exe";
			CashlogyConnectorIP = "127.0.0.1";
			CashlogyConnectorPort = 8092;

			ListeningPort = 8094;
		}

		public string Serialize()
		{
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// Returns false for malformed JSON or text that parses to null, leaving this instance
		/// unchanged. The parsed object's JsonIgnore members hold only constructor defaults, so
		/// they are never copied across.
		/// </summary>
		public bool Deserialize(string objectString)
		{
			CashlogyMultiTerminalServerConfig config;
			try
			{
				config = JsonConvert.DeserializeObject<CashlogyMultiTerminalServerConfig>(objectString);
			}
			catch (Exception)
			{
				return false;
			}
			if (config == null)
			{
				return false;
			}

			Culture = config.Culture;
			CopyRealTimeProperties(config);
			return true;
		}

		/// <summary>
		/// Unlike Deserialize, this copies every settable member, ignored ones included, so the
		/// source must be fully populated.
		/// </summary>
		protected void Copy(CashlogyMultiTerminalServerConfig config)
		{
			CashlogyConnectorIP = config.CashlogyConnectorIP;
			CashlogyConnectorPath = config.CashlogyConnectorPath;
			CashlogyConnectorPort = config.CashlogyConnectorPort;
			InitializationResponseDelayInSeconds = config.InitializationResponseDelayInSeconds;
			ListeningPort = config.ListeningPort;
			LogSizeInKBytes = config.LogSizeInKBytes;
			MinimumLogLevel = config.MinimumLogLevel;
			Culture = config.Culture;
			CopyRealTimeProperties(config);
		}

		// Separated from Copy method because these properties can be changed at runtime by the user
		public void CopyRealTimeProperties(CashlogyMultiTerminalServerConfig config)
		{
			// Process applies exactly these five members from a save command, so Culture and the
			// connector settings cannot change that way.
			CurrencyMask = config.CurrencyMask;
			SecondScreenX = config.SecondScreenX;
			SecondScreenY = config.SecondScreenY;
			ShowCashlogyMainWindow = config.ShowCashlogyMainWindow;
			ShowSecondScreen = config.ShowSecondScreen;
		}

		/// <summary>
		/// Writes only the display members and Culture into IniFile. Process calls IniFile.Save
		/// right after this, so the copied values are in IniFile before saving.
		/// </summary>
		public void UpdateIniFromConfig()
		{
			IniFile.SecondScreenX = SecondScreenX;
			IniFile.SecondScreenY = SecondScreenY;
			IniFile.ShowMainWindow = ShowCashlogyMainWindow;
			IniFile.ShowSecondScreen = ShowSecondScreen;
			IniFile.CurrencyMask = CurrencyMask;
			IniFile.Culture = Culture;
		}

		public static CashlogyMultiTerminalServerConfig CreateFromIni()
		{
			XDLogLevel logLevel = XDLogLevel.Info;
			// Any value outside 0..5 falls back to Info; for example, 7 gives Info and 3 gives
			// (XDLogLevel)3.
			if (IniFile.MinimumLogLevel >= 0 && IniFile.MinimumLogLevel <= 5)
			{
				logLevel = (XDLogLevel)IniFile.MinimumLogLevel;
			}

			// The object initializer runs after the constructor, so the INI values replace the
			// hard-coded connector path, IP and ports.
			return new CashlogyMultiTerminalServerConfig
			{
				CashlogyConnectorIP = IniFile.CashlogyConnectorIP,
				CashlogyConnectorPath = IniFile.CashlogyConnectorPath,
				CashlogyConnectorPort = IniFile.CashlogyConnectorPort,
				InitializationResponseDelayInSeconds = IniFile.InitializationResponseDelayInSeconds,
				ListeningPort = IniFile.ListeningPort,
				LogSizeInKBytes = IniFile.LogSize,
				MinimumLogLevel = logLevel,
				SecondScreenX = IniFile.SecondScreenX,
				SecondScreenY = IniFile.SecondScreenY,
				ShowCashlogyMainWindow = IniFile.ShowMainWindow,
				ShowSecondScreen = IniFile.ShowSecondScreen,
				Culture = IniFile.Culture
			};
		}

	}
}
