/*
 * Immutable holder of one line's total, its income total and the Id reported back when that line
 * is adjusted.
 */
namespace XRest
{
    public class ProcessLine
    {

        public ProcessLine(decimal total, int id, decimal totalIncome)
        {
            this.Total = total;
            this.Id = id;
            this.TotalIncome = totalIncome;
        }

        public decimal Total { get; }
        public decimal TotalIncome { get; }
        public int Id { get; }
    }
}
