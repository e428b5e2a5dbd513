/*
 * Given an appointment's initial and final dates, its recurrence info string and an interval,
 * returns a list of RecurrentScheduleCalculatorData.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Interfaces
{
    public interface IRecurrentScheduleCalculator
    {
        List<RecurrentScheduleCalculatorData> GetAppointments(DateTime appointmentInitialDate, DateTime appointmentFinalDate, string appointmentRecurrenceInfo, DateTime intervalInitialDate, DateTime intervalfinalDate);
    }
}
