using System.ComponentModel;
using System;
using RalnoRa.Framework;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Class that acts as an action to be added to the menus
    /// </summary>
    /// <typeparam name="T">CommandParameter</typeparam>
    public class DelegateCommand<T> : IDisposable, ICommand<T>
    {
        private Action<T> _execute;
        private Func<T, bool> _canExecute;
        private string _id;
        private string _description;
        private string _picture;
        private string _actionKeys;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Command's Id</param>
        /// <param name="execute">Command's execute delegate</param>
        public DelegateCommand(string id, Action<T> execute)
            : this(id, execute, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Command's Id</param>
        /// <param name="execute">Command's execute delegate</param>
        /// <param name="canExecute">Command's canExcute delegate</param>
        public DelegateCommand(string id, Action<T> execute, Func<T, bool> canExecute)
        {
            _id = id;
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Event raised when the can execute condition changes
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// CommandBroker.FindFunction matches this value ignoring case. A command whose value is
        /// null or blank is never found that way.
        /// </summary>
        public string FuncionName { get; set; }

        public string DefaultAction { get; set; }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DelegateCommand()
        {
            // Runs only once nothing references the command. It just drops the handler list.
            this.CanExecuteChanged = null;
        }

        /// <summary>
        /// Exposes the can execute action delegate
        /// </summary>
        public Func<T, bool> CanExecuteDelegate
        {
            get
            {
                return _canExecute;
            }
            set
            {
                _canExecute = value;
            }
        }

        /// <summary>
        /// Execute the activates delegate
        /// </summary>
        /// <param name="parameter">Action parameter</param>
        public void Execute(T parameter)
        {
            // After Dispose, or when built with a null delegate, Execute does nothing.
            if (_execute != null)
            {
                _execute(parameter);
            }
        }

        /// <summary>
        /// Check if command can be executed
        /// </summary>
        /// <param name="parameter">Action parameter</param>
        /// <returns>true if conditions are satisfied</returns>
        public bool CanExecute(T parameter)
        {
            // The canExecute delegate is only consulted when IsWindowsVersionAboveWin7 returns
            // true. Otherwise every command reports that it can run, and a null delegate also
            // means it can run.
            if (DelegateCommand<T>.IsWindowsVersionAboveWin7())
            {
                return _canExecute == null ? true : _canExecute(parameter);
            }

            return true;
        }

        /// <summary>
        /// This should be called every time the can execute condition values are changed 
        /// to force the re-validation of the commands (including the ones in the Skins)
        /// </summary>
        internal void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Handlers run synchronously on the calling thread, before this method returns.
                CanExecuteChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Exposes the Id property
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Exposes the Description property
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Exposes the Picture property
        /// </summary>
        public string Picture
        {
            get
            {
                return _picture;
            }
            set
            {
                _picture = value;
            }
        }

        public string ActionKeys
        {
            get
            {
                return _actionKeys;
            }
            set
            {
                _actionKeys = value;
            }
        }

        /// <summary>
        /// Get the O.S. version of the user
        /// </summary>
        /// <returns>Return the O.S of the User</returns>
        internal string GetOSVersion()
        {
            // Any platform or version not listed below stays "Unknown".
            string OS = "Unknown";
            PlatformID platformID = Environment.OSVersion.Platform;
            switch (platformID)
            {
                case PlatformID.Win32S:
                    OS = "Windows 3.1";
                    break;
                case PlatformID.Win32Windows:
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0:
                            OS = "Windows 95";
                            break;
                        case 10:
                            if (Environment.OSVersion.Version.Revision.ToString() == "2222A")
                                OS = "Windows 98 Second Edition";
                            else
                                OS = "Windows 98";
                            break;
                        case 90:
                            OS = "Windows ME";
                            break;
                    }
                    break;
                case PlatformID.Win32NT:
                    switch (Environment.OSVersion.Version.Major)
                    {
                        case 3:
                            OS = "Windows NT 3.51";
                            break;
                        case 4:
                            OS = "Windows NT 4.0";
                            break;
                        case 5:
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    OS = "Windows 2000";
                                    break;
                                case 1:
                                    OS = "Windows XP";
                                    break;
                                case 2:
                                    OS = "Windows 2003";
                                    break;
                            }
                            break;
                        case 6:
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    OS = "Windows Vista";
                                    break;
                                case 1:
                                    OS = "Windows 2008";
                                    break;
                                case 2:
                                    OS = "Windows 7";
                                    break;
                            }
                            break;
                    }
                    break;
                case PlatformID.WinCE:
                    OS = "Windows CE";
                    break;
                case PlatformID.Unix:
                    OS = "Unix";
                    break;
            }
            return OS;
        }


        /// <summary>
        /// Check if the User O.S. version is above or equal to Windows7
        /// </summary>
        /// <returns>Return if User O.S. is Windows7 or above</returns>
        public static Boolean IsWindowsVersionAboveWin7()
        {
            // Needs major above 6, or major 6 with minor 2 or higher. For example, version 6.2 gives true
            // and 6.1 gives false.
            if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && !(Environment.OSVersion.Version.Minor < 2)))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Afterwards Execute does nothing and CanExecute returns true. Disposing does not remove
        /// the command from CommandBroker.
        /// </summary>
        public void Dispose()
        {
            this.CanExecuteChanged = null;
            _execute = null;
            _canExecute = null;
        }
    }
}
