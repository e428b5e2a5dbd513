using System;
using System.IO;
using Ionic.Zip;
using RalnoRa.GC.Core.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's support request (SupportViewModel, as SupportView sends it): the report is
    /// packed in the installation's support folder with who it is from and the problem.
    /// </summary>
    [Collection(Core.CoreSettingsCollection.Name)]
    public class SupportReportJobTests
    {
        [Fact]
        public void TheProblemIsPackedInTheSupportFolder()
        {
            string previous = Environment.CurrentDirectory;
            string root = Path.Combine(Path.GetTempPath(), "xw-support-" + Guid.NewGuid().ToString("N"));
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(root, "bin", "Debug")).FullName;
            try
            {
                string file = new SupportViewModel { Description = "Partner", ProblemDescription = "The counters do not match" }.Execute();

                Assert.Equal(Path.Combine(root, "support"), Path.GetDirectoryName(file));
                using (ZipFile zip = ZipFile.Read(file))
                using (var reader = new StreamReader(zip["message.txt"].OpenReader()))
                    Assert.Equal("Partner" + Environment.NewLine + "The counters do not match", reader.ReadToEnd());
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                Directory.Delete(root, true);
            }
        }
    }
}
