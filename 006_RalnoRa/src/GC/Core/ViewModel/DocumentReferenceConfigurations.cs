using System;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The last choices of the document reference screen (DocumentReferenceViewModel) for one kind
    /// of reference (origin, conversion, copy): the document type and series offered first and
    /// whether the entity must match. One setting per user and kind.
    /// </summary>
    public class DocumentReferenceConfigurations : IConfig
    {
        private readonly DocumentRelationType _relationType;

        public DocumentReferenceConfigurations(DocumentRelationType relationType)
        {
            _relationType = relationType;
        }

        public string Id => "DocumentReferenceConfigurations_" + _relationType;

        public string SecondaryId => SystemSettings.CurrentUser?.Id.ToString() ?? string.Empty;

        public int DocumentTypeId { get; set; }

        public int DocumentSerieId { get; set; }

        public bool EntityCheck { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>False, keeping the choices, for text that is no such setting.</summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                var stored = JsonConvert.DeserializeObject<Stored>(objectString);
                if (stored == null)
                    return false;
                DocumentTypeId = stored.DocumentTypeId;
                DocumentSerieId = stored.DocumentSerieId;
                EntityCheck = stored.EntityCheck;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private class Stored
        {
            public int DocumentTypeId { get; set; }
            public int DocumentSerieId { get; set; }
            public bool EntityCheck { get; set; }
        }
    }
}
