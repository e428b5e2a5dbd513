using System;
using Gtk;

namespace Stetic
{
    /// <summary>
    /// Provides the icon loading operation for stock icons, with a fallback mechanism if the icon is not found
    /// </summary>
    internal class IconLoader
    {
        /// <summary>
        /// Load the icon for a given name and size and widget prototype. If the icon is not found
        /// the missing image icon will be returned
        /// </summary>
        /// <param name="widget">
        /// Widget used to render stock icons
        /// </param>
        /// <param name="name">
        /// Icon Name
        /// </param>
        /// <param name="size">
        /// Icon Size
        /// </param>
        /// <returns>
        /// Returns a Gdk.Pixbuf with the new icon. A missing image icon is returned if the target icon wasn't found
        /// </returns>
        public static Gdk.Pixbuf LoadIcon(Gtk.Widget widget, string name, IconSize size) {
	    //  First try widget.RenderIcon, which will handle stock ids and
		//  "named" stock ids.
	    Gdk.Pixbuf px = widget.RenderIcon(name, size, null);
		// A non-null result means the widget resolved the name as a stock id, so the theme is not
		// consulted.
		if (px != null)
			return px;

		int width, height;
		// Only the width is used below: both the theme lookup and the drawn fallback are square.
		Icon.SizeLookup (size, out width, out height);

		// Fallback order is widget stock id, then icon theme, then the missing-image icon, then a
		// hand-drawn one. The name check below stops the recursion after one retry.
		try {
			// Then try to load it from the icon theme
			return IconTheme.Default.LoadIcon (name, width, 0);
		} catch (Exception) {
			// If the icon was missing try to load missing image.
			if (name != "gtk-missing-image")
				return LoadIcon (widget, "gtk-missing-image", size);

			// If everything else fails, render one ourselves.
			Gdk.Pixmap p = new Gdk.Pixmap (Gdk.Screen.Default.RootWindow, width, width);

			// Clear the pixmap
			Gdk.GC gc = new Gdk.GC (p);
			gc.RgbFgColor = new Gdk.Color (255, 255, 255);
			p.DrawRectangle (gc, true, 0, 0, width, width);

			// Frame it in black
			gc.RgbFgColor = new Gdk.Color (0, 0, 0);
			p.DrawRectangle (gc, false, 0, 0, width - 1, width - 1);

			// Draw a big ol' X!
			gc.SetLineAttributes (3, Gdk.LineStyle.Solid, Gdk.CapStyle.Round, Gdk.JoinStyle.Round);
			gc.RgbFgColor = new Gdk.Color (255, 0, 0);
			// The X is inset by a quarter of the width on each side. For a width of 16 it runs
			// from (4,4) to (11,11) and from (11,4) to (4,11).
			p.DrawLine (gc, width / 4, width / 4, width - 1 - width / 4, width - 1 - width / 4);
			p.DrawLine (gc, width - 1 - width / 4, width / 4, width / 4, width - 1 - width / 4);

			return Gdk.Pixbuf.FromDrawable (p, p.Colormap, 0, 0, 0, 0, width, width);
		}
    }
    }
}
