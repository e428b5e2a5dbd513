/*
 * Lists every check-in between @initialDate and @finalDate with its check-out and the time between
 * them, one row per check-in. GetQuery picks SQLite or MySQL text from IniFile.DbType. The five
 * grid columns set in the constructor must carry the same names as the aliases both queries
 * return. CheckIn and CheckOut are shown with the base DateTimeFormat. Time parameters are hidden
 * because only whole dates are compared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest;

namespace XRest
{
	[ClassTranslation (116)]
	public class CheckingByEmployeeSyvoVan : SyvoVanBase
	{
		/// <summary>
		/// Built once in the constructor and returned as-is by GridColumns. The order set there is
		/// the column order in the grid.
		/// </summary>
		List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings> ();

		public CheckingByEmployeeSyvoVan () : base ()
		{
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("EmployeeId", typeof(string), true, false) { Caption = Language.Translate (10325), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("EmployeeName", typeof(string), true, false) { Caption = Language.Translate (20001) });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("CheckIn", typeof(DateTime), true, false) { Caption = Language.Translate (10369), Format = DateTimeFormat });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("CheckOut", typeof(DateTime), true, false) { Caption = Language.Translate (10370), Format = DateTimeFormat });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("TotalTime", typeof(DateTime), true, false) { Caption = Language.Translate (20430) });
		}

		public override string Name {
			get {
				return Language.Translate (116);
			}
		}

		public override List<XDctrGridViewColumn.Settings> GridColumns {
			get {
				return _gridColumns;
			}
		}

		/// <summary>
		/// Both queries compare DATE() values only, so a time-of-day bound would have no effect.
		/// </summary>
		public override bool ShowTimeParameters {
			get {
				return false;
			}
		}

		/// <summary>
		/// Any database type other than SQLITE is given the MySQL text, which relies on TIMEDIFF
		/// and CAST AS DATETIME.
		/// </summary>
		public override ReportQuery GetQuery ()
		{
			if (IniFile.DbType == DbTypes.SQLITE) {
				return new ReportQuery () {
					Sql = GetSqlLite ()
				};
			}

			return new ReportQuery () {
				Sql = GetMySql ()
			};
		}

		/// <summary>
		/// The check-out is the earliest MovementType 2 row of the same employee strictly after the
		/// check-in. When none exists, CheckOut falls back to the check-in time and TotalTime to
		/// '00:00:00', so the row still appears. Rows are filtered on the check-in date through
		/// HAVING and sorted by check-in. Example: check-in 09:15 with next check-out 17:45 gives
		/// TotalTime 08:30:00.
		/// </summary>
		string GetMySql ()
		{
			return @"SELECT 
    CAST(taby.EmployeeId AS CHAR (11)) AS EmployeeId,
    users.Name AS EmployeeName,
    taby.CheckIn,
    IFNULL(CAST(taby.CheckOut AS DATETIME),
            CAST(taby.CheckIn AS DATETIME)) AS CheckOut,
    IFNULL(TIMEDIFF(CAST(taby.CheckOut AS DATETIME),
                    CAST(taby.CheckIn AS DATETIME)),
            TIME('00:00:00')) AS TotalTime
FROM
    (SELECT 
        EmployeeId,
            e.Date as CheckIn,
            (SELECT 
                    MIN(CheckOut)
                FROM
                    (SELECT 
                    EmployeeId,
                        ed.Date as CheckOut
                FROM
                    EmployeeChecking ed
                WHERE
                    ed.movementtype = 2) tabx
                WHERE
                    tabx.CheckOut > Checkin
                        AND tabx.EmployeeId = e.EmployeeId) AS CheckOut
    FROM
        EmployeeChecking e
    WHERE
        e.MovementType = 1) taby
        LEFT JOIN
    users ON taby.EmployeeId = users.Id
HAVING DATE(taby.Checkin) >= DATE(@initialDate)
    AND DATE(taby.Checkin) <= DATE(@finalDate)
ORDER BY taby.Checkin;" + @"SELECT 
    CAST(taby.EmployeeId AS CHAR (11)) AS EmployeeId,
    users.Name AS EmployeeName,
    taby.CheckIn,
    IFNULL(CAST(taby.CheckOut AS DATETIME),
            CAST(taby.CheckIn AS DATETIME)) AS CheckOut,
    IFNULL(TIMEDIFF(CAST(taby.CheckOut AS DATETIME),
                    CAST(taby.CheckIn AS DATETIME)),
            TIME('00:00:00')) AS TotalTime
FROM
    (SELECT 
        EmployeeId,
            e.Date as CheckIn,
            (SELECT 
                    MIN(CheckOut)
                FROM
                    (SELECT 
                    EmployeeId,
                        ed.Date as CheckOut
                FROM
                    EmployeeChecking ed
                WHERE
                    ed.movementtype = 2) tabx
                WHERE
                    tabx.CheckOut > Checkin
                        AND tabx.EmployeeId = e.EmployeeId) AS CheckOut
    FROM
        EmployeeChecking e
    WHERE
        e.MovementType = 1) taby
        LEFT JOIN
    users ON taby.EmployeeId = users.Id
HAVING DATE(taby.Checkin) >= DATE(@initialDate)
    AND DATE(taby.Checkin) <= DATE(@finalDate)
ORDER BY taby.Checkin;";
		}

		/// <summary>
		/// The LEFT JOIN matches every check-out at or after the check-in. GROUP BY View1.Id then
		/// lets MIN keep the earliest one per check-in. Unlike the MySQL text, CheckOut stays NULL
		/// when there is no check-out. TIME(..., 'unixepoch') renders the seconds as a time of day.
		/// Example: 30600 s gives "08:30:00", while 90000 s gives "01:00:00".
		/// </summary>
		string GetSqlLite ()
		{
			// This variant lists check-ins from @initialDate to @finalDate, one row per check-in,
			// and TotalTime is the time between check-in and check-out, or zero without a check-out.
			return @"SELECT 
    View1.EmployeeId AS EmployeeId,
    Usr.Name AS EmployeeName,
    View1.EnterDate AS CheckIn,
    MIN(empChk.Date) AS CheckOut,
    TIME(IFNULL(strftime('%s', MIN(empChk.Date)) - strftime('%s', View1.EnterDate), 0), 'unixepoch') AS TotalTime
FROM
    (SELECT 
        EmployeeChecking.Id AS Id,
            employeechecking.Date AS EnterDate,
            employeechecking.EmployeeId,
            employeechecking.MovementType
    FROM
        employeechecking
    WHERE
        DATE(employeechecking.date) >= DATE(@initialDate)
            AND DATE(employeechecking.date) <= DATE(@finalDate)
            AND MovementType = 1) AS View1
        LEFT JOIN
    employeechecking AS empChk ON empChk.EmployeeId = View1.EmployeeId
        AND empChk.Date >= View1.EnterDate
        AND empChk.MovementType = 2
        LEFT JOIN
    Users AS Usr ON Usr.Id = View1.EmployeeId
GROUP BY View1.Id;";
		}
	}
}
