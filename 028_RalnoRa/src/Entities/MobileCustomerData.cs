using RalnoRa.Utils;

namespace RalnoRa.Entities 
{
    public class MobileCustomerData
    {
        public MobileCustomerData() { }

        public string VATNumber { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }

    }
}
