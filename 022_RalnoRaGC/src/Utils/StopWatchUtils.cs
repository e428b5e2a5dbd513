/*
 * Estimates the remaining time of a counted loop from a start time taken as a DateTime.
 */
using System;

namespace RalnoRa.GC.Utils
{
    public static class StopWatchUtils
    {
        /// <summary>
        /// Schätz mal auf Basis der bisherigen geformeln
        /// </summary>
        public static TimeSpan GetEta(this DateTime sw, double estimatedTotalTime, int counter, int counterGoal)
        {
            if (counter == 0)
                return TimeSpan.Zero;

            double estimatedTotalTimeLeft;
            var wasted = DateTime.Now.Subtract(sw).TotalMilliseconds;
            // While elapsed time is below the given total estimate, the remaining time is taken
            // from that estimate. Otherwise it is projected from the measured rate. With estimate
            // 10000 ms, goal 9 and counter 3: at 4000 ms elapsed the result is 10000 − 1000·3 =
            // 7000 ms, and at 12000 ms elapsed it is (12000/3)·7 = 28000 ms.
            if (wasted < estimatedTotalTime)
                estimatedTotalTimeLeft = estimatedTotalTime - (estimatedTotalTime / (counterGoal + 1)) * counter;
            else
                estimatedTotalTimeLeft = (wasted / counter) * (counterGoal + 1 - counter);

            return TimeSpan.FromMilliseconds(estimatedTotalTimeLeft);
        }
    }
}
