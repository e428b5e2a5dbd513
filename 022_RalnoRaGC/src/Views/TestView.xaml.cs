/*
 * Hosts a test screen inside a docked document panel: it binds to a TestViewModel, shows a ribbon
 * and an image, and offers buttons for printing, a wizard and a payment-reference query. Close
 * detaches the view from its DocumentPanel, then notifies the view model and raises ViewClosed
 * with the view id. The printing helpers send the same settings, layout and document six times.
 * They either queue them on a BackgroundActionsWorker or run them one after another on the calling
 * thread.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Printing;
using RalnoRa.Plugins;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using RalnoRa.UI;
using RalnoRa.Business;


namespace RalnoRa.GC.Views
{
    public partial class TestView : System.Windows.Controls.UserControl, IView
    {
        #region Fields
        private TestViewModel _viewModel;
        #endregion

        #region Events
        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        #endregion

        #region Ctor

        public TestView(TestViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            this.DataContext = _viewModel;
            ImageTest.Source = ImageHelper.GetImage("ItemSum");
        }
        #endregion


        #region Properties
        public object Ribbon { get { return MainRibbon; } }
        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }
        #endregion


        #region Public methods
        public void Show() { }
        public void Show(object Entity) { }
        public void Close()
        {
            // Nothing is closed here unless the parent chain is a ContentPresenter inside a
            // DocumentPanel. Any exception is swallowed, so the notifications below still run.
            try
            {
                var cp = this.Parent as System.Windows.Controls.ContentPresenter;
                if (cp != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel dp = cp.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (dp != null)
                    {
                        dp.Closed = true;
                    }
                }
            }
            catch (Exception) { }
            _viewModel.OnViewClosed();
            OnViewClosed();
        }
        #endregion

        #region Private methods
        private void OnViewClosed()
        {
            // Raised only when there are subscribers; the args carry the view id, so a listener
            // tracking several views can tell which one closed.
            if (ViewClosed != null)
            {
                var args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }
        #endregion

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            new RalnoRa.GC.Views.Wizard.SeriesCommunicationWizardManager(null);



        }

        private void printInBackground(object obj)
        {
            BackgroundActionsWorker worker = new BackgroundActionsWorker();
            // Queues six identical print actions, each with the same settings, layout and document
            // tuple, and then starts the worker.
            for (int i = 0; i < 6; i++)
            {
                worker.AddAction<Tuple<PrintingSetting, Layout, SalesDocument>>(print, new Tuple<PrintingSetting, Layout, SalesDocument>(_settings, _layout, _doc), "");
            }
            worker.Run();
        }

        private void printDirect(object obj)
        {
            // Performs the same six prints as printInBackground, but synchronously, so the caller
            // waits for all of them to finish.
            for (int i = 0; i < 6; i++)
            {
                print(new Tuple<PrintingSetting, Layout, SalesDocument>(_settings, _layout, _doc));
            }
        }
        PrintingSetting _settings;
        Layout _layout;
        SalesDocument _doc;

        /// <summary>
        /// Unpacks the tuple into the argument order PrintEngine.Print expects (document, layout,
        /// settings), which is the reverse of the tuple order.
        /// </summary>
        private void print(Tuple<PrintingSetting, Layout, SalesDocument> obj)
        {
            PrintEngine.Print(obj.Item3, obj.Item2, obj.Item1);
        }

        private void GenerateHash(object sender, System.Windows.RoutedEventArgs e)
        {
            // Picks the reference service whose ServiceId equals the one configured in
            // OtherConfigurations; if none matches, nothing happens.
            IMBReferenceService mbservice = GlobalVars.GlobalListMBReferenceService.FirstOrDefault(x => x.ServiceId == GlobalVars.GlobalXConfigBE.OtherConfigurations.MBReferenceServiceId);
            if (mbservice != null)
            {
                // A service that still needs setup gets its configuration shown, owned by the main
                // window, before the validity check below.
                if (mbservice.NeedsConfiguration)
                {
                    mbservice.ShowConfiguration(System.Windows.Application.Current.MainWindow);
                }
                if (mbservice.IsValid)
                {
                    // The query covers the four years up to the current moment. The grid then
                    // builds its columns from the MBReference type and uses the returned list as
                    // its rows.
                    List<MBReference> _references = mbservice.GetPayments(DateTime.Now.AddYears(-4), DateTime.Now);
                    TestGrid.ColumnsSource = typeof(MBReference).GetColumns();
                    TestGrid.ItemsSource = _references;
                }
            }
        }

        private void Button_Click2(object sender, System.Windows.RoutedEventArgs e)
        {
        }

    }
}
