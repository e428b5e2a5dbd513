using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// The layout of the PDT (portable data terminal) files imported into documents: either a
    /// separator character with the column order of each field, or fixed positions and lengths.
    /// FilePath is a file, or a folder (IsDirectory) holding one .txt or .csv file. Stored once
    /// through ConfigHelper (SecondaryIdMode.Type).
    /// </summary>
    [Serializable]
    public class PDTDocumentDefinition
    {
        public string FilePath { get; set; } = string.Empty;
        public bool IsDirectory { get; set; }
        public bool UseSeparator { get; set; }
        public string Character { get; set; } = string.Empty;

        public int ReferencePosIni { get; set; }
        public int ReferenceLength { get; set; }
        public int AmountPosIni { get; set; }
        public int AmountLength { get; set; }
        public int AmountDecimalPosIni { get; set; }
        public int AmountDecimalLength { get; set; }
        public int PriceUnitPosIni { get; set; }
        public int PriceUnitLength { get; set; }
        public int PriceUnitDecimalPosIni { get; set; }
        public int PriceUnitDecimalLength { get; set; }
        public int WarehousePosIni { get; set; }
        public int WarehouseLength { get; set; }

        public PDTDocumentDefinition Clone()
        {
            return (PDTDocumentDefinition)MemberwiseClone();
        }
    }

    /// <summary>
    /// The stock columns each user chose to see in the documents' stock panel (user id to
    /// columns, in their order). One shared configuration entry.
    /// </summary>
    public class ItemStockFieldSettings : IConfig
    {
        public string Id => "ITEMSTOCKFIELDSETTINGS";

        public string SecondaryId => string.Empty;

        public Dictionary<int, List<Column>> UserFields { get; set; }

        public bool Deserialize(string objectString)
        {
            try
            {
                var stored = JsonConvert.DeserializeObject<ItemStockFieldSettings>(objectString);
                if (stored == null)
                    return false;
                UserFields = stored.UserFields;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// The folders the current user last used (the CIUS-PT export). Stored per user.
    /// </summary>
    public class UserPaths : IConfig
    {
        public string Id => "USERPATHS";

        public string SecondaryId => SystemSettings.CurrentUser?.Id.ToString() ?? string.Empty;

        public string CiusPTDefaultExportPath { get; set; } = string.Empty;

        public bool Deserialize(string objectString)
        {
            try
            {
                var stored = JsonConvert.DeserializeObject<UserPaths>(objectString);
                if (stored == null)
                    return false;
                CiusPTDefaultExportPath = stored.CiusPTDefaultExportPath ?? string.Empty;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// The statuses a document can be given (its ExtraInfo.Status), as configured in the document
    /// status list. Stored once through ConfigHelper (SecondaryIdMode.Type); a new instance reads
    /// the list.
    /// </summary>
    public class DocStatus
    {
        public DocStatus()
        {
            List<string> stored = null;
            try
            {
                stored = ConfigHelper.Load<List<string>>(SecondaryIdMode.Type);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
            DocStatusList = new ObservableCollection<string>((stored ?? new List<string>()).Where(x => !string.IsNullOrEmpty(x)).Distinct());
        }

        public ObservableCollection<string> DocStatusList { get; }

        /// <summary>Stores the list (empty entries and repeats left out).</summary>
        public void Save()
        {
            ConfigHelper.Save(DocStatusList.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList(), SecondaryIdMode.Type);
        }
    }

    /// <summary>What the distribute costs wizard spreads over the lines of the documents.</summary>
    public enum DistributeCostsWizardOption
    {
        /// <summary>The costs of this document.</summary>
        DocumentCosts,
        /// <summary>The shipment costs.</summary>
        ShipmentCosts,
        /// <summary>The document costs and the shipment costs.</summary>
        Both,
        /// <summary>The costs of the stock transfers.</summary>
        Transfers,
        /// <summary>The costs of a document picked by the user.</summary>
        SelectFromDocument,
        /// <summary>The costs of the documents before a date.</summary>
        SelectFromAllDocumentsBefore,
        ShipmentCost = ShipmentCosts,
        SelectFromDocumentBevor = SelectFromAllDocumentsBefore
    }
}
