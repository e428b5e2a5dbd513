/*
 * Carries B2B document mapping settings: type ids to send, a type id per nature and per-key entity
 * mapping lists, plus a fixed nature table that JSON skips.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.B2B
{
    public class B2BDocumentMappingSettings
    {
        public int[] DocumentTypesToSend { get; set; }
        public Dictionary<string, int> DocumentTypesByNature { get; set; }
        public Dictionary<string, List<B2BEntityDocumentMapping>> EntityDocumentMappings { get; set; }

        /// <summary>
        /// NEF and DIF map back to NE and DI, so only those two pairs translate both ways.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> OriginDestinationNatureMapping { get; } = new Dictionary<string, string>
        {
            {"FT", "FTF"},
            {"FS", "FSF"},
            {"FR", "FRF"},
            {"ND", "NDF"},
            {"NC", "NCF"},
            {"GT", "GTF"},
            {"GR", "GRF"},
            {"GA", "GAF"},
            {"GC", "GCF"},
            {"GD", "GDF"},
            {"FC", "FCF"},
            {"NE", "NEF"},
            {"FPF", "FFF"},
            {"ORC", "ORF"},
            {"DI", "DIF"},

            {"NEF", "NE"},
            {"DIF", "DI"}
        };
    }
}
