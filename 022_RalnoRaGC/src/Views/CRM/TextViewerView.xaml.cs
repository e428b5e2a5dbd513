/*
 * Shows plain text in a window as a Verdana 14 flow document, one paragraph per non-empty line,
 * and can print it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.IO;
using System.Windows.Markup;
using System.Windows.Documents;
using DevExpress.Xpf.Editors;
using System.Security;

namespace RalnoRa.GC.Views.CRM
{
    /// <summary>
    /// Interaction logic for TextViewerView.xaml
    /// </summary>
    public partial class TextViewerView : DevExpress.Xpf.Core.DXWindow
    {

        public TextViewerView(string text)
        {
            InitializeComponent();

            string flowDocumentXaml =
                    "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
                    "xmlns:local=\"clr-namespace:MARS\" FontFamily=\"Verdana\" FontSize=\"14\">";

            if (!string.IsNullOrEmpty(text))
            {
                // Splitting on "\r\n" and "\n" and dropping empty entries collapses blank lines.
                // For example, "a\r\n\r\nb" yields two paragraphs, "a" and "b".
                string[] paragraphs = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string paragraph in paragraphs)
                {
                    // Escaping turns characters such as <, > and & into XML entities, so user text
                    // cannot break the document markup before XamlReader parses it.
                    flowDocumentXaml += "<Paragraph>" + SecurityElement.Escape(paragraph) + "</Paragraph>"; ;
                }
            }

            flowDocumentXaml += "</FlowDocument>";

            XmlReader reader = XmlReader.Create(new StringReader(flowDocumentXaml));
            txText.Document = (FlowDocument)XamlReader.Load(reader);
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Prints the document currently shown in the editor.
            txText.Print();
        }
    }
}
