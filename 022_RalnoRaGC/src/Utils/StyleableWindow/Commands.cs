using System;
using System.Windows;
using System.Windows.Input;

namespace RalnoRa.GC.Utils.StyleableWindow
{
    /// <summary>
    /// Command will close the window if executed.
    /// </summary>
    public class WindowCloseCommand : ICommand
    {
        /// <summary>
        /// Is always true.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Closes the window as argument.
        /// </summary>
        /// <param name="parameter">Is a <see cref="Window"/>.</param>
        public void Execute(object parameter)
        {
            if (parameter is Window window)
            {
                window.Close();
            }
        }
    }

    /// <summary>
    /// Command will maximize the window if executed.
    /// </summary>
    public class WindowMaximizeCommand : ICommand
    {
        /// <summary>
        /// Is always true.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Restores or maximizes the window as argument.
        /// </summary>
        /// <param name="parameter">Is a <see cref="Window"/>.</param>
        public void Execute(object parameter)
        {
            if (parameter is Window window)
            {
                if (window.WindowState == WindowState.Maximized)
                {
                    window.WindowState = WindowState.Normal;
                }
                else
                {
                    window.WindowState = WindowState.Maximized;
                }
            }
        }
    }

    /// <summary>
    /// Command will minimize the window if executed.
    /// </summary>
    public class WindowMinimizeCommand : ICommand
    {
        /// <summary>
        /// Is always true.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Minimizes the window as argument.
        /// </summary>
        /// <param name="parameter">Is a <see cref="Window"/>.</param>
        public void Execute(object parameter)
        {
            if (parameter is Window window)
            {
                window.WindowState = WindowState.Minimized;
            }
        }
    }

    /// <summary>
    /// Command will restore the window if executed.
    /// </summary>
    public class WindowRestoreCommand : ICommand
    {
        /// <summary>
        /// Is always true.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Restores the window as argument.
        /// </summary>
        /// <param name="parameter">Is a <see cref="Window"/>.</param>
        public void Execute(object parameter)
        {
            if (parameter is Window window)
            {
                window.WindowState = WindowState.Normal;
            }
        }
    }
}
