using MessagingToolkit.QRCode.Codec;
using System;
using System.Drawing;
using System.IO;


namespace RalnoRa.Utils
{
    public static class QRCodeImageGeneratorUtil
    {
        /// <summary>
        /// Gera uma imagem BitMap do QRCode em PNG e retorna o caminho
        /// </summary>
        /// <param name="qrcode"></param>
        /// <param name="filename"></param>
        /// <returns>caminho da imagem</returns>
        public static string GenerateQRCodeImage(string qrcode, string filename)
        {
            // Any failure is logged and returns an empty string, so callers must check for empty
            // rather than catch exceptions.
            try
            {
                //Generate QRCode image as a png bitmap
                QRCodeEncoder encoder = new QRCodeEncoder
                {
                    QRCodeBackgroundColor = Color.White,
                    QRCodeForegroundColor = Color.Black,
                    QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE,
                    QRCodeScale = 2,
                    QRCodeVersion = 0,
                    QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.H
                };

                string path = null;

                System.Drawing.Bitmap image = encoder.Encode(qrcode);

                // The file is written under Constant.PathImage, so the filename must not be a full
                // path.
                path = Path.Combine(Constant.PathImage, filename);

                // An existing file with the same name is replaced.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                image.Save(path);

                return path;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return string.Empty;
            }
        }

    }
}
