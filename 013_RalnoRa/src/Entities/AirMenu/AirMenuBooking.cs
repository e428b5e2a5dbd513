using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalnoRa.Entities.AirMenu
{
    public class AirMenuBooking
    {
        /// <summary>
        /// bookingType
        /// disabled: no booking is available
        /// allDays: booking on all days with the same interval for all days
        /// nonStop: booking for non stop restaurants
        /// includeClosedHours: booking with booth; booking intervals and the restaurant intervals do not have to match
        /// dayByDay: booking with booth; booking intervals and the restaurant intervals must match
        /// </summary>
        [JsonProperty("bookingType")]
        public string BookingType { get; set; }

        /// <summary>
        /// onlyAllowBooking
        /// if true, the user can only place reservations.
        /// if false, the user can also place orders.
        /// </summary>
        [JsonProperty("onlyAllowBooking")]
        public bool OnlyAllowBooking { get; set; }

        /// <summary>
        /// bookingMinimumTimeLimit
        /// minimum period of time in the future for the user to place orders or make reservations
        /// </summary>
        [JsonProperty("bookingMinimumTimeLimit")]
        public int BookingMinimumTimeLimit { get; set; }

        /// <summary>
        /// bookingMaximumTimeLimit
        /// maximum period of time in the future for the user to place orders or make reservations
        /// </summary>
        [JsonProperty("bookingMaximumTimeLimit")]
        public int BookingMaximumTimeLimit { get; set; }

        /// <summary>
        /// bookingMinuteInterval
        /// minute gap between the start time, minute interval must be greater than 0
        /// minute interval
        /// </summary>
        [JsonProperty("bookingMinuteInterval")]
        public int BookingMinuteInterval { get; set; }

        /// <summary>
        /// bookingIntervals
        /// </summary>        
        [JsonProperty("bookingIntervals")]
        public List<AirMenuBookingInterval> BookingIntervals { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AirMenuBooking()
        {
            // Defaults apply when the server omits these fields: booking disabled, at least 30
            // minutes ahead, at most 2880 minutes (48 hours) ahead, with 30-minute slots.
            BookingType = "disabled";
            BookingMinimumTimeLimit = 30;
            BookingMaximumTimeLimit = 2880;
            BookingMinuteInterval = 30;
            BookingIntervals = new List<AirMenuBookingInterval>();
        }

        /// <summary>
        /// Clone()
        /// </summary>
        /// <returns></returns>
        public AirMenuBooking Clone()
        {
            // Shallow copy: the clone shares the same BookingIntervals list, so adding or removing
            // intervals on one is seen by the other.
            return (AirMenuBooking)MemberwiseClone();
        }
    }

    /// <summary>
    /// One booking window for a day. Start is in minutes from midnight, so 600 with Duration 120
    /// covers 10:00 to 12:00.
    /// </summary>
    public class AirMenuBookingInterval
    {
        /// <summary>
        /// day
        /// 0: AllWeek
        /// 1: Monday
        /// 2: Tuesday
        /// 3: Wednesday
        /// 4: Thursday
        /// 5: Friday
        /// 6: Saturday
        /// 7: Sunday
        /// </summary>
        [JsonProperty("day")]
        public AirMenuSchedule Day
        {
            get => _day; set
            {
                // A zero value is stored as AllWeek, so an absent or zero day from the server
                // never becomes an undefined enum value.
                _day = value == 0 ? AirMenuSchedule.AllWeek : value;
            }
        }
        AirMenuSchedule _day = AirMenuSchedule.AllWeek;

        /// <summary>
        /// start
        /// Start time of the day (in minutes)
        /// </summary>
        [JsonProperty("start")]
        public int Start { get; set; }

        /// <summary>
        /// duration
        /// Duration of the booking interval ( in minutes)
        /// </summary>
        [JsonProperty("duration")]
        public int Duration { get; set; }
    }
}
