/*
 * Holds the saved layout and filter choices of a search view: window size, the searched column, an
 * optional criteria operator type and filter condition, the visible columns with their widths, and
 * a tree-list flag. Each value is a public read/write property over a field, with no logic between
 * them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DevExpress.Data.Filtering;
using RalnoRa.Utils;
using FilterCondition = DevExpress.Data.Filtering.FilterCondition;

namespace RalnoRa.GC.Views {
	public class SearchViewSettings {

		/// <summary>
		/// Starts as "*" rather than null, so a new instance has a search column before anything is
		/// assigned.
		/// </summary>
		string _searchColumn = "*";
		double _windowWidth;
		double _windowHeight;
		/// <summary>
		/// Nullable, so "no operator chosen" is kept apart from any real enum value.
		/// </summary>
		CriteriaOperatorType? _criteriaOperatorType;
		FilterCondition? _filterCondition;
		/// <summary>
		/// Both lists stay null until assigned. The class does nothing to keep them the same length
		/// or in matching order.
		/// </summary>
		List<string> _visibleColumns;
		List<double> _visibleColumnsWidths;
		bool _isTreeListView;

		public double WindowWidth {
			get { return _windowWidth; }
			set { _windowWidth = value; }
		}

		public double WindowHeight {
			get { return _windowHeight; }
			set { _windowHeight = value; }
		}

		public string SearchColumn {
			get {
				return _searchColumn;
			}
			set { _searchColumn = value; }
		}

		public CriteriaOperatorType? CriteriaOperatorType {
			get { return _criteriaOperatorType; }
			set { _criteriaOperatorType = value; }
		}

		public FilterCondition? FilterCondition {
			get { return _filterCondition; }
			set { _filterCondition = value; }
		}

		public List<string> VisibleColumns {
			get { return _visibleColumns; }
			set { _visibleColumns = value; }
		}

		public List<double> VisibleColumnsWidths {
			get { return _visibleColumnsWidths; }
			set { _visibleColumnsWidths = value; }
		}

		public bool IsTreeListView {
			get { return _isTreeListView; }
			set { _isTreeListView = value; }
		}

	}
}
