/*
 * Asks the user for a free-text reason in a multi-line field under a two-line explanatory label.
 * OK copies the typed text into ReasonText and closes the window. Cancel closes it and leaves
 * ReasonText null, so callers should check Response before using the text.
 */
using System;

namespace XRest
{
    public class GDPRForgetReasonUI : CommonFormUI
    {
        private Gtk.TextView _txtReason;
        private string _reasonText;
        public string ReasonText
        {
            get
            {
                return this._reasonText;
            }
        }

        public GDPRForgetReasonUI(Gtk.Window parentForm) : base(parentForm, 600, 400, RalnoRa.Utils.Localization.Language.Translate(39920), RalnoRa.Utils.Localization.Language.Translate(39920))
        {
            this.Initialize(CommonFormUI.FormType.OkCancelForm, true);
            this.Build();
        }

        private void Build()
        {
            var describe = this.GetNewLabel("", -1, 0, true, XRest.SkinUtilsUI.Font.FontSize.Paragraph1);
            describe.LabelProp = RalnoRa.Utils.Localization.Language.Translate(42067, "") + "\n" + RalnoRa.Utils.Localization.Language.Translate(42068);

            this._txtReason = this.GetNewEntryTextMultiLine("", -1, -1, 500, true);

            var mainVBox = new Gtk.VBox();
            mainVBox.PackStart(describe, false, false, 5);
            mainVBox.PackStart(this._txtReason, true, true, 5);

            this.Content.Add(mainVBox);
            this.ShowAll();
        }

        public override void FormButtonOK_Clicked(XRest.XDctrButtonWT button)
        {
            // The text is copied before Destroy, because the text view goes away with the window.
            this._reasonText = this._txtReason.Buffer.Text;

            this.Response = XRest.MessageDG.MessageResponse.Ok;
            this.Destroy();            
        }

        public override void FormButtonExit_Clicked(XRest.XDctrButtonWT button)
        {
            this.Response = XRest.MessageDG.MessageResponse.Cancel;
            this.Destroy();
        }
    }
}
