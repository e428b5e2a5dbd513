namespace RalnoRa.Entities
{
    /// <summary>
    /// A state a CRM task can be in (table CRM_State).
    /// </summary>
    public class CrmState
    {
        public int Id { get; set; }
        public string State { get; set; }

        public override string ToString()
        {
            return State;
        }
    }
}
