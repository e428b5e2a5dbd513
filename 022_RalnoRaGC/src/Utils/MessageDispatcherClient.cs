/*
 * Shows message boxes, notification toasts and modal dialogs for a WPF application, and starts
 * waiting dialogs. Most methods check whether they run on the application dispatcher thread and,
 * if not, repeat the same work through a synchronous Dispatcher.Invoke, so a worker-thread caller
 * blocks until the user answers and the result captured by the lambda is set before return.
 * Standard and DevExpress message boxes get their owner window from the private GetOwner helper,
 * which uses the one shared DXToolWindowStyle field. Notifications are silently dropped when
 * GetOwner finds no window. The waiting-dialog methods forward to WaitingDialog and return its
 * CancellationTokenSource.
 */
using System;
using RalnoRa.Framework;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using RalnoRa.GC.Views;
using System.Linq;
using DevExpress.Xpf.WindowsUI;
using RalnoRa.Utils;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Interfaces;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.GC.Utils.NotifyMessage;
using System.Threading;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Results, buttons and images are converted between this program's MessageResult,
    /// MessageButton and MessageImage and WPF's MessageBoxResult, MessageBoxButton and
    /// MessageBoxImage by plain enum casts, so the two sets of enums must keep the same numeric
    /// values.
    /// </summary>
    public class MessageDispatcherClient : IMessageDispatcher, IExtendedWaitingDialog
    {
        /// <summary>
        /// Shared by every GetOwner call. Its Owner is cleared before each lookup, so the returned
        /// window is whatever SetOwner assigns for the current call, or null if it assigns none.
        /// </summary>
        DXToolWindowStyle windowStyle = new DXToolWindowStyle();


        /// <summary>
        /// The initial Yes is overwritten by the box's answer in both branches; it is only a
        /// placeholder for the captured variable.
        /// </summary>
        public MessageResult Show(string messageBoxText)
        {
            MessageResult result = MessageResult.Yes;

            // CheckAccess is true on the UI thread, where the box can be shown directly; any other
            // thread must marshal the call, because WPF windows may only be touched on their
            // dispatcher's thread.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText);
            }
            else
            {
                // Invoke (not BeginInvoke) blocks until the lambda finishes, which is why result
                // already holds the user's answer when it is returned below.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText);
                }));
            }
            return result;
        }

        /// <summary>
        /// Same pattern as the single-argument overload, adding a caption.
        /// </summary>
        public MessageResult Show(string messageBoxText, string caption)
        {
            MessageResult result = MessageResult.Yes;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText, caption);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText, caption);
                }));
            }
            return result;
        }

        /// <summary>
        /// Same pattern, with the button set mapped to MessageBoxButton by cast.
        /// </summary>
        public MessageResult Show(string messageBoxText, string caption, MessageButton button)
        {
            MessageResult result = MessageResult.Yes;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText, caption, (MessageBoxButton)button);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText, caption, (MessageBoxButton)button);
                }));
            }
            return result;
        }

        /// <summary>
        /// Only overload that falls back to the owner-less MessageBox.Show when no owner window is
        /// found on the UI thread; the marshalled branch always passes the owner. GetOwner is
        /// evaluated again for the call itself, and each evaluation resets and recomputes the
        /// shared owner.
        /// </summary>
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon)
        {
            MessageResult result = MessageResult.Yes;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                if (GetOwner() != null)
                {
                    result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon);
                }
                else
                {
                    result = (MessageResult)MessageBox.Show(messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon);
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
               {
                   result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon);
               }));
            }
            return result;
        }

        /// <summary>
        /// Starts result at defaultResult, which is also passed to the box as its default answer.
        /// </summary>
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            MessageResult result = defaultResult;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon, (MessageBoxResult)defaultResult);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    result = (MessageResult)MessageBox.Show(this.GetOwner(), messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon, (MessageBoxResult)defaultResult);
                }));
            }
            return result;
        }

        /// <summary>
        /// Uses the DevExpress WinUIMessageBox instead of the standard box, with Window.GetWindow
        /// resolving the owner's containing window.
        /// </summary>
        public MessageResult ShowWin8Style(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult)
        {
            MessageResult result = defaultResult;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                result = (MessageResult)WinUIMessageBox.Show(Window.GetWindow(this.GetOwner()), messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon, (MessageBoxResult)defaultResult);
            }
            else
            {
                // Marshalled at Background priority, unlike the Normal priority used for the
                // standard boxes, so pending higher-priority dispatcher work such as layout and
                // input runs first.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    result = (MessageResult)WinUIMessageBox.Show(Window.GetWindow(this.GetOwner()), messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon, (MessageBoxResult)defaultResult);
                }));
            }
            return result;
        }

        /// <summary>
        /// Queues a non-modal information notification with the info icon and its fixed colour. A
        /// new NotifyMessageManager is created for each message and sized to the current
        /// ActualWidth and ActualHeight of App.ContextWindow().
        /// </summary>
        public void ViewMessage(string title, string description)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                Window wnd = this.GetOwner();
                // With no owner window the notification is skipped and no exception is raised to
                // the caller.
                if (wnd == null)
                {
                    return;
                }

                NotifyMessageManager notifyManager = new NotifyMessageManager();
                notifyManager.SetSize(App.ContextWindow().ActualWidth, App.ContextWindow().ActualHeight);

                NotifyMessages chatNotify = new NotifyMessages(@"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png",
                                                               "#006a97",
                                                               title, description);
                notifyManager.EnqueueMessage(chatNotify);
            }
            else
            {
                // The marshalled copy repeats the owner check, because the owner is only valid to
                // read on the UI thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    Window wnd = this.GetOwner();
                    if (wnd == null)
                    {
                        return;
                    }

                    NotifyMessageManager notifyManager = new NotifyMessageManager();
                    notifyManager.SetSize(App.ContextWindow().ActualWidth, App.ContextWindow().ActualHeight);

                    NotifyMessages chatNotify = new NotifyMessages(@"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png",
                                                                   "#006a97",
                                                                   title, description);
                    notifyManager.EnqueueMessage(chatNotify);
                }));
            }
        }

        /// <summary>
        /// Chooses the icon and accent colour before the thread switch so the lambda only captures
        /// two strings. For example, Warning gives icon_warning.png with "#ada11d"; any value
        /// outside the four known cases falls back to the Information pair.
        /// </summary>
        public void ViewMessage(ViewMessageImage icon, string title, string description)
        {
            string image = "";
            string color = "";

            switch (icon)
            {
                case ViewMessageImage.Information:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    color = "#006a97";
                    break;

                case ViewMessageImage.Warning:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_warning.png";
                    color = "#ada11d";
                    break;

                case ViewMessageImage.Critical:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_critical.png";
                    color = "#ff0000";
                    break;

                case ViewMessageImage.Question:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_question.png";
                    color = "#656f71";
                    break;

                default:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    color = "#006a97";
                    break;
            }

            // Both branches run the same owner check and enqueue steps as the two-argument
            // overload, but with the chosen image and colour.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                Window wnd = this.GetOwner();
                if (wnd == null)
                {
                    return;
                }

                NotifyMessageManager notifyManager = new NotifyMessageManager();
                notifyManager.SetSize(App.ContextWindow().ActualWidth, App.ContextWindow().ActualHeight);
                NotifyMessages chatNotify = new NotifyMessages(image, color, title, description);
                notifyManager.EnqueueMessage(chatNotify);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    Window wnd = this.GetOwner();
                    if (wnd == null)
                    {
                        return;
                    }

                    NotifyMessageManager notifyManager = new NotifyMessageManager();
                    notifyManager.SetSize(App.ContextWindow().ActualWidth, App.ContextWindow().ActualHeight);
                    NotifyMessages chatNotify = new NotifyMessages(image, color, title, description);
                    notifyManager.EnqueueMessage(chatNotify);
                }));
            }
        }

        /// <summary>
        /// Same icon mapping and display path as the previous overload, but passes the hyperlink
        /// text and the command to NotifyMessages along with the title and description.
        /// </summary>
        public void ViewMessage(string title, string description, string hyperLink, DelegateCommand<CommandParameter> delegateCommand, ViewMessageImage icon)
        {
            string image = "";
            string color = "";

            switch (icon)
            {
                case ViewMessageImage.Information:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    color = "#006a97";
                    break;

                case ViewMessageImage.Warning:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_warning.png";
                    color = "#ada11d";
                    break;

                case ViewMessageImage.Critical:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_critical.png";
                    color = "#ff0000";
                    break;

                case ViewMessageImage.Question:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_question.png";
                    color = "#656f71";
                    break;

                default:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    color = "#006a97";
                    break;
            }

            // As in the other notification methods, the message is dropped when no owner window
            // exists.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                Window wnd = this.GetOwner();
                if (wnd == null)
                {
                    return;
                }

                NotifyMessageManager notifyManager = new NotifyMessageManager();
                notifyManager.SetSize(App.ContextWindow().ActualWidth, App.ContextWindow().ActualHeight);
                NotifyMessages chatNotify = new NotifyMessages(image, color, title, description, hyperLink, delegateCommand);
                notifyManager.EnqueueMessage(chatNotify);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    Window wnd = this.GetOwner();
                    if (wnd == null)
                    {
                        return;
                    }

                    NotifyMessageManager notifyManager = new NotifyMessageManager();
                    notifyManager.SetSize(App.ContextWindow().ActualWidth, App.ContextWindow().ActualHeight);
                    NotifyMessages chatNotify = new NotifyMessages(image, color, title, description, hyperLink, delegateCommand);
                    notifyManager.EnqueueMessage(chatNotify);
                }));
            }
        }

        /// <summary>
        /// Keeps useHash false, so the overload below is called with the password compared as
        /// given.
        /// </summary>
        public bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox = true)
        {
            return ValidateFunctionPassword(title, description, password, usePasswordBox, false);
        }

        public bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox, bool useHash)
        {
            // Builds the password dialog, sets UseHash before showing it, and returns the dialog's
            // result. There is no dispatcher check, so the dialog is created on whichever thread
            // calls this method.
            return new FunctionPassword(title, description, password, usePasswordBox) { UseHash = useHash }.ShowDialog().Value;
        }

        /// <summary>
        /// Returns the entered password only when the dialog closes with a true result. Cancelling
        /// and confirming an empty entry both yield an empty string.
        /// </summary>
        public string ValidatePassword(string title, string description)
        {
            var view = new FunctionPassword(title, description);
            if (view.ShowDialog().Value)
            {
                return view.Password;
            }

            return "";
        }

        /// <summary>
        /// Shows a modal dialog listing listDetails, with a 48x48 image chosen by icon; unknown
        /// icons fall back to the info image.
        /// </summary>
        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, ObservableCollection<Column> columns, MessageButton button, ViewMessageImage icon, bool isExpanded = false)
        {
            string image = "";

            switch (icon)
            {
                case ViewMessageImage.Information:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/info48x48.png";
                    break;

                case ViewMessageImage.Warning:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/warning48x48.png";
                    break;

                case ViewMessageImage.Critical:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/critical48x48.png";
                    break;

                case ViewMessageImage.Question:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/question48x48.png";
                    break;

                default:

                    image = @"pack://application:,,,/RalnoRa.Resources;component/Images/diverse/info48x48.png";
                    break;
            }

            // Cancel is the starting value; both branches overwrite it with the view's Result
            // after the dialog closes.
            MessageResult result = MessageResult.Cancel;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                // The exact type test routes List<string> to the plain string view, where columns
                // is not used. Any other element type goes to the grid view built around
                // ShowMessageListViewModel<T> and the given columns.
                if (typeof(T) != typeof(string))
                {
                    // ShowDialog blocks until the window closes, so view.Result is read only after
                    // the user has answered.
                    ShowMessageListView view = new ShowMessageListView(new ShowMessageListViewModel<T>(messageBoxText, caption, listDetails, columns, button, image));
                    view.ShowDialog();
                    result = view.Result;
                    return result;
                }
                else
                {
                    // Cast<string>().ToList() turns the List<T> into a List<string>, which is only
                    // valid because T was just checked to be string.
                    ShowStringMessageListView view = new ShowStringMessageListView(messageBoxText, caption, listDetails.Cast<string>().ToList(), button, image);
                    // Set before ShowDialog, since ShowDialog does not return until the window has
                    // closed.
                    view.ExpanderGrid.IsExpanded = isExpanded;
                    view.ShowDialog();
                    result = view.Result;
                    return result;
                }
            }
            else
            {
                // The marshalled copy repeats the same type-based choice of view inside the
                // dispatcher call.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    if (typeof(T) != typeof(string))
                    {
                        ShowMessageListView view = new ShowMessageListView(new ShowMessageListViewModel<T>(messageBoxText, caption, listDetails, columns, button, image));
                        view.ShowDialog();
                        result = view.Result;
                    }
                    else
                    {
                        ShowStringMessageListView view = new ShowStringMessageListView(messageBoxText, caption, listDetails.Cast<string>().ToList(), button, image);
                        view.ExpanderGrid.IsExpanded = isExpanded;
                        view.ShowDialog();
                        result = view.Result;
                    }
                }));
            }
            return result;
        }

        /// <summary>
        /// Passes null columns, and isExpanded keeps its default of false.
        /// </summary>
        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, MessageButton button, ViewMessageImage icon)
        {
            return this.ShowMessageList(messageBoxText, caption, listDetails, null, button, icon);
        }

        /// <summary>
        /// Defaults to an OK button and the information image.
        /// </summary>
        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails)
        {
            return this.ShowMessageList(messageBoxText, caption, listDetails, null, MessageButton.OK, ViewMessageImage.Information);
        }

        /// <summary>
        /// Shows the option dialog modally and returns its Selected option after it closes. The
        /// result starts as null before either branch sets it.
        /// </summary>
        public MessageOption ShowOptionsMessage(bool allowCancel, string title, string caption, string message, List<MessageOption> options, MessageOption selected)
        {
            MessageOption result = null;
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OptionsMessageDialog dlg = new OptionsMessageDialog(allowCancel, title, caption, message, options, selected);
                dlg.ShowDialog();
                result = dlg.Selected;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    OptionsMessageDialog dlg = new OptionsMessageDialog(allowCancel, title, caption, message, options, selected);
                    dlg.ShowDialog();
                    result = dlg.Selected;

                }));
            }
            return result;
        }

        /// <summary>
        /// Shows the multiple-option dialog modally and returns its ResultOptions list after it
        /// closes. The result starts as null before either branch sets it.
        /// </summary>
        public List<MessageMultipleOption> ShowMultipleOptionsMessage(bool allowCancel, string title, string caption, List<MessageMultipleOption> options)
        {
            List<MessageMultipleOption> result = null;
            if (Application.Current.Dispatcher.CheckAccess())
            {
                MultipleOptionsMessageDialog dlg = new MultipleOptionsMessageDialog(allowCancel, title, caption, options);
                dlg.ShowDialog();
                result = dlg.ResultOptions;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    MultipleOptionsMessageDialog dlg = new MultipleOptionsMessageDialog(allowCancel, title, caption, options);
                    dlg.ShowDialog();
                    result = dlg.ResultOptions;

                }));
            }
            return result;
        }

        /// <summary>
        /// Starts a waiting dialog with no cancel action; the caller stops it through the returned
        /// CancellationTokenSource.
        /// </summary>
        public CancellationTokenSource ShowWaitingDialog(string caption = null, bool topmost = true)
        {
            return WaitingDialog.WaitingDialog.ShowWaitingDialog(caption, topmost, null);
        }

        /// <summary>
        /// Same as ShowWaitingDialog, but hands cancelAction to WaitingDialog.
        /// </summary>
        public CancellationTokenSource ShowWithCancellationAction(Action cancelAction, string caption = null, bool topmost = true)
        {
            return WaitingDialog.WaitingDialog.ShowWaitingDialog(caption, topmost, cancelAction);
        }

        /// <summary>
        /// Forwards the options object unchanged to WaitingDialog.
        /// </summary>
        public CancellationTokenSource ShowWaitingWithOptions(WaitingDialogOptions options)
        {
            return WaitingDialog.WaitingDialog.ShowWaitingDialog(options);
        }

        /// <summary>
        /// Creates the notifier first because WaitingDialog receives it. The token source
        /// WaitingDialog returns is stored on the same notifier, so the caller holds both in one
        /// object.
        /// </summary>
        public WaitingNotifier ShowNotifiableWaitingDialog(WaitingDialogOptions options)
        {
            WaitingNotifier notifier = new WaitingNotifier();
            notifier.Cts = WaitingDialog.WaitingDialog.ShowNotifiableWaitingDialog(options, notifier);
            return notifier;
        }

        /// <summary>
        /// Shows DataRequestView for the given items and returns its result. Items are keyed by
        /// position, so three values become "item0", "item1" and "item2". The dictionary is passed
        /// by ref, so the view may replace it. Width and height are applied only on the UI-thread
        /// branch; the marshalled branch opens the view at its default size.
        /// </summary>
        public bool RequestData(string title, int width, int height, params BaseRequestItem[] values)
        {
            Dictionary<string, BaseRequestItem> valuesDic = new Dictionary<string, BaseRequestItem>();

            for (int i = 0; i < values.Length; i++)
            {
                valuesDic.Add("item" + i.ToString(), values[i]);
            }

            bool returnValue = false;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                DataRequestView view = new DataRequestView();

                // A positive width fixes the width and disables resizing, leaving only the height
                // sized to content.
                if (width > 0)
                {
                    ((System.Windows.Window)view).SizeToContent = System.Windows.SizeToContent.Height;
                    ((System.Windows.Window)view).ResizeMode = ResizeMode.NoResize;
                    ((FrameworkElement)view).Width = width;
                }

                // A positive height also fixes the height. If width was already fixed
                // (SizeToContent is Height), content sizing is turned off entirely. Otherwise only
                // the width stays sized to content. Example: width 400 and height 300 give a
                // 400x300 Manual window; width 0 and height 300 give SizeToContent.Width.
                if (height > 0)
                {
                    ((System.Windows.Window)view).SizeToContent = ((System.Windows.Window)view).SizeToContent == SizeToContent.Height ? SizeToContent.Manual : SizeToContent.Width;
                    ((System.Windows.Window)view).ResizeMode = ResizeMode.NoResize;
                    ((FrameworkElement)view).Height = height;
                }

                returnValue = view.Request(title, ref valuesDic);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    DataRequestView view = new DataRequestView();
                    returnValue = view.Request(title, ref valuesDic);
                }));
            }

            return returnValue;
        }
       
        /// <summary>
        /// Clears the shared field before asking SetOwner to fill it, so a window found for an
        /// earlier call is not returned by mistake. Every caller in this class uses the default
        /// findOwner of true.
        /// </summary>
        private Window GetOwner(bool findOwner = true)
        {
            windowStyle.Owner = null;
            windowStyle.SetOwner(findOwner);
            return windowStyle.Owner;
        }

        /// <summary>
        /// Opens a modal search dialog over list, using the column-aware SearchViewModel
        /// constructor only when columns are given. It returns the chosen entity when the view
        /// model reports Success, and null otherwise. This method has no dispatcher check.
        /// </summary>
        public T FindEntity<T>(List<T> list, List<Column> columns = null, string title = null) where T : class
        {
            SearchViewModel viewModel = (columns == null) ? new SearchViewModel(list, typeof(T), string.Empty) :
                                                            new SearchViewModel(list, typeof(T), columns, string.Empty);

            SearchView view = new SearchView(viewModel) { };
            view.ShowDialog();

            if (viewModel.Success)
            {
                // The cast through object lets ReturnEntity be converted to T; an entity of
                // another type would make this cast throw.
                return (T)(object)viewModel.ReturnEntity;
            }

            return null;
        }
        
        /// <summary>
        /// Uses the WinForms SaveFileDialog. ext is used as its Filter, so it must be in the
        /// "Description|*.ext" filter format, and the first filter entry is preselected. Returns
        /// the chosen full path, or null if the dialog is not confirmed.
        /// </summary>
        public string ShowSaveFile(string folderPath, string fileName, string ext)
        {
            var dialog = new System.Windows.Forms.SaveFileDialog()
            {
                Filter = ext,
                FilterIndex = 1,
                AddExtension = true,
                RestoreDirectory = true,
                FileName = fileName
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dialog.FileName;
            }

            return null;
        }

        /// <summary>
        /// Runs the action inline when already on the UI thread. Otherwise it runs synchronously at
        /// Background priority, so the caller waits until the action has finished.
        /// </summary>
        public void Invoke(Action action)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                action.Invoke();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, action);
            }
        }

    }
}
