/*
 * Graber holds modal input on a GTK window. FocusIn adds a GTK grab and then grabs the pointer and
 * the keyboard, and it destroys the window if either device grab fails. FocusOut releases all
 * three.
 */
using Gtk;
using System;
using System.Collections.Generic;
using Cairo;
using System.Reflection;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Extensions;
using RalnoRa.Data;
using XRest;

namespace XRest
{
	public class Graber
	{
		/// <summary>
		/// This is never assigned here, so it stays 0, which GDK treats as the current time.
		/// </summary>
		private static uint _time;		
		
		public static void FocusIn(Gtk.Window win)
		{
			try
			{
				win.GrabFocus();
				Gtk.Grab.Add(win);
				// The keyboard is grabbed only after the pointer grab succeeds.
				if (Gdk.Pointer.Grab(win.GdkWindow, true, Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask | Gdk.EventMask.PointerMotionMask, null, null, _time) == Gdk.GrabStatus.Success)
				{
					if (Gdk.Keyboard.Grab(win.GdkWindow, true, _time) != Gdk.GrabStatus.Success)
					{
						Gtk.Grab.Remove(win);
						win.Destroy();
					}
				}
				else
				{
					Gtk.Grab.Remove(win);
					win.Destroy();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}
		
		public static void FocusOut(Gtk.Window window)
		{
			Gdk.Keyboard.Ungrab(_time);
			Gtk.Grab.Remove(window);
			Gdk.Pointer.Ungrab(_time);
		}
	}
}
