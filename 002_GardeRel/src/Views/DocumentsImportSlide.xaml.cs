/*
 * Code-behind for the wizard step where documents to import are chosen; it binds to the shared
 * view model and writes the selections into it. SlideLoaded asks the view model to load dates, and
 * the all-documents check box sets or clears ImportDocumentsValue. CanNavigateNextSlide refuses to
 * move on when nothing at all is chosen across tables, movements and documents; otherwise the view
 * model's CheckDocumentsImport decides.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RalnoRa.GC.Views.Wizard;
using GardeRel.ViewModel;
using GardeRel.Utils;
using DevExpress.Xpf.Editors;
using System.Windows;
using RalnoRa.GC.Utils;
using RalnoRa.Framework;

namespace GardeRel.Views
{
    /// <summary>
    /// Interaction logic for DocumentsImportSlide.xaml
    /// </summary>
    public partial class DocumentsImportSlide : UserControl, IWizardSlide
    {
        #region Fields

        private string _keyId;
        private SageConverterViewModel _viewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentsImportSlide(string keyId, SageConverterViewModel viewModel)
        {         
            InitializeComponent();
            _keyId = keyId;
            _viewModel = viewModel;
            // DataContext is set after InitializeComponent so the XAML bindings resolve against
            // the same view model the other slides share.
            DataContext = _viewModel;            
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
            // There is no load-once guard here, unlike SeriesMappingSlide, so dates are loaded
            // again on every call to SlideLoaded.
            _viewModel.LoadDates();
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
            // All three selections from the different steps are tested together. For example,
            // tables None, movements None and documents None shows a warning and stays on the
            // step, while a single non-None value among them moves on to CheckDocumentsImport.
            if (_viewModel.ImportTablesValue == ImportTables.None && _viewModel.ImportMovementsValue == ImportMovements.None && 
                _viewModel.ImportDocumentsValue == ImportDocuments.None)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Aviso", "Necessário selecionar uma tabela, um movimento ou um documento para proceder à importação");
                return false;
            }

            return _viewModel.CheckDocumentsImport();
        }

        #endregion
        #region IView Membros

        public event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;


        #endregion

        private void uiAllDocsCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _viewModel.ImportDocumentsValue = AllImportDocuments.Value;
        }

        private void uiAllDocsCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // The value is cleared only while it still equals the all-documents value. A selection
            // changed elsewhere after the box was checked is therefore not wiped when the box is
            // unchecked.
            if (_viewModel.ImportDocumentsValue == AllImportDocuments.Value)
                _viewModel.ImportDocumentsValue = ImportDocuments.None;
        }
    }
}
