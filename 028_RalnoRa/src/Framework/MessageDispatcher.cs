using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Static entry point for all dialogs, backed by a single IMessageDispatcher that the
    /// application assigns. Until one is set, every call shows nothing and returns a neutral value:
    /// MessageResult.None, false, "" or null.
    /// </summary>
    public static class MessageDispatcher
    {
        private static IMessageDispatcher _dispatcher;
        public static IMessageDispatcher Dispatcher
        {
            get { return _dispatcher; }
            set { _dispatcher = value; }
        }

        /// <summary>
        /// None means no dialog was shown, not that the user chose something. Callers should not
        /// read it as an answer.
        /// </summary>
        public static MessageResult Show(string messageBoxText)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return MessageDispatcher._dispatcher.Show(messageBoxText);
            }

            return MessageResult.None;
        }
        public static MessageResult Show(string messageBoxText, string caption)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return MessageDispatcher._dispatcher.Show(messageBoxText, caption);
            }

            return MessageResult.None;
        }
        public static MessageResult Show(string messageBoxText, string caption, MessageButton button)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return MessageDispatcher._dispatcher.Show(messageBoxText, caption, button);
            }

            return MessageResult.None;
        }
        public static MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return MessageDispatcher._dispatcher.Show(messageBoxText, caption, button, icon);
            }

            return MessageResult.None;
        }

        public static MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return MessageDispatcher._dispatcher.Show(messageBoxText, caption, button, icon, defaultResult);
            }

            return MessageResult.None;
        }

        public static MessageResult ShowWin8Style(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return MessageDispatcher._dispatcher.ShowWin8Style(messageBoxText, caption, button, icon, defaultResult);
            }

            return MessageResult.None;
        }

        /// <summary>
        /// When a user is logged on, this overload shows the message only if that user's
        /// ShowInfoMessages preference is on. With no user logged on, it always shows the message,
        /// provided a dispatcher is set.
        /// </summary>
        public static void ViewMessage(string title, string description)
        {
            if (SystemSettings.CurrentUser != null)
            {
                if (SystemSettings.CurrentUser.Preferences.ShowInfoMessages && MessageDispatcher._dispatcher != null)
                {
                    _dispatcher.ViewMessage(title, description);
                }
            }
            else
            {
                if (MessageDispatcher._dispatcher != null)
                {
                    _dispatcher.ViewMessage(title, description);
                }
            }
        }

        /// <summary>
        /// This overload and the next ignore the ShowInfoMessages preference.
        /// </summary>
        public static void ViewMessage(ViewMessageImage icon, string title, string description)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                _dispatcher.ViewMessage(icon, title, description);
            }
        }

        public static void ViewMessage(string title, string description, string hyperLink, DelegateCommand<CommandParameter> delegateCommand, ViewMessageImage icon)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                _dispatcher.ViewMessage(title, description, hyperLink, delegateCommand, icon);
            }
        }

        /// <summary>
        /// With no dispatcher set the check returns false, so the protected function is refused
        /// rather than allowed.
        /// </summary>
        public static bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox = true)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ValidateFunctionPassword(title, description, password, usePasswordBox);
            }

            return false;
        }

        /// <summary>
        /// An empty result also covers the case where no dispatcher is set.
        /// </summary>
        public static string ValidatePassword(string title, string description)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ValidatePassword(title, description);
            }

            return "";
        }

        public static MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, MessageButton button, ViewMessageImage icon)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ShowMessageList<T>(messageBoxText, caption, listDetails, button, icon);
            }

            return MessageResult.None;
        }
        public static MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ShowMessageList<T>(messageBoxText, caption, listDetails);
            }

            return MessageResult.None;
        }

        /// <summary>
        /// Returns null when no dispatcher is set, so callers must handle a null option.
        /// </summary>
        public static MessageOption ShowOptionsMessage(bool allowCancel, string title, string caption, string message, List<MessageOption> options, MessageOption selected = null)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ShowOptionsMessage(allowCancel, title, caption, message, options, selected);
            }

            return null;
        }

        public static List<MessageMultipleOption> ShowMultipleOptionsMessage(bool allowCancel, string title, string caption, List<MessageMultipleOption> options)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ShowMultipleOptionsMessage(allowCancel, title, caption, options);
            }

            return null;
        }

        /// <summary>
        /// Returns null when no dispatcher is set. Callers must check for null before cancelling or
        /// disposing the source.
        /// </summary>
        public static CancellationTokenSource ShowWaitingDialog(string caption = null)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ShowWaitingDialog(caption);
            }

            return null;
        }
    }
}
