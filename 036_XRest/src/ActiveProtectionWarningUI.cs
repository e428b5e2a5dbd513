/*
 * Shows a borderless, modal warning when the client's Active Protection service is expired or
 * within 30 days of expiring, but only for clients whose country code is 351. The constructor
 * works out the days left and picks the colour, icon and label text. It sets showMessage, then
 * calls MyBuild, ShowAll and Run, so creating the object blocks until the dialog closes. MyBuild
 * lays the widgets out at fixed, scaled positions, and any click, key press or key release
 * destroys the dialog.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
namespace XRest
{
    /// <summary>
    /// Modal notice built and run entirely from its constructor; callers only need to construct it
    /// with the window it should stay on top of.
    /// </summary>
    public class ActiveProtectionWarningUI : Dialog
    {
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Image image;
        /// <summary>
        /// Holds 0 when nothing is shown, 1 for the near-expiry warning and 2 for the expired
        /// notice; MyBuild picks its layout from this value.
        /// </summary>
        private int showMessage;
        /// <summary>
        /// Background colour for every widget state of both the dialog and its event box; red when
        /// expired, yellow when near expiry.
        /// </summary>
        private Gdk.Color windowColor;
        /// <summary>
        /// Passed to TransientFor in MyBuild so the borderless dialog stays attached above its
        /// owner.
        /// </summary>
        private Gtk.Window parentWindow;
        public ActiveProtectionWarningUI(Gtk.Window parent)
        {
            parentWindow = parent;
            // For any other country code showMessage stays 0, so no dialog is built or shown.
            if (SolroMex.ClientCountryCode == 351)
            {

                // TimeSpan.Days truncates toward zero, so 12 hours left gives 0 and counts as
                // expired, while 30 days and 5 hours gives 30 and still gets the warning.
                TimeSpan aux = SolroMex.XDActiveProtectionDate.Subtract(DateTime.Now);
                // Zero or negative days means the service has lapsed; these labels use white text
                // on the red background.
                if (aux.Days <= 0)
                {
                    windowColor = new Gdk.Color(255, 28, 28);
                    // If the icon file is missing or unreadable, the Pixbuf constructor throws and
                    // an empty Image takes its place, so the layout still works.
                    try
                    {
                        image = new Image(new Gdk.Pixbuf(Constant.PathImageCommonControls + @"icon_critical_128.png", ViewUtils.scale(100), ViewUtils.scaleHeight(100), false));
                    }
                    catch
                    {
                        image = new Image();
                    }
                    // The brand's ProductPrefix is used when a brand is set; otherwise the fixed
                    // fallback name is inserted, and every label below repeats this choice.
                    label1 = new Label(@"O SEU " + (Branding.CurrentBrand == null ? "RENRELOR" : Branding.CurrentBrand.ProductPrefix) + " ACTIVE PROTECTION EXPIROU.");
                    label2 = new Label(@"PARA PODER CUMPRIR OS REQUISITOS LEGAIS DA PORTARIA N.º 363/2010 TEM QUE RENOVAR O SEU " + (Branding.CurrentBrand == null ? "RENRELOR" : Branding.CurrentBrand.ProductPrefix) + " ACTIVE PROTECTION");
                    label3 = new Label(@"CONTACTE O SEU DISTRIBUIDOR " + (Branding.CurrentBrand == null ? "RENRELOR" : Branding.CurrentBrand.ProductPrefix));
                    showMessage = 2;

                    Pango.FontDescription font = Pango.FontDescription.FromString("Arial Bold" + " 20");
                    Pango.FontDescription font2 = Pango.FontDescription.FromString("Arial" + " 14");

                    label1.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
                    label1.ModifyFont(font);
                    label1.WidthRequest = ViewUtils.scale(540);
                    label1.SetAlignment(0, 0);
                    label1.Wrap = true;
                    label1.LineWrapMode = Pango.WrapMode.Word;

                    label2.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
                    label2.ModifyFont(font2);
                    label2.WidthRequest = ViewUtils.scale(460);
                    label2.SetAlignment(0, 0);
                    label2.Justify = Gtk.Justification.Fill;
                    label2.Wrap = true;
                    label2.LineWrapMode = Pango.WrapMode.Word;

                    label3.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
                    label3.ModifyFont(font2);
                    label3.WidthRequest = ViewUtils.scale(540);
                    label3.SetAlignment(0, 0);
                    label3.Wrap = true;
                    label3.LineWrapMode = Pango.WrapMode.Word;
                }
                else if (aux.Days <= 30)
                {
                    // Covers 1 to 30 days left; this branch uses black text on yellow and adds a
                    // fourth label.
                    windowColor = new Gdk.Color(230, 213, 34);

                    try
                    {
                        image = new Image(new Gdk.Pixbuf(Constant.PathImageCommonControls + @"icon_info_128.png", ViewUtils.scale(100), ViewUtils.scaleHeight(100), false));
                    }
                    catch
                    {
                        image = new Image();
                    }

                    label1 = new Label("PREZADO CLIENTE");
                    label2 = new Label(@"RENOVE O SEU " + (Branding.CurrentBrand == null ? "RENRELOR" : Branding.CurrentBrand.ProductPrefix) + " ACTIVE PROTECTION PARA GARANTIR QUE ESTEJA DE ACORDO COM A LEI.");
                    // The day count is inserted as is; for example, with 15 days left the text
                    // says 15 days remain.
                    label4 = new Label(@"Faltam " + aux.Days.ToString() + " dias para expirar o " + (Branding.CurrentBrand == null ? "RENRELOR" : Branding.CurrentBrand.ProductPrefix) + " Active Protection.\nPara renovar o serviço contacte o seu distribuidor " + (Branding.CurrentBrand == null ? "RENRELOR" : Branding.CurrentBrand.ProductPrefix) + ".");
                    label3 = new Label(@"DESPACHO N.º8632/2014, DE 3 DE JULHO DE 2014");
                    // Selects the five-widget layout in MyBuild, which is the only layout that
                    // places label4.
                    showMessage = 1;

                    Pango.FontDescription font = Pango.FontDescription.FromString("Arial" + " 17");
                    Pango.FontDescription font2 = Pango.FontDescription.FromString("Arial Bold" + " 17");
                    Pango.FontDescription font3 = Pango.FontDescription.FromString("Arial Bold" + " 13");

                    label1.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
                    label1.ModifyFont(font);
                    label1.WidthRequest = ViewUtils.scale(540);
                    label1.SetAlignment(0, 0);
                    label1.Wrap = true;
                    label1.LineWrapMode = Pango.WrapMode.Word;


                    label2.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
                    label2.ModifyFont(font2);
                    label2.WidthRequest = ViewUtils.scale(480);
                    label2.SetAlignment(0, 0);
                    label2.Wrap = true;
                    label2.LineWrapMode = Pango.WrapMode.Word;

                    label3.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
                    label3.ModifyFont(font3);
                    label3.WidthRequest = ViewUtils.scale(640);
                    // These two labels span the full 640-unit width and are placed at x 0, so
                    // centring them centres them in the dialog.
                    label3.Xalign = 0.5f;
                    label3.Wrap = true;
                    label3.LineWrapMode = Pango.WrapMode.Word;

                    label4.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
                    label4.ModifyFont(font3);
                    label4.WidthRequest = ViewUtils.scale(640);
                    label4.Xalign = 0.5f;
                    label4.Wrap = true;
                    label4.LineWrapMode = Pango.WrapMode.Word;
                }

            }

            // Both branches set a nonzero value, so this is false only when no branch ran.
            if (showMessage > 0)
            {

                MyBuild();
                ShowAll();
                // Run starts a nested loop that returns once one of the handlers destroys the
                // dialog.
                Run();
            }
        }

        public void MyBuild()
        {
            // With no title bar, the dialog can only be dismissed through the click and key
            // handlers attached at the end of this method.
            Decorated = false;
            TransientFor = parentWindow;
            TypeHint = Gdk.WindowTypeHint.Dialog;

            WindowPosition = Gtk.WindowPosition.CenterAlways;
            // Every state gets the same colour, so the background does not change when the state
            // changes.
            ModifyBg(Gtk.StateType.Active, windowColor);
            ModifyBg(Gtk.StateType.Insensitive, windowColor);
            ModifyBg(Gtk.StateType.Normal, windowColor);
            ModifyBg(Gtk.StateType.Prelight, windowColor);
            ModifyBg(Gtk.StateType.Selected, windowColor);
            WidthRequest = ViewUtils.scale(640);
            HeightRequest = ViewUtils.scaleHeight(390);
            // Removes the dialog's default VBox, since a dialog's single child slot must be free
            // before the event box can be added.
            Remove(VBox);
            // The event box fills the dialog, receives the mouse clicks and paints the background
            // colour behind the fixed layout.
            EventBox evb = new EventBox();
            evb.WidthRequest = ViewUtils.scale(640);
            evb.HeightRequest = ViewUtils.scaleHeight(390);
            evb.ButtonPressEvent += HandleButtonPressEvent;
            evb.ModifyBg(Gtk.StateType.Active, windowColor);
            evb.ModifyBg(Gtk.StateType.Insensitive, windowColor);
            evb.ModifyBg(Gtk.StateType.Normal, windowColor);
            evb.ModifyBg(Gtk.StateType.Prelight, windowColor);
            evb.ModifyBg(Gtk.StateType.Selected, windowColor);
            Add(evb);

            Fixed FrmFixed = new Fixed();
            FrmFixed.WidthRequest = ViewUtils.scale(640);
            FrmFixed.HeightRequest = ViewUtils.scaleHeight(390);
            evb.Add(FrmFixed);

            // Positions are in design units scaled by ViewUtils; the warning layout sits lower and
            // puts the two full-width labels near the bottom.
            if (showMessage == 1)
            {
                FrmFixed.Put(image, ViewUtils.scale(20), ViewUtils.scaleHeight(120));
                FrmFixed.Put(label1, ViewUtils.scale(140), ViewUtils.scaleHeight(120));
                FrmFixed.Put(label2, ViewUtils.scale(140), ViewUtils.scaleHeight(145));
                // label4 is created only in the near-expiry branch, which is why it is placed only
                // when showMessage is 1.
                FrmFixed.Put(label4, ViewUtils.scale(0), ViewUtils.scaleHeight(260));
                FrmFixed.Put(label3, ViewUtils.scale(0), ViewUtils.scaleHeight(345));
            }
            else
            {
                FrmFixed.Put(image, ViewUtils.scale(20), ViewUtils.scaleHeight(80));
                FrmFixed.Put(label1, ViewUtils.scale(140), ViewUtils.scaleHeight(80));
                FrmFixed.Put(label2, ViewUtils.scale(140), ViewUtils.scaleHeight(170));
                FrmFixed.Put(label3, ViewUtils.scale(140), ViewUtils.scaleHeight(270));

            }
            // The same close handler is attached to the layout, the event box and the dialog
            // itself.
            FrmFixed.ButtonPressEvent += HandleButtonPressEvent;
            ButtonPressEvent += HandleButtonPressEvent;
            KeyPressEvent += new KeyPressEventHandler(HandleKeyPressEvent);
            // Both key press and key release close the dialog, so releasing a key that was already
            // held when it appeared also dismisses it.
            KeyReleaseEvent += new KeyReleaseEventHandler(HandleKeyReleaseEvent);

        }

        void HandleKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            Destroy();
        }

        void HandleKeyPressEvent(object o, KeyPressEventArgs args)
        {
            Destroy();
        }

        /// <summary>
        /// Destroying the dialog ends the Run call that is blocking the constructor.
        /// </summary>
        void HandleButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            Destroy();
        }
    }
}
