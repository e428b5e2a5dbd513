using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using RalnoRa.Utils;
using RalnoRa.Business;
using CefSharp;
using CefSharp.WinForms;

namespace RalnoRa.Cloud.Connector
{
    /// <summary>
    ///     Class <c>XDCloudConnector</c> models a connector to the cloud.
    ///     This class hosts the web app in an embedded browser, as well
    ///     as starting a PHP server.
    /// </summary>
    public partial class XDCloudConnector : Form
    {
        private ChromiumWebBrowser browser;
        private ContextMenu trayContext;
        private Timer timer;

        /// <summary>
        ///     Constructor <c>XDCloudConnector</c> Initiates the View components, as
        ///     well as a timer. This timer will check for the License status, in order to shut down the app if
        ///     the license is not in validity period, or the subscription is expired. The timer will check it, 
        ///     by default, every 24 hours.
        /// </summary>
        public XDCloudConnector()
        {
            InitializeComponent();
            timer = new Timer();
            // The first licence check after startup happens only after this full interval, so
            // expiry at launch is caught by the check in XDCloudConnector_Load.
            timer.Interval = 86400000; // 24 hours.
            timer.Tick += new System.EventHandler(Timer_Tick);
            timer.Start();
        }

        /// <summary>
        ///     Destructor <c>XDCloudConnector</c> disposes the cloud trayIcon, on app closing.
        /// </summary>
        ~XDCloudConnector()
        {
            trayIcon.Dispose();
        }

        /// <summary>
        ///     Method <c>Timer_Tick</c> runs the code to determine wether or not
        ///     the app should be closing, because of license or subscription invalidity.
        /// </summary>
        /// <param name="sender"> Unused </param>
        /// <param name="e"> Unused </param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // This Windows Forms timer raises Tick on the UI thread, so Application.Exit here runs
            // the normal FormClosing path, which then reports the close.
            if (SolroMex.IsActiveProtectionExpired)
            {
                Application.Exit();
            }
        }

        /// <summary>
        ///     Method <c>OnLoad</c> runs the code when the app starts loading.
        /// </summary>
        /// <param name="e"> Unused </param>
        protected override void OnLoad(EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
            base.OnLoad(e);
        }

        /// <summary>
        ///     Method <c>XDCCloudConnector_Load</c> runs the code, when the app Load event is fired.
        ///     Searches for a License file passed by parameter, or under PathLicense folder.
        ///     Then, the license is loaded and validated. 
        /// </summary>
        /// <param name="sender"> Unused </param>
        /// <param name="e"> Unused </param>
        private void XDCloudConnector_Load(object sender, EventArgs e)
        {
            // Get arguments
            String[] args = Environment.GetCommandLineArgs();
            String licFile = null;
            bool useLicFIleParam = true;
            if (args.Length > 1)
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].StartsWith("/LicFile"))
                    {
                        licFile = args[i];
                        if (licFile == null)
                        {
                            break;
                        }
                        // A parameter such as /LicFile=shop.lic becomes shop.lic, which is then
                        // combined with Constant.PathLicense.
                        licFile = licFile.Replace("/LicFile=", "");
                        break;
                    }
                }
                if (licFile == null)
                {
                    useLicFIleParam = false;
                }
            } else
            {
                useLicFIleParam = false;
            }


            // Load license file.
            if (useLicFIleParam)
            {
                // If the given name is an absolute path, Path.Combine returns it unchanged and
                // Constant.PathLicense is ignored.
                SolroMex.Load(System.IO.Path.Combine(Constant.PathLicense, licFile), RalnoRa.License.XDProg.Connector);
            } else
            {
                SolroMex.Load(System.IO.Path.Combine(Constant.PathLicense, "xd.lic"), RalnoRa.License.XDProg.Connector);

                if (!SolroMex.ValidLicense)
                {
                    // The fallback looks for xd.lic relative to the current working directory.
                    SolroMex.Load("xd.lic", RalnoRa.License.XDProg.Connector);
                }
            }
            
            // If the license file is not loaded or invalid, warn the admin/user, and close the connector x_X.
            if (!SolroMex.ValidLicense)
            {
                MessageBox.Show("Ficheiro de licença inválido ou não encontrado. A aplicação irá encerrar", "Licenciamento", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Application.Exit();
                return;
            }

            // If the database configuration is not set up, prompt the user to do it.
            IniManager ini = new IniManager("connector\\config.ini");

            string server = ini.Read("servidor", "base-de-dados");
            string bd = ini.Read("basededados", "base-de-dados"); ;
            string user = ini.Read("username", "base-de-dados");
            string password = ini.Read("password", "base-de-dados");
            string port = ini.Read("porta", "base-de-dados");
            string license = ini.Read("licenca", "config");

            // On first run the loaded licence number is recorded, so the comparison below passes
            // and later runs are tied to this licence.
            if (string.IsNullOrEmpty(license)) 
            {
                ini.Write("licenca", SolroMex.Number, "config");
                license = SolroMex.Number;
            }

            // Starting with a /LicFile parameter never opens the database prompt, even when the
            // settings are empty.
            if (!useLicFIleParam)
            {
                if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(bd) || string.IsNullOrEmpty(port))
                {
                    // The main form stays hidden while the modal prompt is open. If the prompt is
                    // closed without saving, it calls Application.Exit.
                    this.Hide();

                    UserDataForm userData = new UserDataForm();
                    userData.ShowDialog();

                    this.Show();
                }
            }

            // if the specified license in the config.ini file is diferent from the license in use, exit connector.
            if (license != SolroMex.Number)
            {
                MessageBox.Show("Ficheiro de licença não corresponde ao configurado no ficheiro config.ini. A aplicação irá encerrar", "Licenciamento", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Application.Exit();
                return;
            }

            if (SolroMex.IsActiveProtectionExpired)
            {
                if (SolroMex.IsActiveProtectionExpired)
                {
                    MessageBox.Show("A sua subscrição expirou. A aplicação irá encerrar", "Subscrição", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    MessageBox.Show("O seu Active Protection expirou. A aplicação irá encerrar", "Active Protection", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                Application.Exit();
                return;
            }


            StartConnector();
        }

        /// <summary>
        ///     Method <c>StartConnector</c> runs, once the licence and the settings are checked, the
        ///     connector's local web server and shows its web app.
        /// </summary>
        private void StartConnector()
        {
            // Any ConnectorTool process still running, including one left from an earlier run, is
            // killed before a new one is started on the same address.
            KillRunningConnectorTools();
            // These are PHP built-in server options: -S sets the listen address, -t the document
            // root and -c the ini file. The port here must match the browser URL below.
            Program.phpProcess = Process.Start(new ProcessStartInfo(Path.Combine(@"connector_tool\ConnectorTool.exe"))
                {
                    Arguments = "-S 127.0.0.1:54007 -t connector -c connector_tool\\php.ini",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = true,
                    CreateNoWindow = true
                }
            );

            // Configure efctive WebApp.
            Cef.Initialize(new CefSettings());
            browser = new ChromiumWebBrowser("http://127.0.0.1:54007/");
            browser.Width = 500;
            browser.Height = 400;
            
            this.Controls.Add(browser);
            browser.Dock = DockStyle.Fill;
            // Disposing the browser also stops the server processes, so none are left running
            // after the form goes away.
            browser.Disposed += (s, ev) => KillRunningConnectorTools();


            // This is reported only after every licence check has passed and the server has been
            // launched.
            LogConnectorEvent("StartedConnector", "Application started");

            trayContext = new ContextMenu();
            trayContext.MenuItems.Add("&Sair", new EventHandler(onTrayExit));
            trayContext.MenuItems.Add("&Mostrar", new EventHandler(ShowForm));
            trayIcon.ContextMenu = trayContext;
        }

        /// <summary>
        ///     Method <c>onTrayExit</c> Runs the code needed to close the app.
        /// </summary>
        /// <param name="sender"> Unused </param>
        /// <param name="e"> Unused </param>
        private void onTrayExit(Object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        ///     Method <c>KillRunningConnectorTools</c> Runs the code need to kill any
        ///     PHP-server, that was already running.
        /// </summary>
        private void KillRunningConnectorTools()
        {
            foreach (Process p in Platform.GetProcessesByName("ConnectorTool"))
            {
                try
                {
                    p.Kill();
                }
                catch { /* Ignore if can't kill. */  }
            }
        }

        /// <summary>
        ///     Method <c>XDCloudConnector_FormClosiung</c> Runs the code that will trigger when the 
        ///     View gets closed.
        /// </summary>
        /// <param name="sender"> Unused </param>
        /// <param name="e"> Close reason, and if to cancel or not the closing. </param>
        private void XDCloudConnector_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The window close button only hides the form to the tray. Exits go through
            // Application.Exit, which arrives here as ApplicationExitCall and is then logged.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Visible = false;
                return;
            }
            LogCloseReason(e.CloseReason);
        }

        /// <summary>
        ///     Method <c>trayIcon_DoubleClick</c> Runs the code that will trigger when the trayIcon 
        ///     gets clicked.
        /// </summary>
        /// <param name="sender"> Unused </param>
        ///<param name="e"> Unused </param>
        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            Visible = !Visible;
            if (Visible) { Activate(); }
        }

        /// <summary>
        ///     Method <c>ShowForm</c> Runs the code that will trigger when the question 
        ///     to show the View, is reacted to.
        /// </summary>
        /// <param name="sender"> Unused </param>
        /// <param name="e"> Unused </param>
        private void ShowForm(object sender, EventArgs e)
        {
            Visible = true;
            Activate();
        }

        /// <summary>
        ///     Method <c>LogCloseReason</c> Runs the code that determines the app
        ///     closing reason and reports it as a connector event.
        /// </summary>
        /// <param name="reason"> Close reason. </param>
        private void LogCloseReason(CloseReason reason)
        {
            string s = "Unknown";
            // If the app closes from the sources (the Application.Exit() method),
            // we need to determine the actual reason.
            if (reason == CloseReason.ApplicationExitCall) 
            {
                // Application.Exit gives no cause, so the licence state is checked again to tell
                // licence exits apart from the tray Exit item.
                if (SolroMex.IsActiveProtectionExpired)
                {
                    // A BusinessModel of 0 is reported as an Active Protection expiry. Any other
                    // value is reported as a subscription expiry.
                    if (SolroMex.BusinessModel == 0)
                    {
                        s = "ActiveProtectionExpired";
                    }
                    else
                    {
                        s = "SubscriptionExpired";
                    }
                }
                else if (!SolroMex.ValidLicense)
                {
                    s = "InvalidLicense";
                } 
                else
                {
                    s = "UserClosing";
                }
            }
            else
            {
                // This gives the enum name as text, for example WindowsShutDown or
                // TaskManagerClosing.
                s = Enum.GetName(typeof(CloseReason), reason);
            }
            // LogConnectorEvent catches only WebException. This catch also absorbs any other
            // failure, so closing is never interrupted by reporting.
            try
            {
                LogConnectorEvent("ClosedConnector", s);
            }
            catch { /* Ignore, best effort */ }
        }

        /// <summary>
        ///     Method <c>LogConnectorEvent</c> Runs the code that posts a connector event
        ///     to the remote event log.
        /// </summary>
        /// <param name="eventName"> Event name. </param>
        /// <param name="reason"> The description of the event, such as the reason for closing. </param>
        private void LogConnectorEvent(string eventName, string reason)
        {
            try
            {
                IniManager apiIni = new IniManager(@"connector\api.ini");
                string idloja = apiIni.Read("idloja", "cliente");
                string host = apiIni.Read("host", "cliente");
                if (string.IsNullOrWhiteSpace(host))
                {
                    host = "www.sync-portal.example";
                }

                host = string.Format("https://{0}", host);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/xduser/logEvent.php", host));
                // The request runs synchronously on the UI thread, so start or close can stall for
                // up to 60 seconds while waiting.
                request.Timeout = 60000;
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";


                StringBuilder paramsBuilder = new StringBuilder();
                paramsBuilder.Append("account=");
                paramsBuilder.Append(HttpUtility.UrlEncode(SolroMex.Number)); // Not alrready urlencoded by webbrowser
                paramsBuilder.Append("&storeId=");
                // When api.ini has no idloja value, the literal text "empty" is sent instead.
                paramsBuilder.Append(HttpUtility.UrlEncode(idloja ?? "empty")); // Not alrready urlencoded by webbrowser
                paramsBuilder.Append("&event=");
                // This is the only value left unencoded. Every caller shown passes a fixed name
                // with no characters that need encoding.
                paramsBuilder.Append(eventName);
                paramsBuilder.Append("&message=");
                paramsBuilder.Append(HttpUtility.UrlEncode(reason)); // Not alrready urlencoded by webbrowser
                string postData = paramsBuilder.ToString();
                // POST data is in UTF-8
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                // ContentLength must be set before GetRequestStream. After URL-encoding the body
                // is ASCII, so the byte count equals the character count.
                request.ContentLength = byteArray.Length;
                using (Stream dataStream = request.GetRequestStream())
                {
                    using (MemoryStream ms = new MemoryStream(byteArray))
                    {
                        ms.WriteTo(dataStream);
                    }
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // When the status is not OK, the body is written to the local log instead of being
                // reported back to the caller.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        Log.Write(sr.ReadToEnd());
                    }
                }
            }
            catch (WebException exception)
            {
                Log.Write(exception);
            }
        }

    }
}
