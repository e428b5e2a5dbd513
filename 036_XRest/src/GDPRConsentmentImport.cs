/*
 * Shows an OK/Cancel dialog with one check box for each consent question in the global GDPR
 * question set, and on OK folds the ticked questions into one integer by adding their keys. Build
 * names each box after its question key, and the OK handler finds the boxes again by that name, so
 * the two must build the name the same way. Callers read Response to learn Ok or Cancel, and
 * ConsentmentQuestions for the sum.
 */
using System;

namespace XRest
{
    public class GDPRConsentmentImport : CommonFormUI
    {
        private Gtk.VBox _mainVBox;
        private Int32 _consentmentQuestions;
        /// <summary>
        /// Sum of the keys of the ticked questions. It stays 0 on Cancel or when nothing is ticked.
        /// </summary>
        public Int32 ConsentmentQuestions
        {
            get
            {
                return this._consentmentQuestions;
            }
        }

        public GDPRConsentmentImport(Gtk.Window parentForm) : base(parentForm, 500, 400, RalnoRa.Utils.Localization.Language.Translate(42119), RalnoRa.Utils.Localization.Language.Translate(42119))
        {
            this.Initialize(CommonFormUI.FormType.OkCancelForm, false);
            this.Build();
        }

        private void Build()
        {
            this._mainVBox = new Gtk.VBox();

            // With no questions the dialog opens empty, and OK then gives 0.
            if (RalnoRa.Utils.GlobalVars.GDPR.Questions != null && RalnoRa.Utils.GlobalVars.GDPR.Questions.Count > 0)
            {
                foreach (var question in RalnoRa.Utils.GlobalVars.GDPR.Questions)
                {
                    var checkbox = this.GetNewCheckBox(question.Value, -1, true, false);
                    // OK relies on this name to find the box. Changing the prefix here without
                    // changing it there stops any question from counting.
                    checkbox.Name = "CheckButton_" + question.Key;

                    this._mainVBox.PackStart(checkbox, false, false, 5);
                }
            }

            this.Content.Add(this._mainVBox);
            this.ShowAll();
        }

        public override void FormButtonOK_Clicked(XRest.XDctrButtonWT button)
        {
            var consentment = 0;

            foreach (var question in RalnoRa.Utils.GlobalVars.GDPR.Questions)
            {
                var checkbox = (Gtk.CheckButton)XRest.WidgetUtil.GetElementByName(this._mainVBox, "CheckButton_" + question.Key);

                if (checkbox != null && checkbox.Active)
                {
                    // Keys are added, not listed. Ticking keys 1 and 4 gives 5.
                    consentment += question.Key;
                }
            }

            this._consentmentQuestions = consentment;

            this.Response = XRest.MessageDG.MessageResponse.Ok;
            // Closes the window through the same path as a delete event. The args are null because
            // the method does not read them.
            this.OnDeleteEvent(this, null);
        }

        public override void FormButtonExit_Clicked(XRest.XDctrButtonWT button)
        {
            this.Response = XRest.MessageDG.MessageResponse.Cancel;
            this.OnDeleteEvent(this, null);
        }

        protected void OnDeleteEvent(object o, Gtk.DeleteEventArgs args)
        {
            this.Destroy();
        }
    }
}
