using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Enterprise.Tests.Core;
using evrilix.ListLabel25;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// Bulk printing of sales (BulkPrintViewModel, as the ribbon's BulkPrintSales button opens it):
    /// two sales saved through the sales screen are printed, from a number range wider than the
    /// series holds, with the default document layout to the List &amp; Label stand-in's printer,
    /// one print job per sale, progress counted per document.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BulkPrintJobTests
    {
        [Fact]
        public void TheSalesOfANumberRangeArePrintedOneByOne()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            string printers = ListLabel.PrinterFolder;
            ListLabel.PrinterFolder = Path.Combine(Path.GetTempPath(), "ralnora-printers-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { AskUpdateConfirmation = true } };
                    IniFile.TerminalConfiguration.DefaultWarehouseId = 1;
                    var sales = new List<ItemTransactionDocument>();
                    for (int i = 0; i < 2; i++)
                    {
                        var screen = new SalesDocumentViewModel(EDocumentType.Sales);
                        screen.AccountId = "C1";
                        SalesDocumentDetailManager lines = screen.PresenterRetail.SalesManager.DetailManager;
                        screen.SelectNewDetail();
                        Assert.True(lines.SetItemID("A"), string.Join("\n", dispatcher.Messages));
                        Assert.True(lines.ValidateDetail(true), string.Join("\n", dispatcher.Messages));
                        lines.Commit(true, false, true);
                        ItemTransactionDocument saved = null;
                        screen.DocumentFinished += (s, e) => saved = screen.PresenterRetail.CurrentDocument;
                        screen.SaveDocument(new CommandParameter("save"));
                        Assert.True(saved != null, string.Join("\n", dispatcher.Messages));
                        sales.Add(saved);
                    }
                    new LayoutProvider().Insert(new Layout
                    {
                        Name = "Invoice", EntityType = typeof(SalesDocument), Path = typeof(SalesDocument).GetLayoutPath(), IsDefault = true,
                        ContentType = LayoutProjectType.List, LayoutType = LayoutTypes.ListAndLabel,
                        Content = new MemoryStream(Encoding.UTF8.GetBytes("<Project Copies=\"1\" />"))
                    });

                    var bulk = new BulkPrintViewModel(EDocumentType.Sales);
                    bulk.DocumentType = bulk.DocumentTypes.Single(x => x.Id == sales[0].Type);
                    bulk.SeriesId = sales[0].Series;
                    bulk.FromNumber = sales.Min(x => x.Number);
                    bulk.ToNumber = sales.Max(x => x.Number) + 5;
                    int progress = 0;
                    bulk.ProgressChanged += (s, e) => progress = e.Current;
                    Assert.True(bulk.PrintDocuments(), string.Join("\n", dispatcher.Messages));

                    Assert.Equal(2, progress);
                    Assert.Equal(2, Directory.GetFiles(ListLabel.PrinterFolder, "*.pdf", SearchOption.AllDirectories).Length);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
                if (Directory.Exists(ListLabel.PrinterFolder))
                    Directory.Delete(ListLabel.PrinterFolder, true);
                ListLabel.PrinterFolder = printers;
            }
        }
    }
}
