/*
 * Code-behind for the step where movements to import are chosen; all its selection state lives in
 * the shared view model it binds to. A select-all check box sets ImportMovementsValue to the
 * all-movements value and resets it on uncheck. Navigation is never blocked here: the check that
 * something was chosen across tables, movements and documents is made in DocumentsImportSlide.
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
    /// Interaction logic for MovementsSetupSlide.xaml
    /// </summary>
    public partial class MovementsSetupSlide : UserControl, IWizardSlide
    {
        #region Fields

        private string _keyId;
        private SageConverterViewModel _viewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MovementsSetupSlide(string keyId, SageConverterViewModel viewModel)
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
            // Checking replaces any partial choice with the all-movements value.
            _viewModel.ImportMovementsValue = AllImportMovements.Value;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Example: after checking, the value equals AllImportMovements.Value, and unchecking
            // resets it to None. If the choice was changed elsewhere in between, unchecking leaves
            // it as it is.
            if (_viewModel.ImportMovementsValue == AllImportMovements.Value)
                _viewModel.ImportMovementsValue = ImportMovements.None;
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
            // Always true; no movement choice is required at this step.
            return true;
        }

        #endregion

        #region IView Membros

        public event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;


        #endregion
    }
}
