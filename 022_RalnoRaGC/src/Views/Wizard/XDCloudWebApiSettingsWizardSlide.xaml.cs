using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The cloud settings of an XDCloudWebApiSettingsWizardObject; the passwords are typed into
    /// password boxes and written to the settings when the step is left.
    /// </summary>
    public partial class XDCloudWebApiSettingsWizardSlide : UserControl, IWizardSlide
    {
        private readonly XDCloudWebApiSettingsWizardObject _settings;

        public XDCloudWebApiSettingsWizardSlide(XDCloudWebApiSettingsWizardObject settings)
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

        public object Result => _settings.Settings;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
            uiMainStorePanel.Visibility = _settings.UseMainStore ? Visibility.Visible : Visibility.Collapsed;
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
            if (_settings.Settings != null)
            {
                _settings.Settings.Pass = uiPass.Password;
                _settings.Settings.MainStorePass = uiMainStorePass.Password;
            }
            return _settings.IsValid();
        }
    }
}
