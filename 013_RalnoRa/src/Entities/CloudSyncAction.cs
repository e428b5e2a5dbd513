/*
 * None (0) is the default; Create, Update and Delete are 1 to 3.
 */
namespace RalnoRa.Entities
{
    public enum CloudSyncAction
    {
        None = 0,
        Create = 1,
        Update = 2,
        Delete = 3
    }
}
