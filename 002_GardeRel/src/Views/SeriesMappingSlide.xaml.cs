/*
 * Code-behind for the step that maps series in a grid bound to the shared view model. SlideLoaded,
 * on its first call only, turns on the grid's loading panel and calls LoadSeries. The view model's
 * RefreshSeriesData event then refreshes the grid and hides the panel, so the panel stays up until
 * that event arrives. Moving on requires the view model to report that series are selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Views.Wizard;
using GardeRel.ViewModel;

namespace GardeRel.Views
{
    /// <summary>
    /// Interaction logic for SeriesMappingSlide.xaml
    /// </summary>
    public partial class SeriesMappingSlide : UserControl, IWizardSlide
    {
        #region Fields

        /// <summary>
        /// Guards SlideLoaded so LoadSeries runs only on the first call for this slide instance;
        /// later calls do not reload.
        /// </summary>
        bool _loaded;
        private string _keyId;
        private SageConverterViewModel _viewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SeriesMappingSlide(string keyId, SageConverterViewModel viewModel)
        {
            InitializeComponent();
            _keyId = keyId;
            _viewModel = viewModel;
            // The handler is attached before any load starts, so the refresh raised after the
            // first LoadSeries call is not missed.
            _viewModel.RefreshSeriesData += _viewModel_RefreshSeriesData;
            DataContext = viewModel;
        }

        #endregion

        private void _viewModel_RefreshSeriesData(object sender, EventArgs e)
        {
            // The grid is refreshed when the view model signals, and then the loading panel turned
            // on in SlideLoaded is hidden.
            SeriesGrid.RefreshData();
            SeriesGrid.ShowLoadingPanel = false;
        }

        #region IWizardSlide Membros

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;


        public string KeyId
        {
            get
            {
                return _keyId;
            }
            set
            {
                _keyId = value;
            }
        }

        public object Result
        {
            get { return null; }
        }

        public string NextButtonText
        {
            get { return null; }
        } 

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public void SlideLoaded()
        {
            if(!_loaded)
            {
                SeriesGrid.ShowLoadingPanel = true;
                _viewModel.LoadSeries();
                _loaded = true;
            }
        }

        public void SlideUnLoaded()
        {
            
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            // While SeriesSelected is false, a warning is shown and the wizard stays on this step.
            if (_viewModel.SeriesSelected())
            {
                return true;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Aviso", "Para poder importar avenças deve atribur as respectivas Séries");
                return false;
            }
        }

        #endregion
        #region IView Membros

        public event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;


        #endregion
    }
}
