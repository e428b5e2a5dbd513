/*
 * Runs a modal GTK dialog for picking an image file (png, jpg, jpeg or bmp) with a live preview,
 * and returns either the preview pixbuf or the chosen path. The constructor lays out the widgets
 * through MyBuild, then adds the file filter, hooks OnSelectedFileChange to the chooser and sets
 * the start folder. Each selection change reloads pix, scaled to fit 300 by 300. The Select button
 * copies pix and the chooser path into SelectedImage and SelectedImagePath, raises
 * SelectButtonClicked, then destroys the dialog. Destroying it ends the Run loop started by
 * GetPixbuf or GetImagePath, which then return those stored values.
 */
using System;
using Gtk;
using Gdk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.License;

namespace XRest
{
    public class ImageSelectorDG : Dialog
    {
        /// <summary>
        /// Last preview image, scaled to fit 300 by 300, not the full-size file; ImagePixbuf and
        /// the Select button both read it.
        /// </summary>
        private Pixbuf pix;

        private FileChooserWidget MainFileChouser;
        private Gtk.Image ImagePreviewer;
        private Gtk.Button CancelButton;
        private Gtk.Button SelectButton;

        public event SelectButtonEventHandler SelectButtonClicked;
        /// <summary>
        /// Stays null unless Select is clicked, so a cancelled GetPixbuf returns null.
        /// </summary>
        private Pixbuf SelectedImage;
        /// <summary>
        /// Stays empty unless Select is clicked, so a cancelled GetImagePath returns "".
        /// </summary>
        private string SelectedImagePath = "";

        public string FilePath
        {
            get { return MainFileChouser.Filename; }
        }

        public Pixbuf ImagePixbuf
        {
            get { return pix; }
        }

        public string DefaultFolder
        {
            set {
                // A blank or whitespace-only value falls back to Constant.PathImageUsers instead
                // of being passed to the chooser.
                if(value.Trim().Length>0)
                    MainFileChouser.SetCurrentFolder(value);
                else
                    MainFileChouser.SetCurrentFolder(Constant.PathImageUsers);

            }
        }

        public delegate void SelectButtonEventHandler(object o, EventArgs e);

        public ImageSelectorDG(Gtk.Window parentWindow) : base("", parentWindow, DialogFlags.Modal) {
            // A dialog holds a single child, so its default content box is removed to make room
            // for the SecondVBox that MyBuild adds.
            this.Remove(this.VBox);

            string IconImage = "icon.xdrest.ico";

            // Picks the window icon by the running program; any other XDProgram value keeps the
            // xdrest icon.
            if (SolroMex.XDProgram == XDProg.XDPOS)
                IconImage = "icon.xdpos.ico";
            else if (SolroMex.XDProgram == XDProg.NordeMex)
                IconImage = "icon.nordemex.ico";
            else if (SolroMex.XDProgram == XDProg.XDSPA)
                IconImage = "icon.xdspa.ico";

            this.Icon = ResourceManagerUtil.GetPixbuf(IconImage);

            this.Title = Language.Translate(2300); 
            WidthRequest = ViewUtils.scale(950);
            HeightRequest = ViewUtils.scaleHeight(600);


            Modal = true;
            TransientFor = parentWindow;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;

            MyBuild();

            // Upper-case patterns are added alongside the lower-case ones so that both spellings
            // of an extension pass the filter.
            FileFilter imageFilter = new FileFilter();
            imageFilter.Name = Language.Translate(2105);
            imageFilter.AddPattern("*.png");
            imageFilter.AddPattern("*.jpg");
            imageFilter.AddPattern("*.jpeg");
            imageFilter.AddPattern("*.bmp");

            imageFilter.AddPattern("*.PNG");
            imageFilter.AddPattern("*.JPG");
            imageFilter.AddPattern("*.JPEG");
            imageFilter.AddPattern("*.BMP");
            MainFileChouser.AddFilter(imageFilter);

            MainFileChouser.SelectionChanged += OnSelectedFileChange;

            // Initial folder; setting DefaultFolder after construction overrides it.
            MainFileChouser.SetCurrentFolder(Constant.PathUserItems);
        }

        private void MyBuild() {
            VBox SecondVBox = new VBox();
            SecondVBox.Spacing = 6;
            SecondVBox.BorderWidth = (uint)10;

            HPaned hpaned1 = new HPaned();
            hpaned1.CanFocus = true;
            // The chooser sits on the left at 611 pixels and the preview on the right; Resize
            // false keeps the chooser's width when the dialog grows, so the extra space goes to
            // the preview.
            hpaned1.Position = 611;

            MainFileChouser = new FileChooserWidget(FileChooserAction.Open);
            hpaned1.Add(MainFileChouser);
            Paned.PanedChild w19 = ((Paned.PanedChild)(hpaned1[MainFileChouser]));
            w19.Resize = false;

            ImagePreviewer = new Gtk.Image();
            // Placeholder shown until a readable image is selected.
            ImagePreviewer.Pixbuf = this.RenderIcon("gtk-missing-image", Gtk.IconSize.Dialog, "");
            hpaned1.Add(ImagePreviewer);

            SecondVBox.Add(hpaned1);
            Box.BoxChild w1 = ((Box.BoxChild)(SecondVBox[hpaned1]));
            w1.Position = 0;

            HSeparator hsep = new Gtk.HSeparator();

            SecondVBox.Add(hsep);
            Box.BoxChild w3 = ((Box.BoxChild)(SecondVBox[hsep]));
            w3.Position = 1;
            w3.Expand = false;
            w3.Fill = false;

            HBox hbox1 = new HBox();
            hbox1.Spacing = 6;

            // The Fixed expands while both buttons have Expand false, so it acts as a spacer that
            // pushes Cancel and Select to the right.
            Fixed fixed2 = new Fixed();
            fixed2.HasWindow = false;
            hbox1.Add(fixed2);
            Box.BoxChild w5 = ((Box.BoxChild)(hbox1[fixed2]));
            w5.Position = 0;

            CancelButton = new Gtk.Button();
            CancelButton.CanFocus = true;
            CancelButton.UseUnderline = true;
            // Cancel closes without touching SelectedImage or SelectedImagePath, and without
            // raising SelectButtonClicked.
            CancelButton.Clicked += delegate (object o, EventArgs e) { 
                this.Destroy();                
                this.Dispose();
            };
            Gtk.Alignment CancelButtonAlign = new Gtk.Alignment(0.5F, 0.5F, 0.0F, 0.0F);
            Gtk.HBox CancelButtonHbox = new HBox();
            CancelButtonHbox.Spacing = 2;
            Gtk.Image CancelButtonIcon = new Gtk.Image();
            CancelButtonIcon.Pixbuf = this.RenderIcon("gtk-cancel", IconSize.Menu, "");
            CancelButtonHbox.Add(CancelButtonIcon);
            Label CancelButtonLable = new Label();
            CancelButtonLable.LabelProp = string.Format(Language.Translate(2112));
            CancelButtonLable.UseUnderline = true;
            CancelButtonHbox.Add(CancelButtonLable);
            CancelButtonAlign.Add(CancelButtonHbox);
            CancelButton.Add(CancelButtonAlign);
            hbox1.Add(CancelButton);
            Box.BoxChild w9 = ((Box.BoxChild)(hbox1[CancelButton]));
            w9.Position = 1;
            w9.Expand = false;
            w9.Fill = false;

            SelectButton = new Gtk.Button();
            SelectButton.CanFocus = true;
            SelectButton.UseUnderline = true;
            SelectButton.Clicked += OnSelectedButtonClicked;

            Gtk.Alignment OkButtonAlign = new Gtk.Alignment(0.5F, 0.5F, 0.0F, 0.0F);
            Gtk.HBox OkButtonHbox = new HBox();
            OkButtonHbox.Spacing = 2;
            Gtk.Image OkButtonIcon = new Gtk.Image();
            OkButtonIcon.Pixbuf = this.RenderIcon("gtk-apply", IconSize.LargeToolbar, "");
            OkButtonHbox.Add(OkButtonIcon);
            Label OkButtonLable = new Label();
            OkButtonLable.LabelProp = string.Format(Language.Translate(12319));
            OkButtonLable.UseUnderline = true;
            OkButtonHbox.Add(OkButtonLable);
            OkButtonAlign.Add(OkButtonHbox);
            SelectButton.Add(OkButtonAlign);
            hbox1.Add(SelectButton);
            Box.BoxChild w13 = ((Box.BoxChild)(hbox1[SelectButton]));
            w13.Position = 2;
            w13.Expand = false;
            w13.Fill = false;

            SecondVBox.Add(hbox1);
            Box.BoxChild w14 = ((Box.BoxChild)(SecondVBox[hbox1]));
            w14.Position = 2;
            w14.Expand = false;
            w14.Fill = false;

            this.Add(SecondVBox);
        }

        protected void OnSelectedFileChange(object sender, EventArgs e) {
            try {
                string file = MainFileChouser.Filename;

                // Lower-casing makes the extension test case-insensitive; folders and other files
                // fall through to the placeholder.
                if (!String.IsNullOrWhiteSpace(file) && (file.ToLower().EndsWith(".png") || file.ToLower().EndsWith(".jpg") || file.ToLower().EndsWith(".jpeg") || file.ToLower().EndsWith(".bmp"))) {
                    // The file is loaded once at full size only to read its dimensions, then
                    // loaded again scaled below.
                    pix = new Pixbuf(file);
                    // Each side is capped at 300, giving a 300 by 300 box for large images. With
                    // aspect preserved, a 1200x800 image becomes 300x200 and a 200x800 image
                    // becomes 75x300.
                    int height = (pix.Height <= 300) ? pix.Height : 300;
                    int width = (pix.Width <= 300) ? pix.Width : 300;

                    pix = new Pixbuf(file, width, height, true);
                    ImagePreviewer.Pixbuf = pix;
                }
                else
                    ImagePreviewer.Pixbuf = this.RenderIcon("gtk-missing-image", Gtk.IconSize.Dialog, "");
                

                ImagePreviewer.ShowAll();
                ShowAll();
            }
            catch (Exception ex) { }
        }

        protected void OnSelectedButtonClicked(object sender, EventArgs e) {
            // Copy gives callers a pixbuf separate from the preview's; it is null if no image was
            // previewed.
            SelectedImage = pix?.Copy();

            SelectedImagePath = MainFileChouser.Filename;

            // Raised before Destroy, so handlers can still read FilePath and ImagePixbuf from live
            // widgets.
            if (SelectButtonClicked != null)
                SelectButtonClicked(sender, e);

            this.Destroy();

            this.Dispose();
        }

        //Obtém o Pix Map
        public Pixbuf GetPixbuf() {
            this.ShowAll();
            // Run blocks until either button destroys the dialog. Because of that, an instance can
            // be run only once.
            base.Run();

            // Returns the scaled preview copy (at most 300 pixels per side), not the original
            // image.
            return SelectedImage;
        }

        //Obtém o caminho
        public string GetImagePath() {
            this.ShowAll();
            // Run blocks until the dialog is destroyed. The path is the chooser's filename at the
            // moment Select was clicked.
            base.Run();

            return SelectedImagePath;
        }
    }
}
