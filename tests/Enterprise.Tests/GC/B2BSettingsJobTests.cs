using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business.B2B;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The B2B console's documents dialog: the document type chosen for received invoices (nature FTF) and the
    /// types ticked to send are the B2B settings the receiving side reads (an FT received is kept under that type).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class B2BSettingsJobTests
    {
        [Fact]
        public void TheDocumentTypeChosenForReceivedInvoicesIsTheOneTheyAreKeptUnder()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                XConfigDocumentsTypesBE invoice = GlobalVars.GlobalListXConfigDocumentsTypes.First(x => x.InvoiceType == "FT");
                var dialog = new B2BDocumentsMappingViewModel();
                dialog.NatureMappings.Single(x => x.Nature == "FTF").DocumentTypeId = invoice.Id;
                dialog.DocumentTypesToSend.Single(x => x.Value.Id == invoice.Id).IsChecked = true;
                dialog.Save();

                var config = new B2BConfig();
                Assert.True(new ConfigProvider().Get(config));
                Assert.Equal(invoice.Id, config.DocumentMappingSettings.GetDocumentTypeByOriginNature("FT").Id);
                Assert.Equal(new[] { invoice.Id }, config.DocumentMappingSettings.DocumentTypesToSend);
                Assert.Null(config.DocumentMappingSettings.GetDocumentTypeByOriginNature("NC"));
            }
        }
    }
}
