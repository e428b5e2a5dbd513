/*
 * Small modal dialog that installs an update from a local file. The user picks a file through a
 * file chooser, which fills a read-only path entry. The update button passes the path to
 * StartRestore. StartRestore compares the version read from the zip with the current update file
 * version. Only a newer zip opens AutoUpdateDG in local-file mode; other outcomes show a message.
 */
using System;
using System.IO;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace XRest
{
    public class AutoOpenDG : Gtk.Window
    {
        private Gtk.Fixed fx_main;
        private Gtk.Label lb_path;
        /// <summary>
        /// Set insensitive, so the path can only change through the Browse dialog.
        /// </summary>
        private Gtk.Entry tx_path;
        private XDctrButtonWT bt_restore;
        private XDctrButtonWT bt_browse;
        private XDctrButtonWT bt_exit;
        /// <summary>
        /// Stored from the constructor and passed to StartRestore when the update button is
        /// clicked.
        /// </summary>
        private Gtk.Window parentWindow;

        public AutoOpenDG(string title, Gtk.Window parent) : base(WindowType.Toplevel)
        {
            this.Decorated = false;
            this.SetDefaultSize(ViewUtils.scale(400), ViewUtils.scaleHeight(200));
            this.DeleteEvent += fx_main_Delete;
            this.WindowPosition = WindowPosition.CenterAlways;
            // Clears any existing child before fx_main is added, since a GTK window holds only one
            // child.
            this.Remove((Widget)base.Child);

            this.fx_main = new Fixed();
            this.fx_main.WidthRequest = ViewUtils.scale(400);
            this.fx_main.HeightRequest = ViewUtils.scaleHeight(200);
            this.Add((Widget)this.fx_main);

            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fx_main, ViewUtils.scale(400), ViewUtils.scaleHeight(200));

            this.lb_path = new Gtk.Label(Language.Translate(14252));
            SkinUtilsUI.Font.SetLabelFont(this.lb_path, false, SkinUtilsUI.Font.FontSize.H2);
            this.lb_path.WidthRequest = ViewUtils.scale(310);
            this.lb_path.HeightRequest = ViewUtils.scaleHeight(30);
            this.lb_path.Justify = Justification.Left;
            this.lb_path.Xalign = 0;
            this.fx_main.Put(lb_path, ViewUtils.scale(25), ViewUtils.scaleHeight(25));

            this.tx_path = new Gtk.Entry();
            this.tx_path.WidthRequest = ViewUtils.scale(280);
            this.tx_path.HeightRequest = ViewUtils.scaleHeight(30);
            this.tx_path.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
            this.tx_path.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(13)));
            this.tx_path.Xalign = 0;
            this.tx_path.Sensitive = false;
            this.fx_main.Put(tx_path, ViewUtils.scale(25), ViewUtils.scaleHeight(60));

            this.bt_browse = new XDctrButtonWT();
            this.bt_browse.WidthRequest = ViewUtils.scale(70);
            this.bt_browse.HeightRequest = ViewUtils.scaleHeight(30);
            this.bt_browse.Text = Language.Translate(29);
            this.bt_browse.Clicked += HandleBrowseButtonClicked;
            this.fx_main.Put(bt_browse, ViewUtils.scale(315), ViewUtils.scaleHeight(60));

            this.bt_restore = new XDctrButtonWT();
            this.bt_restore.WidthRequest = ViewUtils.scale(70);
            this.bt_restore.HeightRequest = ViewUtils.scaleHeight(70);
            bt_restore.Text = "Update";
            this.bt_restore.Clicked += RestoreClicked;
            this.bt_restore.CanFocus = true;
            this.fx_main.Put(bt_restore, ViewUtils.scale(215), ViewUtils.scaleHeight(115));

            this.bt_exit = new XDctrButtonWT(ButtonType.Close);
            this.bt_exit.WidthRequest = ViewUtils.scale(90);
            this.bt_exit.HeightRequest = ViewUtils.scaleHeight(70);
            this.bt_exit.CanFocus = true;
            this.bt_exit.Clicked += HandleBtExit;
            this.fx_main.Put(bt_exit, ViewUtils.scale(295), ViewUtils.scaleHeight(115));

            this.parentWindow = parent;

            TypeHint = Gdk.WindowTypeHint.Dialog;
            TransientFor = parent;
            Modal = true;

            ShowAll();
		}

        /// <summary>
        /// Runs the chooser modally. On Accept the chosen file goes into the entry; the dialog is
        /// destroyed on both branches.
        /// </summary>
        private void HandleBrowseButtonClicked(XDctrButtonWT sender)
        {
            var fileChooser = new FileChooserDialog(Language.Translate(10102), this, FileChooserAction.Open, Language.Translate(21), ResponseType.Cancel, Language.Translate(35), ResponseType.Accept);

            if (fileChooser.Run() == (int)ResponseType.Accept)
            {
                this.tx_path.Text = fileChooser.Filename;
                this.fx_main.ShowAll();
                fileChooser.Destroy();
            }
            else
            {
                fileChooser.Destroy();
            }
        }

        private void RestoreClicked(XDctrButtonWT sender)
        {
            StartRestore(this.tx_path.Text, this, parentWindow);
        }

        private void HandleBtExit(XDctrButtonWT sender)
        {
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Handles the window manager's close request by destroying the window. Setting RetVal to
        /// true marks the event as handled.
        /// </summary>
        private void fx_main_Delete(object sender, DeleteEventArgs args)
        {
            this.Destroy();
            args.RetVal = true;
        }

        /// <summary>
        /// The outer try catches failures such as a problem while checking the path: it logs them,
        /// warns the user and closes the dialog. An error while reading versions is caught by the
        /// inner try, logged, and leaves the dialog open.
        /// </summary>
        public void StartRestore(string path, AutoOpenDG wnd, Gtk.Window parent)
		{
			try
			{
				if (File.Exists(path))
				{
					try
					{
                        var ut = new UpdateUtils();
                        int FilezipVersion = ut.GetFileVersionFromZip(path);
                        int currentVersion = ut.GetCurrentUpdateFileVersion();
                        // Strictly greater: a zip with the same version as the installed one is
                        // rejected like an older one. For example, zip 12 against current 12 shows
                        // the exclamation.
                        if (FilezipVersion > currentVersion)
                        {
                            new AutoUpdateDG(wnd, AutoUpdateViewModel.UpdateMode.LocalFileStart, path);
                        }
                        else
                        {
                            MessageDG.ShowExclamation(wnd, "AutoPen", Language.Translate(37089));
                        }
                    }
					catch (Exception ex)
					{
						Log.Write(ex);
					}
				}
				else
				{
					// The path does not point to an existing file, which includes an empty entry
					// when nothing was chosen.
					MessageDG.ShowExclamation(wnd, "Update", Language.Translate(14425));
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
				MessageDG.ShowExclamation(wnd, "Update", Language.Translate(14424));
                wnd.Destroy();
                wnd.Dispose();
            }
		}
    }
}
