using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.B2B;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The B2B console's documents dialog: the document types whose documents are sent to the businesses subscribed
    /// to this company, and for each nature a received document becomes (FTF, NCF...) the document type it is kept
    /// under. Saved in the B2B settings (B2BConfig.DocumentMappingSettings).
    /// </summary>
    public class B2BDocumentsMappingViewModel : BindableBase
    {
        private readonly ConfigProvider _configProvider = new ConfigProvider();
        private readonly B2BConfig _b2bConfig = new B2BConfig();
        private readonly B2BDocumentMappingSettings _settings;

        public B2BDocumentsMappingViewModel()
        {
            _configProvider.Get(_b2bConfig);
            _settings = _b2bConfig.DocumentMappingSettings ?? new B2BDocumentMappingSettings();
            DocumentTypes = GlobalVars.GlobalListXConfigDocumentsTypes ?? new List<XConfigDocumentsTypesBE>();
            int[] toSend = _settings.DocumentTypesToSend ?? new int[0];
            DocumentTypesToSend = new ObservableCollection<Checkable<XConfigDocumentsTypesBE>>(DocumentTypes.Select(x => new Checkable<XConfigDocumentsTypesBE>(x, toSend.Contains(x.Id))));
            Dictionary<string, int> byNature = _settings.DocumentTypesByNature ?? new Dictionary<string, int>();
            NatureMappings = new ObservableCollection<B2BNatureDocumentType>(_settings.OriginDestinationNatureMapping.Values.Distinct()
                .Select(nature => new B2BNatureDocumentType { Nature = nature, DocumentTypeId = byNature.TryGetValue(nature, out int id) ? id : 0 }));
        }

        public List<XConfigDocumentsTypesBE> DocumentTypes { get; private set; }

        public ObservableCollection<Checkable<XConfigDocumentsTypesBE>> DocumentTypesToSend { get; private set; }

        public ObservableCollection<B2BNatureDocumentType> NatureMappings { get; private set; }

        public void Save()
        {
            _settings.DocumentTypesToSend = DocumentTypesToSend.Where(x => x.IsChecked).Select(x => x.Value.Id).ToArray();
            _settings.DocumentTypesByNature = NatureMappings.Where(x => x.DocumentTypeId != 0).ToDictionary(x => x.Nature, x => x.DocumentTypeId);
            _b2bConfig.DocumentMappingSettings = _settings;
            _configProvider.Save(_b2bConfig);
        }
    }

    /// <summary>A nature received documents take and the document type they are kept under (0: none chosen).</summary>
    public class B2BNatureDocumentType
    {
        public string Nature { get; set; }

        public int DocumentTypeId { get; set; }
    }
}
