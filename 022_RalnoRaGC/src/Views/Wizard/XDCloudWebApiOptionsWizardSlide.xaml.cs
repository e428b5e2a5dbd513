using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>The choices of an XDCloudWebApiOptionsWizardObject (bound to it; it is the result).</summary>
    public partial class XDCloudWebApiOptionsWizardSlide : UserControl, IWizardSlide
    {
        private readonly XDCloudWebApiOptionsWizardObject _options;

        public XDCloudWebApiOptionsWizardSlide(XDCloudWebApiOptionsWizardObject options)
        {
            KeyId = options.KeyId;
            DataContext = _options = options;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => _options;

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
            return true;
        }
    }
}
