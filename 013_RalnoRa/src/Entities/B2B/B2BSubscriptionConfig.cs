/*
 * Pairs two VAT numbers with share flags, normalising both VATs through GetAlphaNumeric.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities.B2B
{
    public class B2BSubscriptionConfig
    {
        private string _vat2;
        private string _vat1;

        public B2BSubscriptionConfig()
        { }

        public B2BSubscriptionConfig(string vat1, string vat2)
        {
            Vat1 = vat1;
            Vat2 = vat2;
            
            // Only this constructor sets ShareFlags; the parameterless one leaves it at 0.
            ShareFlags = 1;
        }
        
        public string Vat1
        {
            get => _vat1;
            set => _vat1 = value.GetAlphaNumeric();
        }
        
        public string Vat2
        {
            get => _vat2;
            set => _vat2 = value.GetAlphaNumeric();
        }
        
        public int ShareFlags { get; set; }
    }
}
