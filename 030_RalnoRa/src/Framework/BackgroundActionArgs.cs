/*
 * Event payloads that report progress through a queue of background actions: an abstract base
 * exposes position, total and an optional text, with one concrete type for an action starting and
 * one for an action finishing.
 */
namespace RalnoRa.Framework
{
    using System;

    /// <summary>
    /// Description defaults to null and only the started variant overrides it, so handlers of
    /// completed events never get a text.
    /// </summary>
    public abstract class BackgroundActionArgs : EventArgs
    {
        protected BackgroundActionArgs()
        {
        }

        public virtual string Description
        {
            get { return null; }
        }

        public abstract int CurrentActionIndex { get;}

        public abstract int ActionCount { get; }
    }


    public class BackgroundActionCompletedArgs : BackgroundActionArgs
    {
        private int _actionCount;
        private int _currentActionIndex;

        /// <summary>
        /// The worker passes the finished action's zero-based position plus one, so the index reads
        /// as the number of actions done: the third of five actions arrives as index 3, count 5.
        /// </summary>
        internal BackgroundActionCompletedArgs(int index, int count)
        {
            this._currentActionIndex = index;
            this._actionCount = count;
        }

        public override int CurrentActionIndex
        {
            get { return _currentActionIndex; }
        }

        public override int ActionCount
        {
            get { return _actionCount; }
        }
    }

    public class BackgroundActionStartedArgs : BackgroundActionArgs
    {
        private int _actionCount;
        private int _currentActionIndex;
        private string _description;

        /// <summary>
        /// Public entry for a bare message: index and count are both 0, so the event carries no
        /// position, and a ratio built from it would divide by zero.
        /// </summary>
        public BackgroundActionStartedArgs(string description) : this(0, description, 0)
        {
        }

        /// <summary>
        /// The worker passes the zero-based position of the action about to run, so the third of
        /// five arrives as index 2, count 5.
        /// </summary>
        internal BackgroundActionStartedArgs(int index, string description, int count)
        {
            this._currentActionIndex = index;
            this._description = description;
            this._actionCount = count;
        }

        public override int CurrentActionIndex
        {
            get { return _currentActionIndex; }
        }

        public override string Description
        {
            get { return _description; }
        }

        public override int ActionCount
        {
            get { return _actionCount; }
        }
    }
}
