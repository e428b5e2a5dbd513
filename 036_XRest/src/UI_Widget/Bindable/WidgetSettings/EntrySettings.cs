/*
 * Holds the member bound to the entry text, the input format, which defaults to Text, and a
 * maximum length, which stays 0 unless set.
 */
namespace XRest.UI_Widget.Bindable.WidgetSettings
{
    public class EntrySettings : AlignableWidgetSettings
    {
        public string BindTextTo { get; set; }
        public EntryXD.FormatType Format { get; set; }
        public int MaxLength { get; set; }   

        public EntrySettings(string bindTextTo, EntryXD.FormatType format = EntryXD.FormatType.Text)
        {
            BindTextTo = bindTextTo;
            Format = format;
        }
    }
}
