/*
 * Settings shared by a grid and its columns, each with a default. They cover sorting, filtering,
 * the search and filter bars, column resizing, summaries, paging sizes, and header and row fonts
 * and colours. The grid reads them when it builds its model and columns and when it applies its
 * style, and Clone gives a variant that can be changed separately.
 */
using RalnoRa.Utils;
using Gtk;
using Gdk;

namespace XRest
{
    /// <summary>
    /// Classe da grid customizada, em treeview, para o gtk.
    /// </summary>
    public partial class XDctrGridView
    {
        #region Utilities Add Control Methods
        /// <summary>
        /// Derives from Gtk.Settings but only adds plain properties. The defaults below are what a
        /// grid built with null settings uses.
        /// </summary>
        public class settings : Gtk.Settings
        {
            /// <summary>
            /// Used as the TableName of the DataTables the grid exports.
            /// </summary>
            public string Title { get; set; }
            /// <summary>
            /// Sorting and filtering default to on. When either is off, BuildModel leaves out that
            /// model layer and the iter conversions skip the matching step.
            /// </summary>
            private bool _canSort = true;
            public bool CanSort
            {
                get { return _canSort; }
                set { _canSort = value; }
            }
            private bool _canFilter = true;
            public bool CanFilter
            {
                get { return _canFilter; }
                set { _canFilter = value; }
            }
            /// <summary>
            /// When set, BuildView puts a filter entry above the tree, and ShowFilter no longer
            /// opens its popup. ShowGenericSearch does the same for search and ShowSearch.
            /// </summary>
            private bool _showGenericFilter;
            public bool ShowGenericFilter
            {
                get { return _showGenericFilter; }
                set { _showGenericFilter = value; }
            }

            private bool _showGenericSearch;
            public bool ShowGenericSearch
            {
                get { return _showGenericSearch; }
                set { _showGenericSearch = value; }
            }
            /// <summary>
            /// Columns become resizable only when this is set and their own FixedWidth is 1.
            /// </summary>
            private bool _canResizeColumns;
            public bool CanResizeColumns
            {
                get { return _canResizeColumns; }
                set { _canResizeColumns = value; }
            }
            /// <summary>
            /// Passed to the column configuration dialog, which leaves out its Summaries column
            /// when false.
            /// </summary>
            private bool _allowSummary = true;
            public bool AllowSummary
            {
                get { return _allowSummary; }
                set { _allowSummary = value; }
            }


            /// <summary>
            /// Paging values, defaulting to 1000 lines per page and 10 pages in the paginator.
            /// </summary>
            private int _linesPerPage = 1000;
            public int LinesPerPage
            {
                get
                {
                    return _linesPerPage;
                }
                set
                {
                    _linesPerPage = value;
                }
            }
            private int _pagesInPaginator = 10;
            public int PagesInPaginator
            {
                get { return _pagesInPaginator; }
                set
                {
                    _pagesInPaginator = value;
                }
            }


            /// <summary>
            /// Grid lines applied by SetStyleSettings, both horizontal and vertical by default.
            /// </summary>
            private TreeViewGridLines _showGridLines = TreeViewGridLines.Both;
            public TreeViewGridLines ShowGridLines
            {
                get { return _showGridLines; }
                set { _showGridLines = value; }
            }

            //header
            private int _headerHeight = 30;
            /// <summary>
            /// Header height in pixels. The popup search and filter buttons are at least 37 pixels,
            /// and the generic bars are 1.2 times this height.
            /// </summary>
            public int HeaderHeight
            {
                get { return _headerHeight; }
                set { _headerHeight = value; }
            }
            private int _headerFontSize = 10;
            public int HeaderFontSize
            {
                get { return _headerFontSize; }
                set { _headerFontSize = value; }
            }
            private bool _headerFontIsBold = true;
            public bool HeaderFontIsBold
            {
                get { return _headerFontIsBold; }
                set { _headerFontIsBold = value; }
            }
            /// <summary>
            /// Header font parts are joined into a Pango description such as "Arial Bold 10" for
            /// the popup entries.
            /// </summary>
            private string _headerFontFamily = "Arial";
            public string HeaderFontFamily
            {
                get { return _headerFontFamily; }
                set { _headerFontFamily = value; }
            }
            private Gdk.Color _headerFontColor = new Gdk.Color(0, 0, 0);
            public Gdk.Color HeaderFontColor
            {
                get { return _headerFontColor; }
                set { _headerFontColor = value; }
            }


            //row
            private int _rowHeight = 20;
            /// <summary>
            /// Row height in pixels. Images in pixbuf columns are scaled to this height.
            /// </summary>
            public int RowHeight
            {
                get { return _rowHeight; }
                set { _rowHeight = value; }
            }
            private int _rowFontSize = 10;
            public int RowFontSize
            {
                get { return _rowFontSize; }
                set { _rowFontSize = value; }
            }
            private bool _rowFontIsBold = false;
            public bool RowFontIsBold
            {
                get { return _rowFontIsBold; }
                set { _rowFontIsBold = value; }
            }
            private string _rowFontFamily = "Arial";
            public string RowFontFamily
            {
                get { return _rowFontFamily; }
                set { _rowFontFamily = value; }
            }
            private Gdk.Color _rowFontColor = new Gdk.Color(0, 0, 0);
            public Gdk.Color RowFontColor
            {
                get { return _rowFontColor; }
                set { _rowFontColor = value; }
            }

            /// <summary>
            /// Colours take red, green and blue bytes from 0 to 255. SetStyleSettings applies the
            /// selection colours to the tree.
            /// </summary>
            private Gdk.Color _selectedRowColor = new Gdk.Color(10, 150, 200);
            public Gdk.Color SelectedRowColor
            {
                get { return _selectedRowColor; }
                set { _selectedRowColor = value; }
            }
            private Gdk.Color _selectedRowFontColor = new Gdk.Color(255, 255, 255);
            public Gdk.Color SelectedRowFontColor
            {
                get { return _selectedRowFontColor; }
                set { _selectedRowFontColor = value; }
            }
            private Gdk.Color _backgroundColor = new Gdk.Color(255, 255, 255);
            public Gdk.Color BackgroundColor
            {
                get { return _backgroundColor; }
                set { _backgroundColor = value; }
            }

            /// <summary>
            /// Background of rows at odd positions among their siblings; even rows use
            /// BackgroundColor.
            /// </summary>
            private Gdk.Color _oddRowBackgroundColor = new Gdk.Color(238, 238, 238);
            public Gdk.Color OddRowBackgroundColor
            {
                get { return _oddRowBackgroundColor; }
                set { _oddRowBackgroundColor = value; }
            }
            /// <summary>
            /// Background of a cell whose text contains the current search text.
            /// </summary>
            private Gdk.Color _highlightCellColor = new Gdk.Color(255, 255, 200);
            public Gdk.Color HighlightCellColor
            {
                get { return _highlightCellColor; }
                set { _highlightCellColor = value; }
            }

            /// <summary>
            /// Member-wise shallow copy. The copy's bool, int, string and colour settings can be
            /// reassigned without changing the object it was cloned from.
            /// </summary>
            public settings Clone()
            {
                return (settings)base.MemberwiseClone();
            }
        }
        #endregion Utilities Add Control Methods
    }

}
