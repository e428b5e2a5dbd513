namespace RalnoRa.Utils.Printing
{
    /// <summary>
    /// A value handed to a layout besides its data, read in it as &lt;&lt;Parameter.Caption&gt;&gt;.
    /// </summary>
    public class ReportPrintParameter
    {
        public ReportPrintParameter()
        {
        }

        public ReportPrintParameter(string caption, object value)
        {
            Caption = caption;
            Value = value;
        }

        public string Caption { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// The value is an object whose fields the layout reads (Parameters.Caption.Field).
        /// </summary>
        public bool IsObject { get; set; }
    }
}
