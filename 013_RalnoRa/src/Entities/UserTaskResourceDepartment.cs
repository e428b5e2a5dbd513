namespace RalnoRa.Entities
{
    /// <summary>
    /// A department of the user tasks' resources with what is planned on it, as the department list layout
    /// (UserTaskResourceDepartmentList.lst) prints it; the projects' counterpart is UserTaskResourceProject.
    /// </summary>
    public class UserTaskResourceDepartment : UserTaskResourceExtended
    {
        public UserTaskResourceDepartment()
        {
            ResourceType = UniversalExtendedResource.Department;
        }
    }
}
