using Gtk;
using RalnoRa.Utils;

namespace SytaRix
{
    public static class MainClass
    {
        /// <summary>The board on the settings of config.xml, in the language and with the core's lists (currency, payment types) of ../../cfg/xd.ini.</summary>
        public static void Main(string[] args)
        {
            Application.Init();
            RalnoRa.Utils.Functions.Lang = new Languages(RalnoRa.Utils.Functions.LoadIni("LANG") ?? "EN");
            IniFile.Load();
            RalnoRa.Data.Db.Configure();
            RalnoRa.Data.Db.Connect();
            GlobalVars.LoadInitialConfigurations();
            MainController.Singleton.Start();
            Application.Run();
        }
    }
}
