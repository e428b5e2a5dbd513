/*
 * Runs a three-step wizard (option, register, authentication) that sets up the IADocumentImporter
 * held in the view model's SmartConnectionEditing. The constructor adds the bar items and the
 * slide objects in matching order, wires field validation for the register and authentication
 * slides, and then shows the wizard. One DocumentImporterManager is shared by those two slides and
 * disposed when the wizard closes. The navigation overrides can skip register on the way forward,
 * jump straight back to option, and allow finishing from register or authentication.
 */
using System;
using System.ComponentModel;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.GC.Views.Wizard;
using RalnoRa.GC.Views.Wizard.Slides;
using RalnoRa.Utils;
using Localization = RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.Views.Wizard.Slides;

namespace RalnoRa.Views.Wizard
{
    public class IAInvoiceImporterWizardManager : WizardManager
    {
        private readonly SmartConnectionsViewModel _viewModel = null;
        private readonly IADocumentImporter _importViewModel = null;
        /// <summary>
        /// This one manager is shared by the account and authentication slides and disposed in
        /// OnClose, so slides must not use it after the wizard closes.
        /// </summary>
        private readonly DocumentImporterManager _documentImporterManager = new DocumentImporterManager();

        public IAInvoiceImporterWizardManager(SmartConnectionsViewModel viewModel)
        {
            _viewModel = viewModel;
            // SmartConnectionEditing must be an IADocumentImporter. Otherwise the as-cast yields
            // null and the IsNew assignment on the next line throws.
            _importViewModel = viewModel.SmartConnectionEditing as IADocumentImporter;
            _importViewModel.IsNew = true;
            AddWizardBarItem("option", Localization.Language.Translate(44310), Localization.Language.Translate(46820));
            AddWizardBarItem("register", Localization.Language.Translate(42985), Localization.Language.Translate(46042));
            AddWizardBarItem("authentication", Localization.Language.Translate(44854), Localization.Language.Translate(46822));
            // Objects are added in the same order as BarItems, so ObjectsList[i] belongs to
            // BarItems[i]. HasAccount is true when the manager has no configuration yet.
            ObjectsList.Add(new IAInvoiceImporterOptionSlideObject(BarItems[0], _importViewModel) { HasAccount = !_documentImporterManager.HasConfiguration });
            ObjectsList.Add(new IAInvoiceImporterAccountSlideObject(BarItems[1], _importViewModel) { DocumentImporterManager = _documentImporterManager });
            ObjectsList.Add(new IAInvoiceImporterAuthenticationSlideObject(BarItems[2], _importViewModel) { DocumentImporterManager = _documentImporterManager, SmartConnectionsViewModel = viewModel });
            // Only the account and authentication slides get field validation; the option slide
            // has none.
            ValidationHandlers(ObjectsList[1]);
            ValidationHandlers(ObjectsList[2]);
            // The wizard is shown from the constructor, so creating this manager is what opens it.
            ShowDialog();
        }

        public void ShowDialog()
        {
            ShowDialog(Localization.Language.Translate(46821), 480, 400, true, true, true);
        }

        private void AddWizardBarItem(string id, string title, string subtitle)
        {
            BarItems.Add(new WizardBarItem(id, title, subtitle));
        }

        private void ValidationHandlers(IWizardObject objWizard)
        {
            IAInvoiceImporterAccountSlideObject objAccount = objWizard as IAInvoiceImporterAccountSlideObject;
            if (objAccount != null)
            {
                objAccount.ValidateFieldRequest += ValidateFieldRequest;
                return;
            }
            IAInvoiceImporterAuthenticationSlideObject objAuthentication = objWizard as IAInvoiceImporterAuthenticationSlideObject;
            if (objAuthentication != null)
            {
                objAuthentication.ValidateFieldRequest += ValidateFieldRequest;
            }
        }

        private void ValidateFieldRequest(object sender, RoutedEventArgs e)
        {
            var element = (DevExpress.Xpf.Editors.BaseEdit)sender;
            // The error comes from the SmartConnectionsViewModel's IDataErrorInfo indexer, keyed
            // by the editor's Name. Each validated editor's name must therefore match the property
            // the view model checks.
            string errorDescription = ((IDataErrorInfo)_viewModel)[element.Name];
            // A null or empty error clears both the tooltip and the validation error.
            if (!string.IsNullOrEmpty(errorDescription))
            {
                element.SetToolTip(errorDescription);
                DevExpress.Xpf.Editors.Helpers.BaseEditHelper.SetValidationError(element, new DevExpress.Xpf.Editors.Validation.BaseValidationError(errorDescription, new Exception(errorDescription), DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical));
                return;
            }
            element.SetToolTip(null);
            DevExpress.Xpf.Editors.Helpers.BaseEditHelper.SetValidationError(element, null);
        }

        public override bool OnWizarFinish()
        {
            // On the authentication step the three checks short-circuit in order. The editing
            // connection must still be this same importer instance, the slide must authenticate,
            // and only then is the connection validated and saved.
            switch (Slide.KeyId)
            {
                case "register":
                    return Slide.CanNavigateNextSlide();
                case "authentication":
                {
                    return _importViewModel == _viewModel.SmartConnectionEditing && Slide.CanNavigateNextSlide() && _viewModel.NewSmartConnectionValidateAndSave();
                }
                default:
                    return false;
            }
        }

        public override void SlideLoaded()
        {
            if (Slide.KeyId.Equals("register"))
            {
                // Nothing here hides the Cancel button again when other slides load.
                ButtonCancel.Visibility = Visibility.Visible;
            }
        }

        public override void BarItemRequestPreviousSlide(int index)
        {
            switch (Slide.KeyId)
            {
                case "register":
                    break;
                case "authentication":
                    // Going back from authentication always lands on option (index 0). Any slide
                    // other than register or authentication, such as option, ignores the request.
                    index = 0;
                    break;
                default:
                    return;
            }
            base.BarItemRequestPreviousSlide(index);
        }

        public override void BarItemRequestNextSlide(int index)
        {
            // When the importer already uses authentication, going forward from option skips
            // register: the requested index grows by one, so 1 becomes 2.
            if (Slide.KeyId.Equals("option") && _importViewModel.IsAuthentication)
            {
                index++;
            }
            base.BarItemRequestNextSlide(index);
        }
        public override bool OnClose(bool cancelButton = false)
        {
            // Returns true whether or not Cancel was pressed, after releasing the shared manager.
            _documentImporterManager.Dispose();
            return true;
        }
    }
}
