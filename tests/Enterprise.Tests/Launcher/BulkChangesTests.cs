using System;
using System.IO;
using System.Linq;
using RalnoRa.GC.Launcher;
using Xunit;

namespace Enterprise.Tests.Launcher
{
    [Collection(Core.CoreSettingsCollection.Name)]
    public class BulkChangesTests
    {
        /// <summary>
        /// An update's operations file as the launcher applies it after an update: folders and files
        /// made, moved and deleted in file order, comments skipped, a failing operation logged and
        /// passed over, and the file deleted at the end so it runs once.
        /// </summary>
        [Fact]
        public void UpdateOperationsRunInOrderAndOnce()
        {
            string previous = Directory.GetCurrentDirectory();
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                Directory.SetCurrentDirectory(folder);
                File.WriteAllText("old.dll", "v1");
                Directory.CreateDirectory("gone");
                File.WriteAllLines(BulkChanges.UpdateOperationsFile, new[]
                {
                    "# update 2",
                    "CREATEDIR $ lib",
                    "MOVEFILE $ old.dll $ lib/new.dll",
                    "MOVEFILE $ missing.dll $ lib/other.dll",
                    "CREATEFILE $ lib/flag",
                    "DELETEDIR $ gone",
                });

                BulkChanges.Start();

                Assert.Equal("v1", File.ReadAllText("lib/new.dll"));
                Assert.True(File.Exists("lib/flag"));
                Assert.False(File.Exists("old.dll") || Directory.Exists("gone") || File.Exists(BulkChanges.UpdateOperationsFile));
                string[] log = File.ReadAllLines(BulkChanges.UpdateOperationsLogFile);
                Assert.Equal(new[] { "STARTING NEW UPDATE OPERATIONS RUN", "DONE CREATEDIR $ lib", "DONE MOVEFILE $ old.dll $ lib/new.dll",
                    "ERROR ON MOVEFILE $ missing.dll $ lib/other.dll", "ERROR DETAILS", "DONE CREATEFILE $ lib/flag", "DONE DELETEDIR $ gone" },
                    log.Select(line => line.Substring(line.IndexOf(" - ") + 3)).Select(line => line.StartsWith("ERROR DETAILS") ? "ERROR DETAILS" : line));
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(folder, true);
            }
        }
    }
}
