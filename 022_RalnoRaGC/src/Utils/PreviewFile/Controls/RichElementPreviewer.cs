/*
 * Previewer for DOC, DOCX and TXT files on a cached RichControl. Bytes are loaded through a memory
 * stream, using a format chosen from the file extension. A path set through FileName is loaded
 * directly, and the control picks the format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using DevExpress.XtraRichEdit;

namespace RalnoRa.GC.Utils.PreviewFile.Controls
{
    public class RichElementPreviewer : IFilePreviewer
    {
        private UIElement _richControl;
        private string _filename;

        /// <summary>
        /// The capacity of 3 matches the three entries. Extensions returns this same list and not a
        /// copy.
        /// </summary>
        private readonly List<string> _listRichExtensions = new List<string>(3)
        {
            ".DOC",
            ".DOCX",
            ".TXT"
        };

        public RichElementPreviewer(){}

        /// <summary>
        /// forcedNewPanel makes Panel build a new control. With null content the current document
        /// stays, and fileName must not be null, since its extension is upper-cased.
        /// </summary>
        public void SetPreview(string fileName, byte[] content, bool forcedNewPanel = false)
        {
            if (forcedNewPanel)
                _richControl = null;

            var richControl = Panel as RichControl;
            if (richControl != null && content != null)
            {
                // Example: "Report.docx" gives ".DOCX" and loads as OpenXml. Any extension other
                // than these three loads nothing and leaves the earlier document in place.
                string extension = Path.GetExtension(fileName).ToUpper();
                // The stream is disposed once the matching LoadDocument call returns.
                using (var ms = new MemoryStream(content))
                {
                    if (extension == ".DOC")
                    {
                        richControl.LoadDocument(ms, DevExpress.XtraRichEdit.DocumentFormat.Doc);
                    }
                    else if (extension == ".DOCX")
                    {
                        richControl.LoadDocument(ms, DevExpress.XtraRichEdit.DocumentFormat.OpenXml);
                    }
                    else if (extension == ".TXT")
                    {
                        richControl.LoadDocument(ms, DevExpress.XtraRichEdit.DocumentFormat.PlainText);
                    }
                }
            }
        }

        public string FileName
        {
            get { return _filename; }
            set { _filename = value;
                var richControl = Panel as RichControl;
                if(richControl != null)
                {
                    richControl.LoadDocument(_filename);
                }
            }
        }

        public List<string> Extensions => _listRichExtensions;

        public UIElement Panel
        {
            get
            {
                if (_richControl == null)
                {
                    _richControl = new RichControl();
                }

                return _richControl;
            }
        }
    }
}
