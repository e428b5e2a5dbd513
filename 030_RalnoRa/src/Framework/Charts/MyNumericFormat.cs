/*
 * Six numeric format kinds offered by the chart framework.
 */
namespace RalnoRa.Framework.Charts
{
    public enum MyNumericFormat
    {
        General,
        Scientific,
        FixedPoint,
        Currency,
        Percent,
        Number
    }
}
