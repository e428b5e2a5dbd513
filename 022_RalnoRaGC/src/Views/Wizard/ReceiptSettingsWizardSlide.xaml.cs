using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The choices of a ReceiptSettingsWizardObject (bound to it); the step is left only when they
    /// are complete.
    /// </summary>
    public partial class ReceiptSettingsWizardSlide : UserControl, IWizardSlide
    {
        private readonly ReceiptSettingsWizardObject _settings;

        public ReceiptSettingsWizardSlide(ReceiptSettingsWizardObject settings)
        {
            KeyId = settings.KeyId;
            DataContext = _settings = settings;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => _settings;

        public List<Button> ExtraButtons => null;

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
            return _settings.IsValid();
        }
    }
}
