using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CefSharp.WinForms;
using Enterprise.Tests.Core;
using Enterprise.Tests.GenericScales;
using RalnoRa.Cloud.Connector;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.CloudConnector
{
    [Collection(CoreSettingsCollection.Name)]
    public class ConnectorStartTests
    {
        /// <summary>
        /// The connector behind its licence check, first started: its database prompt writes
        /// connector/config.ini (and nothing else); then its form starts the local web server (the
        /// ConnectorTool stand-in, on 127.0.0.1:54007, serving the connector folder) and shows its
        /// address in the browser (the CefSharp stand-in); disposing the form stops the server.
        /// The start's event report goes to the host of connector/api.ini, here a closed port.
        /// </summary>
        [Fact]
        public void FormStartsTheServerAndShowsItsPage()
        {
            string previous = Directory.GetCurrentDirectory();
            string folder = Path.Combine(Path.GetTempPath(), "cloud-connector-" + Guid.NewGuid().ToString("N"));
            using (new MachineLock("cloud-connector"))
            {
                try
                {
                    Directory.CreateDirectory(Path.Combine(folder, "connector"));
                    Directory.CreateDirectory(Path.Combine(folder, "connector_tool"));
                    File.WriteAllText(Path.Combine(folder, "connector", "index.html"), "<html><head><title>XD Cloud</title></head><body><p>Connector ready</p></body></html>");
                    File.WriteAllText(Path.Combine(folder, "connector", "api.ini"), "[cliente]\nhost=127.0.0.1:1\n");
                    new Mono.Unix.UnixFileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "connector_tool", "ConnectorTool.exe"))
                        .CreateSymbolicLink(Path.Combine(folder, "connector_tool", "ConnectorTool.exe"));
                    Directory.SetCurrentDirectory(folder);

                    var form = new XDCloudConnector();
                    // The first start (no connector/config.ini): the form's Load asks for the XD database.
                    var userData = new UserDataForm();
                    userData.Shown += (s, e) =>
                    {
                        foreach (string field in new[] { "txServer=db01", "txPort=3306", "txUser=sync", "txPass=secret", "txBd=xdshop" })
                            userData.Controls[field.Split('=')[0]].Text = field.Split('=')[1];
                        ((Button)userData.Controls["button1"]).PerformClick();
                    };
                    userData.ShowDialog();
                    Assert.Equal(new[] { "[base-de-dados]", "servidor=\"db01\"", "basededados=\"xdshop\"", "username=\"sync\"", "password=\"secret\"", "porta=\"3306\"", "[config]", "licenca=\"" + SolroMex.Number + "\"" },
                        File.ReadAllLines(Path.Combine(folder, "connector", "config.ini")));
                    Assert.Equal(new[] { "connector", "connector_tool" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(name => name));
                    typeof(XDCloudConnector).GetMethod("StartConnector", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
                    Process server = Program.phpProcess;
                    ChromiumWebBrowser browser = form.Controls.OfType<ChromiumWebBrowser>().Single();
                    Assert.NotEqual(IntPtr.Zero, browser.Handle);
                    Control page = browser.Controls[0];
                    for (int i = 0; i < 400 && !page.Text.Contains("Connector ready"); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                    Assert.Equal("http://127.0.0.1:54007/" + Environment.NewLine + Environment.NewLine + "XD Cloud Connector ready", page.Text);
                    Assert.False(server.HasExited);

                    form.Dispose();
                    Assert.True(server.WaitForExit(10000));
                }
                finally
                {
                    Directory.SetCurrentDirectory(previous);
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
