/*
 * Event data handing an IGeoLocalize presenter to handlers; it is set once in the constructor.
 */
using System;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    public class GeoLocalizeEventArgs : EventArgs
    {
        public GeoLocalizeEventArgs(IGeoLocalize presenter)
        {
            Presenter = presenter;
        }

        public IGeoLocalize Presenter {get;private set; }
    }
}
