/*
 * Code-behind for an HTML viewer control, plus a previewer that shows HTML, HTM and XML files by
 * setting the control's wb.Source to a file path. Bytes passed to SetPreview are first written to
 * a temporary file through SaveTempFile, while a path given through FileName is used directly. The
 * control is created on the first read of Panel and is then cached.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;

namespace RalnoRa.GC.Utils.PreviewFile.Controls
{
    public partial class HtmlViewer
    {
        public HtmlViewer()
        {
            InitializeComponent();
        }
    }



    public class HtmlFileViewer : IFilePreviewer
    {
        private readonly List<string> _extensions = new List<string>{".HTML",".HTM",".XML"};
        private HtmlViewer _viewer;
        private string _filename;

        /// <summary>
        /// forcedNewPanel drops the cached control so that Panel builds a new one; callers must
        /// read Panel again to display it.
        /// </summary>
        public void SetPreview(string fileName, byte[] content, bool forcedNewPanel = false)
        {
            if (forcedNewPanel)
                _viewer = null;

            var viewer = Panel as HtmlViewer;
            if (viewer != null)
            {
                var tempfile = Core.Utils.Utils.SaveTempFile(fileName, content);
                viewer.wb.Source = new Uri(tempfile);
            }
        }

        public string FileName
        {
            get { return _filename; }
            set { _filename = value;
                var viewer = Panel as HtmlViewer;
                if(viewer != null)
                {
                    // new Uri throws on a relative path, so FileName must be an absolute path or
                    // URI.
                    viewer.wb.Source = new Uri(_filename);
                }
            }
        }

        public List<string> Extensions => _extensions;

        public System.Windows.UIElement Panel
        {
            get
            {
                if (_viewer == null)
                {
                    _viewer = new HtmlViewer();
                }

                return _viewer;
            }
        }
    }
}
