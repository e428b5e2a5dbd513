/*
 * Defines a payment mode: how a document's due date follows from its date, plus grid columns that
 * show the mode type and its day setting. CalculateDueDate switches on PaymentModeType and reads
 * IncrementDays and PaymentDay differently for each type; for any other type it returns the input
 * date unchanged. IncrementDaysHolder shows IncrementDays as a weekday name when the type is
 * DayOfTheWeek.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(31504)]
    [UniqueKeyId(new string[] { "Id" })]
    public class PaymentModeBE : ExtendableObject
    {
        #region Fields

        private int _id;
        private int _paymentKey;
        private string _description;
        private PaymentModeType _paymentModeType;
        private int _incrementDays;
        private int _paymentDay;
        private DateTime _syncStamp;

        // Per-instance converter, used only by IncrementDaysHolder to turn the weekday number into
        // its display name.
        private EnumTypeConverter EnumGetDescription = new EnumTypeConverter(typeof(PaymentModeDayOfTheWeek));

        #endregion

        #region Constructors

        public PaymentModeBE()
        {
            _syncStamp = DateTime.Now;
        }

        #endregion

        #region Public properties

        [ColumnWidth(75.0)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [DisplayNameLocalized(31635)]
        public int Id { get { return _id; } set { _id = value; } }

        [Browsable(false)]
        public int PaymentKey { get { return _paymentKey; } set { _paymentKey = value; } }

        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [DisplayNameLocalized(31636)]
        [ColumnWidth(200.0)]
        public string Description { get { return _description; } set { _description = value; } }

        [Browsable(false)]
        public PaymentModeType PaymentModeType { get { return _paymentModeType; } set { _paymentModeType = value; } }

        [ColumnWidth(200.0)]
        [EnumCellTemplate(typeof(PaymentModeType), false, true)]
        [DisplayNameLocalized(39871)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        public int PaymentModeTypeHolder
        {
            // Read-only integer of the type, for the enum cell template; set PaymentModeType to
            // change it.
            get { return (int)_paymentModeType; }
        }

        [BrowsableFlags(BrowsableFlagTypes.DefaultNotVisible)]
        public int IncrementDays { get { return _incrementDays; } set { _incrementDays = value; } }

        [DisplayNameLocalized(39879)]
        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        public string IncrementDaysHolder
        {
            get
            {
                if (_paymentModeType == PaymentModeType.DayOfTheWeek)
                {
                    // Casts the stored number to PaymentModeDayOfTheWeek, so that enum's values
                    // must line up with the numbers CalculateDueDate compares against DayOfWeek.
                    return EnumGetDescription.GetDisplayName((PaymentModeDayOfTheWeek)_incrementDays);
                }
                else
                {
                    return _incrementDays.ToString();
                }
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.Browsable | BrowsableFlagTypes.ForDatabase)]
        [DisplayNameLocalized(39873)]
        public int PaymentDay { get { return _paymentDay; } set { _paymentDay = value; } }

        [Browsable(false)]
        public DateTime SyncStamp { get { return _syncStamp; } set { _syncStamp = value; } }
        #endregion

        #region Clone Method

        public PaymentModeBE Clone()
        {
            return (PaymentModeBE)MemberwiseClone();
        }

        #endregion

        #region CalculateDueDate
        public DateTime CalculateDueDate(DateTime date)
        {
            DateTime finalDate = date;
            // DaysAfterDate: IncrementDays is a count of days, and the time of day is kept.
            if (this._paymentModeType == PaymentModeType.DaysAfterDate)
            {
                finalDate = date.AddDays(this._incrementDays); ;
            }
            else if (this._paymentModeType == PaymentModeType.DayOfTheMonthAfter)
            {
                //Calculate payment day
                finalDate = date.AddDays(this._paymentDay);
                //Correct day of month
                int days = DateTime.DaysInMonth(finalDate.Year, finalDate.Month);
                // DayOfTheMonthAfter: PaymentDay is an offset in days and IncrementDays is the
                // target day of the month; each branch rebuilds the date with new DateTime, so the
                // time of day becomes midnight. Example: a date on day 20 of a 30-day month with
                // PaymentDay 15 moves to day 5 of the next month; IncrementDays 10 fits that month
                // and is not below 5, so the result is day 10. IncrementDays 31 in a 30-day month
                // is clamped to day 30.
                if (this._incrementDays > days)
                {
                    //Payment day is greater that existing days on month
                    finalDate = new DateTime(finalDate.Year, finalDate.Month, days);
                }
                else if (this._incrementDays < finalDate.Day)
                {
                    //Payment day is less that current day of month, add one month
                    finalDate = finalDate.AddMonths(1);
                    // Takes the target day in the following month, capped at that month's length.
                    // An IncrementDays of 0 or less also lands here and makes new DateTime throw
                    // ArgumentOutOfRangeException.
                    int nextMonthDays = DateTime.DaysInMonth(finalDate.Year, finalDate.Month);
                    finalDate = new DateTime(finalDate.Year, finalDate.Month, Math.Min(_incrementDays, nextMonthDays));
                }
                else
                {
                    finalDate = new DateTime(finalDate.Year, finalDate.Month, _incrementDays);
                }
            }
            else if (this._paymentModeType == PaymentModeType.DayOfTheWeek)
            {
                // Counts days forward to the weekday numbered IncrementDays, using DayOfWeek's
                // Sunday 0 to Saturday 6; adding 7 keeps the difference non-negative before % 7.
                // Example: Thursday (4) to Monday (1) gives (1 - 4 + 7) % 7 = 4, and the same
                // weekday gives 0, so the date itself is due.
                int daysToAdd = (((int)this._incrementDays - (int)date.DayOfWeek) + 7) % 7;
                finalDate = date.AddDays(daysToAdd);
            }

            return finalDate;
        }
        #endregion
    }
}
