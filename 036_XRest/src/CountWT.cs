/*
 * Lays out CountCell widgets in a grid filled column by column, with at most the given number of
 * rows per column. It forwards each cell's value change through its own OnValueChange event and
 * sums the cells' values on request. Each column is a homogeneous VBox pre-filled with Gtk.Fixed
 * placeholders. AddCell swaps the placeholder at the current row for the cell and opens a new
 * column once the current one has no placeholder left. colCounter and rowCounter, shared by Build
 * and AddCell, track the next free slot.
 */
namespace XRest
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
using Gtk;

	public class CountWT : BinContainer
	{
		int _rowHeight;
		int colCounter=0;
		int rowCounter = 0;

		Gtk.HBox mainHBox;

		List<Gtk.VBox> _columns;

        List<CountCell> _cells;

        bool _fixColumnWidth;

        int _maxRows = 4;

        #region Event Handlers
        public event ChangeValueHandler OnValueChange;
		public delegate void ChangeValueHandler();
        #endregion

        #region Properties
        public bool FixedColumnWidth{
            get { return _fixColumnWidth; }
            set { 
                _fixColumnWidth = value;

				// Integer arithmetic: a 600-pixel allocation with 3 columns gives 600/3 - 3*5 =
				// 185 per column, and the widths are applied whether the flag is set true or
				// false.
				int realColumnWidth = Allocation.Width/_columns.Count-(_columns.Count*5);
				for (int i = 0; i < _columns.Count; i++) {
                    _columns [i].WidthRequest = realColumnWidth;
                }
                ShowAll();
            }
        }

        public List<CountCell> Cells{
            get { return _cells; }
            set { _cells = value; }
        }

		public int RowHeight{
			get{ return _rowHeight; }
			set{ _rowHeight = value; }
		}
		#endregion
		#region Constructors
		public CountWT(int maxRows)
		{
            _maxRows = maxRows;
            _cells = new List<CountCell>();
            Build();
		}

		public CountWT(int maxRows, List<CountCell> cells){
            _maxRows = maxRows;
            _cells = cells;
            Build();
		}
		#endregion

		#region Functions

		void Build(){
			mainHBox = new HBox(false,5);
            mainHBox.BorderWidth = 5;
			mainHBox.Spacing = 5;
			Gtk.EventBox outterBox = new Gtk.EventBox();
			outterBox.ModifyBg (Gtk.StateType.Normal, new Gdk.Color (255, 255, 255));
			outterBox.Add (mainHBox);
			this.Add (outterBox);
			_columns = new List<VBox>();
			_columns.Add (new VBox (true, 5));
            for (int i = 0; i < _maxRows; i++){
				_columns[colCounter].PackStart (new Gtk.Fixed ());
			}
			mainHBox.PackStart(_columns[colCounter],true,true,0);

            #region Criar Colunas e meter CellWT
            colCounter = 0;
            // AddCell appends to _cells, so the initial cells are copied before the list is
            // cleared and refilled; otherwise clearing would empty the list being iterated.
            List<CountCell> initialCells = _cells.ToList();
            _cells.Clear();
            for (int i = 0; i < initialCells.Count; i++) {
                AddCell(initialCells[i]);
            }
            #endregion

			this.ShowAll ();
		}

        public void AddCell(CountCell cell)
        {
            if (_columns[colCounter].Children.Length == _maxRows)
            {
                // A full column that still holds a placeholder has free rows, so a new column
                // opens only when none of its children is a placeholder.
                if (!_columns[colCounter].Children.Any(x => x.Name.Contains("Fixed")))
                {
                    colCounter++;
                    _columns.Add(new Gtk.VBox(true, 5));
                    for (int i = 0; i < _maxRows; i++)
                    {
                        _columns[colCounter].PackStart(new Gtk.Fixed());
                    }
                    mainHBox.PackStart(_columns[colCounter], true, true, 0);
                }
            }
            cell.OnValueChange += this.OnCellValueChangeEventHandle;

            _cells.Add(cell);
            // With 2 rows, the first cell replaces row 0, the second replaces row 1 and rowCounter
            // wraps to 0. The third cell then finds no placeholder and starts a new column.
            _columns[colCounter].Remove(_columns[colCounter].Children[rowCounter]);
            _columns[colCounter].PackStart(cell, true, true, 0);
            _columns[colCounter].ReorderChild(cell,rowCounter);
            rowCounter++;
            if (rowCounter == _maxRows)
            {
                rowCounter = 0;
            }
            this.ShowAll();
        }
		#endregion

		#region Event Handlers
		protected void OnCellValueChangeEventHandle()
		{
			if (OnValueChange != null) {
				OnValueChange ();
			}
		}
		# endregion

		# region External Functions

		public decimal GetTotalValue()
		{
			decimal result= 0;

			for (int i = 0; i < _cells.Count; i++) {
				result += _cells [i].Value;
			}
			return result;
		}
		#endregion

	}

}
