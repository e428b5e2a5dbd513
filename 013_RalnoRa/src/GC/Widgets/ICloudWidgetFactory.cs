namespace RalnoRa.GC.Widgets
{
    /// <summary>
    /// A kind of cloud dashboard widget (Services.CloudWidgetService, keyed by the type it shows; the dashboard's screen
    /// lists the kinds by that type's name): it makes the data a widget record of its kind draws (its report).
    /// </summary>
    public interface ICloudWidgetFactory
    {
        /// <summary>The widget's data for this record (for a report widget: a CloudWidgetBase with its report).</summary>
        object CreateWidgetData(ICloudWidget record);
    }
}
