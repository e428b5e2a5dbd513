using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.ServiceProcess;
using RalnoRa.Utils;

namespace RalnoRa.Business.XDCloud
{
    /// <summary>
    /// Installs the local Web API service the cloud talks to: its package is downloaded from the
    /// update service ({XDUpdaterTools.BaseUrl}/webapi/package), unpacked under the program's folder
    /// and registered as the Windows service "XDWebApi" listening on a port. Elsewhere there is no
    /// service manager to register it with, and the install answers false.
    /// </summary>
    public class XDWebApiBusinessModel
    {
        public const string ServiceName = "XDWebApi";

        private static readonly string TempFolder = Path.Combine(Path.GetTempPath(), ServiceName);
        private static readonly string PackagePath = Path.Combine(TempFolder, ServiceName + ".zip");
        private static readonly string InstallFolder = Path.Combine(Constant.GetApplicationPath(), ServiceName);

        public bool Installed { get; private set; }

        public bool Running { get; private set; }

        /// <summary>Reads the service's state: its status text, or an empty text when it is not installed.</summary>
        public string VerifyService()
        {
            Installed = false;
            Running = false;
            try
            {
                using (var service = new ServiceController(ServiceName))
                {
                    var status = service.Status;
                    Installed = true;
                    Running = status == ServiceControllerStatus.Running;
                    return status.ToString();
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is PlatformNotSupportedException || ex is System.ComponentModel.Win32Exception)
            {
                return string.Empty;
            }
        }

        public bool DownloadZip()
        {
            try
            {
                Directory.CreateDirectory(TempFolder);
                using (var client = new WebClient())
                    client.DownloadFile(XDUpdaterTools.BaseUrl.TrimEnd('/') + "/webapi/package", PackagePath);
                return true;
            }
            catch (WebException ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public bool ExtractZip()
        {
            if (!File.Exists(PackagePath))
                return false;
            if (Directory.Exists(InstallFolder))
                Directory.Delete(InstallFolder, true);
            ZipFile.ExtractToDirectory(PackagePath, InstallFolder);
            return true;
        }

        /// <summary>Registers and starts the unpacked service on the port (its default when negative).</summary>
        public bool Install(int port)
        {
            if (!Platform.IsWindows)
                return false;

            string program = Path.Combine(InstallFolder, ServiceName + ".exe");
            string arguments = port >= 0 ? " --port " + port : string.Empty;
            if (!Run("sc.exe", "create " + ServiceName + " start= auto binPath= \"\\\"" + program + "\\\"" + arguments + "\"") || !Run("sc.exe", "start " + ServiceName))
                return false;

            VerifyService();
            return Installed;
        }

        /// <summary>The service is installed here and can be removed (Windows only).</summary>
        public bool CanUninstall()
        {
            VerifyService();
            return Installed && Platform.IsWindows;
        }

        /// <summary>Stops and removes the service.</summary>
        public bool Uninstall()
        {
            if (!Platform.IsWindows)
                return false;
            Run("sc.exe", "stop " + ServiceName);
            bool removed = Run("sc.exe", "delete " + ServiceName);
            VerifyService();
            return removed;
        }

        /// <summary>Deletes the unpacked service and the downloaded package.</summary>
        public bool CleanInstallFiles()
        {
            if (Directory.Exists(InstallFolder))
                Directory.Delete(InstallFolder, true);
            return CleanTmpfiles();
        }

        public bool CleanTmpfiles()
        {
            if (Directory.Exists(TempFolder))
                Directory.Delete(TempFolder, true);
            return true;
        }

        private static bool Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
