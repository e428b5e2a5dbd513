using System;
using System.Collections.Generic;
using System.Windows;

namespace RalnoRa.GC.Utils.NotifyMessage
{
    /// <summary>
    /// Shows notices (NotifyMessageWindow) in the bottom right corner of the program's window, each
    /// new one above those still shown. SetSize gives the size of the area they are placed in and the
    /// margin kept at its bottom.
    /// </summary>
    public class NotifyMessageManager
    {
        /// <summary>The window notices belong to; the program sets it (the back office: App.ContextWindow).</summary>
        public static Func<Window> ContextWindow { get; set; } = () => Application.Current.MainWindow;

        private const double NoticeWidth = 350;
        private static readonly List<Window> _shown = new List<Window>();

        private double _width;
        private double _height;
        private double _margin;

        public void SetSize(double width, double height, double margin = 0)
        {
            _width = width;
            _height = height;
            _margin = margin;
        }

        public void EnqueueMessage(NotifyMessages message)
        {
            Window owner = ContextWindow();
            double width = Math.Min(NoticeWidth, _width);
            var window = new NotifyMessageWindow(width);

            double below = 0;
            foreach (Window shown in _shown)
                below += shown.ActualHeight + 5;

            window.Measure(new Size(width, double.PositiveInfinity));
            double left = owner.Left + _width - width - 10;
            double top = owner.Top + _height - _margin - below - window.DesiredSize.Height - 10;
            // The window flies in 20 up from where it is put and moves 20 down as it fades out.
            window.Left = left;
            window.Top = top + 20;
            window.DataContext = new NotifyMessageData(message, new AnimatedLocation(left, left, top + 20, top), () => window.Close());
            window.Closed += (sender, args) => _shown.Remove(window);
            _shown.Add(window);
            window.Show();
        }
    }
}
