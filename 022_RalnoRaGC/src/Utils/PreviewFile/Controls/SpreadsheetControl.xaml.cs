/*
 * Code-behind for the control whose spreadsheet element the spreadsheet previewer loads documents
 * into.
 */
using System;
using System.Windows;
using DevExpress.Spreadsheet;

namespace RalnoRa.GC.Utils.PreviewFile.Controls
{
    public partial class SpreadsheetControl
    {
        public SpreadsheetControl()
        {
            InitializeComponent();
        }
    }
}
