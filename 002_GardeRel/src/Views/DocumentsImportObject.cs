/*
 * Wizard entry for the documents-import step. It holds a key and the shared
 * SageConverterViewModel, and each CreateNew call builds a fresh DocumentsImportSlide with that
 * same key and view model, so choices made on the slide live in the view model and not in the
 * slide.
 */
using System;
using RalnoRa.GC.Views.Wizard;
using GardeRel;
using GardeRel.Utils;
using GardeRel.ViewModel;

namespace GardeRel.Views
{
    public class DocumentsImportObject : IWizardObject
    {
        #region Fields

        private string _keyId;
        private SageConverterViewModel _viewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentsImportObject(SageConverterViewModel viewModel)
        {
            // The key starts fixed, but the KeyId setter can replace it, and any CreateNew call
            // made after that passes the new value to the slide.
            _keyId = "DocumentsImport";
            _viewModel = viewModel;
        }

        #endregion


        #region IWizardObject Membros

        public RalnoRa.GC.Views.Wizard.IWizardSlide CreateNew()
        {
            return new DocumentsImportSlide(_keyId, _viewModel);
        }

        #endregion

        #region IWizardObject Membros


        /// <summary>
        /// The type returned here matches the slide that CreateNew builds.
        /// </summary>
        public Type GetSlideType()
        {
            return typeof(DocumentsImportSlide);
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
