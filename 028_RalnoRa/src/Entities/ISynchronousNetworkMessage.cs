/*
 * Declares a network message that can wait for replies. Identifier and ServerIdentity tag it, and
 * RequiresResponse marks whether replies are expected. AddResponse collects
 * INetworkMessageResponse objects, RaiseResponse takes a bool status, and ResponseReceived carries
 * ResponseReceivedEventArgs.
 */
using System;

namespace RalnoRa.Entities
{
    public interface ISynchronousNetworkMessage
    {
        event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

        Guid Identifier
        {
            get;
            set;
        }

        ServerIdentifier ServerIdentity
        {
            get;
            set;
        }

        bool RequiresResponse
        {
            get;
            set;
        }

        void RaiseResponse(bool Status);

        void AddResponse(INetworkMessageResponse response);

        Boolean ContinueProcessing
        {
            get;
        }
    }
}
