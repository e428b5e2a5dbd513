/*
 * Shows a warning window with a title, a body, an optional footer, and an icon and accent colour
 * picked from a severity value. The window is its own DataContext, so the XAML binds to the
 * read-only TitleM, Body, Footer, Color and Image properties. The window can be dragged by the
 * mouse. The close button and the Escape key first set _allowClose and then call Close.
 * Window_Closing cancels any close request that arrives while _allowClose is still false.
 */
using System;
using System.Windows;
using System.ComponentModel;
using RalnoRa.Framework;
using System.Windows.Input;


namespace RalnoRa.GC.Views
{
    public partial class ActiveProtectionWarningView
    {
        private string _titleM;
        private string _body;
        private string _footer;
        private string _color;
        private string _image;
        /// <summary>
        /// Starts false and is set only by the close button or Escape, just before Close.
        /// Window_Closing cancels every close request while it is false.
        /// </summary>
        private bool _allowClose;



        /// <summary>
        /// Shorter overloads pass an empty footer and the Info icon. An empty footer hides the
        /// footer text block.
        /// </summary>
        public ActiveProtectionWarningView(string title, string body) : this(title, body, "", ViewMessageImage.Info)
        { }

        public ActiveProtectionWarningView(string title, string body, string footer) : this(title, body, footer, ViewMessageImage.Info)
        { }

        public ActiveProtectionWarningView(string title, string body, string footer, ViewMessageImage icon)
        {
            InitializeComponent();
            Owner = App.ContextWindow();

            _titleM = title;
            _body = body;
            _footer = footer;

            // A null or empty footer collapses FooterMessageTB so it takes no layout space,
            // instead of showing an empty line.
            if (string.IsNullOrEmpty(_footer))
            {
                FooterMessageTB.Visibility = Visibility.Collapsed;
            }

            // Maps each icon value to an image pack URI and a hex colour string, which the view
            // exposes through Image and Color. Any value not listed falls back to the Info image
            // and colour.
            switch (icon)
            {
                case ViewMessageImage.Info:
                    _image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    _color = "#006a97";
                    break;
                case ViewMessageImage.Warning:
                    _image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info_128.png";
                    _color = "#E6D522";
                    break;
                case ViewMessageImage.Error:
                    _image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_critical_128.png";
                    _color = "#ff0000";
                    break;
                case ViewMessageImage.Question:
                    _image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_question.png";
                    _color = "#656f71";
                    break;
                default:
                    _image = "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/icon_info.png";
                    _color = "#006a97";
                    break;
            }

            // DataContext is set last, so the bindings first read the fields after they are all
            // filled. The properties raise no change notifications, so later assignments would not
            // reach the UI.
            DataContext = this;
        }

        public string TitleM {
            get { return _titleM; }
        }

        public string Body {
            get { return _body; }
        }

        public string Footer
        {
            get { return _footer; }
        }

        public string Color {
            get { return _color; }
        }

        public string Image
        {
            get { return _image; }
        }

        

        private void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            _allowClose = true;
            Close();
        }

        /// <summary>
        /// e.Cancel is the inverse of _allowClose. Only the close paths that set the flag get past
        /// this handler.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if(_allowClose)
            {
                e.Cancel = false;
            } else
            {
                e.Cancel = true;
            }
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                _allowClose = true;
                Close();
            }
        }

        /// <summary>
        /// SizeToContent is set to Height, so only the height follows the content and the width
        /// stays fixed. The window is 20 wider than the grid: for example, a value of 400 gives a
        /// 420-wide window around a 400-wide MainGrid.
        /// </summary>
        public void SetWidthMainGrid(double value) {
            ((Window)this).SizeToContent = SizeToContent.Height;

            this.Width = value + 20;
            MainGrid.Width = value;
        }
    }
}
