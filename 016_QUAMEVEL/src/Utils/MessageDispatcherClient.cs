/*
 * Implements IMessageDispatcher for this application, and MainWindow installs it as
 * MessageDispatcher.Dispatcher, so framework dialog requests reach these methods. The Show
 * overloads pass straight to the WPF MessageBox by casting enums. The ViewMessage overloads pick
 * an icon and colour, size a fresh NotifyMessageManager to the main window's content panel, and
 * enqueue a NotifyMessages toast on the UI thread. The remaining members return fixed values
 * without showing anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.GC.Utils.NotifyMessage;

namespace QUAMEVEL.Utils
{
    public class MessageDispatcherClient : IMessageDispatcher
    {
        /// <summary>
        /// Re-read on every access, so it follows the current main window. It throws if that
        /// window's content is not a Panel, and ViewMessage reads it only while running on the UI
        /// thread.
        /// </summary>
        private Panel windowPanel => (Panel)Application.Current.MainWindow.Content;

        #region IMessageDispatcher Members

        /// <summary>
        /// Results and arguments are cast by their underlying numbers, so MessageResult,
        /// MessageButton and MessageImage values must match those of MessageBoxResult,
        /// MessageBoxButton and MessageBoxImage for an answer to keep its meaning.
        /// </summary>
        public MessageResult Show(string messageBoxText)
        {
            return (MessageResult)MessageBox.Show(messageBoxText);
        }

        public MessageResult Show(string messageBoxText, string caption)
        {
            return (MessageResult)MessageBox.Show(messageBoxText, caption);
        }

        public MessageResult Show(string messageBoxText, string caption, MessageButton button)
        {
            return (MessageResult)MessageBox.Show(messageBoxText, caption, (MessageBoxButton)button);
        }

        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon)
        {
            return (MessageResult)MessageBox.Show(messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon);
        }

        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            return (MessageResult)MessageBox.Show(messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon, (MessageBoxResult)defaultResult);
        }

        /// <summary>
        /// Shows an informational toast. Called on the UI thread, it runs directly. From any other
        /// thread, it is sent with Invoke at Background priority, which blocks the caller until the
        /// UI thread has run it after higher-priority work.
        /// </summary>
        public void ViewMessage(string title, string description)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                NotifyMessageManager notifyMessageManager = new NotifyMessageManager();
                // Each call creates its own manager sized to the panel's current ActualWidth and
                // ActualHeight, so a panel not yet laid out gives zero sizes.
                notifyMessageManager.SetSize(windowPanel.ActualWidth, windowPanel.ActualHeight, 90);
                var obj = new NotifyMessages(
                    "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png",
                    "#006a97",
                    title,
                    description);
                notifyMessageManager.EnqueueMessage(obj);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate
                {
                    NotifyMessageManager notifyMessageManager = new NotifyMessageManager();
                    notifyMessageManager.SetSize(windowPanel.ActualWidth, windowPanel.ActualHeight, 90);
                    var obj = new NotifyMessages(
                    "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png",
                    "#006a97",
                    title,
                    description);
                    notifyMessageManager.EnqueueMessage(obj);
                });
            }
        }

        /// <summary>
        /// Maps the icon to an image and colour: Warning gets the warning image with #ada11d,
        /// Critical gets #ff0000, and Question gets #656f71. Info and any unlisted value get the
        /// same look as the two-argument overload.
        /// </summary>
        public void ViewMessage(ViewMessageImage icon, string title, string description)
        {
            string image, color;

            switch (icon)
            {
                case ViewMessageImage.Info:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    color = "#006a97";
                    break;
                case ViewMessageImage.Warning:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_warning.png";
                    color = "#ada11d";
                    break;
                case ViewMessageImage.Critical:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_critical.png";
                    color = "#ff0000";
                    break;
                case ViewMessageImage.Question:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_question.png";
                    color = "#656f71";
                    break;
                default:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    color = "#006a97";
                    break;
            }

            if (Application.Current.Dispatcher.CheckAccess())
            {
                var notifyMessageManager = new NotifyMessageManager();
                notifyMessageManager.SetSize(windowPanel.ActualWidth, windowPanel.ActualHeight, 90);
                var obj = new NotifyMessages(image, color, title, description);
                notifyMessageManager.EnqueueMessage(obj);
            }
            else
            {
                // The delegate captures image and color, so the UI thread uses the values chosen
                // above.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate
                {
                    var notifyMessageManager = new NotifyMessageManager();
                    notifyMessageManager.SetSize(windowPanel.ActualWidth, windowPanel.ActualHeight, 90);
                    var obj = new NotifyMessages(image, color, title, description);
                    notifyMessageManager.EnqueueMessage(obj);
                });
            }
        }

        /// <summary>
        /// Uses the same icon mapping and threading as the overload above, and also passes the
        /// hyperlink text and command to NotifyMessages.
        /// </summary>
        public void ViewMessage(string title, string description, string hyperLink, DelegateCommand<CommandParameter> delegateCommand, ViewMessageImage icon)
        {
            string image, color;

            switch (icon)
            {
                case ViewMessageImage.Info:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    color = "#006a97";
                    break;
                case ViewMessageImage.Warning:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_warning.png";
                    color = "#ada11d";
                    break;
                case ViewMessageImage.Critical:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_critical.png";
                    color = "#ff0000";
                    break;
                case ViewMessageImage.Question:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_question.png";
                    color = "#656f71";
                    break;
                default:
                    image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    color = "#006a97";
                    break;
            }

            if (Application.Current.Dispatcher.CheckAccess())
            {
                var notifyMessageManager = new NotifyMessageManager();
                notifyMessageManager.SetSize(windowPanel.ActualWidth, windowPanel.ActualHeight, 90);
                var obj = new NotifyMessages(image, color, title, description, hyperLink, delegateCommand);
                notifyMessageManager.EnqueueMessage(obj);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate
                {
                    var notifyMessageManager = new NotifyMessageManager();
                    notifyMessageManager.SetSize(windowPanel.ActualWidth, windowPanel.ActualHeight, 90);
                    var obj = new NotifyMessages(image, color, title, description, hyperLink, delegateCommand);
                    notifyMessageManager.EnqueueMessage(obj);
                });
            }
        }

        /// <summary>
        /// Returns false for every input without prompting.
        /// </summary>
        public bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox)
		{
			return false;
		}

        /// <summary>
        /// This overload, and the ShowMessageList overloads below, return default(MessageResult),
        /// the enum's zero value, without showing any list.
        /// </summary>
        public MessageResult ShowMessageList<T>(string messageBoxText, string caption,
            List<T> listDetails,
            MessageButton button,
            ViewMessageImage icon)
        {
            return default(MessageResult);
        }

        public MessageResult ShowMessageList<T>(string messageBoxText, string caption,
            List<T> listDetails)
        {
            return default(MessageResult);
        }

        /// <summary>
        /// Returns null without prompting. ShowMultipleOptionsMessage, both ShowWaitingDialog
        /// overloads, ValidatePassword, FindEntity and ShowSaveFile below do the same, so callers
        /// get no selection, token source or path.
        /// </summary>
        public MessageOption ShowOptionsMessage(bool allowCancel, string title, string caption, string message,
            List<MessageOption> options, MessageOption selected = null)
        {
            return null;
        }

        /// <summary>
        /// Returns the caller's own defaultResult unchanged, as if that were the answer.
        /// </summary>
        public MessageResult ShowWin8Style(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            return defaultResult;
        }

        public List<MessageMultipleOption> ShowMultipleOptionsMessage(bool allowCancel, string title, string caption, List<MessageMultipleOption> options)
        {
            return null;
        }

        public CancellationTokenSource ShowWaitingDialog(string caption = null)
        {
            return null;
        }

        public string ValidatePassword(string title, string description)
        {
            return null;
        }

        public CancellationTokenSource ShowWaitingDialog(string caption = null, bool topmost = true)
        {
            return null;
        }

        /// <summary>
        /// Returns true without asking for any data, while the overload that takes a width and
        /// height returns false.
        /// </summary>
        public bool RequestData(string title, params BaseRequestItem[] values)
        {
            return true;
        }

        public T FindEntity<T>(List<T> list, List<Column> columns = null, string title = null) where T : class
        {
            return null;
        }

        public bool RequestData(string title, int width, int height, params BaseRequestItem[] values)
        {
            return false;
        }

        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, ObservableCollection<Column> columns, MessageButton button, ViewMessageImage icon)
        {
            return default(MessageResult);
        }

        public string ShowSaveFile(string folderPath, string fileName, string ext)
        {
            return null;
        }

        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, ObservableCollection<Column> columns, MessageButton button, ViewMessageImage icon, bool isExpanded = false)
        {
            return default(MessageResult);
        }

        #endregion

        /// <summary>
        /// The action is discarded and never run.
        /// </summary>
        public void Invoke(Action action)
        {

        }

        /// <summary>
        /// Returns false for every input, like the four-argument overload.
        /// </summary>
        public bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox, bool useHash)
        {
            return false;
        }
    }
}
