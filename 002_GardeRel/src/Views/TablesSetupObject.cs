/*
 * Wizard entry for the tables setup step. It holds a key and the shared SageConverterViewModel,
 * builds a new TablesSetupSlide with both on each CreateNew, and reports that slide type through
 * GetSlideType without creating one.
 */
using System;
using RalnoRa.GC.Views.Wizard;
using GardeRel;
using GardeRel.ViewModel;

namespace GardeRel.Views
{
    public class TablesSetupObject : IWizardObject
    {
        #region Fields

        private string _keyId;
        private SageConverterViewModel _viewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TablesSetupObject(SageConverterViewModel viewModel)
        {
            // This fixed key is only the initial value; KeyId can replace it, and any CreateNew
            // call made after that passes the new value on.
            _keyId = "TablesSetup";
            _viewModel = viewModel;
        }

        #endregion

        #region IWizardObject Membros

        public RalnoRa.GC.Views.Wizard.IWizardSlide CreateNew()
        {
            return new TablesSetupSlide(_keyId, _viewModel);
        }

        #endregion

        #region IWizardObject Membros


        public Type GetSlideType()
        {
            return typeof(TablesSetupSlide);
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
