/*
 * Bundles a NotifyMessages content, its AnimatedLocation and a callback for closing, exposing them
 * as read-only properties plus a CloseCommand that runs the callback.
 */
using System;
using System.Windows.Input;

namespace QUAMEVEL.Utils.NotifyMessage
{
    public class NotifyMessageData
    {
        private readonly NotifyMessages _content;
        private readonly AnimatedLocation _location;
        private readonly Action _closedAction;
        private ICommand _closeCommand;

        public NotifyMessageData(NotifyMessages content, AnimatedLocation location, Action closedAction)
        {
            _content = content;
            _location = location;
            _closedAction = closedAction;
        }

        public NotifyMessages Message
        {
            get { return _content; }
        }

        /// <summary>
        /// Command to close this notification
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Created on first read and cached, so every read returns the same command.
                // Executing it calls the stored action, which throws NullReferenceException if the
                // constructor received null.
                return _closeCommand ?? (_closeCommand = new DelegateCommand((_) =>
                {
                    _closedAction.Invoke();
                }));
            }
        }

        public AnimatedLocation Location
        {
            get { return _location; }
        }
    }
}
