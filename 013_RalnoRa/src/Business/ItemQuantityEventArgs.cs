/*
 * Event data that pairs a decimal quantity with an item's key and description; handlers can veto
 * by setting the inherited Cancel.
 */
using System.ComponentModel;

namespace RalnoRa.Business
{
    public class ItemQuantityEventArgs : CancelEventArgs
    {
        public decimal Value
        {
            get;
            set;
        }

        public string ItemKeyId
        {
            get;
            set;
        }

        public string ItemDescription
        {
            get;
            set;
        }
    }
}
