using System;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A command without parameter: an operation a device offers to the screens (show its settings,
    /// start, stop, cancel), also as the command of a POS screen's button.
    /// </summary>
    public class BasicCommand : System.Windows.Input.ICommand
    {
        private readonly Action _action;
        private readonly Func<bool> _canExecute;

        public BasicCommand(Action action) : this(action, null)
        {
        }

        public BasicCommand(Action action, Func<bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute()
        {
            return _action != null && (_canExecute == null || _canExecute());
        }

        public void Execute(object parameter = null)
        {
            if (CanExecute())
            {
                _action();
            }
        }

        bool System.Windows.Input.ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        /// <summary>Never raised: whether the command can run is asked each time.</summary>
        event EventHandler System.Windows.Input.ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
