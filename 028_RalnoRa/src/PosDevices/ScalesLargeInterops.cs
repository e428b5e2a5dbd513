/*
 * P/Invoke declarations for xGatDll.DLL used by ScalesLarge.RubyDelta to open a port, read display
 * text and close the port.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace RalnoRa.PosDevices
{
    public class ScalesLargeInterops
    {
        public class RubyDelta
        {
            /// <summary>
            /// The StringBuilder is marshaled as a buffer that the native code writes into.
            /// </summary>
            [DllImport("xGatDll.DLL", EntryPoint = "Displayr")]
            public static extern int Displayr(int dest, int ndest, StringBuilder buf);

            [DllImport("xGatDll.DLL", EntryPoint = "openport")]
            public static extern int openport(int Port, int bauds, int parity, int wordlength, int stopbits, int flowcontrol, int device);

            [DllImport("xGatDll.DLL", EntryPoint = "closeport")]
            public static extern int closeport();
        }
    }
}
