/*
 * Runs the scheduler as a single-instance WPF process driven by its command line. A named mutex
 * decides whether this process is the first one. GetArgs stores the command word, its parameter
 * and any config file names in static fields before OnStartup branches on them. A later launch
 * forwards XDOPEN, XDCLOSE or XDREFRESH to the running instance as a broadcast registered window
 * message and then exits. The first instance keeps running only for an XDOPEN with a numeric user
 * id, which MainWindow then reads through the static properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.UI.Views;
using RalnoRa.Utils;

namespace SchedulerExample;

public partial class App : Application
{
    /// <summary>
    /// The command word from the first argument. It stays empty when no argument is given, so no
    /// comparison in OnStartup matches and the error branch runs.
    /// </summary>
    static string _receivedMessage = string.Empty;

    static string _receivedParam = string.Empty;

    /// <summary>
    /// Starts at -1, but int.TryParse in OnStartup overwrites it and leaves 0 when the parameter is
    /// not a number.
    /// </summary>
    static int _receivedUserId = -1;

    private Mutex _instanceMutex = null;

    static bool _newAppInstance;

    public static bool NewAppInstance { get => _newAppInstance; }

    public static string ReceivedMessage { get => _receivedMessage; }

    public static int ReceivedUserId { get => _receivedUserId; set => _receivedUserId = value; }

    static SelteNor.Startup _startup;

    public static SelteNor.Startup StartupView { get => _startup; }

    protected override void OnStartup(StartupEventArgs e)
    {
        // With initiallyOwned true, the process that creates the mutex owns it, and
        // _newAppInstance reports whether this call created it. A second launch therefore gets
        // false.
        _instanceMutex = new Mutex(true, "{d5374f7f-d921-11e4-8315-74d02b988309}", out _newAppInstance);

        GetArgs();

        if (!_newAppInstance)
        {
            // Cleared so that OnExit does not release a mutex this process never owned.
            _instanceMutex = null;
            Current.Shutdown();
            if (_receivedMessage.Equals("XDCLOSE", StringComparison.InvariantCultureIgnoreCase))
                NativeMethods.PostMessage(
                   (IntPtr)NativeMethods.HWND_BROADCAST,
                   NativeMethods.XDSPA_CLOSESCHEDULER,
                   IntPtr.Zero,
                   IntPtr.Zero);
            else if (_receivedMessage.Equals("XDOPEN", StringComparison.InvariantCultureIgnoreCase))
            {
                // The parsed user id travels as lParam. For example, "XDOPEN 42" posts 42 to the
                // running window.
                if (int.TryParse(_receivedParam, out _receivedUserId))
                    NativeMethods.PostMessage(
                       (IntPtr)NativeMethods.HWND_BROADCAST,
                       NativeMethods.XDSPA_SHOWSCHEDULER,
                       IntPtr.Zero,
                       (IntPtr)_receivedUserId);
            }
            else if (_receivedMessage.Equals("XDREFRESH", StringComparison.InvariantCultureIgnoreCase))
            {
                // Enum.TryParse accepts either a member name or a numeric string, and the enum's
                // integer value is sent as lParam.
                if (!string.IsNullOrEmpty(_receivedParam) && Enum.TryParse(_receivedParam, out RalnoRa.Utils.SchedulerRefresh v))
                    NativeMethods.PostMessage(
                       (IntPtr)NativeMethods.HWND_BROADCAST,
                       NativeMethods.XDSPA_REFRESHSCHEDULER,
                       IntPtr.Zero,
                       (IntPtr)(int)v);
            }

            Environment.Exit(0);
        }
        else
        {
            if (_receivedMessage.Equals("XDOPEN", StringComparison.InvariantCultureIgnoreCase))
            {
                if (int.TryParse(_receivedParam, out _receivedUserId))
                {
                    // The startup view exists only on this path, and MainWindow relies on
                    // App.StartupView being set.
                    _startup = new SelteNor.Startup(SelteNor.Utils.Language.StartupActions);
                    base.OnStartup(e);
                }
                else
                {
                    MessageBox.Show(SelteNor.Utils.Language.Translate(19), SelteNor.Utils.Language.Translate(20), MessageBoxButton.OK, MessageBoxImage.Warning);
                    Current.Shutdown();
                    Environment.Exit(0);
                }
            }
            else if (_receivedMessage.Equals("XDCLOSE", StringComparison.InvariantCultureIgnoreCase) ||
                _receivedMessage.Equals("XDREFRESH", StringComparison.InvariantCultureIgnoreCase))
            {
                // With no running instance to receive them, close and refresh have nothing to act
                // on, so this process just ends.
                Current.Shutdown();
                Environment.Exit(0);
            }
            else
            {
                MessageBox.Show(SelteNor.Utils.Language.Translate(1), SelteNor.Utils.Language.Translate(0), MessageBoxButton.OK, MessageBoxImage.Hand);
                Current.Shutdown();
                Environment.Exit(0);
            }
        }
    }

    private void GetArgs()
    {
        string[] args = Environment.GetCommandLineArgs();

        if (args != null)
        {
            if (args.Length > 1)
            {
                _receivedMessage = args[1];
            }
            if (args.Length > 2)
            {
                _receivedParam = args[2];
            }

            if (args.Length > 3)
            {
                for (int i = 3; i < args.Length; i++)
                {
                    // Options from the fourth argument on are accepted only when the named file
                    // exists in ../../cfg, resolved against the current working directory. For
                    // example, "/IniFile=site.ini" splits on '=' so that splitarg[1] is
                    // "site.ini".
                    if (args[i].Contains("/IniFile=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string[] splitarg = args[i].Split('=');
                        if (File.Exists(Path.GetFullPath(Path.Combine("..", "..", "cfg", splitarg[1]))))
                        {
                            Constant.IniFile = splitarg[1];
                        }
                    }
                    else if (args[i].Contains("/LicFile=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string[] splitarg = args[i].Split('=');
                        if (File.Exists(Path.GetFullPath(Path.Combine("..", "..", "cfg", splitarg[1]))))
                        {
                            Constant.LicFile = splitarg[1];
                        }
                    }
                }
            }
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Only the first instance still holds the mutex here, because a second instance cleared
        // the field before exiting.
        if (_instanceMutex != null)
            _instanceMutex.ReleaseMutex();

        base.OnExit(e);
    }
}
