/*
 * Builds a report of sales tied to public-relations users: the constructor defines the grid
 * columns and one parameter group, and GetQuery builds a single SQL statement from those
 * parameters. The selection list decides two things: whether the user lookup is visible, and
 * whether the query filters on @user. Rows come from two sources combined with union all: document
 * headers dated by their creation date, and sale-zone area objects dated by the session date in
 * XConfig.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
	[ClassTranslation(20455)]
	public class DetailsByRPSyvoVan : SyvoVanBase
	{
		/// <summary>
		/// Two-entry choice read directly by GetQuery: value 0 leaves the query unfiltered by user,
		/// value 1 restricts both union branches to the user held in _user.
		/// </summary>
		ReportParameterList<int> _userSelection = null;

		ReportParameterLookup<int, UserBE> _user = null;

		public override bool ShowTimeParameters =>
			false;

		public DetailsByRPSyvoVan()
			: base()
		{
			_gridColumns.Add(new XDctrGridViewColumn.Settings("CreationDate", typeof(DateTime), true)
			{
				Caption = Language.Translate(10151),
				Format = DateTimeFormat
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("RpID", typeof(string), true)
			{
				Caption = Language.Translate(43145),
				HorizontalAlignment = XDctrGridViewColumn.HAlignment.right
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("RpName", typeof(string), true)
			{
				Caption = Language.Translate(20001)
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("cardnumber", typeof(string), true)
			{
				Caption = Language.Translate(30727)
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("DocumentId", typeof(string), true)
			{
				Caption = Language.Translate(33976)
			});
			_gridColumns.Add(new XDctrGridViewColumn.Settings("DocumentTotal", typeof(decimal), true)
			{
				Caption = Language.Translate(14239),
				Format = TotalFormat
			});
			_userSelection = new ReportParameterList<int>()
			{
				Caption = Language.Translate(43146) + ":",
				Value = 0,
				ValueList = new List<KeyValuePair<int, string>>()
				{
					new KeyValuePair<int, string>(0, Language.Translate(14412)),
					new KeyValuePair<int, string>(1, Language.Translate(40498))
				},
			};
			// The default is the first flagged employee, or 0 when none exist; with 0 and
			// selection 1, the PublicRelationsId > 0 condition means no row can match.
			var _publicRelations = GlobalVars.GlobalListEmployee.Where(o => o.IsPublicRelations == true).ToList();
			var firstPublicRelations = _publicRelations.FirstOrDefault();
			_user = new ReportParameterLookup<int, UserBE>() { Name = "User",
				Value = firstPublicRelations != null ? firstPublicRelations.Id : 0,
				ValueList = _publicRelations,
				ParamHolder = "@user",
				IsVisible = false
			};
			// Shows the lookup only while value 1 is chosen; it starts hidden to match the initial
			// Value of 0.
			_userSelection.SelectionChanged += (a, b) =>
			{
				_user.IsVisible = _userSelection.Value == 1;
			};
			ParameterGroups.Add(new ReportParameterGroup()
			{
				Parameters = new List<ReportParameter>() { _userSelection, _user }
			});
		}

		public override string Name
		{
			get { return Language.Translate(20455); }
		}

		/// <summary>
		/// Filled by the constructor; the column names match the aliases selected in GetQuery.
		/// </summary>
		private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();
		public override List<XDctrGridViewColumn.Settings> GridColumns
		{
			get { return _gridColumns; }
		}

		public static bool CanShowReport
		{
			get
			{
			    // The report is hidden only for the PocketLite program, and even then it shows
			    // while a debugger is attached.
			    return SolroMex.XDProgram != RalnoRa.License.XDProg.PocketLite || System.Diagnostics.Debugger.IsAttached;
			}
		}
		public override ReportQuery GetQuery()
		{
			string[] whereActive;
			// Index 0 goes into the header branch (alias h) and index 1 into the area-object
			// branch (alias s), so both halves of the union filter on the same user; the empty
			// strings leave both halves unfiltered.
			if (_userSelection.Value == 1)
            {
				whereActive = new string[] { " and h.PublicRelationsId = @user ", " and s.PublicRelationsId = @user " };
			}
			else
            {
				whereActive = new string[] { "", "" };
            }
			string concat;
			// SQLite joins strings with ||, while the other branch uses concat(); both build key,
			// space, series, slash, number, so key FT, series A and number 12 give "FT A/12".
			if (IniFile.DbType == DbTypes.SQLITE)
            {
				concat = "(t.KeyId || ' ' || h.SerieId || '/' || h.Number)";
			}
            else
            {
				concat = "concat(t.KeyId,' ',h.SerieId,'/',h.Number)";
            }
			ReportQuery query = new ReportQuery();
			// The second branch has no document, so DocumentId is empty and the session date from
			// the XConfig row with Id 1 stands as its date; the outer select sorts the combined
			// rows by date, then by user.
			query.Sql = $@"select
						*
						from(
						select
							h.CreationDate as CreationDate,
							cast(u.Id as char(11)) as RpID,
							u.Name as RpName,
							cast(h.SaleZoneAreaObjectId as char(11)) as cardnumber,
							{concat} as DocumentId,
							h.Total as DocumentTotal
							from DocumentsHeaders h
							left join XConfigDocumentsTypes t on
								h.DocumentTypeId = t.Id
							left join Users u on
								h.PublicRelationsId = u.Id
							where
								(date(h.CreationDate) >= date(@initialDate) and date(h.CreationDate) <= date(@finalDate)) and
								h.PublicRelationsId > 0 {whereActive[0]}
						union all
						select
							x.SessionDate as CreationDate,
							u.Id as RpID,
							u.Name as RpName,
							s.Id as cardnumber,
							'' as DocumentId,
							s.Total as DocumentTotal
							from XConfigSaleZonesAreaObjects s
							left join Users u on
								s.PublicRelationsId = u.Id
							left join XConfig x on
								x.Id = 1
							where
								(date(x.SessionDate) >= date(@initialDate) and date(x.SessionDate) <= date(@finalDate)) and
								s.PublicRelationsId > 0	and
								s.Status <> 2 {whereActive[1]}
						) tabx
						order by CreationDate, RpId
					";
			return query;
		}
	}
}
