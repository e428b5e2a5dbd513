// Stand-in for CefSharp (Chromium embedded in Windows Forms; not served), which the cloud connector
// (029) shows its local web app in. No browser engine is rebuilt here: the control loads its address
// over HTTP (again while the server that was just started is not listening yet, for a few seconds)
// and shows the page as plain text, its tags taken out; Cef.Initialize has nothing to set up.
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace CefSharp
{
    public class CefSettings
    {
    }

    public static class Cef
    {
        public static bool Initialize(CefSettings settings)
        {
            return true;
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control
    {
        private readonly string _address;
        private readonly TextBox _page = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };

        public ChromiumWebBrowser(string address)
        {
            _address = address;
            _page.Text = address;
            Controls.Add(_page);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ThreadPool.QueueUserWorkItem(_ => Load());
        }

        private void Load()
        {
            string page = null;
            for (int attempt = 0; page == null; attempt++)
            {
                try
                {
                    using (var web = new WebClient())
                        page = web.DownloadString(_address);
                }
                catch (WebException ex) when (ex.Status == WebExceptionStatus.ConnectFailure && attempt < 20)
                {
                    Thread.Sleep(500);
                }
                catch (WebException ex)
                {
                    page = ex.Message;
                }
            }
            string text = Regex.Replace(Regex.Replace(page, "<(script|style)[^>]*>.*?</\\1>|<[^>]*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "\\s+", " ").Trim();
            if (IsHandleCreated)
                BeginInvoke((Action)(() => _page.Text = _address + Environment.NewLine + Environment.NewLine + WebUtility.HtmlDecode(text)));
        }
    }
}
