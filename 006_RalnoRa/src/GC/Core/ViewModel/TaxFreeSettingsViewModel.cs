/*
 * Holds the tax-free settings edited in a view, validates them and saves them. On construction it
 * collects the zero-rate taxes for the exemption list, reads the stored TaxFreeSettings and, when
 * TaxFreeManager has an external provider, attaches that provider's own settings. Setting
 * TransactionType resets the dependent exemption values and raises change notifications for the
 * bound properties, while the IDataErrorInfo members report the first failing rule. Save writes
 * the settings only when Error is empty and always without the provider settings, which are saved
 * only through ShowExternalSettings once the provider's window returns true. Both save paths
 * notify subscribers of TaxFreeSettings.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Entities.TaxFree;
using RalnoRa.Utils;
using System.ComponentModel;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    public class TaxFreeSettingsViewModel : IDataErrorInfo, INotifyPropertyChanged
    {
        #region Private Members
        /// <summary>
        /// Backing object for every bound property; Save and ShowExternalSettings both persist from
        /// it.
        /// </summary>
        private TaxFreeSettings _settings;
        private ConfigProvider _provider = new ConfigProvider();
        /// <summary>
        /// Filled only by LoadTaxes in the constructor, so taxes added later appear only in a new
        /// instance.
        /// </summary>
        private List<XConfigTaxCodeBE> _vatExemptTaxIdList = new List<XConfigTaxCodeBE>();
        #endregion
        #region Construtor
        public TaxFreeSettingsViewModel()
        {
            LoadTaxes();

            // Get fills the instance passed in; when it returns false a fresh default instance
            // replaces it.
            _settings = new TaxFreeSettings();           
            
            if (!_provider.Get(_settings))
                _settings = new TaxFreeSettings();

            if (TaxFreeManager.TaxFreeProvider != null)
            {
                // The provider supplies its own settings type, which ConfigProvider fills before
                // it is attached as ProviderSettings.
                IConfig config = TaxFreeManager.TaxFreeProvider.NewSettingsInstance();
                _provider.Get(config);
                _settings.ProviderSettings = config;
            }
        }
        #endregion
        #region public
        /// <summary>
        /// Em caso de usar um provider externo devolve true
        /// </summary>
        public bool HasExternalProvider
        {
            get { return TaxFreeManager.TaxFreeProvider != null; }
        }

        /// <summary>
        /// O Nome do Provider, ou uma string vazia no caso de não existir provider
        /// </summary>
        public string ExternalProviderName
        {
            get { return TaxFreeManager.TaxFreeProvider != null ? TaxFreeManager.TaxFreeProvider.Name : String.Empty; }
        }

        /// <summary>
        /// O ícone do Provider, ou null no caso de não existir
        /// </summary>
        public Uri ExternalProviderIcon
        {
            get { return TaxFreeManager.TaxFreeProvider != null ? TaxFreeManager.TaxFreeProvider.Icon : null; }
        }
        #endregion
        #region Properties
        public bool HasTaxSet
        {
            // True for any type other than None; DefaultFilePath is validated only in that case.
            get { return _settings.TransactionType != TaxFreeTransactionType.None; }
        }

        public TaxFreeSettings Settings
        {
            get { return _settings; }
        }

        public TaxFreeTransactionType TransactionType
        {
            get { return _settings.TransactionType; }
            set
            {
                // After both checks, VatExemptTaxId and SuretyItemKeyId keep their values only
                // when the type is ExemptInvoiceStockSurety; every other type ends with -1 and
                // null.
                _settings.TransactionType = value;

                if ((_settings.TransactionType != TaxFreeTransactionType.ExemptInvoiceStock) &&
                    (_settings.TransactionType != TaxFreeTransactionType.ExemptInvoiceStockSurety))
                    _settings.VatExemptTaxId = -1;

                if (_settings.TransactionType != TaxFreeTransactionType.ExemptInvoiceStockSurety)
                {
                    _settings.VatExemptTaxId = -1;
                    _settings.SuretyItemKeyId = null;
                }

                // Several read-only properties derive from TransactionType, so all bound names are
                // raised together.
                RaiseProperties();
            }
        }
       
        public string DefaultFilePath
        {
            get { return _settings.DefaultFilePath; }
            set
            {
                _settings.DefaultFilePath = value;
                RaisePropertyChanged("DefaultFilePath");                
            }
        }

        public List<XConfigTaxCodeBE> VatExemptTaxIdList
        {
           get { return _vatExemptTaxIdList ; }
        }

        public bool ExemptIsEnabled
        {
          // Enables the exemption-tax choice for the two exempt invoice types, the same types for
          // which VatExemptTaxId is required.
          get {return _settings.TransactionType == TaxFreeTransactionType.ExemptInvoiceStock ||
                      _settings.TransactionType == TaxFreeTransactionType.ExemptInvoiceStockSurety;}
        }

        public int VatExemptTaxId
        {
            get { return _settings.VatExemptTaxId; }
            set
            {
                _settings.VatExemptTaxId = value;
                RaisePropertyChanged("VatExemptTaxId");
            }
        }

        public bool SuretyIsEnabled
        {
            get { return _settings.TransactionType == TaxFreeTransactionType.ExemptInvoiceStockSurety; }
        }

        public string SuretyItemKeyId
        {
            get { return _settings.SuretyItemKeyId; }
            set 
            {
                // The description is looked up from the key, so both names are raised.
                _settings.SuretyItemKeyId = value; 
                RaisePropertyChanged("SuretyItemKeyId");
                RaisePropertyChanged("SuretyItemDescription");
            }
        }

        public string SuretyItemDescription
        {
            get
            {
                // Yields null instead of a lookup exception when the key is empty or absent from
                // the global item dictionary.
                if (String.IsNullOrEmpty(_settings.SuretyItemKeyId) ||
                    !GlobalVars.GlobalDictionaryItems.ContainsKey(_settings.SuretyItemKeyId))
                    return null;
     
                return GlobalVars.GlobalDictionaryItems[_settings.SuretyItemKeyId].Description;
            }
        }


 #endregion
        #region Private Methods

        private void RaiseProperties()
        {
            RaisePropertyChanged("HasTaxSet");
            RaisePropertyChanged("TransactionType");
            RaisePropertyChanged("DefaultFilePath");

            RaisePropertyChanged("ExemptIsEnabled");
            RaisePropertyChanged("VatExemptTaxId");
            RaisePropertyChanged("SuretyIsEnabled");
            RaisePropertyChanged("VatSuretyTaxId");

            RaisePropertyChanged("SuretyItemKeyId");
            RaisePropertyChanged("SuretyItemDescription");
        }
     
        /// <summary>
        /// A tax is listed only when its primary tax for the configured region exists, has rate 0
        /// and carries exemption key M05; a regional tax at rate 23, or one at 0 with another key,
        /// is skipped.
        /// </summary>
        private void LoadTaxes()
        {
            //para efeito de isenção de iva carregamos apenas as taxas de iva se tem isenção

            TaxCodeProvider provider = new TaxCodeProvider();

            List<XConfigTaxCodeBE> taxes = provider.GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId);

            for (int i = 0; i < taxes.Count; i++)
            {
                XConfigTaxesBE t = provider.GetPrimaryTax(taxes[i].Id, GlobalVars.GlobalXConfigBE.RegionId);
                
                if (t!=null && t.Tax == 0 && t.ExemptionKeyId == "M05")
                    _vatExemptTaxIdList.Add(taxes[i]);
            }
        }

        #endregion

        #region Public Methods
        public string Save()
        {
            // Error runs every rule; a non-empty result means nothing is written and the message
            // goes back to the caller.
            string error = Error;

            if (String.IsNullOrEmpty(error))
            {
                //assegurarmo-nos que nao é possível gravar a config do provider
                if (_settings.ProviderSettings != null)
                    _settings.ProviderSettings = null;

                _provider.Save(_settings);
                // Subscribers are told only after a successful write.
                SubscriberManager.Notify(typeof(TaxFreeSettings),_settings, NotifyingAction.Update);
            }

            return error;
        }

        /// <summary>
        /// Mostra a settings do provider, Apenas se este existir
        /// </summary>
        public void ShowExternalSettings()
        {
            // Works on a fresh provider settings instance read through a new ConfigProvider, not
            // on the one attached in the constructor.
            if (TaxFreeManager.TaxFreeProvider != null)
            {
                IConfig config = TaxFreeManager.TaxFreeProvider.NewSettingsInstance();
                ConfigProvider provider = new ConfigProvider();
                provider.Get(config);       
                
                _settings.ProviderSettings = config;

                //mostar a janela
                //guardar a config apenas se o resultado foi ok - OK ou SIM 
                if (TaxFreeManager.TaxFreeProvider.ShowSettings(_settings))
                {
                    // The settings are read back after ShowSettings returns true, so whatever the
                    // provider window left in ProviderSettings is saved, and the reference is then
                    // detached from _settings.
                    config = _settings.ProviderSettings;
                    provider.Save(config);
                    _settings.ProviderSettings = null;
                    //notificar os subscribers que a configuração mudou
                    SubscriberManager.Notify(typeof(TaxFreeSettings), _settings, NotifyingAction.Update);
                }
            }          
        }

        #endregion
        #region IDataErrorInfo Members

        /// <summary>
        /// Rules run in a fixed order and the first message wins, or null when all pass; the
        /// indexer has no TransactionType case, so that entry always yields null.
        /// </summary>
        public string Error
        {
            get
            {
                string error = this["TransactionType"];

                if (!String.IsNullOrEmpty(error))
                    return error;

                error = this["DefaultFilePath"];

                if (!String.IsNullOrEmpty(error))
                    return error;


                error = this["VatExemptTaxId"];

                if (!String.IsNullOrEmpty(error))
                    return error;

                error = this["SuretyItemKeyId"];

                 if (!String.IsNullOrEmpty(error))
                    return error;
                 
                 return null;
            }
        }

        /// <summary>
        /// Returns null for a valid value and for any name without a case.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = null;

                switch (columnName)
                {
                    case "DefaultFilePath":
                        // Path rules apply only once a type is set; with None any path, even
                        // empty, passes, and Directory.Exists makes the result depend on the file
                        // system at check time.
                        if (_settings.TransactionType != TaxFreeTransactionType.None)
                        {
                            if (String.IsNullOrEmpty(_settings.DefaultFilePath))
                                error = "O caminho para a pasta onde vão ser guardos os ficheiros é obrigatória";
                            else if (!System.IO.Directory.Exists(_settings.DefaultFilePath))
                                error = "O caminho da pasta selecionado não é válido";
                        }
                        break;

                    case "VatExemptTaxId":
                        // The setter writes -1 for no tax, so any id of 0 or below counts as
                        // unset; ExemptInvoiceStock with id -1 fails, with id 4 passes.
                        if ((_settings.TransactionType == TaxFreeTransactionType.ExemptInvoiceStock ||
                            _settings.TransactionType == TaxFreeTransactionType.ExemptInvoiceStockSurety) 
                            && _settings.VatExemptTaxId <= 0)
                            error = "A taxa de isenção é obrigatória";
                        break;
                    case "SuretyItemKeyId":
                        if (_settings.TransactionType == TaxFreeTransactionType.ExemptInvoiceStockSurety)
                        {
                            // The key must also exist in GlobalVars.GlobalDictionaryItems, the
                            // same test SuretyItemDescription uses.
                            if (String.IsNullOrEmpty(_settings.SuretyItemKeyId) ||
                              !GlobalVars.GlobalDictionaryItems.ContainsKey(_settings.SuretyItemKeyId))
                                error = "O artigo de caução é obrigatório";
                        }
                        break;
                }

                return error;
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if( this.PropertyChanged != null )
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
