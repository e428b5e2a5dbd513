namespace RalnoRa.GC.Widgets
{
    /// <summary>
    /// The value saved for a parameter of a widget's report: a fixed value, or (IsFunction) the
    /// name of a date function (DateTimeFunctions) worked out when the widget is drawn.
    /// </summary>
    public class WidgetReportParameter
    {
        public bool IsFunction { get; set; }

        public string Value { get; set; }
    }
}
