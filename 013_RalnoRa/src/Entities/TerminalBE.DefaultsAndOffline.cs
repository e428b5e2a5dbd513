using System.Linq;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public partial class TerminalBE
    {
        /// <summary>
        /// Per document type defaults of the terminal (series, salesman, payment, price line,
        /// warehouse), by document type id.
        /// </summary>
        public Dictionary<int, DocDefaultsConfig> DicDocDefaultsConfig { get; set; } = new Dictionary<int, DocDefaultsConfig>();

        /// <summary>
        /// Establishment number the terminal reports to the Angolan tax authority.
        /// </summary>
        public string EstablishmentFE { get; set; }

        /// <summary>
        /// Business account used while the terminal works offline.
        /// </summary>
        public int? OfflineDefaultAccountId { get; set; }

        /// <summary>
        /// OfflineDefaultAccountId as text, blank when unset.
        /// </summary>
        public string OfflineDefaultAccountIdHolder => OfflineDefaultAccountId?.ToString() ?? string.Empty;

        /// <summary>
        /// The terminal has series to sell with while it works offline.
        /// </summary>
        public bool HasOfflineSeries
        {
            get { return TerminalMisc != null && TerminalMisc.ListOfflineSeries != null && TerminalMisc.ListOfflineSeries.Count > 0; }
        }

        /// <summary>
        /// The offline series' names, for the terminals' list ("A, B").
        /// </summary>
        public string HolderOfflineSeries
        {
            get
            {
                if (!HasOfflineSeries)
                    return string.Empty;
                return string.Join(", ", TerminalMisc.ListOfflineSeries.Select(id =>
                    Utils.GlobalVars.GlobalListXConfigDocumentsSeries?.FirstOrDefault(x => x.Id == id)?.Description ?? id.ToString()));
            }
        }

        /// <summary>
        /// The defaults of a document type, or null when the terminal has none for it.
        /// </summary>
        public DocDefaultsConfig GetDocDefaultsConfig(int documentTypeId)
        {
            if (DicDocDefaultsConfig == null)
                return null;

            DicDocDefaultsConfig.TryGetValue(documentTypeId, out DocDefaultsConfig config);
            return config;
        }
    }
}
