using Gtk;
using RalnoRa.Utils;

namespace VelteNex
{
    public static class MainClass
    {
        /// <summary>The monitor on the database of ../../cfg/xd.ini, in the language set there.</summary>
        public static void Main(string[] args)
        {
            Application.Init();
            Common.Lang = new Languages(Common.LoadIni("LANG") ?? "EN");
            MainController.GetInstance().RetrieveNewView().ShowAll();
            Application.Run();
        }
    }
}
