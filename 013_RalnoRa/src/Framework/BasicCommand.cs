using System;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A command without parameter: an operation a device offers to the screens (show its settings,
    /// start, stop, cancel).
    /// </summary>
    public class BasicCommand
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
    }
}
