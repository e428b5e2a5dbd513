using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Runs a printing layout (a .dok script) through a printer driver. A layout is text, line by
    /// line; a line of the form <c>&lt;&lt;COMMAND=VALUE&gt;&gt;</c> (or <c>&lt;&lt;COMMAND VALUE&gt;&gt;</c>)
    /// is a command, a line starting with <c>&lt;&lt;!</c> is a comment, any other line is printed
    /// after its <c>[$NAME]</c> variables are filled in.
    /// <list type="bullet">
    /// <item><c>IF=[$VAR]|EQ|value</c> / <c>ELSE</c> / <c>ENDIF</c> (nestable) print their lines only
    /// when the two sides are equal: numbers compare as numbers, the rest as text ignoring case.</item>
    /// <item><c>DBVAL=BEGIN</c> [index] ... <c>DBVAL=END</c> repeat their lines for each row of the next
    /// data table given (or of the table with that index); in them <c>[#COLUMN]</c>,
    /// <c>[#COLUMN,width]</c> or <c>[#COLUMN,width,L|R|C]</c> print a column of the row (a width of -3
    /// is left to the driver).</item>
    /// <item><c>REGION</c>/<c>ENDREGION</c> only group lines; <c>SET=[$NAME],value</c> (or
    /// <c>SETVAR</c>) sets a variable; <c>TPAVAR=value</c> prints a card terminal text as the
    /// <c>[$TPAVAR]</c> variable;
    /// <c>QRSIZE</c>, <c>BARCODEWIDTH</c>, <c>BARCODEHEIGHT</c>, <c>IMAGEWIDTH</c>, <c>IMAGEHEIGHT</c> size
    /// what follows; <c>CANCELPRINTING</c> stops the job.</item>
    /// <item>Formatting and device commands (<c>ADDX</c>, <c>ADDY</c>, <c>ALIGN</c>, <c>BARCODE</c>,
    /// <c>ESCAPE</c>, <c>FONTBOLD</c>, <c>FONTCOLOR</c>, <c>FONTNAME</c>, <c>FONTSIZE</c>,
    /// <c>FONTUNDERLINE</c>, <c>IMAGE</c>, <c>MARW</c>, <c>PAPERCUT</c>, <c>PRINTRESET</c>,
    /// <c>QRCODE</c>) go to the driver.</item>
    /// </list>
    /// A driver turns each command into a function (PRINT, BARCODE, IMAGE, QRCODE, or IGNORE when
    /// the command only changed its state) that <see cref="PrintPage(bool, object)"/> then carries out.
    /// </summary>
    public abstract class PrinterBase : IDisposable
    {
        protected PrinterOrderBE _printerOrder;
        protected string _printingPrinter;
        protected string _printingText;
        protected List<PrinterVars> _printingVars;
        protected List<DataTable> _printingDataTableList;
        protected bool _printToDb;
        protected bool _printToPrinter;
        protected StreamWriter _printQueueFile;
        protected string _printQueueFileName;

        /// <summary>The text queued for the print server (one line per output line) when printing to the database.</summary>
        protected string _databaseBuffer = string.Empty;

        /// <summary>QR code size (pixels per module for drawn codes, pixels for device codes).</summary>
        protected int _qrSize;
        protected int _barCodeWidth;
        protected int _barCodeHeight;
        protected int _imageWidth;
        protected int _imageHeight;

        /// <summary>The current line is inside an IF block.</summary>
        protected bool _printingConditionFlag;

        /// <summary>Every enclosing IF holds (meaningful while <see cref="_printingConditionFlag"/>).</summary>
        protected bool _printingConditionIsTrue = true;

        private readonly Stack<bool> _conditions = new Stack<bool>();

        protected PrinterBase(PrinterOrderBE printerOrder)
        {
            _printerOrder = printerOrder;
            _printingVars = new List<PrinterVars>();
            _printingDataTableList = new List<DataTable>();
            _printingText = string.Empty;
            _printingPrinter = string.Empty;
            _printToPrinter = true;
            _printToDb = false;
            _qrSize = 5;
        }

        #region Public

        public PrinterOrderBE PrinterOrder
        {
            get { return _printerOrder; }
            set { _printerOrder = value; }
        }

        public List<PrinterVars> PrintingVars
        {
            get { return _printingVars; }
        }

        /// <summary>Output is queued (as text) for a print server instead of, or besides, printed.</summary>
        public bool PrintToDb
        {
            get { return _printToDb; }
            set { _printToDb = value; }
        }

        public bool PrintToPrinter
        {
            get { return _printToPrinter; }
            set { _printToPrinter = value; }
        }

        public string PrinterPort
        {
            get { return _printingPrinter; }
            set { _printingPrinter = value; }
        }

        /// <summary>Adds a data table for the next DBVAL block (tables are taken in the order added).</summary>
        public void AddDataTable(DataTable dataTable)
        {
            if (_printingDataTableList == null)
                _printingDataTableList = new List<DataTable>();
            _printingDataTableList.Add(dataTable);
        }

        public abstract void Print(string text);

        /// <summary>Prints a layout that belongs to no sale document (no validation, no fiscal data of a document).</summary>
        public void PrintFromFile(string fileName)
        {
            PrintFromFile(fileName, false, null, null);
        }

        public virtual void PrintFromFile(string fileName, bool requiresValidation, XConfigDocumentsSeriesBE xconfigDocumentSerie, DocumentHeaderBE document, Dictionary<string, string> preReplaceVariables = null)
        {
            string printingText = string.Empty;
            PrintFromFileInjectionPoint();
            if (_printToDb && (GlobalVars.PrintQueueToFiles))
            {
                // The queue file name is built from the server path, the terminal and the order
                // id. The file is opened in append mode.
                _printQueueFileName = Constant.PathServerDatabase + IniFile.Terminal.ToString() + _printerOrder.Id.ToString();
                _printQueueFile = new StreamWriter(_printQueueFileName, true);
            }
            try
            {
                //DOKDEBUG
                if (!IniFile.DokDebug.ToUpper().Equals("ON") && GlobalVars.GlobalDictDok != null && GlobalVars.GlobalDictDok.ContainsKey(fileName.Replace(Constant.PathDocLayout,"").ToLower()))
                {
                    printingText = GlobalVars.GlobalDictDok[fileName.Replace(Constant.PathDocLayout, "").ToLower()];
                }
                else
                {
                    StreamReader file = new StreamReader(fileName);
                    printingText = file.ReadToEnd();
                    file.Close();
                }

                if (requiresValidation)
                {
                    PrinterFixedBO.GetInstance().ValidateDOK(printingText);
                }

				// Translation runs before the business, fiscal and caller-supplied placeholders
				// are filled in. Text inserted from those values is therefore not translated.
				printingText = PrinterFixedBO.GetInstance().TranslateDOK(printingText);
                printingText = printingText.Replace("[$BUSINESS_DATA_GLOBAL]", GlobalVars.BusinessDataGlobal);
                printingText = printingText.Replace("[$FISCAL_DATA]", Constant.GetFiscalData(xconfigDocumentSerie, document));

                if (preReplaceVariables != null)
                {
                    foreach (var preReplaceVariable in preReplaceVariables)
                    {
                        // Caller variables are matched as [$Key] with the key used as given,
                        // without case conversion.
                        printingText = printingText.Replace($"[${preReplaceVariable.Key}]", preReplaceVariable.Value);
                    }
                }

                Print(printingText);
                if (_printToDb && (GlobalVars.PrintQueueToFiles))
                {
                    // The queue file is closed and then renamed with the printer id as its
                    // extension. This only happens after Print returns without throwing.
                    _printQueueFile.Close();
                    System.IO.File.Move(_printQueueFileName, _printQueueFileName + "." + _printerOrder.PrinterId.ToString());
                }
            }
            catch (FileNotFoundException)
            {
                // A missing layout file is reported with a translated message. Other exceptions
                // pass through unchanged.
                throw (new Exception(Language.Translate(44324)));
            }
        }

        protected virtual void PrintFromFileInjectionPoint() { }

        public abstract string[] GetInstalledPrinters();

        public abstract string GetOSDefaultPrinter();

        public abstract bool IsValid();

        public virtual void Dispose()
        {
            _printingVars?.Clear();
            _printingDataTableList?.Clear();
        }

        #endregion

        #region Driver hooks

        protected abstract void PrintScriptCmdAddX(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdAddY(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdAlign(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdBarcode(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdEscape(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdFontBold(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdFontColor(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdFontName(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdFontSize(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdFontUnderline(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdImage(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdMarW(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdPaperCut(out string scriptFunction, out string scriptValue, string commandValue, string textLine);
        protected abstract void PrintScriptCmdPrintReset(out string scriptFunction, out string scriptValue, string commandValue, string textLine);

        /// <summary>QRCODE: prints its value as a QR code (drivers may override).</summary>
        protected virtual void PrintScriptCmdQRCode(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (PrintScriptCmdIgnore(out scriptFunction, out scriptValue)) return;
            scriptFunction = "QRCODE";
            scriptValue = commandValue;
        }

        protected abstract void PrintPageCmdBarcode(object extraParameter, ref string scriptValue);
        protected abstract void PrintPageCmdCancelPrinting(ref bool returnNotBreak);
        protected abstract void PrintPageCmdImage(object extraParameter, ref string scriptValue);
        protected abstract void PrintPageCmdPrint(object extraParameter, ref string scriptValue);
        protected abstract void PrintPageCmdQRCode(object extraParameter, ref string scriptValue);

        /// <summary>Run once before the layout (page sizes and the like).</summary>
        protected abstract void PrintPageInjectionPointSetup(object extraParameter);

        /// <summary>Queues one output line for the print server.</summary>
        protected virtual void PrintToDatabase(string lineToPrint)
        {
            // Queuing needs an order, because the order identifies the output.
            if (_printerOrder == null)
            {
                throw (new Exception("No order specified"));
            }
            for (int nLoop = 0; nLoop < _printingVars.Count; nLoop++)
            {
                // QRCODE and BARCODE lines keep their placeholders unreplaced.
                if (!lineToPrint.StartsWith("<<QRCODE") && !lineToPrint.StartsWith("<<BARCODE"))
                {
                    // In IF lines, carriage returns and line feeds are removed from the variable
                    // value so the condition stays on one line.
                    if (lineToPrint.StartsWith("<<IF") && !string.IsNullOrEmpty(_printingVars[nLoop].VarValue))
                        lineToPrint = lineToPrint.Replace("[$" + _printingVars[nLoop].VarName + "]", _printingVars[nLoop].VarValue.Replace("\r", string.Empty).Replace("\n", string.Empty));
                    else
                        lineToPrint = lineToPrint.Replace("[$" + _printingVars[nLoop].VarName + "]", _printingVars[nLoop].VarValue);
                }
            }
            if (GlobalVars.PrintQueueToFiles)
            {
                //SET THE PROPERTIES OF THE ORDER
                try
                {
                    // Each queued line must be a single line of the file, so line breaks are
                    // removed before WriteLine.
                    lineToPrint = lineToPrint.Replace("\r", "");
                    lineToPrint = lineToPrint.Replace("\n", "");
                    _printQueueFile.WriteLine(lineToPrint);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }
            else
            {
                // Buffered lines are joined with newlines, with no newline before the first one.
                if (!string.IsNullOrEmpty(_databaseBuffer))
                {
                    _databaseBuffer += "\n";
                }
                _databaseBuffer += lineToPrint;
            }
        }


        /// <summary>Lets a driver adjust a value set by SETVAR before it is stored.</summary>
        protected abstract void SetPrintingVarSetValue(ref string varValue);

        /// <summary>A driver that prints an ESCAPE line of a DBVAL block itself appends it and returns true.</summary>
        protected abstract bool ExtractDataFromDataTableEscape(string tempString, StringBuilder finalString);

        /// <summary>A driver that prints a BARCODE line of a DBVAL block itself appends it and returns true.</summary>
        protected abstract bool ExtractDataFromDataTableBarcode(string tempString, StringBuilder finalString);

        /// <summary>Lets a driver decide a column width given as a negative marker.</summary>
        protected abstract void ExtractFromDataTableFieldX(string fieldValue, ref int fieldX);

        #endregion

        #region Helpers for drivers

        /// <summary>
        /// True (and the function set to IGNORE) when the current line sits in an IF that does not
        /// hold, so the command must not act.
        /// </summary>
        protected bool PrintScriptCmdIgnore(out string scriptFunction, out string scriptValue)
        {
            if (_printingConditionFlag && !_printingConditionIsTrue)
            {
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
                return true;
            }
            scriptFunction = string.Empty;
            scriptValue = string.Empty;
            return false;
        }

        /// <summary>A line with no command of its own for this driver: printed as text.</summary>
        protected void PrintScriptCmdDefault(out string scriptFunction, out string scriptValue, string textLine)
        {
            if (PrintScriptCmdIgnore(out scriptFunction, out scriptValue)) return;
            scriptFunction = "PRINT";
            scriptValue = textLine ?? string.Empty;
        }

        /// <summary>The "auto" width (-3): the value's own length.</summary>
        protected void ExtractFromDataTableFieldXCommon(string fieldValue, ref int fieldX)
        {
            fieldX = (fieldValue ?? string.Empty).Length;
        }

        /// <summary>
        /// The value a placeholder prints: the printing variable of that name (set by the caller or
        /// by SETVAR) when there is one, else <paramref name="defaultValue"/>.
        /// </summary>
        protected string GetVariableValue(string placeholder, string defaultValue)
        {
            string name = (placeholder ?? string.Empty).Trim();
            if (name.StartsWith("[$") && name.EndsWith("]"))
                name = name.Substring(2, name.Length - 3);

            var variable = _printingVars?.FirstOrDefault(v => v != null && v.VarName != null
                && string.Equals(v.VarName.Trim(), name, StringComparison.OrdinalIgnoreCase));
            return variable != null ? variable.VarValue : defaultValue;
        }

        /// <summary>Fills every <c>[$NAME]</c> of the text that names a printing variable (names ignore case).</summary>
        protected string GetPrintingVarsValue(string text)
        {
            if (string.IsNullOrEmpty(text) || _printingVars == null || !text.Contains("[$"))
                return text;

            return Regex.Replace(text, @"\[\$([^\]]+)\]", m =>
            {
                var variable = _printingVars.FirstOrDefault(v => v != null && v.VarName != null
                    && string.Equals(v.VarName.Trim(), m.Groups[1].Value.Trim(), StringComparison.OrdinalIgnoreCase));
                return variable != null ? (variable.VarValue ?? string.Empty) : m.Value;
            });
        }

        /// <summary>
        /// A text line with the licence data, the fixed placeholders (date and time, terminal, database
        /// settings, country) and then the printing variables filled in.
        /// </summary>
        protected string FillPrintingValues(string scriptValue)
        {
            scriptValue = RalnoRa.Utils.SolroMex.ReplaceLicenseInfo(scriptValue);

            // Date and time placeholders default to the current local time but can be overridden
            // through GetVariableValue.
            scriptValue = scriptValue.Replace("[$DAY]", GetVariableValue("[$DAY]", DateTime.Now.ToString("dd")));
            scriptValue = scriptValue.Replace("[$MONTH]", GetVariableValue("[$MONTH]", DateTime.Now.ToString("MM")));
            scriptValue = scriptValue.Replace("[$YEAR]", GetVariableValue("[$YEAR]", DateTime.Now.ToString("yyyy")));
            scriptValue = scriptValue.Replace("[$HOUR]", GetVariableValue("[$HOUR]", DateTime.Now.ToString("HH")));
            scriptValue = scriptValue.Replace("[$MINUTE]", GetVariableValue("[$MINUTE]", DateTime.Now.ToString("mm")));
            scriptValue = scriptValue.Replace("[$SECOND]", GetVariableValue("[$SECOND]", DateTime.Now.ToString("ss")));
            scriptValue = scriptValue.Replace("[$LANG]", GetVariableValue("[$LANG]", IniFile.Lang.ToString()));
            scriptValue = scriptValue.Replace("[$TERMINAL]", GetVariableValue("[$TERMINAL]", IniFile.Terminal.ToString()));
            scriptValue = scriptValue.Replace("[$DBTYPE]", GetVariableValue("[$DBTYPE]", IniFile.DbType.ToString()));
            scriptValue = scriptValue.Replace("[$DBSERVER]", GetVariableValue("[$DBSERVER]", IniFile.DbServer.ToString()));
            scriptValue = scriptValue.Replace("[$DBPORT]", GetVariableValue("[$DBPORT]", IniFile.DbPort.ToString()));
            scriptValue = scriptValue.Replace("[$DBNAME]", GetVariableValue("[$DBNAME]", IniFile.DbName.ToString()));
            scriptValue = scriptValue.Replace("[$DBUSERNAME]", GetVariableValue("[$DBUSERNAME]", IniFile.DbUser.ToString()));
            scriptValue = scriptValue.Replace("[$DBPASSWORD]", GetVariableValue("[$DBPASSWORD]", IniFile.DbPassword.ToString()));
            scriptValue = scriptValue.Replace("[$DBEXTRAOPTIONS]", GetVariableValue("[$DBEXTRAOPTIONS]", IniFile.DbExtraOptions.ToString()));
            scriptValue = scriptValue.Replace("[$DBEXTRAOPTIONS]", IniFile.DbExtraOptions.ToString());
            scriptValue = scriptValue.Replace("[$TERMINALNAME]", IniFile.TerminalConfiguration.Description);
            scriptValue = scriptValue.Replace("[$TERMINALBAR]", IniFile.TerminalConfiguration.Bar.ToString());
            scriptValue = scriptValue.Replace("[$COUNTRYCODE]", RalnoRa.Utils.SolroMex.ClientCountryCode.ToString());

            // Fixed placeholders are replaced first, then the printing variables, all matched by
            // upper-cased name in [$NAME] form.
            if (_printingVars != null && _printingVars.Count > 0)
            {
                for (int nLoopVars = 0; nLoopVars < _printingVars.Count; nLoopVars++)
                {
                    if (_printingVars[nLoopVars].VarName == "TPAVAR")
                    {
                        string varValue = GetVariableValue("[$" + _printingVars[nLoopVars].VarName.Trim().ToUpper() + "]", _printingVars[nLoopVars].VarValue);
                        if (!string.IsNullOrEmpty(varValue))
                            varValue = varValue.Replace("\r\n", "\r\n\r\n");
                        scriptValue = scriptValue.Replace("[$" + _printingVars[nLoopVars].VarName.Trim().ToUpper() + "]", varValue);
                    }
                    else
                        scriptValue = scriptValue.Replace("[$" + _printingVars[nLoopVars].VarName.Trim().ToUpper() + "]", GetVariableValue("[$" + _printingVars[nLoopVars].VarName.Trim().ToUpper() + "]", _printingVars[nLoopVars].VarValue));
                }
            }
            return scriptValue;
        }

        #endregion

        #region Layout engine

        private static readonly Regex CommandLine = new Regex(@"^\s*<<\s*(?<name>[A-Za-z_]+)\s*(?:[= ]\s*(?<value>.*?))?\s*>>\s*$", RegexOptions.Compiled);
        private static readonly Regex FieldPlaceholder = new Regex(@"\[#(?<col>[^\],]+)(?:,(?<width>-?\d+))?(?:,(?<align>[LRClrc]))?\]", RegexOptions.Compiled);

        /// <summary>
        /// Runs <see cref="_printingText"/>. <paramref name="extraParameter"/> is the driver's page
        /// (drawing surface), passed through to its page commands; null when only queuing.
        /// </summary>
        protected void PrintPage(bool firstPage, object extraParameter)
        {
            PrintPageInjectionPointSetup(extraParameter);

            _conditions.Clear();
            UpdateConditionState();

            string text = (_printingText ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
            List<string> lines = text.Split('\n').ToList();
            if (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
                lines.RemoveAt(lines.Count - 1);

            int nextTable = 0;
            int i = 0;
            while (i < lines.Count)
            {
                string line = lines[i];
                Match command = CommandLine.Match(line);

                if (command.Success && IsCommand(command, "DBVAL") && CommandValue(command).StartsWith("BEGIN", StringComparison.OrdinalIgnoreCase))
                {
                    int end = FindBlockEnd(lines, i);
                    List<string> block = lines.GetRange(i + 1, end - i - 1);

                    string indexText = CommandValue(command).Substring(5).Trim();
                    int tableIndex;
                    if (!int.TryParse(indexText, out tableIndex))
                        tableIndex = nextTable;
                    nextTable = tableIndex + 1;

                    DataTable table = _printingDataTableList != null && tableIndex >= 0 && tableIndex < _printingDataTableList.Count
                        ? _printingDataTableList[tableIndex]
                        : null;

                    if (ConditionHolds() && table != null)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            foreach (string blockLine in block)
                            {
                                if (!RunLine(FillRow(blockLine, row), extraParameter))
                                    return;
                            }
                        }
                    }
                    i = end + 1;
                    continue;
                }

                if (!RunLine(line, extraParameter))
                    return;
                i++;
            }
        }

        /// <summary>Runs one line; false when printing was cancelled.</summary>
        private bool RunLine(string line, object extraParameter)
        {
            Match command = CommandLine.Match(line);
            string function;
            string value;

            if (line.TrimStart().StartsWith("<<!"))
                return true;
            if (!command.Success)
            {
                PrintScriptCmdDefault(out function, out value, line);
                return Execute(function, value, extraParameter);
            }

            string name = command.Groups["name"].Value.ToUpperInvariant();
            string commandValue = CommandValue(command);
            // The drivers get the command without its << >>.
            string commandLine = line.Trim();
            commandLine = commandLine.Substring(2, commandLine.Length - 4);
            // Inside an IF that does not hold only IF, ELSE and ENDIF act: no command reaches the
            // driver or the print queue.
            if (!ConditionHolds() && name != "IF" && name != "ELSE" && name != "ENDIF")
                return true;

            switch (name)
            {
                case "IF":
                    _conditions.Push(EvaluateCondition(GetPrintingVarsValue(commandValue)));
                    UpdateConditionState();
                    return true;
                case "ELSE":
                    if (_conditions.Count > 0)
                    {
                        _conditions.Push(!_conditions.Pop());
                        UpdateConditionState();
                    }
                    return true;
                case "ENDIF":
                    if (_conditions.Count > 0)
                        _conditions.Pop();
                    UpdateConditionState();
                    return true;
                case "REGION":
                case "ENDREGION":
                case "DBVAL":
                    return true;
                case "SET":
                case "SETVAR":
                    SetVariable(commandValue);
                    return true;
                case "TPAVAR":
                    SetVariable("TPAVAR," + commandValue);
                    PrintScriptCmdDefault(out function, out value, "[$TPAVAR]");
                    break;
                case "QRSIZE":
                    _qrSize = ParseInt(commandValue, _qrSize);
                    return true;
                case "BARCODEWIDTH":
                    _barCodeWidth = ParseInt(commandValue, _barCodeWidth);
                    return true;
                case "BARCODEHEIGHT":
                    _barCodeHeight = ParseInt(commandValue, _barCodeHeight);
                    return true;
                case "IMAGEWIDTH":
                    _imageWidth = ParseInt(commandValue, _imageWidth);
                    return true;
                case "IMAGEHEIGHT":
                    _imageHeight = ParseInt(commandValue, _imageHeight);
                    return true;
                case "CANCELPRINTING":
                    bool goOn = true;
                    PrintPageCmdCancelPrinting(ref goOn);
                    return goOn;
                case "ADDX": PrintScriptCmdAddX(out function, out value, commandValue, commandLine); break;
                case "ADDY": PrintScriptCmdAddY(out function, out value, commandValue, commandLine); break;
                case "ALIGN": PrintScriptCmdAlign(out function, out value, commandValue, commandLine); break;
                case "BARCODE": PrintScriptCmdBarcode(out function, out value, commandValue, commandLine); break;
                case "ESCAPE": PrintScriptCmdEscape(out function, out value, commandValue, commandLine); break;
                case "FONTBOLD": PrintScriptCmdFontBold(out function, out value, commandValue, commandLine); break;
                case "FONTCOLOR": PrintScriptCmdFontColor(out function, out value, commandValue, commandLine); break;
                case "FONTNAME": PrintScriptCmdFontName(out function, out value, commandValue, commandLine); break;
                case "FONTSIZE": PrintScriptCmdFontSize(out function, out value, commandValue, commandLine); break;
                case "FONTUNDERLINE": PrintScriptCmdFontUnderline(out function, out value, commandValue, commandLine); break;
                case "IMAGE": PrintScriptCmdImage(out function, out value, commandValue, commandLine); break;
                case "MARW": PrintScriptCmdMarW(out function, out value, commandValue, commandLine); break;
                case "PAPERCUT": PrintScriptCmdPaperCut(out function, out value, commandValue, commandLine); break;
                case "PRINTRESET": PrintScriptCmdPrintReset(out function, out value, commandValue, commandLine); break;
                case "QRCODE": PrintScriptCmdQRCode(out function, out value, commandValue, commandLine); break;
                default:
                    // An unknown command is printed as it stands, like any other text.
                    PrintScriptCmdDefault(out function, out value, line);
                    break;
            }

            return Execute(function, value, extraParameter);
        }

        private bool Execute(string function, string value, object extraParameter)
        {
            switch ((function ?? string.Empty).ToUpperInvariant())
            {
                case "PRINT":
                    PrintPageCmdPrint(extraParameter, ref value);
                    break;
                case "BARCODE":
                    PrintPageCmdBarcode(extraParameter, ref value);
                    break;
                case "IMAGE":
                    PrintPageCmdImage(extraParameter, ref value);
                    break;
                case "QRCODE":
                    value = GetPrintingVarsValue(value);
                    PrintPageCmdQRCode(extraParameter, ref value);
                    break;
            }
            return true;
        }

        private bool ConditionHolds()
        {
            return !_printingConditionFlag || _printingConditionIsTrue;
        }

        private void UpdateConditionState()
        {
            _printingConditionFlag = _conditions.Count > 0;
            _printingConditionIsTrue = _conditions.All(c => c);
        }

        private static bool IsCommand(Match command, string name)
        {
            return string.Equals(command.Groups["name"].Value, name, StringComparison.OrdinalIgnoreCase);
        }

        private static string CommandValue(Match command)
        {
            return command.Groups["value"].Success ? command.Groups["value"].Value.Trim() : string.Empty;
        }

        /// <summary>Index of the DBVAL=END closing the block opened at <paramref name="begin"/> (nested blocks count).</summary>
        private static int FindBlockEnd(List<string> lines, int begin)
        {
            int depth = 0;
            for (int i = begin; i < lines.Count; i++)
            {
                Match m = CommandLine.Match(lines[i]);
                if (!m.Success || !IsCommand(m, "DBVAL"))
                    continue;
                string value = CommandValue(m);
                if (value.StartsWith("BEGIN", StringComparison.OrdinalIgnoreCase))
                    depth++;
                else if (value.StartsWith("END", StringComparison.OrdinalIgnoreCase) && --depth == 0)
                    return i;
            }
            return lines.Count;
        }

        /// <summary>Fills the <c>[#COLUMN...]</c> fields of a DBVAL line with a row's values.</summary>
        private string FillRow(string line, DataRow row)
        {
            Match command = CommandLine.Match(line);
            if (command.Success && (IsCommand(command, "ESCAPE") || IsCommand(command, "BARCODE")))
            {
                var handled = new StringBuilder();
                bool done = IsCommand(command, "ESCAPE")
                    ? ExtractDataFromDataTableEscape(line, handled)
                    : ExtractDataFromDataTableBarcode(line, handled);
                if (done)
                    return handled.ToString();
            }

            return FieldPlaceholder.Replace(line, m =>
            {
                string column = m.Groups["col"].Value.Trim();
                if (!row.Table.Columns.Contains(column))
                    return m.Value;

                object raw = row[column];
                string value = raw == null || raw == DBNull.Value ? string.Empty : FormatValue(raw);

                if (!m.Groups["width"].Success)
                    return value;

                int width = int.Parse(m.Groups["width"].Value, CultureInfo.InvariantCulture);
                if (width < 0)
                    ExtractFromDataTableFieldX(value, ref width);
                if (width <= 0)
                    return value;

                if (value.Length > width)
                    value = value.Substring(0, width);

                switch (m.Groups["align"].Success ? char.ToUpperInvariant(m.Groups["align"].Value[0]) : (raw is decimal || raw is double || raw is int || raw is long ? 'R' : 'L'))
                {
                    case 'R':
                        return value.PadLeft(width);
                    case 'C':
                        return value.PadLeft((width + value.Length) / 2).PadRight(width);
                    default:
                        return value.PadRight(width);
                }
            });
        }

        private static string FormatValue(object raw)
        {
            if (raw is decimal d)
                return d.ToString("N2", CultureInfo.CurrentCulture);
            if (raw is double db)
                return db.ToString("N2", CultureInfo.CurrentCulture);
            if (raw is DateTime dt)
                return dt.TimeOfDay == TimeSpan.Zero ? dt.ToString("d", CultureInfo.CurrentCulture) : dt.ToString("g", CultureInfo.CurrentCulture);
            return Convert.ToString(raw, CultureInfo.CurrentCulture);
        }

        private void SetVariable(string definition)
        {
            int comma = definition.IndexOf(',');
            if (comma <= 0)
                return;
            string name = definition.Substring(0, comma).Trim();
            if (name.StartsWith("[$") && name.EndsWith("]"))
                name = name.Substring(2, name.Length - 3);
            string value = GetPrintingVarsValue(definition.Substring(comma + 1));
            SetPrintingVarSetValue(ref value);

            var existing = _printingVars.FirstOrDefault(v => v != null && string.Equals(v.VarName, name, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
                existing.VarValue = value;
            else
                _printingVars.Add(new PrinterVars(name, value));
        }

        private static int ParseInt(string text, int fallback)
        {
            int value;
            return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        /// <summary>Evaluates an IF condition, <c>left|EQ|right</c>, whose variables are already filled in.</summary>
        public static bool EvaluateCondition(string condition)
        {
            string[] parts = (condition ?? string.Empty).Split('|');
            if (parts.Length != 3 || !parts[1].Trim().Equals("EQ", StringComparison.OrdinalIgnoreCase))
                return false;

            string left = parts[0].Trim();
            string right = parts[2].Trim();
            decimal l, r;
            if (decimal.TryParse(left, NumberStyles.Number, CultureInfo.InvariantCulture, out l)
                && decimal.TryParse(right, NumberStyles.Number, CultureInfo.InvariantCulture, out r))
                return l == r;
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
