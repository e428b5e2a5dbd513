using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The consent questions dialog (ConsentmentQuestionsUC, asked before an export and when a consent file is
    /// attached): the questions of every batch offered, the picked ones answered per batch as the sum of their bits,
    /// which split back into the same questions when a stored answer is shown.
    /// </summary>
    public class ConsentQuestionsJobTests
    {
        [Fact]
        public void ThePickedQuestionsAreEachBatchsAnswer()
        {
            var request = new ConsentmentQuestionsEventArgs
            {
                AllConsentmentBatch = new List<GDPREntityConsentmentBatch>
                {
                    new GDPREntityConsentmentBatch { BatchId = "2026-12", Questions = { { 1, "E-mail" }, { 2, "SMS" }, { 4, "Telefone" } } },
                    new GDPREntityConsentmentBatch { BatchId = "2026-11", Questions = { { 1, "E-mail" } } }
                }
            };
            var dialog = new ConsentmentQuestionsViewModel(request);
            Assert.Equal(4, dialog.Questions.Count);

            dialog.SelectedQuestions = dialog.Questions.Where(x => x.Item1 == "2026-12" && x.Item2 != 2).Cast<object>().ToList();
            Dictionary<string, int> answers = dialog.GetQuestionsValue();

            Assert.Equal(5, Assert.Single(answers, x => x.Key == "2026-12").Value);
            Assert.DoesNotContain("2026-11", answers.Keys);
            Assert.Equal(new[] { 1, 4 }, Bitwise.GetValues(answers["2026-12"]).OrderBy(x => x));
        }
    }
}
