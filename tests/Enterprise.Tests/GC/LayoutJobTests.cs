using System;
using System.IO;
using System.Linq;
using System.Text;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils.Printing;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The layouts screen (LayoutViewModel, as the ribbon opens it): a stored layout exported to an
    /// .xdl file and imported again is stored as a new layout of its path with the same content;
    /// made the path's default, the earlier default stops being it.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class LayoutJobTests
    {
        [Fact]
        public void ALayoutCarriedInAFileIsStoredAndBecomesItsPathsDefault()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            string file = Path.Combine(Path.GetTempPath(), "ralnora-layout-" + Guid.NewGuid().ToString("N") + ".xdl");
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var provider = new LayoutProvider();
                    var original = new Layout
                    {
                        Guid = Guid.NewGuid(), Name = "Invoice A4", EntityType = typeof(SalesDocument), Path = "Documents.SalesDocument", IsDefault = true,
                        ContentType = LayoutProjectType.List, LayoutType = LayoutTypes.ListAndLabel, Content = new MemoryStream(Encoding.UTF8.GetBytes("<Project Copies=\"2\" />"))
                    };
                    provider.Insert(original);

                    var screen = new LayoutViewModel();
                    screen.RequestImportExportFilename += (sender, e) => { e.Handled = true; e.Filename = file; };
                    screen.Layout = screen.LayoutList.Single(x => x.Guid == original.Guid);
                    screen.ExportLayout(new CommandParameter("export"));
                    screen.ImportLayout(new CommandParameter("import"));

                    Layout copy = provider.GetLayoutsForPath("Documents.SalesDocument", true, false).Single(x => x.Guid != original.Guid);
                    Assert.Equal("Invoice A4", copy.Name);
                    Assert.Equal("<Project Copies=\"2\" />", new StreamReader(copy.Content).ReadToEnd());
                    Assert.Equal(copy.Guid, screen.Layout.Guid);

                    screen.UpdateSelectedDefaultValue(true);
                    Assert.Equal(copy.Guid, provider.GetDefaultLayout("Documents.SalesDocument", LayoutTypes.ListAndLabel).Guid);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
