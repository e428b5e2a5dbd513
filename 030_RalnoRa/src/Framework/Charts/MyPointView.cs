/*
 * What a chart point can display: argument, values, both, series name, or undefined.
 */
namespace RalnoRa.Framework.Charts
{
    public enum MyPointView
    { Argument, Values, ArgumentAndValues, SeriesName, Undefined }
}
