/*
 * Adapts a delegate to the WPF ICommand contract so a binding can invoke it, with an optional
 * predicate deciding whether it may run.
 */
using System;
using System.Windows.Input;

namespace RalnoRa.GC.Utils.NotifyMessage
{
    public class DelegateCommand : ICommand
    {
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        /// <summary>
        /// This form passes a null predicate, so CanExecute reports true for every parameter.
        /// </summary>
        public DelegateCommand(Action<object> execute) : this(execute, null){}

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null) return true;

            return _canExecute(parameter);
        }

        /// <summary>
        /// The parameter is forwarded unchanged; CanExecute is not consulted before running.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public event EventHandler CanExecuteChanged;
    }
}
