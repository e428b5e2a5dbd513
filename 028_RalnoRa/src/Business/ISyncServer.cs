/*
 * Declares a sync server with events for received messages and received mobile messages;
 * StartListening and StopListening bracket its work, and IsShuttingDown reports whether it is
 * stopping.
 */
using System.Net.Sockets;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public interface ISyncServer
    {
        event ServerHandlers.MessageReceivedHandler MessageReceived;
        event ServerHandlers.MobileMessageReceivedHandler MobileMessageReceived;
        void StartListening();
        void StopListening();
        bool IsShuttingDown();
    }
}
