/*
 * Shows a single image loaded from the system image folder: Build creates the empty image and
 * hides the widget, and the constructor then loads the picture and shows everything.
 */
using Gtk;
using RalnoRa.Utils;

namespace XRest
{
	[System.ComponentModel.ToolboxItem(true)]
	public class InitialContentWT : BinContainer
	{
		private Gtk.Image imageInitialContent;

		public InitialContentWT()
		{
			this.Build();
			Gdk.Pixbuf pixbuf = new Gdk.Pixbuf(Constant.PathImageSystem + "initialcontent.png");
			this.imageInitialContent.Pixbuf = pixbuf;
			this.Add(this.imageInitialContent);
			this.ShowAll();
		}

		private void Build()
		{
			this.Name = "XRest.InitialContentWT";
			this.imageInitialContent = new global::Gtk.Image();
			this.imageInitialContent.Name = "imageInitialContent";
			this.Add(this.imageInitialContent);
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			this.Hide();
		}
	}
}
