/*
 * PDF preview built on the DevExpress PDF viewer. The control sets a 0.4 zoom each time it loads.
 * The previewer loads it from bytes or from a file path, and it can search for a whole word and
 * select the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Pdf;
using DevExpress.Xpf.PdfViewer;

namespace RalnoRa.GC.Utils.PreviewFile.Controls
{
    public partial class PdfViewer
    {
        public PdfViewer()
        {
            InitializeComponent();
            this.Loaded += pdfViewer_Loaded;
        }

        /// <summary>
        /// Loaded is raised on every entry into the visual tree, so the zoom goes back to 0.4 each
        /// time the control is shown again.
        /// </summary>
        private void pdfViewer_Loaded(object sender, RoutedEventArgs e)
        {
            pdf.ZoomFactor = 0.4f;
        }
    }

    public class PDFFileViewer : IFilePreviewer, IFilePreviewerSearch
    {
        private readonly List<string> _extensions = new List<string>{".PDF"};
        private UIElement _pdfViewerControl;
        private string _filename;

        /// <summary>
        /// With null content nothing is loaded and any earlier document stays on screen. The
        /// MemoryStream is handed to the viewer as its source and is not closed here.
        /// </summary>
        public void SetPreview(string fileName, byte[] content, bool forcedNewPanel = false)
        {
            if (forcedNewPanel)
                _pdfViewerControl = null;

            var pdfView = Panel as PdfViewer;
            if (pdfView != null && content != null)
            {
                var ms = new System.IO.MemoryStream(content);
                pdfView.pdf.DocumentSource = ms;
            }
        }

        public string FileName
        {
            get { return _filename; }
            set { _filename = value;
                var pdfView = Panel as PdfViewer;
                if(pdfView != null)
                {
                    pdfView.pdf.DocumentSource = _filename;
                }
            }
        }

        public List<string> Extensions => _extensions;

        public UIElement Panel
        {
            get
            {
                if (_pdfViewerControl == null)
                {
                    _pdfViewerControl = new PdfViewer();
                }
                return _pdfViewerControl;
            }
        }

        /// <summary>
        /// Blank text does nothing. Only whole words are matched, and only the first rectangle of
        /// the match is selected, on the page the result reports. Any exception is swallowed, so a
        /// failed search leaves the view as it was.
        /// </summary>
        public void FindText(string value)
        {
            try
            {
                var pdfView = Panel as PdfViewer;
                if(pdfView != null && !string.IsNullOrWhiteSpace(value))
                {
                    var searchResults = pdfView.pdf.FindText(new TextSearchParameter() { Text = value, WholeWord = true});
                    var oRectangle = searchResults.Rectangles?.FirstOrDefault();
                    if(oRectangle != null)
                    {
                        // The selection rectangle is rebuilt from the match's bounding box in
                        // left, bottom, right, top order.
                        pdfView.pdf.Select(new PdfDocumentArea(searchResults.PageNumber, 
                            new PdfRectangle(oRectangle.BoundingRectangle.Left, oRectangle.BoundingRectangle.Bottom,
                                oRectangle.BoundingRectangle.Right, oRectangle.BoundingRectangle.Top)));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
