/*
 * Turns a printer script into a tagged text print job for a mobile printer instead of drawing on a
 * printer page. Print resets the job buffer, runs the inherited PrintPage with null arguments, and
 * hands the filled buffer with the device data and document type to MobilePrinterMessenger. The
 * command overrides never read the page event argument; each appends a fragment to the shared
 * buffer, starting with an alignment tag built from the current alignment. Text, barcodes, images
 * and QR codes each get their own tag, sized from the width and height fields when those are set.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using RalnoRa.DataSync;
using RalnoRa.Entities;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.MobilePrinter
{
    public class OSPrinterMobile : OSPrinterBase
    {
        /// <summary>
        /// Has to be set, here or through SetMobileDeviceData, before Print, which passes it on as
        /// it stands.
        /// </summary>
        public MobileDevicePrintJobDeviceData MobileDeviceData { protected get; set; }

        /// <summary>
        /// Each override appends to this buffer, so it must exist before PrintPage runs; Print
        /// creates a new one on every call, so jobs do not mix.
        /// </summary>
        protected StringBuilder _mobilePrintJobBuffer;

        public OSPrinterMobile(PrinterOrderBE printerOrder, string printerPortName) : base(printerOrder, printerPortName)
        {
            // 50 is the QR size used unless the script changes it; the QR override also falls back
            // to 50 when the size is zero or less.
            _qrSize = 50;
        }

        /// <summary>
        /// Anything other than "RIGHT" or "LEFT", null included, gives centre alignment.
        /// </summary>
        private string GetTagAlignment()
        {
            switch (_printingAlign)
            {
                case "RIGHT":
                    return "[R]";
                case "LEFT":
                    return "[L]";
                default:
                    return "[C]";
            }
        }

        private void MobilePrinterPrintBarcode(string newScriptValue)
        {
            if (newScriptValue == null)
            {
                return;
            }

            // Line breaks are removed first, so a value that held only line breaks or spaces adds
            // nothing to the job.
            newScriptValue = newScriptValue.Replace("\r", string.Empty).Replace("\n", string.Empty);

            if (newScriptValue.Trim() == string.Empty)
            {
                return;
            }

            _mobilePrintJobBuffer.AppendLine();
            _mobilePrintJobBuffer.Append(GetTagAlignment());

            var barcodeType = "39"; // Code39

            // The type follows the length: 7 characters give ean8 and 12 give ean13 with no check,
            // while 8 and 13 characters are checked first and stay Code39 if the check fails. For
            // example, "1234567" prints as ean8, and a 10-character value prints as Code39.
            switch (newScriptValue.Length)
            {
                case 7:
                    barcodeType = "ean8";
                    break;
                case 8:
                    if (BarcodeGenerator.Verify(BarCodeFormat.EAN_8, newScriptValue))
                    {
                        barcodeType = "ean8";
                    }
                    break;
                case 12:
                    barcodeType = "ean13";
                    break;
                case 13:
                    // The thirteen-character case is verified against the EAN_13 format.
                    if (BarcodeGenerator.Verify(BarCodeFormat.EAN_13, newScriptValue))
                    {
                        barcodeType = "ean13";
                    }
                    break;
            }

            // Size attributes are written only when both width and height are positive; otherwise
            // the printer's default size applies.
            if (_barCodeWidth > 0 && _barCodeHeight > 0)
            {
                _mobilePrintJobBuffer.AppendLine($@"<barcode type='{barcodeType}'width='{_barCodeWidth}'height='{_barCodeHeight}'>{newScriptValue}</barcode>");
            }
            else
            {
                _mobilePrintJobBuffer.AppendLine(@"<barcode type='" + barcodeType + @"'>" + newScriptValue + @"</barcode>");
            }
        }

        public override void Print(string text)
        {
            _printingText = text;

            _mobilePrintJobBuffer = new StringBuilder();

            // The event arguments are null because none of the overrides here read them.
            PrintPage(null, null);

            MobilePrinterMessenger.OnCreate(_mobilePrintJobBuffer, MobileDeviceData, _printerOrder.PrintJobDocumentType);
        }

        /// <summary>
        /// Makes script printing from a file send the job to the printer and not to the database.
        /// </summary>
        protected override void PrintFromFileInjectionPoint()
        {
            PrintToDb = false;
            PrintToPrinter = true;
        }

        protected override void PrintPageCommandBarcode(PrintPageEventArgs ev, string scriptValue)
        {
            MobilePrinterPrintBarcode(scriptValue);
        }
        
        protected override void PrintPageCommandImage(PrintPageEventArgs ev, ref string scriptValue)
        {
            // An empty value, or one made only of line breaks, adds no image tag.
            scriptValue = scriptValue.Replace("\r", string.Empty).Replace("\n", string.Empty);

            if (string.IsNullOrEmpty(scriptValue))
            {
                return;
            }

            try
            {
                var imagePath = Path.Combine(Constant.PathImage, scriptValue);

                // A missing image file is skipped silently, and any read error is logged and
                // swallowed, so one bad image does not stop the rest of the job.
                if (!File.Exists(imagePath))
                {
                    return;
                }

                var imageBytes = File.ReadAllBytes(imagePath);
                var imgStartTag = string.Empty;

                if (_imageWidth > 0 && _imageHeight > 0)
                {
                    imgStartTag = $"\n{GetTagAlignment()}<img width='{_imageWidth}'height='{_imageHeight}'>";
                }
                else
                {
                    imgStartTag = "\n" + GetTagAlignment() + "<img>";
                }

                var imgEndTag = "</img>";
                var sb = new StringBuilder((imageBytes.Length * 2) + imgStartTag.Length + imgEndTag.Length);

                sb.Append(imgStartTag);

                // Each byte becomes two uppercase hex digits, so a byte of 10 is written as "0A"
                // and the text is twice the file length; the builder is sized to that in advance.
                for (int i = 0; i < imageBytes.Length; i++)
                {
                    sb.AppendFormat("{0:X2}", imageBytes[i]);
                }

                sb.Append(imgEndTag);

                _mobilePrintJobBuffer.AppendLine(sb.ToString());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        protected override void PrintPageCommandPrint(PrintPageEventArgs ev, ref string scriptValue)
        {
            // When a condition is active and false, the text is left out.
            if (_printingConditionFlag && !_printingConditionIsTrue)
            {
                return;
            }

            // Each piece between '\n' characters becomes its own tagged line.
            var scriptValues = scriptValue.Split('\n').ToList();

            scriptValues.ForEach(value =>
            {
                // An empty piece, as between two '\n' in a row, adds nothing, so plain blank lines
                // are dropped.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                value = value.Replace("\r", string.Empty).Replace("\n", string.Empty);

                // A piece that was only "\r" empties here and adds a bare line break, so
                // "a\n\r\nb" keeps a blank line that "a\n\nb" would lose.
                if (string.IsNullOrEmpty(value))
                {
                    _mobilePrintJobBuffer.Append("\n");
                }
                else
                {
                    // A font size of 12 or more is printed as the big font; boldness is taken from
                    // the current font.
                    var bigSizeFontStartTag = _printingFontSize >= 12f ? "<font size='big'>" : string.Empty;
                    var bigSizeFontEndTag = bigSizeFontStartTag.Length > 0 ? "</font>" : string.Empty;
                    var boldStartTag = _printingFont.Bold ? "<b>" : string.Empty;
                    var boldEndTag = boldStartTag.Length > 0 ? "</b>" : string.Empty;

                    _mobilePrintJobBuffer.Append("\n" + GetTagAlignment() + bigSizeFontStartTag + boldStartTag + value + boldEndTag + bigSizeFontEndTag);
                }            
            });
        }

        protected override void PrintPageCommandQRCode(PrintPageEventArgs ev, ref string scriptValue)
        {
            scriptValue = scriptValue.Replace("\r", string.Empty).Replace("\n", string.Empty);

            // The value is written as it stands inside the tag, after line breaks are removed; an
            // empty value still adds an empty QR tag.
            _mobilePrintJobBuffer.AppendLine($"\n{GetTagAlignment()}<qrcode size='{(_qrSize <= 0 ? 50 : _qrSize)}'>{scriptValue}</qrcode>");
        }

        /// <summary>
        /// The value is cast straight to the device data type, so an object of any other type
        /// throws InvalidCastException, while null is stored as null.
        /// </summary>
        public override void SetMobileDeviceData(object value)
        {
            MobileDeviceData = (MobileDevicePrintJobDeviceData)value;
        }
    }
}
