using System;
using System.Threading.Tasks;

namespace RalnoRa.Utils
{
    public static class ActionExtensions
    {
        /// <summary>
        /// Runs the action on another thread and waits for it at most the given time: true when it
        /// finished in time (an exception it throws is raised here).
        /// </summary>
        public static bool WaitForExit(this Action action, int millisecondsTimeout)
        {
            Task task = Task.Run(action);
            if (!task.Wait(millisecondsTimeout))
                return false;
            return true;
        }
    }
}
