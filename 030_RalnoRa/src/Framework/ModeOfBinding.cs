/*
 * Binding direction modes, with TwoWay as zero and Default last at four.
 */
namespace RalnoRa.Framework
{
    public enum ModeOfBinding
    {
        TwoWay = 0,
        OneWay = 1,
        OneTime = 2,
        OneWayToSource = 3,
        Default = 4
    }
}
