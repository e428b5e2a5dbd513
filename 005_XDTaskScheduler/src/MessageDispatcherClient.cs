/*
 * Implements IMessageDispatcher with members that show nothing and ask nothing. Every Show,
 * ShowMessageList and ShowWin8Style call returns MessageResult.None, and the void members do
 * nothing. The questions come back as false, null, an empty string or an empty list. Code that
 * receives this client gets these fixed answers in place of any user reply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XDTaskScheduler
{
    public class MessageDispatcherClient : IMessageDispatcher
    {
        /// <summary>
        /// Returns default whatever the list holds, and because T is constrained to a class that
        /// value is null.
        /// </summary>
        public T FindEntity<T>(List<T> list, List<Column> columns = null, string title = null) where T : class
        {
            return default;
        }

        /// <summary>
        /// The action is not run.
        /// </summary>
        public void Invoke(Action action)
        {
        }

        /// <summary>
        /// Returns false without showing anything or filling the request items.
        /// </summary>
        public bool RequestData(string title, int width, int height, params BaseRequestItem[] values)
        {
            return false;
        }

        public MessageResult Show(string messageBoxText)
        {
            return MessageResult.None;
        }

        public MessageResult Show(string messageBoxText, string caption)
        {
            return MessageResult.None;
        }

        public MessageResult Show(string messageBoxText, string caption, MessageButton button)
        {
            return MessageResult.None;
        }

        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon)
        {
            return MessageResult.None;
        }

        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            return MessageResult.None;
        }

        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, ObservableCollection<Column> columns, MessageButton button, ViewMessageImage icon, bool isExpanded = false)
        {
            return MessageResult.None;
        }

        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails)
        {
            return MessageResult.None;
        }

        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, MessageButton button, ViewMessageImage icon)
        {
            return MessageResult.None;
        }

        /// <summary>
        /// Returns a new empty list rather than null, so callers can enumerate the result without a
        /// null check.
        /// </summary>
        public List<MessageMultipleOption> ShowMultipleOptionsMessage(bool allowCancel, string title, string caption, List<MessageMultipleOption> options)
        {
            return new List<MessageMultipleOption>();
        }

        /// <summary>
        /// Returns null, as if no option were chosen, even when a selected option is passed in.
        /// </summary>
        public MessageOption ShowOptionsMessage(bool allowCancel, string title, string caption, string message, List<MessageOption> options, MessageOption selected = null)
        {
            return null;
        }

        public string ShowSaveFile(string folderPath, string fileName, string ext)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns a fresh source that nothing here cancels, so callers may cancel or dispose it
        /// themselves.
        /// </summary>
        public CancellationTokenSource ShowWaitingDialog(string caption = null, bool topmost = true)
        {
            return new CancellationTokenSource();
        }

        public MessageResult ShowWin8Style(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            return MessageResult.None;
        }

        /// <summary>
        /// Both overloads return false, so any function password check through this client fails.
        /// </summary>
        public bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox)
        {
            return false;
        }

        public bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox, bool useHash)
        {
            return false;
        }

        /// <summary>
        /// Returns an empty string without prompting.
        /// </summary>
        public string ValidatePassword(string title, string description)
        {
            return string.Empty;
        }

        public void ViewMessage(string title, string description)
        {
        }

        public void ViewMessage(ViewMessageImage icon, string title, string description)
        {
        }

        public void ViewMessage(string title, string description, string hyperLink, DelegateCommand<CommandParameter> delegateCommand, ViewMessageImage icon)
        {
        }
    }
}
