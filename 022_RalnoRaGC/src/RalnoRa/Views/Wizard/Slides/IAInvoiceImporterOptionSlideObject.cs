using System;
using RalnoRa.Entities;
using RalnoRa.GC.Views.Wizard;

namespace RalnoRa.Views.Wizard.Slides
{
    /// <summary>
    /// The first step of the invoice importer wizard: register a new account or sign in with an
    /// existing one (the view model's IsAuthentication).
    /// </summary>
    public class IAInvoiceImporterOptionSlideObject : IWizardObject
    {
        public IAInvoiceImporterOptionSlideObject(WizardBarItem barItem, IADocumentImporter viewModel = null)
        {
            BarItem = barItem;
            ViewModel = viewModel ?? new IADocumentImporter();
        }

        public IADocumentImporter ViewModel { get; set; }

        /// <summary>Signing in with an existing account is the choice offered first.</summary>
        public bool HasAccount { get; set; }

        public string KeyId
        {
            get { return BarItem?.KeyId; }
            set { }
        }

        public WizardBarItem BarItem { get; set; }

        public IWizardSlide CreateNew()
        {
            return new IAInvoiceImporterOptionSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(IAInvoiceImporterOptionSlide);
        }
    }
}
