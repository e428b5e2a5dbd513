/*
 * Provides GTK helpers: a one-time initialization flag, an icon loader with several fallbacks, and
 * an action-group lookup that passes a type's full name to its name-based overload.
 */
using System;

namespace Stetic {
	internal class Gui {
		private static bool initialized;
		
		internal static void Initialize (Gtk.Widget iconRenderer) {
			if (!initialized) {
				initialized = true;
			}
		}
	}

	internal class IconLoader {
		public static Gdk.Pixbuf LoadIcon(Gtk.Widget widget, string name, Gtk.IconSize size)
		{
			Gdk.Pixbuf pixbuf = widget.RenderIcon(name, size, null);
			if (pixbuf != null)
				return pixbuf;
			int width, height;
			// Only the width is used below, so the theme icon and the drawn placeholder are both
			// square.
			Gtk.Icon.SizeLookup(size, out width, out height);
			try {
				return Gtk.IconTheme.Default.LoadIcon(name, width, 0);
			} catch (Exception) {
				// The recursion stops after one step because the second call uses the
				// missing-image name, so if that also fails the icon is drawn by hand.
				if (name != "gtk-missing-image")
					return LoadIcon(widget, "gtk-missing-image", size);
				Gdk.Pixmap pix = new Gdk.Pixmap (Gdk.Screen.Default.RootWindow, width, width);
				Gdk.GC gc = new Gdk.GC (pix);
				gc.RgbFgColor = new Gdk.Color(255, 255, 255);
				pix.DrawRectangle (gc, true, 0, 0, width, width);
				gc.RgbFgColor = new Gdk.Color(0, 0, 0);
				pix.DrawRectangle (gc, false, 0, 0, width-1, width-1);
				gc.SetLineAttributes (3, Gdk.LineStyle.Solid, Gdk.CapStyle.Round, Gdk.JoinStyle.Round);
				gc.RgbFgColor = new Gdk.Color(255, 0, 0);
				// For width 16, width/4 is 4 and the far corner is 11, so the red cross runs from
				// (4,4) to (11,11).
				pix.DrawLine (gc, width/4, width/4, width-1-(width/4), width-1-(width/4));
				pix.DrawLine (gc, width-1-(width/4), width/4, width/4, width-1-(width/4));
				return Gdk.Pixbuf.FromDrawable (pix, pix.Colormap, 0, 0, 0, 0, width, width);
			}
        }
    }
	
	internal class ActionGroups {
		public static Gtk.ActionGroup GetActionGroup (Type type)
		{
			return GetActionGroup (type.FullName);
		}
		
		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
