using Gtk;
using RalnoRa.Utils;

namespace SytaRix
{
    public static class MainClass
    {
        /// <summary>The board on the settings of config.xml, in the language of ../../cfg/xd.ini.</summary>
        public static void Main(string[] args)
        {
            Application.Init();
            RalnoRa.Utils.Functions.Lang = new Languages(RalnoRa.Utils.Functions.LoadIni("LANG") ?? "EN");
            MainController.Singleton.Start();
            Application.Run();
        }
    }
}
