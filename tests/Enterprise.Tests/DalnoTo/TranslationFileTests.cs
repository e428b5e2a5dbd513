using System.Collections.Generic;
using System.IO;
using System.Reflection;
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

        public class Note
        {
            public string Title { get; set; }
            public string Remark { get; set; }
        }

        /// <summary>
        /// A grid that shows one property of its rows' objects; the other one is empty (null). A
        /// value written through the grid's manager, as the edited cell writes it, is redrawn.
        /// </summary>
        [Fact]
        public void EditedRowWithAnEmptyHiddenValueIsRedrawn()
        {
            Gtk.Application.Init();
            var grid = new DataGridList<Note>(new List<Note> { new Note { Title = "Pay" } }, "Title,Title");
            var manager = (TableComponentManager)typeof(TableComponent).GetField("bManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
            manager.Rows[0][manager.Columns["Title"].index] = "Payment";
            Assert.Equal("Payment", grid.ConvertToDataTable().Rows[0][0]);
        }
    }
}
