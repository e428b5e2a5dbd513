/*
 * Acts as the wizard factory for the document-assignment step, keyed "DocumentMapping". CreateNew
 * passes the field directly, which holds the same value as the KeyId property, and the slide
 * shares the wizard's single view model.
 */
using System;
using RalnoRa.GC.Views.Wizard;
using GardeRel.ViewModel;

namespace GardeRel.Views
{
    public class DocumentMappingObject : IWizardObject
    {
		private string _keyId;
        private SageConverterViewModel _viewModel;

        public DocumentMappingObject(SageConverterViewModel viewModel)
        {
			_keyId = "DocumentMapping";
            _viewModel = viewModel;
        }

		public IWizardSlide CreateNew()
        {
            return new DocumentMappingSlide(_keyId, _viewModel);
        }

        public Type GetSlideType()
        {
            return typeof(DocumentMappingSlide);
        }

        public string KeyId
        {
            get
            {
                return _keyId;
            }
            set
            {
                _keyId = value;
            }
        }

		public WizardBarItem BarItem { get; set; }
    }
}
