using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// What one user may do on one task resource (a department or a project): one row of table
    /// usertaskpermission.
    /// </summary>
    public class UserTaskPermissionConfig
    {
        public UserTaskPermissionConfig()
        {
        }

        public UserTaskPermissionConfig(UserBE user)
        {
            UserId = user.Id;
            UserName = user.Name;
        }

        public int UserId { get; set; }

        /// <summary>
        /// Shown beside the permission; not stored.
        /// </summary>
        public string UserName { get; set; }

        public int TaskResourceId { get; set; }
        public UserTaskPermission Permission { get; set; }
    }
}
