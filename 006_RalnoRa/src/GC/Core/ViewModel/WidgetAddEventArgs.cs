/*
 * Event data carrying one SortedAdd flag, which is false until a sender sets it.
 */
using System;


namespace RalnoRa.GC.Core.ViewModel
{
    public class WidgetAddEventArgs : EventArgs {
        private bool _sortedAdd;

        public bool SortedAdd {
            get { return _sortedAdd; }
            set { _sortedAdd = value; }
        }


    }
}
