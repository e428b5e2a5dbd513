/*
 * Offers SAF-T actions that depend on the client's country. The form itself is built as an
 * OK/Cancel form, while the choices are shown in a separate modal, undecorated window that is
 * transient for it. Each choice button first destroys that window and then opens a SaftUI with its
 * own flags, or for Portugal one ATResponseUI. The exit button only destroys the choice window and
 * leaves the form open.
 */
using Gtk;
using static XRest.SkinUtilsUI;
using System;
using System.ComponentModel.Composition;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.Log;
using XRest.UI_Widget;

namespace XRest.UI_Forms
{
    public class SaftOptionsUI : CommonFormUI
    {
        public SaftOptionsUI(Window parentForm) : base(parentForm, ViewUtils.scale(500),
            ViewUtils.scaleHeight(280), string.Empty, Language.Translate(46876))
        {
            // Initialise the base form as OK/Cancel before building, since the choice window below
            // is made transient for this form.
            Initialize(FormType.OkCancelForm, true);
            WindowPosition = WindowPosition.CenterAlways;
            Build();
        }

        private void Build()
        {
            // The choice window is a separate top-level window; since it is modal it takes input
            // until it is destroyed.
            Window saftWin = new Window("SAF-T")
            {
                WindowPosition = WindowPosition.CenterAlways,
                Modal = true,
                TransientFor = this,
                Decorated = false
            };

            int saftWinWidth = ViewUtils.scale(500);
            // Portugal gets the taller window because it shows four choice buttons, against at
            // most three for other countries.
            int saftWinHeigth = SolroMex.ClientCountryCode == (int) CountryCode.Portugal
                ? ViewUtils.scaleHeight(380)
                : ViewUtils.scaleHeight(280);

            saftWin.SetSizeRequest(saftWinWidth, saftWinHeigth);
            VBox boxVertical = new VBox { BorderWidth = (uint)ViewUtils.scaleHeight(15) };
            boxVertical.SetSizeRequest(saftWinWidth, saftWinHeigth);

            // Only Angola, Mozambique and Portugal get choice buttons; for any other country code
            // the window shows just the exit button.
            switch ((CountryCode)SolroMex.ClientCountryCode)
            {
                case CountryCode.Angola:
                    // Each lambda captures saftWin and destroys it before opening the next window,
                    // so only one of them stays open.
                    boxVertical.PackStart(CreateButton(Language.Translate(47164), (s, e) =>
                    {
                        saftWin.Destroy();
                        new SaftUI(this, true, true, false);
                    }), true, true, 10);
                    boxVertical.PackStart(CreateButton(Language.Translate(47165), (s, e) =>
                    {
                        saftWin.Destroy();
                        new SaftUI(this, false, true, false);
                    }), true, true, 10);
                    // This caption is a fixed string, unlike the translated captions of the other
                    // buttons.
                    boxVertical.PackStart(CreateButton("Inventário AGT/SAF-T_AO", (s, e) =>
                    {
                        saftWin.Destroy();
                        new SaftUI(this, false, false, true);
                    }), true, true, 10);
                    break;
                case CountryCode.Mozambique:
                    boxVertical.PackStart(CreateButton(Language.Translate(47166), (s, e) =>
                    {
                        saftWin.Destroy();
                        // The Mozambique and Portugal exports pass DateTime.Now as both dates, so
                        // the opened SaftUI starts with today's date.
                        new SaftUI(this, true, false, null, DateTime.Now, DateTime.Now, true);
                    }), true, true, 10);
                    break;
                case CountryCode.Portugal:
                    boxVertical.PackStart(CreateButton(Language.Translate(47168), (s, e) =>
                    {
                        saftWin.Destroy();
                        new SaftUI(this, true, false, null, DateTime.Now, DateTime.Now, false);
                    }), true, true, 10);

                    boxVertical.PackStart(CreateButton(Language.Translate(47169), (s, e) =>
                    {
                        saftWin.Destroy();
                        // The second Portugal button opens an ATResponseUI instead of a SaftUI.
                        new ATResponseUI(this);
                    }), true, true, 10);

                    boxVertical.PackStart(CreateButton(Language.Translate(47170), (s, e) =>
                    {
                        saftWin.Destroy();
                        new SaftUI(this, false, false, null, DateTime.Now, DateTime.Now, true);
                    }), true, true, 10);
                    boxVertical.PackStart(CreateButton(Language.Translate(47171), (s, e) =>
                    {
                        saftWin.Destroy();
                        new SaftUI(this, false, false, null, DateTime.Now, DateTime.Now, false);
                    }), true, true, 10);
                    break;
            }

            // The exit button closes only the choice window; the OK/Cancel form behind it stays
            // open.
            XDctrButtonWT buttonOut = CreateButton(Language.Translate(21), (s, e) => { saftWin.Destroy(); }, true);

            HBox boxEndButton = new HBox();
            boxEndButton.PackEnd(buttonOut, false, false, 10);
            // The exit row is packed last, so it sits below all the country buttons.
            boxVertical.PackStart(boxEndButton, true, true, 10);

            // A Fixed container carries the skin background at the window size, with the button
            // column placed at its top-left corner.
            Fixed fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, saftWinWidth, saftWinHeigth);
            fix.Put(boxVertical, 0, 0);
            saftWin.Add(fix);
            saftWin.ShowAll();
        }

        /// <summary>
        /// Builds a 60-high button with font size 10, of the Cancel type when isCancel is set.
        /// </summary>
        private XDctrButtonWT CreateButton(string text, EventHandler onClick, bool isCancel = false)
        {
            XDctrButtonWT button =
                isCancel ? new XDctrButtonWT(ButtonType.Cancel) :  new XDctrButtonWT();
            button.Text = text;
            button.FontSize = 10;
            button.HeightRequest = 60;
            // The widget's ButtonClicked event is forwarded to the given EventHandler with the
            // same sender and arguments.
            button.ButtonClicked += (object sender, EventArgs args) => onClick(sender, args);

            return button;
        }
    }
}
