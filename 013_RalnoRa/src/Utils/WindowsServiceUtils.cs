/*
 * Wraps one named Windows service: it looks the service up among installed services to report
 * whether it exists and is running, and starts or stops it by running sc.exe with elevation. Each
 * query does a fresh lookup; Start and Stop block until sc.exe exits and only log failures.
 */
using System.Diagnostics;
using System.ServiceProcess;


namespace RalnoRa.Utils
{
    public class WindowsServiceUtils
    {
        public const string TASKSCHEDULER_SERVICE = "XDTaskScheduler";

        private readonly string _serviceName;

        public WindowsServiceUtils(string serviceName)
        {
            _serviceName = serviceName;
        }

        private ServiceController GetService()
        {
            if (!string.IsNullOrEmpty(_serviceName))
                return System.Array.Find(ServiceController.GetServices(), s => s.ServiceName == _serviceName);

            return null;
		}

        public bool CheckServiceIsInstalled()
        {
            return GetService() != null;
		}

        public bool IsRunning()
        {
            var svc = GetService();
            // A service that is not installed counts as not running.
            return svc != null && svc.Status == ServiceControllerStatus.Running;
		}

        public void Stop()
        {
            ExecuteServiceCommand(_serviceName, "stop");
        }

        public void Start()
        {
            ExecuteServiceCommand(_serviceName, "start");
        }

        private static void ExecuteServiceCommand(string service, string command)
        {
            // Double quotes are removed so the name stays one quoted argument, e.g. "stop \"My
            // Svc\"".
            var cmd = $"{command} \"{service?.Replace("\"", string.Empty)}\"";

            var myProc = new ProcessStartInfo("sc.exe", cmd)
            {
                Verb = "runas",
                UseShellExecute = true,
                CreateNoWindow = true
            };

            try
            {
                // Any exception is logged and not rethrown.
                Process.Start(myProc).WaitForExit();
            }
            catch(System.Exception exc)
            {
                Log.Write(exc);
            }
        }
    }
}
