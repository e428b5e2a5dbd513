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

        public string Subject { get; set; }

        public string Content { get; set; }

        public bool HtmlContent { get; set; }
    }
}
