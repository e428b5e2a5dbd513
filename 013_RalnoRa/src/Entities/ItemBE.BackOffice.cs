namespace RalnoRa.Entities
{
    public partial class ItemBE
    {
        /// <summary>The time it takes to produce one unit of a production composite, in minutes.</summary>
        public int CompositeProductionDuration { get; set; }

        /// <summary>The quantity a production composite is made in at a time (one production order each); 0 for no batches.</summary>
        public decimal CompositeProductionQuantity { get; set; }

        /// <summary>
        /// The rate (percent) of the item's main tax code (Tax1) in the configured tax region; 0
        /// when the code has no tax there. Read from the database on each use.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.ComponentModel.Browsable(false)]
        [RalnoRa.Utils.DBField(false)]
        public decimal TaxRate
        {
            get
            {
                try
                {
                    var tax = new RalnoRa.Data.TaxCodeProvider().GetPrimaryTax(Tax1, RalnoRa.Utils.GlobalVars.GlobalXConfigBE?.RegionId ?? 0);
                    return tax?.Tax ?? 0m;
                }
                catch (System.Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                    return 0m;
                }
            }
        }

        /// <summary>The supplier the item is usually bought from (its key).</summary>
        public string DefaultSupplierKeyId { get; set; }

        /// <summary>
        /// The eco tax an item of type EcoTax stands for: its code, description, amount (net price)
        /// and tax; null for any other item.
        /// </summary>
        public ItemEcoTax ToEcoTax()
        {
            if (ItemType != (int)Utils.ItemType.EcoTax)
                return null;
            return new ItemEcoTax
            {
                KeyId = KeyId,
                Description = Description,
                Tax = NetPrice1,
                GroupId = GroupId,
                TaxId = Tax1
            };
        }
    }

    public partial class ItemEcoTax
    {
        /// <summary>The item of type EcoTax that carries the eco tax on documents.</summary>
        public ItemBE ToItem()
        {
            return new ItemBE
            {
                KeyId = KeyId,
                Description = Description,
                ShortName1 = Description != null && Description.Length > 20 ? Description.Substring(0, 20) : Description,
                ItemType = (int)Utils.ItemType.EcoTax,
                NetPrice1 = Tax,
                RetailPrice1 = Tax,
                GroupId = GroupId,
                Tax1 = TaxId
            };
        }
    }

    public partial class Preferences
    {
        /// <summary>Discontinued items are left out of the item lists.</summary>
        public bool HideDiscontinuedItems { get; set; }

        /// <summary>The lists keep the text of their quick filter when they are opened again.</summary>
        public bool KeepFilterTextOnLists { get; set; }

        /// <summary>The search windows keep the text of their search when they are opened again.</summary>
        public bool KeepFilterTextOnQuicksearch { get; set; }
    }
}

namespace RalnoRa.Entities
{
    public partial class ItemTempPrices
    {
        /// <summary>The variant of the item the new prices are for (none: the item itself).</summary>
        public ItemDocAttributeInfo AttributesInfo { get; set; }

        public bool HasAttributes()
        {
            return AttributesInfo != null && AttributesInfo.Attributes != null && AttributesInfo.Attributes.Count > 0;
        }
    }
}

namespace RalnoRa.Entities
{
    /// <summary>What happens when an expired batch is moved out.</summary>
    public enum BatchExpirationOption
    {
        Permit = 0,
        Warn = 1,
        NotPermit = 2
    }

    public partial class BatchType
    {
        /// <summary>What happens when an expired batch of this type is moved out (a warning by default).</summary>
        public BatchExpirationOption ExpirationOption { get; set; } = BatchExpirationOption.Warn;
    }
}
