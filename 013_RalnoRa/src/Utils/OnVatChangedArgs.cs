/*
 * Event data with a settable VAT string and a closed-screen flag.
 */
using System;

namespace RalnoRa.Utils
{
    public class OnVatChangedArgs : EventArgs
    {
        public string Vat { get; set; }
        public bool IsClosedVatScreen { get; set; }
        public OnVatChangedArgs()
        {
        }
    }
}
