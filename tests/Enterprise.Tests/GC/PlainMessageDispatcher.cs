using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The dispatcher a test hands the core's MessageDispatcher where the back office hands its
    /// WPF one: questions get the answer given (Yes by default), messages are kept to be read.
    /// </summary>
    public sealed class PlainMessageDispatcher : IMessageDispatcher
    {
        public MessageResult Answer { get; set; } = MessageResult.Yes;

        public List<string> Messages { get; } = new List<string>();

        private MessageResult Ask(string text, string caption)
        {
            Messages.Add(caption + ": " + text);
            return Answer;
        }

        public MessageResult Show(string messageBoxText) => Ask(messageBoxText, null);
        public MessageResult Show(string messageBoxText, string caption) => Ask(messageBoxText, caption);
        public MessageResult Show(string messageBoxText, string caption, MessageButton button) => Ask(messageBoxText, caption);
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon) => Ask(messageBoxText, caption);
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult) => Ask(messageBoxText, caption);
        public MessageResult ShowWin8Style(string messageBoxText, string caption, MessageButton button, MessageImage icon, MessageResult defaultResult) => Ask(messageBoxText, caption);

        public T FindEntity<T>(List<T> list, List<Column> columns = null, string title = null) where T : class => null;

        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, MessageButton button, ViewMessageImage icon) => Ask(messageBoxText, caption);
        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails) => Ask(messageBoxText, caption);
        public MessageResult ShowMessageList<T>(string messageBoxText, string caption, List<T> listDetails, ObservableCollection<Column> columns, MessageButton button, ViewMessageImage icon, bool isExpanded = false) => Ask(messageBoxText, caption);

        public void ViewMessage(string title, string description) => Messages.Add(title + ": " + description);
        public void ViewMessage(ViewMessageImage icon, string title, string description) => Messages.Add(icon + " " + title + ": " + description);
        public void ViewMessage(string title, string description, string hyperLink, DelegateCommand<CommandParameter> delegateCommand, ViewMessageImage icon) => Messages.Add(title + ": " + description);

        public MessageOption ShowOptionsMessage(bool allowCancel, string title, string caption, string message, List<MessageOption> options, MessageOption selected = null) => selected;
        public List<MessageMultipleOption> ShowMultipleOptionsMessage(bool allowCancel, string title, string caption, List<MessageMultipleOption> options) => options;

        public string ValidatePassword(string title, string description) => null;
        public bool ValidateFunctionPassword(string title, string description, string password, bool usePasswordBox) => true;

        public CancellationTokenSource ShowWaitingDialog(string caption = null, bool topmost = true) => new CancellationTokenSource();

        public bool RequestData(string title, int width, int height, params BaseRequestItem[] values) => false;

        public string ShowSaveFile(string folderPath, string fileName, string ext) => null;
    }
}
