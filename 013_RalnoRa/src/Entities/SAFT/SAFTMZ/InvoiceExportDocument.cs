/*
 * Describes one exported invoice as an XML element, mapping each property to a Portuguese-named
 * element. Callers set most values directly. VAT is the exception: CalculateVATPercentage derives
 * it from VATAmount and TotalWithoutVAT, so both must be set before it is called.
 */
using System;
using System.Xml.Serialization;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SAFT.SAFTMZ
{
    public class InvoiceExportDocument
    {
        [XmlElement("ID_Documento")]
        public Int32 DocumentId { set; get; }
        [XmlElement("Identificador_Documento")]
        public String InvoiceNo { set; get; }
        [XmlElement("Tipo")]
        public String InvoiceType { set; get; }
        [XmlElement("Serie")]
        public Int32 Series { set; get; }
        [XmlElement("Numero")]
        public Int32 Number { set; get; }
        /// <summary>
        /// Derived value with an empty setter, so XmlSerializer writes it as "Series/Number", for
        /// example series 3, number 17 gives "3/17", but discards it when reading back.
        /// </summary>
        [XmlElement("Numero_Serie")]
        public String SeriesNumber { get { return String.Format("{0}/{1}", Series, Number); } set { } }
        [XmlElement("Referencia")]
        public String DocReference { set; get; }
        [XmlElement("Data_Emissao")]
        public DateTime CreationDate { set; get; }
        [XmlElement("Data_Vencimento")]
        public DateTime DueDate { set; get; }
        [XmlElement("NUIT")]
        public String EntityVat { set; get; }
        [XmlElement("Total_Sem_IVA")]
        public Decimal TotalWithoutVAT { set; get; }
        [XmlElement("Total_Com_IVA")]
        public Decimal TotalWithVAT { set; get; }
        [XmlElement("Razao_Isencao_IVA")]
        public String EmissionReason { set; get; }
        [XmlElement("Total_Retencao")]
        public Decimal TotalHoldingTaxes { set; get; }
        [XmlElement("Total_Desconto")]
        public Decimal TotalDiscounts { set; get; }
        [XmlElement("Valor_Recebido")]
        public Decimal PaidAmount { set; get; }
        [XmlElement("IVA_Perc")]
        public Decimal VAT { set; get; }
        [XmlElement("Valor_IVA")]
        public Decimal VATAmount { set; get; }
        [XmlElement("Total_Liquido")]
        public Decimal TotalNetAmount { set; get; }
        [XmlElement("Total")]
        public Decimal Total { set; get; }

        /// <summary>
        /// Sets VAT to the tax percentage implied by the amounts, first rounding up to two decimals
        /// and then rounding to the configured item precision.
        /// </summary>
        public void CalculateVATPercentage()
        {
            if(TotalWithoutVAT != 0)
            {
                // Scaling by 10000 and dividing by 100 keeps two decimals while Ceiling rounds up:
                // VATAmount 16.001 over 100 gives 1600.1, ceiling 1601, ratio 16.01.
                var ratio = System.Math.Ceiling((VATAmount / TotalWithoutVAT) * 100 * 100) / 100;
                // With DecimalItemPlaces 0, 16.01 becomes 16; with two or more places the ratio is
                // unchanged.
                VAT = System.Math.Round(ratio, GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            }
            else
            {
                // Decimal division by zero throws, so a zero base yields 0%.
                VAT = 0;
            }
        }
    }
}
