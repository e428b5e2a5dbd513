/*
 * Acts as the wizard factory for the database-connection step, keyed "DataBaseSetup". It produces
 * a DataBaseSetupSlide bound to the shared view model. The manager jumps here from company
 * selection when the connection test fails.
 */
using System;
using RalnoRa.GC.Views.Wizard;
using GardeRel.ViewModel;

namespace GardeRel.Views
{
    public class DataBaseSetupObject : IWizardObject
    {
		private string _keyId;
        private SageConverterViewModel _viewModel;

        public DataBaseSetupObject(SageConverterViewModel viewModel)
        {
			_keyId = "DataBaseSetup";
            _viewModel = viewModel;
        }

		public IWizardSlide CreateNew()
        {
            return new DataBaseSetupSlide(KeyId, _viewModel);
        }

        public Type GetSlideType()
        {
            return typeof(DataBaseSetupSlide);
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
