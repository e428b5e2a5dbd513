/*
 * Holds one shared calculator that is null until some code assigns it.
 */
using RalnoRa.Interfaces;

namespace RalnoRa.Entities
{
    public static class RecurrentSchedulerCalculator
    {
        public static IRecurrentScheduleCalculator Calculator { get; set; } = null;
    }
}
