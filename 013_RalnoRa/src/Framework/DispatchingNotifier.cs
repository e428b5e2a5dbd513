namespace RalnoRa.Framework
{
    using System;
    using System.Threading;

    /// <summary>
    /// A base notifier that dispatches invokes to if needed different thread.
    /// </summary>
    public abstract class DispatchingNotifier
    {
        public SynchronizationContext SyncContext { protected get; set; }

        /// <summary>
        /// Execute the delegate action and if needed dispatch the call with a given <see cref="SyncContext"/>
        /// </summary>
        protected void ExecuteActionAndPostIfNeeded(Action action)
        {
            if (action == null)
            {
                return;
            }

            // Runs inline when no context is set or the caller is already on it.
            if (!ShouldPostAction())
            {
                action();
                return;
            }

            // Runs asynchronously on the target context, so exceptions thrown by the action do not
            // reach this caller.
            SyncContext.Post(_ => action(), null);
        }

        protected void ExecuteActionAndPostIfNeeded<T>(Action<T> action, T value)
        {
            if (action == null)
            {
                return;
            }

            // Wraps the call so the value is captured now even if the action runs later.
            this.ExecuteActionAndPostIfNeeded(() => action(value));
        }

        private bool ShouldPostAction()
        {
            // Compares context instances by reference, so a different instance on the same thread
            // still posts.
            return this.SyncContext != null && this.SyncContext != SynchronizationContext.Current;
        }
    }
}
