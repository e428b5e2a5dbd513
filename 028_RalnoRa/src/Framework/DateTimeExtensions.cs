/*
 * Adds DateTime helpers that wrap a value in Date, pick the earlier or later of two values, and
 * build month bounds.
 */
using System;

namespace RalnoRa.Framework
{
	public static class DateTimeExtensions
	{
		public static Date ToDate (this DateTime dt)
		{
			return new Date (dt);
		}

		public static DateTime MinDate(this DateTime date1, DateTime date2)
		{
			if (date1 < date2)
				return date1; 
			return date2;
		}

		public static DateTime MaxDate(this DateTime date1, DateTime date2)
		{
			if (date1 > date2)
				return date1;
			return date2;
		}

		public static DateTime FirstDayOfTheMonth(this DateTime date)
		{
			// Built from Year and Month only, so the time of day is dropped.
			return new DateTime(date.Year, date.Month, 1);
		}

		public static DateTime LastDayOfTheMonth(this DateTime date)
		{
			// DaysInMonth accounts for leap years, so February yields 29 in one.
			return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
		}
	}
}
