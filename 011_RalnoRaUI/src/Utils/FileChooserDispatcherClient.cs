using Microsoft.Win32;
using RalnoRa.Interfaces;

namespace RalnoRa.UI.Utils
{
    /// <summary>
    /// The WPF programs' file chooser service (FileChooserDispatcher): the system open and save
    /// dialogs; null when the user cancels.
    /// </summary>
    public class FileChooserDispatcherClient : IFileChooserDispatcher
    {
        public string ShowOpenFileDialog(string folderPath, string fileName, string extensionFilter)
        {
            return Show(new OpenFileDialog(), folderPath, fileName, extensionFilter);
        }

        public string ShowSaveFileDialog(string folderPath, string fileName, string extensionFilter)
        {
            return Show(new SaveFileDialog(), folderPath, fileName, extensionFilter);
        }

        private static string Show(FileDialog dialog, string folderPath, string fileName, string extensionFilter)
        {
            dialog.InitialDirectory = folderPath ?? string.Empty;
            dialog.FileName = fileName ?? string.Empty;
            if (!string.IsNullOrEmpty(extensionFilter))
                dialog.Filter = extensionFilter;
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
