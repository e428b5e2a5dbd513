using System;

namespace SytaRix
{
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
