/*
 * BellaBot is the only member, valued 0, so it is also the default.
 */
namespace RalnoRa.Entities
{
    public enum EnumRobotType
    {
        BellaBot = 0
    }
}
