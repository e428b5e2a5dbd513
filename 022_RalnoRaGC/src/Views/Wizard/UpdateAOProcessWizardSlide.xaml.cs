using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>The step of the Angolan (AO) processes update (UpdateAOProcessWizardObject); its plainest form.</summary>
    public partial class UpdateAOProcessWizardSlide : UserControl, IWizardSlide
    {
        public UpdateAOProcessWizardSlide(string keyId)
        {
            KeyId = keyId;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }
        public string NextButtonText { get { return null; } }
        public object Result { get { return null; } }
        public List<Button> ExtraButtons { get { return null; } }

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
            return true;
        }
    }
}
