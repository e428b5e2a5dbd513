/*
 * Code-behind for the step that maps taxes in a grid bound to the shared view model. SlideLoaded
 * turns on the grid's loading panel and calls LoadTaxes. The view model's RefreshTaxesData event
 * then refreshes the grid and hides the panel. Moving on requires the view model to report that
 * taxes are selected.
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
    /// Interaction logic for TaxesMappingSlide.xaml
    /// </summary>
    public partial class TaxesMappingSlide : UserControl, IWizardSlide
    {
        #region Fields

        private string _keyId;
        private SageConverterViewModel _viewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TaxesMappingSlide(string keyId, SageConverterViewModel viewModel)
        {
            InitializeComponent();
            _keyId = keyId;
            _viewModel = viewModel;
            // The handler is attached in the constructor, before SlideLoaded can start a load, so
            // no refresh signal is missed.
            _viewModel.RefreshTaxesData += _viewModel_RefreshTaxesData;
            DataContext = viewModel;
        }

        private void _viewModel_RefreshTaxesData(object sender,EventArgs e)
        {
            // The grid is refreshed when the view model signals, and then the loading panel turned
            // on in SlideLoaded is hidden.
            TaxesGrid.RefreshData();
            TaxesGrid.ShowLoadingPanel = false;
        }

        #endregion
        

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
            // Unlike SeriesMappingSlide there is no load-once flag, so each call to SlideLoaded
            // shows the panel and calls LoadTaxes again.
            TaxesGrid.ShowLoadingPanel = true;
            _viewModel.LoadTaxes();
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
            // While TaxesSelected is false, a warning is shown and the wizard stays on this step.
            if (_viewModel.TaxesSelected())
            {
                return true;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Aviso", "Para continuar com a importação deve atribur os respectivos Impostos");
                return false;
            }
        }




        #endregion
        #region IView Membros

        public event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;


        #endregion




    }
}
