/*
 * Holds one column's index, name, value type and display caption in public fields.
 */
using System;

using GLib;
using Gtk;

namespace DalnoTo
{
	public class ColumnHolder
	{
		public int index;
		public string name;
		public Type type;
		public string caption;
		
		public ColumnHolder()
		{
			this.index = index;
			this.type = type;
			this.name = name;
			this.caption = caption;
		}
	}
	
}
