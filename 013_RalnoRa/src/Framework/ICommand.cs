using System;

namespace RalnoRa.Framework
{
    /// <summary>
    /// A command of the screens that runs with a parameter of type T (DelegateCommand is the usual one).
    /// </summary>
    public interface ICommand<T>
    {
        event EventHandler CanExecuteChanged;

        bool CanExecute(T parameter);

        void Execute(T parameter);
    }
}
