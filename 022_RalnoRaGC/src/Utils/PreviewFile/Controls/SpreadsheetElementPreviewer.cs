/*
 * Previewer for XLS and XLSX files on a cached SpreadsheetControl. Bytes are passed straight to
 * the inner spreadsheet's LoadDocument, with a format chosen from the extension; a path set
 * through FileName is loaded directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using DevExpress.Spreadsheet;

namespace RalnoRa.GC.Utils.PreviewFile.Controls
{
    public class SpreadsheetElementPreviewer : IFilePreviewer
    {
        private UIElement _spreadsheetControl;
        private string _filename;

        /// <summary>
        /// Extensions returns this list itself, so any change a caller makes to it shows up here.
        /// </summary>
        private List<string> _listSpreadsheetExtensions = new List<string>()
        {
            ".XLS", ".XLSX"
        };

        public SpreadsheetElementPreviewer(){}

        /// <summary>
        /// forcedNewPanel drops the cached control so that Panel builds a new one. fileName must
        /// not be null, since its extension is upper-cased.
        /// </summary>
        public void SetPreview(string fileName, byte[] content, bool forcedNewPanel = false)
        {
            if (forcedNewPanel)
                _spreadsheetControl = null;

            var spreadsheet = Panel as SpreadsheetControl;
            if (spreadsheet != null)
            {
                var extension = Path.GetExtension(fileName).ToUpper();
                // Example: "data.xls" gives ".XLS" and loads as Xls. Any other extension loads
                // nothing, and the earlier sheet stays.
                if (extension == ".XLS")
                {
                    spreadsheet.spreadsheet.LoadDocument(content, DevExpress.Spreadsheet.DocumentFormat.Xls);
                }
                else if (extension == ".XLSX")
                {
                    spreadsheet.spreadsheet.LoadDocument(content, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
                }
            }
        }

        public string FileName
        {
            get { return _filename; }
            set { _filename = value;
                var spreadsheet = Panel as SpreadsheetControl;
                if(spreadsheet != null)
                {
                    spreadsheet.spreadsheet.LoadDocument(_filename);
                }
            }
        }

        public List<string> Extensions => _listSpreadsheetExtensions;

        public UIElement Panel
        {
            get
            {
                if (_spreadsheetControl == null)
                {
                    _spreadsheetControl = new SpreadsheetControl();
                }

                return _spreadsheetControl;
            }
        }
    }
}
