/*
 * Keeps one grid column's sort state: each SetSortValue call steps the order from none to
 * ascending to descending and back to none. It also records the column's position in the sort and
 * swaps the header arrow image to match.
 */
using Gtk;
using RalnoRa.Utils;
namespace XRest
{
	public class XDGridColumnSort
	{
		public enum SortType
		{
			None,
			ASC,
			DESC
		}

		private static Gdk.Pixbuf _sortAscIcon = XDctrGridView.GetIcon("downarrow", 15, 15);
		private static Gdk.Pixbuf _sortDescIcon = XDctrGridView.GetIcon("uparrow", 15, 15);
		private static Gdk.Pixbuf _unsortIcon = XDctrGridView.GetIcon("leftarrow", 15, 15);

		private HBox _header;
		private bool _isActive;
		private int _sortIndex;
		private SortType _sortOrder;
        private Image _sortImage = new Image(_unsortIcon){ WidthRequest = ViewUtils.scaleHeight(25), HeightRequest = ViewUtils.scaleHeight(25) };


		public HBox Header
		{
			get { return _header; }
			set { _header = value; }
		}

		public bool IsActive
		{ get { return _isActive; } }

		public int SortIndex
		{ get { return _sortIndex; } }

		public SortType SortOrder
		{ get { return _sortOrder; } }

		public Image SortImage
		{ get { return _sortImage; } }


		/// <summary>
		/// Returns whether the column is sorted after the step; SortIndex is the given index plus
		/// one, so 0 means unsorted and index 0 gives SortIndex 1.
		/// </summary>
		public bool SetSortValue(int index)
		{
			switch(_sortOrder)
			{
				case SortType.None:
					_sortOrder = SortType.ASC;
					_isActive = true;
					if(_sortImage != null && _sortImage.Pixbuf != _sortAscIcon)
					{
						_sortImage.Pixbuf = _sortAscIcon;
					}
					_sortIndex = index + 1;
					break;
				case SortType.ASC:
					_sortOrder = SortType.DESC;
					_isActive = true;
					if(_sortImage != null && _sortImage.Pixbuf != _sortDescIcon)
					{
						_sortImage.Pixbuf = _sortDescIcon;
					}
					_sortIndex = index + 1;
					break;
				case SortType.DESC:
					_sortOrder = SortType.None;
					_isActive = false;
					if(_sortImage != null && _sortImage.Pixbuf != _unsortIcon)
					{
						_sortImage.Pixbuf = _unsortIcon;
					}
					_sortIndex = 0;
					break;
			}
			return _isActive;
		}
	}
}
