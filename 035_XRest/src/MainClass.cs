/*
 * Initializes Gtk, constructs BriroTraDg, then blocks in the Gtk main loop until it exits.
 */
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;


namespace XRest
{
    class MainClass
    {

        public static void Main(string[] args)
        {
            Application.Init();
            new BriroTraDg();
            Application.Run();
        }
    }
}
