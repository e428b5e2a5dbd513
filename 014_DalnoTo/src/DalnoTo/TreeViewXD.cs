/*
 * Extends a GTK tree view so that each mouse press raises extra events, split by button and by
 * whether a row was hit. The press handler clears a flag, then lets the base class handle the
 * press; if that changes the cursor, OnCursorChanged sets the flag. Only after that are the row
 * events raised. Button 1 counts as left and button 3 as right.
 */
using Gtk;

namespace DalnoTo
{
	public class TreeViewXD : TreeView
	{
		/// <summary>
		/// Reset at the start of each press and set only by OnCursorChanged.
		/// </summary>
		private bool _rowClicked;

		[GLib.Signal ("button_press_event")]
		public event ButtonPressEventHandler ButtonPressedEvent;

		[GLib.Signal ("button_press_event")]
		public event ButtonPressEventHandler ButtonPressedOnRowEvent;

		[GLib.Signal ("button_press_event")]
		public event ButtonPressEventHandler ButtonLeftPressedEvent;

		[GLib.Signal ("button_press_event")]
		public event ButtonPressEventHandler ButtonLeftPressedOnRowEvent;

		[GLib.Signal ("button_press_event")]
		public event ButtonPressEventHandler ButtonRightPressedEvent;

		[GLib.Signal ("button_press_event")]
		public event ButtonPressEventHandler ButtonRightPressedOnRowEvent;

		protected override bool OnButtonPressEvent (Gdk.EventButton evnt)
		{
			this._rowClicked = false;

			// A null event gives 0, which matches neither button branch.
			uint buttonPressed = evnt?.Button ?? 0;

			// Checked before base handling, so it reflects the selection before this press.
			bool isClickedOnlyBlankRow = Model == null || Selection == null || !Selection.GetSelected (out TreeIter iter) || Model.GetPath (iter) == null;

			// Must run before the flag is read, since it is what can set the flag.
			var result = base.OnButtonPressEvent (evnt);

			if (ButtonPressedEvent != null) {
				ButtonPressedEvent (this, new ButtonPressEventArgs ());
			}

			if (buttonPressed == 1) {
				if (this.ButtonLeftPressedEvent != null) {
					ButtonLeftPressedEvent (this, null);
				}
			} else if (buttonPressed == 3) {
				if (this.ButtonRightPressedEvent != null) {
					ButtonRightPressedEvent (this, null);
				}
			}

			// Row events need both a prior selection and a cursor change during this press.
			if (!isClickedOnlyBlankRow && this._rowClicked) {
				if (ButtonPressedOnRowEvent != null) {
					ButtonPressedOnRowEvent (this, new ButtonPressEventArgs ());
				}

				if (buttonPressed == 1) {
					if (this.ButtonLeftPressedOnRowEvent != null) {
						ButtonLeftPressedOnRowEvent (this, null);
					}
				} else if (buttonPressed == 3) {
					if (this.ButtonRightPressedOnRowEvent != null) {
						ButtonRightPressedOnRowEvent (this, null);
					}
				}
			}

			return result;
		}

		protected override void OnCursorChanged ()
		{
			base.OnCursorChanged ();
			this._rowClicked = true;
		}
	}
}
