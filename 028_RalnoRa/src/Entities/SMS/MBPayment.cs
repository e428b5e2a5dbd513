/*
 * Holds one payment row for display in a grid, with column order, headings and cell formatting set
 * by attributes on each property. Most properties simply store and return a field. Partner code
 * and name are read-only and are filled only when PartnerVat is assigned, by looking up that VAT
 * in the global entity list. Assign PartnerVat before reading PartnerKeyId or PartnerName, or they
 * stay null.
 */
using System;
using System.Linq;
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SMS
{
    public class MBPayment
    {
		public MBPayment()
        {

        }

        string _referencia;

        [ColumnVisibleIndex(1)]
        public string Referencia
        {
            get { return _referencia; }
            set { _referencia = value; }
        }


        decimal _valor;
        [AmountCellTemplate]
        [ColumnVisibleIndex(2)]
        public decimal Valor
        {
            get { return _valor; }
            set { _valor = value; }
        }

        DateTime _dataPagamento;
        [ColumnVisibleIndex(3)]
        public DateTime DataPagamento
        {
            get { return _dataPagamento; }
            set { _dataPagamento = value; }
        }

        string _NIF;
        [ColumnVisibleIndex(4)]
        public string NIF
        {
            get { return _NIF; }
            set { _NIF = value; }
        }

        string _username;
        [ColumnVisibleIndex(4)]
        [DisplayName("Licença")]
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        string _partnerVat;
        string _partnerKeyId;
        /// <summary>
        /// No setter, so the PartnerVat setter is the only thing that writes this value.
        /// </summary>
        [ColumnVisibleIndex(5)]
        [DisplayName("Cód.Parceiro")]
        public string PartnerKeyId
        {
            get { return _partnerKeyId; }
        }

        /// <summary>
        /// Read-only, like PartnerKeyId, and set in the same PartnerVat lookup.
        /// </summary>
        string _partnerName;
        [ColumnVisibleIndex(6)]
        [DisplayName("Nome Parceiro")]
        public string PartnerName
        {
            get { return _partnerName; }
        }

        decimal _netValue;
        [ColumnVisibleIndex(7)]
        [AmountCellTemplate]
        [DisplayName("Valor líquido")]
        public decimal NetValue
        {
            get { return _netValue; }
            set { _netValue = value; }
        }
        decimal _comission;
        [ColumnVisibleIndex(8)]
        [PercentageCellTemplate]
        [DisplayName("Comissão")]
        public decimal Comission
        {
            get { return _comission; }
            set { _comission = value; }
        }

        decimal _comissionValue;
        [ColumnVisibleIndex(9)]
        [AmountCellTemplate]
        [DisplayName("Valor Comissão")]
        public decimal ComissionValue
        {
            get { return _comissionValue; }
            set { _comissionValue = value; }
        }

        Guid _documentGuid;
        /// <summary>
        /// Browsable(false) keeps this identifier out of the grid columns.
        /// </summary>
        [Browsable(false)]

        public Guid DocumentGuid {
            get { return _documentGuid; }
            set { _documentGuid = value; }
        }

        string _documentIdentifier;
        [ColumnVisibleIndex(10)]
        [DisplayName("Fatura")]
        public string DocumentIdentifier
        {
            get { return _documentIdentifier; }
            set { _documentIdentifier = value; }
        }

        /// <summary>
        /// Hidden from the grid; assigning it recomputes both partner display fields.
        /// </summary>
        [Browsable(false)]
        public string PartnerVat
        {
            get { return _partnerVat; }
            set
            {
                _partnerVat = value;
                // The lookup runs once per assignment, so later changes to GlobalListEntity are
                // not reflected until PartnerVat is set again. If several entities share the VAT,
                // the first match wins.
                var ent = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.Vat == _partnerVat);
                if (ent != null)
                {
                    _partnerKeyId = ent.KeyId;
                    _partnerName = ent.Name;
                }
                else
                {
                    // With no match, for example an unknown VAT, the row shows an empty partner
                    // code and the name "[Desconhecido]" instead of null values.
                    _partnerKeyId = "";
                    _partnerName = "[Desconhecido]";
                }
            }
        }
    }
}
