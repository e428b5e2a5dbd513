/*
 * Static front for a single IMessageDispatcher that the UI sets through Dispatcher. Most calls
 * forward to it when one is set and otherwise return a neutral value (MessageResult.None, null,
 * false or an empty string) without showing anything, so callers must handle those values. The
 * extended waiting dialogs are used only when the dispatcher also implements
 * IExtendedWaitingDialog. Notify maps a MessageImage to a ViewMessageImage and shows it as a view
 * message that does not wait for an answer.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace RalnoRa.Framework
{
    public static class MessageDispatcher
    {
        /// <summary>
        /// One dispatcher is shared by all callers, and the last one assigned gets every call.
        /// Setting it to null brings back the fallback values.
        /// </summary>
        private static IMessageDispatcher _dispatcher;
        public static IMessageDispatcher Dispatcher
        {
            get { return _dispatcher; }
            set { _dispatcher = value; }
        }

        /// <summary>
        /// With no dispatcher, the result is None, so a caller testing for OK or Yes sees neither.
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
        public static MessageResult Show(string messageBoxText, string caption, MessageImage icon)
        {
            // Supplies the OK button, so the call lands on the four-argument overload and its null
            // check.
            return Show(messageBoxText, caption, MessageButton.OK, icon);
        }
        public static MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return MessageDispatcher._dispatcher.Show(messageBoxText, caption, button, icon);
            }

            return MessageResult.None;
        }

        /// <summary>
        /// defaultResult is passed through unchanged. The fallback is still None, not
        /// defaultResult.
        /// </summary>
        public static MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return MessageDispatcher._dispatcher.Show(messageBoxText, caption, button, icon, defaultResult);
            }

            return MessageResult.None;
        }

        /// <summary>The message in the window of the point of sale's style, with no default answer.</summary>
        public static MessageResult ShowWin8Style(string text, string caption, MessageButton messageButton, MessageImage messageIcon)
        {
            // Goes through the full overload with None as the default answer.
            return ShowWin8Style(text, caption, messageButton, messageIcon, MessageResult.None);
        }

        public static MessageResult ShowWin8Style(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return MessageDispatcher._dispatcher.ShowWin8Style(messageBoxText, caption, button, icon, defaultResult);
            }

            return MessageResult.None;
        }

        public static void ViewMessage(string title, string description)
        {
            // With a user logged in, the message is shown only if that user's ShowInfoMessages
            // preference is on. With no current user, it is shown whenever a dispatcher exists.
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
        /// Unlike the two-argument overload, this one does not check the user's preference.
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
        /// Without a dispatcher the answer is false, so the password counts as not validated.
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
        /// Returns an empty string when no dispatcher is set.
        /// </summary>
        public static string ValidatePassword(string title, string description)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ValidatePassword(title, description);
            }

            return "";
        }

        /// <summary>
        /// Null also when no dispatcher is set.
        /// </summary>
        public static T FindEntity<T>(List<T> list, List<Column> columns = null, string title = null) where T : class
        {
            // Also null when the dispatcher finds nothing.
            return _dispatcher?.FindEntity(list, columns, title);
        }

        public static MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, MessageButton button, ViewMessageImage icon)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ShowMessageList<T>(messageBoxText, caption, listDetails, button, icon);
            }

            return MessageResult.None;
        }
        /// <summary>
        /// isExpanded defaults to false and is passed on as given.
        /// </summary>
        public static MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, System.Collections.ObjectModel.ObservableCollection<Column> columns, MessageButton button, ViewMessageImage icon, bool isExpanded = false)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ShowMessageList<T>(messageBoxText, caption, listDetails, columns, button, icon, isExpanded);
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
        /// Null when no dispatcher is set; callers must check before use.
        /// </summary>
        public static MessageOption ShowOptionsMessage(bool allowCancel, string title, string caption, string message, List<MessageOption> options, MessageOption selected = null)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ShowOptionsMessage(allowCancel, title, caption, message, options, selected);
            }

            return null;
        }

        /// <summary>
        /// The same choice for a list of a MessageOption kind; the chosen option comes back as that kind.
        /// </summary>
        public static T ShowOptionsMessage<T>(bool allowCancel, string title, string caption, string message, List<T> options, T selected = null) where T : MessageOption
        {
            // options is copied into a new List of MessageOption before any dispatcher check, so a
            // null list throws even when no dispatcher is set. The answer is cast back with as,
            // which gives null when the result is null or not of type T.
            return ShowOptionsMessage(allowCancel, title, caption, message, options.ConvertAll(x => (MessageOption)x), selected) as T;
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
        /// Null without a dispatcher, so callers must null-check before cancelling or disposing.
        /// </summary>
        public static CancellationTokenSource ShowWaitingDialog(string caption = null, bool cancelAvailable = true)
        {
            if (MessageDispatcher._dispatcher != null)
            {
                return _dispatcher.ShowWaitingDialog(caption, cancelAvailable);
            }

            return null;
        }

        /// <summary>
        /// A waiting dialog whose cancellation (by the user's cancel button, or when the caller
        /// cancels the returned source to close it) runs cancelOperation once. Null, and nothing
        /// registered, when no dispatcher is set.
        /// </summary>
        public static CancellationTokenSource ShowWaitingDialogWithCancelOp(System.Action cancelOperation, string caption = null, bool cancelAvailable = true)
        {
            CancellationTokenSource source = ShowWaitingDialog(caption, cancelAvailable);
            if (source != null && cancelOperation != null)
            {
                // Token.Register runs the callback when the source is cancelled, or at once if it
                // is already cancelled.
                source.Token.Register(cancelOperation);
            }
            return source;
        }

        /// <summary>
        /// A waiting dialog with the given options, when the dispatcher offers one; null otherwise.
        /// </summary>
        public static CancellationTokenSource ShowWaitingWithOptions(WaitingDialogOptions options)
        {
            // A dispatcher that lacks the extended interface gives null, just as when no
            // dispatcher is set.
            Interfaces.IExtendedWaitingDialog extended = _dispatcher as Interfaces.IExtendedWaitingDialog;
            return extended == null ? null : extended.ShowWaitingWithOptions(options);
        }

        /// <summary>
        /// A waiting dialog the caller can update (message, title, cancel button) and close; when the
        /// dispatcher shows none, a notifier that is not shown, so the caller's updates do nothing.
        /// </summary>
        public static WaitingNotifier ShowNotifiableWaitingDialog(WaitingDialogOptions options)
        {
            Interfaces.IExtendedWaitingDialog extended = _dispatcher as Interfaces.IExtendedWaitingDialog;
            // Falls back to a new WaitingNotifier, so callers never get null and can call its
            // members unchecked.
            return extended?.ShowNotifiableWaitingDialog(options) ?? new WaitingNotifier();
        }

        /// <summary>
        /// Asks for the items' values (see IMessageDispatcher.RequestData); false when no dispatcher is
        /// set.
        /// </summary>
        public static bool RequestData(string title, int width, int height, params Utils.BaseRequestItem[] values)
        {
            // Short-circuits, so the dispatcher is not asked when it is null.
            return _dispatcher != null && _dispatcher.RequestData(title, width, height, values);
        }

        public static bool RequestData(string title, params Utils.BaseRequestItem[] values)
        {
            // Passes 0 for both width and height.
            return RequestData(title, 0, 0, values);
        }

        public static string ShowSaveFile(string folderPath, string fileName, string ext)
        {
            return _dispatcher == null ? null : _dispatcher.ShowSaveFile(folderPath, fileName, ext);
        }

        /// <summary>
        /// Tells the user something without stopping the work: the notification is shown as a message
        /// that does not wait for an answer.
        /// </summary>
        public static void Notify(string title, string message, MessageImage image, NotificationTarget target, int timeoutSeconds = 0)
        {
            // Goes through the three-argument ViewMessage, so no user preference is checked and
            // nothing shows without a dispatcher. target and timeoutSeconds are not passed on.
            ViewMessage(ToViewMessageImage(image), title, message);
        }

        /// <summary>A notification of information to this terminal.</summary>
        public static void Notify(string title, string message)
        {
            Notify(title, message, MessageImage.Information, NotificationTarget.Terminal);
        }

        /// <summary>
        /// Error becomes Critical, while Warning and Question keep their names. Any other value,
        /// Information included, becomes Information.
        /// </summary>
        private static ViewMessageImage ToViewMessageImage(MessageImage image)
        {
            switch (image)
            {
                case MessageImage.Error:
                    return ViewMessageImage.Critical;
                case MessageImage.Warning:
                    return ViewMessageImage.Warning;
                case MessageImage.Question:
                    return ViewMessageImage.Question;
                default:
                    return ViewMessageImage.Information;
            }
        }
    }
}
