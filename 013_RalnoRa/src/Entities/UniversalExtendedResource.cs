namespace RalnoRa.Entities
{
    /// <summary>
    /// What a task resource line stands for in the task reports.
    /// </summary>
    public enum UniversalExtendedResource
    {
        Project = 0,
        Department = 1
    }
}
