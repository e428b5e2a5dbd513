using System;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The digital archive inside a service order's screen (DigitalArchiveViewModel, as the order's
    /// view model links it): a file added while the order is new is kept until the order is saved,
    /// then stored in the order's folder with its content, and the order's archive shows it again.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DigitalArchiveJobTests
    {
        [Fact]
        public void AFileAddedToANewOrderIsStoredInTheOrdersFolderWhenTheOrderIsSaved()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            string file = Path.Combine(Path.GetTempPath(), "ralnora-archive-" + Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var archive = new DigitalArchiveViewModel(typeof(ServiceOrder), true) { IsNewEntityEditable = true };
                    archive.CurrentEntity = new DigitalArchiveEntity();
                    Assert.True(archive.CanAdd(true));
                    archive.NewDigitalArchive(file, "front.jpg", "before repair");
                    Assert.Empty(new DigitalArchiveProvider().GetAll(1, 0));

                    archive.CurrentEntity = new DigitalArchiveEntity { KeyId = "OS7" };
                    archive.Saved = true;
                    DigitalArchive stored = new DigitalArchiveProvider().GetListDigitalArchive(typeof(ServiceOrder), 1, 0, "OS7").Single();
                    Assert.Equal(new byte[] { 1, 2, 3 }, stored.Content);
                    Assert.Equal("before repair", stored.Description);

                    var reopened = new DigitalArchiveViewModel(typeof(ServiceOrder), true) { CurrentEntity = new DigitalArchiveEntity { KeyId = "OS7" } };
                    Assert.Equal("front.jpg", reopened.DigitalArchivesPreview.Single().Name);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
