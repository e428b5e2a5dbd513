using System;
using System.Drawing;
using QRCoder;
using ZXing;
using ZXing.Common;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Images printed on documents: QR codes (the fiscal QR code, payment codes), drawn by the
    /// served QRCoder package, and linear barcodes, drawn by the served ZXing.Net package.
    /// </summary>
    public static class ImageManipulation
    {
        /// <summary>
        /// A QR code of <paramref name="content"/> with <paramref name="pixelsPerModule"/> pixels
        /// per module (at least 1), error correction M (as the Portuguese fiscal QR code asks),
        /// with the quiet zone.
        /// </summary>
        public static Bitmap GetQrcodeBitmap(string content, int pixelsPerModule)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.M, true))
            using (var code = new QRCode(data))
            {
                return code.GetGraphic(Math.Max(1, pixelsPerModule), Color.Black, Color.White, true);
            }
        }

        /// <summary>
        /// A barcode of <paramref name="content"/> at about the given size: EAN-13 or EAN-8 for
        /// 13 or 8 digits, Code 128 for anything else.
        /// </summary>
        public static Bitmap GetBarcodeBitmap(string content, int width, int height)
        {
            if (string.IsNullOrEmpty(content))
                throw new ArgumentException("Empty barcode content.", nameof(content));

            var writer = new BarcodeWriter
            {
                Format = ChooseFormat(content),
                Options = new EncodingOptions
                {
                    Width = Math.Max(1, width),
                    Height = Math.Max(1, height),
                    Margin = 2,
                    PureBarcode = false
                }
            };
            return writer.Write(content);
        }

        private static BarcodeFormat ChooseFormat(string content)
        {
            bool digits = true;
            foreach (char c in content)
            {
                if (c < '0' || c > '9')
                {
                    digits = false;
                    break;
                }
            }

            if (digits && content.Length == 13)
                return BarcodeFormat.EAN_13;
            if (digits && content.Length == 8)
                return BarcodeFormat.EAN_8;
            return BarcodeFormat.CODE_128;
        }
    }
}
