/*
 * Shows the consent questions of a GDPR batch. One constructor binds to a supplied view model. The
 * other binds to the control itself, makes the list read-only, builds Questions from the batch,
 * and then marks as selected the questions whose keys are among the values Bitwise.GetValues
 * returns for answers. FillQuestions must run first, because selection searches the questions it
 * built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.UserControls
{
    /// <summary>
    /// Interaction logic for ConsentmentQuestionsUC.xaml
    /// </summary>
    public partial class ConsentmentQuestionsUC : UserControl
    {
        private ConsentmentQuestionsViewModel _viewModel;
        /// <summary>
        /// Each tuple holds the batch id, the question key and the question text, in that order.
        /// </summary>
        private List<Tuple<string, int, string>> _questions = new List<Tuple<string, int, string>>();
        /// <summary>
        /// Holds the same tuple instances as the question list, so a list control can match
        /// selected items to question items by reference.
        /// </summary>
        private List<object> _selectedQuestions = new List<object>();
        public ConsentmentQuestionsUC(ConsentmentQuestionsViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
        }
        public ConsentmentQuestionsUC(GDPREntityConsentmentBatch batch, int answers)
        {
            InitializeComponent();
            DataContext = this;
            // The list only displays the stored answers; hit testing is off, so clicks cannot
            // change the selection.
            uiQuestionList.IsHitTestVisible = false;
            tbDescription.Text = RalnoRa.Utils.Localization.Language.Translate(43611);

            FillQuestions(batch);
            FillSelectedQuestions(batch, answers);
    }
        public List<Tuple<string, int, string>> Questions
        {
            get { return _questions; }
        }
        public List<object> SelectedQuestions
        {
            get { return _selectedQuestions; }
            set { _selectedQuestions = value; }
        }
        private void FillQuestions(GDPREntityConsentmentBatch batch)
        {
            foreach(KeyValuePair<int, string> value in batch.Questions)
            {
                _questions.Add(new Tuple<string, int, string>(batch.BatchId, value.Key, value.Value));
            }
        }
        private void FillSelectedQuestions(GDPREntityConsentmentBatch batch, int answers)
        {
            // A null or empty value set leaves nothing selected. Each returned value is compared
            // with the question key, and every question with that key is added.
            HashSet<int> values = Bitwise.GetValues(answers);
            if(values != null && values.Count > 0)
            {
                foreach(int value in values)
                {
                    // find in questions
                    foreach(Tuple<string, int, string> question in _questions)
                    {
                        if(question.Item2 == value)
                        {
                            _selectedQuestions.Add(question);
                        }
                    }
                }
            }
        }
    }
}
