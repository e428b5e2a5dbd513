/*
 * Event data for an export: the export type text and optional consentment-question data.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ExportEventArgs : EventArgs
    {
        public string ExportType { get; set; }
        public ConsentmentQuestionsEventArgs ConsentmentQuestionsArgs { get; set; }
    }
}
