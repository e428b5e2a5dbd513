using System;
using System.IO;
using Ionic.Zip;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// A report for the support team from the back office (SupportView; the counters check of
    /// RectifyHeadersView sends one too): who it is from, the problem, and the program's logs, packed
    /// into support-yyyyMMddHHmmss.zip in the installation's support folder as the POS packs its own
    /// (036 SupportUtil). The support service the report went to is not in the tree.
    /// </summary>
    public class SupportViewModel
    {
        public string Description { get; set; }

        public string ProblemDescription { get; set; }

        /// <summary>Packs the report; gives the file's path.</summary>
        public string Execute()
        {
            string folder = Directory.CreateDirectory(Path.GetFullPath(Path.Combine("..", "..", "support"))).FullName;
            string file = Path.Combine(folder, $"support-{DateTime.Now:yyyyMMddHHmmss}.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("message.txt", Description + Environment.NewLine + ProblemDescription);
                if (Directory.Exists(Constant.PathLog))
                    zip.AddDirectory(Constant.PathLog, "log");
                zip.Save(file);
            }
            return file;
        }
    }
}
