using System;
using System.Threading.Tasks;
using RalnoRa.Framework;
using RalnoRa.Framework.ParallelWaiting;
using RalnoRa.Utils;

namespace XRest.Util
{
    /// <summary>
    /// Long work run off the screen's thread while a waiting dialog shows a message.
    /// </summary>
    public static class XDActionExtensions
    {
        /// <summary>
        /// Runs the action as a task and returns when it ends, the screen going on drawing
        /// meanwhile (the messages are pumped) and a waiting dialog with the message shown; the
        /// dialog cannot be closed by the operator and is closed when the action ends, failed
        /// or not. An exception of the action is thrown again here.
        /// </summary>
        public static void RunAsTaskWithDialog(this Action action, string message)
        {
            if (action == null)
            {
                return;
            }

            WaitingNotifier waitingNotifier = MessageDispatcher.ShowNotifiableWaitingDialog(new WaitingDialogOptions
            {
                Title = Constant.ApplicationName,
                WaitingMessage = message,
                CanCloseWithEscapeBindKey = false,
                CancelOptions = (false, false, null),
                WaitingWithMessagePump = true
            });

            try
            {
                Task task = Task.Run(action);
                MessagePumpParallelWaiter.WaitFor(task);
                if (task.IsFaulted && task.Exception != null)
                {
                    throw task.Exception.GetBaseException();
                }
            }
            finally
            {
                waitingNotifier?.EndWaiting();
            }
        }
    }
}
