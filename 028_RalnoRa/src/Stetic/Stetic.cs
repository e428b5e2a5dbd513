/*
 * Initialization only sets a flag once. Action group lookup, whether by type through its full name
 * or by name, returns null.
 */
namespace Stetic
{
	using System;

	internal class Gui {
		static bool initialized = false;
		public Gui ()
		{
		}
		internal static void Initialize(Gtk.Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;
			}
		}
	}

	internal class ActionGroups {
	
		public static Gtk.ActionGroup GetActionGroup (System.Type type)
		{
			return GetActionGroup (type.FullName);
		}

		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
