/*
 * Shows, as a wizard step, the companies held by the shared view model in a grid. The grid starts
 * with its loading panel visible. SlideLoaded asks the view model to load companies, and the view
 * model's RefreshCompanyData event then hides the panel and redraws the grid. Before the wizard
 * moves on, the view model's database configuration is checked and any error text is shown as a
 * warning.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Wizard;
using GardeRel.ViewModel;

namespace GardeRel.Views
{
    /// <summary>
    /// Lógica de interacção para CompanySelectionSlide.xaml
    /// </summary>
    public partial class CompanySelectionSlide : UserControl, IWizardSlide
    {
        private string _keyId;
        private SageConverterViewModel _viewModel;

        public CompanySelectionSlide(string keyId, SageConverterViewModel viewModel)
        {
            InitializeComponent();

            _keyId = keyId;

            _viewModel = viewModel;
			// This event is the only thing in this class that clears the loading panel switched on
			// at the end of the constructor.
			_viewModel.RefreshCompanyData += _viewModel_RefreshCompanyData;

            DataContext = _viewModel;

            uiCompanyGrid.ShowLoadingPanel = true;
        }

        void _viewModel_RefreshCompanyData(object sender, EventArgs e)
        {
            uiCompanyGrid.ShowLoadingPanel = false;
            uiCompanyGrid.RefreshData();
        }

        #region IWizardSlide Members

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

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
            _viewModel.LoadCompanys();
        }

        public void SlideUnLoaded()
        {

        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        /// <summary>
        /// GetDBConfig reports a problem through companyError and the warning is shown, but both
        /// branches return true, so this check informs the user without stopping navigation.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            string companyError = string.Empty;
            if (_viewModel.GetDBConfig(out companyError))
                return true;

            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Aviso", companyError);
            return true;
        }

        #endregion
    }
}
