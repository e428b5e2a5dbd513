
/*
 * Extends INetworkMessage with a settable MobileServerIdentifier named Identifier.
 */
namespace RalnoRa.Entities
{
    public interface INetworkMessageMobile : INetworkMessage
    {
        MobileServerIdentifier Identifier { get; set; }
    }

}
