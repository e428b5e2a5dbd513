using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Raw writes to printers on Windows (the drawer's codes): through the print spooler
    /// (winspool), or straight to a parallel or USB port.
    /// </summary>
    public static class RawPrinterHelper
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DocInfo
        {
            public string DocName;
            public string OutputFile;
            public string DataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr printer);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StartDocPrinter(IntPtr printer, int level, [In] DocInfo docInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr printer, byte[] bytes, int count, out int written);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        private const uint GenericWrite = 0x40000000;
        private const uint OpenExisting = 3;

        /// <summary>
        /// Sends the text as raw bytes (one byte per character) to the spooler queue of the printer.
        /// False when the printer cannot be opened or not all bytes were written.
        /// </summary>
        public static bool SendStringToPrinter(string printerName, string text)
        {
            byte[] bytes = ToBytes(text);
            if (!OpenPrinter(printerName.Normalize(), out IntPtr printer, IntPtr.Zero))
                return false;
            try
            {
                var docInfo = new DocInfo { DocName = "RAW", DataType = "RAW" };
                if (!StartDocPrinter(printer, 1, docInfo))
                    return false;
                try
                {
                    if (!StartPagePrinter(printer))
                        return false;
                    bool success = WritePrinter(printer, bytes, bytes.Length, out int written) && written == bytes.Length;
                    EndPagePrinter(printer);
                    return success;
                }
                finally
                {
                    EndDocPrinter(printer);
                }
            }
            finally
            {
                ClosePrinter(printer);
            }
        }

        /// <summary>
        /// Writes the code straight to the port (LPT1, USB001...); throws when the port cannot be
        /// opened.
        /// </summary>
        public static void OpenDrawerInLPT(string port, string code)
        {
            using (SafeFileHandle handle = CreateFile(@"\\.\" + port.Trim(), GenericWrite, 0, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    throw new IOException(port, Marshal.GetHRForLastWin32Error());
                using (var stream = new FileStream(handle, FileAccess.Write))
                {
                    byte[] bytes = ToBytes(code);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        private static byte[] ToBytes(string text)
        {
            return Encoding.GetEncoding(28591).GetBytes(text ?? string.Empty);
        }
    }
}
