using System;
using Gdk;
using Gtk;
using Pango;

using static RalnoRa.Utils.Localization;


using static RalnoRa.Utils.IniFile;
using System.IO;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace XRest
{
    public class SplashDG : Gtk.Window, RalnoRa.Utils.ILogicUI
    {
        #region vars


        private Fixed _backFix;

        private Gtk.Image _backImage;

        private Gtk.Image _logoImage;

        private Label lblVersion;

        private Label lblLicenseTitle;

        private Label lblLicenseName;

        private Label lblProductName;

        private Label lblCopyright;

        private Label lblCopyrightInformation;

        private Label labelStatus;

        private ProgressBar progressbar1;

        #endregion

        /// <summary>
        /// Returns brand-defined demo data only when the brand exists, includes the DataMigration
        /// feature, names a demo folder and a business model description, and its model is not
        /// POCenterNotBound; if any of these fails, the choice is delegated.
        /// </summary>
        public DemoDataBE GetDemoData()
        {
            if ((Branding.CurrentBrand != null && Branding.CurrentBrand.IncludesFeature(Feature.DataMigration) &&
                 Branding.CurrentBrand.DefaultDemoFolder != null && Branding.CurrentBrand.DefaultBusinessModel != BusinessModel.POCenterNotBound  &&
                 Branding.CurrentBrand.DefaultBusinessModelDescription != null))
            {
                // DemoNumber is fixed at 0 and the tax region at PT on this path; only the model
                // and folder name come from the brand.
                return new DemoDataBE()
                {
                    BusinessModelDemo = Branding.CurrentBrand.DefaultBusinessModel,
                    XDProgram = SolroMex.XDProgram,
                    DemoNumber = 0,
                    DemoName = Branding.CurrentBrand.DefaultDemoFolder,
                    TaxCountryRegion = TaxCountryRegion.PT
                } ;
            }
      
            // The logic object receives this window, so any progress it reports through ILogicUI
            // appears on this splash.
            var logic = new InitializeLogicUI(this);
            return logic.GetDemoData();
        }

        public SplashDG() : base(Gtk.WindowType.Toplevel)
        {
            
            // Build runs first and sets a 242 pixel height, which the next lines replace with 278.
            // The size must be final before the background is loaded, because the pixbuf is scaled
            // to WidthRequest by HeightRequest.
            this.Build();

            this.WidthRequest = 438;
            this.HeightRequest = 278;
            this.SetPosition(WindowPosition.CenterAlways);

            this._backFix = new Fixed();
            this.Add(_backFix);

            this._backImage = new Gtk.Image();
            // Without splash.png no background is placed and the labels sit directly on the
            // window.
            if (File.Exists(Constant.PathImageSystem + "splash.png"))
            {
                this._backImage.Pixbuf =
                    new Gdk.Pixbuf(Constant.PathImageSystem + "splash.png", this.WidthRequest, this.HeightRequest, false);
                this._backFix.Put(_backImage, 0, 0);
            }

            var logo = string.Empty;
            logo = Constant.PathImageSystem + "logo.png";

            if (File.Exists(logo))
            {
                this._logoImage = new Gtk.Image();
                // The logo is scaled to 68 by 48 pixels whatever the size of the source file.
                _logoImage.Pixbuf = new Gdk.Pixbuf(logo, 68, 48);
                this._backFix.Put(_logoImage, 10, 28);
            }

            var textColorGray = new Gdk.Color(139, 156, 170);
            var textColorWhite = new Gdk.Color(255, 255, 255);
            this.lblProductName = new Label();
            lblProductName.LabelProp = RalnoRa.License.Converter.ProductToName(SolroMex.XDProduct, Lang, false);
            lblProductName.Justify = Justification.Left;
            lblProductName.Xalign = 0.0f;
            lblProductName.ModifyFont(FontDescription.FromString("Segoe Bold 20"));
            lblProductName.ModifyFg(StateType.Normal, textColorWhite);
            lblProductName.ShowAll();
            // The restaurant line puts the product name below the logo at (10, 75); other lines
            // put it beside the logo at (80, 45).
            if (SolroMex.XDProgramLine == RalnoRa.License.XDProgLine.RestaurantLine)
            {
                this._backFix.Put(lblProductName, 10, 75);
            }
            else
            {
                this._backFix.Put(lblProductName, 80, 45);
            }
            this.lblVersion = new Label();
            this.lblVersion.WidthRequest = 400;
            lblVersion.LabelProp = "Ver." + Constant.ApplicationVersion;
            lblVersion.Justify = Justification.Right;
            lblVersion.Xalign = 1f;
            lblVersion.ModifyFont(FontDescription.FromString("Sans Bold 10"));
            lblVersion.ModifyFg(StateType.Normal, textColorWhite);
            lblVersion.ShowAll();
            // Right-aligned labels are 400 wide and placed at 438 - (400 + 10) = 28, so their text
            // ends 10 pixels from the window's right edge.
            this._backFix.Put(lblVersion, this.WidthRequest - (lblVersion.WidthRequest + 10), 90);
            
            this.lblCopyright = new Label();
            lblCopyright.WidthRequest = 400;
            lblCopyright.LabelProp = Constant.ApplicationCopyrightInfo;
            lblCopyright.Justify = Justification.Right;
            lblCopyright.Xalign = 1f;
            lblCopyright.ModifyFont(FontDescription.FromString("Sans 10"));
            lblCopyright.ModifyFg(StateType.Normal, textColorGray);
            lblCopyright.ShowAll();
            this._backFix.Put(lblCopyright, this.WidthRequest - (lblCopyright.WidthRequest + 10), 105);

            this.lblLicenseTitle = new Label();
            lblLicenseTitle.LabelProp = "LicenseIssuedTo".Translate();
            lblLicenseTitle.Justify = Justification.Right;
            lblLicenseTitle.WidthRequest = 400;
            lblLicenseTitle.Xalign = 1f;
            lblLicenseTitle.ModifyFont(FontDescription.FromString("Sans 9"));
            lblLicenseTitle.ModifyFg(StateType.Normal, textColorGray);
            lblLicenseTitle.ShowAll();
            this._backFix.Put(lblLicenseTitle, this.WidthRequest - (lblLicenseTitle.WidthRequest + 10), 130);

            this.lblLicenseName = new Label();
            lblLicenseName.WidthRequest = 400;
            lblLicenseName.LabelProp = SolroMex.ClientFiscalName;
            lblLicenseName.Justify = Justification.Right;
            lblLicenseName.Xalign = 1f;
            lblLicenseName.ModifyFont(FontDescription.FromString("Sans Bold 10"));
            lblLicenseName.ModifyFg(StateType.Normal, textColorWhite);
            lblLicenseName.ShowAll();
            // The x offset uses the title label's width, which is also 400, so both licence labels
            // line up.
            this._backFix.Put(lblLicenseName, this.WidthRequest - (lblLicenseTitle.WidthRequest + 10), 145);

            this.lblCopyrightInformation = new Label();
            lblCopyrightInformation.Justify = Justification.Right;
            // Five translated lines are joined with newlines into one right-aligned block.
            lblCopyrightInformation.LabelProp = "SplashLabel1".Translate() +"\n"+
                                                "SplashLabel2".Translate() + "\n" +
                                                "SplashLabel3".Translate() + "\n" +
                                                "SplashLabel4".Translate() + "\n" +
                                                "SplashLabel5".Translate();
            lblCopyrightInformation.ModifyFg(StateType.Normal, textColorGray);
            lblCopyrightInformation.WidthRequest = 400;
            lblCopyrightInformation.Xalign = 1f;
            lblCopyrightInformation.ShowAll();
            this._backFix.Put(lblCopyrightInformation, this.WidthRequest - (lblCopyrightInformation.WidthRequest + 10),
                168);

            this.labelStatus = new Label();
            this.labelStatus.LabelProp = "Initializing...";
            labelStatus.ModifyFont(FontDescription.FromString("Sans 10"));
            // These skin font calls come after the ModifyFont calls above, so the font each label
            // ends with is the one SkinUtilsUI applies.
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { labelStatus },false, SkinUtilsUI.Font.FontSize.Paragraph2);


            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lblLicenseTitle,lblCopyright }, false, SkinUtilsUI.Font.FontSize.Paragraph2);
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lblCopyrightInformation }, false, SkinUtilsUI.Font.FontSize.Paragraph3);
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lblVersion}, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lblLicenseName }, true, SkinUtilsUI.Font.FontSize.H3);
  
            labelStatus.ModifyFg(StateType.Normal, textColorWhite);
            labelStatus.ShowAll();
            // The status line sits 40 pixels above the bottom edge: 278 - 40 = 238.
            this._backFix.Put(labelStatus, 10, this.HeightRequest - 40);

            this.progressbar1 = new ProgressBar();
            progressbar1.HeightRequest = 10;
            progressbar1.WidthRequest = this.WidthRequest - 20;
            progressbar1.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 255));
            progressbar1.ShowAll();
            // The bar is 418 pixels wide (438 - 20), with a 10 pixel margin on each side, and sits
            // at y = 258.
            this._backFix.Put(progressbar1, 10, this.HeightRequest - 20);
         

            // ShowAll is needed because the widgets were added after Build had already shown the
            // window.
            this.ShowAll();

        }

        /// <summary>
        /// Sets the window's fixed, undecorated properties; its size values are replaced by the
        /// constructor, which calls it before adding any child.
        /// </summary>
        protected void Build()
        {
            this.WidthRequest = 438;
            this.HeightRequest = 242;
            this.Name = "XRest.SplashDG";
            this.Title = "XRest";
            this.WindowPosition = Gtk.WindowPosition.Center;
            this.Resizable = false;
            this.AllowGrow = false;
            this.Decorated = false;
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 438;
            this.DefaultHeight = 279;
            this.Show();
        }
        
        #region ILogic
        
        /// <summary>
        /// Values at or below the lower bound fall back to 100. After a reset the lower bound is 0,
        /// so 0 gives a range of 100 and 250 gives 250.
        /// </summary>
        public void SetMaxProgressValue(int maxvalue)
        {
            if (maxvalue <= progressbar1.Adjustment.Lower)
            {
                progressbar1.Adjustment.Upper = 100;
                return;
            }

            this.progressbar1.Adjustment.Upper = maxvalue;


        }
        
        /// <summary>
        /// Same as ResetProgressValue(100).
        /// </summary>
        public void ResetProgressValue()
        {
            ResetProgressValue(100);
        }


        /// <summary>
        /// The null checks make this a no-op if it is called before the constructor has created the
        /// bar and the status label.
        /// </summary>
        public void ResetProgressValue(int max)
        {
            if (this.progressbar1 == null || this.progressbar1.Adjustment == null || this.labelStatus==null)
            {
                return;
            }

            this.progressbar1.Adjustment.Lower = 0;
            this.progressbar1.Adjustment.Value = 0;
            // Lower and Value are set before Upper. The bar starts empty and the status text
            // returns to its initial message.
            this.progressbar1.Adjustment.Upper = max;
            this.labelStatus.LabelProp = "Initializing...";

        }
        
        public void Increment(string setText)
        {
            SetText(setText);
            Increment();
        }
        
        /// <summary>
        /// The value never goes past Upper, so extra calls leave a full bar instead of overflowing
        /// it.
        /// </summary>
        public void Increment()
        {
            if (this.progressbar1 != null && this.progressbar1.Adjustment != null &&
                this.progressbar1.Adjustment.Value < this.progressbar1.Adjustment.Upper)
            {
                this.progressbar1.Adjustment.Value += 1;
            }

            // Runs every queued GTK event, including redraws, so the bar and text update on screen
            // even though the caller keeps the main loop busy.
            while (Application.EventsPending())
            {
                Application.RunIteration();
            }
        }

        /// <summary>
        /// Has no null checks, so it relies on the constructor having created both labels.
        /// </summary>
        public void SetText(string text)
        {
            labelStatus.LabelProp = text;
            // Each status update also rewrites the licence label with the commercial name; each
            // <<BR>> marker becomes a line break.
            lblLicenseName.Text = SolroMex.ClientComercialName.Replace("<<BR>>", "\n");
        }


        public double GetMaxValue()
        {
            return this.progressbar1.Adjustment.Upper;
        }

   
        /// <summary>
        /// Extends the range rather than setting it: Upper 100 plus 20 gives 120, and a negative
        /// value shrinks it.
        /// </summary>
        public void AddToCounter(int value)
        {
            if (this.progressbar1 != null && this.progressbar1.Adjustment != null)
            {
                progressbar1.Adjustment.Upper += value;
            }
        }

        #endregion       
    }
}
