using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The B2B subscription wizard's choice of the subscription's kind; its result is 0 for a public subscription and 1
    /// for one with a shared code (the wizard builds the next steps from it).
    /// </summary>
    public partial class B2bNewSubscriptionTypeWizardSlide : UserControl, IWizardSlide
    {
        public B2bNewSubscriptionTypeWizardSlide(string keyId)
        {
            KeyId = keyId;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => uiSharedCode.IsChecked == true ? 1 : 0;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => true;

        public bool CanNavigateNextSlide() => true;
    }
}
