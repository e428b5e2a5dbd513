/*
 * Result of a discount validation: a result string, a decimal value, a request number and an error
 * message.
 */
namespace RalnoRa.Entities
{
    public class DiscountValidation
    {
        public DiscountValidation()
        {
        }

        public string Result { get; set; }
        public decimal Value { get; set; }
        public string RequestNo { get; set; }
        public string ErrorMessage { get; set; }
    }
}
