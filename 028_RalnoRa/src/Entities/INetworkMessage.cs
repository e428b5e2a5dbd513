/*
 * A network message turns itself into a string or a DeliverableMessage, and parses a string back
 * into a message.
 */
using System;

namespace RalnoRa.Entities
{
    public interface INetworkMessage
    {
        String ToMessageString();
        DeliverableMessage MakeDeliverable();
        INetworkMessage ParseMessage(String messageToParse);
    }
}
