/*
 * Forwards open and save file dialog requests to one static client, which must be registered
 * through SetDispatcherClient before either dialog method is called.
 */
namespace RalnoRa.Framework
{
    using RalnoRa.Interfaces;

    public static class FileChooserDispatcher
    {
        private static IFileChooserDispatcher _dispatcher = null;

        public static void SetDispatcherClient(IFileChooserDispatcher dispatcher)
        {
            // A later call replaces the earlier client for all callers.
            _dispatcher = dispatcher;
        }
        public static string ShowOpenFileDialog(string folderPath, string fileName, string extensionFilter)
        {
            // Until a client is set, this call throws NullReferenceException.
            return _dispatcher.ShowOpenFileDialog(folderPath, fileName, extensionFilter);
        }

        public static string ShowSaveFileDialog(string folderPath, string fileName, string extensionFilter)
        {
            return _dispatcher.ShowSaveFileDialog(folderPath, fileName, extensionFilter);
        }
    }
}
