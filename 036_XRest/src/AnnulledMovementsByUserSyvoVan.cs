/*
 * Lists deleted document lines with the closing user, deletion time, item, quantity, price, total
 * and cancellation reason. Rows are filtered by a date range and two time-of-day windows. The
 * constructor builds the grid columns, and GetQuery picks a MySQL or SQLite statement whose output
 * aliases match those column names. The @initialDate, @finalDate and four time placeholders are
 * not declared in this class.
 */
using System;
using System.Collections.Generic;
using static XRest.XDctrGridView;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(202)]
    public class AnnulledMovementsByUserSyvoVan : SyvoVanBase
	{
        /// <summary>
        /// Returned as-is by GridColumns; each column name matches an alias in both SQL statements.
        /// </summary>
        private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();

        public AnnulledMovementsByUserSyvoVan()
		{
            // UserId is the user key cast to char(11) in SQL, hence a string column. It is the
            // only column given an explicit alignment.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("UserId", typeof(System.String))
            {
                Caption = Language.Translate(6006),
                HorizontalAlignment = XDctrGridViewColumn.HAlignment.right
            });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("UserName", typeof(System.String))
			{
				Caption = Language.Translate(10012),
			});
            // DateHour is a string column because both queries format DeletedDate as
            // year-month-day hour:minute:second text.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("DateHour", typeof(System.String))
			{
                Caption = Language.Translate(10151) + "/" + Language.Translate(10152),
                Format = DateTimeFormat
			});
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemKeyId", typeof(System.String))
			{
				Caption = Language.Translate(10312),
			});
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemDescription", typeof(System.String))
			{
				Caption = Language.Translate(12323),
			});
            // Quantity and Total are made non-negative with ABS in SQL, while RetailPrice keeps
            // its stored sign.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Quantity", typeof(System.Decimal))
			{
				Caption = Language.Translate(10302),
                Format = QuantityFormat
			});
            _gridColumns.Add(new XDctrGridViewColumn.Settings("RetailPrice", typeof(System.Decimal))
			{
                Caption = Language.Translate(10303),
                Format = TotalFormat
			});
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(System.Decimal))
			{
                Caption = Language.Translate(10752),
                Format = TotalFormat
			});
            _gridColumns.Add(new XDctrGridViewColumn.Settings("CancellationReasonDescription", typeof(System.String))
			{
				Caption = Language.Translate(12286),
			});
		}

		public override String Name
		{
			get
			{
				return Language.Translate(202);
			}
		}

        public override List<XDctrGridViewColumn.Settings> GridColumns
        {
            get
            {
                return _gridColumns;
            }
        }

		/// <summary>
		/// Only the dialect changes here: SQLite, or MySQL for any other DbType.
		/// </summary>
		public override ReportQuery GetQuery()
        {
            if (IniFile.DbType == DbTypes.SQLITE)
                return new ReportQuery
                {
                    Sql = GetSqlLite()
                };
            else
                return new ReportQuery
                {
                    Sql = GetMySql()
                };
		}

        /// <summary>
        /// Keeps a line whose deletion day is inside the date range and whose time of day falls in
        /// either window, with inclusive bounds. With windows 08:00–12:00 and 14:00–18:00, a
        /// deletion at 13:00 is left out and one at 12:00 is kept. The LEFT JOINs keep lines whose
        /// user or reason has no match, with a null name or description. Rows are ordered by user,
        /// oldest deletion first.
        /// </summary>
        private string GetMySql()
        {
            return @"SELECT "+
        "    cast(dbd.CloseUserId as char(11)) AS UserId,"+
        "    usr.Name AS UserName,"+
        "    date_format(dbd.DeletedDate,'%Y-%m-%d %H:%i:%s') AS DateHour,"+
        "    dbd.ItemKeyId,"+
        "    dbd.ItemDescription,"+
        "    ABS(dbd.Quantity) AS Quantity,"+
        "    dbd.RetailPrice,"+
        "    ABS(dbd.Total) AS Total,"+
        "    CancelReason.Description AS CancellationReasonDescription"+
        " FROM DocumentsBodysDeleted AS dbd "+
        "     LEFT JOIN Users AS usr "+
        "       ON dbd.CloseUserId = usr.Id "+
        "     LEFT JOIN ReasonsCancellation AS CancelReason "+
        "       ON CancelReason.Id = dbd.ReasonsCancellation "+ 
        " WHERE  "+ 
        " (  "+
	    "	(DATE(dbd.DeletedDate) >= DATE(@initialDate) AND DATE(dbd.DeletedDate) <= DATE(@finalDate))"+
	    "	AND  "+
	    "	("+
	    "		TIME(dbd.DeletedDate) >= TIME(@initialTime) and TIME(dbd.DeletedDate) <= TIME(@initialSecondTime) "+
	    "		OR "+
	    "		TIME(dbd.DeletedDate) >= TIME(@finalSecondTime) and TIME(dbd.DeletedDate) <= TIME(@finalTime) "+
	    "	)"+
        " ) "+
        " ORDER BY dbd.CloseUserId, dbd.DeletedDate;";
        }

        /// <summary>
        /// Matches GetMySql except for the timestamp formatting. strftime takes the format first
        /// and writes minutes as %M where date_format uses %i, so both give the same text.
        /// </summary>
        private string GetSqlLite()
        {
            return @"SELECT " +
        "    cast(dbd.CloseUserId as char(11)) AS UserId," +
        "    usr.Name AS UserName," +
        "    strftime('%Y-%m-%d %H:%M:%S',dbd.DeletedDate) AS DateHour," +
        "    dbd.ItemKeyId," +
        "    dbd.ItemDescription," +
        "    ABS(dbd.Quantity) AS Quantity," +
        "    dbd.RetailPrice," +
        "    ABS(dbd.Total) AS Total," +
        "    CancelReason.Description AS CancellationReasonDescription" +
        " FROM DocumentsBodysDeleted AS dbd " +
        "     LEFT JOIN Users AS usr " +
        "       ON dbd.CloseUserId = usr.Id " +
        "     LEFT JOIN ReasonsCancellation AS CancelReason " +
        "       ON CancelReason.Id = dbd.ReasonsCancellation " +
        " WHERE  " +
        " (  " +
        "	(DATE(dbd.DeletedDate) >= DATE(@initialDate) AND DATE(dbd.DeletedDate) <= DATE(@finalDate))" +
        "	AND  " +
        "	(" +
        "		TIME(dbd.DeletedDate) >= TIME(@initialTime) and TIME(dbd.DeletedDate) <= TIME(@initialSecondTime) " +
        "		OR " +
        "		TIME(dbd.DeletedDate) >= TIME(@finalSecondTime) and TIME(dbd.DeletedDate) <= TIME(@finalTime) " +
        "	)" +
        " ) " +
        " ORDER BY dbd.CloseUserId, dbd.DeletedDate;";
        }


    }
}
