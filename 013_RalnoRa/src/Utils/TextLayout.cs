using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The content of a text layout (e-mail, SMS, text print): a subject and a text. Stored as
    /// &lt;TextLayout&gt;&lt;Subject/&gt;&lt;Content/&gt;&lt;/TextLayout&gt; in UTF-8; a stream
    /// holding anything else is read as the text alone, without subject.
    /// </summary>
    public class TextLayout
    {
        public string Subject { get; set; } = string.Empty;

        /// <summary>
        /// The text, UTF-8 encoded.
        /// </summary>
        public Stream Content { get; set; } = new MemoryStream();

        public void FromStream(Layout layout)
        {
            FromStream(layout.Content);
        }

        public void FromStream(Stream stream)
        {
            string text = string.Empty;
            if (stream != null)
            {
                if (stream.CanSeek)
                    stream.Position = 0;
                text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                if (stream.CanSeek)
                    stream.Position = 0;
            }

            Subject = string.Empty;
            try
            {
                XElement root = XElement.Parse(text);
                if (root.Name.LocalName == "TextLayout")
                {
                    Subject = (string)root.Element("Subject") ?? string.Empty;
                    SetContentString((string)root.Element("Content") ?? string.Empty);
                    return;
                }
            }
            catch (XmlException)
            {
            }
            SetContentString(text);
        }

        public Stream ToStream()
        {
            XElement root = new XElement("TextLayout", new XElement("Subject", Subject ?? string.Empty), new XElement("Content", GetContentString()));
            return new MemoryStream(new UTF8Encoding(false).GetBytes(root.ToString(SaveOptions.DisableFormatting)));
        }

        public string GetContentString()
        {
            if (Content == null)
                return string.Empty;
            if (Content.CanSeek)
                Content.Position = 0;
            string text = new StreamReader(Content, Encoding.UTF8).ReadToEnd();
            if (Content.CanSeek)
                Content.Position = 0;
            return text;
        }

        public void SetContentString(string content)
        {
            Content = new MemoryStream(new UTF8Encoding(false).GetBytes(content ?? string.Empty));
        }
    }
}
