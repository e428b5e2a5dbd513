/*
 * Carries the consentment batches, the selected questions keyed by string, and a Handled flag for
 * a consentment-questions event.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.ViewModel
{
    public class ConsentmentQuestionsEventArgs : EventArgs
    {
        public List<GDPREntityConsentmentBatch> AllConsentmentBatch { get; set; }
        public Dictionary<string, int> SelectedQuestions { get; set; }
        public bool Handled { get; set; }


    }


}
