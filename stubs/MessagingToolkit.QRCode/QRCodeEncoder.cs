// Stand-in for MessagingToolkit.QRCode (not served): the QR code encoder the core draws document QR codes
// with. The encoding and drawing are handed to the served QRCoder package.
using System.Drawing;
using QRCoder;

namespace MessagingToolkit.QRCode.Codec
{
    public class QRCodeEncoder
    {
        private static QRCodeGenerator.ECCLevel EccLevel(ERROR_CORRECTION level)
        {
            switch (level)
            {
                case ERROR_CORRECTION.L:
                    return QRCodeGenerator.ECCLevel.L;
                case ERROR_CORRECTION.Q:
                    return QRCodeGenerator.ECCLevel.Q;
                case ERROR_CORRECTION.H:
                    return QRCodeGenerator.ECCLevel.H;
                default:
                    return QRCodeGenerator.ECCLevel.M;
            }
        }

        public enum ENCODE_MODE
        {
            ALPHA_NUMERIC,
            NUMERIC,
            BYTE
        }

        public enum ERROR_CORRECTION
        {
            L,
            M,
            Q,
            H
        }

        public QRCodeEncoder()
        {
            QRCodeBackgroundColor = Color.White;
            QRCodeForegroundColor = Color.Black;
            QRCodeEncodeMode = ENCODE_MODE.BYTE;
            QRCodeErrorCorrect = ERROR_CORRECTION.M;
            QRCodeScale = 4;
        }

        public Color QRCodeBackgroundColor { get; set; }

        public Color QRCodeForegroundColor { get; set; }

        /// <summary>
        /// QRCoder picks the most compact mode the text allows; the text is encoded as UTF-8 bytes
        /// when it needs them.
        /// </summary>
        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        /// <summary>
        /// Pixels per module.
        /// </summary>
        public int QRCodeScale { get; set; }

        /// <summary>
        /// 0 lets the smallest version that holds the text be used.
        /// </summary>
        public int QRCodeVersion { get; set; }

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

        public Bitmap Encode(string content)
        {
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, EccLevel(QRCodeErrorCorrect), false, false, QRCodeGenerator.EciMode.Default, QRCodeVersion > 0 ? QRCodeVersion : -1))
            using (QRCoder.QRCode code = new QRCoder.QRCode(data))
            {
                return code.GetGraphic(QRCodeScale > 0 ? QRCodeScale : 1, QRCodeForegroundColor, QRCodeBackgroundColor, true);
            }
        }
    }
}
