using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;

namespace RalnoRa.CupponPrinting
{
    /// <summary>
    /// Receipt printer spoken to in ESC/POS (Epson TM and compatibles, drivers EPSONTM and ESCPOS).
    /// A layout becomes the printer's bytes, sent in one piece to its port: "IP host[:port]" or
    /// "NC host[:port]" (network, port 9100 unless given), a serial port ("COMn" or a /dev/tty
    /// device, "port[,baud]"), or else a device or file path (/dev/usb/lp0, a file). When the job
    /// goes to the database instead, the text and the command lines are queued for the print
    /// server, as the OS printer does.
    /// </summary>
    public class DCPrinterEpsonTm : PrinterBase
    {
        protected const byte ESC = 0x1B;
        protected const byte GS = 0x1D;

        protected List<PrinterBuffer> _printingBuffer = new List<PrinterBuffer>();

        /// <summary>The printer's character table (PC850, selected by ESC t 2).</summary>
        protected Encoding _printingEncoding;

        private bool _cancelled;

        private static readonly string[] ControlNames =
        {
            "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
            "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
        };

        public DCPrinterEpsonTm(PrinterOrderBE printerOrder) : base(printerOrder)
        {
            try
            {
                _printingEncoding = Encoding.GetEncoding(850);
            }
            catch (Exception)
            {
                _printingEncoding = Encoding.ASCII;
            }
        }

        public override void Print(string text)
        {
            _printingText = text;
            _printingBuffer.Clear();
            _databaseBuffer = string.Empty;
            _cancelled = false;

            if (_printToPrinter)
            {
                BeginJob();
            }
            PrintPage(true, null);

            if (_printToPrinter && !_cancelled)
            {
                EndJob();
                SendToPort(_printingBuffer.SelectMany(b => b.BufferByte).ToArray());
            }

            if (_printToDb && !GlobalVars.PrintQueueToFiles)
            {
                try
                {
                    new PrinterQueueProvider().Insert(new PrinterQueueBE { PrinterOrderId = _printerOrder.Id, PrintText = _databaseBuffer });
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        /// <summary>The serial ports of this machine.</summary>
        public override string[] GetInstalledPrinters()
        {
            return SerialPort.GetPortNames();
        }

        public override string GetOSDefaultPrinter()
        {
            return GetInstalledPrinters().FirstOrDefault() ?? string.Empty;
        }

        /// <summary>A network port is taken as reachable; a serial port or a path must exist.</summary>
        public override bool IsValid()
        {
            string port = (_printingPrinter ?? string.Empty).Trim();
            if (port.Length == 0)
                return false;
            if (IsNetworkPort(port))
                return true;
            string name = port.Split(',')[0].Trim();
            return File.Exists(name) || SerialPort.GetPortNames().Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        #region Job bytes

        /// <summary>Initializes the printer and selects its character table.</summary>
        protected virtual void BeginJob()
        {
            AddCommand(ESC, (byte)'@', ESC, (byte)'t', 2);
        }

        protected virtual void EndJob()
        {
        }

        protected void AddCommand(params byte[] bytes)
        {
            _printingBuffer.Add(new PrinterBuffer { BufferType = 1, BufferByte = bytes });
        }

        protected void AddText(string text)
        {
            _printingBuffer.Add(new PrinterBuffer { BufferType = 0, BufferByte = _printingEncoding.GetBytes(text) });
        }

        /// <summary>
        /// A command line of the layout: queued as it stands when the job goes to the database,
        /// its bytes added when it goes to the printer.
        /// </summary>
        protected void Command(out string scriptFunction, out string scriptValue, string textLine, params byte[] bytes)
        {
            if (_printToDb) { PrintToDatabase("<<" + textLine + ">>"); }
            if (_printToPrinter && bytes.Length > 0) { AddCommand(bytes); }
            scriptFunction = "IGNORE";
            scriptValue = string.Empty;
        }

        protected static bool IsOn(string commandValue)
        {
            return commandValue.Trim().Equals("TRUE", StringComparison.OrdinalIgnoreCase);
        }

        protected static int ToInt(string commandValue, int fallback)
        {
            float value;
            return float.TryParse(commandValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (int)Math.Round(value) : fallback;
        }

        protected static byte[] LowHigh(int value)
        {
            value = Math.Max(0, Math.Min(65535, value));
            return new[] { (byte)(value % 256), (byte)(value / 256) };
        }

        /// <summary>
        /// ESCAPE's value as bytes: control names (ESC, GS, LF...), numbers (decimal or 0x hex) and
        /// any other word as its characters, e.g. "ESC ! D" gives 1B 21 44.
        /// </summary>
        protected byte[] EscapeBytes(string commandValue)
        {
            var bytes = new List<byte>();
            foreach (string token in commandValue.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int control = Array.IndexOf(ControlNames, token.ToUpperInvariant());
                int number;
                if (control >= 0)
                    bytes.Add((byte)control);
                else if (token.Equals("SP", StringComparison.OrdinalIgnoreCase))
                    bytes.Add(0x20);
                else if (token.StartsWith("0x", StringComparison.OrdinalIgnoreCase) && int.TryParse(token.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number) && number < 256)
                    bytes.Add((byte)number);
                else if (token.Length > 1 && int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out number) && number < 256)
                    bytes.Add((byte)number);
                else
                    bytes.AddRange(_printingEncoding.GetBytes(token));
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The image in black and white, one bit a dot (set for black when <paramref name="blackIsOne"/>),
        /// rows of whole bytes, no wider than <paramref name="maxWidth"/> dots.
        /// </summary>
        protected static byte[] ImageBits(Bitmap source, int maxWidth, bool blackIsOne, out int bytesPerRow, out int rows)
        {
            int width = Math.Min(source.Width, maxWidth);
            int height = Math.Max(1, source.Height * width / source.Width);
            using (var image = new Bitmap(source, width, height))
            {
                bytesPerRow = (width + 7) / 8;
                rows = height;
                var bits = new byte[bytesPerRow * rows];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < bytesPerRow * 8; x++)
                    {
                        bool black = x < width && image.GetPixel(x, y).GetBrightness() < 0.5f && image.GetPixel(x, y).A > 127;
                        if (black == blackIsOne)
                            bits[y * bytesPerRow + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
                return bits;
            }
        }

        protected virtual void SendToPort(byte[] data)
        {
            string port = (_printingPrinter ?? string.Empty).Trim();
            if (IsNetworkPort(port))
            {
                string[] address = port.Substring(3).Trim().Split(':');
                using (var client = new TcpClient(address[0], address.Length > 1 ? int.Parse(address[1]) : 9100))
                using (NetworkStream stream = client.GetStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            else if (port.StartsWith("COM", StringComparison.OrdinalIgnoreCase) || port.Contains("/dev/tty"))
            {
                string[] settings = port.Split(',');
                int baudRate;
                using (var serial = new SerialPort(settings[0].Trim(), settings.Length > 1 && int.TryParse(settings[1], out baudRate) ? baudRate : 9600))
                {
                    serial.Open();
                    serial.Write(data, 0, data.Length);
                }
            }
            else
            {
                using (var file = new FileStream(port, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    if (file.CanSeek)
                        file.Seek(0, SeekOrigin.End);
                    file.Write(data, 0, data.Length);
                }
            }
        }

        private static bool IsNetworkPort(string port)
        {
            return port.StartsWith("IP ", StringComparison.OrdinalIgnoreCase) || port.StartsWith("NC ", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Layout commands

        protected override void PrintScriptCmdAddX(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, new byte[] { ESC, (byte)'\\' }.Concat(LowHigh(ToInt(commandValue, 0))).ToArray());
        }

        protected override void PrintScriptCmdAddY(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, ESC, (byte)'J', (byte)Math.Max(0, Math.Min(255, ToInt(commandValue, 0))));
        }

        protected override void PrintScriptCmdAlign(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            string align = commandValue.Trim().ToUpper();
            Command(out scriptFunction, out scriptValue, textLine, ESC, (byte)'a', (byte)(align == "RIGHT" ? 2 : align == "MIDDLE" || align == "CENTER" ? 1 : 0));
        }

        protected override void PrintScriptCmdBarcode(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
            scriptFunction = "BARCODE";
            scriptValue = commandValue;
        }

        protected override void PrintScriptCmdEscape(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, EscapeBytes(GetPrintingVarsValue(commandValue)));
        }

        protected override void PrintScriptCmdFontBold(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, ESC, (byte)'E', (byte)(IsOn(commandValue) ? 1 : 0));
        }

        /// <summary>Two-colour printers print RED in their second colour.</summary>
        protected override void PrintScriptCmdFontColor(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, ESC, (byte)'r', (byte)(commandValue.Trim().Equals("RED", StringComparison.OrdinalIgnoreCase) ? 1 : 0));
        }

        /// <summary>The printer has its own fonts: a font name does not change them.</summary>
        protected override void PrintScriptCmdFontName(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
        }

        /// <summary>Sizes above 12 points print at double width and height.</summary>
        protected override void PrintScriptCmdFontSize(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, GS, (byte)'!', (byte)(ToInt(commandValue, 0) > 12 ? 0x11 : 0));
        }

        protected override void PrintScriptCmdFontUnderline(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, ESC, (byte)'-', (byte)(IsOn(commandValue) ? 1 : 0));
        }

        protected override void PrintScriptCmdImage(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
            scriptFunction = "IMAGE";
            scriptValue = commandValue;
        }

        /// <summary>The left margin, in dots.</summary>
        protected override void PrintScriptCmdMarW(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, new byte[] { GS, (byte)'L' }.Concat(LowHigh(ToInt(commandValue, 0))).ToArray());
        }

        /// <summary>Feeds the paper to the cutter and cuts it (partly).</summary>
        protected override void PrintScriptCmdPaperCut(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, GS, (byte)'V', 66, 3);
        }

        protected override void PrintScriptCmdPrintReset(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine, ESC, (byte)'@', ESC, (byte)'t', 2);
        }

        protected override void PrintScriptCmdQRCode(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
            scriptFunction = "QRCODE";
            scriptValue = commandValue;
        }

        #endregion

        #region Page commands

        protected override void PrintPageInjectionPointSetup(object extraParameter)
        {
        }

        protected override void PrintPageCmdPrint(object extraParameter, ref string scriptValue)
        {
            scriptValue = FillPrintingValues(scriptValue);
            if (_printToDb)
            {
                PrintToDatabase(scriptValue);
            }
            if (_printToPrinter)
            {
                PrintPageCommandText(scriptValue.Replace("\r\n", "\n").Replace('\r', '\n'));
            }
        }

        protected virtual void PrintPageCommandText(string text)
        {
            AddText(text + "\n");
        }

        protected override void PrintPageCmdBarcode(object extraParameter, ref string scriptValue)
        {
            string content = GetPrintingVarsValue(scriptValue ?? string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
            if (_printToPrinter && content.Length > 0)
            {
                PrintPageCommandBarcode(content);
            }
        }

        /// <summary>EAN-13 or EAN-8 for 13 or 8 digits, Code 128 for anything else; its text below.</summary>
        protected virtual void PrintPageCommandBarcode(string content)
        {
            AddCommand(GS, (byte)'h', (byte)(_barCodeHeight > 0 ? Math.Min(255, _barCodeHeight) : 80),
                       GS, (byte)'w', (byte)(_barCodeWidth >= 2 && _barCodeWidth <= 6 ? _barCodeWidth : 2),
                       GS, (byte)'H', 2);
            bool digits = content.All(char.IsDigit);
            byte[] data = Encoding.ASCII.GetBytes(digits && (content.Length == 13 || content.Length == 8) ? content : "{B" + content);
            byte system = (byte)(digits && content.Length == 13 ? 67 : digits && content.Length == 8 ? 68 : 73);
            AddCommand(new byte[] { GS, (byte)'k', system, (byte)data.Length }.Concat(data).Concat(new byte[] { 0x0A }).ToArray());
        }

        protected override void PrintPageCmdCancelPrinting(ref bool returnNotBreak)
        {
            // As on the OS printer, cancelling drops the job only when it goes to the printer.
            if (_printToPrinter)
            {
                _cancelled = true;
                returnNotBreak = false;
            }
        }

        protected override void PrintPageCmdImage(object extraParameter, ref string scriptValue)
        {
            if (!_printToPrinter)
                return;
            string fileName = Constant.PathImage + (scriptValue ?? string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
            try
            {
                using (var image = new Bitmap(fileName))
                {
                    PrintPageCommandImage(image);
                }
            }
            catch (Exception)
            {
                // As on the OS printer, a missing image is logged and the job goes on.
                Log.Write(Localization.Language.Translate(14131) + @":" + fileName);
            }
        }

        /// <summary>The image as a raster (GS v 0), at most 576 dots (80 mm paper) or IMAGEWIDTH wide.</summary>
        protected virtual void PrintPageCommandImage(Bitmap image)
        {
            int bytesPerRow, rows;
            byte[] bits = ImageBits(image, _imageWidth > 0 ? _imageWidth : 576, true, out bytesPerRow, out rows);
            AddCommand(new byte[] { GS, (byte)'v', (byte)'0', 0 }.Concat(LowHigh(bytesPerRow)).Concat(LowHigh(rows)).Concat(bits).ToArray());
        }

        protected override void PrintPageCmdQRCode(object extraParameter, ref string scriptValue)
        {
            if (_printToPrinter && !string.IsNullOrWhiteSpace(scriptValue))
            {
                PrintPageCommandQRCode(ref scriptValue);
            }
        }

        /// <summary>
        /// The QR code in the printer's symbol store: model 2, module size QRSIZE, error correction
        /// M, then the data and the print command.
        /// </summary>
        protected virtual void PrintPageCommandQRCode(ref string scriptValue)
        {
            byte[] data = Encoding.UTF8.GetBytes(scriptValue);
            AddCommand(GS, (byte)'(', (byte)'k', 4, 0, 0x31, 0x41, 0x32, 0);
            AddCommand(GS, (byte)'(', (byte)'k', 3, 0, 0x31, 0x43, (byte)Math.Max(1, Math.Min(16, _qrSize)));
            AddCommand(GS, (byte)'(', (byte)'k', 3, 0, 0x31, 0x45, 0x31);
            AddCommand(new byte[] { GS, (byte)'(', (byte)'k' }.Concat(LowHigh(data.Length + 3)).Concat(new byte[] { 0x31, 0x50, 0x30 }).Concat(data).ToArray());
            AddCommand(GS, (byte)'(', (byte)'k', 3, 0, 0x31, 0x51, 0x30);
        }

        protected override void SetPrintingVarSetValue(ref string varValue)
        {
        }

        protected override bool ExtractDataFromDataTableEscape(string tempString, StringBuilder finalString)
        {
            return false;
        }

        protected override bool ExtractDataFromDataTableBarcode(string tempString, StringBuilder finalString)
        {
            return false;
        }

        protected override void ExtractFromDataTableFieldX(string fieldValue, ref int fieldX)
        {
            if (fieldX == -3)
            {
                ExtractFromDataTableFieldXCommon(fieldValue, ref fieldX);
            }
        }

        #endregion
    }
}
