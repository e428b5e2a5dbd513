/*
 * Carries a key identifier and a handled flag for customer-related events.
 */
using System;

namespace RalnoRa.UI.Views
{
    public class CustomerEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public string KeyId { get; set; }
    }
}
