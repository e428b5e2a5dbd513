/*
 * Event data that carries one integer, exposed as Description and read-only after construction.
 */
using System;

namespace RalnoRa.UI.Views
{
    public class UpdateLoadingProgressBarEventArgs : EventArgs
    {
        private int _description;

        public UpdateLoadingProgressBarEventArgs(int description)
        {
            _description = description;
        }

        public int Description
        {
            get { return _description; }
        }
    }
}
