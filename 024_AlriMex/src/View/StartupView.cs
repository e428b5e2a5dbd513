/*
 * Undecorated, always-centred splash window built in its constructor. It shows the icon image if
 * that file exists, else the animated spinner if that file exists, else a loading label. Close
 * destroys the window.
 */
using Gdk;
using Gtk;

namespace AlriMex.View
{
    public class StartupView : Gtk.Window
    {
        public StartupView() : base(Gtk.WindowType.Toplevel)
        {
            this.Build();
        }

		public void Build() {
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways;

			VBox vBox = new VBox();

			// These relative paths resolve against the process's current directory, so the branch
			// taken depends on where the program is started.
			if (System.IO.File.Exists("../../images/common/icon/taltetor.ico"))
			{
				Gtk.Image image = new Gtk.Image();
				image.Pixbuf = new Pixbuf("../../images/common/icon/taltetor.ico");
				vBox.PackStart(image, true, true, 6);
			}
			else if (System.IO.File.Exists("../../images/skins/Base/system/controls/spinner.gif"))
			{
				Gtk.Image image = new Gtk.Image();
				image.Animation = new PixbufAnimation("../../images/skins/Base/system/controls/spinner.gif");
				vBox.PackStart(image, true, true, 6);
			}
			else {
                Label label = new Label("A carregar...");
                vBox.PackStart(label, true, true, 6);
            }

            // Build only adds content; the caller must still show the window.
            this.Add(vBox);
		}

		public void Close() {
			this.Destroy();
		}
    }
}
