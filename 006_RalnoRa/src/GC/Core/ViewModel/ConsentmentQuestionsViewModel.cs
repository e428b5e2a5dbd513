using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The consent questions dialog: every question of the batches in the request (batch id, question bit, text),
    /// of which the user picks those the entity agreed to. The answers of a batch are the sum of its picked bits.
    /// </summary>
    public class ConsentmentQuestionsViewModel : BindableBase
    {
        private readonly List<Tuple<string, int, string>> _questions = new List<Tuple<string, int, string>>();
        private List<object> _selectedQuestions = new List<object>();

        public ConsentmentQuestionsViewModel(ConsentmentQuestionsEventArgs args)
        {
            if (args?.AllConsentmentBatch == null)
                return;
            foreach (GDPREntityConsentmentBatch batch in args.AllConsentmentBatch)
                foreach (KeyValuePair<int, string> question in batch.Questions)
                    _questions.Add(new Tuple<string, int, string>(batch.BatchId, question.Key, question.Value));
        }

        public List<Tuple<string, int, string>> Questions
        {
            get { return _questions; }
        }

        public List<object> SelectedQuestions
        {
            get { return _selectedQuestions; }
            set { _selectedQuestions = value ?? new List<object>(); RaisePropertyChanged("SelectedQuestions"); }
        }

        /// <summary>Batch id to the sum of the bits of its picked questions.</summary>
        public Dictionary<string, int> GetQuestionsValue()
        {
            return _selectedQuestions.OfType<Tuple<string, int, string>>()
                .GroupBy(x => x.Item1)
                .ToDictionary(x => x.Key, x => x.Sum(q => q.Item2));
        }
    }
}
