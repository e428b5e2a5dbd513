using System.Diagnostics;
using System.IO;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// Opens the file manager on the folder of the given files, with the first one selected where the
    /// file manager can select (Windows Explorer's /select, as BRExtractUI's batch export does).
    /// </summary>
    public static class ShowSelectedInExplorer
    {
        public static void FilesOrFolders(params string[] paths)
        {
            if (paths == null || paths.Length == 0)
                return;

            if (Platform.IsWindows)
                Process.Start("explorer.exe", "/select, \"" + paths[0] + "\"");
            else
                Process.Start(Directory.Exists(paths[0]) ? paths[0] : Path.GetDirectoryName(paths[0]));
        }
    }
}
