using System;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Adapts a framework ICommand&lt;T&gt; to WPF. The parameter is cast to T, so a parameter of
    /// another type throws. CanExecuteChanged is raised both for the source's own changes and for
    /// every CommandManager requery.
    /// </summary>
    public class CommandWrapper<T>: System.Windows.Input.ICommand
    {
        private RalnoRa.Framework.ICommand<T> _source;

        /// <summary>
        /// Unhooks from the source and from the static RequerySuggested event.
        /// </summary>
        ~CommandWrapper()
        {
            if (_source != null)
            {
                _source.CanExecuteChanged -= OnSource_CanExecuteChanged;
                _source = null;
            }
            System.Windows.Input.CommandManager.RequerySuggested -= OnCommandManager_RequerySuggested;
        }

        public CommandWrapper(RalnoRa.Framework.ICommand<T> source)
		{
            _source = source;
			_source.CanExecuteChanged += OnSource_CanExecuteChanged;
            System.Windows.Input.CommandManager.RequerySuggested += OnCommandManager_RequerySuggested;
		}

       #region ICommand Members

        public bool CanExecute(object parameter)
		{
			return _source.CanExecute((T)parameter);
			
		}
		
		public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
		{
            // The wait cursor is disposed even if Execute throws.
            using (new WaitCursor())
            {
                _source.Execute((T)parameter);
            }
		}

        #endregion

        private void OnSource_CanExecuteChanged(object sender, EventArgs args)
		{
            this.CanExecuteChanged?.Invoke(sender, args);
		}

        private void OnCommandManager_RequerySuggested(object sender, EventArgs args)
        {
            // Any exception during notification, including when there is no subscriber, is
            // discarded.
            try
            {
                this.CanExecuteChanged.Invoke(sender, args);
            }
            catch
            {
            }
        }
	}
}

namespace RalnoRa.GC.Utils
{
    using RalnoRa.Framework;

    /// <summary>
    /// The WPF command of a ribbon button or a screen button: a framework command given directly, or
    /// the one the CommandBroker holds under the button's command id (among a view's commands when a
    /// view id is given), looked up each time so that a command registered after the ribbon was
    /// built is found. Without a command the button is disabled.
    /// </summary>
    public class CommandWrapper : System.Windows.Input.ICommand
    {
        private readonly DelegateCommand<CommandParameter> _source;
        private readonly string _commandId;
        private readonly string _viewId;

        public CommandWrapper(DelegateCommand<CommandParameter> source)
        {
            _source = source;
        }

        public CommandWrapper(string commandId)
        {
            _commandId = commandId;
        }

        /// <param name="viewName">The caption of the view the button belongs to.</param>
        public CommandWrapper(string commandId, string viewId, string viewName)
        {
            _commandId = commandId;
            _viewId = viewId;
        }

        /// <summary>The id the command is looked up by; null when it was given directly.</summary>
        public string CommandId
        {
            get { return _commandId; }
        }

        private DelegateCommand<CommandParameter> Source
        {
            get { return _source ?? (_viewId == null ? CommandBroker.Command(_commandId) : CommandBroker.Command(_commandId, _viewId)); }
        }

        public event EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            var command = Source;
            return command != null && command.CanExecute(parameter as CommandParameter);
        }

        public void Execute(object parameter)
        {
            var command = Source;
            if (command == null)
                return;
            using (new WaitCursor())
            {
                command.Execute(parameter as CommandParameter);
            }
        }
    }
}
