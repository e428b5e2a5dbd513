/*
 * Converts grid column settings to a small storable list of field, alignment, width and summary
 * values, and applies such a list back. The constructor keeps only visible columns, keyed by
 * FieldAlias or, when that is empty, by Field. GetGridColumns rebuilds both column lists in the
 * stored order.
 */
using System.Collections.Generic;
using System.Linq;

namespace XRest
{
	public class XDGridConfig
	{
		public List<Settings> ViewColumns
		{ get; set; }
		public List<Settings> PrintColumns
		{ get; set; }
		

		public XDGridConfig() {}
		public XDGridConfig(List<XDctrGridViewColumn.Settings> gridViewColumns, List<XDctrGridViewColumn.Settings> gridPrintColumns)
		{
			if(gridViewColumns != null)
			{
				ViewColumns = gridViewColumns.Where(y => y.Visible).Select(x => new Settings { Field = string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias, HorizontalAlignment = (int)x.HorizontalAlignment, FixedWidth = x.FixedWidth, Summaries = (int)x.Summaries }).ToList();
			}
			
			if(gridPrintColumns != null)
			{
				PrintColumns = gridPrintColumns.Where(y => y.Visible).Select(x => new Settings { Field = string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias, HorizontalAlignment = (int)x.HorizontalAlignment, FixedWidth = x.FixedWidth, Summaries = (int)x.Summaries }).ToList();
			}
		}

		/// <summary>
		/// Rebuilds each list from the results of Clone: stored fields come first, in stored order
		/// and visible; unmatched columns follow, hidden; stored fields with no column are skipped.
		/// With stored [B, A] and columns [A, B, C], the result is B, A, then a hidden C.
		/// </summary>
		public bool GetGridColumns(ref List<XDctrGridViewColumn.Settings> gridViewColumns, ref List<XDctrGridViewColumn.Settings> gridPrintColumns)
		{
			try
			{
				if(ViewColumns != null)
				{
					// Duplicate keys or a null column list make ToDictionary throw, and the method
					// returns false; if the print step fails, the view list has by then already
					// been replaced.
					var viewColumnsDic = gridViewColumns.ToDictionary(x => string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias, y => y.Clone());
					gridViewColumns = new List<XDctrGridViewColumn.Settings>();
					foreach(var viewCol in ViewColumns)
					{
						if(viewColumnsDic.ContainsKey(viewCol.Field))
						{
							var gridSettings = viewColumnsDic[viewCol.Field];
							gridSettings.Visible = true;
							gridSettings.FixedWidth = viewCol.FixedWidth;
							gridSettings.Summaries = (XDctrGridViewColumn.Summary)viewCol.Summaries;
							gridSettings.HorizontalAlignment = (XDctrGridViewColumn.HAlignment)viewCol.HorizontalAlignment;
							gridViewColumns.Add(gridSettings);
							viewColumnsDic.Remove(viewCol.Field);
						}
					}
					gridViewColumns.AddRange(viewColumnsDic.Values.Select(x => { x.Visible = false; return x; }));
				}
				
				if(PrintColumns != null)
				{
					var printColumnsDic = gridPrintColumns.ToDictionary(x => string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias, y => y.Clone());
					gridPrintColumns = new List<XDctrGridViewColumn.Settings>();
					foreach(var printCol in PrintColumns)
					{
						if(printColumnsDic.ContainsKey(printCol.Field))
						{
							var gridSettings = printColumnsDic[printCol.Field];
							gridSettings.Visible = true;
							gridSettings.FixedWidth = printCol.FixedWidth;
							gridSettings.Summaries = (XDctrGridViewColumn.Summary)printCol.Summaries;
							gridSettings.HorizontalAlignment = (XDctrGridViewColumn.HAlignment)printCol.HorizontalAlignment;
							gridPrintColumns.Add(gridSettings);
							printColumnsDic.Remove(printCol.Field);
						}
					}
					gridPrintColumns.AddRange(printColumnsDic.Values.Select(x => { x.Visible = false; return x; }));
				}

				return true;
			}
			catch
			{ return false; }
		}
		

		public class Settings
		{
			public string Field
			{ get; set; }
			/// <summary>
			/// Stored as an int and cast back to HAlignment in GetGridColumns, as Summaries is cast
			/// back to Summary.
			/// </summary>
			public int HorizontalAlignment
			{ get; set; }
			public int FixedWidth
			{ get; set; }
			public int Summaries
			{ get; set; }
		}
	}
}
