/*
 * Modal dialog for picking a customer photo, with a file chooser filtered to png, jpg and bmp, a
 * preview pane and Cancel and Select buttons. Each selection change reloads the preview scaled to
 * fit 300 by 300 and keeps it in pix. Select copies pix, records the chosen path, raises
 * SelectButtonClicked and destroys the dialog. GetPixbuf shows the dialog and blocks in Run, then
 * returns the copy, so GetImagePath is meaningful only after that call returns.
 */
using System;
using Gtk;
using Gdk;

using AlriMex;
using AlriMex;
using UIUtils = DiscoCardVerification.UIUtils;

namespace AlriMex
{
    public class ImageSelectorDG : Gtk.Dialog
    {
        /// <summary>
        /// Stays empty until Select succeeds, and is what GetImagePath returns.
        /// </summary>
        private string SelectedImagePath = "";
        /// <summary>
        /// Latest preview image; SelectedImage receives a copy only when Select is pressed.
        /// </summary>
        private Pixbuf pix;
        private Gtk.FileChooserWidget MainFileChouser;
        private Gtk.Image ImagePreviewer;
        private Gtk.Button CancelButton;
        private Gtk.Button SelectButton;
        private Pixbuf SelectedImage;

        public event SelectButtonEventHandler SelectButtonClicked;
        public delegate void SelectButtonEventHandler(object o, EventArgs e);

        public string FilePath
        {
            get
            {
                return MainFileChouser.Filename;
            }
        }

        public Pixbuf ImagePixbuf
        {
            get
            {
                return pix;
            }
        }

        /// <summary>
        /// A blank folder falls back to the current directory; a null value throws on Trim.
        /// </summary>
        public string DefaultFolder
        {
            set
            {
                if (value.Trim().Length > 0)
                {
                    MainFileChouser.SetCurrentFolder(value);
                }
                else
                {
                    MainFileChouser.SetCurrentFolder(".");
                }
            }
        }
        #region Constructor Declaration
        public ImageSelectorDG(Gtk.Window ParenmtWin)
            : base("", ParenmtWin, DialogFlags.Modal)
        {
            // A dialog holds a single child, so its built-in VBox is taken out to make room for
            // the layout added at the end of MyBuild.
            this.Remove(this.VBox);

            this.Title = "Selecione a foto do cliente.";
            this.WidthRequest = 950;
            this.HeightRequest = 600;
            this.Modal = true;//to deactivate parent window
            this.TransientFor = ParenmtWin;
            this.WindowPosition = WindowPosition.CenterAlways;

            
            MyBuild();

            FileFilter ff = new FileFilter();
            ff.Name = "png / jpg / bmp";
            ff.AddPattern("*.png");
            ff.AddPattern("*.jpg");
            ff.AddPattern("*.bmp");
            
            this.MainFileChouser.AddFilter(ff);
            this.MainFileChouser.SelectionChanged += OnSelectedFileChange;
            // Starts in the working directory until DefaultFolder is set.
            this.MainFileChouser.SetCurrentFolder(".");

        }
        #endregion

        private void MyBuild()
        {
            Gtk.VBox vbox1 = new Gtk.VBox();
            vbox1.Spacing = 6;
            vbox1.BorderWidth = (uint)(10);
            Gtk.HPaned hpaned1 = new Gtk.HPaned();
            hpaned1.CanFocus = true;
            // Gives the chooser about 611 pixels of width; its pane is set not to resize, so extra
            // width goes to the preview.
            hpaned1.Position = 611;
            this.MainFileChouser = new Gtk.FileChooserWidget(Gtk.FileChooserAction.Open);
            hpaned1.Add(this.MainFileChouser);
            Gtk.Paned.PanedChild w2 = ((Gtk.Paned.PanedChild)(hpaned1[this.MainFileChouser]));
            w2.Resize = false;
            this.ImagePreviewer = new Gtk.Image();
            hpaned1.Add(this.ImagePreviewer);
            vbox1.Add(hpaned1);
            Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(vbox1[hpaned1]));
            w4.Position = 0;
            Gtk.HSeparator hseparator1 = new Gtk.HSeparator();
            vbox1.Add(hseparator1);
            Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(vbox1[hseparator1]));
            w5.Position = 1;
            w5.Expand = false;
            w5.Fill = false;
            Gtk.HBox hbox1 = new Gtk.HBox();
            hbox1.Spacing = 6;
            Gtk.Fixed fixed1 = new Gtk.Fixed();
            fixed1.HasWindow = false;
            hbox1.Add(fixed1);
            Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(hbox1[fixed1]));
            w6.Position = 0;
            this.CancelButton = new Gtk.Button();
            this.CancelButton.CanFocus = true;
            this.CancelButton.UseUnderline = true;
            // Cancel destroys the dialog without setting SelectedImage, so GetPixbuf then returns
            // null.
            this.CancelButton.Clicked += delegate { this.Destroy(); this.Dispose(); };
            // Container child CancelButton.Gtk.Container+ContainerChild
            Gtk.Alignment w7 = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            // Container child GtkAlignment.Gtk.Container+ContainerChild
            Gtk.HBox w8 = new Gtk.HBox();
            w8.Spacing = 2;
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Image w9 = new Gtk.Image();
            w8.Add(w9);
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Label w11 = new Gtk.Label();
            w11.LabelProp = "Cancelar";
            w11.UseUnderline = true;
            w8.Add(w11);
            w7.Add(w8);
            this.CancelButton.Add(new Label("Cancelar"));
            hbox1.Add(this.CancelButton);
            Gtk.Box.BoxChild w13 = ((Gtk.Box.BoxChild)(hbox1[this.CancelButton]));
            w13.Position = 1;
            w13.Expand = false;
            w13.Fill = false;
            this.SelectButton = new Gtk.Button();
            this.SelectButton.CanFocus = true;
            this.SelectButton.UseUnderline = true;
            this.SelectButton.Clicked += this.OnSelectedButtonClicked;
            // Container child SelectButton.Gtk.Container+ContainerChild
            Gtk.Alignment w14 = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
            // Container child GtkAlignment.Gtk.Container+ContainerChild
            Gtk.HBox w15 = new Gtk.HBox();
            w15.Spacing = 2;
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Image w16 = new Gtk.Image();
            w15.Add(w16);
            // Container child GtkHBox.Gtk.Container+ContainerChild
            Gtk.Label w18 = new Gtk.Label();
            w18.LabelProp = "Selecionar";
            w18.UseUnderline = true;
            w15.Add(w18);
            w14.Add(w15);
            this.SelectButton.Add(new Label("Selecionar"));
            hbox1.Add(this.SelectButton);
            Gtk.Box.BoxChild w20 = ((Gtk.Box.BoxChild)(hbox1[this.SelectButton]));
            w20.Position = 2;
            w20.Expand = false;
            w20.Fill = false;
            vbox1.Add(hbox1);
            Gtk.Box.BoxChild w21 = ((Gtk.Box.BoxChild)(vbox1[hbox1]));
            w21.Position = 2;
            w21.Expand = false;
            w21.Fill = false;
            // Adds the whole layout as the dialog's single child.
            this.Add(vbox1);
        }

        protected void OnSelectedFileChange(object sender, EventArgs e)
        {
            // Any load error is swallowed, leaving pix and the preview as they were.
            try
            {
                String CurrentFileName = MainFileChouser.Filename;

                // The extension test is case-sensitive, so a file ending in .PNG is not previewed
                // and pix keeps the previous image.
                if (CurrentFileName.EndsWith(".png") || CurrentFileName.EndsWith(".jpg") || CurrentFileName.EndsWith(".bmp"))
                {
                    pix = new Pixbuf(CurrentFileName);
                    // Each side is capped at 300 separately and the second load keeps the aspect
                    // ratio. An 800 by 600 photo becomes 300 by 225, and a 200 by 150 one stays as
                    // it is.
                    int height = (pix.Height <= 300) ? (pix.Height) : (300);
                    int width = (pix.Width <= 300) ? (pix.Width) : (300);

                    pix = new Pixbuf(CurrentFileName, width, height, true);

                    ImagePreviewer.Pixbuf = pix;
                }

                ImagePreviewer.ShowAll();
                this.ShowAll();
            }
            catch (Exception)
            {
            }
        }
        protected void OnSelectedButtonClicked(object sender, EventArgs e)
        {
            // Nothing previewed yet means pix is null, so the dialog stays open and shows a
            // message.
            if (pix != null)
            {
                SelectedImage = pix.Copy();
                SelectedImagePath = MainFileChouser.Filename;
                // Listeners are raised before Destroy, so they can still read FilePath and
                // ImagePixbuf from the live dialog.
                if (null != SelectButtonClicked) SelectButtonClicked(sender, e);
                this.Destroy();
                this.Dispose();
            }
            else
            {
                UIUtils.ShowMessageDialog(this, "Este ficheiro ou pasta é inválido para a seleção.");
            }
        }

        public Pixbuf GetPixbuf()
        {
            ShowAll();
            // Run blocks until the dialog answers or is destroyed, so the result is read only
            // after Select or Cancel.
            Run();
            return SelectedImage;
        }

        public string GetImagePath()
        {
            // Never returns null: a null or empty path gives an empty string.
            if (!String.IsNullOrEmpty(SelectedImagePath))
            {
                return SelectedImagePath;
            }
            else
            {
                return "";
            }
        }
    }
}
