/*
 * Runs a two-stage startup splash on its own UI threads: a placeholder window appears at once,
 * then the real startup view replaces it at the same position. The real view loads only after both
 * the placeholder's load animation has finished and Start has been called, in either order. On
 * login, or when the real view closes without a true result, MainThread is signalled so a waiting
 * caller can read Result and IsLoggedIn. Dispose aborts the sequence and shuts both dispatchers
 * down.
 */
using System;
using System.Threading;
using System.Windows;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC
{
    public class StartUp : IDisposable
    {
        private Views.StartupFakeView _fakeview;
        private StartupView _view;
        /// <summary>
        /// Handshake flag: whichever of the load-animation handler and Start runs first sets it,
        /// and the second one sees true and loads the real view, so it loads once.
        /// </summary>
        private bool _canLoadView;
        private readonly object _canLoadViewLock = new object();
        private bool _result;
        private bool _isLoggedIn;
        private bool _fromLauncher;
        private bool _aborted;
        private AutoResetEvent _mainThread = new AutoResetEvent(false);

        public AutoResetEvent MainThread
        {
            get { return _mainThread; }
        }

        public StartupView View
        {
            get { return _view; }
        }

        public bool Result
        {
            get { return _result; }
        }

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
        }

        public bool Aborted
        {
            get { return _aborted; }
        }

        public StartUp()
        {
            // A foreground STA thread with its own dispatcher hosts the placeholder, so it keeps
            // the process alive and stays responsive while the caller's thread works.
            var t = new Thread(() =>
            {
                 _fakeview = new Views.StartupFakeView();
                 _fakeview.WindowLoaded.Completed += (a, b) =>
                 {
                     bool canLoad;
                     lock (_canLoadViewLock)
                     {
                         canLoad = _canLoadView;
                         _canLoadView = true;
                     }

                     if (canLoad)
                     {
                         loadView();
                     }
                 };

                 if (!_aborted)
                 {
                     // Closing the placeholder without a true dialog result, which the real view's
                     // fade-in sets, kills the whole process unless Dispose has aborted startup.
                     if (_fakeview.ShowDialog() != true && !_aborted)
                     {
                         System.Diagnostics.Process.GetCurrentProcess().Kill();
                     }
                     else
                     {
                         _fakeview = null;
                     }
                 }
             })
             {
                 IsBackground = false,
                 Priority = ThreadPriority.Highest,
             };

            t.SetApartmentState(ApartmentState.STA);
            t.Start();
        }

        public void ShowUpdatingMsg()
        {
            _fakeview.Dispatcher.Invoke(() =>
                {
                    _fakeview.ShowUpdatingMsg();
                }
            );
        }

        public void SetFromLauncher()
        {
            _fromLauncher = true;
        }

        public void Start()
        {
            bool canLoad;
            lock (_canLoadViewLock)
            {
                canLoad = _canLoadView;
                _canLoadView = true;
            }

            if (canLoad)
            {
                // Runs on the placeholder's thread, since loadView reads its Top and Left.
                _fakeview.Dispatcher.Invoke(() =>
                {
                     loadView();
                });
            }
        }

        private void loadView()
        {
            // The position is copied beforehand because the new thread may not touch the
            // placeholder window directly.
            var startPosition = new Position { Top = _fakeview.Top, Left = _fakeview.Left };

            var t = new Thread(() =>
             {
                 _view = new StartupView();
                 _view.Top = startPosition.Top;
                 _view.Left = startPosition.Left;

                 _view.FadeInAnimation.Completed += (a, b) =>
                 {
                     if (!_aborted)
                     {
                         if (_fakeview != null)
                         {
                             _fakeview.Dispatcher.Invoke(() =>
                             {
                                 _fakeview.DialogResult = true;
                             });
                         }

                         // The message box is skipped under a debugger or when SetFromLauncher was
                         // called.
                         if (!System.Diagnostics.Debugger.IsAttached && !_fromLauncher)
                         {
                             MessageBox.Show(Language.Translate(45464), Language.Translate(32275));
                         }
                     }
                 };
                 _view.LoggedInAnimation.Completed += (a, b) =>
                 {
                     _isLoggedIn = true;
                     _result = true;
                     _mainThread.Set();
                 };
                 

                 if (!_aborted)
                 {
                     _result = _view.ShowDialog() == true;
                 }
                 _view = null;

                 // When the dialog does not return true the waiter is released here with Result
                 // false; a true result relies on the login-animation handler having signalled.
                 if (!_aborted && !_result)
                 {
                     _mainThread.Set();
                 }
             })
             {
                 IsBackground = false,
                 Priority = ThreadPriority.Highest,
             };

            t.SetApartmentState(ApartmentState.STA);

            if (!_aborted)
            {
                t.Start();
            }
        }

        public void Dispose()
        {
            // Setting _aborted first stops pending ShowDialog calls and the process kill;
            // InvokeShutdown then ends each window's dispatcher thread.
            _aborted = true;
            _canLoadView = false;

            if (_mainThread != null)
            {
                _mainThread.Dispose();
                _mainThread = null;
            }

            if (_fakeview != null)
            {
                _fakeview.Dispatcher.InvokeShutdown();
                _fakeview = null;
            }
            if (_view != null)
            {
                _view.Dispatcher.InvokeShutdown();
                _view = null;
            }
        }

        private class Position
        {
            public double Top { get; set; }
            public double Left { get; set; }
        }
    }
}
