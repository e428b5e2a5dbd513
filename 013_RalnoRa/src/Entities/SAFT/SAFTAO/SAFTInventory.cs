/*
 * Maps the SAFTInventory XML for XmlSerializer: a root holding one header and one stock list of
 * items, all in the urn:SAFT-Inventory:AO_1.0 namespace.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalnoRa.Entities.SAFT.SAFTAO
{
    [Serializable()]
    [XmlRoot("SAFTInventory",
        Namespace = "urn:SAFT-Inventory:AO_1.0")]
    public class SAFTInventory
    {
        [XmlElement("Header")]
        public InventoryHeader Header { get; set; }

        [XmlElement("Stock")]
        public InventoryStock Stock { get; set; }

        /// <summary>
        /// Creates both children so that a new inventory serializes with a Header and a Stock
        /// element even before they are filled.
        /// </summary>
        public SAFTInventory()
        {
            Header = new InventoryHeader();
            Stock = new InventoryStock();
        }
    }

    [System.Serializable()]
    public class InventoryHeader
    {
        [XmlElement("Assinatura")]
        public string Assinatura { get; set; }

        [XmlElement("TaxRegistrationNumber")]
        public string TaxRegistrationNumber { get; set; }

        /// <summary>
        /// Written as xs:date, so only the date part of the DateTime appears.
        /// </summary>
        [XmlElement("DateCreated", DataType = "date")]
        public System.DateTime DateCreated { get; set; }

        [XmlElement("SoftwareCertificationNumber")]
        public string SoftwareCertificationNumber { get; set; }

        /// <summary>
        /// The property is ProductCompany, but its element is ProductID.
        /// </summary>
        [XmlElement("ProductID")]
        public string ProductCompany { get; set; }

        [XmlElement("ProductVersion")]
        public string ProductVersion { get; set; }

        /// <summary>
        /// Because this is an int it is always written, and an unset value appears as 0.
        /// </summary>
        [XmlElement("AAAA")]
        public int AAAA { get; set; }

        [XmlElement("SemOperacoes")]
        public string SemOperacoes { get; set; }

        public InventoryHeader()
        {
            // XmlSerializer omits a null string element, so SemOperacoes appears only after it is
            // set.
            SemOperacoes = null;
        }
    }

    [System.Serializable()]
    public class InventoryStock
    {
        /// <summary>
        /// XmlElement on the list writes each item as a repeated InventoryItem element directly
        /// under Stock, with no wrapping element.
        /// </summary>
        [XmlElement("InventoryItem")]
        public List<InventoryItem> InventoryItems { get; set; }

        public InventoryStock()
        {
            InventoryItems = new List<InventoryItem>();
        }
    }


    [System.Serializable()]
    public class InventoryItem
    {
        /// <summary>
        /// The Order values fix the element sequence of each item from 0 through 6. Every
        /// serialized member here carries one, because XmlSerializer requires this once any member
        /// does.
        /// </summary>
        [XmlElement("CostingMethod", Order = 0)]
        public string CostingMethod { get; set; }

        [XmlElement("ProductType", Order = 1)]
        public string ProductType { get; set; }

        [XmlElement("ProductCode", Order = 2)]
        public string ProductCode { get; set; }

        [XmlElement("ProductDescription", Order = 3)]
        public string ProductDescription { get; set; }

        //Quantidades
        [XmlElement("Quantity", Order = 4)]
        public decimal Quantity { get; set; }

        [XmlElement("UnitOfMeasure", Order = 5)]
        public string UnitOfMeasure { get; set; }

        [XmlElement("Value", Order = 6)]
        public decimal Valor { get; set; }

        public InventoryItem()
        {
            // Every new item starts with the CMP costing method.
            CostingMethod = "CMP";
        }

    }
}
