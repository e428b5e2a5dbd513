/*
 * Hosts a bulk-print window driven by a BulkPrintViewModel, which serves as its data source. The
 * constructor subscribes to the view model's progress events, which move the progress bar on the
 * UI thread. Closing the window is reported as IView.ViewClosed. The print button calls
 * PrintDocuments and closes the window only when that succeeds and background printing is on; the
 * other button just closes. The IView members are explicit implementations that forward to the
 * window's own Show and Close.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using System;
using System.Linq;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace RalnoRa.GC
{
    public partial class BulkPrintView : DXWindow, RalnoRa.Framework.IView
    {
        private RalnoRa.GC.Core.ViewModel.BulkPrintViewModel _viewModel;

        public BulkPrintView(RalnoRa.GC.Core.ViewModel.BulkPrintViewModel ViewModel)
        {
            // Applies the tool-window style (icon, not topmost, minimizable) to this window before
            // InitializeComponent builds the XAML content.
            new DXToolWindow(this, new DXToolWindowStyle()
            { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/invoice-print.png", IconPathType = UriKind.Absolute, Topmost = false, Minimize = true });
            InitializeComponent();
            this.Title = RalnoRa.Utils.Localization.Language.Translate(31166);
            // Ties the dialog to the application's context window as its owner.
            this.Owner = App.ContextWindow();
            _viewModel = ViewModel;
            this.DataContext = _viewModel;
            _viewModel.ProgressChanged += WorkerProgressChanged;
            // The view id is read through the interface, so subscribers always receive
            // "BulkPrintView"; the null check covers the case where nothing has subscribed.
            Closed += (s, e) => ViewClosed?.Invoke(this, new ViewClosedEventArgs(((IView)this).ViewId));
            VerifySpyPlugin();
        }

        void VerifySpyPlugin()
        {
            var file = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var enabled = false;
            // A missing "Spy Enable" key, or a value Convert.ToBoolean cannot parse, leaves the
            // feature off.
            try { if (file.AppSettings.Settings.AllKeys.Contains("Spy Enable")) enabled = Convert.ToBoolean(file.AppSettings.Settings["Spy Enable"].Value); } catch { enabled = false; }
            if (enabled)
            {
                var first = "plugins"; var _char = System.IO.Path.DirectorySeparatorChar;
                // The DLL path is relative ("plugins" + separator + file name), so File.Exists
                // resolves it against the current working directory; when it is found, a right
                // click calls SpyEvent.MouseDown on the main window's MainWindowViewModel.
                if (System.IO.File.Exists(first + _char + "RalnoRa.Localize.Custom.dll"))
                    this.MouseRightButtonDown += (a, b) => { ((RalnoRa.GC.Core.ViewModel.MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown(); };
            }

        }

        /// <summary>
        /// Update the current values in the progress bar.
        /// </summary>
        private void WorkerProgressChanged(object sender, ProgressChangedArgs e)
        {
            // Progress can be reported off the UI thread, so the update is marshalled to the bar's
            // dispatcher; Invoke blocks the caller until the Background-priority work runs.
            MainProgess.Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(() => { MainProgess.Value = e.Current; }));
        }

        /// <summary>
        /// Backing delegate for the explicit IView.ViewClosed accessors.
        /// </summary>
        private event EventHandler<ViewClosedEventArgs> ViewClosed;

        event EventHandler<ViewClosedEventArgs> IView.ViewClosed
        {
            add { ViewClosed += value; }
            remove { ViewClosed -= value; }
        }

        object IView.Ribbon
        {
            get
            {
                // This view adds no ribbon.
                return null;
            }
        }

        string IView.ViewId
        {
            get { return "BulkPrintView"; }
        }

        void IView.Show()
        {
            Show();
        }

        /// <summary>
        /// The entity is ignored; the window simply opens.
        /// </summary>
        void IView.Show(object Entity)
        {
            Show();
        }



        void IView.Close()
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open when printing fails or BackgroundPrint is not true.
            var printed = _viewModel.PrintDocuments();
            if (printed && _viewModel.BackgroundPrint == true)
            {
                this.Close();
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes the window without printing.
            this.Close();
        }

        RalnoRa.Framework.ViewModelBase IView.ViewModel
        {
            get
            {
                return this._viewModel;
            }
        }

        /// <summary>
        /// Classifies this window as a report window.
        /// </summary>
        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Report; }
        }
    }
}
