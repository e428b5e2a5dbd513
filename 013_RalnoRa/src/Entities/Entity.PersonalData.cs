using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A customer as a person whose personal data the program keeps (GDPR): known by its Guid, its
    /// consent and the answers it gave.
    /// </summary>
    public partial class Entity : IPersonalDataHolder
    {
        private List<GDPREntityConsentmentResponse> _responses;

        /// <summary>The customer's Guid, the key of its consent (EntityConsentments).</summary>
        string IPersonalDataHolder.EntityId => Guid.ToString();

        /// <summary>The archived consent document, when one was scanned.</summary>
        public string DigitalArchiveId { get; set; }

        public List<GDPREntityConsentmentResponse> Responses
        {
            get { return _responses ?? (_responses = new List<GDPREntityConsentmentResponse>()); }
            set { _responses = value; }
        }

        /// <summary>The customer's name (ContactName names its contact person).</summary>
        string IPersonalDataHolder.ContactName => Name;

        string IPersonalDataHolder.ContactEmail => !string.IsNullOrEmpty(ContactEmail) ? ContactEmail : Email1;

        string IPersonalDataHolder.ContactMobilePhoneNumber => MobilePhone1;

        string IPersonalDataHolder.ContactVat => Vat;
    }

    /// <summary>
    /// A contact of a customer or supplier as a person whose personal data the program keeps.
    /// </summary>
    [HasSensitiveData]
    public partial class EntityContactsBE : IPersonalDataHolder
    {
        private List<GDPREntityConsentmentResponse> _responses;

        /// <summary>"contact:" and the contact's row id, the key of its consent.</summary>
        public string EntityId => "contact:" + Id;

        public string DigitalArchiveId { get; set; }

        public Utils.EntityConsentmentState EntityConsentmentStatus { get; set; }

        public List<GDPREntityConsentmentResponse> Responses
        {
            get { return _responses ?? (_responses = new List<GDPREntityConsentmentResponse>()); }
            set { _responses = value; }
        }

        string IPersonalDataHolder.ContactName => Name;

        public string ContactEmail => Email1;

        public string ContactMobilePhoneNumber => !string.IsNullOrEmpty(MobilePhone1) ? MobilePhone1 : MobilePhone2;

        /// <summary>Contacts carry no VAT number of their own.</summary>
        public string ContactVat => string.Empty;

        public string ForgetfulnessReason { get; set; }
    }
}
