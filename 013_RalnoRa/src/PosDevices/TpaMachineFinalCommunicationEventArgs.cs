/*
 * Event data for the final outcome of a Tpa machine exchange: a success flag and message, an
 * optional static message with its own show flag, and flags for mandatory merchant receipt
 * printing and for asking to verify the operation.
 */
using System;
using RalnoRa.Entities;
 

namespace RalnoRa.PosDevices
{
#pragma warning disable CS3009 // Tipo base não está em conformidade com CLS
#pragma warning disable CA1052 // Os tipos Static Holder devem ser Sealed
    public class TpaMachineFinalCommunicationEventArgs : EventArgs
#pragma warning restore CA1052 // Os tipos Static Holder devem ser Sealed
#pragma warning restore CS3009 // Tipo base não está em conformidade com CLS
    {
        /// <summary>
        /// Defaults used by any constructor that doesn't set a field: not successful, static
        /// message hidden, no verification request.
        /// </summary>
        private bool _successfully = false;
        private bool _showStaticMessage = false;
        private string _message;
        private string _staticMessage;
        /// <summary>
        /// The only flag that defaults to true; no constructor changes it, so only the setter can
        /// make merchant receipt printing optional.
        /// </summary>
        private bool _mandatoryPrintMerchantReceipt = true;
        private bool _askVerifyOperation = false;
        public TpaMachineFinalCommunicationEventArgs()
        {

        }

        /// <summary>
        /// Leaves the static-message fields at their defaults: the show flag false and the text
        /// null.
        /// </summary>
        public TpaMachineFinalCommunicationEventArgs(bool successfully, string message)
        {
            _successfully = successfully;
            _message = message;
        }

        /// <summary>
        /// The static text and its show flag are set separately, so text can be supplied while
        /// still hidden.
        /// </summary>
        public TpaMachineFinalCommunicationEventArgs(bool successfully, string message, bool showStaticMessage, string staticMessage)
        {
            _successfully = successfully;
            _showStaticMessage = showStaticMessage;
            _message = message;
            _staticMessage = staticMessage;
        }

        public bool Successfully
        {
            get { return _successfully; }
            set { _successfully = value; }
        }

        public bool ShowStaticMessage
        {
            get { return _showStaticMessage; }
            set { _showStaticMessage = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public string StaticMessage
        {
            get { return _staticMessage; }
            set { _staticMessage = value; }
        }

        public bool MandatoryPrintMerchantReceipt
        {
            get { return _mandatoryPrintMerchantReceipt; }
            set { _mandatoryPrintMerchantReceipt = value; }
        }

        public bool AskVerifyOperation
        {
            get { return _askVerifyOperation; }
            set { _askVerifyOperation = value; }
        }
    }
}
