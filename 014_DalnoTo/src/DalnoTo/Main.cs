/*
 * Entry point that initialises GTK, creates the main controller and runs the main loop until quit.
 * Also defines event args carrying a tree view's child widgets.
 */
using System;

using Gtk;

using DalnoTo;

namespace DalnoTo
{
	class MainClass
	{
		public static void Main (string[] args)
		{
			Application.Init ();

			MainController ixsazaController = new MainController();
			
			Application.Run ();

		}
	}

	public class CellFocusReceivedArgs: EventArgs
	{
		Widget[] treeviewChildren;
		
		public CellFocusReceivedArgs(Widget[] treeChildren):
			base()
		{
			this.treeviewChildren = treeChildren;
		}
		
		public Widget[] TreeChildren
		{
			get { return this.treeviewChildren; }
		}
	}
}
