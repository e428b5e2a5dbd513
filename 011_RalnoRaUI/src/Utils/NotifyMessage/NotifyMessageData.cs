/*
 * Holds the data for one notification: the message, its animated position and a close callback,
 * plus a command a view can bind to in order to close it.
 */
using System;
using System.Windows.Input;

namespace RalnoRa.GC.Utils.NotifyMessage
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
            get { return _content;}
        }

        public ICommand CloseCommand
        {
            get
            {
                // Built on first read and cached, so every read returns the same command; its
                // parameter is ignored and it only runs the close callback given to the
                // constructor.
                return _closeCommand ?? (_closeCommand =
                           new DelegateCommand(_ => { _closedAction(); }));
            }
        }

        public AnimatedLocation Location
        {
            get { return _location; }
        }
    }
}
