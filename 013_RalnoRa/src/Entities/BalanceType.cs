namespace RalnoRa.Entities
{
    /// <summary>
    /// A side of a business account movement as the lists show it: 1 debit ("D"), 2 credit ("C").
    /// </summary>
    public class BalanceType
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string SmallDescription { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
