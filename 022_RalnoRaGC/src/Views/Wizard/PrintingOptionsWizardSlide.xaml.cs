using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RalnoRa.GC.Views.CustomControls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The print step: the print options control over the wizard's print jobs; Result is the jobs as the user left them.
    /// The control is made each time the step shows, as the wizard fills the jobs just before.
    /// </summary>
    public partial class PrintingOptionsWizardSlide : UserControl, IWizardSlide
    {
        private readonly PrintingOptionsWizardObject _obj;
        private PrintingOptionsControl _options;

        public PrintingOptionsWizardSlide(PrintingOptionsWizardObject obj)
        {
            _obj = obj;
            KeyId = obj.KeyId;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => _options?.PrintLayoutOpts;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
            _options = new PrintingOptionsControl(_obj.Args);
            OptionsPanel.Content = _options;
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
