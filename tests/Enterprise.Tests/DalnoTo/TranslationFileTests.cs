using System.IO;
using DalnoTo;
using Xunit;

namespace Enterprise.Tests.DalnoTo
{
    public class TranslationFileTests
    {
        /// <summary>
        /// The editor's job without its window: load the file, edit one phrase of the target
        /// language through the grid's manager as the edited cell does, save, load again.
        /// </summary>
        [Fact]
        public void EditedTargetPhraseIsSavedInItsLanguageOnly()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<languages><phrase id=\"7\"><en>Print</en><pt>Imprimir</pt><br>Imprimir</br></phrase>"
                    + "<phrase id=\"9\"><en>Pay</en><pt>Pagar</pt></phrase></languages>");
                var controller = new PhraseController(path);
                controller.LoadPhrasesFromFile();
                foreach (PhraseModel phrase in controller.ListPhrases)
                    phrase.selectedLang = PhraseModel.LangType.pt;

                var manager = new TableComponentManager(controller.ListPhrases, "");
                int changedRow = -1;
                manager.ContentChanged += (sender, e) => changedRow = e.NewIndex;
                int phraseColumn = manager.Columns["SelectedPhrarse"].index;
                Assert.Equal("Pagar", manager.Rows[1][phraseColumn]);
                manager.Rows[1][phraseColumn] = "Pagamento";
                Assert.Equal(1, changedRow);
                controller.SavePhrasesToFile();

                var reloaded = new PhraseController(path);
                reloaded.LoadPhrasesFromFile();
                Assert.Equal(9, reloaded.ListPhrases[1].Id);
                Assert.Equal("Pagamento", reloaded.ListPhrases[1].Phrases["pt"]);
                Assert.Equal("Pay", reloaded.ListPhrases[1].Phrases["en"]);
                Assert.Equal("", reloaded.ListPhrases[1].Phrases["br"]);
                Assert.Equal("Imprimir", reloaded.ListPhrases[0].Phrases["br"]);
            }
            finally { File.Delete(path); }
        }
    }
}
