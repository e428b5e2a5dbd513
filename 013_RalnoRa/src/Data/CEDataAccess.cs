namespace RalnoRa.Data
{
    /// <summary>
    /// A role of the MySQL access object (MySqlDA declares it); it adds no members of its own.
    /// </summary>
    public interface CEDataAccess
    {
    }
}
