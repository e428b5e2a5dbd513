using System;

namespace SytaRix
{
	/// <summary>A cell of the board's own table columns took the focus.</summary>
	public delegate void CellFocusReceivedHandler(object sender, CellFocusReceivedArgs args);

	public class CellFocusReceivedArgs : EventArgs
	{
		private Gtk.Widget[] treeviewChildren;

		public Gtk.Widget[] TreeChildren 
		{ 
			get
			{ 
				return treeviewChildren; 
			} 
		}

		public CellFocusReceivedArgs(Gtk.Widget[] treeChildren) 
		{
			// Stores the caller's array itself, not a copy; null passes through.
			treeviewChildren = treeChildren;
		}
	}
}
