/*
 * Defines a wizard step where the user picks a license file, which fills the CompanyViewModel with
 * company data. UploadCompanySlideObject is the factory for the slide. It carries the key, the
 * view model and a ValidateFieldRequest callback that the wizard assigns. The slide routes all
 * field validation through that callback and allows the next step only when the license field has
 * no validation error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DevExpress.Xpf.Editors;
using Microsoft.Win32;
using RENRELOR.MultiCompany.Business;
using RENRELOR.MultiCompany.ViewModel;
using RENRELOR.MultiCompany.Views.Wizard;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.GC.Utils;

namespace RENRELOR.MultiCompany.Views
{
    /// <summary>
    /// The wizard keeps this object and calls CreateNew to build the visual slide, which then reads
    /// the key and view model from it.
    /// </summary>
    public class UploadCompanySlideObject : IWizardObject
    {
        private readonly CompanyViewModel _viewModel;

        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }
        public EventHandler<RoutedEventArgs> ValidateFieldRequest { get; set; }

        public CompanyViewModel ViewModel => _viewModel;

        public IWizardSlide CreateNew()
        {
            return new UploadCompanySlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(UploadCompanySlide);
        }

        /// <summary>
        /// A null bar item gives an empty key and leaves BarItem null.
        /// </summary>
        public UploadCompanySlideObject(WizardBarItem barItem, CompanyViewModel viewModel)
            : this(barItem != null ? barItem.KeyId : "", viewModel)
        {
            BarItem = barItem;
        }

        public UploadCompanySlideObject(string keyId, CompanyViewModel viewModel)
        {
            KeyId = keyId;
            _viewModel = viewModel;
        }
    }

    public partial class UploadCompanySlide : IWizardSlide
    {
        private UploadCompanySlideObject _obj;

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public UploadCompanySlide(UploadCompanySlideObject obj)
        {
            _obj = obj;
            InitializeComponent();

            // The configuration files are reloaded each time a slide instance is built.
            ApplicationConfigurator.LoadConfigurationFiles();
        }

        public string KeyId
        {
            get => _obj.KeyId;
            // Assignments are ignored, so the key always comes from the factory object.
            set { }
        }

        public string NextButtonText => null;
        public object Result => _obj.ViewModel;
        public List<System.Windows.Controls.Button> ExtraButtons => null;

        public UploadCompanySlideObject Obj => _obj;

        /// <summary>
        /// This depends on ValidateFieldRequest setting the editor's error state. If the callback
        /// is unset, no error is set and navigation is allowed.
        /// </summary>
        public bool CanNavigateNextSlide()
        {
            Validate(fileLicense, null);
            return !fileLicense.HasValidationError;
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        private void ButtonUploadLicense_Click(object sender, RoutedEventArgs e)
        {
            ButtonUpload_Click("Archivos de licencia (*.lic)|*.lic", fileLicense);
        }

        /// <summary>
        /// On confirmation, the chosen path is shown, the company info is loaded from the license,
        /// and then the license field is revalidated. Cancelling the dialog changes nothing.
        /// </summary>
        private void ButtonUpload_Click(string filter, TextButtonBox targetTextBox)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = filter,
                FilterIndex = 1,
                Multiselect = false
            };

            if (openFileDialog.ShowDialog() == true)
            {
                targetTextBox.Text = openFileDialog.FileName;
                _obj.ViewModel.LoadCompanyInfoFromLicense(openFileDialog.FileName);

                Validate(fileLicense, null);
            }
        }

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            _obj.ValidateFieldRequest?.Invoke(sender, e);
        }
    }
}
