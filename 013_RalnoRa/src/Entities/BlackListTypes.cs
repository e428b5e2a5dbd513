/*
 * Names black-list kinds; Unknown is zero, so it is the default.
 */
namespace RalnoRa.Entities
{
    public enum BlackListTypes
    {
        Unknown = 0,
        AirMenuOrDralano = 1
    }
}
