/*
 * Builds a list row for a menu observation. The description appears in a VBox, prefixed with "* ",
 * above a 1-pixel spacer image line. An initially hidden 40-wide Fixed placed before it can indent
 * the row. The sizes go through ViewUtils scaling, and the background is white.
 */
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.UI_Widget
{
	public class MenuListItemObservationWT : MenuListItemWT
	{
		public MenuListItemObservationWT(MenuCompositionBE item)
		{
			this.Item = item;
			mainHBox = new Gtk.HBox();
			mainHBox.WidthRequest = ViewUtils.scale(240);
			mainHBox.HeightRequest = ViewUtils.scaleHeight(60);

			mainVBox = new Gtk.VBox();
			mainVBox.WidthRequest = ViewUtils.scale(180);
			mainVBox.HeightRequest = ViewUtils.scaleHeight(60);

			this.lbDesc = new Gtk.Label();
			this.lbDesc.WidthRequest = ViewUtils.scale(180);
			this.lbDesc.HeightRequest = ViewUtils.scaleHeight(30);
			this.lbDesc.LabelProp = "* " + item.ItemDescription;
			this.lbDesc.Xalign = 0;
			this.lbDesc.Xpad = ViewUtils.scale(5);
			this.mainVBox.PackStart(this.lbDesc, true, false, 0);


			var alignSpacer = new Gtk.Alignment(0, 1, 1, 0);
			alignSpacer.WidthRequest = ViewUtils.scale(300);
			alignSpacer.HeightRequest = 1;
			var imgSpacer = new Gtk.Image();

			// The spacer image is loaded at a scaled 300 width and 1 pixel height, without keeping
			// its aspect ratio.
			imgSpacer.Pixbuf = new Gdk.Pixbuf(Constant.PathImageControls + "spacer.png", ViewUtils.scale(300), 1, false);

			alignSpacer.Add(imgSpacer);
			this.mainVBox.PackStart(alignSpacer, true, true, 0);

			this.subSpacer = new Gtk.Fixed();
			this.subSpacer.WidthRequest = ViewUtils.scale(40);
			this.subSpacer.HeightRequest = ViewUtils.scaleHeight(60);
			// Packed hidden; showing it shifts the text right by its width.
			this.subSpacer.Visible = false;
			this.mainHBox.PackStart(this.subSpacer, true, false, 0);

			this.mainHBox.PackStart(this.mainVBox, true, false, 0);

			this.Add(this.mainHBox);
			this.ModifyBg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			this.ShowAll();
		}
	}
}
