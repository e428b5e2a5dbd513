/*
 * Shows a notification window owned by the application's context window and drives its lifetime
 * with storyboards taken from the PopUp element's resources. NotifyMessages holds the text, image,
 * colour and optional hyperlink command that Hyperlink_Click reads back through
 * NotifyMessageData.Message. On load the fly-in and fade-in/out storyboards start. When the
 * fade-in/out completes, a background worker waits the user's configured number of seconds and
 * then runs fade-out and move-out, unless the mouse is over the popup. Hovering stops these, and
 * leaving restarts them after half a second. The close button, the end of the fade-out, or a move
 * or state change of the owner closes the popup and the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace RalnoRa.GC.Utils.NotifyMessage
{
    /// <summary>
    /// Read-only payload for one notification; the four-argument constructor leaves HyperLinkText
    /// and DelegateCommand null, so consumers must treat both as optional.
    /// </summary>
    public class NotifyMessages
    {
        readonly string _imageInfo;
        readonly string _headerText;
        readonly string _bodyText;
        readonly string _color;
        readonly string _hyperLinkText;
        private readonly Framework.DelegateCommand<Framework.CommandParameter> _delegateCommand;

        public NotifyMessages(string imageInfo, string color, string headerText, string bodyText)
        {
            _imageInfo = imageInfo;
            _color = color;
            _headerText = headerText;
            _bodyText = bodyText;
        }

        /// <summary>
        /// Adds a link caption and the command that Hyperlink_Click executes, passing the command's
        /// own Id as extra data.
        /// </summary>
        public NotifyMessages(string imageInfo, string color, string headerText, string bodyText,string hyperLinkText ,Framework.DelegateCommand<Framework.CommandParameter> delegateCommand )
        {
            _imageInfo = imageInfo;
            _color = color;
            _headerText = headerText;
            _bodyText = bodyText;
            _hyperLinkText = hyperLinkText;
            _delegateCommand = delegateCommand;
        }

        public string ImageInfo
        {
            get { return _imageInfo; }
        }

        public string Color
        {
            get { return _color; }
        }

        public string HeaderText
        {
            get { return _headerText; }
        }

        public string BodyText
        {
            get { return _bodyText; }
        }

        public string HyperLinkText
        {
            get { return _hyperLinkText; }
        }

        public Framework.DelegateCommand<Framework.CommandParameter> DelegateCommand
        {
            get { return _delegateCommand; }
        }
    }

    public partial class NotifyMessageWindow : Window
    {

        /// <summary>
        /// fadeOutAnimation is set when PopUp loads, but moveOutAnimation stays null until the
        /// first exit starts, which is why PopUp_MouseEnter checks both before stopping them.
        /// </summary>
        Storyboard fadeInfadeOutAnimation;
        Storyboard flyinAnimation;
        Storyboard fadeOutAnimation;
        Storyboard moveOutAnimation;
        Storyboard moveInAnimation;
        /// <summary>
        /// Window obtained from NotifyMessageManager when the instance is created; it becomes
        /// Owner, and its events close this notification.
        /// </summary>
        readonly Window m = NotifyMessageManager.ContextWindow();

        public NotifyMessageWindow(double width)
        {
            InitializeComponent();
            Width = width;

            // Any move or window-state change of the owner closes the notification immediately.
            m.StateChanged += m_StateChanged;
            m.LocationChanged += m_LocationChanged;
            Owner = m;
            VerifySpyPlugin();
            // Detaching on Closed keeps the longer-lived owner from holding references to handlers
            // of a closed notification.
            Closed += NotifyMessageWindow_Closed;
        }


        void NotifyMessageWindow_Closed(object sender, EventArgs e)
        {
            m.StateChanged -= m_StateChanged;
            m.LocationChanged -= m_LocationChanged;
        }

        void m_LocationChanged(object sender, EventArgs e)
        {
            PopUp.Close();
            Close();
        }

        void m_StateChanged(object sender, EventArgs e)
        {
            PopUp.Close();
            Close();
        }


        /// <summary>
        /// Verificar se temos a chave de segurança para mostrar o plugin SPY
        /// </summary>
        void VerifySpyPlugin()
        {
            // Opens the .config file that belongs to the executing assembly's path.
            System.Configuration.Configuration appConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

            var showSpy = false;
            try
            {
                // A missing key leaves the feature off, and a value Convert.ToBoolean cannot parse
                // throws, which the catch also turns into false.
                if (appConfig.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    showSpy = Convert.ToBoolean(appConfig.AppSettings.Settings["Spy Enable"].Value);
            }
            catch { showSpy = false; }
            // Needs both the setting and the DLL under a relative plugins folder, resolved against
            // the current working directory; the handler then casts the main window's DataContext
            // to MainWindowViewModel.
            if (showSpy)
                if (System.IO.File.Exists("plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                    MouseRightButtonDown += (a, b) => { ((RalnoRa.GC.Core.ViewModel.MainWindowViewModel)System.Windows.Application.Current.MainWindow.DataContext).SpyEvent.MouseDown(); };

        }

        /// <summary>
        /// Stop(this) has an effect only because every storyboard here is started with Begin(this,
        /// true), which makes it controllable.
        /// </summary>
        private void PopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            fadeInfadeOutAnimation.Stop(this);
            if (fadeOutAnimation != null && moveOutAnimation != null)
            {
                fadeOutAnimation.Stop(this);
                moveOutAnimation.Stop(this);
            }

            // Forces full opacity before replaying the move-in storyboard.
            PopUp.Opacity = 1;
            moveInAnimation = PopUp.Resources["moveInStoryboard"] as Storyboard;
            moveInAnimation.Begin(this, true);
        }

        private void PopUp_Loaded(object sender, RoutedEventArgs e)
        {
            flyinAnimation = PopUp.Resources["flyinStoryboard"] as Storyboard;
            flyinAnimation.Begin(this, true);

            fadeInfadeOutAnimation = PopUp.Resources["fadeInfadeOutStoryboard"] as Storyboard;
            fadeInfadeOutAnimation.Begin(this, true);
            // Completed is attached after Begin; it still fires, because the storyboard runs over
            // later frames.
            fadeInfadeOutAnimation.Completed += fadeInfadeOutAnimation_Completed;

            fadeOutAnimation = PopUp.Resources["fadeOutStoryboard"] as Storyboard;
            fadeOutAnimation.Completed += fadeOutAnimation_Completed;

        }

        void fadeOutAnimation_Completed(object sender, EventArgs e)
        {
            PopUp.Close();
            Close();
        }

        /// <summary>
        /// The sleep runs on a BackgroundWorker so the UI thread stays free; RunWorkerCompleted
        /// comes back on the dispatcher thread that started the worker, where touching PopUp is
        /// allowed.
        /// </summary>
        void fadeInfadeOutAnimation_Completed(object sender, EventArgs e)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // With the pointer over the popup the exit is skipped here, and PopUp_MouseLeave
            // starts it later instead.
            if (PopUp.IsMouseOver) return;
            fadeOutAnimation.Begin(this, true);
            moveOutAnimation = PopUp.Resources["moveOutStoryboard"] as Storyboard;
            moveOutAnimation.Begin(this, true);
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The preference is in seconds: a value of 5 sleeps 5000 ms, and 0 starts the exit at
            // once.
            Thread.Sleep(Framework.SystemSettings.CurrentUser.Preferences.TimeNotifications * 1000);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            PopUp.Close();
            Close();
        }

        private void PopUp_MouseLeave(object sender, MouseEventArgs e)
        {

            // The 500 ms grace lets the pointer leave and come back without the popup
            // disappearing; the timer stops on its first tick, so it fires once.
            var delay = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            delay.Tick += (s, a) =>
            {
                delay.Stop();
                if (PopUp.IsMouseOver) return;
                fadeOutAnimation = PopUp.Resources["fadeOutStoryboard"] as Storyboard;
                fadeOutAnimation.Begin(this, true);
                moveOutAnimation = PopUp.Resources["moveOutStoryboard"] as Storyboard;
                moveOutAnimation.Begin(this, true);
            };
            delay.Start();
        }

        /// <summary>
        /// Any exception, such as a DataContext that is not NotifyMessageData or a message with no
        /// command, is caught and the click does nothing.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var t = new Framework.CommandParameter("executeDelegateHyperlink");
                t.ExtraData = ((NotifyMessageData)DataContext).Message.DelegateCommand.Id;
                ((NotifyMessageData)DataContext).Message.DelegateCommand.Execute(t);
            }
            catch { }
        }
    }



    /// <summary>
    /// Size of the primary display's work area, which leaves out the taskbar, in device-independent
    /// units.
    /// </summary>
    public static class Screen
    {
        public static double Width { get { return SystemParameters.WorkArea.Width; } }
        public static double Height { get { return SystemParameters.WorkArea.Height; } }
    }
}
