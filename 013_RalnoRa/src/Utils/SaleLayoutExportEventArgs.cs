/*
 * Event data describing the export of a sales document's layout to a file path, with a writable
 * Cancel flag.
 */
using RalnoRa.Entities;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Utils
{
    using System;
    using Printing;
    public class SaleLayoutExportEventArgs : EventArgs
    {
        public Layout Layout { get; private set; }
        public SalesDocument Document { get; private set; }
        public string FilePath { get; private set; }
        /// <summary>
        /// The constructor does not set this, so it starts false.
        /// </summary>
        public bool Cancel { get; set; }
        public SaleLayoutExportEventArgs(Layout layout, SalesDocument document, string filePath)
        {
            Document = document;
            Layout = layout;
            FilePath = filePath;
        }
    }
}
