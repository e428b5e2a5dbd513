/*
 * Two priority orders. The first, value 0, is the default.
 */
namespace RalnoRa.Utils
{
    public enum ConfigPriorities
    {
        TableEmployeeTerminal,
        EmployeeTableTerminal
    }
}
