using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace RalnoRa.Cloud.Connector
{
    /// <summary>
    ///     Class <c>Program</c> starts the connector: its tray form checks the licence, starts the local
    ///     web server and shows the web app.
    /// </summary>
    public static class Program
    {
        /// <summary>
        ///     Variable <c>phpProcess</c> The connector's local web server (connector_tool/ConnectorTool.exe),
        ///     started by the form.
        /// </summary>
        public static Process phpProcess;

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new XDCloudConnector());
        }
    }
}
