/*
 * Layout path kinds with explicit numeric values; no member uses 2.
 */
namespace RalnoRa.Utils.Printing
{
    public enum LayoutPathType
    {
        DocumentBase = 0,
        Report = 1,
        Listing = 3,
        Other = 4
    }
}
