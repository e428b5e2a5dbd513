using System;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations.Client
{
    /// <summary>
    /// Rebuilds the command a transactional message or reply carries: Command holds it as JSON and
    /// CommandType names its type.
    /// </summary>
    public static class TransactionalOperationCommandFactory
    {
        public static ICommand GetCommand(ITransactionalOperationMessage message)
        {
            return (ICommand)Deserialize(message.Command, message.CommandType);
        }

        public static ICommandWithResult<R> GetCommand<R>(ITransactionalOperationMessage message)
        {
            return (ICommandWithResult<R>)Deserialize(message.Command, message.CommandType);
        }

        public static ICommandWithResult<R> GetCommand<R>(ITransactionalOperationMessageResponse response)
        {
            return (ICommandWithResult<R>)Deserialize(response.Command, response.CommandType);
        }

        private static object Deserialize(string command, string commandType)
        {
            var type = Type.GetType(commandType)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(commandType)).FirstOrDefault(t => t != null);
            if (type == null) {
                throw new InvalidOperationException("Unknown command " + commandType);
            }
            return JsonConvert.DeserializeObject(command, type);
        }
    }
}
