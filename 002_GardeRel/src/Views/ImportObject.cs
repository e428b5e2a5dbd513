/*
 * Wizard entry for the step that runs the import. Unlike the setup entries, it also carries the
 * CytaRioWizardManager and passes it, with the key and the shared view model, into each new
 * ImportSlide, so that slide can switch the wizard's navigation buttons during an import.
 */
using System;
using RalnoRa.GC.Views.Wizard;
using GardeRel;
using GardeRel.ViewModel;
using GardeRel.Wizard;

namespace GardeRel.Views
{
    public class ImportObject : IWizardObject
    {
        #region Fields

        private string _keyId;
        private SageConverterViewModel _viewModel;
        /// <summary>
        /// Kept only to hand on to ImportSlide; this class makes no calls on it.
        /// </summary>
        private CytaRioWizardManager _manager;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportObject(SageConverterViewModel viewModel, CytaRioWizardManager manager)
        {
            _keyId = "Import";
            _viewModel = viewModel;
            _manager = manager;
        }

        #endregion

        #region IWizardObject Membros

        public RalnoRa.GC.Views.Wizard.IWizardSlide CreateNew()
        {
            return new ImportSlide(_keyId, _viewModel, _manager);
        }

        #endregion

        #region IWizardObject Membros


        public Type GetSlideType()
        {
            return typeof(ImportSlide);
        }

        #endregion

        #region IWizardObjects Membros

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

        public RalnoRa.GC.Views.Wizard.WizardBarItem BarItem
        {
            get;
            set;
        }
        #endregion
    }
}
