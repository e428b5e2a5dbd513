/*
 * Links a key id to a VAT number and creation date; the Vat setter runs non-null values through
 * StringUtils.GetAlphaNumeric and keeps null as null.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities.B2B
{
    public class B2BAuthorization
    {
        private string _vat;
        public string KeyId { get; set; }
        public string Vat { get => _vat; set => _vat = value != null ? StringUtils.GetAlphaNumeric(value) : null; }
        public DateTime CreationDate { get; set; }
    }
}
