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
