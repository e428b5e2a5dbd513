/*
 * Holds the program's settings as static properties of one class, stores them as a KEY = value
 * text file, and edits sectioned ini files line by line. Load first fills most properties through
 * LoadDefaultValues. It then either writes a new file with Save or, for each file line whose key
 * matches a property name in any letter case, overwrites the default. Save finds the public
 * properties by reflection, so a new property gets its own line and a key Load will read back. The
 * database password stays plain in memory and is written with a prefix in encrypted Base64 form,
 * which the DbPassword setter turns back into plain text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.XPath;
using RalnoRa.License;

namespace RalnoRa.Utils {
	public class IniFile {

		#region Fields
		
		/// <summary>
		/// Being a field rather than a property, it is neither written by Save nor set by Load;
		/// LoadDefaultValues resets it to null.
		/// </summary>
		public static Entities.TerminalBE TerminalConfiguration;

		#region DB PASS

		/// <summary>
		/// Plain-text password behind DbPassword; GetEncryptedPass encrypts it when Save writes the
		/// file.
		/// </summary>
		private static string _dbPassword = string.Empty;
		private static string _cryptedPass = string.Empty;
		/// <summary>
		/// Marker placed before a stored encrypted password so ParsePassword can tell it from a
		/// plain one; it is itself Base64 text.
		/// </summary>
		private static string _prefix = "ENCRYPTED".ToBase64();

		#endregion DB PASS

		//flag de default values
		private static bool _defaultValuesLoaded = false;

		/// <summary>
		/// Maps the Lang code, ignoring case, to a culture name, e.g. "ao" gives pt-AO; any
		/// unlisted code gives en-GB, and a null Lang throws on ToUpper.
		/// </summary>
		public static string CultureName(){
			switch(Lang.ToUpper()){
				case "PT":
					return "pt-PT";
				case "ES":
					return "es-ES";
				case "BR":
					return "pt-BR";
				case "RU":
					return "ru-RU";
				case "IT":
					return "it-IT";
				case "EN":
					return "en-GB";
				case "AO":
					return "pt-AO";
				case "MZ":
					return "pt-MZ";
				default:
					return "en-GB"; //default
			}
		}

		#endregion

		#region Properties
		public static int ConfigID {get;set;}
		public static string Lang {get;set;}
		public static string FunctionLang {get;set;}
		public static int Terminal {get;set;}
		public static int DbType {get;set;}
		public static string DbServer {get;set;}
		public static int DbPort {get;set;}
		public static string DbName {get;set;}
		public static string DbUser {get;set;}
		/// <summary>
		/// Assigning either a plain password or the prefixed encrypted form written by Save leaves
		/// plain text here, so Load can pass the file value straight to this setter; null or empty
		/// is kept as given.
		/// </summary>
		public static string DbPassword
		{
			get { return _dbPassword; }
			set { _dbPassword = ParsePassword(value); }
		}
		public static string DbExtraOptions {get;set;}
		public static string DbDriver {get;set;}
		public static string LogMode {get;set;}
		public static int LogSize {get;set;}
		public static string TempDb {get;set;}
		public static string ScreenMode {get;set;}
		public static string MouseCursor {get;set;}
		public static string MultipleInstance {get;set;}
		public static bool PrintSpooler {get;set;}
		public static bool VisualIndicators {get;set;}
		public static bool AutoScale {get;set;}
		public static int ScaleWidth {get;set;}
		public static int ScaleHeight {get;set;}
		public static string PathDBCONF {get;set;}
		public static string PathDOCLAYOUT {get;set;}
		public static string PathIMAGE {get;set;}
		public static string PathIMAGES {get;set;}
		public static string PathSKINS {get;set;}
		public static string PathTAG {get;set;}
		public static string Skin {get;set;}
		public static string CheckDatabase {get;set;}
		public static string VerifyDatabase {get;set;}
		public static int StartupDelay {get;set;}
		public static string ScriptDebug {get;set;}
		public static string EmployeeSelection {get;set;}
		public static string BoardSelection {get;set;}
		public static string DokDebug {get;set;}
		public static string AutoPConsumo {get;set;}
		public static string StartupFunctionName {get;set;}
		public static string StartupFunctionParameter {get;set;}
		public static string ShowTerminalNumber {get;set;}
		public static bool EnableTerminalUpdates {get;set;}
		public static string PaymanyMCMode {get;set;}
		public static int AutoSendTimer {get;set;}
		public static string ItemsPrefix {get;set;}
		public static string CustomersPrefix {get;set;}
		public static int WBarcodeChars {get;set;}
		public static int WeightChars {get;set;}
		public static int WDecimalPosition {get;set;}
		public static int VBarcodeChars {get;set;}
		public static int ValueChars {get;set;}
		public static int VDecimalPosition {get;set;}
		public static int TVBarcodeChars {get;set;}
		public static int TValueChars {get;set;}
		public static int TVDecimalPosition {get;set;}
		public static int ScannerType {get;set;}
		public static int ScannerBaudRate {get;set;}
		public static int ScannerParity {get;set;}
		public static int ScannerDataBits {get;set;}
		public static int ScannerStopBits {get;set;}
		public static int ScannerReadTimeOut {get;set;}
		public static string ScannerTerminator {get;set;}
		public static int ScaleBaudrate {get;set;}
		public static int ScaleDatabits {get;set;}
		public static int ScaleStopbits {get;set;}
		public static int ScaleParity {get;set;}
		public static int ScaleReadTimeout {get;set;}
		public static int ScaleWriteTimeout {get;set;}
		public static string ScaleCommand {get;set;}
		public static int ScaleDecimalPosition {get;set;}
		public static int ScaleTareWeight {get;set;}
		public static int ScaleReadLen {get;set;}
		public static bool ScaleReverse {get;set;}
		public static int ScaleVerify {get;set;}
		public static int ScaleVerifyAfter {get;set;}
		public static int LastUserId {get;set;}
		public static string EmployeeCheckPrint { get; set; }
		public static int ConfigCheckTimer { get; set; }
		public static string Scheduler { get; set; }
		public static string X64BASE { get; set; }
		public static string UsePreconfig { get; set; }
		public static int DiscoOnlineInterval { get; set; }
		public static string DbPool { get; set; }
		public static int DbConnectionLifetime { get; set; }
		public static int DbCommandTimeout { get; set; }
		public static int StartOnScreen { get; set; }
		public static bool UseAcrobatA4Print { get; set; }

		/// <summary>A4 documents are printed on the thread that makes them rather than on one of their own.</summary>
		public static bool MonoSafePrint { get; set; }
		public static bool IgnoreMySQLVersionCheck { get; set; }
		public static int OfflineDbPort { get; set; }
		public static string OfflineDbUser { get; set; }
		public static string OfflineDbPassword { get; set; }
		public static bool IsOffline { get; set; }
		public static bool OfflineSystemActive { get; set; }
		public static bool BackupWithMySQLDump { get; set; }
		public static string MySQLDumpPath { get; set; }
		public static bool MySQLRebuildIndex { get; set; }
		public static int SecondInvoiceDocuments { get; set; }
		public static int SecondInvoiceDelay { get; set; }
		public static int XPlaceXDWindow { get; set; }
		public static int YPlaceXDWindow { get; set; }
		public static bool OverrideSecondScreenConfig { get; set; }
		public static int XSecondScreen { get; set; }
		public static int YSecondScreen { get; set; }
		public static int WSecondScreen { get; set; }
		public static int HSecondScreen { get; set; }
		public static bool NetworkDebug { get; set; }
		public static bool AirmenuDebug { get; set; }
		public static bool ConfirmTEFPrinting { get; set; }
		public static string AirMenuCustomUrl { get; set; }
		public static bool AirmenuForceHttp { get; set; }
		public static int CloudSyncInterval { get; set; }
		public static int CloudAccSyncInterval { get; set; }
		/// <summary>Rows sent to the cloud per request (entities, accumulated totals).</summary>
		public static int CloudSyncBatch { get; set; }
		public static int CloudAccSyncBatch { get; set; }
		public static int CashMachineOperationTimeout { get; set; }
		public static int TransactionOperationQueueTimeout { get; set; }
		public static int TransactionOperationClientTimeout { get; set; }
		public static string CashlogyConnectorPath { get; set; }
		public static string CashlogyConnectorIP { get; set; }
		public static int CashlogyConnectorPort { get; set; }
		public static int ListeningPort { get; set; }
		public static int InitializationResponseDelayInSeconds { get; set; }
		public static int MinimumLogLevel { get; set; }
		public static string CurrencyMask { get; set; }
		public static bool ShowMainWindow { get; set; }
		public static bool ShowSecondScreen { get; set; }
		public static int SecondScreenX { get; set; }
		public static int SecondScreenY { get; set; }
		public static string Culture { get; set; }
		public static string InternetCheckAddress { get; set; }
		public static string NetworkTimeServer { get; set; }
		#endregion

		#region Read/Write Config

		/// <summary>
		/// Resets most settings to fixed values before Load reads the file; properties not assigned
		/// here keep whatever value they had. The database defaults depend on the program SolroMex
		/// reports: XDCS and XDPC get DbType 1 with name and password xd, any other gets DbType 2,
		/// the file name xd.db and an empty password.
		/// </summary>
		public static void LoadDefaultValues() {

			ConfigID = 1;
			Terminal = 1;
			Lang = Localization.GetIniDefaultLanguage() ;

			if ((SolroMex.XDProgram != RalnoRa.License.XDProg.XDCS) && (SolroMex.XDProgram != RalnoRa.License.XDProg.XDPC)){
				DbType = 2;
				DbName = "xd.db";
				// Goes through the DbPassword setter, which returns an empty string unchanged.
				DbPassword = "";
			} else {
				DbType = 1;
				DbName = "xd";
				DbPassword = "xd";
			}

			DbServer = "localhost";
			DbUser = "root";
			DbPort = 3306;
			DbExtraOptions = "";
			DbDriver = "";

			LogMode = "full";
			LogSize = 1024;
			TempDb = "xdtemp.db";
			ScreenMode = "normal";
			MouseCursor = "on";
			MultipleInstance = "off";
			PrintSpooler = false;
			VisualIndicators = false;
			AutoScale = false;
			ScaleWidth = 1024;
			ScaleHeight = 768;
			PathDBCONF = Constant.PathXml;
			PathDOCLAYOUT = Constant.PathDocLayout;
			PathIMAGE = Constant.PathImage;
			PathIMAGES = Constant.PathImage;
			PathSKINS = Constant.PathCurrentSkin;
			PathTAG = "";
			Skin = "Base";
			CheckDatabase = "on";
			VerifyDatabase = "on";
			StartupDelay = 0;
			ScriptDebug = "on";
			EmployeeSelection = "on";
			BoardSelection = "on";
			TerminalConfiguration = null;
			DokDebug = "off";
			AutoPConsumo = "";
			StartupFunctionName = "";
			StartupFunctionParameter = "";
			ShowTerminalNumber = "off";
			EnableTerminalUpdates = true;
			PaymanyMCMode = "MANUAL";
			AutoSendTimer = 0;
			ItemsPrefix = "";
			CustomersPrefix = "";
			WBarcodeChars = 7;
			WeightChars = 5;
			WDecimalPosition = 2;
			VBarcodeChars = 7;
			ValueChars = 5;
			VDecimalPosition = 3;
			TVBarcodeChars = 7;
			TValueChars = 5;
			TVDecimalPosition = 3;
			ScannerType = 1;
			ScannerBaudRate = 9600;
			ScannerDataBits = 8;
			ScannerStopBits = 1;
			ScannerParity = 0;
			ScannerReadTimeOut = 200;
			ScannerTerminator = "13";
			ScaleBaudrate = 9600;
			ScaleDatabits = 8;
			ScaleStopbits = 1;
			ScaleParity = 0;
			ScaleReadTimeout = 500;
			ScaleWriteTimeout = 500;
			ScaleCommand = "<<OPEN>> <<WAIT=100>> <<READ>> <<CLOSE>>";
			ScaleDecimalPosition = 3;
			ScaleReadLen = 6;
			ScaleReverse = false;
			ScaleVerify = 0;
			ScaleVerifyAfter = 0;
			LastUserId = 0;
			EmployeeCheckPrint = "TRUE";
			ConfigCheckTimer = 5000;
			Scheduler = "";
			X64BASE = "0";
			UsePreconfig = "off";
			DiscoOnlineInterval = 30;
			DbPool = "True";
			DbCommandTimeout = 300;
			DbConnectionLifetime = 300;
			StartOnScreen = 0;
			// DefaultValuesLoaded reports this flag; nothing in this class sets it back to false.
			_defaultValuesLoaded = true;
			UseAcrobatA4Print = false;
			MonoSafePrint = false;
			IgnoreMySQLVersionCheck = false;
			IsOffline = false;
			OfflineSystemActive = false;
			OfflineDbPort = 3306;
			OfflineDbUser = "root";
			OfflineDbPassword = "xd";
			BackupWithMySQLDump = false;
			MySQLDumpPath = string.Empty;
			MySQLRebuildIndex = false;
			SecondInvoiceDocuments = 2;
			SecondInvoiceDelay = 5000;
			XPlaceXDWindow = 0;
			YPlaceXDWindow = 0;
			OverrideSecondScreenConfig = false;
			WSecondScreen = 0;
			HSecondScreen = 0;
			XSecondScreen = 0;
			YSecondScreen = 0;
			NetworkDebug = false;
			AirmenuDebug = false;
			ConfirmTEFPrinting = true;
			AirMenuCustomUrl = string.Empty;
			AirmenuForceHttp = false;
			CloudSyncInterval = 5;
			CloudAccSyncInterval = 5;
			CloudSyncBatch = 500;
			CloudAccSyncBatch = 500;
			CashMachineOperationTimeout = 90;
			TransactionOperationQueueTimeout = 30000;
			TransactionOperationClientTimeout = 10000;
			CashlogyConnectorPath = "C:\\Cashlogy\\CashlogyConnector\\CashlogyConnector.exe";
			CashlogyConnectorIP = "127.0.0.1";
			CashlogyConnectorPort = 8092;
			ListeningPort = 8094;
			InitializationResponseDelayInSeconds = 10;
			MinimumLogLevel = 2;
			CurrencyMask = "###,###,###,##0.00 €";
			ShowMainWindow = false;
			ShowSecondScreen = true;
			SecondScreenX = 0;
			SecondScreenY = 0;
			Culture = "pt-PT";
			InternetCheckAddress = "127.0.0.1:80";
			NetworkTimeServer = "127.0.0.1";
		}

		/// <summary>
		/// Verifica se os defaultValues foram lidos
		/// <returns>Boolean</returns>
		/// </summary>
		public static bool DefaultValuesLoaded() { return _defaultValuesLoaded; }

		/// <summary>
		/// Writes every public property as an upper-cased NAME = value line in the order reflection
		/// returns them, with null written as empty. The existing file is deleted first, so the
		/// output replaces it even though the writer is opened in append mode.
		/// </summary>
		public static void Save() {

			// With DbName information_schema nothing is written and the existing file is left as
			// it is.
			if (IniFile.DbName == "information_schema")
				return;

			PropertyInfo[] properties;
			StringBuilder confText;
			StreamWriter sw = null;
			string value;

			properties = typeof(IniFile).GetProperties();
			confText = new StringBuilder();
			
			foreach (PropertyInfo pi in properties) {
			
				value ="";

				// The password is written in encrypted form, not as the plain value the property
				// returns.
				if (pi.Name == "DbPassword") {
					value = GetEncryptedPass();
				} else {
					if(pi.GetValue(pi.Name,null) != null)
						value = pi.GetValue(pi.Name, null).ToString();
					else
						value = "";
				}

				// Example: DbPort 3306 becomes DBPORT = 3306; Load splits at '=' and trims, so the
				// spaces do not reach the value.
				confText.AppendLine(pi.Name.ToUpper() + " = " + value);
			}
			
			try {

				if (!Directory.Exists(Constant.PathConfig))
				  Directory.CreateDirectory(Constant.PathConfig);

				if (File.Exists(Constant.PathConfig + Constant.IniFile))
				  File.Delete(Constant.PathConfig + Constant.IniFile);

				sw = new StreamWriter(Constant.PathConfig + Constant.IniFile, true);
				sw.Write(confText.ToString());

			} catch (Exception ex) {
				// Errors are logged and then passed on to the caller.
				Log.Write(ex);
				throw ex;
			} finally {
				if (sw != null)
					sw.Close();
			}
		}

		/// <summary>
		/// Creates the config folder and loads defaults, so keys absent from the file keep them.
		/// Without a file, Save writes one holding the defaults. Otherwise the first '='-separated
		/// piece of each line, trimmed and upper-cased, is the key, and the other pieces, trimmed,
		/// are joined with '=' again as the value. Lines whose key matches no property are ignored.
		/// </summary>
		public static void Load() {
			StreamReader sr = null;

			try {
				if (!Directory.Exists(Constant.PathConfig))
				  Directory.CreateDirectory(Constant.PathConfig);

				LoadDefaultValues();

				if (!File.Exists(Constant.PathConfig + Constant.IniFile)) {
					Save();

				} else {
					string line = "";
					PropertyInfo[] properties = typeof(IniFile).GetProperties();
					sr = new StreamReader(Constant.PathConfig + Constant.IniFile);

					while ((line = sr.ReadLine()) != null) { //read ini file
            string[] itemArray = line.Split('=');

            if (itemArray == null || itemArray.Length == 0)
              continue;

            string key = "";
            string value = "";
            key = itemArray[0].Trim().ToUpper();

            // Example: "DbExtraOptions = a=1;b=2" gives key DBEXTRAOPTIONS and value "a=1;b=2"; a
            // line with no '=' gives an empty value.
            if (itemArray.Length > 1) {
              for (int i = 1; i < itemArray.Length; i++) {
                if (value != "") { value += "="; }
                value += itemArray[i].Trim();
              }
            } else {
              value="";
            }

						foreach (PropertyInfo pi in properties) {
							if(pi.Name.ToUpper() == key) {

								// Int properties take 0 when the text does not parse, so DBPORT =
								// abc sets DbPort to 0, not to the default 3306.
								if(pi.PropertyType.IsEquivalentTo(typeof(int))) {
									int tmpValue = 0;
									Int32.TryParse(value, out tmpValue);
									pi.SetValue(pi.Name, tmpValue, null);
								} else if(pi.PropertyType.IsEquivalentTo(typeof(bool)))  {
									bool boolValue = false;
									// Bool properties are true only for 1, or ON or True in any
									// letter case; anything else, including empty, sets false.
									if (value == "1" || value.ToUpper() == "ON" || value.Equals("True", StringComparison.CurrentCultureIgnoreCase)) 
										boolValue = true;

									pi.SetValue(pi.Name, boolValue, null);
								} else {
									// Strings, DbPassword included, are assigned as read, so the
									// password setter decrypts a prefixed value here.
									pi.SetValue(pi.Name, value, null);
								}
								break;
							}
						}
					}
				}

			} catch (Exception ex) {
				Log.Write(ex);
				throw ex;
			} finally {
				if (sr != null)
					sr.Close();
			}
		}
		/// <summary>
		/// Verifica se o ficheiro de configuração existe.
		/// </summary>
		/// <returns>Boolean</returns>
		public static bool Exists() {
			if (!Directory.Exists(Constant.PathConfig)) 
				return false;
			else {
				if(!File.Exists(Constant.PathConfig + Constant.IniFile))
					return false;
				else
					return true;
			}
		}
		#endregion

		#region Ini File

		/// <summary>
		/// Sets varName = value within a section of fileName and rewrites the whole file. An empty
		/// section searches all lines; an unknown section is appended as a new header at the end. A
		/// matching line in range is replaced; otherwise the new line goes at the end of the
		/// section's range, before later sections. A missing file is created only when
		/// createIfNotExists is true.
		/// </summary>
		public static void AddOrUpdateIniFileVariableValue(string fileName, string section, string varName, string value, bool createIfNotExists = true) {
			if (string.IsNullOrEmpty(varName))
				throw new Exception("Invalid Variable Name");

			Dictionary<string, Tuple<int, int>> sections = new Dictionary<string, Tuple<int, int>>();
			List<string> lines = new List<string>();

			if (File.Exists(fileName)) {
				if (!BuildIniInformation(fileName, out sections, out lines))
					throw new Exception("Unable to read IniFile: " + fileName);
			} else if (!createIfNotExists) {
				throw new Exception("Find doesnt exist:" + fileName);
			}

			int start = 0;
			int end = lines.Count;

			if (!string.IsNullOrEmpty(section)) {
				if (sections.ContainsKey(section)) {
					start = sections[section].Item1;
					end = sections[section].Item2;
				} else {
					lines.Add("[" + section + "]");
					// The header's own index starts the range and end is just past it, so the new
					// variable is written right after the header.
					start = lines.Count - 1;
					end = lines.Count;
				}
			}

			for (int i = start; i < end; i++) {
				// The match is case-sensitive and keeps any leading spaces of the line, so "
				// Port=1" does not match Port.
				if (GetVariableName(lines[i]) == varName) {
					lines[i] = varName + " = " + value;
					try {
						File.WriteAllLines(fileName, lines);
					} catch (Exception ex) {
						Log.Write(ex);
						throw;
					}
					return;
				}
			}

			List<string> newLines = new List<string>();
			for (int i = 0; i < end; i++)
				newLines.Add(lines[i]);

			newLines.Add(varName + " = " + value);

			for (int i = end; i < lines.Count; i++)
				newLines.Add(lines[i]);

			try {
				File.WriteAllLines(fileName, newLines);
			} catch (Exception ex) {
				Log.Write(ex);
				throw;
			}
		}

		/// <summary>
		/// Returns the text after the first '=', less the one space the add method writes after it.
		/// An unknown section makes the search cover the whole file. A missing variable returns "".
		/// </summary>
		public static string GetVariableValueFromIniFile(string fileName, string section, string varName) {
			if (string.IsNullOrEmpty(varName))
				return "";

			Dictionary<string, Tuple<int, int>> sections = new Dictionary<string, Tuple<int, int>>();
			List<string> lines = new List<string>();

			// Unlike the add method, a missing file fails here, since BuildIniInformation cannot
			// open it and returns false.
			if (!BuildIniInformation(fileName, out sections, out lines))
				throw new Exception("Unable to read " + fileName);

			try {
				int start = 0;
				int end = lines.Count;

				// A null section throws from the dictionary lookup; it is logged and passed on.
				if (sections.ContainsKey(section)) {
					Tuple<int, int> bounds = sections[section];
					start = bounds.Item1;
					end = bounds.Item2;
				}

				int i = start;
				while (i < end) {
					if (GetVariableName(lines[i]) == varName)
						return GetVariableValue(lines[i]);
					i++;
				}
			} catch (Exception ex) {
				Log.Write(ex);
				throw;
			}
			return "";
		}

		/// <summary>
		/// Reads every line into lines and records, per section name, the header's index and the
		/// index one past the section's last line. Lines before the first header get no entry
		/// unless the file has no header at all, in which case the empty name covers the whole
		/// file. Any read error, including a missing file or a repeated section name (Add throws on
		/// a duplicate key), is logged and reported as false.
		/// </summary>
		private static bool BuildIniInformation(string fileName, out Dictionary<string, Tuple<int, int>> dic, out List<string> lines) {
			dic = new Dictionary<string, Tuple<int, int>>();
			lines = new List<string>();
			string line = "";
			int lineIndex = -1;
			string currentSection = "";
			int sectionStart = 0;

			try {
				using (StreamReader sr = new StreamReader(fileName)) {
					while ((line = sr.ReadLine()) != null) {
						lineIndex++;
						if (!string.IsNullOrEmpty(line) && line.Trim().StartsWith("[")) {
							if (!string.IsNullOrEmpty(currentSection) && GetSectionName(line) != "" && lineIndex > 0)
								dic.Add(currentSection, new Tuple<int, int>(sectionStart, lineIndex));

							currentSection = GetSectionName(line);
							sectionStart = lineIndex;
						}
						lines.Add(line);
					}
					// Closes the last section at lineIndex + 1 so its range includes the final
					// line; an empty file gives the empty name with range 0 to 0.
					dic.Add(currentSection, new Tuple<int, int>(sectionStart, lineIndex + 1));
				}
			} catch (Exception ex) {
				Log.Write(ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Drops every '[' and keeps the text before the first ']', so "[Main] ; note" gives Main;
		/// leading spaces stay, so " [Main]" gives " Main".
		/// </summary>
		private static string GetSectionName(string line) {
			string name = line.Replace("[", "");
			string[] parts = name.Split(']');
			if (parts != null && parts.Length >= 1)
				return parts[0];
			return "";
		}

		/// <summary>
		/// Text before the first '=' with trailing spaces removed, or empty when there is no '=';
		/// "Port = 80" gives Port.
		/// </summary>
		private static string GetVariableName(string line) {
			if (string.IsNullOrEmpty(line) || !line.Contains("="))
				return "";

			string[] parts = line.Split('=');
			if (parts != null && parts.Length > 0)
				return parts[0].TrimEnd();
			return "";
		}

		private static string GetVariableValue(string line) {
			if (string.IsNullOrEmpty(line) || !line.Contains("="))
				return "";

			string[] parts = line.Split('=');
			// The pieces are joined with '=' again, so "a=b=c" gives "b=c"; the space after the
			// first '=' is dropped, so "Port = 80" gives "80".
			string value = "";
			for (int i = 1; i < parts.Length; i++)
				value += (i > 1 ? "=" : "") + parts[i];
			if (value.StartsWith(" "))
				value = value.Substring(1);
			return value;
		}

		#endregion

		#region DB PASS Methods

		/// <summary>
		/// A value starting with the prefix has it removed, is decoded from Base64 and decrypted,
		/// so text written by GetEncryptedPass comes back as the original password; any other
		/// value, such as a password typed plainly into the file, is returned as is.
		/// </summary>
		public static string ParsePassword(string pass) {
			if (string.IsNullOrEmpty(pass))
				return pass;

			if (pass.StartsWith(_prefix)) {
				string decoded = pass.Substring(_prefix.Length).FromBase64();
				decoded = SimpleCrypt.Decrypt(decoded, "INI_CRYPT_KEY_PLACEHOLDER");
				return decoded;
			}
			return pass;
		}

		/// <summary>
		/// Inverse of ParsePassword: encrypts the plain password, Base64-encodes it and puts the
		/// prefix in front.
		/// </summary>
		private static string GetEncryptedPass() {
			return _prefix + SimpleCrypt.Encrypt(_dbPassword, "INI_CRYPT_KEY_PLACEHOLDER").ToBase64();
		}

		#endregion
  }
}
