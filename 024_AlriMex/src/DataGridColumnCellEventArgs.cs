/*
 * Declares the handler signature for cell focus-received events carrying CellFocusReceivedArgs.
 */
using Gtk;
using DalnoTo;

namespace AlriMex {
	public delegate void CellFocusReceivedHandler(object sender, CellFocusReceivedArgs args);
}
