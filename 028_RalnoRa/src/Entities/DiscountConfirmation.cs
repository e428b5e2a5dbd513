/*
 * Result of a discount confirmation: a result string and an error message.
 */
namespace RalnoRa.Entities
{
    public partial class DiscountConfirmation
    {
        public DiscountConfirmation()
        {
        }
        public string Result { get; set; }
        public string ErrorMessage { get; set; }
    }
}
