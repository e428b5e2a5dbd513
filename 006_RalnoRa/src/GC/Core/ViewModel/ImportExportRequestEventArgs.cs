/*
 * Event data for an import or export request, including file details.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
	public class ImportExportRequestEventArgs : EventArgs
	{
        /// <summary>
        /// Only code in this assembly can set it; outside handlers can only read it.
        /// </summary>
        public ImportExportOperation Operation { get; internal set; }
        public bool Handled { get; set; }
        public string Filename { get; set; }
        public string FileExtension { get; set; }
    }
}
