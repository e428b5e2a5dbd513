/*
 * Minimal designer support used by MainWindow.Build: Gui.Initialize only sets a static flag on its
 * first call, and both GetActionGroup overloads return null.
 */
using Gtk;

namespace Stetic {
	internal class Gui {
		static bool initialized;
		
		public Gui ()
		{
		}
		
		internal static void Initialize (Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;
			}
		}
	}
	
	internal class ActionGroups
	{
		public ActionGroups ()
		{
		}
		
		public static ActionGroup GetActionGroup (System.Type type)
		{
			return GetActionGroup (type.FullName);
		}
		
		public static ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
