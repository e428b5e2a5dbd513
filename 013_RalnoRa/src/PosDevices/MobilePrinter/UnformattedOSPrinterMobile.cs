/*
 * Builds mobile print jobs without layout tags: text is added as it stands, and barcode, image and
 * QR commands all load an image file by name and embed its bytes as Base64. Everything else,
 * including how the job is started and sent, comes from OSPrinterMobile.
 */
using System.Drawing.Printing;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.MobilePrinter
{
    public class UnformattedOSPrinterMobile : OSPrinterMobile
    {
        public UnformattedOSPrinterMobile(PrinterOrderBE printerOrder, string printerPortName) : base(printerOrder, printerPortName)
        {
        }

        protected override void PrintPageCommandPrint(PrintPageEventArgs ev, ref string scriptValue)
        {
            if (_printingConditionFlag && !_printingConditionIsTrue)
            {
                return;
            }

            // Only '\n' is removed here, so a '\r' stays in the text, and the whole value is added
            // as one line with no alignment or font tags.
            var newScriptValue = scriptValue.Replace("\n", string.Empty);

            if (string.IsNullOrEmpty(newScriptValue))
            {
                _mobilePrintJobBuffer.Append("\n");
            }
            else
            {             
                _mobilePrintJobBuffer.Append("\n" + newScriptValue);
            }
        }

        protected override void PrintPageCommandBarcode(PrintPageEventArgs ev, string scriptValue)
        {
            AddImageToPrinterJobBuffer(RemoveEscapeSequence(scriptValue));
        }

        protected override void PrintPageCommandImage(PrintPageEventArgs ev, ref string scriptValue)
        {
            AddImageToPrinterJobBuffer(RemoveEscapeSequence(scriptValue));
        }

        protected override void PrintPageCommandQRCode(PrintPageEventArgs ev, ref string scriptValue)
        {
            AddImageToPrinterJobBuffer(RemoveEscapeSequence(scriptValue));
        }

        private void AddImageToPrinterJobBuffer(string imageFileName)
        {
            // The script value is treated as an image file name for all three commands; a missing
            // file makes File.ReadAllBytes throw to the caller, since there is no existence check
            // or catch here.
            var imageBase64 = System.Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Constant.PathImage, imageFileName)));

            _mobilePrintJobBuffer.Append("\n<image>" + imageBase64 + "</image>");
        }

        private string RemoveEscapeSequence(string value)
        {
            return value.Replace("\n", string.Empty).Replace("\r", string.Empty);
        }
    }
}
