/*
 * Renders a print job into an image instead of driving a printer. Print creates a white canvas and
 * runs the inherited PrintPage script with null event arguments. Meanwhile the handlers here draw
 * text, barcodes, images and QR codes onto a shared Graphics and advance _printingY, and the
 * canvas is then cropped to that height. SaveOrSendImage encodes the result as PNG, wraps its hex
 * text in an <img> element in the job buffer, and passes the buffer to
 * MobilePrinterMessenger.OnCreate.
 */
namespace RalnoRa.PosDevices.MobilePrinter
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Printing;
    using System.IO;
    using System.Text;
    using RalnoRa.DataSync;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public class ImageOSPrinterMobile : OSPrinterMobile
    {
        /// <summary>
        /// Holds _bitmap and _graphics for a single Print call only; ReleaseResources disposes both
        /// after conversion.
        /// </summary>
        protected Bitmap _bitmap;
        /// <summary>
        /// Canvas width in pixels. Print copies it to _printingWidth, so a subclass must set it
        /// before Print runs.
        /// </summary>
        protected int _bitmapWidth = 380;
        private const int _bitmapHeight = 6000;
        /// <summary>
        /// Resolution given to the canvas and used as the target for every barcode, image and QR
        /// code.
        /// </summary>
        private const float _dpi = 203;
        private Graphics _graphics;

        public ImageOSPrinterMobile(PrinterOrderBE printerOrder, string printerPortName)
            : base(printerOrder, printerPortName)
        { }

        public override void Print(string text)
        {
            _printingText = text;
            _printingWidth = _bitmapWidth;

            // The canvas is _bitmapWidth (380 unless a subclass sets it) x 6000 pixels. Anything drawn below 6000 pixels is lost.
            SetupBitmap();
            _mobilePrintJobBuffer = new StringBuilder();
            // The handlers in this class never read ev and draw on _graphics, so SetupBitmap must
            // run first.
            PrintPage(null, null);
            TrimBitmapToContentHeight();
            SaveOrSendImage();
        }

        /// <summary>
        /// Sends the trimmed image to the mobile device's print job queue.
        /// </summary>
        protected virtual void SaveOrSendImage()
        {
            // Must run before OnCreate, because it appends the image to the buffer and then
            // disposes the bitmap and graphics.
            ConvertBitmapToHexAndAppendToBuffer();

            MobilePrinterMessenger.OnCreate(_mobilePrintJobBuffer, MobileDeviceData, this._printerOrder.PrintJobDocumentType);
        }

        protected override void PrintPageCommandBarcode(PrintPageEventArgs ev, string scriptValue)
        {
            // With the default width of 380, the barcode is 266 by 57 pixels.
            int width = (int)Math.Ceiling(_printingWidth * 0.7);
            int height = (int)Math.Ceiling(_printingWidth * 0.15);
            Image barcode = ImageManipulation.GetBarcodeBitmap(scriptValue, width, height);
            barcode = barcode.ResizeImage(width, height, _dpi, _dpi);
            // Each graphic gets one font line of space above it, and _printingY then moves past
            // its height.
            _printingY += _printingFont.GetHeight(_graphics);
            _printingX = CalculatePrintingX(barcode.Size.Width);
            _graphics.DrawImage(barcode, Convert.ToInt32(_printingX), Convert.ToInt32(_printingY));
            _printingY += barcode.Size.Height;
        }

        protected override void PrintPageCommandImage(PrintPageEventArgs ev, ref string scriptValue)
        {
            // Line breaks are removed from the file name, which is resolved against
            // Constant.PathImage.
            scriptValue = scriptValue.Replace("\r", string.Empty);
            scriptValue = scriptValue.Replace("\n", string.Empty);

            Image image = Image.FromFile(Constant.PathImage + scriptValue, true);
            image = ResizeImageToTargetDpi(image, _dpi);
            _printingY += _printingFont.GetHeight(_graphics);
            _printingX = CalculatePrintingX(image.Width);

            _graphics.DrawImage(image, Convert.ToInt32(_printingX), Convert.ToInt32(_printingY));
            _printingY += image.Height;
            image.Dispose();
        }

        protected override void PrintPageCommandPrint(PrintPageEventArgs ev, ref string scriptValue)
        {
            // When a condition is active and evaluated false, the text is skipped.
            if (_printingConditionFlag && !_printingConditionIsTrue)
                return;

            DrawLineByLine(_graphics, scriptValue);
        }

        protected override void PrintPageCommandQRCode(PrintPageEventArgs ev, ref string scriptValue)
        {
            Image qrcode = ImageManipulation.GetQrcodeBitmap(scriptValue, _qrSize);
            qrcode = ResizeImageToTargetDpi(qrcode, _dpi);
            _printingY += _printingFont.GetHeight(_graphics);
            _printingX = CalculatePrintingX(qrcode.Width);

            _graphics.DrawImage(qrcode, Convert.ToInt32(_printingX), Convert.ToInt32(_printingY));
            _printingY += qrcode.Height;
        }

        private Bitmap CreateBitmap(int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height);
            bitmap.SetResolution(_dpi, _dpi);
            return bitmap;
        }

        private void ReleaseResources()
        {
            _graphics.Flush();
            _graphics.Dispose();
            _bitmap.Dispose();
        }

        /// <summary>
        /// Scales by targetDpi over the source's horizontal resolution, applied to both axes. A
        /// 200x100 image at 96 dpi becomes 422x211 at 203 dpi. A result wider than _printingWidth
        /// is cut to that width, and its height is multiplied by the same ratio.
        /// </summary>
        public Image ResizeImageToTargetDpi(Image sourceImage, float targetDpi)
        {
            float sourceHorizontalResolution = sourceImage.HorizontalResolution;
            int finalWidth = sourceImage.Width;
            int finalHeight = sourceImage.Height;
            
            float dpiRatio = targetDpi / sourceHorizontalResolution;

            int targetWidth = (int)(finalWidth * dpiRatio);
            int targetHeight = (int)(finalHeight * dpiRatio);

            if (targetWidth > (int)_printingWidth)
            {
                
                dpiRatio = _printingWidth / targetWidth;
                targetHeight = (int)(targetHeight * dpiRatio);
                targetWidth = (int)_printingWidth;
            }

            Image resizedImage = sourceImage.ResizeImage(targetWidth, targetHeight, targetDpi, targetDpi);
            return resizedImage;
        }

        private void SetupBitmap()
        {
            _bitmap = CreateBitmap(_bitmapWidth, _bitmapHeight);
            _graphics = Graphics.FromImage(_bitmap);

            using (SolidBrush brush = new SolidBrush(Color.White))
            {
                _graphics.FillRectangle(brush, 0, 0, _bitmapWidth, _bitmapHeight);
            }
        }

        private void TrimBitmapToContentHeight()
        {
            // Keeps the top _printingY rows at full width, since _printingY is the bottom of the
            // last thing drawn.
            Rectangle newSize = new Rectangle(0, 0, _bitmapWidth, (int)_printingY);
            _bitmap = _bitmap.Clone(newSize, _bitmap.PixelFormat);
        }

        private void ConvertBitmapToHexAndAppendToBuffer()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                _bitmap.Save(ms, ImageFormat.Png);
                byte[] bytes = ms.ToArray();
                StringBuilder hexString = new StringBuilder(bytes.Length * 2);

                foreach (byte b in bytes)
                {
                    // Writes two lowercase hex digits per byte, so a byte of 10 becomes "0a" and
                    // the text is twice the byte count.
                    hexString.AppendFormat("{0:x2}", b);
                }

                _mobilePrintJobBuffer.Append($"<img>{hexString}</img>");
                ReleaseResources();
            }
        }

    }
}
