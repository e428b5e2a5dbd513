namespace RalnoRa.Utils
{
    /// <summary>
    /// A message produced from a layout: subject and body, the body HTML or plain text.
    /// </summary>
    public class EngineLayout
    {
        public EngineLayout()
        {
        }

        public EngineLayout(string subject, string content, bool htmlContent)
        {
            Subject = subject;
            Content = content;
            HtmlContent = htmlContent;
        }

        /// <summary>
        /// The subject and text of a text layout (its content read as a TextLayout); the text is
        /// HTML when the layout is an HTML one.
        /// </summary>
        public EngineLayout(RalnoRa.Utils.Printing.Layout layout)
        {
            var text = new TextLayout();
            text.FromStream(layout);
            Subject = text.Subject;
            Content = text.GetContentString();
            HtmlContent = layout.LayoutType == RalnoRa.Utils.Printing.LayoutTypes.Html;
        }

        public string Subject { get; set; }

        public string Content { get; set; }

        public bool HtmlContent { get; set; }

        /// <summary>A copy to fill in for one recipient, leaving the configured layout as it is.</summary>
        public EngineLayout Clone()
        {
            return (EngineLayout)MemberwiseClone();
        }
    }
}
