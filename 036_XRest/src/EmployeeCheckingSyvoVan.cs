/*
 * Lists employee check movements in a grid: each row splits the movement's timestamp into date and
 * time, adds the employee id and name, and gives a translated movement label. GetQuery picks a
 * MySQL or SQLite text based on the configured database type. Both texts select the same aliases,
 * which match the grid column names, and apply the same date range and two time windows.
 */
using System;
using System.Data;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;

namespace XRest
{
	[ClassTranslation(13561)]
	public class EmployeeCheckingSyvoVan : SyvoVanBase
	{

		#region Constructors

		public EmployeeCheckingSyvoVan() : base()
		{
			_gridColumns.Add(new XDctrGridViewColumn.Settings("Id", typeof(string), true)
			{
				Caption = "ID",
				HorizontalAlignment = XDctrGridViewColumn.HAlignment.right
			});
			// Date and Hours both come from the same stored timestamp, split by DATE/TIME in MySQL
			// and by strftime in SQLite.
			_gridColumns.Add(new XDctrGridViewColumn.Settings("Date", typeof(DateTime), true)
			{
				Caption = Language.Translate(10151),
				Format = DateFormat
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("Hours", typeof(TimeSpan), true)
			{
				Caption = Language.Translate(10152)
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("EmployeeId", typeof(string), true)
			{
				Caption = Language.Translate(10325),
				HorizontalAlignment = XDctrGridViewColumn.HAlignment.right
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("EmployeeName", typeof(string), true)
			{
				Caption = Language.Translate(10012)
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("MovementType", typeof(string), true)
			{
				Caption = Language.Translate(4039)
			});
		}

		#endregion

		public override string Name
		{
			get { return Language.Translate(13561); }
		}

		private readonly System.Collections.Generic.List<XDctrGridViewColumn.Settings> _gridColumns =
			new System.Collections.Generic.List<XDctrGridViewColumn.Settings>();
		public override System.Collections.Generic.List<XDctrGridViewColumn.Settings> GridColumns
		{
			get { return _gridColumns; }
		}

		public override ReportQuery GetQuery()
		{
			if (IniFile.DbType == DbTypes.SQLITE)
			{
                return new ReportQuery() {Sql = GetSqlLite()};
			}
            return new ReportQuery() {Sql = GetMySql()};
		}

		private string GetMySql()
		{
		    // A row passes when its date lies in the range and its time falls in either window:
		    // @initialTime to @initialSecondTime, or @finalSecondTime to @finalTime. With windows
		    // of 08:00–12:00 and 14:00–18:00, a 09:30 check is kept and one at 13:00 is dropped.
		    // MovementType 1 becomes one translated label and any other value the other label,
		    // each placed into the SQL as a quoted literal.
		    string query = @"SELECT DATE(Date) as Date,
        TIME(Date) as Hours,
        cast(EmployeeId as char(11)) as EmployeeId,
        (CASE WHEN MovementType = 1 THEN '" + Language.Translate(10156) + "' ELSE '" + Language.Translate(10157) +
                     @"' END) AS MovementType,
        cast(EmployeeChecking.Id as char(11)) as Id,
        Usr.Name AS EmployeeName
   FROM employeechecking
   LEFT JOIN Users As Usr
        ON Usr.Id = EmployeeId
  WHERE DATE( Date ) >= DATE(@initialDate) AND DATE( Date ) <= DATE(@finalDate)
       AND
       (TIME( Date ) >= TIME(@initialTime) AND TIME( Date ) <= TIME(@initialSecondTime)
        OR
        TIME( Date ) >= TIME(@finalSecondTime) AND TIME( Date ) <= TIME(@finalTime));";

			return query;
		}

		private string GetSqlLite()
		{
			// Same columns and filter as GetMySql, but strftime produces the date as 'YYYY-MM-DD'
			// text and the time as 'HH:MM:SS' text.
			string Query =  @"SELECT strftime( '%Y-%m-%d',Date) as Date,
        strftime( '%H:%M:%S',Date) as Hours,
        cast(EmployeeId as char(11)) as EmployeeId,
        (CASE WHEN MovementType = 1 THEN '" + Language.Translate(10156) + "' ELSE '" + Language.Translate(10157) + @"' END) AS MovementType,
        cast(EmployeeChecking.Id as char(11)) as Id,
        Usr.Name AS EmployeeName
   FROM employeechecking
   LEFT JOIN Users As Usr
        ON Usr.Id = EmployeeId
  WHERE DATE( Date ) >= DATE(@initialDate) AND DATE (Date ) <= DATE(@finalDate)
        AND
        (TIME( Date ) >= TIME(@initialTime) AND TIME( Date ) <= TIME(@initialSecondTime)
         OR
         TIME( Date ) >= TIME(@finalSecondTime) AND TIME( Date ) <= TIME(@finalTime)) ";
			return Query;
		}

	}
}
