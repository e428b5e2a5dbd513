/*
 * Shows save or open file dialogs from a folder, file name and extension filter.
 */
namespace RalnoRa.Interfaces
{
    public interface IFileChooserDispatcher
    {
		string ShowSaveFileDialog(string folderPath, string fileName, string extensionFilter);
		string ShowOpenFileDialog(string folderPath, string fileName, string extensionFilter);
	}
}
