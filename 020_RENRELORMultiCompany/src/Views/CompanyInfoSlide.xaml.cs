/*
 * Code-behind for the company-details slide of the wizard, which reads the CompanyViewModel
 * through its CompanyInfoObject. Each editor check goes through the object's ValidateFieldRequest,
 * so the wizard's handler decides the error state of the control. Before moving on, the company
 * name must be filled in. Then nine editors are validated again, and the slide passes only if none
 * of them ends up with a validation error.
 */
using RENRELOR.MultiCompany.Views.Wizard;
using RalnoRa.GC.Views.Wizard;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Editors.Settings;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;

namespace RENRELOR.MultiCompany.Views
{
    public partial class CompanyInfoSlide : UserControl, IWizardSlide
    {
        readonly CompanyInfoObject _obj;

        public CompanyInfoSlide(CompanyInfoObject obj)
        {
            _obj = obj;
            InitializeComponent();
        }

        public CompanyInfoObject Obj
        {
            get
            {
                return _obj;
            }
        }

        public string KeyId
        {
            get
            {
                return _obj.KeyId;
            }
            // Values assigned here are dropped, so KeyId always mirrors the object.
            set
            {
            }
        }

        public string NextButtonText
        {
            get { return null; }
        }

        public object Result
        {
            get
            {
                return _obj.ViewModel;
            }
        }
        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        /// <summary>
        /// The sender must be the editor itself, because the wizard's handler looks up the error by
        /// that control's Name.
        /// </summary>
        private void Validate(object sender, RoutedEventArgs e)
        {
            // validate error
            _obj.ValidateFieldRequest?.Invoke(sender, e);
        }

        public void SlideLoaded()
        {


        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            // Going back is allowed only while a new company is being registered, and editing
            // existing data blocks it.
            return _obj.ViewModel.IsNew;
        }
        public bool CanNavigateNextSlide()
        {
            // An empty name stops here with a warning box, before any editor validation runs.
            if (string.IsNullOrEmpty(_obj.ViewModel.Company.CompanyName))
            {
                var msg = "Necessário preencher o nome da empresa.";
                MessageDispatcher.Dispatcher.Show(msg, "Aviso", MessageButton.OK, MessageImage.Warning);
                return false;
            }
            // A null event argument is fine here, and running validation first refreshes the error
            // flags read below, even for fields the user never touched.
            Validate(ComercialName, null);
            Validate(TaxNumer, null);
            Validate(Nif, null);
            Validate(PostCode, null);
            Validate(Address, null);
            Validate(Country, null);
            Validate(City, null);
            Validate(PhoneNumber, null);
            Validate(Email, null);

            // Every field validated above is included in this check.
            return !ComercialName.HasValidationError &&
                   !TaxNumer.HasValidationError &&
                   !Nif.HasValidationError &&
                   !PostCode.HasValidationError &&
                   !Address.HasValidationError &&
                   !Country.HasValidationError &&
                   !City.HasValidationError &&
                   !PhoneNumber.HasValidationError &&
                   !Email.HasValidationError;
        }
    }
}
