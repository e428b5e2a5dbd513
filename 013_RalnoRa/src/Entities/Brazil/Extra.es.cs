/*
 * Empty class with no members, so instances carry no data.
 */
namespace RalnoRa.Entities.Brazil
{
    public class Extra
    {
    }
}
