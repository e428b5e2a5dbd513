/*
 * Declares a sync client that sends a DeliverableMessage, generally or to one ServerIdentifier,
 * and broadcasts.
 */
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public interface ISyncClient
    {
        void SendMessage(DeliverableMessage delivMessage);
        void SendIndividualMessage(ServerIdentifier si, DeliverableMessage delivMessage);
        void Broadcast();
    }
}
