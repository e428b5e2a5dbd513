/*
 * Adapts a DelegateCommand<CommandParameter> to a plain ICommand that carries a fixed parameter
 * chosen when the adapter is built. Execute and CanExecute ignore the argument WPF passes in. They
 * wrap the stored value as ExtraData of a new CommandParameter and forward it. CanExecuteChanged
 * from the wrapped command is re-raised with the adapter as sender.
 */
using System;
using System.Windows.Input;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils
{
    public class DelegateCommandConverter : ICommand
    {
        private object _parameter;
        private DelegateCommand<CommandParameter> _command;

        public DelegateCommandConverter(DelegateCommand<CommandParameter> command, object parameter)
        {
            _command = command;
            _parameter = parameter;
            _command.CanExecuteChanged += OnCommandCanExecuteChanged;
        }
        ~DelegateCommandConverter()
        {
            _command.CanExecuteChanged -= OnCommandCanExecuteChanged;
        }
        public DelegateCommand<CommandParameter> DelegateCommand => _command;

        /// <summary>
        /// The incoming parameter is unused: each query builds a fresh CommandParameter carrying
        /// only the value given to the constructor.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            var command = new CommandParameter("DelegateCommandConverter") { ExtraData = _parameter };
            return _command.CanExecute(command);
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Re-raises the inner command's notification so that controls bound to this adapter
        /// re-query CanExecute.
        /// </summary>
        private void OnCommandCanExecuteChanged(object sender, EventArgs e)
        {
            CanExecuteChanged?.Invoke(this, e);
        }

        public void Execute(object parameter)
        {
            var command = new CommandParameter("DelegateCommandConverter") { ExtraData = _parameter };
            _command.Execute(command);
        }
    }
}
