/*
 * Event data whose Filename starts empty rather than null.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ShowScannerRequestEventArgs : EventArgs
    {
        public string Filename { get; set; } = string.Empty;
    }
}
