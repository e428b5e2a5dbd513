/*
 * Acts as the wizard factory for the company-selection step. It holds the key "CompanySelection",
 * which the manager's navigation switch matches, and builds a CompanySelectionSlide that shares
 * the view model passed in.
 */
using System;
using RalnoRa.GC.Views.Wizard;
using GardeRel.ViewModel;

namespace GardeRel.Views
{
    public class CompanySelectionObject : IWizardObject
    {
		private string _keyId;
        private SageConverterViewModel _viewModel;

        public CompanySelectionObject(SageConverterViewModel viewModel)
        {
			_keyId = "CompanySelection";
            _viewModel = viewModel;
        }

		public IWizardSlide CreateNew()
        {
            return new CompanySelectionSlide(KeyId, _viewModel);
        }

        public Type GetSlideType()
        {
            return typeof(CompanySelectionSlide);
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
