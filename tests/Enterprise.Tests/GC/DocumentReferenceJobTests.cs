using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The document reference screen (DocumentReferenceViewModel, as the sales and point of sale
    /// screens open it for a conversion): the document types offered as sources are those the tax
    /// rules let the current document be made from.
    /// </summary>
    [Collection(Core.CoreSettingsCollection.Name)]
    public class DocumentReferenceJobTests
    {
        [Fact]
        public void AConversionOffersOnlyTheTypesTheDocumentMayBeMadeFrom()
        {
            UserBE previous = SystemSettings.CurrentUser;
            try
            {
                using var database = new Core.SalesDatabase();
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                var sale = new SalesDocumentViewModel(EDocumentType.Sales);
                var presenter = (SalesDocumentPresenter)sale.Presenter;
                XConfigDocumentsTypesBE invoice = presenter.CurrentDocument.TypeEntity;
                // A delivery note (movement of goods) and a credit note beside the invoice.
                GlobalVars.GlobalListXConfigDocumentsTypes.Add(new XConfigDocumentsTypesBE { Id = 901, KeyId = "GR", InvoiceType = "GR", DocumentType = invoice.DocumentType });
                GlobalVars.GlobalListXConfigDocumentsTypes.Add(new XConfigDocumentsTypesBE { Id = 902, KeyId = "NC", InvoiceType = "NC", DocumentType = invoice.DocumentType });

                var conversion = new DocumentReferenceViewModel("conversion", presenter);

                Assert.Equal("FT", invoice.InvoiceType);
                Assert.Contains(conversion.DocumentTypesList, type => type.Id == 901);
                Assert.DoesNotContain(conversion.DocumentTypesList, type => type.Id == 902 || type.Id == invoice.Id);
            }
            finally
            {
                SystemSettings.CurrentUser = previous;
            }
        }
    }
}
