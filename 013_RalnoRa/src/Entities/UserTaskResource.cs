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
        public string Description { get; set; }

        public static explicit operator UserTaskResource(RalnoRa.Data.UserTasksDataSet.ResourcesRow row)
        {
            if (row == null)
            {
                return null;
            }
            return new UserTaskResource
            {
                Id = row.Id,
                ParentId = row.ParentId,
                IsDepartment = row.ParentId == 0,
                DaysPlanned = row["DaysPlanned"] is int days ? days : 0,
                Description = row["Description"] as string
            };
        }

        /// <summary>Writes the resource's values into the row (its Id stays the row's).</summary>
        public RalnoRa.Data.UserTasksDataSet.ResourcesRow Update(RalnoRa.Data.UserTasksDataSet.ResourcesRow row)
        {
            row.ParentId = ParentId;
            row["Description"] = Description;
            row["DaysPlanned"] = DaysPlanned;
            return row;
        }
    }
}
