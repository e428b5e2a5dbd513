using System;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The plugin manager screen (PluginManagerViewModel): the DLLs of the plugins folder are listed
    /// enabled, a plugin switched off stays off once saved, and a file copied in later joins the list enabled.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PluginManagerJobTests
    {
        [Fact]
        public void APluginSwitchedOffStaysOff()
        {
            string previous = Environment.CurrentDirectory;
            string folder = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "plugins"));
            File.WriteAllText(Path.Combine(folder, "plugins", "a.dll"), "");
            File.WriteAllText(Path.Combine(folder, "plugins", "b.dll"), "");
            try
            {
                Environment.CurrentDirectory = folder;
                using (new SalesDatabase())
                {
                    var screen = new PluginManagerViewModel();
                    Assert.True(screen.Plugins.All(x => x.Value));
                    screen.Plugins.Single(x => x.Key == "a.dll").Value = false;
                    screen.SaveChanges();

                    File.WriteAllText(Path.Combine(folder, "plugins", "c.dll"), "");
                    var reopened = new PluginManagerViewModel();
                    Assert.False(reopened.Plugins.Single(x => x.Key == "a.dll").Value);
                    Assert.True(reopened.Plugins.Single(x => x.Key == "b.dll").Value);
                    Assert.True(reopened.Plugins.Single(x => x.Key == "c.dll").Value);
                }
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(folder, true);
            }
        }
    }
}
