using System;
using RalnoRa.Framework;

namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// The traveller's data asked for in the TaxFree summary before the TaxFree is issued.
    /// </summary>
    public class TaxFreeSummaryData : BindableBase
    {
        private string _customerName;
        private string _address;
        private string _postalCode;
        private string _state;
        private string _country;
        private string _vat;
        private string _docId;
        private string _docCountry;
        private DateTime _dateOfBirth;

        public string CustomerName { get => _customerName; set => SetProperty(ref _customerName, value, nameof(CustomerName)); }
        public string Address { get => _address; set => SetProperty(ref _address, value, nameof(Address)); }
        public string PostalCode { get => _postalCode; set => SetProperty(ref _postalCode, value, nameof(PostalCode)); }
        public string State { get => _state; set => SetProperty(ref _state, value, nameof(State)); }

        /// <summary>ISO 3166-1 alpha-2 code of the country of residence.</summary>
        public string Country { get => _country; set => SetProperty(ref _country, value, nameof(Country)); }
        public string Vat { get => _vat; set => SetProperty(ref _vat, value, nameof(Vat)); }

        /// <summary>Number of the identification document.</summary>
        public string DocId { get => _docId; set => SetProperty(ref _docId, value, nameof(DocId)); }

        /// <summary>ISO 3166-1 alpha-2 code of the country that issued the identification document.</summary>
        public string DocCountry { get => _docCountry; set => SetProperty(ref _docCountry, value, nameof(DocCountry)); }
        public DateTime DateOfBirth { get => _dateOfBirth; set => SetProperty(ref _dateOfBirth, value, nameof(DateOfBirth)); }
    }
}
