/*
 * Renders print-script output either through System.Drawing printing or, when device printing is
 * off, into a database printer queue. Print stores the text and then either hooks PrintPage to the
 * PrintDocument and prints it, or calls PrintPage(null, null) directly and queues the resulting
 * _databaseBuffer. The PrintPageCommand overrides run during page rendering and share the running
 * _printingX/_printingY cursor. Each visual command moves down one font line, takes X from
 * CalculatePrintingX, draws, and then advances Y by the drawn height.
 */
using System; 
using System.Drawing; 
using System.Drawing.Imaging;
using System.Drawing.Printing;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;
 


namespace RalnoRa.PosDevices
{
    public class OSPrinter : OSPrinterBase
    {
        public OSPrinter(PrinterOrderBE printerOrder, string printerPortName)
            : base(printerOrder, printerPortName) { }
        public override void Print(string text)
        {
            _printingText = text;

            if (_printToPrinter)
            {
                try
                {
                    _printDocument.PrinterSettings.PrinterName = _printingPrinter;
                    // Rendering only happens through this handler when Print() below raises page
                    // events.
                    _printDocument.PrintPage += new PrintPageEventHandler(PrintPage);
                    _printDocument.PrintController = new StandardPrintController();

                    string fileType = null;
                    // If the selected printer name matches one of two translated names (ignoring
                    // case), output goes to a PDF or XPS file instead of a device.
                    if (Language.Translate(40625).Equals(_printingPrinter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        fileType = "pdf";
                    }
                    else if (Language.Translate(40626).Equals(_printingPrinter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        fileType = "xps";
                    }

                    if (String.IsNullOrEmpty(fileType))
                    {
                        _printDocument.Print();
                    }
                    else
                    {
                        string selectedFolder = MessageDispatcher.ShowSaveFile(null, _printDocument.DocumentName, fileType);
                        // A null or empty result from the save dialog skips printing, but the
                        // document is still disposed in finally.
                        if (!string.IsNullOrEmpty(selectedFolder))
                        {
                            _printDocument.PrinterSettings.PrintToFile = true;
                            _printDocument.PrinterSettings.PrintFileName = selectedFolder;
                            _printDocument.Print();
                        }
                    }
                }
                catch (OutOfMemoryException ex)
                {
                    Log.Write(ex);
                    // The original exception is logged and replaced by one carrying a translated
                    // message, with no inner exception attached.
                    throw new Exception(Language.Translate(15062));
                }
                catch (Exception ex)
                {
                    // An exception whose message is exactly "CANCELPRINTING" ends printing
                    // silently. Every other exception is rethrown.
                    if (ex.Message.ToString() != "CANCELPRINTING")
                    {
                        throw;
                    }
                }
                finally
                {
                    _printDocument.Dispose();
                }
            }
            else
            {
                // The rendering pass runs with null arguments so that _databaseBuffer can be
                // filled for the queue entry.
                PrintPage(null, null);

                PrinterQueueBE queue = new PrinterQueueBE
                {
                    PrinterOrderId = _printerOrder.Id,
                    PrintText = _databaseBuffer
                };

                try
                {
                    var printerQueueProvider = new PrinterQueueProvider();
                    printerQueueProvider.Insert(queue);
                }
                catch (Exception ex)
                {
                    // Insert failures are only logged, so Print still returns normally.
                    Log.Write(ex);
                }
            }
        }

		

        protected override void PrintPageCommandBarcode(PrintPageEventArgs ev, string scriptValue)
        {
            // Size follows the printable width: a width of 400 gives a 280 x 60 barcode request.
            int realizedBarcodeWidth = (int)Math.Ceiling(_printingWidth * 0.7);
            int realizedBarcodeHeight = (int)Math.Ceiling(_printingWidth * 0.15);

            Image barcode = ImageManipulation.GetBarcodeBitmap(scriptValue, realizedBarcodeWidth, realizedBarcodeHeight);
            // Leaves one font line of space above the barcode before drawing.
            _printingY += _printingFont.GetHeight(ev.Graphics);
            _printingX = CalculatePrintingX(barcode.Width);
            ev.Graphics.DrawImage(barcode, Convert.ToInt32(_printingX), Convert.ToInt32(_printingY));
            _printingY += barcode.Size.Height;
        }
        protected override void PrintPageCommandImage(PrintPageEventArgs ev, ref string scriptValue) 
        {
            // Line breaks are stripped so the script value is a bare file name appended to
            // Constant.PathImage.
            scriptValue = scriptValue.Replace("\r", string.Empty);
            scriptValue = scriptValue.Replace("\n", string.Empty);

            Image imageToPrint = Image.FromFile(Constant.PathImage+scriptValue, true);

            float newResolution = 100.0f;
            float newResolution2 = 100.0f;
            // Images wider than the printable area are scaled to that width minus 100, keeping the
            // aspect ratio. For example, with a width of 400 a 600x300 image becomes 300x150.
            // Narrower images are only resampled when their resolution is not 100 dpi.
            if (imageToPrint.Width > _printingWidth)
            {
                float newWidth = _printingWidth - 100.0f;
                float newHeight = newWidth * imageToPrint.Height / imageToPrint.Width;
                imageToPrint = imageToPrint.ResizeImage(
                    Convert.ToInt32(Math.Round(newWidth, 0)),
                    Convert.ToInt32(Math.Round(newHeight, 0)),
                    newResolution, newResolution2);
            }
            else if (imageToPrint.HorizontalResolution != newResolution || imageToPrint.VerticalResolution != newResolution2)
            {
                imageToPrint = imageToPrint.ResizeImage(imageToPrint.Width, imageToPrint.Height, newResolution, newResolution2);
            }
            _printingY += _printingFont.GetHeight(ev.Graphics);
            _printingX = CalculatePrintingX(imageToPrint.Width);
            ev.Graphics.DrawImage(imageToPrint, Convert.ToInt32(_printingX), Convert.ToInt32(_printingY));
            _printingY += imageToPrint.Size.Height;
            // Releases the loaded or resized bitmap once it has been drawn.
            imageToPrint.Dispose();
        }


        protected override void PrintPageCommandPrint(PrintPageEventArgs ev, ref string scriptValue) 
        {
            // Database buffering runs independently of device output, and it also runs when ev is
            // null.
            if (_printToDb)
            {
                PrintToDatabase(scriptValue);
            }

            if (_printToPrinter && ev != null)
            {
                // The flag chooses between drawing the text as given and breaking it line by line.
                if (FlagSettingsManager.HasFlag(AdvancedFlags.DokSkipAutomaticLineBreak))
                {
                    DrawText(ev.Graphics, scriptValue);
                }
                else
                {
                    DrawLineByLine(ev.Graphics, scriptValue);
                }
            }
        }
        protected override void PrintPageCommandQRCode(PrintPageEventArgs ev, ref string scriptValue)
        {
            Image newImage = null;

            newImage = ImageManipulation.GetQrcodeBitmap(scriptValue, _qrSize);
            int newWidth, newHeigth;
            // The QR bitmap is shrunk by 2.2 and capped at the printable width minus margin minus
            // 20, keeping its aspect ratio. For example, a 440-px bitmap gives 200. With a width
            // of 200 and a margin of 10 the cap is 170, so a square code prints at 170x170.
            float ratio = 2.2f;
            float qrZZW = newImage.Width / ratio;
            float maxQrZZW = _printingWidth - _printingWidthMargin - 20;
            if (qrZZW > maxQrZZW)
            {
                newWidth = (int)Math.Ceiling(maxQrZZW);
                newHeigth = (int)Math.Ceiling(maxQrZZW * newImage.Height / newImage.Width);
            }
            else
            {
                newWidth = (int)Math.Ceiling(qrZZW);
                newHeigth = (int)Math.Ceiling(newImage.Height / ratio);
            }
            _printingY += _printingFont.GetHeight(ev.Graphics);
            _printingX = CalculatePrintingX(newWidth);
            // The explicit width and height make DrawImage scale the bitmap to the computed size.
            ev.Graphics.DrawImage(newImage, Convert.ToInt32(_printingX), Convert.ToInt32(_printingY), newWidth, newHeigth);
            _printingY += newHeigth;
        }
    }
}
