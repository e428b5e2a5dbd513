/*
 * Which date a filter uses: creation (0) or close (1).
 */
namespace RalnoRa.Entities
{
    public enum DateFilterCriteria
    {
        CreationDate = 0,
        CloseDate    = 1
    }
}
