using System;
using System.Drawing;
using System.Linq;
using System.Text;
using RalnoRa.Entities;

namespace RalnoRa.CupponPrinting
{
    /// <summary>
    /// Zebra TLP label printer (driver ZEBRATLP), spoken to in EPL2 on the same ports as the
    /// ESC/POS printers. Each text line of the layout is placed on the label below the previous
    /// one (A command); BARCODE, QRCODE and IMAGE place a barcode, a QR code or a graphic; PAPERCUT
    /// prints the label and starts the next one, and the job ends by printing the last label.
    /// ADDX, ADDY and MARW move the position in dots; FONTSIZE picks one of the printer's fonts.
    /// </summary>
    public class DCPrinterZebraTlp : DCPrinterEpsonTm
    {
        /// <summary>Dot heights of the printer's fonts 1 to 5 (203 dpi).</summary>
        private static readonly int[] FontHeights = { 12, 16, 20, 24, 48 };

        private int _labelX;
        private int _labelY;
        private int _labelMargin;
        private int _labelFont = 2;
        private bool _labelUsed;

        public DCPrinterZebraTlp(PrinterOrderBE printerOrder) : base(printerOrder)
        {
            _printingEncoding = Encoding.GetEncoding("ISO-8859-1");
        }

        protected override void BeginJob()
        {
            NewLabel();
        }

        protected override void EndJob()
        {
            if (_labelUsed)
                Epl("P1");
        }

        private void NewLabel()
        {
            Epl("N");
            _labelX = 0;
            _labelY = 0;
            _labelUsed = false;
        }

        private void Epl(string command)
        {
            AddCommand(_printingEncoding.GetBytes(command + "\n"));
        }

        private static string Quoted(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        protected override void PrintScriptCmdAddX(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
            _labelX += ToInt(commandValue, 0);
        }

        protected override void PrintScriptCmdAddY(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
            _labelY += ToInt(commandValue, 0);
        }

        protected override void PrintScriptCmdMarW(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
            _labelMargin = ToInt(commandValue, 0);
        }

        /// <summary>Labels place each line at its own position: the alignment does not apply.</summary>
        protected override void PrintScriptCmdAlign(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
        }

        /// <summary>EPL has no bold, underline or colour: the font is printed as it is.</summary>
        protected override void PrintScriptCmdFontBold(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
        }

        protected override void PrintScriptCmdFontUnderline(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
        }

        protected override void PrintScriptCmdFontColor(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
        }

        /// <summary>Up to 8 points font 1, 10 font 2, 12 font 3, 14 font 4, above that font 5.</summary>
        protected override void PrintScriptCmdFontSize(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
            int size = ToInt(commandValue, 10);
            _labelFont = size <= 8 ? 1 : size <= 10 ? 2 : size <= 12 ? 3 : size <= 14 ? 4 : 5;
        }

        protected override void PrintScriptCmdPaperCut(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
            if (_printToPrinter)
            {
                Epl("P1");
                NewLabel();
            }
        }

        protected override void PrintScriptCmdPrintReset(out string scriptFunction, out string scriptValue, string commandValue, string textLine)
        {
            Command(out scriptFunction, out scriptValue, textLine);
            _labelFont = 2;
            _labelMargin = 0;
        }

        protected override void PrintPageCommandText(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                if (line.Length > 0)
                    Epl("A" + (_labelMargin + _labelX) + "," + _labelY + ",0," + _labelFont + ",1,1,N," + Quoted(line));
                _labelY += FontHeights[_labelFont - 1] + 4;
                _labelX = 0;
            }
            _labelUsed = true;
        }

        protected override void PrintPageCommandBarcode(string content)
        {
            bool digits = content.All(char.IsDigit);
            string type = digits && content.Length == 13 ? "E30" : digits && content.Length == 8 ? "E80" : "1";
            int height = _barCodeHeight > 0 ? _barCodeHeight : 80;
            Epl("B" + (_labelMargin + _labelX) + "," + _labelY + ",0," + type + "," + (_barCodeWidth > 0 ? _barCodeWidth : 2) + ",4," + height + ",B," + Quoted(content));
            _labelY += height + 30;
            _labelUsed = true;
        }

        protected override void PrintPageCommandQRCode(ref string scriptValue)
        {
            int scale = Math.Max(1, Math.Min(99, _qrSize));
            Epl("b" + (_labelMargin + _labelX) + "," + _labelY + ",Q,m2,s" + scale + ",eM," + Quoted(scriptValue));
            _labelY += scale * 33 + 10;
            _labelUsed = true;
        }

        /// <summary>The image as a graphic (GW), at most 800 dots or IMAGEWIDTH wide; EPL prints the 0 bits.</summary>
        protected override void PrintPageCommandImage(Bitmap image)
        {
            int bytesPerRow, rows;
            byte[] bits = ImageBits(image, _imageWidth > 0 ? _imageWidth : 800, false, out bytesPerRow, out rows);
            AddCommand(_printingEncoding.GetBytes("GW" + (_labelMargin + _labelX) + "," + _labelY + "," + bytesPerRow + "," + rows + ",").Concat(bits).Concat(new byte[] { 0x0A }).ToArray());
            _labelY += rows;
            _labelUsed = true;
        }
    }
}
