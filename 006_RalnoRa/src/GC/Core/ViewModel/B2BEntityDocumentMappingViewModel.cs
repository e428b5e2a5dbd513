using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The B2B console's per-business documents dialog: for one business (its customer or supplier code), which
    /// document type and series a received document of each nature (and origin type and series) is kept under,
    /// ahead of the general mapping. Saved in the B2B settings (DocumentMappingSettings.EntityDocumentMappings).
    /// </summary>
    public class B2BEntityDocumentMappingViewModel : BindableBase
    {
        private readonly ConfigProvider _configProvider = new ConfigProvider();
        private readonly B2BConfig _b2bConfig = new B2BConfig();
        private readonly B2BDocumentMappingSettings _settings;
        private string _entityKeyId;

        public B2BEntityDocumentMappingViewModel()
        {
            _configProvider.Get(_b2bConfig);
            _settings = _b2bConfig.DocumentMappingSettings ?? new B2BDocumentMappingSettings();
            _settings.EntityDocumentMappings = _settings.EntityDocumentMappings ?? new Dictionary<string, List<B2BEntityDocumentMapping>>();
        }

        /// <summary>The businesses that have a mapping of their own.</summary>
        public List<string> EntityKeyIds => _settings.EntityDocumentMappings.Keys.ToList();

        /// <summary>The business whose mapping is edited (its rows are read when it is chosen).</summary>
        public string EntityKeyId
        {
            get { return _entityKeyId; }
            set
            {
                _entityKeyId = value;
                Mappings = new ObservableCollection<B2BEntityDocumentMapping>(value != null && _settings.EntityDocumentMappings.TryGetValue(value, out List<B2BEntityDocumentMapping> rows)
                    ? rows : new List<B2BEntityDocumentMapping>());
                RaisePropertyChanged("EntityKeyId");
                RaisePropertyChanged("Mappings");
            }
        }

        public ObservableCollection<B2BEntityDocumentMapping> Mappings { get; private set; } = new ObservableCollection<B2BEntityDocumentMapping>();

        /// <summary>Keeps the rows of the business chosen (none: the business loses its own mapping) and saves.</summary>
        public void Save()
        {
            if (!string.IsNullOrEmpty(_entityKeyId))
            {
                if (Mappings.Count > 0)
                    _settings.EntityDocumentMappings[_entityKeyId] = Mappings.ToList();
                else
                    _settings.EntityDocumentMappings.Remove(_entityKeyId);
            }
            _b2bConfig.DocumentMappingSettings = _settings;
            _configProvider.Save(_b2bConfig);
            RaisePropertyChanged("EntityKeyIds");
        }
    }
}
