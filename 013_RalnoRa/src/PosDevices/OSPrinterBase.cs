/*
 * Renders text-based print scripts onto operating-system printers through System.Drawing.Printing,
 * keeping a drawing cursor, font, brush, alignment and width as shared state for the whole page.
 * The PrintScriptCmd* methods run over script lines first: they change that state and return a
 * function name and value for later rendering, writing each line to the database when that output
 * is on. The PrintPageCmd* methods then receive the page's PrintPageEventArgs as an untyped
 * parameter and hand it to the abstract PrintPageCommand* hooks that derived printers implement.
 * DrawLineByLine and DrawText wrap, align and draw text while moving the shared cursor down, so
 * PrintPageInjectionPointSetup must set the page width before any drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Base for printers that draw with GDI+ rather than sending raw device bytes; derived classes
    /// supply barcode, image, text and QR drawing and can reuse the wrapping and alignment helpers
    /// here.
    /// </summary>
    public abstract class OSPrinterBase : PrinterBase
    {
        /// <summary>
        /// Created in the constructor; IsValid sets its printer name and reads its settings, and
        /// Dispose releases it and sets it to null.
        /// </summary>
        protected PrintDocument _printDocument;

        /// <summary>
        /// Current drawing font. The name, size, bold and underline commands each replace it with a
        /// new Font that has a single style, so turning on underline after bold gives an underlined
        /// font that is not bold.
        /// </summary>
        protected Font _printingFont;
        private string _printingFontName;
        protected float _printingFontSize;
        protected Brush _printingBrush;
        private Color _printingColor;
        /// <summary>
        /// Horizontal cursor. DrawText recalculates it from the alignment on every call, so an ADDX
        /// offset only matters to code that reads it before the next DrawText.
        /// </summary>
        protected float _printingX;
        /// <summary>
        /// Vertical cursor. DrawText moves it down by one font height per drawn line, and ADDY
        /// moves it by a relative amount.
        /// </summary>
        protected float _printingY;
        /// <summary>
        /// Width of the printable area in page units. The page setup takes it from the page's
        /// visible clip bounds, and wrapping and alignment both depend on it.
        /// </summary>
        protected float _printingWidth;
        /// <summary>
        /// Side margin. Alignment subtracts it once, and the wrapping width subtracts it twice,
        /// once for each side.
        /// </summary>
        protected float _printingWidthMargin;
        /// <summary>
        /// Always holds LEFT, RIGHT or MIDDLE, because the constructor, the property setter and the
        /// ALIGN command only assign those three values.
        /// </summary>
        protected string _printingAlign;

        /// <summary>
        /// Drawing hooks for derived printers. Each one gets the page event whose Graphics it draws
        /// on; the PrintPageCmd* wrappers below decide which errors are logged and which propagate.
        /// </summary>
        protected abstract void PrintPageCommandBarcode(PrintPageEventArgs ev, string scriptValue);

        protected abstract void PrintPageCommandImage(PrintPageEventArgs ev, ref string scriptValue);

        protected abstract void PrintPageCommandPrint(PrintPageEventArgs ev, ref string scriptValue);

        protected abstract void PrintPageCommandQRCode(PrintPageEventArgs ev, ref string scriptValue);

        public string PrintingAlignment
        {
            get { return _printingAlign; }
            set
            {
                // Input is trimmed and upper-cased, so " middle " becomes MIDDLE; any other text,
                // such as "CENTER", falls back to LEFT.
                switch (value.Trim().ToUpper())
                {
                    case "RIGHT":
                        _printingAlign = "RIGHT";
                        break;
                    case "MIDDLE":
                        _printingAlign = "MIDDLE";
                        break;
                    default:
                        _printingAlign = "LEFT";
                        break;
                }
            }
        }

        public Brush PrintingBrush
        {
            get { return _printingBrush; }
            set { _printingBrush = value; }
        }

        public Color PrintingColor
        {
            get { return _printingColor; }
            set { _printingColor = value; }
        }

        public Font PrintingFont
        {
            get { return _printingFont; }
            set { _printingFont = value; }
        }

        public string PrintingFontName
        {
            get { return _printingFontName; }
            set
            {
                _printingFontName = value;
                // Rebuilds the font with the current size and no style argument, so a bold or
                // underline set earlier is lost.
                _printingFont = new Font(_printingFontName, _printingFontSize); ;
            }
        }

        public float PrintingFontSize
        {
            get { return _printingFontSize; }
            set
            {
                _printingFontSize = value;
                // Same rebuild as the name setter, using the stored name with the new size.
                _printingFont = new Font(_printingFontName, _printingFontSize); ;
            }
        }

        public float PrintingWidth
        {
            get { return _printingWidth; }
            set { _printingWidth = value; }
        }

        public float PrintingWidthMargin
        {
            get { return _printingWidthMargin; }
            set { _printingWidthMargin = value; }
        }

        public float PrintingX
        {
            get { return _printingX; }
            set { _printingX = value; }
        }

        public float PrintingY
        {
            get { return _printingY; }
            set { _printingY = value; }
        }

        /// <summary>
        /// Sets page defaults: a 12-point regular "mono" font, a black solid brush, the cursor at
        /// 0,0, left alignment and zero width and margin. It also registers the PRINTERTYPE
        /// printing variable with value "G".
        /// </summary>
        protected OSPrinterBase(PrinterOrderBE printerOrder, string printerPortName) : base(printerOrder)
        {
            _printDocument = new PrintDocument();
            _printingPrinter = printerPortName;
            _printingFontName = "mono";
            _printingFontSize = 12;
            _printingFont = new Font(_printingFontName, _printingFontSize, FontStyle.Regular);
            _printingText = string.Empty;
            _printingColor = Color.Black;
            _printingBrush = new SolidBrush(_printingColor);
            _printingX = 0;
            _printingY = 0;
            _printingAlign = "LEFT";
            _printingWidth = 0;
            _printingWidthMargin = 0;
            _databaseBuffer = string.Empty;
            _printingVars.Add(new PrinterVars("PRINTERTYPE", "G"));
        }

        /// <summary>
        /// Releases the font, brush, document and print queue file and empties the variable and
        /// data table lists, setting the document and lists to null. Any exception is logged and
        /// swallowed, so the method does not throw.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                _printingText = string.Empty;
                _databaseBuffer = string.Empty;
                if (_printingFont != null)
                {
                    _printingFont.Dispose();
                }
                if (_printingBrush != null)
                {
                    _printingBrush.Dispose();
                }
                if (_printDocument != null)
                {
                    _printDocument.Dispose();
                    _printDocument = null;
                }
                if (_printingVars != null)
                {
                    _printingVars.Clear();
                    _printingVars = null;
                }
                if (_printingDataTableList != null)
                {
                    _printingDataTableList.Clear();
                    _printingDataTableList = null;
                }
                if (_printQueueFile != null)
                {
                    _printQueueFile.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Write(@"Error disposing printers.");
                Log.Write(e);
            }
        }

        /// <summary>
        /// Always returns false; no escape-sequence text is taken from data table values for this
        /// printer type.
        /// </summary>
        protected override bool ExtractDataFromDataTableEscape(string tempString, StringBuilder finalString)
        {
            return (false);
        }

        /// <summary>
        /// Always returns false; no barcode text is taken from data table values for this printer
        /// type.
        /// </summary>
        protected override bool ExtractDataFromDataTableBarcode(string tempString, StringBuilder finalString)
        {
            return (false);
        }

        /// <summary>
        /// Only acts when the incoming column position is -3; that case goes to the shared helper,
        /// which may update fieldX through the ref parameter, and any other value is left
        /// unchanged.
        /// </summary>
        protected override void ExtractFromDataTableFieldX(string fieldValue, ref int fieldX)
        {
            if (fieldX == -3)
            {
                ExtractFromDataTableFieldXCommon(fieldValue, ref fieldX);
            }
        }

        /// <summary>
        /// Copies the installed printer names by index into a new array, or returns null, not an
        /// empty array, when none are installed.
        /// </summary>
        public override string[] GetInstalledPrinters()
        {
            if (PrinterSettings.InstalledPrinters.Count <= 0)
            {
                return (null);
            }
            else
            {
                string[] printersList = new string[PrinterSettings.InstalledPrinters.Count];
                for (int nLoop = 0; nLoop < printersList.Length; nLoop++)
                {
                    printersList[nLoop] = PrinterSettings.InstalledPrinters[nLoop];
                }
                return (printersList);
            }
        }

        /// <summary>
        /// A freshly created PrinterSettings is set to the system default printer, so its name is
        /// the default printer's name.
        /// </summary>
        public override string GetOSDefaultPrinter()
        {
            PrinterSettings printerSettings = new PrinterSettings();
            return printerSettings.PrinterName;
        }

        /// <summary>
        /// Points the document's settings at the configured printer name, then asks whether that
        /// printer exists. printerSettings refers to the same settings object the name was just
        /// written to, and any exception gives false.
        /// </summary>
        public override bool IsValid()
        {
            try
            {
                PrinterSettings printerSettings = _printDocument.PrinterSettings;
                _printDocument.PrinterSettings.PrinterName = _printingPrinter;
                if (printerSettings.IsValid)
                {
                    return (true);
                }
                else
                {
                    return (false);
                }
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Event-handler signature for the document's page printing; it forwards the page to the
        /// shared base routine with the flag set to true.
        /// </summary>
        protected void PrintPage(object sender, PrintPageEventArgs ev)
        {
            base.PrintPage(true, ev);
        }

        /// <summary>
        /// Empty or blank values draw nothing. When the value holds a "[$" marker, printing
        /// variables are substituted before drawing, and drawing errors are logged rather than
        /// rethrown.
        /// </summary>
        protected override void PrintPageCmdBarcode(object extraParameter, ref string scriptValue)
        {
            try
            {
                if (scriptValue != null && scriptValue.Trim() != string.Empty)
                {
                    string tempString = scriptValue;
                    if (scriptValue.Contains("[$"))
                        tempString = GetPrintingVarsValue(scriptValue);
                    PrintPageCommandBarcode((PrintPageEventArgs)extraParameter, tempString);
                }
            }
            catch (Exception e)
            {
                Log.Write("BARCODE Generation Error");
                Log.Write(e);
            }
        }

        /// <summary>
        /// When output goes to a printer, cancellation is signalled by throwing an exception whose
        /// message is "CANCELPRINTING"; otherwise the command does nothing and returnNotBreak is
        /// not touched.
        /// </summary>
        protected override void PrintPageCmdCancelPrinting(ref bool returnNotBreak)
        {
            if (_printToPrinter)
            {
                throw (new Exception("CANCELPRINTING"));
            }
        }

        /// <summary>
        /// If the derived image drawing throws, the exception is dropped and a translated message
        /// is logged with the image path built from Constant.PathImage and the script value.
        /// </summary>
        protected override void PrintPageCmdImage(object extraParameter, ref string scriptValue)
        {
            try
            {
                PrintPageCommandImage((PrintPageEventArgs)extraParameter, ref scriptValue);
            }
            catch (Exception)
            {
                Log.Write(Language.Translate(14131) + @":" + Constant.PathImage + scriptValue);
            }
        }

        /// <summary>
        /// Printing values are filled into the text before the derived drawing, and the filled text
        /// is written back through the ref parameter. Exceptions here are not caught.
        /// </summary>
        protected override void PrintPageCmdPrint(object extraParameter, ref string scriptValue)
        {
            scriptValue = FillPrintingValues(scriptValue);
            PrintPageCommandPrint((PrintPageEventArgs)extraParameter, ref scriptValue);
        }

        /// <summary>
        /// Blank values are skipped, and errors from the derived QR drawing are logged instead of
        /// thrown. Unlike the barcode command, no "[$" variables are substituted here.
        /// </summary>
        protected override void PrintPageCmdQRCode(object extraParameter, ref string scriptValue)
        {
            try
            {
                if (scriptValue != null && scriptValue.Trim() != string.Empty)
                {
                    PrintPageCommandQRCode((PrintPageEventArgs)extraParameter, ref scriptValue);
                }
            }
            catch (Exception e)
            {
                Log.Write("QRCODE Generation Error");
                Log.Write(e);
            }
        }

        /// <summary>
        /// Takes the width from the page graphics when an event is supplied. If the width is still
        /// 0, for example because there is no event and no earlier width, it falls back to 283.
        /// </summary>
        protected override void PrintPageInjectionPointSetup(object extraParameter)
        {
            PrintPageEventArgs ev = (PrintPageEventArgs)extraParameter;
            if (ev != null)
            {
                _printingWidth = ev.Graphics.VisibleClipBounds.Width;
            }
            if (_printingWidth == 0)
            {
                _printingWidth = 283f;
            }
        }

        /// <summary>
        /// Moves the cursor right by a relative amount, so X at 10 with the value "5.5" gives 15.5.
        /// Convert.ToSingle parses with the current culture, and a value it cannot parse gives
        /// IGNORE and leaves X unchanged.
        /// </summary>
        protected override void PrintScriptCmdAddX(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            try
            {
                _printingX += Convert.ToSingle(commandValue);
                scriptFunction = "ADDX";
                scriptValue = string.Empty;
            }
            catch (Exception)
            {
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
            }
        }

        /// <summary>
        /// Moves the cursor down by a relative amount, parsed the same way as ADDX. A value that
        /// cannot be parsed gives IGNORE and leaves Y unchanged.
        /// </summary>
        protected override void PrintScriptCmdAddY(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            try
            {
                _printingY += Convert.ToSingle(commandValue);
                scriptFunction = "ADDY";
                scriptValue = string.Empty;
            }
            catch (Exception)
            {
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
            }
        }

        /// <summary>
        /// Only changes state, so it returns IGNORE, and nothing is drawn for this line later. The
        /// value is normalized in the same way as the PrintingAlignment setter.
        /// </summary>
        protected override void PrintScriptCmdAlign(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            scriptFunction = "IGNORE";
            scriptValue = string.Empty;
            switch (commandValue.Trim().ToUpper())
            {
                case "RIGHT":
                    _printingAlign = "RIGHT";
                    break;
                case "MIDDLE":
                    _printingAlign = "MIDDLE";
                    break;
                default:
                    _printingAlign = "LEFT";
                    break;
            }
        }

        /// <summary>
        /// If the shared ignore check holds, its outputs stand and nothing else happens. Otherwise
        /// the raw value is passed on as a BARCODE function for the render pass, where variables
        /// are substituted.
        /// </summary>
        protected override void PrintScriptCmdBarcode(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            if (PrintScriptCmdIgnore(out scriptFunction, out scriptValue)) return;
            scriptFunction = "BARCODE";
            scriptValue = commandValue;
        }

        /// <summary>
        /// Escape sequences have no meaning when drawing with GDI+, so the line goes to the default
        /// handler.
        /// </summary>
        protected override void PrintScriptCmdEscape(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            PrintScriptCmdDefault(out scriptFunction, out scriptValue, textLine);
        }

        /// <summary>
        /// An empty value gives FONTBOLD with no value. "TRUE" in any case makes a bold font, and
        /// any other text makes a regular font; both return IGNORE, and a font construction error
        /// also gives IGNORE.
        /// </summary>
        protected override void PrintScriptCmdFontBold(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            if (PrintScriptCmdIgnore(out scriptFunction, out scriptValue)) return;
            if (commandValue.Trim().Length == 0)
            {
                scriptFunction = "FONTBOLD";
                scriptValue = string.Empty;
                return;
            }
            try
            {
                if (commandValue.Trim().ToUpper() == "TRUE")
                {
                    _printingFont = new Font(_printingFontName, _printingFontSize, FontStyle.Bold);
                }
                else
                {
                    _printingFont = new Font(_printingFontName, _printingFontSize, FontStyle.Regular);
                }
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
            }
            catch (Exception)
            {
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
            }
        }

        /// <summary>
        /// Font colour is not applied here; the line goes to the default handler, and the brush
        /// keeps its colour.
        /// </summary>
        protected override void PrintScriptCmdFontColor(out string scriptFunction, out string scriptValue,
            string commandValue, string textLine)
        {
            PrintScriptCmdDefault(out scriptFunction, out scriptValue, textLine);
        }

        /// <summary>
        /// A blank name gives IGNORE and leaves the font as it is. Otherwise the trimmed name is
        /// stored, and the font is rebuilt at the current size in regular style.
        /// </summary>
        protected override void PrintScriptCmdFontName(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            if (PrintScriptCmdIgnore(out scriptFunction, out scriptValue)) return;
            if (commandValue.Trim().Length == 0)
            {
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
                return;
            }
            scriptFunction = "FONTNAME";
            scriptValue = string.Empty;
            _printingFontName = commandValue.Trim();
            _printingFont = new Font(_printingFontName, _printingFontSize);
        }

        /// <summary>
        /// For example, "14" sets the size to 14 and rebuilds the font in regular style. Text that
        /// cannot be parsed gives IGNORE and keeps the previous size and font.
        /// </summary>
        protected override void PrintScriptCmdFontSize(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            if (PrintScriptCmdIgnore(out scriptFunction, out scriptValue)) return;
            if (commandValue.Trim().Length == 0)
            {
                scriptFunction = "FONTSIZE";
                scriptValue = string.Empty;
                return;
            }
            try
            {
                _printingFontSize = Convert.ToSingle(commandValue.Trim());
                _printingFont = new Font(_printingFontName, _printingFontSize);
                scriptFunction = "FONTSIZE";
                scriptValue = string.Empty;
            }
            catch (Exception)
            {
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
            }
        }

        /// <summary>
        /// Follows the same rules as the bold command but uses the Underline style; any value other
        /// than "TRUE" gives a regular font.
        /// </summary>
        protected override void PrintScriptCmdFontUnderline(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            if (PrintScriptCmdIgnore(out scriptFunction, out scriptValue)) return;
            if (commandValue.Trim().Length == 0)
            {
                scriptFunction = "FONTBOLD";
                scriptValue = string.Empty;
                return;
            }
            try
            {
                if (commandValue.Trim().ToUpper() == "TRUE")
                {
                    _printingFont = new Font(_printingFontName, _printingFontSize, FontStyle.Underline);
                }
                else
                {
                    _printingFont = new Font(_printingFontName, _printingFontSize, FontStyle.Regular);
                }
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
            }
            catch (Exception)
            {
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
            }
        }

        /// <summary>
        /// Passes the image value through unchanged as an IMAGE function; loading and drawing
        /// happen in the render pass.
        /// </summary>
        protected override void PrintScriptCmdImage(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            scriptFunction = "IMAGE";
            scriptValue = commandValue;
        }

        /// <summary>
        /// Sets the margin to an absolute value, not a relative one. Text that cannot be parsed
        /// gives IGNORE and keeps the old margin.
        /// </summary>
        protected override void PrintScriptCmdMarW(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            try
            {
                _printingWidthMargin = Convert.ToSingle(commandValue);
                scriptFunction = "MARW";
                scriptValue = string.Empty;
            }
            catch (Exception)
            {
                scriptFunction = "IGNORE";
                scriptValue = string.Empty;
            }
        }

        /// <summary>
        /// No cut is sent to the printer; the line is only written to the database when that output
        /// is on.
        /// </summary>
        protected override void PrintScriptCmdPaperCut(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            scriptFunction = "IGNORE";
            scriptValue = string.Empty;
        }

        /// <summary>
        /// A reset has no device meaning here, so the line goes to the default handler.
        /// </summary>
        protected override void PrintScriptCmdPrintReset(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            PrintScriptCmdDefault(out scriptFunction, out scriptValue, textLine);
        }

        /// <summary>
        /// Hook that does nothing here; derived printers may override it to take device-specific
        /// data.
        /// </summary>
        public virtual void SetMobileDeviceData(object value)
        {
            
        }

        /// <summary>
        /// Printing variable values pass through unchanged for this printer type.
        /// </summary>
        protected override void SetPrintingVarSetValue(ref string varValue)
        {
        }

        /// <summary>
        /// Draws text split on newlines and wraps each line to the usable width. A line is broken
        /// at spaces where it can, and a single word wider than the area is cut with BreakLongWord.
        /// Each piece is drawn with DrawText, which moves Y down.
        /// </summary>
        protected virtual void DrawLineByLine(Graphics graphics, string scriptValue)
        {
            // Empty text, and text that trims to a single newline, is drawn directly without
            // wrapping.
            if (string.IsNullOrEmpty(scriptValue) || scriptValue.Trim().Equals("\n"))
            {
                DrawText(graphics, scriptValue);
                return;
            }

            // For example, width 283 and margin 10 give 2 + 283 - 20 = 265 units.
            float printWidthArea = 2 + _printingWidth - (_printingWidthMargin * 2);

            string[] lines = scriptValue.Split('\n');

            foreach (var desireLine in lines)
            {
                string remainingLine = desireLine;
                while (!string.IsNullOrEmpty(remainingLine))
                {
                    StringBuilder lineBuilder = new StringBuilder();

                    // A line that fits is drawn whole; only lines that are too wide are split into
                    // words.
                    if (graphics.MeasureString(remainingLine, _printingFont).Width > printWidthArea)
                    {
                        string[] words = remainingLine.Split(' ');

                        foreach (string word in words)
                        {
                            var stringToCheck = lineBuilder.Length == 0 ? word : lineBuilder.ToString() + " " + word;
                            if (graphics.MeasureString(stringToCheck, _printingFont).Width > printWidthArea)
                            {
                                // if check fail and has at least one word then go with the words we have
                                if (lineBuilder.Length != 0)
                                {
                                    break;
                                }
                                //else break the long word down, must check word by chats so at least one char is always introduce to avoid infinite loop
                                lineBuilder.Append(BreakLongWord(graphics, word, printWidthArea));
                                break; 
                            }

                            // Each accepted word keeps a trailing space, so the drawn piece's
                            // length matches the same prefix of remainingLine when words are
                            // separated by single spaces.
                            lineBuilder.Append(word + " ");
                        }
                    }
                    else
                    {
                        lineBuilder.Append(remainingLine); 
                    }

                    var lineToDraw = lineBuilder.ToString();

                    DrawText(graphics, lineToDraw);

                    // Drops the part just drawn and the leading spaces of the rest, so the next
                    // piece starts at its next word.
                    remainingLine = remainingLine.Substring(lineToDraw.Length).TrimStart();
                }
            }
        }

        /// <summary>
        /// Returns the longest leading part of the word that fits in the given width, and never
        /// less than one character, so the wrapping loop always moves forward.
        /// </summary>
        protected virtual string BreakLongWord(Graphics graphics, string word, float printWidthArea)
        {
            string filteredWord = word.Replace("\r", string.Empty);

            // A word made of one repeated character, such as a row of dashes, is returned whole
            // and not cut. Carriage returns are ignored only for this check.
            if (filteredWord.All(c => c == filteredWord[0]))
            {
                return word;
            }

            StringBuilder lineBuilder = new StringBuilder();
            foreach (char ch in word)
            {
                // Characters are added one at a time, and the loop stops at the first one that
                // would push the measured width past the area. The first character is always kept.
                string tempLine = lineBuilder.ToString() + ch;
                if (lineBuilder.Length > 0 && graphics.MeasureString(tempLine, _printingFont).Width > printWidthArea)
                {
                    break;
                }

                lineBuilder.Append(ch);
            }

            return lineBuilder.ToString();
        }

        /// <summary>
        /// Sets X from the alignment, draws the text at the cursor, and moves Y down by one font
        /// height for each line in the text.
        /// </summary>
        protected virtual void DrawText(Graphics graphics, string scriptValue)
        {
            // Spaces are measured as if each were an 'X', so the width used for alignment counts
            // them at a full character width.
            var normalized_string = scriptValue.Replace(" ", "X");
            float line_pixel_size = graphics.MeasureString(normalized_string, _printingFont).Width;

            try
            {
                switch (_printingAlign)
                {
                    case "RIGHT":
                        // For width 283, margin 10 and text width 100, RIGHT gives X = 173 and
                        // MIDDLE gives (173) / 2 = 86.5. Results below zero are clamped to 0, and
                        // LEFT always starts at 0.
                        _printingX = Math.Max(0, _printingWidth - _printingWidthMargin - line_pixel_size);
                        break;
                    case "MIDDLE":
                        _printingX = Math.Max(0, (_printingWidth - _printingWidthMargin - line_pixel_size) / 2);
                        break;
                    default:
                        _printingX = 0;
                        break;
                }
            }
            catch (Exception)
            {
                _printingX = 0;
            }

            // For example, "a\nb" counts as 2 lines and moves Y by two font heights.
            int linesCount = scriptValue.Split('\n').Length;
            graphics.DrawString(scriptValue,  _printingFont, _printingBrush, _printingX, _printingY,
                StringFormat.GenericDefault);
            _printingY += _printingFont.GetHeight(graphics) * linesCount;
        }

        /// <summary>
        /// Returns the left edge for an element of the given width without changing the cursor, and
        /// returns 0 if an exception occurs. LEFT starts at the margin, while RIGHT ends at the
        /// width minus the margin.
        /// </summary>
        protected virtual float CalculatePrintingX(int elementWidth)
        {
            try
            {
                var printingX = 0f;
                switch (_printingAlign)
                {
                    case "RIGHT":
                        printingX = Math.Max(0, (_printingWidth - _printingWidthMargin) - elementWidth);
                        break;
                    case "MIDDLE":
                        // MIDDLE centres on the full width without the margin: width 283 and
                        // element 100 give 91.5.
                        printingX = Math.Max(0, (_printingWidth - elementWidth) / 2);
                        break;
                    default:
                        printingX = _printingWidthMargin;
                        break;
                }

                return printingX;
            }
            catch (Exception)
            {
                return 0;
            }
        }

    }
}
