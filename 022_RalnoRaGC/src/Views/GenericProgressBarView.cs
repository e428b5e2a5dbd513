using System;
using System.Windows;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// A small window over its owner with a message and a bar (ProgressBarView). Its callers update
    /// and close it from the thread that does the work, so both go through the window's dispatcher.
    /// </summary>
    public class GenericProgressBarView : Window
    {
        private readonly ProgressBarView _content;

        public GenericProgressBarView(Window owner, string title)
        {
            Owner = owner;
            Title = title;
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            Content = _content = new ProgressBarView(title);
        }

        /// <summary>
        /// Shows value of total; a text, when given, replaces the message.
        /// </summary>
        public void SetCurrentProgressValue(int value, int total, string text = null)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _content.progressBar.Maximum = total;
                _content.progressBar.Value = value;
                if (!string.IsNullOrEmpty(text))
                    _content.label.Content = text;
            }));
        }

        public void CloseProgressBarView()
        {
            Dispatcher.BeginInvoke(new Action(Close));
        }
    }
}
