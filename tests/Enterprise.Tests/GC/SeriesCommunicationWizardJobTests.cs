using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The series communication wizard (SeriesCommunicationWizardViewModel, as the GC wizard drives
    /// it): a series of the back office's database holding two document types of one nature is in
    /// conflict until one of its counters goes to a new series; the progress is kept for a later
    /// run; the communication makes the new series and stores the validation codes the tax
    /// authority (a small SOAP service on this machine) returns.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SeriesCommunicationWizardJobTests
    {
        private const string User = "500000000/1";

        [Fact]
        public void ASeriesInConflictIsCorrectedAndCommunicated()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            var certificate = new X509Certificate2(Convert.FromBase64String(SeriesCommunicationTests.TestCertificate), "test", X509KeyStorageFlags.Exportable);
            string certificatePath = Path.GetTempFileName();
            File.WriteAllBytes(certificatePath, certificate.Export(X509ContentType.Cert));
            using (RSA key = certificate.GetRSAPrivateKey())
            using (new SalesDatabase(DatabaseType.MySql))
            {
                HttpListener listener = SeriesCommunicationTests.Serve(key, new List<XElement>());
                try
                {
                    ATWebServiceClient.PublicKeyCertificatePath = certificatePath;
                    new ConfigProvider().Save(new SeriesCommunicationConfig { Active = true, Username = User, Password = SimpleCrypt.Encrypt("secret", User) });

                    XConfigDocumentsTypesBE invoice = GlobalVars.GlobalListXConfigDocumentsTypes.First(x => x.IsATCUDDocument() && !x.Inactive);
                    // A second document type of the same nature.
                    XConfigDocumentsTypesBE twin = GlobalVars.GlobalListXConfigDocumentsTypes.First(x => x.IsATCUDDocument() && !x.Inactive && x.Id != invoice.Id);
                    twin.InvoiceType = invoice.InvoiceType;
                    int serie = GlobalVars.GlobalListXConfigDocumentsSeries.First(x => !x.Inactive).Id;
                    var counters = new DocumentCounterProvider();
                    foreach (int document in new[] { invoice.Id, twin.Id })
                        if (counters.Get(document, serie) == null)
                            counters.Save(new XConfigDocumentsCountersBE { DocumentId = document, SerieId = serie }, true);

                    var wizard = new SeriesCommunicationWizardViewModel();
                    Assert.Equal(true, wizard.SaveSelectedSeries(wizard.SeriesToSelect.Where(x => x.Serie == serie).ToList(), true));
                    Assert.True(wizard.VerifySerieColisions());
                    List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> conflict = wizard.CountersForVerify.Where(x => x.Nature == invoice.InvoiceType).ToList();
                    Assert.Equal(2, conflict.Count);
                    wizard.SetCountersList(conflict);
                    Assert.Equal(true, wizard.VerifyCounterColisions());

                    SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig moved = conflict.Single(x => x.Doc == twin.Id);
                    string error;
                    Assert.True(wizard.ValidateSelectedCounterAction(moved, SeriesCommunicationWizardViewModel.SerieCommunicationAction.ChangeSerie, out error));
                    Assert.False(wizard.ValidateSelectedCounterNewSerie(moved, serie, out error));
                    Assert.True(wizard.ValidateSelectedCounterNewSerie(moved, 77, out error));
                    Assert.Equal(true, wizard.ValidateSelectedCounterNewSerieDescription(moved, "Serie 77", out error));
                    Assert.Equal(false, wizard.VerifyCounterColisions());
                    wizard.Close();

                    var resumed = new SeriesCommunicationWizardViewModel();
                    Assert.True(resumed.HasConfig);
                    Assert.Equal(3, resumed.Slide);
                    Dictionary<int, Dictionary<string, List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>> toCommunicate = resumed.GetCountersToComunicateDictionary(true);
                    Assert.Equal(new[] { serie, 77 }.OrderBy(x => x), toCommunicate.Keys.OrderBy(x => x));

                    var results = new List<int>();
                    bool? canceled = null;
                    var lines = toCommunicate.Values.SelectMany(x => x.Values).SelectMany(x => x).ToList();
                    using (var ended = new System.Threading.ManualResetEventSlim())
                    {
                        resumed.ComunicateCounters(lines, (line, state, text) => results.Add(state), x => { canceled = x; ended.Set(); });
                        Assert.True(ended.Wait(TimeSpan.FromSeconds(60)));
                    }
                    Assert.Equal(false, canceled);
                    Assert.False(resumed.ComunicatedWithErrors);
                    Assert.Equal(lines.Count, results.Count(x => x == 2));
                    Assert.Equal("Serie 77", new DocumentSeriesProvider().Get(77).Description);
                    Assert.Equal("AAJFJMVNTN", counters.Get(twin.Id, 77).DocumentSeriesId);
                    Assert.Equal("AAJFJMVNTN", counters.Get(invoice.Id, serie).DocumentSeriesId);
                }
                finally
                {
                    listener.Close();
                    File.Delete(certificatePath);
                }
            }
        }
    }
}
