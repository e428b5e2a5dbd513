/*
 * Accept is 0 and the default; Reject is 1 and Discard 3, leaving 2 unnamed.
 */
namespace RalnoRa.Entities
{
    public enum DralanoOperationType
    {
        Accept = 0,
        Reject = 1,
        Discard = 3
    }
}
