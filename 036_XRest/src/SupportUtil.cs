using System;
using System.IO;
using System.Threading;
using Ionic.Zip;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// A report for the support team: the message, the file it concerns (a SAF-T export, when given) and the
    /// program's logs, packed by StartT on a worker thread into support-yyyyMMddHHmmss.zip in the installation's
    /// support folder (../../support, beside its backups), whose path is then shown. The support service the
    /// report went to is not in the tree. Given only the window (the SUPORTE button), the report of the logs
    /// starts at once.
    /// </summary>
    public class SupportUtil
    {
        private readonly string _message;
        private readonly string _path;

        public SupportUtil(Gtk.Window parent) : this(parent, null, null)
        {
            StartT();
        }

        public SupportUtil(Gtk.Window parent, string message, string path)
        {
            _message = message;
            _path = path;
        }

        public void StartT()
        {
            new Thread(Pack) { IsBackground = true }.Start();
        }

        private void Pack()
        {
            try
            {
                string folder = Directory.CreateDirectory(Path.GetFullPath(Path.Combine("..", "..", "support"))).FullName;
                string file = Path.Combine(folder, $"support-{DateTime.Now:yyyyMMddHHmmss}.zip");
                using (var zip = new ZipFile())
                {
                    zip.AddEntry("message.txt", _message ?? string.Empty);
                    if (File.Exists(_path))
                        zip.AddFile(_path, "");
                    if (Directory.Exists(Constant.PathLog))
                        zip.AddDirectory(Constant.PathLog, "log");
                    zip.Save(file);
                }
                Gtk.Application.Invoke(delegate { MessageDispatcher.Show(file, Constant.ApplicationName, MessageButton.OK, MessageImage.Information); });
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
