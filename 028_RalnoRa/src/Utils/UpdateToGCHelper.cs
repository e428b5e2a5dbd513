/*
 * Plain row object with integer ids and a document number, header and body net and gross totals, a
 * tax id and value, and a body table name as text. It has no logic, and every property starts at
 * its default.
 */
namespace RalnoRa.Utils
{
    public class UpdateToGCHelper
    {
        public UpdateToGCHelper()
        {
        }

        public int Id { get; set; }
        public int Number { get; set; }
        public int SerieId { get; set; }
        public int DocumentTypeId { get; set; }
        public decimal HeaderTotalNetAmount { get; set; }
        public decimal HeaderTotal { get; set; }
        public decimal BodyTotalNetAmount { get; set; }
        public decimal BodyTotalAmount { get; set; }
        public int TaxId { get; set; }
        public decimal TaxValue { get; set; }
        public string BodyTable { get; set; }
    }
}
