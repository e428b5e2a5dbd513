/*
 * An empty Gtk.Bin container that can be placed from the designer toolbox.
 */
using Gtk;

namespace XRest
{
	[System.ComponentModel.ToolboxItem (true)]
	public class Dummie : Gtk.Bin
	{
		public Dummie ()
		{
		}
	}
}
