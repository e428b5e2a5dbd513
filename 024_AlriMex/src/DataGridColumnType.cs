/*
 * Lists the three column kinds a data grid can use.
 */
using Gtk;

namespace AlriMex {
	public enum DataGridColumnType
	{
		Text,
		TextAutocomplete,
		Float
	}
}
