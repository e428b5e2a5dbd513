/*
 * Converts between twips and screen pixels by scaling with the screen's per-inch density, which
 * GetPPI queries fresh on every call.
 */
using System;
using System.Runtime.InteropServices;

namespace RalnoRa.Utils
{
    public static class TwipsUtil
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern bool ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int devCap);

        public static int ConvertTwipsToPixels(int twips, MeasureDirection direction)
        {
            // An inch is 1440 twips, so at 96 PPI, 720 twips give 48 pixels; the cast truncates
            // toward zero.
            return (int)((double)twips * GetPPI(direction) / 1440d);
        }

        public static int ConvertPixelsToTwips(int pixels, MeasureDirection direction)
        {
            return (int)(pixels * 1440d / GetPPI(direction));
        }

        public static int GetPPI(MeasureDirection direction)
        {
            int PPI;
            // A null window handle gets the whole screen's device context, which must be released
            // after reading.
            IntPtr dc = GetDC(IntPtr.Zero);
            if (direction == MeasureDirection.Horizontal)
            {
                PPI = GetDeviceCaps(dc, 88);
            }
            else
            {
                PPI = GetDeviceCaps(dc, 90);
            }
            ReleaseDC(IntPtr.Zero, dc);
            return PPI;
        }
    }
}
