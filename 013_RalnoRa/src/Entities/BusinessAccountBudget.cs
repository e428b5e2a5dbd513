namespace RalnoRa.Entities
{
    /// <summary>
    /// One row of a treasury budget (table BusinessAccountBudget): the twelve monthly amounts
    /// M1..M12 of one entity (business account, heading, category or item family) in the budget
    /// BudgetId of the year, kept as magnitudes, with each month's balance type in T1..T12
    /// (1 debit, 2 credit). EntityDescription names what the budget is of ("AccountHeadings",
    /// "ItemsGroups5", ...), SecundaryId the user or family it belongs to.
    /// </summary>
    public class BusinessAccountBudget
    {
        public int Id { get; set; }
        public int BudgetId { get; set; }
        public int Year { get; set; }
        public int EntityId { get; set; }
        public string EntityDescription { get; set; }
        public string SecundaryId { get; set; }

        public decimal M1 { get; set; }
        public decimal M2 { get; set; }
        public decimal M3 { get; set; }
        public decimal M4 { get; set; }
        public decimal M5 { get; set; }
        public decimal M6 { get; set; }
        public decimal M7 { get; set; }
        public decimal M8 { get; set; }
        public decimal M9 { get; set; }
        public decimal M10 { get; set; }
        public decimal M11 { get; set; }
        public decimal M12 { get; set; }

        public int T1 { get; set; }
        public int T2 { get; set; }
        public int T3 { get; set; }
        public int T4 { get; set; }
        public int T5 { get; set; }
        public int T6 { get; set; }
        public int T7 { get; set; }
        public int T8 { get; set; }
        public int T9 { get; set; }
        public int T10 { get; set; }
        public int T11 { get; set; }
        public int T12 { get; set; }

        /// <summary>The parent entity in a tree of entities (an item family's parent); not stored.</summary>
        public int ParentKey { get; set; }
    }
}
