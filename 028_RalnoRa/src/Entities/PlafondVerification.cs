/*
 * Result of a plafond check: a result string, a decimal value and an error message.
 */
namespace RalnoRa.Entities
{
    public partial class PlafondVerification
    {
        public PlafondVerification()
        {
        }

        public string Result { get; set; }
        public decimal Value { get; set; }
        public string ErrorMessage { get; set; }
    }
}
