using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A row of the consent request list (036 GDPRConfigUI): a person who keeps personal data (a
    /// customer or a contact) and whether the request is to be sent to them (Signed).
    /// </summary>
    public class PersonalDataHolder
    {
        private readonly IPersonalDataHolder _holder;

        public PersonalDataHolder(IPersonalDataHolder holder)
        {
            _holder = holder;
        }

        /// <summary>Ticked: the request goes to this person.</summary>
        public bool Signed { get; set; }

        public string EntityId => _holder?.EntityId;

        public string ContactName => _holder?.ContactName;

        public string ContactVat => _holder?.ContactVat;

        public string ContactEmail => _holder?.ContactEmail;

        public string ContactMobilePhoneNumber => _holder?.ContactMobilePhoneNumber;

        public EntityConsentmentState EntityConsentmentStatus => _holder != null ? _holder.EntityConsentmentStatus : EntityConsentmentState.Undefined;

        /// <summary>The customer or contact of the row.</summary>
        public IPersonalDataHolder ToIPersonalDataHolder()
        {
            return _holder;
        }
    }
}
