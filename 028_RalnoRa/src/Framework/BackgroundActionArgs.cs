using System;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Base class for all BackgroundWorker EventArgs
    /// </summary>
    public abstract class BackgroundActionArgs : EventArgs
    {
        /// <summary>
        /// Gets the current action index.
        /// </summary>
        /// <value>The index of the current action.</value>
        public abstract int CurrentActionIndex { get; }
        /// <summary>
        /// Gets the action count.
        /// </summary>
        /// <value>The action count.</value>
        public abstract int ActionCount { get; }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public virtual string Description
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Contains event data for <c>BackgroundActionCompleted</c> event
    /// </summary>
    public class BackgroundActionCompletedArgs : BackgroundActionArgs
    {
        /// <summary>
        /// Index and count are fixed at construction.
        /// </summary>
        private int _currentActionIndex;
        private int _actionCount;
        internal BackgroundActionCompletedArgs(int index, int count)
            : base()
        {
            // Index is one-based for completion events: the number of actions finished so far.
            _currentActionIndex = index;
            _actionCount = count;
        }
        /// <summary>
        /// Gets the current action index.
        /// </summary>
        /// <value>The index of the current action.</value>
        public override int CurrentActionIndex
        {
            get { return _currentActionIndex; }
        }
        /// <summary>
        /// Gets the action count.
        /// </summary>
        /// <value>The action count.</value>
        public override int ActionCount
        {
            get { return _actionCount; }
        }
    }
    /// <summary>
    /// Contains event data for <c>BackgroundActionStarted</c> event
    /// </summary>
    public class BackgroundActionStartedArgs : BackgroundActionArgs
    {
        private int _currentActionIndex;
        private string _description;
        private int _actionCount;
        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundActionStartedArgs"/> class.
        /// </summary>
        /// <param name="description">The description.</param>
        public BackgroundActionStartedArgs(string description)
            : this(0, description, 0)
        {
        }
        internal BackgroundActionStartedArgs(int index, string description, int count)
            : base()
        {
            // Index is zero-based for start events: the position of the action about to run.
            _currentActionIndex = index;
            _description = description;
            _actionCount = count;
        }
        /// <summary>
        /// Gets the current action index.
        /// </summary>
        /// <value>The index of the current action.</value>
        public override int CurrentActionIndex
        {
            get { return _currentActionIndex; }
        }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get { return _description; }
        }
        /// <summary>
        /// Gets the action count.
        /// </summary>
        /// <value>The action count.</value>
        public override int ActionCount
        {
            get { return _actionCount; }
        }
    }
}
