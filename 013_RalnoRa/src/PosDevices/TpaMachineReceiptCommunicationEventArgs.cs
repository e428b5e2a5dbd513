/*
 * Read-only event data that pairs a TPAReceiptType with receipt text, which is cleaned by
 * TpaMachinePrinter.ReplaceTPASpecialChars once, at construction.
 */
using System;

 

namespace RalnoRa.PosDevices
{
#pragma warning disable CS3009 // Tipo base não está em conformidade com CLS
#pragma warning disable CA1052 // Os tipos Static Holder devem ser Sealed
    public class TpaMachineReceiptCommunicationEventArgs : EventArgs
#pragma warning restore CA1052 // Os tipos Static Holder devem ser Sealed
#pragma warning restore CS3009 // Tipo base não está em conformidade com CLS
    {
        private TPAReceiptType _type;
        private string _receipt;

        public TpaMachineReceiptCommunicationEventArgs(TPAReceiptType type, string receipt)
        {
            _type = type;
            // Converting here rather than in the getter means Receipt returns the same converted
            // string on every read, and subscribers never see the raw text.
            _receipt = Utils.TpaMachinePrinter.ReplaceTPASpecialChars(receipt);
        }

        public string Receipt
        {
            get
            {
                return _receipt;
            }
        }

        public TPAReceiptType Type
        {
            get
            {
                return _type;
            }
        }
    }
}
