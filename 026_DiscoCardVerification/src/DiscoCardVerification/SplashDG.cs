/*
 * Shows a fixed-size, undecorated startup window centred on screen. It stretches a background
 * image across the window, with a small logo, the product label and a translated status line
 * placed at absolute positions in a Fixed container. The caller pumps pending GTK events through
 * ProcessPendingEvents so the window is drawn before Application.Run starts.
 */
using Gtk;
using System.IO;
using Pango;

namespace DiscoCardVerification
{
  public class SplashDG : Gtk.Window
  {
    private Fixed fixSplashContainer;
    private Label lblProductName;
    private Label labelStatus;

    public SplashDG() : base (Gtk.WindowType.Toplevel)
    {
      // These sizes also drive layout: the background image is scaled to 438x278, and the status
      // label sits at y = 278 - 30 = 248.
      base.WidthRequest = 438;
      base.HeightRequest = 278;
      base.SetPosition(WindowPosition.CenterAlways);

      MyBuild();

      base.ShowAll();
    }

    private void SetupSplashScreen()
    {
      this.fixSplashContainer = new Fixed();
      Add(this.fixSplashContainer);
      // The images are placed before the labels so that the labels, added later, sit above the
      // background.
      LoadImages();

      Gdk.Color colorWhite = new Gdk.Color(255, 255, 255);

      this.lblProductName = new Label { LabelProp = "DiscoP", Justify = Justification.Left, Xalign = 0 };
      this.lblProductName.ModifyFont(FontDescription.FromString("Segoe Bold 20"));
      this.lblProductName.ModifyFg(StateType.Normal, colorWhite);
      this.lblProductName.ShowAll();
      this.fixSplashContainer.Put(this.lblProductName, 80, 45);

      this.labelStatus = new Label{ LabelProp = RalnoRa.Utils.Localization.Language.Translate((int)RalnoRa.Utils.LangNumbers.AWAITING) };
      this.labelStatus.ModifyFont(FontDescription.FromString("Sans 10"));
      this.labelStatus.ModifyFg(StateType.Normal, colorWhite);
      this.labelStatus.ShowAll();
      this.fixSplashContainer.Put(this.labelStatus, 10, (base.HeightRequest) - 30);
    }

    private void LoadImages()
    {
      string pathSplashscreen = RalnoRa.Utils.Constant.PathImageSystem + "splash.png";
      // A missing image file is skipped without error, and the window then shows only the labels.
      if (File.Exists(pathSplashscreen))
      {
        // Passing false for preserve-aspect-ratio stretches the image to exactly the window size.
        Gtk.Image imagePicture = new Gtk.Image { Pixbuf = new Gdk.Pixbuf(pathSplashscreen, base.WidthRequest, base.HeightRequest, false) };
        this.fixSplashContainer.Put(imagePicture, 0, 0);
      }
      
      string pathLogo = RalnoRa.Utils.Constant.PathImageSystem + "logo.png";
      if (File.Exists(pathLogo))
      {
        // Scaled to fit within 68x48 while keeping the image's aspect ratio.
        Gtk.Image imagePicture = new Gtk.Image { Pixbuf = new Gdk.Pixbuf(pathLogo, 68, 48) };
        this.fixSplashContainer.Put(imagePicture, 10, 28);
      }
    }

    public void ProcessPendingEvents()
    {
      // Handles only the events already queued, then returns without waiting for new ones.
      while (Application.EventsPending())
        Application.RunIteration ();      
    }

    private void MyBuild()
    {
      // The window properties are set before the child widgets are built.
      this.Title = "ZennoVex";
      this.Resizable = false;
      this.AllowGrow = false;
      this.Decorated = false;
      this.Child?.ShowAll();
      SetupSplashScreen();
    }
  }
}
