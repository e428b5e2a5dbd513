/*
 * A Gtk.Bin that sizes itself to its single child by forwarding the child's size request and
 * handing the child the whole allocation. On realize, it makes the child's toplevel window the
 * active one through WidgetUtil. On unrealize, it pops that window from the window stack if the
 * window is hidden.
 */
using System;
using Gtk;

namespace XRest
{
	public class BinContainer : Gtk.Bin
	{
		public BinContainer () 
		{
			this.SizeRequested += new SizeRequestedHandler(OnSizeRequested);
			this.SizeAllocated += new SizeAllocatedHandler(OnSizeAllocated);
			this.Realized += BinContainer_Realized;
			this.Unrealized += BinContainer_Unrealized;
		}
		void BinContainer_Unrealized (object sender, EventArgs e)
		{
			if (Child != null)
			{
				Window childWindow = Child.Toplevel as Window;
				if (childWindow != null && ! childWindow.Visible)
				{
					WidgetUtil.PopWindowStack (childWindow);
				}
			}
		}
		void BinContainer_Realized (object sender, EventArgs e)
		{
			if (Child != null)
			{
				WidgetUtil.SetActiveWindow (Child.Toplevel as Window);
			}
		}

		private void OnSizeRequested(object o,Gtk.SizeRequestedArgs args)
		{
			if (Child != null)
			{
				args.Requisition = Child.SizeRequest();
			}
		}
		private void OnSizeAllocated(object o,Gtk.SizeAllocatedArgs args)
		{
			if (Child != null)
			{
				Child.Allocation = args.Allocation;
			}
		}
	}
}
