using Gtk;

namespace XLS2XD
{
    public static class MainClass
    {
        /// <summary>The importer's window; "/FilePath=workbook.xls" preselects the workbook.</summary>
        public static void Main(string[] args)
        {
            Application.Init();
            new MainWindow(args).ShowAll();
            Application.Run();
        }
    }
}
