/*
 * Keeps the application settings as static properties and stores them in a KEY = value text file
 * in the working directory. Load first applies the defaults. When no file exists it writes them
 * out through Save; otherwise it reads the file and assigns each matching property by reflection,
 * so keys absent from the file keep their defaults. Save and Load find the settings by reflecting
 * over this class, so every public static property here becomes a key in the file.
 * AddOrUpdateIniFileVariableValue and GetVariableValueFromIniFile edit or read any section-based
 * ini file, and both use BuildIniInformation to map each section name to its range of lines.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Collections.Generic;

namespace RalnoRa.Utils {
    internal static class IniFile {

        /// <summary>
        /// Sets every setting to its default and raises the flag that DefaultValuesLoaded reports;
        /// Load calls this before reading the file.
        /// </summary>
        public static void LoadDefaultValues() {
            CashlogyConnectorPath = "C:\\Cashlogy\\CashlogyConnector\\CashlogyConnector.exe";
            CashlogyConnectorIP = "127.0.0.1";
            CashlogyConnectorPort = 8092;
            ListeningPort = 8094;
            InitializationResponseDelayInSeconds = 10;
            LogSize = 1024;
            MinimumLogLevel = 2;
            CurrencyMask = "###,###,###,##0.00 €";
            ShowMainWindow = false;
            ShowSecondScreen = true;
            SecondScreenX = 0;
            SecondScreenY = 0;
            Culture = "pt-PT";
            _defaultValuesLoaded = true;
        }

        public static bool DefaultValuesLoaded() {
            return _defaultValuesLoaded;
        }

        public static void Save() {
            // Each public static property of this class becomes one line; for static properties
            // the object argument passed to GetValue is ignored.
            PropertyInfo[] listProperties = typeof(IniFile).GetProperties();

            StringBuilder sb = new StringBuilder();

            StreamWriter sw = null;

            foreach (PropertyInfo bd in listProperties) {
                string value;
                if (bd.GetValue(bd.Name, null) != null) {
                    value = bd.GetValue(bd.Name, null).ToString();
                } else {
                    value = string.Empty;
                }

                // Names are written upper-cased, e.g. LISTENINGPORT = 8094, and Load compares them
                // upper-cased too; bools are written as True or False, which Load reads back as
                // true and false.
                sb.AppendLine(bd.Name.ToUpper() + " = " + value);
            }

            try {
                if (!Directory.Exists(Constant.PathConfig)) {
                    Directory.CreateDirectory(Constant.PathConfig);
                }

                // The old file is removed first, so the appending writer below starts on an empty
                // file and the file ends up holding exactly the current values.
                if (File.Exists(Constant.PathConfig + Constant.IniFile)) {
                    File.Delete(Constant.PathConfig + Constant.IniFile);
                }

                sw = new StreamWriter(Constant.PathConfig + Constant.IniFile, true);
                sw.Write(sb.ToString());
            } catch (Exception ex) {
                XDLogger.Error(ex);
                throw;
            } finally {
                if (sw != null) {
                    sw.Close();
                }
            }
        }

        public static void Load() {
            StreamReader sr = null;

            // Defaults are applied first, so a setting missing from the file keeps its default
            // value; unknown keys in the file are ignored.
            LoadDefaultValues();

            try {
                if (!Directory.Exists(Constant.PathConfig)) {
                    Directory.CreateDirectory(Constant.PathConfig);
                }
                if (!File.Exists(Constant.PathConfig + Constant.IniFile)) {
                    // With no file yet, the defaults are written out, so the next start finds a
                    // complete file.
                    Save();
                } else {
                    sr = new StreamReader(Constant.PathConfig + Constant.IniFile, Encoding.UTF8);

                    string line = string.Empty;

                    PropertyInfo[] listProperties = typeof(IniFile).GetProperties();

                    while ((line = sr.ReadLine()) != null) {
                        // Splitting on every '=' lets a value contain '=' itself: the pieces after
                        // the first are trimmed and rejoined below, so KEY = a=b gives a=b.
                        string[] fieldValue = line.Split('=');

                        if (fieldValue != null && fieldValue.Length > 0) {
                            string fieldName = string.Empty;
                            string value = string.Empty;

                            fieldName = fieldValue[0].Trim().ToUpper();

                            if (fieldValue.Length > 1) {
                                for (int i = 1; i < fieldValue.Length; i++) {
                                    if (value != string.Empty) {
                                        value += "=";
                                    }

                                    value += fieldValue[i].Trim();
                                }
                            } else {
                                value = string.Empty;
                            }

                            // The key is matched against the property names without regard to
                            // case. A line without '=' that names a property still sets it, to 0,
                            // false or an empty string.
                            foreach (PropertyInfo bd in listProperties) {
                                if (bd.Name.ToUpper() == fieldName) {
                                    if (bd.PropertyType.IsEquivalentTo(typeof(int))) {
                                        int intValue = 0;

                                        // A value that does not parse as an int stores 0, not the
                                        // default.
                                        int.TryParse(value, out intValue);

                                        bd.SetValue(bd.Name, intValue, null);

                                        break;
                                    } else if (bd.PropertyType.IsEquivalentTo(typeof(bool))) {
                                        bool boolValue = false;

                                        // 1, ON in any case and True in any case count as true;
                                        // any other text, including an empty value, stores false.
                                        if (value == "1" || value.ToUpper() == "ON" || value.Equals("True", StringComparison.CurrentCultureIgnoreCase)) {
                                            boolValue = true;
                                        }

                                        bd.SetValue(bd.Name, boolValue, null);

                                        break;
                                    } else {
                                        bd.SetValue(bd.Name, value, null);

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                XDLogger.Error(ex);
                throw;
            } finally {
                if (sr != null) {
                    sr.Close();
                }
            }
        }

        public static bool Exists() {
            if (!Directory.Exists(Constant.PathConfig)) {
                return false;
            } else if (!File.Exists(Constant.PathConfig + Constant.IniFile)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Function <c>AddOrUpdateIniFileVariableValue</c> adds additional entition to the iniFileName. Optionally puts it into a specific section
        /// </summary>        
        public static void AddOrUpdateIniFileVariableValue(string fileName, string section, string varName, string value, bool createIfNotExists = true) {
            // An empty name is rejected before the file is touched.
            if (string.IsNullOrEmpty(varName)) {
                throw new Exception("Invalid Variable Name");
            }

            Dictionary<string, Tuple<int, int>> dic = new Dictionary<string, Tuple<int, int>>();
            List<string> iniFileLines = new List<string>();

            // A missing file is accepted only when createIfNotExists is set; the method then
            // starts from an empty list of lines, and the write below creates the file.
            if (File.Exists(fileName)) {
                if (!BuildIniInformation(fileName, out dic, out iniFileLines)) {
                    throw new Exception("Unable to read IniFile: " + fileName);
                }
            } else {
                if (!createIfNotExists) {
                    throw new Exception("Find doesnt exist:" + fileName);
                }
            }

            // Without a section, the whole file is searched and a new variable is added at the
            // end.
            int firstLine = 0;
            int lastLine = iniFileLines.Count;

            if (!string.IsNullOrEmpty(section)) {
                if (dic.ContainsKey(section)) {
                    firstLine = dic[section].Item1;
                    lastLine = dic[section].Item2;
                } else {
                    // An unknown section gets its header appended at the end. First and last are
                    // both set past the header, so the search loop is skipped and the variable is
                    // placed right after the new header.
                    iniFileLines.Add("[" + section + "]");
                    lastLine = iniFileLines.Count;
                    firstLine = lastLine;
                }
            }

            // A section's range starts at its header line and ends just before the next header.
            for (int i = firstLine; i < lastLine; i++) {
                // Names are compared case-sensitively, and GetVariableName keeps leading spaces,
                // so an indented key matches only with the same indentation.
                if (GetVariableName(iniFileLines[i]) == varName) {
                    // An existing entry is rewritten in place as name = value and the file is
                    // saved at once; all other lines stay as they were.
                    iniFileLines[i] = varName + " = " + value;
                    try {
                        File.WriteAllLines(fileName, iniFileLines);
                    } catch (Exception ex) {
                        Console.WriteLine(ex);
                        throw;
                    }
                    return;
                }
            }

            // When the name is not found, the new line is inserted at lastLine, the end of the
            // range, just before the next header. For the lines [A], x=1, [B], y=2 and section A,
            // the range is (0,2), so z = v lands between x=1 and [B].
            List<string> newIniFileLines = new List<string>();

            for (int i = 0; i < lastLine; i++) {
                newIniFileLines.Add(iniFileLines[i]);
            }

            newIniFileLines.Add(varName + " = " + value);

            for (int i = lastLine; i < iniFileLines.Count; i++) {
                newIniFileLines.Add(iniFileLines[i]);
            }

            try {
                File.WriteAllLines(fileName, newIniFileLines);
            } catch (Exception ex) {
                XDLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Function <c>GetVariableValueFromIniFile</c> returns string value of a specified section and variable name from a .ini file
        /// </summary>
        ///    <param name="fileName">Ini file path</param>
        ///    <param name="section">Section name from Ini file from where it should read</param>
        ///    <param name="varName">Variable name which value should be read</param>
        public static string GetVariableValueFromIniFile(string fileName, string section, string varName) {
            // An empty name returns an empty string without reading the file; a file that cannot
            // be read raises an exception.
            if (string.IsNullOrEmpty(varName)) {
                return string.Empty;
            }

            Dictionary<string, Tuple<int, int>> dic;
            List<string> iniFileLines;

            if (!BuildIniInformation(fileName, out dic, out iniFileLines)) {
                throw new Exception("Unable to read " + fileName);
            }

            try {
                int firstLine = 0;
                int lastLine = iniFileLines.Count;

                // A section the file does not contain falls back to searching every line.
                if (dic.ContainsKey(section)) {
                    Tuple<int, int> limits = dic[section];

                    firstLine = limits.Item1;
                    lastLine = limits.Item2;
                }

                for (int i = firstLine; i < lastLine; i++) {
                    if (GetVariableName(iniFileLines[i]) == varName) {
                        // One space after '=' is dropped; for "Port = 80" the result is "80".
                        return GetVariableValue(iniFileLines[i]);
                    }
                }
            } catch (Exception ex) {
                XDLogger.Error(ex);
                throw;
            }

            return string.Empty;
        }

        // BuildIniInformation
        /// <summary>
        /// Function <c>BuildIniInformation</c> returns dictionary of sections and their first position and last position
        /// </summary>
        ///    <param name="fileName">Ini file path</param>
        ///    <returns>Dictionary of sections with first position and last position in iniFileLines list</returns>
        static private bool BuildIniInformation(string fileName, out Dictionary<string, Tuple<int, int>> dic, out List<string> lines) {
            dic = new Dictionary<string, Tuple<int, int>>();
            lines = new List<string>();

            string line = string.Empty;
            // actualLine is the zero-based index of the line just read, so the stored ranges index
            // directly into lines.
            int actualLine = -1;

            string sectionName = string.Empty;

            int firstLine = 0;

            try {
                using (StreamReader reader = new StreamReader(fileName)) {
                    while ((line = reader.ReadLine()) != null) {
                        actualLine++;

                        // A line whose trimmed text starts with '[' is a header. The range of the
                        // section before it is closed at this line, which is excluded from that
                        // range.
                        if (!string.IsNullOrEmpty(line) && line.Trim().StartsWith("[")) {
                            // Lines before the first header have no name and get no entry here;
                            // the empty name gets an entry only when the file has no header at
                            // all.
                            if ((!string.IsNullOrEmpty(sectionName))
                                && (GetSectionName(line) != string.Empty)
                                && (actualLine > 0)) {
                                dic.Add(sectionName, new Tuple<int, int>(firstLine, actualLine));
                            }

                            sectionName = GetSectionName(line);

                            firstLine = actualLine;
                        }

                        lines.Add(line);
                    }

                    // The last section runs to the end of the file: for [A], x=1, [B], y=2 this
                    // gives A (0,2) and B (2,4). An empty file yields only an empty-named entry
                    // (0,0). A repeated section name makes Add throw, which is logged and turned
                    // into a false result.
                    dic.Add(sectionName, new Tuple<int, int>(firstLine, actualLine + 1));
                }
            } catch (Exception ex) {
                XDLogger.Error(ex);
                return false;
            }

            return true;
        }

        static private string GetSectionName(string line) {
            // Removes every '[' and keeps the text before the first ']', so [Main] gives Main;
            // surrounding spaces are not trimmed.
            string[] sectionName = line.Replace("[", "").Split(']');

            if (sectionName != null && sectionName.Length >= 1) {
                return sectionName[0];
            }

            return string.Empty;
        }

        static private string GetVariableName(string line) {
            // Lines without '=', such as headers and blank lines, have no name.
            if (string.IsNullOrEmpty(line) || !line.Contains("=")) {
                return string.Empty;
            }

            string[] variable = line.Split('=');

            if (variable != null && variable.Length >= 1) {
                // Returns the text before the first '=' with trailing spaces removed, so Port = 80
                // gives Port.
                return variable[0].TrimEnd();
            }

            return string.Empty;
        }

        static private string GetVariableValue(string line) {
            if (string.IsNullOrEmpty(line) || !line.Contains("=")) {
                return string.Empty;
            }

            string[] variable = line.Split('=');

            string value = string.Empty;

            for (int i = 1; i < variable.Length; i++) {
                // Pieces are rejoined with the '=' characters, so "K=a=b" yields "a=b".
                if (i > 1) {
                    value += "=";
                }
                value += variable[i];
            }

            if (value.StartsWith(" ")) {
                value = value.Substring(1);
            }

            return value;
        }

        /// <summary>
        /// Set only by LoadDefaultValues, so it stays false until the defaults have been applied.
        /// </summary>
        static private bool _defaultValuesLoaded = false;

        public static string CashlogyConnectorPath { get; set; } = string.Empty;
        public static string CashlogyConnectorIP { get; set; } = string.Empty;
        public static int CashlogyConnectorPort { get; set; } = 0;
        public static int ListeningPort { get; set; } = 0;
        public static int InitializationResponseDelayInSeconds { get; set; } = 10;

        //  Log
        public static int LogSize { get; set; } = 1024;
        public static int MinimumLogLevel { get; set; } = 2;

        // XDCashlogyMain
        public static string CurrencyMask { get; set; } = string.Empty;
        public static bool ShowMainWindow { get; set; } = false;
        public static bool ShowSecondScreen { get; set; } = true;
        public static int SecondScreenX { get; set; } = 0;
        public static int SecondScreenY { get; set; } = 0;

        // Culture
        public static string Culture { get; set; } = "pt-PT"; // Default Language

    }
}
