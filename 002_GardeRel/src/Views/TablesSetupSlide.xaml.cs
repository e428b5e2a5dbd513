/*
 * Code-behind for the step where tables to import are chosen; all its selection state lives in the
 * shared view model it binds to. A select-all check box sets ImportTablesValue to the all-tables
 * value and resets it on uncheck. Navigation is never blocked here: the check that something was
 * chosen across tables, movements and documents is made in DocumentsImportSlide.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Views.Wizard;
using GardeRel.Utils;
using GardeRel.ViewModel;

namespace GardeRel.Views
{
    /// <summary>
    /// Interaction logic for TablesSetupSlide.xaml
    /// </summary>
    public partial class TablesSetupSlide : UserControl, IWizardSlide
    {
        #region Fields

        private string _keyId;
        private SageConverterViewModel _viewModel;
        
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TablesSetupSlide(string keyId, SageConverterViewModel viewModel)
        {
            InitializeComponent();
            _keyId = keyId;
            _viewModel = viewModel;
            DataContext = _viewModel;
        }

        #endregion

        #region Events

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {        
            // Checking replaces any partial table choice with the all-tables value.
            _viewModel.ImportTablesValue = AllImportTables.Value;            
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Example: after checking, the value equals AllImportTables.Value, and unchecking
            // resets it to None. If the choice was changed elsewhere in between, unchecking leaves
            // it as it is.
            if(_viewModel.ImportTablesValue == AllImportTables.Value)
                _viewModel.ImportTablesValue = ImportTables.None;            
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
            // Always true; no table choice is required at this step.
            return true;
        }

        #endregion
        #region IView Membros

        public event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;


        #endregion
    }
}
