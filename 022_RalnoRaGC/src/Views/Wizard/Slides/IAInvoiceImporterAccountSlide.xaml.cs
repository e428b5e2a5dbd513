using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using Localization = RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard.Slides
{
    /// <summary>
    /// The register step of the invoice importer wizard: a new account (user, e-mail, password)
    /// is registered with the importer service; the editors are checked by the wizard's field
    /// validation (named as the view model's properties).
    /// </summary>
    public partial class IAInvoiceImporterAccountSlide : UserControl, IWizardSlide
    {
        private readonly IAInvoiceImporterAccountSlideObject _obj;

        public IAInvoiceImporterAccountSlide(IAInvoiceImporterAccountSlideObject obj)
        {
            _obj = obj;
            _obj.ViewModel.ClearPasswordFields();
            InitializeComponent();
        }

        public IAInvoiceImporterAccountSlideObject Obj
        {
            get { return _obj; }
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId
        {
            get { return _obj.KeyId; }
            set { }
        }

        public string NextButtonText { get { return null; } }
        public object Result { get { return _obj; } }
        public List<Button> ExtraButtons { get { return new List<Button>(); } }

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

        /// <summary>The fields must be valid and the service must register the account.</summary>
        public bool CanNavigateNextSlide()
        {
            var editors = new DevExpress.Xpf.Editors.BaseEdit[] { Username, Email, Password, ConfirmedPassword };
            foreach (var editor in editors)
                _obj.ValidateFieldRequest?.Invoke(editor, new RoutedEventArgs());
            if (editors.Any(x => x.HasValidationError))
                return false;

            var cancel = new CancelEventArgs();
            _obj.ValidateRequest?.Invoke(this, cancel);
            if (cancel.Cancel || _obj.DocumentImporterManager == null)
                return false;

            var response = _obj.DocumentImporterManager.UserRegistration(_obj.ViewModel);
            if (!response.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(65), response.Message?.ToString());
                return false;
            }
            _obj.ViewModel.IsRegistration = false;
            _obj.ViewModel.IsAuthentication = true;
            return true;
        }

        private void ValidateValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            _obj.ValidateFieldRequest?.Invoke(sender, e);
        }
    }
}
