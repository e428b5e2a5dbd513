using System;
using System.ServiceProcess;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.TaskScheduling;
using RalnoRa.Utils;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Enterprise.Tests")]

namespace XDTaskScheduler
{
    /// <summary>
    /// Starts the task scheduler: the settings and database of cfg/xd.ini, the licence, the task
    /// kinds (006's MEF loader, behind the TaskScheduling module) and then the service's timer.
    /// Under Windows it runs as the service "XDTaskScheduler", elsewhere as a console program.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (Platform.IsWindows && !Environment.UserInteractive)
                ServiceBase.Run(new Service());
            else
            {
                Start();
                Thread.Sleep(Timeout.Infinite);
            }
        }

        internal static void Start()
        {
            IniFile.Load();
            Localization.Language = new Languages(IniFile.Lang);
            Db.Configure();
            if (Db.Connect() != 0)
                throw new InvalidOperationException("No database connection");
            SolroMex.Load(Constant.PathLicense + Constant.LicFile);
            MessageDispatcher.Dispatcher = new MessageDispatcherClient();
            new TaskSchedulerLoader().InitializeComposition();
            new TaskSchedulerService().StartExecution();
        }

        private class Service : ServiceBase
        {
            protected override void OnStart(string[] args)
            {
                Start();
            }
        }
    }
}
