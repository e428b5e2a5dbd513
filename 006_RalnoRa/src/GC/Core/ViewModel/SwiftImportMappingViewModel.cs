/*
 * Lets the user map the columns of a Swift import source to the import's data fields, then saves
 * that mapping. The constructor gets the fields from SwiftImportApplyViewModel.LoadConfig, passing
 * on the loadConfig flag. It reads the source's headers and orders the required fields. Only when
 * loadConfig is false does it try to match headers to fields automatically. Apply then checks that
 * no field reports an error, stores the fields with the header hash through ConfigProvider and
 * hands the new config back to the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace RalnoRa.GC.Core.ViewModel
{
    public class SwiftImportMappingViewModel
    {
        #region Private Members

        /// <summary>
        /// Kept so Apply can read ModelType and set Config on the source; _dataSource is its Source
        /// and supplies the header hash.
        /// </summary>
        private ISwiftImport _iSource;
        private string _selectedHeader;
        List<ImportDataField> _fields;
        SwiftImportDataSource _dataSource;
        ObservableCollection<string> _headers;
        ImportDataField _selectedOptionalField;
 
        #endregion

        #region Constructors

        public SwiftImportMappingViewModel(ISwiftImport source, bool loadConfig)
        {
            _iSource = source;
            _dataSource = _iSource.Source;

            // Order matters: headers and ordered fields must exist before MapHeadersToFields uses
            // them, and _fields is replaced by its result.
            var fields = SwiftImportApplyViewModel.LoadConfig(source, loadConfig);
            _headers = SwiftImportApplyViewModel.LoadHeaders(source.Source);
            _fields = SwiftImportApplyViewModel.OrganizeRequiredFields(fields);

            //if we do not have saved a config we try to map

            if (!loadConfig)
                _fields = SwiftImportApplyViewModel.MapHeadersToFields(_headers, _fields);
        }

        #endregion
        #region Public Properties

        public string SelectedHeader
        {
            get { return _selectedHeader; }
            set
            {
                _selectedHeader = value;               
            }
        }
        
        public List<ImportDataField> Fields
        {
            get { return _fields; }
        }

       public ObservableCollection<string> Headers
        {
            get { return _headers; }
        }

        public ImportDataField SelectedOptionalField
        {
            get {  return _selectedOptionalField;}
            set { _selectedOptionalField = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true only after the config is saved and assigned to the source. A validation
        /// failure shows a translated error message and returns false, and any exception is logged
        /// and also yields false.
        /// </summary>
        public bool Apply()
        {
            try
            {
                string error;
                if (CanApply(out error))
                {
                    var config = new SwiftImportConfig(_iSource.ModelType);
                    config.Fields = _fields;
                    config.Hash = _dataSource.GetHeaderHash();
                    new RalnoRa.Data.ConfigProvider().Save(config);
                    _iSource.Config = config;
                    return true;
                }
                else
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error,
                        Language.Translate(37828),
                         error);

                return false;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }

        }
        #endregion
        #region Private Members
        /// <summary>
        /// Passes only when no field has a non-empty Error. One faulty field out of ten is enough
        /// to block saving, and error then carries a translated message.
        /// </summary>
        private bool CanApply(out string error)
        {
            error = String.Empty;
            bool canApply = true;

            if (_fields.Count(x => !String.IsNullOrEmpty(x.Error)) > 0)
            {
                error = Language.Translate(37829);
                canApply = false;
            }

            return canApply;
        }
       
        #endregion
    }
}
