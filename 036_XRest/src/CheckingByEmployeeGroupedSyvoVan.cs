/*
 * Builds a per-employee total of time worked between @initialDate and @finalDate. GetQuery picks
 * SQLite or MySQL text from IniFile.DbType each time it is called. The three grid columns set in
 * the constructor use the same field names as the column aliases both queries return. Time
 * parameters are hidden because neither query reads one.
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
	[ClassTranslation (20441)]
	public class CheckingByEmployeeGroupedSyvoVan : SyvoVanBase
	{
		/// <summary>
		/// Filled once in the constructor and returned unchanged by GridColumns. "EmployeeId",
		/// "EmployeeName" and "TotalTime" must match the aliases in both SQL variants, or the grid
		/// cannot bind them.
		/// </summary>
		List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings> ();

		public CheckingByEmployeeGroupedSyvoVan () : base ()
		{
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("EmployeeId", typeof(string), true, false) { Caption = Language.Translate (10325), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("EmployeeName", typeof(string), true, false) { Caption = Language.Translate (20001) });
			_gridColumns.Add (new XDctrGridViewColumn.Settings ("TotalTime", typeof(DateTime), true, false) { Caption = Language.Translate (20430) });
		}

		public override string Name {
			get {
				return Language.Translate (20441);
			}
		}

		public override List<XDctrGridViewColumn.Settings> GridColumns {
			get {
				return _gridColumns;
			}
		}

		public override bool ShowTimeParameters {
			get {
				return false;
			}
		}

		/// <summary>
		/// Only DbTypes.SQLITE gets the SQLite text; every other database type gets the MySQL
		/// statement, which uses MySQL-only functions such as SEC_TO_TIME and TIMEDIFF.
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
		/// For each check-in (MovementType 1), a correlated subquery takes the earliest check-out
		/// (MovementType 2) of the same employee that is strictly later. A check-in without one
		/// gets TIMEDIFF NULL, which becomes '00:00:00'. Only check-ins inside the date range are
		/// kept, while check-outs are not limited to it. Each time is turned into seconds, the
		/// seconds are summed per employee and the sum is turned back into a time. Example:
		/// check-in 08:00 with check-outs at 12:00 and 18:00 pairs with 12:00, giving 04:00:00.
		/// </summary>
		string GetMySql ()
		{
			return @"SELECT 
    CAST(EmployeeId AS CHAR (11)) AS EmployeeId,
    EmployeeName,
    SEC_TO_TIME(SUM(TIME_TO_SEC(TotalTime))) AS TotalTime
FROM
    (SELECT 
        taby.EmployeeId AS EmployeeId,
            users.Name AS EmployeeName,
            taby.CheckIn,
            IFNULL(taby.CheckOut, taby.CheckIn) AS CheckOut,
            IFNULL(TIMEDIFF(taby.CheckOut, taby.CheckIn), TIME('00:00:00')) AS TotalTime
    FROM
        (SELECT 
        EmployeeId,
            e.Date CheckIn,
            (SELECT 
                    MIN(CheckOut)
                FROM
                    (SELECT 
                    EmployeeId, ed.Date CheckOut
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
    LEFT JOIN users ON taby.EmployeeId = users.Id
    WHERE
        DATE(taby.Checkin) >= DATE(@initialDate)
            AND DATE(taby.Checkin) <= DATE(@finalDate)) tabz
GROUP BY EmployeeId , EmployeeName;";
		}

		/// <summary>
		/// printf splits the summed seconds into hours, minutes and seconds without wrapping the
		/// hours. Example: 27000 s gives 27000/3600 = 7, 27000/60 % 60 = 30 and 27000 % 60 = 0, so
		/// "07:30:00"; 90000 s gives "25:00:00".
		/// </summary>
		string GetSqlLite ()
		{
			// This variant sums, per employee, the seconds from each check-in to its check-out (zero
			// without one). It pairs with a check-out that is greater than or equal to the check-in,
			// not strictly greater.
			return @"SELECT 
    EmployeeId,
    EmployeeName,
    printf('%02d:%02d:%02d', SUM(Seconds) / 3600, SUM(Seconds) / 60 % 60, SUM(Seconds) % 60) AS TotalTime
FROM
    (SELECT 
    CAST(View1.EmployeeId AS CHAR (11)) AS EmployeeId,
    Usr.Name AS EmployeeName,
    IFNULL(strftime('%s', MIN(empChk.Date)) - strftime('%s', View1.EnterDate), 0) AS Seconds
FROM
    (SELECT 
        EmployeeChecking.Id AS Id,
            EmployeeChecking.date AS EnterDate,
            EmployeeId,
            MovementType
    FROM
        employeechecking
    WHERE
        DATE(EmployeeChecking.date) >= DATE(@initialDate)
            AND DATE(EmployeeChecking.date) <= DATE(@finalDate)
            AND MovementType = 1) AS View1
        LEFT JOIN
    employeechecking AS empChk ON empChk.EmployeeId = View1.EmployeeId
        AND empChk.Date >= View1.EnterDate
        AND empChk.MovementType = 2
        LEFT JOIN
    Users AS Usr ON Usr.Id = View1.EmployeeId
GROUP BY View1.Id)
GROUP BY EmployeeId , EmployeeName;";
		}
	}
}
