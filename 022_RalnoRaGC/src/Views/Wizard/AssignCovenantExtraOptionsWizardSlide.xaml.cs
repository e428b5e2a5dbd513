using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The covenant assignment wizard's options step: the covenant each chosen customer gets a copy of, edited in place
    /// (the copies are made from it when the wizard goes on); its result is the covenant.
    /// </summary>
    public partial class AssignCovenantExtraOptionsWizardSlide : UserControl, IWizardSlide
    {
        private readonly AssignCovenantExtraOptionsWizardObject _obj;

        public AssignCovenantExtraOptionsWizardSlide(AssignCovenantExtraOptionsWizardObject obj)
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

        public string NextButtonText => _obj.NextButtonText;

        public object Result => _obj.CA;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
            uiCovenant.SelectedObject = _obj.CA;
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => true;

        public bool CanNavigateNextSlide() => _obj.CA != null;
    }
}
