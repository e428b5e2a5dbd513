/*
 * A network message that also carries a Guid MessageIdentifier and a ServerIdentity.
 */
using System;

namespace RalnoRa.Entities
{
    public interface INetworkMessageResponse : INetworkMessage
    {
        Guid MessageIdentifier { get; set; }
        ServerIdentifier ServerIdentity { get; set; }
    }
}
