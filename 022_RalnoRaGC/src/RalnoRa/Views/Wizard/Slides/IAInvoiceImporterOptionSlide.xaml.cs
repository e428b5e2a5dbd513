using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RalnoRa.GC.Views.Wizard;

namespace RalnoRa.Views.Wizard.Slides
{
    /// <summary>The choice between registering an account and signing in; the wizard skips the register step for the latter.</summary>
    public partial class IAInvoiceImporterOptionSlide : UserControl, IWizardSlide
    {
        private readonly IAInvoiceImporterOptionSlideObject _obj;

        public IAInvoiceImporterOptionSlide(IAInvoiceImporterOptionSlideObject obj)
        {
            _obj = obj;
            InitializeComponent();
            OptionAuthentication.IsChecked = obj.HasAccount || obj.ViewModel.IsAuthentication;
            OptionRegister.IsChecked = OptionAuthentication.IsChecked != true;
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId
        {
            get { return _obj.KeyId; }
            set { }
        }

        public string NextButtonText { get { return null; } }
        public object Result { get { return _obj; } }
        public List<Button> ExtraButtons { get { return new List<Button>(); } }

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            return false;
        }

        /// <summary>The choice goes to the view model (signing in, or registering).</summary>
        public bool CanNavigateNextSlide()
        {
            _obj.ViewModel.IsAuthentication = OptionAuthentication.IsChecked == true;
            _obj.ViewModel.IsRegistration = !_obj.ViewModel.IsAuthentication;
            return true;
        }
    }
}
