/*
 * Builds a report that totals, per public-relations user, a count of records and the sum of their
 * totals, over a date range only. The constructor sets up the four grid columns and two linked
 * parameters: a 0/1 selection and a hidden user lookup that becomes visible when the selection is
 * 1. GetQuery reads that selection to decide whether the SQL is narrowed to the looked-up user
 * through the @user placeholder. It also picks a string-concatenation form that matches the
 * configured database.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XRest
{
    [RalnoRa.Utils.ClassTranslation(20454)]
    public class TotalByRPSyvoVan : SyvoVanBase
    {
        private RalnoRa.GC.Reports.Model.ReportParameterList<int> _userSelection;
        private RalnoRa.GC.Reports.Model.ReportParameterLookup<int, RalnoRa.Entities.UserBE> _user;
        private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();

        public TotalByRPSyvoVan()
        {
            _gridColumns.Add(new XDctrGridViewColumn.Settings("RpId", typeof(string), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(43145), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("RpName", typeof(string), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(20001) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("TotalCards", typeof(int), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(43240) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("TotalValue", typeof(decimal), true, false) { Caption = RalnoRa.Utils.Localization.Language.Translate(14415), Format = TotalFormat });

            _userSelection = new RalnoRa.GC.Reports.Model.ReportParameterList<int>() { Caption = RalnoRa.Utils.Localization.Language.Translate(43146) + ":", Value = 0, ValueList = new List<KeyValuePair<int, string>>() { new KeyValuePair<int, string>(0, RalnoRa.Utils.Localization.Language.Translate(14412)), new KeyValuePair<int, string>(1, RalnoRa.Utils.Localization.Language.Translate(40498)) } };

            var usersPR = RalnoRa.Utils.GlobalVars.GlobalListEmployee.Where(o => o.IsPublicRelations).ToList();
            var userpr = usersPR.FirstOrDefault();
            // Defaults to the first such employee's Id, or to 0 when there are none, and starts
            // hidden.
            _user = new RalnoRa.GC.Reports.Model.ReportParameterLookup<int, RalnoRa.Entities.UserBE>() { Name = "User", Value = userpr != null ? userpr.Id : 0, ValueList = usersPR, ParamHolder = "@user", IsVisible = false };

            // Keeps the lookup visible only while the selection equals 1, so the user field shows
            // exactly when GetQuery will filter on it.
            _userSelection.SelectionChanged += (a, b) =>
            {
                _user.IsVisible = _userSelection.Value == 1;
            };

            ParameterGroups.Add(new RalnoRa.GC.Reports.Model.ReportParameterGroup() { Parameters = new List<RalnoRa.GC.Reports.Model.ReportParameter>() { _userSelection, _user } });

        }

        public static bool CanShowReport
        {
            get
            {
                // Hidden in the KIOSK program unless a debugger is attached.
                return RalnoRa.Utils.SolroMex.XDProgram != RalnoRa.License.XDProg.KIOSK || System.Diagnostics.Debugger.IsAttached;
            }
        }

        public override string Name
        {
            get
            {
                return RalnoRa.Utils.Localization.Language.Translate(20454);
            }
        }

        public override List<XDctrGridViewColumn.Settings> GridColumns
        {
            get { return _gridColumns; }
        }

        public override bool ShowTimeParameters
        {
            get
            {
                return false;
            }
        }

        public override RalnoRa.GC.Reports.Model.ReportQuery GetQuery()
        {
            string filter1;
            string filter2;
            // The two fragments target different aliases, h for document headers and s for
            // sale-zone area objects, so each half of the union gets its own copy of the same user
            // filter.
            if (_userSelection.Value == 1)
            {
                filter1 = " and h.PublicRelationsId = @user ";
                filter2 = " and s.PublicRelationsId = @user ";
            }
            else
            {
                filter1 = "";
                filter2 = "";
            }

            string concat;
            // SQLite joins strings with the || operator, while the other database type uses
            // concat(); both produce text like "KeyId Serie/Number".
            if (RalnoRa.Utils.IniFile.DbType == RalnoRa.Utils.DbTypes.SQLITE)
            {
                concat = "(t.KeyId || ' ' || h.SerieId || '/' || h.Number)";
            }
            else
            {
                concat = "concat(t.KeyId,\' \',h.SerieId,\'/\',h.Number)";
            }


            // The union counts closed documents, dated by CreationDate, together with sale-zone
            // area objects whose Status is not 2, dated by the session date in the XConfig row
            // with Id 1. Only rows whose PublicRelationsId is above 0 are included. For example, a
            // user with two documents and one area object in range gets TotalCards 3 and the sum
            // of all three totals. Groups are sorted by their earliest date, then by RpId.
            return new RalnoRa.GC.Reports.Model.ReportQuery()
            {
                Sql =
                @"    select
								cast(RpId as char(11)) AS RpId,
								RpName,
								Count(*) as TotalCards,
								sum(DocumentTotal) as TotalValue
							from(
							select
								h.CreationDate,
								u.Id as RpID,
								u.Name as RpName,
								h.SaleZoneAreaObjectId as cardnumber,
								" + concat + @" as DocumentId,
								h.Total as DocumentTotal
								from DocumentsHeaders h
								left join XConfigDocumentsTypes t on
									h.DocumentTypeId = t.Id
								left join Users u on
									h.PublicRelationsId = u.Id
								where
									(date(h.CreationDate) >= date(@initialDate) and date(h.CreationDate) <= date(@finalDate)) and
									h.PublicRelationsId > 0 " + filter1 + @"
							union all
							select
								x.SessionDate,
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
									s.Status <> 2 " + filter2 + @"
							) tabx
							group by RpId, RpName
							order by min(CreationDate), RpId
						"

            };
        }
    }
}
