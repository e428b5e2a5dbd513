/*
 * Fills in latitude and longitude for a presenter's entities on a background thread, looking up
 * coordinates through Bing Maps. SetParent must run first: it hooks the dialog's Loaded event,
 * which calls Start once, disables the dialog's OK button and launches the worker. The worker
 * walks every entity, saves new coordinates through the presenter, reports progress that the
 * control shows as a percentage and a count, and finally asks the presenter to reload its list.
 * Completion re-enables OK, and Cancel stops the loop before the next entity.
 */
namespace RalnoRa.GC.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using RalnoRa.Framework;
    using RalnoRa.GC.Views.CustomControls;

    public partial class BulkGeoLocalize : UserControl
    {
        #region Members

        private IGeoLocalize _presenter;
        private BackgroundWorker _bw;
        private int _currentEntity;
        private int _entityCount;
        private GenericDialogView _parent;
        /// <summary>
        /// When true, entities that already have coordinates are looked up again.
        /// </summary>
        private bool _getAll;

        #endregion Members

        #region Constructor

        public BulkGeoLocalize(IGeoLocalize presenter, bool getAllCoordinates)
        {
            _presenter = presenter;
            InitializeComponent();
            _getAll = getAllCoordinates;
        }

        #endregion

        #region Public Methods

        public void Start()
        {
            // Needs SetParent to have run first, since _parent is dereferenced here.
            _parent.OK_Button.IsEnabled = false;
            _bw = new BackgroundWorker();
            _bw.DoWork += _bw_DoWork;
            _bw.ProgressChanged += _bw_ProgressChanged;
            _bw.RunWorkerCompleted += _bw_RunWorkerCompleted;
            _bw.WorkerSupportsCancellation = true;
            _bw.WorkerReportsProgress = true;
            _bw.RunWorkerAsync();
        }

        public void SetParent(GenericDialogView parent)
        {
            _parent = parent;
            parent.Loaded += Parent_Loaded;
        }

        private void Parent_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Start();
            // Unsubscribing means the worker starts only on the first Loaded, even if the dialog
            // loads again.
            _parent.Loaded -= Parent_Loaded;
        }

        private void _bw_DoWork(object sender, DoWorkEventArgs e)
        {
            _entityCount = _presenter.AllEntities.Count;
            _currentEntity = 0;
            var countryArray = RalnoRa.Utils.Localization.GetISO31661Alpha2();
               
            foreach (var item in _presenter.AllEntities)
            {
                // Incremented before the cancel check, so the count includes the entity now being
                // handled.
                _currentEntity++;
                if (_bw.CancellationPending)
                {
                    break;
                }
                               
                // && binds tighter than ||, so an entity qualifies when both coordinates are
                // empty, or always when _getAll is set.
                if (string.IsNullOrEmpty(item.Latitude) && string.IsNullOrEmpty(item.Longitude) || _getAll)
                {                   
                    // Entities missing an address, state or country are skipped but still counted
                    // toward progress.
                    if (!string.IsNullOrEmpty(item.Address) && !string.IsNullOrEmpty(item.State) && !string.IsNullOrEmpty(item.Country))                   
                    {
                        string bingMapsKey = RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.BingMapsApiKey;
                        var coords = Business.BingMaps.GetCoordinates(item.Address.Replace("\n", "").Replace("\r", ""), item.State, item.Country, bingMapsKey, false);

                        if (coords != null)
                        {
                            // Replacing commas keeps a dot decimal separator under cultures that
                            // format doubles with a comma, e.g. "45,5" becomes "45.5".
                            item.Latitude = coords[0].ToString().Replace(",", ".");
                            item.Longitude = coords[1].ToString().Replace(",", ".");
                            _presenter.UpdateGeoCoordinates(item);
                        }
                        
                    }
                }

                // For example, 3 of 8 entities gives 0.375, reported as 37 after truncation.
                double progressPercentage = (double)_currentEntity / (double)_entityCount;
                _bw.ReportProgress((int)(progressPercentage * 100));
            }

            _presenter.SendReloadDataListMessage();
        }

        private void _bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                uiProgress.Dispatcher.BeginInvoke(new Action(() =>
                {
                    uiProgress.Value = e.ProgressPercentage;
                    // Reads the shared counters rather than the event data, so the count can run
                    // ahead of the bar's value.
                    uiProgress.Content = string.Format("{0} / {1}", _currentEntity, _entityCount);
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception)
            { }
        }

        private void _bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _parent.OK_Button.IsEnabled = true;
        }

        public void Cancel()
        {
            // The null and pending checks skip the call before Start or when a cancel was already
            // requested.
            if (_bw != null && _bw.WorkerSupportsCancellation && !_bw.CancellationPending)
            {
                _bw.CancelAsync();
            }
        }

        #endregion
    }
}
