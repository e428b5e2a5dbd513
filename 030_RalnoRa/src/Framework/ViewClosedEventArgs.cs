/*
 * Event data for a closed view, carrying the view's id, which is fixed when the event data is
 * created.
 */
using System;
using RalnoRa.Utils;


namespace RalnoRa.Framework
{

    public class ViewClosedEventArgs : EventArgs
    {
        string _viewId;
        public ViewClosedEventArgs(String ViewId)
        {
            this._viewId = ViewId;
        }
        public String ViewId { get { return _viewId; } }
    }
}
