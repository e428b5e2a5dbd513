/*
 * Event data holding a grid row index and a Handled flag.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public class RequestGridSelectedItemEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public int SelectedRowIndex { get; set; }
    }
}
