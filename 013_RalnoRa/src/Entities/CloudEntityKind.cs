/*
 * Kinds of cloud-synced records numbered 1 to 7; None (0) is the default.
 */
namespace RalnoRa.Entities
{

    public enum CloudEntityKind
    {
        None = 0,
        Item = 1,
        ItemGroup = 2,
        Entity = 3,
        PriceTable = 4,
        Dashboard = 5,
        Widget = 6,
        User = 7
    }
}
