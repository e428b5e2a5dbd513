using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>A folder or file of the installation offered for export (a row of the export tree).</summary>
    public class ExportResourceNode
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        /// <summary>The path below the installation folder, as it is stored in the package.</summary>
        public string RelativePath { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// The export of resources (utilities of the ribbon): the folders and files of the installation
    /// (its configuration, images, layouts...) are offered as a tree; those checked (a folder with
    /// all it holds) are written into a zip package, with their paths below the installation
    /// folder, which the import of resources (BundleManager) writes back in place.
    /// </summary>
    public class ExportChooserViewModel : BindableBase
    {
        public const string PackageName = "resources.zip";
        private readonly string _root;

        public ExportChooserViewModel() : this(Constant.GetApplicationPath())
        {
        }

        public ExportChooserViewModel(string root)
        {
            _root = Path.GetFullPath(root);
            if (Directory.Exists(_root))
                AddNodes(_root, 0);
        }

        public ObservableCollection<ExportResourceNode> Resources { get; } = new ObservableCollection<ExportResourceNode>();

        private void AddNodes(string folder, int parentId)
        {
            foreach (string path in Directory.GetDirectories(folder).OrderBy(x => x).Concat(Directory.GetFiles(folder).OrderBy(x => x)))
            {
                var node = new ExportResourceNode
                {
                    Id = Resources.Count + 1, ParentId = parentId, Name = Path.GetFileName(path),
                    RelativePath = path.Substring(_root.Length).TrimStart(Path.DirectorySeparatorChar), IsDirectory = Directory.Exists(path)
                };
                Resources.Add(node);
                if (node.IsDirectory)
                    AddNodes(path, node.Id);
            }
        }

        /// <summary>The files to export: those checked and those in the folders checked.</summary>
        private List<string> CheckedFiles()
        {
            var folders = Resources.Where(x => x.IsChecked && x.IsDirectory).Select(x => x.RelativePath + Path.DirectorySeparatorChar).ToList();
            return Resources.Where(x => !x.IsDirectory && (x.IsChecked || folders.Any(f => x.RelativePath.StartsWith(f)))).Select(x => x.RelativePath).ToList();
        }

        /// <summary>False, with the reason, when nothing to export is checked.</summary>
        public bool CanExport(out string message)
        {
            message = CheckedFiles().Count == 0 ? "0 files" : string.Empty;
            return message.Length == 0;
        }

        /// <summary>Writes the package into the folder given, telling the worker the progress after each file.</summary>
        public void Export(BackgroundWorker worker, string folder)
        {
            List<string> files = CheckedFiles();
            using (ZipArchive zip = ZipFile.Open(Path.Combine(folder, PackageName), ZipArchiveMode.Create))
            {
                for (int i = 0; i < files.Count; i++)
                {
                    zip.CreateEntryFromFile(Path.Combine(_root, files[i]), files[i].Replace(Path.DirectorySeparatorChar, '/'));
                    if (worker != null && worker.WorkerReportsProgress)
                        worker.ReportProgress((i + 1) * 100 / files.Count);
                }
            }
        }
    }
}
