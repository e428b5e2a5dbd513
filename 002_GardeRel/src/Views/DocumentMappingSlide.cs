/*
 * Has the user assign documents, as a wizard step, in a grid bound to the shared view model.
 * SlideLoaded shows the grid's loading panel and asks the view model to load documents. The
 * RefreshDocumentsData event then redraws the grid and hides the panel. Next is refused with a
 * warning until the view model reports that the required documents are selected.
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
    /// Lógica de interacção para DocumentMappingSlide.xaml
    /// </summary>
    public partial class DocumentMappingSlide : UserControl, IWizardSlide
    {
        private string _keyId;
        private SageConverterViewModel _viewModel;

        public DocumentMappingSlide(string keyId, SageConverterViewModel viewModel)
        {
            InitializeComponent();

            _keyId = keyId;

            _viewModel = viewModel;
			// The loading panel is switched on only in SlideLoaded, so this handler is what clears
			// it after each load.
			_viewModel.RefreshDocumentsData += _viewModel_RefreshDocumentsData;

            DataContext = _viewModel;
        }

        void _viewModel_RefreshDocumentsData(object sender, EventArgs e)
        {
            DocumentsGrid.RefreshData();
            DocumentsGrid.ShowLoadingPanel = false;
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
            DocumentsGrid.ShowLoadingPanel = true;
            _viewModel.LoadDocuments();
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
            // DocumentsSelected is the only gate here. When it returns false, the warning about
            // assigning documents for covenant import is shown and the wizard stays on this slide.
            if (_viewModel.DocumentsSelected())
                return true;

            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Aviso", "Para poder importar avenças deve atribuir os respectivos documentos");
            return false;
        }

        #endregion
    }
}
