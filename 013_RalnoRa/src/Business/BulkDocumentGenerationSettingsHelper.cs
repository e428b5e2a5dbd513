/*
 * Wraps one bulk document generation settings record with the state a bulk run keeps for it: an
 * import flag, a status, a validation text, the resolved entity and the generated document. The
 * entity is looked up once, in the constructor, from the global entity dictionary. Nothing looks
 * it up again if the settings' EntityKeyId changes later.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class BulkDocumentGenerationSettingsHelper : BindableBase
    {
        #region Constructors

        public BulkDocumentGenerationSettingsHelper(BulkDocumentGenerationSettings settings)
        {
            Settings = settings;

            // When EntityKeyId is not in the dictionary, Entity stays null.
            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(Settings.EntityKeyId))
            {
                Entity = GlobalVars.GlobalDictionaryEntities[Settings.EntityKeyId];
            }
        }

        #endregion

        #region Properties

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool ImportDocument { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public BulkDocumentGenerationSettingsStatus Status { get; set; }

        /// <summary>
        /// Only the WhitErrors status counts as invalid; every other status reports true.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsValid { get { return Status != BulkDocumentGenerationSettingsStatus.WhitErrors; } }

        public string Validate { get; set; }

        public Entity Entity { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        [Browsable(false)]
        public ItemTransactionDocument Document { get; set; }

        public BulkDocumentGenerationSettings Settings { get; set; }

        #endregion
    }
}
