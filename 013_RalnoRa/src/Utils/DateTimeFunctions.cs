/*
 * Named relative dates with explicit values 1 to 22, each tagged with a numeric display-name id.
 * No member has the value 0, so default(DateTimeFunctions) matches none of them.
 */
namespace RalnoRa.Utils
{
    public enum DateTimeFunctions
    {
        [EnumDisplayName(39292)]
        Yesterday = 1,
        [EnumDisplayName(39293)]
        Today = 2,
        [EnumDisplayName(39294)]
        Tomorrow = 3,
        [EnumDisplayName(39295)]
        StartOfLastWeek = 4,
        [EnumDisplayName(39296)]
        EndOfLastWeek = 5,
        [EnumDisplayName(39297)]
        StartOfWeek = 6,
        [EnumDisplayName(39298)]
        EndOfWeek = 7,
        [EnumDisplayName(39299)]
        StartOfNextWeek = 8,
        [EnumDisplayName(39300)]
        EndOfNextWeek = 9,
        [EnumDisplayName(39301)]
        StartOfLastMonth = 10,
        [EnumDisplayName(39302)]
        EndOfLastMonth = 11,
        [EnumDisplayName(39303)]
        StartOfMonth = 12,
        [EnumDisplayName(39304)]
        EndOfMonth = 13,
        [EnumDisplayName(39305)]
        StartOfNextMonth = 14,
        [EnumDisplayName(39306)]
        EndOfNextMonth = 15,
        [EnumDisplayName(39307)]
        StartOfYear = 16,
        [EnumDisplayName(39308)]
        EndOfYear = 17,
        /// <summary>
        /// Values 18 to 21 cover quarters and come after the year members, so ordering by value
        /// does not group members by period.
        /// </summary>
        [EnumDisplayName(46180)]
        StartOfCurrentQuarter = 18,
        [EnumDisplayName(46181)]
        EndOfCurrentQuarter = 19,
        [EnumDisplayName(46182)]
        StartOfLastQuarter = 20,
        [EnumDisplayName(46183)]
        EndOfLastQuarter = 21,
        /// <summary>
        /// NextYear is the last value, 22, and sits apart from StartOfYear and EndOfYear at 16 and
        /// 17.
        /// </summary>
        [EnumDisplayName(46186)]
        NextYear = 22
    }
}
