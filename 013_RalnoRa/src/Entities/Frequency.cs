/*
 * Values start at 1, so default(Frequency), zero, matches no named member.
 */
namespace RalnoRa.Entities
{
    public enum Frequency
    {
        Recurrent = 1,
        Weekly = 2,
        Monthly = 3
    }
}
