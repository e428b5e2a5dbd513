using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard.Slides
{
    /// <summary>The account kind of the SIBS wizard; the choice goes to the settings' XDSIBSType on Next.</summary>
    public partial class XDSIBSOptionsWizardSlide : UserControl, IWizardSlide
    {
        private readonly XDSIBSOptionsWizardObject _obj;

        public XDSIBSOptionsWizardSlide(XDSIBSOptionsWizardObject obj)
        {
            _obj = obj;
            KeyId = obj.KeyId;
            InitializeComponent();
            OptionNewAccount.IsEnabled = obj.NotHasAccount;
            int type = obj.Settings.XDSIBSType == 0 && !obj.NotHasAccount ? 1 : obj.Settings.XDSIBSType;
            OptionNewAccount.IsChecked = type == 0;
            OptionExistingAccount.IsChecked = type == 1;
            OptionForgotPassword.IsChecked = type == 2;
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }
        public string NextButtonText { get { return null; } }
        public object Result { get { return _obj.Settings; } }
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
            _obj.Settings.XDSIBSType = OptionForgotPassword.IsChecked == true ? 2 : OptionExistingAccount.IsChecked == true ? 1 : 0;
            return true;
        }
    }
}
