/*
 * Stores one table reservation: its date, start and end times, table number, customer id, party
 * size and notes. It also exposes ready-formatted date and time strings for display. The
 * customer's name and record are not stored here. Each read looks them up again in
 * GlobalVars.GlobalListEntity by matching Entity.Id to the stored customer id. Clone gives a
 * shallow copy.
 */
using System;

using System.Web;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class ReservationBE
    {
        private int id;
        private DateTime startHour;
        private DateTime endHour;
        private DateTime date;
        private int tableNumber;
        private int customer;
        private int numberOfPersons;
        private string observations;

        /// <summary>
        /// The date and times go straight into their fields, while the other values go through
        /// their properties. Those setters do no more than store the value, so the result is the
        /// same.
        /// </summary>
        public ReservationBE(DateTime date, DateTime startHour, DateTime endHour, int tableNumber, int customer, int numberOfPersons, string obs)
        {
            this.date = date;
            this.startHour = startHour;
            this.endHour = endHour;
            this.TableNumber = tableNumber;
            this.Customer = customer;
            this.NumberOfPersons = numberOfPersons;
            this.Observations = obs;
        }

        public ReservationBE()
        {
        }

        public int Customer
        {
            get { return customer; }
            set { customer = value; }
        }

        public string StartHourDate
        {
            // This takes its date from Date, not from startHour. The "yyy" pattern prints the full
            // year for four-digit years, so 1 May 2024 becomes "2024-05-01".
            get { return Date.ToString("yyy-MM-dd"); }
        }

        public string StartHourHour
        {
            get { return startHour.ToString("HH:mm"); }
        }

        public string EndHourDate
        {
            // This formats the date part of endHour, not Date, so it differs from StartHourDate
            // when Date and endHour fall on different days.
            get { return endHour.ToString("yyy-MM-dd"); }
        }

        public string EndHourHour
        {
            get { return endHour.ToString("HH:mm"); }
        }

        public string CustomerName
        {
            get
            {
                string name;

                try
                {
                    // If no entity has this id, List.Find returns null and reading Name throws.
                    // The catch turns that, or any other failure of the lookup, into an empty
                    // name.
                    name = GlobalVars.GlobalListEntity.Find(delegate(Entity x) { return x.Id == customer; }).Name;
                }
                catch (Exception)
                {
                    name = "";
                }

                return name;
            }
        }

        public Entity CustomerObject
        {
            get
            {
                Entity result = null;

                try
                {
                        result = GlobalVars.GlobalListEntity.Find(delegate(Entity x) { return x.Id == customer; });
                }
                catch (Exception)
                { }

                // A missing customer becomes a blank Entity, so callers never receive null from
                // this property.
                if (result == null)
                {
                    result = new Entity();
                }

                return result;
            }
        }

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public DateTime EndHour
        {
            get { return endHour; }
            set { endHour = value; }
        }

        public DateTime StartHour
        {
            get { return startHour; }
            set { startHour = value; }
        }
        
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        
        public int TableNumber
        {
            get { return tableNumber; }
            set { tableNumber = value; }
        }

        public string DateToString
        {
            // Day first, for example "01/05/2024", unlike the year-first StartHourDate.
            get { return Date.ToString("dd/MM/yyyy"); }
        }

        public int NumberOfPersons
        {
            get { return numberOfPersons; }
            set { numberOfPersons = value; }
        }

        public string Observations
        {
            get { return observations; }
            set { observations = value; }
        }

        public ReservationBE Clone()
        {
            // All fields are value types or immutable strings, so the copy shares no mutable state
            // with the original.
            ReservationBE entity = (ReservationBE)this.MemberwiseClone();

            return entity;
        }
    }
}
