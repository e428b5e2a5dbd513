namespace RalnoRa.Entities
{
    /// <summary>
    /// A priority a CRM task can have (table CRM_Priority).
    /// </summary>
    public class CrmPriority
    {
        public int Id { get; set; }
        public string Priority { get; set; }

        public override string ToString()
        {
            return Priority;
        }
    }
}
