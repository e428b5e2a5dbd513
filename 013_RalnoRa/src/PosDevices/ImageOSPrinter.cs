/*
 * Renders a print order as a 600-pixel-wide bitmap through the mobile image printer base and
 * writes it as a PNG into a documents folder next to the application binaries.
 */
using System.Drawing.Imaging;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.PosDevices.MobilePrinter;

namespace RalnoRa.PosDevices
{
    /// <summary>
    /// Regista o documento em Imagem
    /// </summary>
    public class ImageOSPrinter : ImageOSPrinterMobile
    {
        public ImageOSPrinter(PrinterOrderBE printerOrder, string printerPortName)
            : base(printerOrder, printerPortName)
        {
            _bitmapWidth = 600;
        }

        protected override void SaveOrSendImage()
        {
            var folderTarget = Path.Combine(Constant.GlobalApplicationBinaryFolder, "documents");
            // CreateDirectory does nothing when the folder already exists, so it can run before
            // every save.
            Directory.CreateDirectory(folderTarget);

            var lastFileName = Path.Combine(folderTarget, PrintExportHelper.DocumentName);
            _bitmap.Save(lastFileName, ImageFormat.Png);
            // Reset runs only after the save, because PrintExportHelper.DocumentName supplies the
            // file name used above.
            PrintExportHelper.Reset();
        }
    }
}
