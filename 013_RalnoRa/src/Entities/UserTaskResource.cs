namespace RalnoRa.Entities
{
    /// <summary>
    /// A resource (project or department) tasks are planned on; resources nest through ParentId.
    /// </summary>
    public class UserTaskResource
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public bool IsDepartment { get; set; }
        public int DaysPlanned { get; set; }
        public string Belongs { get; set; }
    }
}
