/*
 * While open, this window shows Console output in its text box and keeps it scrolled to the end.
 * It sits in the bottom-right corner of the work area. Closing the window closes the writer and
 * points Console back to standard output.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ConsoleBoxView.xaml
    /// </summary>
    public partial class ConsoleBoxView : DXWindow
    {
        TextBoxWriter _textWriter;
        /// <summary>
        /// Constructor
        /// </summary>
        public ConsoleBoxView()
        {
            InitializeComponent();
        }

        private void DXWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this._textWriter = new TextBoxWriter(this.text);
            // From here on, every Console.Write in the process goes to this text box until the
            // window closes.
            Console.SetOut(this._textWriter);

        }

        private void DXWindow_Closing(object sender, CancelEventArgs e)
        {
            this._textWriter.Close();
            // AutoFlush makes console writes appear without an explicit Flush.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }

        private void DXWindow_ContentRendered(object sender, System.EventArgs e)
        {
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            // A 5-pixel margin from the work area's edges: with Right 1920 and Width 400, Left
            // becomes 1515.
            this.Left = workingArea.Right - this.Width - 5;
            this.Top = workingArea.Bottom - this.Height - 5;
        }

        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.text.ScrollToEnd();
        }
    }
}
