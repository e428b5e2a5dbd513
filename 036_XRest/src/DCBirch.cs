using System.Text;
using RalnoRa.CupponPrinting;
using RalnoRa.Entities;


namespace XRest
{
    /// <summary>
    /// ESC/POS printer that differs from the Epson TM base only in how QR codes are sent.
    /// </summary>
    public class DCBirch : DCPrinterEpsonTm
    {
        public DCBirch(PrinterOrderBE printerOrder) : base(printerOrder)
        {

        }

        /// <summary>
        /// Queues the QR-code command sequence: model, module size, error correction, store data,
        /// then print. The data must be in the symbol store before the print command runs.
        /// </summary>
        protected override void PrintPageCommandQRCode(ref string scriptValue)
        {
            // The store command's length field counts the data bytes plus the 3 bytes for '1',
            // 'P' and '0'. It is split into low and high bytes, e.g. 300 + 3 = 303 gives 47 and 1.
            int length = scriptValue.Length + 3;
            _printingBuffer.Add(new PrinterBuffer
            {
                BufferType = 1,
                BufferByte = new byte[] { 0X1D, (byte)'(', (byte)'k', 0X04, 0X00, 0X31, 0X41, (byte)'2', 0X00 } // Qr model
            });


            _printingBuffer.Add(new PrinterBuffer
            {

                BufferType = 1,
                BufferByte = new byte[] { 0x1d, 40, 107, 3, 0, 49, 67, (byte)this._qrSize } //size qrcode
            });

            _printingBuffer.Add(new PrinterBuffer
            {
                BufferType = 1,

                BufferByte = new byte[] { 0x1D, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x45, 0x33 } // Error correction level H (30%)
            });


            _printingBuffer.Add(new PrinterBuffer
            {
                BufferType = 1,
                BufferByte = new byte[] { 0X1D, (byte)'(', (byte)'k', (byte)(length % 256), (byte)(length / 256), (byte)'1', (byte)'P', (byte)'0' } // Store the data in the symbol storage area
            });

            // ASCII encoding turns any non-ASCII character into '?', which keeps the byte count
            // equal to the length sent above.
            _printingBuffer.Add(new PrinterBuffer
            {
                BufferType = 1,
                BufferByte = Encoding.ASCII.GetBytes(scriptValue) // Store the data in the symbol storage area
            });
            _printingBuffer.Add(new PrinterBuffer
            {
                BufferType = 1,
                BufferByte = new byte[] { 0X1D, 0X28, 0X6B, 0X03, 0X00, 0X31, 0X51, 0X30 }        // Print symbol data in symbol storage area
            });
        }
    }
}
