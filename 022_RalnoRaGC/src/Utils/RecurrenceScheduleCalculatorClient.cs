/*
 * Expands a recurring appointment into its concrete occurrences inside a time window. It builds a
 * DevExpress pattern appointment from the recurrence XML and the pattern's start and end. It lets
 * DevExpress's OccurrenceCalculator list the occurrences in the interval, and copies each
 * occurrence's start, end and recurrence id into a result list.
 */
using System;
using System.Collections.Generic;
using DevExpress.XtraScheduler;
using RalnoRa.Entities;
using RalnoRa.Interfaces;

namespace RalnoRa.GC.Utils
{
    public class RecurrenceScheduleCalculatorClient : IRecurrentScheduleCalculator
    {
        public List<RecurrentScheduleCalculatorData> GetAppointments(DateTime appointmentInitialDate, DateTime appointmentFinalDate, string appointmentRecurrenceInfo, DateTime intervalInitialDate, DateTime intervalfinalDate)
        {
            Appointment appointment = DevExpress.XtraScheduler.Compatibility.StaticAppointmentFactory.CreateAppointment(DevExpress.XtraScheduler.AppointmentType.Pattern);
            appointment.RecurrenceInfo.FromXml(appointmentRecurrenceInfo);
            appointment.Start = appointmentInitialDate;
            appointment.End = appointmentFinalDate;
            OccurrenceCalculator occurrenceCalculator = OccurrenceCalculator.CreateInstance(appointment.RecurrenceInfo);
            TimeInterval interval = new TimeInterval(intervalInitialDate, intervalfinalDate);
            // Only occurrences the calculator places in the interval are returned; if none fall
            // inside it, the list is empty.
            AppointmentBaseCollection appointments = occurrenceCalculator.CalcOccurrences(interval, appointment);

            List<RecurrentScheduleCalculatorData> returnValue = new List<RecurrentScheduleCalculatorData>();

            RecurrentScheduleCalculatorData data = new RecurrentScheduleCalculatorData();

            for (int i = 0; i < appointments.Count; i++)
            {
                data = new RecurrentScheduleCalculatorData
                {
                    StartDate = appointments[i].Start,
                    EndDate = appointments[i].End,
                    RecurrenceId = (Guid)appointment.RecurrenceInfo.Id
                };
                returnValue.Add(data);
            }
            return returnValue;
        }
    }
}
