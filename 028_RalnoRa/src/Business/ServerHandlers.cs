/*
 * Defines event data that carries a shutdown reason, plus delegate signatures for message
 * callbacks. The mobile variants also receive the originating NetworkStream along with the message
 * text.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Net.Sockets;

    public class ShutdownRequestEventArgs : EventArgs
    {
        private string _reason;

        public ShutdownRequestEventArgs(string reason)
        {
            this._reason = reason;
        }

        public string Reason
        {
            get
            {
                return this._reason;
            }
        }
    }

    public class ServerHandlers
    {
        // Delegate definitions
        public delegate void MessageReceivedHandler(Type type, string msg);

        /// <summary>
        /// Unlike the other two signatures, this one returns a bool to whoever invokes it.
        /// </summary>
        public delegate bool MobileMessageReceivedExternalHandler(string msg, NetworkStream stream);

        public delegate void MobileMessageReceivedHandler(Type type, string msg, NetworkStream stream);

        public ServerHandlers()
        {
        }

    }
}
