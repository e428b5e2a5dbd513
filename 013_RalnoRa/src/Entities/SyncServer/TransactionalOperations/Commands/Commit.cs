using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations.Commands
{
    /// <summary>
    /// Closes the running transaction on the server terminal, letting the next one in. The reply
    /// carries the command back with Result true.
    /// </summary>
    public class Commit : ICommandWithResult<bool>
    {
        public event EventHandler CanExecuteChanged;

        public bool Result { get; set; } = true;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Result = true;
        }
    }
}
