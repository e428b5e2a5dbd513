/*
 * EventArgs with one read-only flag that tells handlers whether to show the order view.
 */
using RalnoRa.Entities;
using System;

namespace RalnoRa.Business
{
    public class ShowOrderRequestEventArgs : EventArgs
    {
        public ShowOrderRequestEventArgs(bool showView)
        {
            ShowView = showView;
        }

        public bool ShowView { get; }
    }
}
