/*
 * Event data holding one settable message for intermediate Tpa machine communication; the
 * parameterless constructor leaves the message null.
 */
using System;

namespace RalnoRa.PosDevices
{
#pragma warning disable CS3009 // Tipo base não está em conformidade com CLS
#pragma warning disable CA1052 // Os tipos Static Holder devem ser Sealed
    public class TpaMachineIntermediateCommunicationEventArgs : EventArgs
#pragma warning restore CA1052 // Os tipos Static Holder devem ser Sealed
#pragma warning restore CS3009 // Tipo base não está em conformidade com CLS
    {
        private string _message;
        public TpaMachineIntermediateCommunicationEventArgs()
        {

        }

        /// <summary>
        /// Stores the text as given, without the special-character replacement that the receipt
        /// event args apply.
        /// </summary>
        public TpaMachineIntermediateCommunicationEventArgs(string message)
        {
            _message = message;
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
