using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Imports a bundle of settings (a zip, such as a business area's): its files are written into the
    /// installation folder, over the ones there, and the worker is told the progress after each.
    /// </summary>
    public class BundleManager
    {
        private readonly BackgroundWorker _worker;

        public BundleManager(BackgroundWorker worker)
        {
            _worker = worker;
        }

        public void Import(Stream bundle)
        {
            using (var zip = new ZipArchive(bundle))
            {
                for (int i = 0; i < zip.Entries.Count; i++)
                {
                    string target = Path.Combine(Constant.GetApplicationPath(), zip.Entries[i].FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (zip.Entries[i].Name.Length > 0)
                        zip.Entries[i].ExtractToFile(target, true);
                    _worker.ReportProgress((i + 1) * 100 / zip.Entries.Count);
                }
            }
        }
    }
}
