/*
 * Plain data holders for an SMS service: login credentials, a payment reference made of entity,
 * reference and value strings, a purchase package that wraps such a reference, credit balance
 * counters, an SMS id paired with its receiver number, and a payment row. SMSPayment is the only
 * class with logic. Setting its PartnerVat looks up the matching partner in
 * GlobalVars.GlobalListEntity and fills the read-only PartnerKeyId and PartnerName. Its attributes
 * set the grid column order, the captions and the cell templates.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SMS
{
    /// <summary>
    /// Three independent strings with no checks; each stays null until it is assigned.
    /// </summary>
    public class SmsCredentials
    {
        private string _apiKey;
        private string _username;
        private string _password;

        public SmsCredentials()
        {
        }

        public string apikey
        {
            get { return _apiKey; }
            set { _apiKey = value; }
        }

        public string username
        {
            get { return _username; }
            set { _username = value; }
        }

        public string password
        {
            get { return _password; }
            set { _password = value; }
        }
    }

    /// <summary>
    /// Entidade, Referencia and Valor are all kept as strings, so nothing is parsed or formatted
    /// here; Valor is not a decimal, unlike MBRef.UnitPrice.
    /// </summary>
    public class RefMB
    {
        private string _entity;
        private string _value;
        private string _reference;

        public RefMB()
        {
        }

        public string Entidade
        {
            get { return _entity; }
            set { _entity = value; }
        }

        public string Referencia
        {
            get { return _reference; }
            set { _reference = value; }
        }

        public string Valor
        {
            get { return _value; }
            set { _value = value; }
        }
    }

    /// <summary>
    /// Groups a quantity, a unit price, a type and a description with a RefMB. No total is
    /// computed, and RefMB stays null until it is assigned.
    /// </summary>
    public class MBRef
    {
        private int _volume;
        private decimal _unitPrice;
        private string _type;
        private string _desc;
        private RefMB _refMB;
        public MBRef()
        {}

        public int Volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        public decimal UnitPrice
        {
            get { return _unitPrice; }
            set { _unitPrice = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        public RefMB RefMB
        {
            get { return _refMB; }
            set
            {
                _refMB = value;
            }
        }
    }

    /// <summary>
    /// Each counter is set from outside. Nothing here derives AvailableCredits or
    /// AvailableCreditsWithoutScheduled from Acquired, Consumed or Scheduled, and AvailableCredits
    /// is a string while the others are ints.
    /// </summary>
    public class AvailableCreditsInfo
    {

        private int _acquired;
        private int _consumed;
        private int _consumedLandLine;
        private int _availableCreditsWithoutScheduled;
        private int _scheduled;
        private string _availableCredits;

        public AvailableCreditsInfo()
        {
        }

        public int Acquired
        {
            get { return _acquired; }
            set { _acquired = value; }
        }

        public int Consumed
        {
            get { return _consumed; }
            set { _consumed = value; }
        }

        public int ConsumedLandLine
        {
            get { return _consumedLandLine; }
            set { _consumedLandLine = value; }
        }

        public int AvailableCreditsWithoutScheduled
        {
            get { return _availableCreditsWithoutScheduled; }
            set { _availableCreditsWithoutScheduled = value; }
        }

        public int Scheduled
        {
            get { return _scheduled; }
            set { _scheduled = value; }
        }

        public string AvailableCredits
        {
            get { return _availableCredits; }
            set { _availableCredits = value; }
        }

    }

    /// <summary>
    /// Pairs an SMS id with its receiver number, both as strings.
    /// </summary>
    public class SMSIDs
    {
        private string _SMSID;
        private string _SMSReceiverNumber;

        public SMSIDs()
        {
        }

        /// <summary>
        /// Id do SMS
        /// </summary>
        public string SMSID
        {
            get { return _SMSID; }
            set { _SMSID = value; }
        }

        /// <summary>
        ///O número do receptor do SMS
        /// </summary>
        public string SMSReceiverNumber
        {
            get { return _SMSReceiverNumber; }
            set { _SMSReceiverNumber = value; }
        }
    }

    public class SMSPayment
    {
        private string _referencia;
        private decimal _valor;
        private DateTime _dataPagamento;
        private string _NIF;

        private string _username;
        private string _partnerVat;
        private string _partnerKeyId;
        private string _partnerName;
        private decimal _netValue;
        private decimal _comission;
        private decimal _comissionValue;
        private string _documentIdentifier;
        private Guid _documentGuid;
        private Guid _internalDocumentGuid;

        /// <summary>
        /// Set when the object is created, so each new payment gets its own key before anything is
        /// assigned; the Guid setter can still replace it.
        /// </summary>
        private Guid _guid = Guid.NewGuid();

        public SMSPayment()
        {
        }

        /// <summary>
        /// Browsable(false) hides this key from displays driven by the component model, as with the
        /// other Guid and PartnerVat properties.
        /// </summary>
        [Browsable(false)]
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        [ColumnVisibleIndex(1)]
        public string Referencia
        {
            get { return _referencia; }
            set { _referencia = value; }
        }

        [ColumnVisibleIndex(2)]
        [AmountCellTemplate]
        public decimal Valor
        {
            get { return _valor; }
            set { _valor = value; }
        }

        [ColumnVisibleIndex(3)]
        public DateTime DataPagamento
        {
            get { return _dataPagamento; }
            set { _dataPagamento = value; }
        }

        [ColumnVisibleIndex(4)]
        public string NIF
        {
            get { return _NIF; }
            set { _NIF = value; }
        }

        /// <summary>
        /// The only displayed property with no column or caption attributes; it is a plain
        /// auto-property.
        /// </summary>
        public string ClientName { get; set; }

        [ColumnVisibleIndex(4)]
        [DisplayName("Licença")]
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// Has no setter, so its value comes only from the PartnerVat setter. It stays null until
        /// PartnerVat is set and is empty when no partner matches.
        /// </summary>
        [EntityLinkCellTemplate(typeof(Entities.Entity), (string)null)]
        [DisplayName("Cód.Parceiro")]
        [ColumnVisibleIndex(5)]
        [EntityType(typeof(Entities.Entity),"PartnerKeyId", true)]
        public string PartnerKeyId{
            get{ return _partnerKeyId;
            }
        }
        
        /// <summary>
        /// Also filled only by the PartnerVat setter; it is "[Desconhecido]" when the VAT number
        /// matches no entity.
        /// </summary>
        [ColumnVisibleIndex(6)]
        [DisplayName("Nome Parceiro")]
        public string PartnerName
        {
            get { return _partnerName;}
        }

        /// <summary>
        /// Stored as given. It is not computed from Valor or ComissionValue anywhere in this class.
        /// </summary>
        [ColumnVisibleIndex(7)]
        [DisplayName("Valor líquido")]
        [AmountCellTemplate]
        public decimal NetValue
        {
            get { return _netValue; }
            set { _netValue = value; }
        }

        /// <summary>
        /// Holds the rate, shown with the percentage template; the amount sits separately in
        /// ComissionValue, and neither one is derived from the other here.
        /// </summary>
        [DisplayName("Comissão")]
        [PercentageCellTemplate]
        [ColumnVisibleIndex(8)]
        public decimal Comission
        {
            get { return _comission; }
            set { _comission = value; }
        }

        [AmountCellTemplate]
        [DisplayName("Valor Comissão")]
        [ColumnVisibleIndex(9)]
        public decimal ComissionValue
        {
            get { return _comissionValue;}
            set{_comissionValue =value; }
        }

        [Browsable(false)]
        public Guid DocumentGuid
        {
            get { return _documentGuid; }
            set { _documentGuid = value; }
        }

        /// <summary>
        /// The link template names DocumentGuid as its key property, so that property must keep its
        /// name for the invoice link to resolve.
        /// </summary>
        [ColumnVisibleIndex(10)]
        [DisplayName("Fatura")]
        [EntityLinkCellTemplate(typeof(Entities.ItemTransactionDocument),"DocumentGuid")]
       
        public string DocumentIdentifier
        {
            get { return _documentIdentifier; }
            set { _documentIdentifier = value; }
        }

        /// <summary>
        /// Setting this property is what fills PartnerKeyId and PartnerName, and the lookup runs
        /// only at assignment. Later changes to the global entity list do not refresh them unless
        /// PartnerVat is set again.
        /// </summary>
        [Browsable(false)]
        public string PartnerVat
        {
            get { return _partnerVat; }
            set
            {
                _partnerVat = value;
                // Takes the first entity whose Vat string equals the new value exactly, in list
                // order. If several entities share a VAT number, only the earliest wins; if none
                // match, FirstOrDefault gives null.
                Entity entidade = (from x in GlobalVars.GlobalListEntity
                                   where x.Vat == _partnerVat
                                   select x).FirstOrDefault();
                if (entidade != null)
                {
                      // When a match is found, its KeyId and Name are copied here.
                      _partnerKeyId = entidade.KeyId;
                      _partnerName = entidade.Name;
                }
                else
                {
                     // When there is no match, the key is set to the empty string rather than
                     // null, and a placeholder name is shown.
                     _partnerKeyId = "";
                    _partnerName = "[Desconhecido]";
                }
            }
        }

        /// <summary>
        /// Hidden from display; it is kept apart from DocumentGuid, which drives the visible
        /// invoice link.
        /// </summary>
        [Browsable(false)]
        public Guid InternalDocumentGuid
        {
            get { return _internalDocumentGuid; }
            set { _internalDocumentGuid = value; }
        }
    }
}
